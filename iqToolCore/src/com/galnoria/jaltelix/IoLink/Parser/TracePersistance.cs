/*
 * Stores traces on disk: raw frames as one hex byte string per text line, and parsed traces or
 * segments as XML through XmlSerializer. The text paths step the progress once per line and stop
 * early on cancel. The trace XML paths count a single step, and the segment ones report no
 * progress. The private constructor leaves only the static methods.
 */
using com.galnoria.jaltelix.IoLink.Model;
using com.galnoria.jaltelix.Utils;
using com.galnoria.jaltelix.Init;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using com.galnoria.jaltelix.Init.Logger;

namespace com.galnoria.jaltelix.IoLink.Parser
{
    public class TracePersistance
    {
        private TracePersistance()
        {
            
        }

        public static void SaveRawToHexTxt(List<List<byte>> rawTrace, string path, IOperationProgress progress)
        {
            // The progress total is the frame count, one step per written line.
            progress.Init("Save raw txt trace...", (ulong)rawTrace.Count);
            using (StreamWriter sw = new StreamWriter(path, false))
            {
                foreach (List<byte> messageBytes in rawTrace)
                {
                    string parsedByteString = messageBytes.getByteStringFromByteArray();
                    if (!parsedByteString.IsNullOrEmpty())
                    {
                        sw.WriteLine(parsedByteString);
                    }
                    else
                    {
                        // An empty frame aborts the save; lines already written stay in the file
                        // because the using block still disposes the writer.
                        throw new InvalidDataException("Data cannot be null or empty");
                    }

                    progress.Next("");
                    // Checked after the line is written, so a cancelled save keeps the current
                    // frame.
                    if (progress.IsCanceled)
                    {
                        break;
                    }
                }
            }
        }

        public static List<List<byte>> LoadRawFromHexTxt(string path, IOperationProgress progress)
        {
            // The file is read once here only to count lines for the progress total.
            progress.Init("Load raw txt trace...", (ulong)File.ReadLines(path).Count());

            List<List<byte>> rawTrace = new List<List<byte>>();
            string line;

            bool emptyFlag = false;

            using (System.IO.StreamReader file = new System.IO.StreamReader(path))
            {
                while ((line = file.ReadLine()) != null)
                {
                    // Lines that parse to no bytes are skipped, with one warning per file however
                    // many there are.
                    if (!Utils.Utils.parseByteStringToByteArray(line).IsNullOrEmpty())
                    {
                        rawTrace.Add(Utils.Utils.parseByteStringToByteArray(line));
                    }
                    else if (!emptyFlag)
                    {
                        ActiveLogger.UILogger.Warning(ModuleName.IODD,"Line is trace file [" + path + "] is empty. The file can be currupted");
                        emptyFlag = true;
                    }
                    progress.Next("");
                    if (progress.IsCanceled)
                    {
                        break;
                    }
                }
            }
            // After a cancel this holds the frames read so far.
            return rawTrace;
        }

        public static void SaveToXML(TraceObj trace, string path, IOperationProgress progress)
        {
            progress.Init("Save xml trace...", 1);

            XmlSerializer serializer = new XmlSerializer(typeof(TraceObj));
            // StreamWriter(path) replaces any existing file.
            using (TextWriter textWriter = new StreamWriter(path))
            {
                serializer.Serialize(textWriter, trace);
            }

            progress.Next("");
        }

        public static TraceObj LoadFromXML(string path, IOperationProgress progress)
        {
            progress.Init("Load xml trace...", 1);

            XmlSerializer deserializer = new XmlSerializer(typeof(TraceObj));
            TraceObj traceObj;
            using (TextReader textReader = new StreamReader(path))
            {
                // DirectPage's bytes, ISDU flag and PD lengths come back through their string or
                // bool properties; its IDs are recomputed from Bytes, not read from their
                // elements.
                traceObj = (TraceObj)deserializer.Deserialize(textReader);
            }

            progress.Next("");

            return traceObj;
        }

        public static void SaveSegmentToXML(TraceSegment segment, string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(TraceSegment));
            using (TextWriter textWriter = new StreamWriter(path))
            {
                serializer.Serialize(textWriter, segment);
            }
        }

        public static TraceSegment LoadSegmentFromXML(string path)
        {
            // Same as the trace XML load but for TraceSegment, with no progress reporting.
            XmlSerializer deserializer = new XmlSerializer(typeof(TraceSegment));
            TraceSegment segment;
            using (TextReader textReader = new StreamReader(path))
            {
                segment = (TraceSegment)deserializer.Deserialize(textReader);
            }
            return segment;
        }
    }
}
