/*
 * Records raw IO-Link frames with the gadget in monitor mode, parses them into a trace and writes
 * both to disk. MonitorTrace collects frames from the monitor's receive event into a shared list
 * until the requested count arrives or a timeout ends. It then stops the monitor, copies the list
 * and hands it to the parser as one segment. PrintTrace and PrintTraceObject walk the parsed trace
 * from its direct page through each mode down to ISDUs, idle runs and single messages.
 * ProcessDataText adds a message's process data, and SilentProgress lets parsing and saving run
 * without output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using com.galnoria.jaltelix.Core;
using com.galnoria.jaltelix.Core.Communication;
using com.galnoria.jaltelix.IoLink.Model;
using com.galnoria.jaltelix.IoLink.Parser;
using com.galnoria.jaltelix.IoLinkMasters.Gadget;
using com.galnoria.jaltelix.IoLinkMasters.IQMonitor;
using com.galnoria.jaltelix.Utils;

namespace IQToolExample
{
    /// <summary>
    /// IO-Link monitor: records the raw frames of the port, parses and saves them
    /// </summary>
    public static partial class Program
    {
        #region Commands

        /// <summary>
        /// monitor &lt;frames&gt; &lt;file&gt;: records that many raw frames in monitor mode, prints the
        /// modes, direct page and messages of the parsed trace and saves the raw trace as hex text
        /// (&lt;file&gt;.txt) and the parsed trace as XML (&lt;file&gt;.xml)
        /// </summary>
        private static void MonitorTrace(string[] args)
        {
            int count = int.Parse(args[0]);
            // The system configuration must be read before Start, which takes its baudrate from
            // it.
            Initializator.ReadSystemConfig();
            GadgetManager.Connect(IQGadgetOperatingMode.IOLMonitor, _configuration);
            MonitorIOL monitor = GadgetManager.ActiveGadget.MonitorIOL;
            List<List<byte>> frames = new List<List<byte>>();
            using ManualResetEventSlim recorded = new ManualResetEventSlim();
            // frames is locked here and when it is copied below, so a frame arriving during the
            // copy cannot change the list. Frames past the requested count are dropped, and the
            // event is set once the count is reached.
            monitor.NewMessageReceived += frame =>
            {
                lock (frames)
                {
                    if (frames.Count < count)
                        frames.Add(frame.ToList());
                    if (frames.Count == count)
                        recorded.Set();
                }
            };
            monitor.Start(Initializator.SystemConfig.MonitorParserConfiguration.IoLinkBaudrate);
            // The timeout grows by one second per full hundred frames, e.g. 250 frames give 5 + 2
            // = 7 seconds; complete is false when fewer frames came in time.
            bool complete = recorded.Wait(TimeSpan.FromSeconds(5 + count / 100));
            // Recording ends before the copy, and the copy is what gets parsed and saved, possibly
            // with fewer frames than asked for.
            monitor.Stop();
            List<List<byte>> raw;
            lock (frames)
                raw = frames.ToList();
            Console.WriteLine($"recorded {raw.Count} frames" + (complete ? "" : $" of {count} (no more came)"));

            SilentProgress progress = new SilentProgress();
            // All frames go in as a single segment with the ParseOD option turned on.
            TraceObj trace = Parser.Parse(new TraceSegment { RawMessages = raw }, ParseOptions.Create().ParseOD(true), progress);
            PrintTrace(trace);
            // The raw frames are saved alongside the parsed trace, both from the same copy.
            TracePersistance.SaveRawToHexTxt(raw, args[1] + ".txt", progress);
            TracePersistance.SaveToXML(trace, args[1] + ".xml", progress);
            Console.WriteLine($"saved {args[1]}.txt (raw) and {args[1]}.xml (parsed)");
        }

        #endregion

        #region Output

        private static void PrintTrace(TraceObj trace)
        {
            DirectPage page = trace.DirectPage;
            Console.WriteLine($"{trace.MSeqNumber} M-sequences; direct page: master cycle {page.MasterCycleTime} ms, min cycle {page.DeviceMinCycleTime} ms, " +
                              $"revision {page.RevisionID}, vendor 0x{page.VendorID:X4}, device 0x{page.DeviceID:X6}, function 0x{page.FunctionID:X4}, " +
                              $"PD in {page.ProccessDataInput}, PD out {page.ProccessDataOutput}, preoperate {page.MSeqTypePreoper} OD {page.ODlengthPreoper}, " +
                              $"operate {page.MSeqTypeOper} OD {page.ODlengthOper}");
            // Every top-level trace object is cast to TraceMode, and one of another type makes
            // Cast throw while printing.
            foreach (TraceMode mode in trace.TraceObjects.Cast<TraceMode>())
            {
                TraceModeParameters p = mode.Parameters;
                Console.WriteLine($"mode {p.Name}: {p.MSeqType}, OD {p.ODLength}, PD in {p.PDInLength}, PD out {p.PDOutLength}, {mode.Messages.Count} messages");
                foreach (TraceObject item in mode.TraceObjects)
                    PrintTraceObject(item);
            }
        }

        private static void PrintTraceObject(TraceObject item)
        {
            string errors = item.IsError ? "  errors: " + string.Join("; ", item.Errors) : "";
            // Cases are tried from top to bottom and the first matching type prints the item; a
            // type matched by none prints only its name and errors.
            switch (item)
            {
                case TraceISDU isdu:
                    ISDUInterpreter interpreter = new ISDUInterpreter(isdu);
                    // The ISDU's bytes are also decoded as ASCII, where bytes above 127 become
                    // question marks.
                    Console.WriteLine($"  {interpreter.Header}: {isdu.Data} \"{Encoding.ASCII.GetString(isdu.data.ToArray())}\" ({isdu.TraceObjects.Count} messages){errors}");
                    break;
                case TraceIDLE idle:
                    // An idle run prints its length and the first message's process data, plus the
                    // last message's when there is more than one; First throws on an empty run.
                    List<TraceMessage> messages = idle.TraceObjects.Cast<TraceMessage>().ToList();
                    Console.WriteLine($"  {messages.Count} idle cycles{ProcessDataText(messages.First())}" +
                                      (messages.Count > 1 ? $" ...{ProcessDataText(messages.Last())}" : "") + errors);
                    break;
                case TraceMessage message:
                    // The command and the direct-page parameter are printed only when set, so a
                    // plain cycle shows just its type and process data.
                    string command = message.command != IOLinkCommand.NoCommand ? " " + message.command : "";
                    string parameter = message.DirectPageParameter != DirectPageParameter.None ? $" {message.DirectPageParameter} = {message.OnRequestData}" : "";
                    Console.WriteLine($"  {message.type}{command}{parameter}{ProcessDataText(message)}{errors}");
                    break;
                default:
                    Console.WriteLine($"  {item.GetType().Name}{errors}");
                    break;
            }
        }

        private static string ProcessDataText(TraceMessage message)
        {
            // Each direction is printed only when the message carries that list, so a message with
            // neither adds nothing.
            return (message.PDOut != null ? $" PD out {message.PDOutput}" : "") + (message.PDIn != null ? $" PD in {message.PDInput}" : "");
        }

        /// <summary>
        /// Progress of parsing and saving; nothing to show for a console run
        /// </summary>
        private sealed class SilentProgress : IOperationProgress
        {
            /// <summary>
            /// Nothing here sets IsCanceled, so it stays false for the parser and the save calls.
            /// </summary>
            public bool IsCanceled { get; set; }

            public void Init(string taskName)
            {
            }

            public void Init(string taskName, ulong actionsQuantity)
            {
            }

            public void Report(int percentProcessed, string message = "")
            {
            }

            public void Next(string message = "")
            {
            }
        }

        #endregion
    }
}
