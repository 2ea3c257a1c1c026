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
        private static GadgetConnectionConfiguration _configuration;

        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: IQToolExample <host> <port> <command> [args]");
                Console.WriteLine("commands: identity");
                return 2;
            }
            _configuration = new GadgetConnectionConfiguration
            {
                LastCommunication = CommunicationTypes.EthernetPort,
                IPAddress = args[0],
                TcpPort = int.Parse(args[1]),
                ToolID = 1
            };
            string[] commandArgs = args[3..];
            try
            {
                switch (args[2])
                {
                    case "identity":
                        Identity();
                        break;
                    default:
                        Console.WriteLine("unknown command: " + args[2]);
                        return 2;
                }
                return 0;
            }
            catch (Exception exception)
            {
                Console.WriteLine("error: " + exception.Message);
                return 1;
            }
            finally
            {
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
