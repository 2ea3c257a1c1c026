/*
 * Round-trips the ParserTests sample through TracePersistance. Raw frames go to hex text and back
 * and must compare equal. A parsed trace is saved to XML, loaded and saved again, and the two
 * files must match, including an event qualifier and a message error.
 */
using System.IO;
using com.galnoria.jaltelix.IoLink.Model;
using com.galnoria.jaltelix.IoLink.Parser;
using Xunit;

namespace iqToolCore.Tests.IoLink
{
    public class TracePersistanceTests
    {
        [Fact]
        public void RawHexTextLoadsBackEqual()
        {
            RawTrace raw = ParserTests.IsduReadThenEvent();
            string path = Path.GetTempFileName();
            try
            {
                // Each temporary file is deleted in finally, so a failing assertion leaves none
                // behind.
                TracePersistance.SaveRawToHexTxt(raw.Frames, path, new NoProgress());
                Assert.Equal(raw.Frames, TracePersistance.LoadRawFromHexTxt(path, new NoProgress()));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void TraceXmlLoadsBackEqual()
        {
            // The trace ends with an unanswered master frame, so one message carries an error.
            TraceObj trace = Parser.Parse(new TraceSegment { RawMessages = ParserTests.IsduReadThenEvent().M(0xF1, 0x3C).Frames },
                ParseOptions.Create().ParseOD(true), new NoProgress());
            string path = Path.GetTempFileName(), again = Path.GetTempFileName();
            try
            {
                TracePersistance.SaveToXML(trace, path, new NoProgress());
                // Saving what was loaded and comparing the two files checks that loading keeps
                // everything the save wrote.
                TracePersistance.SaveToXML(TracePersistance.LoadFromXML(path, new NoProgress()), again, new NoProgress());
                Assert.Contains("Qualifier=\"0xf4\"", File.ReadAllText(path));
                Assert.Contains("<Error>No device response message</Error>", File.ReadAllText(path));
                Assert.Equal(File.ReadAllText(path), File.ReadAllText(again));
            }
            finally { File.Delete(path); File.Delete(again); }
        }
    }
}
