/*
 * Commands that use the gadget as an IO-Link master: they read master and device details, read and
 * change the port configuration, switch the port mode and device power, and exchange ISDU and
 * process data. Each command connects through ConnectMaster and gets the master object. Commands
 * whose answers arrive as events subscribe their handlers before sending the request. They then
 * block on a ManualResetEventSlim for at most EventWait and print a fallback line when nothing
 * arrives. Numbers on the command line go through ParseNumber, so both decimal and 0x-prefixed hex
 * work.
 */
using System;
using System.Linq;
using System.Threading;
using com.galnoria.jaltelix.Core.Communication;
using com.galnoria.jaltelix.IoLinkMasters.Gadget;
using com.galnoria.jaltelix.IoLinkMasters.IOLink;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster.ConnectedDevice;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster.DataStorage;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster.PortConfiguration;

namespace IQToolExample
{
    /// <summary>
    /// IO-Link master commands: the port, its configuration and the device behind it
    /// </summary>
    public static partial class Program
    {
        /// <summary>
        /// Shared upper bound for the event waits in PortMode, Isdu and ProcessData; an answer
        /// later than two seconds is not awaited.
        /// </summary>
        private static readonly TimeSpan EventWait = TimeSpan.FromSeconds(2);

        #region Commands

        /// <summary>
        /// master: versions, port state and the connected device
        /// </summary>
        private static void MasterInfo()
        {
            IMasterIOL master = ConnectMaster();
            // ActiveDevice is reached through the concrete MasterBaseIOL type, and a master object
            // of another type makes this cast throw.
            DeviceIOLConnected device = ((MasterBaseIOL)master).ActiveDevice;
            Console.WriteLine($"firmware {master.FirmwareVersion}, stack {master.StackVersion}, port {master.PortState}, device powered {master.IsDevicePowered}");
            // The format widths pad the IDs with zeros, e.g. vendor 0x123 prints as 0x0123 and
            // device 0xABCD as 0x00ABCD.
            Console.WriteLine($"device: vendor 0x{device.VendorID:X4}, device 0x{device.DeviceID:X6}, function 0x{device.FunctionID:X4}, serial '{device.SerialNumber}', revision {device.RevisionID}");
            Console.WriteLine($"        min cycle {device.MinCycleTimeMS} ms, PD in {device.PDInLength}, PD out {device.PDOutLength}, OD {device.ODLengthPreoperate}/{device.ODLengthOperate}, baudrate {device.Baudrate}");
            Console.WriteLine($"        ISDU {device.IsISDUSupported}, SIO {device.IsSIOSupported}, interleave {device.IsInterleaveMode}, frame type {device.FrameTypeOperate}");
        }

