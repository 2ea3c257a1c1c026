using System.Collections.Generic;
using System.Linq;
using com.galnoria.jaltelix.IoLink.Model;
using com.galnoria.jaltelix.IoLink.Parser;
using Xunit;

namespace iqToolCore.Tests.IoLink
{
    public class OnRequestDataTests
    {
        private static List<TraceObject> ParseOD(RawTrace raw) =>
            ((TraceMode)Parser.Parse(new TraceSegment { RawMessages = raw.Frames }, ParseOptions.Create().ParseOD(true),
                new NoProgress()).TraceObjects.Single()).TraceObjects;

        /// <summary>The master octets of each item, in the order the items stand.</summary>
        private static IEnumerable<byte> Masters(IEnumerable<TraceObject> items) =>
            items.Cast<TraceMessage>().Select(m => m.MasterMessage?.DataBytes[0] ?? 0);

        [Fact]
        public void IsduCutShortKeepsItsMessagesInPlace()
        {
            // ISDU start write, a device frame without its master, then a page read cuts the ISDU short.
            List<TraceObject> items = ParseOD(new RawTrace().M(0x70, 0x00, 0x93).D(0x00).D(0x00).M(0xA2, 0x00).D(0x1E, 0x00));

            Assert.Equal(new byte[] { 0x70, 0x00, 0xA2 }, Masters(items));
            Assert.NotNull(((TraceMessage)items[0]).ISDU);
        }

        [Fact]
        public void EventBufferCutShortKeepsItsMessagesInPlace()
        {
            // Idle with the event flag, event status read, a device frame without its master, then a page read.
            List<TraceObject> items = ParseOD(new RawTrace().M(0xF1, 0x00).D(0x00, 0x80).M(0xC0, 0x00).D(0x81, 0x80)
                .D(0x00, 0x80).M(0xA2, 0x00).D(0x1E, 0x00));

            Assert.IsType<TraceIDLE>(items[0]);
            Assert.Equal(new byte[] { 0xC0, 0x00, 0xA2 }, Masters(items.Skip(1)));
            Assert.NotNull(((TraceMessage)items[1]).EventBuffer);
        }

        [Fact]
        public void AbortedIsduLetsTheNextOneBeParsed()
        {
            // ISDU start write, abort, then a read of index 0x12 answered with "AB".
            List<TraceObject> items = ParseOD(new RawTrace().M(0x70, 0x00, 0x93).D(0x00).M(0xFF, 0x00).D(0x00, 0x00)
                .M(0x70, 0x00, 0x93).D(0x00).M(0x61, 0x00, 0x12).D(0x00).M(0x62, 0x00, 0x81).D(0x00)
                .M(0xF0, 0x00).D(0xD4, 0x00).M(0xE1, 0x00).D(0x41, 0x00).M(0xE2, 0x00).D(0x42, 0x00)
                .M(0xE3, 0x00).D(0xD7, 0x00).M(0xF1, 0x00).D(0x00, 0x00));

            Assert.Equal(2, items.Count);
            Assert.True(items[0].IsError);
            var isdu = (TraceISDU)items[1];
            Assert.False(isdu.IsError);
            Assert.Equal(new byte[] { 0x41, 0x42 }, isdu.data);
        }

        [Fact]
        public void DataStorageReadWithoutSubindexIsInterpreted()
        {
            // Read index 3 with an 8-bit index and no subindex; the device answers with one byte.
            List<TraceObject> items = ParseOD(new RawTrace().M(0x70, 0x00, 0x93).D(0x00).M(0x61, 0x00, 0x03).D(0x00)
                .M(0x62, 0x00, 0x90).D(0x00).M(0xF0, 0x00).D(0xD3, 0x00).M(0xE1, 0x00).D(0x00, 0x00)
                .M(0xE2, 0x00).D(0xD3, 0x00).M(0xF1, 0x00).D(0x00, 0x00));

            Assert.Equal("ISDU Read index 0x0003 subindex 0x00", new ISDUInterpreter((TraceISDU)items.Single()).Header);
        }
    }
}
