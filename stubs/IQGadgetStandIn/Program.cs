// Stand-in for the iq gadget (the USB/Ethernet IO-Link master interface). It is not the device:
// it answers the gadget link protocol over TCP on 127.0.0.1 with state of its own (mode, identity,
// parameters, one IO-Link port with a simulated device) so the library can run without the device.
using System;
using System.Threading;

namespace IQGadgetStandIn
{
    /// <summary>
    /// Command line: --port N (0 = any free port) --gadget iqInterface|iqLink --firmware 1.2.0.0
    /// --bootloader 3.0.0.0 --serial 258 --hardware 3.0. Runs until killed.
    /// </summary>
    internal static class Program
    {
        private const string Usage = "usage: IQGadgetStandIn [--port N] [--gadget iqInterface|iqLink] [--firmware 1.2.0.0] " +
                                     "[--bootloader 3.0.0.0] [--serial 258] [--hardware 3.0]";

        private static int Main(string[] args)
        {
            StandInOptions options = new StandInOptions();
            try
            {
                if (args.Length % 2 != 0)
                {
                    throw new ArgumentException(Usage);
                }
                for (int i = 0; i < args.Length; i += 2)
                {
                    string value = args[i + 1];
                    switch (args[i])
                    {
                        case "--port": options.Port = int.Parse(value); break;
                        case "--gadget": options.Gadget = Enum.Parse<GadgetKind>(value); break;
                        case "--firmware": options.Firmware = Version.Parse(value); break;
                        case "--bootloader": options.Bootloader = Version.Parse(value); break;
                        case "--serial": options.Serial = ulong.Parse(value); break;
                        case "--hardware": options.Hardware = Version.Parse(value); break;
                        default: throw new ArgumentException(Usage);
                    }
                }
                if (!Enum.IsDefined(options.Gadget))
                {
                    throw new ArgumentException(Usage);
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            using (StandInServer server = new StandInServer(options))
            {
                int port = server.Start();
                Console.WriteLine("listening on 127.0.0.1:" + port);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