        /// <summary>
        /// portconfig [name=value ...]: prints the port configuration; with arguments writes the
        /// named values (mode, revision, inspection, vendor, device, serial, npn, cycle) or changes
        /// the data storage (ds=Disabled|Backup|Restore|Clear) and prints it again
        /// </summary>
        private static void PortConfiguration(string[] settings)
        {
            ConnectMaster();
            // The configuration is printed before any change, so the output shows the state as it
            // was read.
            IMasterPortConfiguration configuration = GadgetManager.ReadPortConfiguration();
            PrintPortConfiguration(configuration);
            // With no settings the command only reads.
            if (settings.Length == 0)
                return;
            // Changes go to a clone so the read configuration keeps its values, and the clone is
            // written in one call after every setting has been applied.
            IMasterPortConfiguration changed = (IMasterPortConfiguration)configuration.Clone();
            // Each argument is split at its first '=' only, so serial=A=1 gives the name serial
            // and the value A=1. An argument without '=' has no second part, and indexing it
            // throws, which Main reports before anything is written.
            foreach (string[] setting in settings.Select(s => s.Split('=', 2)))
            {
                string value = setting[1];
                switch (setting[0])
                {
                    // Enum values are matched by name with Enum.Parse, case-sensitively, and an
                    // unknown name throws.
                    case "mode": changed.OperatingMode = Enum.Parse<PortOperatingModeIOL>(value); break;
                    case "revision": changed.RevisionIoLink = Enum.Parse<RevisionIdIOL>(value); break;
                    case "inspection": changed.InspectionLevel = Enum.Parse<InspectionLevelIOL>(value); break;
                    // ParseNumber returns uint; vendor and cycle are narrowed to ushort, while
                    // device keeps the full value.
                    case "vendor": changed.VendorIDCompability = (ushort)ParseNumber(value); break;
                    case "device": changed.DeviceIDCompability = ParseNumber(value); break;
                    case "serial": changed.SerialNummerCompability = value; break;
                    case "npn": changed.IsNPNScanMode = bool.Parse(value); break;
                    case "cycle": changed.CycleTimeOperateMS = (ushort)ParseNumber(value); break;
                    // The guarded case catches ds=Clear first and calls Clear instead of parsing
                    // an enum value, and every other ds value goes through Enum.Parse. Both cases
                    // act on the data storage of the read configuration, not on the clone's.
                    case "ds" when value == "Clear": configuration.DataStorage.Clear(); break;
                    case "ds": configuration.DataStorage.UpdateState(Enum.Parse<DataStorageIoLinkStates>(value)); break;
                    // An unknown name stops the loop with an exception, so nothing is written for
                    // that command.
                    default: throw new ArgumentException("unknown setting: " + setting[0]);
                }
            }
            // The configuration is read back after the write, so the printout shows what the
            // master kept.
            GadgetManager.WritePortConfiguration(changed);
            Console.WriteLine("written, read back:");
            PrintPortConfiguration(GadgetManager.ReadPortConfiguration());
        }

        /// <summary>
        /// portmode &lt;mode&gt;: sets the port mode and prints the state change the master sees
        /// </summary>
        private static void PortMode(string mode)
        {
            IMasterIOL master = ConnectMaster();
            using ManualResetEventSlim changed = new ManualResetEventSlim();
            // The handler is attached before SetPortMode so a change raised right after the
            // request is not missed; it prints every change, but the wait ends on the first.
            master.IOLStateChanged += (oldState, newState) =>
            {
                Console.WriteLine($"port state {oldState} -> {newState}");
                changed.Set();
            };
            master.SetPortMode(Enum.Parse<PortOperatingModeIOL>(mode));
            // On timeout the current port state is printed instead of a change.
            if (!changed.Wait(EventWait))
                Console.WriteLine("port state stays " + master.PortState);
        }

        /// <summary>
        /// isdu-read &lt;index&gt; &lt;subindex&gt; and isdu-write &lt;index&gt; &lt;subindex&gt; &lt;hex bytes&gt;
        /// </summary>
        private static void Isdu(string[] args, bool isWrite)
        {
            IMasterIOL master = ConnectMaster();
            using ManualResetEventSlim answered = new ManualResetEventSlim();
            // All four response handlers set the same event, so the wait ends on the first answer,
            // whether it reports success or an error.
            master.ODReadRsp += data =>
            {
                // Bytes from 32 to 126 print as their ASCII characters and all others as dots,
                // e.g. 48 65 00 gives "He.".
                Console.WriteLine($"read: {Convert.ToHexString(data.ToArray())} \"{new string(data.Select(b => b < 32 || b > 126 ? '.' : (char)b).ToArray())}\"");
                answered.Set();
            };
            master.ODWriteRsp += () => { Console.WriteLine("written"); answered.Set(); };
            master.ODReadErrRsp += (code, message) => { Console.WriteLine("read rejected: " + message); answered.Set(); };
            master.ODWriteErrRsp += (code, message) => { Console.WriteLine("write rejected: " + message); answered.Set(); };
            // Arguments after index and subindex are joined before hex decoding, so 01 02 and 0102
            // both give the bytes 0x01 0x02, and an odd digit count makes FromHexString throw. The
            // index is narrowed to ushort and the subindex to byte.
            if (isWrite)
                master.ODWriteReq((ushort)ParseNumber(args[0]), (byte)ParseNumber(args[1]), Convert.FromHexString(string.Concat(args.Skip(2))));
            else
                master.ODReadReq((ushort)ParseNumber(args[0]), (byte)ParseNumber(args[1]));
            if (!answered.Wait(EventWait))
                Console.WriteLine("no answer");
        }

