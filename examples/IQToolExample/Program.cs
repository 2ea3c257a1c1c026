/*
 * Command-line entry point that builds the Ethernet connection configuration from the host and
 * port arguments. It dispatches the third argument to one of the command methods in this partial
 * class. The configuration lives in the static field _configuration, which every command passes to
 * GadgetManager.Connect, so it must be set before any command runs. Exit codes are 0 on success, 1
 * when a command throws, and 2 for a short argument list or an unknown command. The gadget is
 * disconnected after every dispatched command.
 */
using System;
using com.galnoria.jaltelix.Core.Communication;
using com.galnoria.jaltelix.IoLinkMasters.Gadget;
using com.galnoria.jaltelix.IoLinkMasters.Gadget.ConnectionConfiguration;

namespace IQToolExample
{
    /// <summary>
    /// Tries the library jobs against a gadget reached over Ethernet:
    /// IQToolExample &lt;host&gt; &lt;port&gt; &lt;command&gt; [args]
    /// </summary>
    public static partial class Program
    {
        /// <summary>
        /// Set once in Main and read by every command, by Reconnect and by ConnectMaster.
        /// </summary>
        private static GadgetConnectionConfiguration _configuration;

        public static int Main(string[] args)
        {
            // This return comes before the try block, so this path never reaches the Disconnect in
            // finally.
            if (args.Length < 3)
            {
                Console.WriteLine("usage: IQToolExample <host> <port> <command> [args]");
                Console.WriteLine("commands: identity, flash <image.bin>, metainfo <serial>");
                Console.WriteLine("          master | portconfig [name=value ...] | portmode <mode> | isdu-read <index> <subindex>\n" +
                              "          isdu-write <index> <subindex> <hex> | pd [hex PD out] | power on|off");
                Console.WriteLine("          monitor <frames> <file>");
                return 2;
            }
            _configuration = new GadgetConnectionConfiguration
            {
                LastCommunication = CommunicationTypes.EthernetPort,
                IPAddress = args[0],
                TcpPort = int.Parse(args[1]),
                ToolID = 1
            };
            // Slice of the arguments after the command, which is empty with exactly three
            // arguments; commands that index it then throw into the catch below.
            string[] commandArgs = args[3..];
            try
            {
                switch (args[2])
                {
                    case "identity":
                        Identity();
                        break;
                    case "flash":
                        Flash(commandArgs[0]);
                        break;
                    case "metainfo":
                        MetaInfo(commandArgs[0]);
                        break;
                    case "master": MasterInfo(); break;
                    case "portconfig": PortConfiguration(commandArgs); break;
                    case "portmode": PortMode(commandArgs[0]); break;
                    case "isdu-read": Isdu(commandArgs, false); break;
                    case "isdu-write": Isdu(commandArgs, true); break;
                    case "pd": ProcessData(commandArgs); break;
                    case "power": Power(commandArgs[0]); break;
                    case "monitor": MonitorTrace(commandArgs); break;
                    default:
                        Console.WriteLine("unknown command: " + args[2]);
                        return 2;
                }
                return 0;
            }
            catch (Exception exception)
            {
                // Only the message is printed, without a stack trace, for any exception, including
                // one caused by a missing argument.
                Console.WriteLine("error: " + exception.Message);
                return 1;
            }
            finally
            {
                // Runs after success, after errors and after the unknown-command return alike.
                GadgetManager.Disconnect();
            }
        }

        /// <summary>
        /// Connects as IO-Link master and prints what the gadget tells about itself
        /// </summary>
        private static void Identity()
        {
            GadgetManager.Connect(IQGadgetOperatingMode.IOLMaster, _configuration);
            IQGadgetIdentity identity = GadgetManager.ActiveGadget.Identity;
            Console.WriteLine($"gadget ID:  {identity.ID}");
            Console.WriteLine($"identity:   {identity.Gadget}");
            Console.WriteLine($"serial:     {identity.ProductInfo.SerialNumber}");
            Console.WriteLine($"hardware:   {identity.ProductInfo.HardwareVersion}");
            Console.WriteLine($"bootloader: {identity.BootloaderVersion}");
            Console.WriteLine($"firmware:   {identity.ProductInfo.FirmwareVersion}");
            Console.WriteLine($"mode:       {GadgetManager.ActiveGadget.OperatingMode}");
        }
    }
}
