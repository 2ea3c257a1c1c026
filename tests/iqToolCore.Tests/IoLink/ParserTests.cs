/*
 * Tests the IO-Link trace Parser on frames built with RawTrace, in two ways: live, feeding frames
 * one at a time to NewRawMessage and closing with StopTracing, or in one go through Parser.Parse
 * on a TraceSegment. Live feeding shows when a master half is paired with its reply, closed
 * without one, or reported as a counter gap. The one-go cases check direct page decoding, ISDU and
 * event grouping with ParseOD on, and that the monitor parser configuration's OD and PD lengths
 * win over ParseOptions. The ISDU and event sample is shared with TracePersistanceTests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.galnoria.jaltelix.Configuration;
using com.galnoria.jaltelix.Core;
using com.galnoria.jaltelix.DataTypes.Configurations.Monitor;
using com.galnoria.jaltelix.IoLink.Model;
using com.galnoria.jaltelix.IoLink.Parser;
using Xunit;

namespace iqToolCore.Tests.IoLink
{
    /// <summary>
    /// In the Gadget collection because some cases set the parser configuration, which is global.
    /// </summary>
    [Collection("Gadget")]
    public class ParserTests
    {
        /// <summary>
        /// Type 0: ISDU read of index 0x12 (answer "AB" after one busy cycle, with a trigger frame
        /// in between), then an event buffer read-out of one detailed event, then an idle cycle.
        /// </summary>
        internal static RawTrace IsduReadThenEvent() => new RawTrace()
            .M(0x70, 0x09, 0x93).D(0x2D).M(0x61, 0x35, 0x12).D(0x2D).M(0x62, 0x09, 0x81).D(0x2D)
            .M(0xF0, 0x2D).D(0x01, 0x3C).Trigger(TriggerEventType.Trigger0RisingEdge)
            .M(0xF0, 0x2D).D(0xD4, 0x1B).M(0xE1, 0x28).D(0x41, 0x24).M(0xE2, 0x18).D(0x42, 0x14)
            .M(0xE3, 0x09).D(0xD7, 0x2B).M(0xF1, 0x3C).D(0x00, 0x85)
            .M(0xC0, 0x1D).D(0x81, 0xBC).M(0xC1, 0x0C).D(0xF4, 0x97).M(0xC2, 0x3C).D(0x18, 0xB3)
            .M(0xC3, 0x2D).D(0x00, 0x85).M(0x40, 0x35, 0xFF).D(0x2D).M(0xF1, 0x3C).D(0x00, 0x2D);

        /// <summary>
        /// Uses the global system configuration as it stands; the overload below swaps in another
        /// one around this call.
        /// </summary>
        private static TraceObj Parse(RawTrace raw, ParseOptions options) =>
            Parser.Parse(new TraceSegment { RawMessages = raw.Frames }, options, new NoProgress());

        /// <summary>
        /// Parses with the given monitor parser configuration in place of the system one.
        /// </summary>
        private static TraceObj Parse(RawTrace raw, ParseOptions options, MonitorParserConfiguration configuration)
        {
            // A fresh default configuration is built so only the given monitor parser settings
            // differ, and the saved one is put back in finally even when parsing throws.
            SystemConfiguration saved = Initializator.SystemConfig;
            Initializator.SystemConfig = SystemConfiguration.CreateDefault();
            Initializator.SystemConfig.MonitorParserConfiguration = configuration;
            try { return Parse(raw, options); }
            finally { Initializator.SystemConfig = saved; }
        }

        /// <summary>
        /// Returns one entry per frame; an entry is null when that frame completes no message, as a
        /// master half waiting for its device half does.
        /// </summary>
        private static List<TraceMessage> Feed(Parser parser, RawTrace raw) =>
            raw.Frames.Select(frame => parser.NewRawMessage(frame, false)).ToList();

        [Fact]
        public void IdleReadIsPairedWithItsReply()
        {
            var parser = new Parser(ParseOptions.Create());
            // A master frame then its reply; RawTrace numbers them 0 and 1 and stamps them 1000
            // and 1200 ticks, which the parser turns into the microsecond values checked below.
            List<TraceMessage> live = Feed(parser, new RawTrace().M(0xF1, 0x3C).D(0x00, 0x2D));
            TraceObj trace = parser.StopTracing(false);

            Assert.Null(live[0]);
            TraceMessage m = live[1];
            Assert.Equal(new byte[] { 0xF1, 0x3C }, m.MasterMessage.DataBytes);
            Assert.Equal(868UL, m.MasterMessage.TimestampMicroSec);
            Assert.Equal(1041UL, m.DeviceMessage.TimestampMicroSec);
            // MC 0xF1 is 1111 0001: bit 7 set for read, bits 6..5 = 11 for the ISDU channel,
            // address 0x11; CKT 0x3C has bits 7..6 = 00, M-sequence type 0, with the low bits
            // holding the checksum RawTrace computed.
            Assert.Equal((MessageDirection.Read, MessageChannel.ISDU, (byte)0x11, MSeqType.Type0, (byte)0x3C, (byte)0x2D),
                (m.dir, m.ch, m.addressCtrl, m.mseqType, m.mstcks, m.devcks));
            Assert.Equal(new byte[] { 0x00 }, m.OD);
            Assert.Equal(MesType.ISDUIdle, m.type);
            Assert.False(m.IsError);

            Assert.Equal(1UL, trace.MSeqNumber);
            TraceModeParameters p = Assert.IsType<TraceMode>(Assert.Single(trace.TraceObjects)).Parameters;
            // No MasterCommand was seen, so the mode stays Unknown; type 0 carries one OD octet
            // and no process data.
            Assert.Equal((IOLinkMode.Unknown, MSeqType.Type0, 1, 0, 0), (p.Name, p.MSeqType, p.ODLength, p.PDInLength, p.PDOutLength));
        }

        [Fact]
        public void PageReadFillsDirectPage()
        {
            // MC 0xA2 is 1010 0010: read, page channel (bits 6..5 = 01), address 2, the direct
            // page entry for the minimum cycle time.
            TraceObj trace = Parse(new RawTrace().M(0xA2, 0x00).D(0x1E, 0x28), ParseOptions.Create());

            TraceMessage m = ((TraceMode)trace.TraceObjects[0]).Messages.Single();
            Assert.Empty(m.Errors);
            Assert.Equal(MesType.ParRead, m.type);
            Assert.Equal(new byte[] { 0x1E }, m.OD);
            Assert.Equal(DirectPageParameter.DeviceMinCycleTime, m.DirectPageParameter);
            // 0x1E has time base bits 7..6 = 00 and multiplier 30, so 30 × 0.1 ms = 3.0 ms.
            Assert.Equal(3.0, trace.DirectPage.DeviceMinCycleTime);
            Assert.Equal(0x1E, trace.DirectPage.bytes[2]);
        }

        [Fact]
        public void IsduAndEventBufferAreGroupedByOnRequestDataPass()
        {
            // ParseOD(true) turns on the grouping of on-request data into the ISDU, event buffer
            // and idle objects checked here.
            TraceObj trace = Parse(IsduReadThenEvent(), ParseOptions.Create().ParseOD(true));

            // The sample has 15 master frames; the trigger frame between the two 0xF0 reads adds
            // none.
            Assert.Equal(15UL, trace.MSeqNumber);
            var mode = (TraceMode)Assert.Single(trace.TraceObjects);
            Assert.Equal((IOLinkMode.Unknown, MSeqType.Type0, 1), (mode.Parameters.Name, mode.Parameters.MSeqType, mode.Parameters.ODLength));
            Assert.Equal(new[] { typeof(TraceISDU), typeof(TraceEventBuffer), typeof(TraceIDLE) }, mode.TraceObjects.Select(o => o.GetType()));

            var isdu = (TraceISDU)mode.TraceObjects[0];
            // The first 0xF0 read is answered 0x01 and counts as busy; the trigger frame after it
            // is not one of the nine.
            Assert.Equal(new[] { MesType.ISDUStartWrite, MesType.ISDUCountWrite, MesType.ISDUCountWrite, MesType.ISDUBusy, MesType.ISDUStartRead,
                                 MesType.ISDUCountRead, MesType.ISDUCountRead, MesType.ISDUCountRead, MesType.ISDUIdle },
                isdu.TraceObjects.Cast<TraceMessage>().Select(m => m.type));
            // Request octets 0x93, 0x12, 0x81: high nibble 9 gives ReadReq8bInd, the low nibble
            // the length 3, and the check 0x81 is 0x93 XOR 0x12.
            Assert.Equal(("0x0012", "0x00", MasterService.ReadReq8bInd, 3, "0x81"), (isdu.Index, isdu.SubIndex, isdu.MstSrv, isdu.ReqLength, isdu.ReqCks));
            // Response octets 0xD4, 0x41, 0x42, 0xD7: ReadRspOk with length 4, the check being
            // 0xD4 XOR 0x41 XOR 0x42.
            Assert.Equal((DeviceService.ReadRspOk, 4, "0xd7"), (isdu.DevSrv, isdu.RspLength, isdu.RspCks));
            Assert.Equal(new byte[] { 0x41, 0x42 }, isdu.data);
            Assert.Equal("ISDU Read index 0x0012 subindex 0x00", new ISDUInterpreter(isdu).Header);

            var events = (TraceEventBuffer)mode.TraceObjects[1];
            // The four reads at 0xC0..0xC3 plus the 0x40 write after them make the five messages.
            Assert.Equal(5, events.TraceObjects.Count);
            Assert.Equal(new byte[] { 0x81, 0xF4, 0x18, 0x00 }, events.EBuffer.Take(4));
            TraceEvent e = Assert.Single(events.events);
            // Qualifier 0xF4 is 1111 0100: mode bits 11 appears, type bits 11 error, source bit 0
            // device remote, instance 100 application; the code is the 0xC2 and 0xC3 replies, 0x18
            // 0x00.
            Assert.Equal((0xF4, 0x1800, EventInstance.Application, EventSource.DeviceRemote, EventType.Error, EventMode.Appears),
                (e.qualifier, e.code, e.Instance, e.Source, e.Type, e.Mode));
            Assert.Single(((TraceIDLE)mode.TraceObjects[2]).TraceObjects);
        }

        /// <summary>
        /// Request octets 0x25, 0x03, 0x01, 0x01, 0x26: length 5, index 3, subindex 1, value 1, and
        /// 0x26 the XOR of the first four; the reply 0x52 is length 2 followed by its own check.
        /// </summary>
        [Fact]
        public void DataStorageCommandIsReadFromRequestData()
        {
            // Write index 3 subindex 1 (DS command) = 1, Upload start; the device answers WriteRspOk.
            TraceObj trace = Parse(new RawTrace()
                .M(0x70, 0x00, 0x25).D(0x00).M(0x61, 0x00, 0x03).D(0x00).M(0x62, 0x00, 0x01).D(0x00)
                .M(0x63, 0x00, 0x01).D(0x00).M(0x64, 0x00, 0x26).D(0x00)
                .M(0xF0, 0x00).D(0x52, 0x00).M(0xE1, 0x00).D(0x52, 0x00).M(0xF1, 0x00).D(0x00, 0x00),
                ParseOptions.Create().ParseOD(true));

            var isdu = (TraceISDU)((TraceMode)trace.TraceObjects[0]).TraceObjects[0];
            var interpreter = new ISDUInterpreter(isdu);
            Assert.Equal("DS Write Data Storage Command", interpreter.Header);
            Assert.Contains("Data Storage Command: Upload start\n", interpreter.ToolTip);
        }

        [Fact]
        public void SecondMasterFrameClosesThePendingOne()
        {
            var parser = new Parser(ParseOptions.Create());
            // F1 gets no reply: when E1 arrives the parser closes F1 without a device message, and
            // E2 stays pending until StopTracing closes it.
            List<TraceMessage> live = Feed(parser, new RawTrace().M(0xF1, 0x3C).M(0xE1, 0x28).D(0x00, 0x2D).M(0xE2, 0x18));
            TraceMessage last = ((TraceMode)parser.StopTracing(false).TraceObjects[0]).Messages.Last();

            // live[0] is null since F1 alone completes nothing; live[1] is what the E1 frame
            // returned.
            Assert.Equal(0xF1, live[1].MasterMessage.DataBytes[0]);
            Assert.Null(live[1].DeviceMessage);
            Assert.Contains("No device response message", live[1].Errors);
            Assert.Equal(0xE1, live[2].MasterMessage.DataBytes[0]);
            Assert.NotNull(live[2].DeviceMessage);
            Assert.Equal(0xE2, last.MasterMessage.DataBytes[0]);
            Assert.Contains("No device response message", last.Errors);
        }

        [Fact]
        public void EmptyFrameClosesThePendingMasterFrameOnce()
        {
            // An empty frame for the missing reply to F1, one after a complete pair, and a trigger
            // frame after the last master frame of the recording.
            List<List<byte>> frames = new RawTrace().M(0xF1, 0x3C).M(0xE1, 0x28).D(0x00, 0x2D).M(0xE2, 0x18)
                .Trigger(TriggerEventType.Trigger0RisingEdge).Frames;
            // After both inserts the order is F1, empty, E1, D, empty, E2, trigger, so the second
            // empty frame follows a pair already closed.
            frames.Insert(1, new List<byte>());
            frames.Insert(4, new List<byte>());
            var parser = new Parser(ParseOptions.Create());
            frames.ForEach(frame => parser.NewRawMessage(frame, false));
            List<TraceMessage> messages = ((TraceMode)parser.StopTracing(false).TraceObjects[0]).Messages;

            // Exactly three messages means neither the second empty frame nor the trigger made an
            // extra one, and F1 was not closed a second time when E1 came.
            Assert.Equal(new byte[] { 0xF1, 0xE1, 0xE2 }, messages.Select(m => m.MasterMessage.DataBytes[0]));
            Assert.Equal(new[] { true, false, true }, messages.Select(m => m.DeviceMessage == null));
        }

        [Fact]
        public void ConfiguredODLengthIsTheOneTaken()
        {
            // Preoperate (type 1): the options say OD 8, the configuration OD 2, as the frames carry.
            TraceObj trace = Parse(new RawTrace().M(0x20, 0x00, 0x9A).D(0x00).M(0xF1, 0x40).D(0x12, 0x34, 0x00),
                ParseOptions.Create().ODLengthBytePreoper(8),
                new MonitorParserConfiguration { ODLengthPreoper = MonitorParserConfiguration.ODDataSize.OD_2 });

            // The 0x20 write of MasterCommand 0x9A leads into Preoperate; the F1 read after it is
            // the only message of the last mode, and its reply holds two OD octets before CKS.
            TraceMessage m = ((TraceMode)trace.TraceObjects.Last()).Messages.Single();
            Assert.Equal(IOLinkMode.Preoperate, m.mode);
            Assert.Empty(m.Errors);
            // The reply has only three octets, so no errors and OD 0x12 0x34 show the configured 2
            // was used, not the option's 8.
            Assert.Equal(new byte[] { 0x12, 0x34 }, m.OD);
        }

        [Fact]
        public void ConfiguredPDInLengthIsTheOneTaken()
        {
            // Operate (type 2, OD 1): the options say PD in 4, the configuration PD in 2, as the
            // frames carry.
            TraceObj trace = Parse(new RawTrace().M(0x20, 0x00, 0x99).D(0x00).M(0xF1, 0x80).D(0x00, 0xAB, 0xCD, 0x00),
                ParseOptions.Create().PDInLengthByte(4).ODLengthByteOper(1),
                new MonitorParserConfiguration { PDInLength = 2 });

            // CKT 0x80 marks type 2; the reply 0x00, 0xAB, 0xCD, CKS splits as one OD octet and
            // the configured two PD in octets, where the option's four would not fit.
            TraceMessage m = ((TraceMode)trace.TraceObjects.Last()).Messages.Single();
            Assert.Equal(IOLinkMode.Operate, m.mode);
            Assert.Empty(m.Errors);
            Assert.Equal(new byte[] { 0xAB, 0xCD }, m.PDIn);
            Assert.Equal(new byte[] { 0x00 }, m.OD);
        }

        [Fact]
        public void InterleaveProcessDataIsCollectedPerDirection()
        {
            // Interleave (type 1, PD channel): PD out 4 bytes written 2 at a time, then PD in read.
            var parser = new Parser(ParseOptions.Create().PDInLengthByte(4).PDOutLengthByte(4));
            // MC 0x00 and 0x02 write the PD channel at addresses 0 and 2, 0x80 and 0x82 read it,
            // and CKT 0x40 is type 1; with null entries dropped, m[1] is the second write and m[3]
            // the second read, each completing four octets.
            List<TraceMessage> m = Feed(parser, new RawTrace()
                .M(0x00, 0x40, 0x11, 0x22).D(0x00).M(0x02, 0x40, 0x33, 0x44).D(0x00)
                .M(0x80, 0x40).D(0xAA, 0xBB, 0x00).M(0x82, 0x40).D(0xCC, 0xDD, 0x00)
                .M(0x00, 0x40, 0x55, 0x66).D(0x00)).Where(x => x != null).ToList();

            Assert.All(m, x => Assert.Empty(x.Errors));
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44 }, m[1].PDOutInterleave);
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC, 0xDD }, m[3].PDInInterleave);
        }

        [Fact]
        public void InterleaveAddressPastProcessDataIsAnError()
        {
            var parser = new Parser(ParseOptions.Create().PDInLengthByte(4).PDOutLengthByte(4));
            // Address 4 with two octets per message ends at 6, past the configured length of four
            // in each direction.
            List<TraceMessage> m = Feed(parser, new RawTrace().M(0x04, 0x40, 0x11, 0x22).D(0x00).M(0x84, 0x40).D(0x33, 0x44, 0x00))
                .Where(x => x != null).ToList();

            Assert.Contains("PD Out address in interleave mode is out of range (check PD Out length)", m[0].Errors);
            Assert.Contains("PD In address in interleave mode is out of range (check PD In length)", m[1].Errors);
        }

        [Fact]
        public void FlowCounterGapIsReported()
        {
            // RawTrace numbers frames 0, 1, 2; removing the device half leaves counters 0 and 2,
            // one frame missing.
            RawTrace raw = new RawTrace().M(0xF1, 0x3C).D(0x00, 0x2D).M(0xF1, 0x3C);
            raw.Frames.RemoveAt(1);
            var parser = new Parser(ParseOptions.Create());
            string reported = null;
            parser.ParserErrorEvent += text => reported = text;

            // Assert.Throws matches only the exact Exception type, and the message must already
            // have come through ParserErrorEvent.
            Assert.Throws<Exception>(() => Feed(parser, raw));
            Assert.Equal("Trace messages are not consistent. Counters: current: 2, previous: 0", reported);
        }
    }
}
