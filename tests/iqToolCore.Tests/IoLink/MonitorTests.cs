using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using com.galnoria.jaltelix.Configuration;
using com.galnoria.jaltelix.Core;
using com.galnoria.jaltelix.IoLink.Model;
using com.galnoria.jaltelix.IoLink.Parser;
using com.galnoria.jaltelix.IoLinkMasters.Gadget;
using com.galnoria.jaltelix.IoLinkMasters.IQMonitor;
using com.galnoria.jaltelix.IoLinkMasters.IQMonitor.DataTypes;
using iqToolCore.Tests.Gadget;
using IQGadgetStandIn;
using Xunit;

namespace iqToolCore.Tests.IoLink
{
    [Collection("Gadget")]
    public class MonitorTests
    {
        [Fact]
        public void RecordedTraceParsesIntoTheModesAndProcessDataThePortRan()
        {
            // The parser reads the global system configuration, so a default one is set first; the
            // Gadget collection keeps tests that share it from running at the same time.
            Initializator.SystemConfig = SystemConfiguration.CreateDefault();
            using var standIn = new StandIn();
            // As IO-Link master first: PD out 12 34, marked valid by MasterCommand 0x98 (index 0 subindex 1).
            GadgetState gadget = standIn.Server.State;
            gadget.Handle(0, 0x02, new byte[] { 1, 1 });
            gadget.Handle(1, 0x23, new byte[] { 0x12, 0x34 });
            // The 0x98 written here is what the Operate messages must later carry as their
            // command, checked below as ProcessDataOutputOperate.
            gadget.Handle(1, 0x24, new byte[] { 0, 0, 1, 0x98 });
            MonitorIOL monitor = standIn.Connect(IQGadgetOperatingMode.IOLMonitor).MonitorIOL;
            // The wake-up event and 100 M-sequences
            var frames = new List<List<byte>>();
            using var recorded = new ManualResetEventSlim();
            monitor.NewMessageReceived += frame =>
            {
                // One frame is the wake-up event and each M-sequence gives a master and a device
                // frame, so 1 + 2 × 100 = 201; the cap stops the list growing while frames keep
                // arriving until Stop.
                if (frames.Count < 201) frames.Add(frame.ToList());
                if (frames.Count == 201) recorded.Set();
            };

            monitor.Start(RawMessageBaudrate.AUTO);
            Assert.True(recorded.Wait(5000));
            monitor.Stop();
            var parser = new Parser(ParseOptions.Create());
            // The frames are parsed only after Stop, on the finished recording.
            frames.ForEach(frame => parser.NewRawMessage(frame, true));
            TraceObj trace = parser.StopTracing(true);

            List<TraceMode> modes = trace.TraceObjects.Cast<TraceMode>().ToList();
            Assert.Equal(new[] { IOLinkMode.Startup, IOLinkMode.Preoperate, IOLinkMode.Operate }, modes.Select(m => m.Parameters.Name));
            Assert.All(modes.SelectMany(m => m.Messages), m => Assert.Empty(m.Errors));
            Assert.Equal((2.3, "1.1", 0x0815, 0xA1B2), (trace.DirectPage.DeviceMinCycleTime, trace.DirectPage.RevisionID,
                trace.DirectPage.VendorID, trace.DirectPage.DeviceID));

            // modes[1] is Preoperate, where the three strings were read; the first one carries
            // index 0x10, as its header shows.
            List<TraceISDU> isdus = modes[1].TraceObjects.OfType<TraceISDU>().ToList();
            Assert.Equal(new[] { "Sample Vendor", "Counter Sensor CS-2", "SN0001234" }, isdus.Select(i => Encoding.ASCII.GetString(i.data.ToArray())));
            Assert.Equal("ISDU Read index 0x0010 subindex 0x00", new ISDUInterpreter(isdus[0]).Header);

            List<TraceMessage> operate = modes[2].Messages;
            Assert.Equal(IOLinkCommand.ProcessDataOutputOperate, operate[0].command);
            Assert.All(operate, m => Assert.Equal(new byte[] { 0x12, 0x34 }, m.PDOut));
            // PD in is read as a big-endian 16-bit count, so octets 0x01 0x2C give 300.
            List<int> counter = operate.Select(m => m.PDIn[0] << 8 | m.PDIn[1]).ToList();
            // Matching a range that starts at the first value means every Operate message is
            // exactly one above the one before, so no M-sequence was lost or repeated.
            Assert.Equal(Enumerable.Range(counter[0], counter.Count), counter);
        }
    }
}