        /// <summary>
        /// pd [hex bytes]: prints PD in; with bytes sets PD out, marks it valid and prints it
        /// </summary>
        private static void ProcessData(string[] pdOut)
        {
            IMasterIOL master = ConnectMaster();
            Console.WriteLine($"PD in {Convert.ToHexString(master.PDIn.ToArray())}, valid {master.IsPDInValid}");
            // Without bytes the command only reads PD in.
            if (pdOut.Length == 0)
                return;
            using ManualResetEventSlim taken = new ManualResetEventSlim(), validated = new ManualResetEventSlim();
            // Validity is set only after PDOutChanged confirms that the new bytes were taken. If
            // that doesn't happen within EventWait, validity is left alone and the validated wait
            // below runs out.
            master.PDOutChanged += taken.Set;
            master.PDOutValidChanged += validated.Set;
            // A rejection is only printed and does not end either wait.
            master.SetPDOutErrRsp += (code, message) => Console.WriteLine("PD out rejected: " + message);
            master.PDOut = Convert.FromHexString(string.Concat(pdOut)).ToList();
            if (taken.Wait(EventWait))
                master.PDOutValidity = true;
            validated.Wait(EventWait);
            Console.WriteLine($"PD out {Convert.ToHexString(master.PDOut.ToArray())}, valid {master.PDOutValidity}");
        }

        /// <summary>
        /// power on|off: switches the device power and prints the events and the port state that follow
        /// </summary>
        private static void Power(string onOff)
        {
            IMasterIOL master = ConnectMaster();
            master.DeviceIolCommLost += () => Console.WriteLine("event: device communication lost");
            master.IOLinkEvent += iolEvent => Console.WriteLine($"event: 0x{iolEvent.Code:X4}");
            // Only the exact word on switches power on, and any other argument switches it off.
            master.SwitchDevicePower(onOff == "on");
            // The fixed half-second pause gives the handlers above time to print events before the
            // state is read; later events are not shown.
            Thread.Sleep(500);
            Console.WriteLine($"device powered {master.IsDevicePowered}, port {master.PortState}");
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Connects as IO-Link master and waits for the first status polls (port state, PD in)
        /// </summary>
        private static IMasterIOL ConnectMaster()
        {
            // Every master command connects through here with the shared _configuration set in
            // Main.
            GadgetManager.Connect(IQGadgetOperatingMode.IOLMaster, _configuration);
            Thread.Sleep(200);
            return GadgetManager.ActiveGadget.MasterIOL;
        }

        private static void PrintPortConfiguration(IMasterPortConfiguration configuration)
        {
            Console.WriteLine($"mode {configuration.OperatingMode}, revision {configuration.RevisionIoLink}, inspection {configuration.InspectionLevel}, data storage {configuration.DataStorage.DSState}");
            Console.WriteLine($"vendor 0x{configuration.VendorIDCompability:X4}, device 0x{configuration.DeviceIDCompability:X6}, serial '{configuration.SerialNummerCompability}', npn {configuration.IsNPNScanMode}, cycle {configuration.CycleTimeOperateMS} ms");
        }

        /// <summary>
        /// A decimal number or a hexadecimal one with 0x
        /// </summary>
        private static uint ParseNumber(string text)
        {
            // Only a lowercase 0x prefix selects base 16, e.g. 0x1A and 26 both give 26, while
            // 0X1A is read as decimal and throws. Negative or non-numeric text throws as well.
            return Convert.ToUInt32(text, text.StartsWith("0x") ? 16 : 10);
        }

        #endregion
    }
}
