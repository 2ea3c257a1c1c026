using com.galnoria.jaltelix.IoLink.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using com.galnoria.jaltelix.Utils;
using com.galnoria.jaltelix.Init;
using com.galnoria.jaltelix.Init.Logger;

namespace com.galnoria.jaltelix.IoLink.Parser
{
    /// <summary>
    /// Turns raw recordings into a TraceObj one message at a time; can also cut the trace into
    /// segments and carry mode and direct page state across them.
    /// </summary>
    public sealed class Parser
    {
        private ParseOptions _options;
        private TraceObj _trace;
        private RawMessageParser _rawMessageParser;
        private ModeParser _modeParser;
        private DirectPageParser _directPageParser;
        private MessageParser _messageParser;
        private ProcessDataParser _pdParser;
        private OnRequestDataParser _odParser;
        private TraceMessage _prevMessage;
        private MSeqState _mseqState;

        public delegate void ParserErrorDelegate(string errorMessage);
        public event ParserErrorDelegate ParserErrorEvent;

        /// <summary>
        /// Resets all per-trace state. The first TraceMode always holds the segment's entry
        /// parameters, so a continued segment resumes in the mode the previous one ended in.
        /// </summary>
        private void Init(TraceSegment segment, ParseOptions options)
        {
            _options = options;
            _trace = new TraceObj();

            TraceMode traceMode = new TraceMode() { Parameters = segment.EnterModePars };
            _trace.TraceObjects.Add(traceMode);
            _trace.DirectPage = options.mergeDirPageWith(segment.DirPage);

            _rawMessageParser = new RawMessageParser(options.RawMessageDirType);
            _modeParser = new ModeParser(_trace, traceMode.Parameters);
            _directPageParser = new DirectPageParser(_trace.DirectPage);
            _messageParser = new MessageParser();
            _pdParser = new ProcessDataParser(_trace.DirectPage);
            _odParser = new OnRequestDataParser();
            _prevMessage = null;
            // Pairing always restarts expecting a master frame, so a segment boundary must not
            // fall inside an M-sequence.
            _mseqState = MSeqState.MasterMessage;
        }

        public Parser(ParseOptions options) { Init(new TraceSegment(), options); }
        public Parser(TraceSegment segment, ParseOptions options) { Init(segment, options); }

        /// <summary>
        /// Feeds one raw frame. Returns the composed pair, an event-only message, or null while the
        /// device half of a pair is still awaited. A null or empty frame stands for a missing
        /// device reply.
        /// </summary>
        public TraceMessage NewRawMessage(List<byte> data, bool parseOD)
        {
            // After StopTracing the parser is closed; a new one is needed, or GetNewTraceSegment
            // must be called before stopping.
            if (_mseqState == MSeqState.LastMessage)
            {
                throw new InvalidOperationException("Wrong state, tracing has been already stopped");
            }

            TraceMessage message;
            RawMessage raw;
            TraceMode currentMode;

            if (!data.IsNullOrEmpty())
            {
                raw = _rawMessageParser.Parse(data);
                _rawMessagesList.Add(raw);
                // Only the last 100 frames are kept; pairing only looks back to the nearest
                // non-event frame.
                if (_rawMessagesList.Count > 100) { _rawMessagesList.RemoveAt(0); }

                // The first frame after Init or after stopping has no predecessor, so its counter
                // is accepted as is.
                if (_previousFlowCounter != INVALID_FLOW_COUNTER)
                {
                    // Flow counter of current raw message should be 1 bigger than previous.
                    // ATTENTION! if trace corrupted then counters can be inconsistent
                    if (raw.FlowCounter != ((_previousFlowCounter + 1) & FLOW_COUNTER_MASK))
                    {
                        string errorMessage = string.Format("Trace messages are not consistent. Counters: current: {0}, previous: {1}",
                            raw.FlowCounter, _previousFlowCounter);
                        ParserErrorEvent?.Invoke(errorMessage);
                        // A counter gap stops parsing altogether; subscribers get the text before
                        // the exception is thrown.
                        throw new Exception(errorMessage);
                    }
                }
                _previousFlowCounter = raw.FlowCounter;
            }
            else
            {
                com.galnoria.jaltelix.Init.Logger.ActiveLogger.Warning(com.galnoria.jaltelix.Init.Logger.ModuleName.IoLink, "Message is invalid", null);
                // Without a pending master frame no reply is missing.
                if (_mseqState != MSeqState.DeviceMessage) return null;
            }

            // A null or empty frame (data == null for the synthetic call from EndOfRawMessages)
            // forces the pending master frame out without a device reply.
            message = ComposeMasterDevicePairMessage(data.IsNullOrEmpty());
            if (message == null) return null; // TraceMessage is not composed. Wait for one more RawMessage
            if (message.EventMessage != null)
            {
                // Trigger event is considered as a single event in the first level of OO model, not as separate TraceMessage even though it contains Device RawMessage only
                // it allows to avoid wrong updating MSeqNumber and exclude error messages related to timing, message timeout, etc.
                return message;
            }
            // Counts only real M-sequences. Parse uses it as the progress total for the On-request
            // Data pass.
            _trace.MSeqNumber++;

            if (_prevMessage != null) // The goal is to fill MasterCycleTime and DeviceMinCycleTime parameters
                _messageParser.ParseAndCheckCycleTiming(_prevMessage, message, _trace.DirectPage.MasterCycleTime);

            currentMode = (TraceMode)_trace.TraceObjects.Last(); // Read last TraceMode of TraceObj
            // Uses the previous pair, so this must run before _prevMessage is moved to the current
            // message.
            _modeParser.MonitorCommlost(message, _prevMessage);

            if (_messageParser.PreParse(message, currentMode.Parameters))
            {
                TraceMode newTraceMode = _modeParser.CheckStartOfNewCommunication(message, currentMode.Parameters);
                if (newTraceMode != null)
                {
                    // New _traceMode is composed
                    currentMode = newTraceMode;
                    // A new communication starts a fresh mode, and process data interleave buffers
                    // must not carry over from the old one.
                    _trace.TraceObjects.Add(newTraceMode);

                    // Reset _pdParser
                    _pdParser = new ProcessDataParser(_trace.DirectPage);
                }

                // Try to infer _traceMode parameters and use them in direct page parsing
                if (_modeParser.ModeParametersParser.Infer(message, _trace.DirectPage))
                {
                    _directPageParser.UpdateDirectPageUsingModeParameters(currentMode.Parameters);

                    // When _traceMode parameters are updated then new value can be up propagated to all previous messages
                    ModeParametersParser.PropagateUpModeParameters(currentMode.Parameters, currentMode.Messages);
                }
            }
            // PostParse runs for every message even when PreParse fails, so the message is still
            // recorded in the current mode.
            _messageParser.PostParse(message, currentMode.Parameters);

            // Filling MessageList
            currentMode.Messages.Add(message);

            if (message.ch == MessageChannel.PD)
            {
                _pdParser.ProcessMessage(message);
            }
            else if ((message.OD != null) && (message.ch == MessageChannel.PAGE))
            {
                if (message.type == MesType.CMD)
                {
                    bool contParamsAreUpdated = false;
                    // A command can start a new communication. The returned mode is appended here,
                    // but currentMode stays the old one for the rest of this message.
                    TraceMode startCommunicationTraceMode = _modeParser.ParseCommand(
                        message, currentMode.Parameters, _trace.DirectPage, out contParamsAreUpdated);

                    if (contParamsAreUpdated)
                    {
                        // When _traceMode parameters are updated then new value can be up propagated to all previous messages
                        ModeParametersParser.PropagateUpModeParameters(currentMode.Parameters, currentMode.Messages);
                    }
                    if (startCommunicationTraceMode != null)
                    {
                        _trace.TraceObjects.Add(startCommunicationTraceMode);
                    }
                }
                else
                {
                    // Only not Command Direct Page messages are passed to DirPageParser
                    _directPageParser.ExtractParameter(message);
                }
            }

            _prevMessage = message;

            // Process On-request Data
            if (parseOD) NewMSeqForOD(message, currentMode);
            else currentMode.TraceObjects.Add(message);
            return message;
        }

        /// <summary>
        /// The On-request Data parser state is reset at the start of each communication so ISDU
        /// transfers never span a restart.
        /// </summary>
        private void NewMSeqForOD(TraceMessage message, TraceMode mode)
        {
            if (message.startOfNewCommunication)
            {
                _odParser = new OnRequestDataParser();
            }

            _odParser.ProcessMessage(message, mode.TraceObjects);
        }

        /// <summary>
        /// Tells whether the recording is a good place to cut. A cut is forced at twice
        /// SegmentSize; from SegmentSize on it is allowed only while On-request Data is idle and
        /// the last message is idle, process data, an event reset, or the end of a page read. For
        /// example, with SegmentSize 1000, size 1500 cuts only when idle, and size 2000 always
        /// cuts.
        /// </summary>
        public bool CheckNewTraceSegment(ulong rawMessageSize)
        {
            // Last completed TraceMessage of current segment
            List<TraceMessage> masterDevicesPairList = ((TraceMode)_trace.TraceObjects.Last()).Messages;
            TraceMessage lastMessage = masterDevicesPairList.Count == 0 ? null : masterDevicesPairList.Last();

            bool isEndOfOD = (lastMessage != null) &&
                (lastMessage.ch == MessageChannel.PAGE) && (lastMessage.dir == MessageDirection.Read);
            bool isTypicalPedestals = (lastMessage != null) &&
                ((lastMessage.type == MesType.ISDUIdle) || (lastMessage.ch == MessageChannel.PD) || isEndOfOD || (lastMessage.type == MesType.EventResetStatus));

            // && binds tighter than ||, so an empty mode counts as idle whatever the OD parser
            // state.
            bool isIdleOD = (lastMessage == null) || _odParser.IsIdle && isTypicalPedestals;

            return (rawMessageSize >= 2 * _options.SegmentSize) || ((rawMessageSize >= _options.SegmentSize) && isIdleOD);
        }

        /// <summary>
        /// The entry timestamp falls back to the device frame and the exit timestamp to the master
        /// frame when a pair is incomplete.
        /// </summary>
        public static TraceSegment FillTraceSegment(TraceSegment segment, TraceObj trace, List<List<byte>> rawMessageData)
        {
            segment.DirPage = trace.DirectPage;
            TraceMode enterMode = (TraceMode)trace.TraceObjects.First();
            segment.EnterModePars = enterMode.Parameters;
            if (enterMode.Messages.Count > 0)
            {
                var timestampOfTheFirstMaster = enterMode.Messages.First().MasterMessage ?? enterMode.Messages.First().DeviceMessage;
                segment.EnterTimestampMicroSec = timestampOfTheFirstMaster.TimestampMicroSec;
            }
            TraceMode exitMode = (TraceMode)trace.TraceObjects.Last();
            segment.ExitModePars = exitMode.Parameters;
            if (exitMode.Messages.Count > 0)
            {
                var timestampOfTheLastDevice = exitMode.Messages.Last().DeviceMessage ?? exitMode.Messages.Last().MasterMessage;
                segment.ExitTimestampMicroSec = timestampOfTheLastDevice.TimestampMicroSec;
            }
            segment.RawMessages = rawMessageData;
            return segment;
        }

        /// <summary>
        /// Closes the current segment and re-inits this parser so the next one starts with the same
        /// direct page and the exit mode as its entry mode.
        /// </summary>
        public TraceSegment GetNewTraceSegment(List<List<byte>> rawMessageData)
        {
            TraceSegment segment = FillTraceSegment(new TraceSegment(), _trace, rawMessageData);
            // Creation of new TraceSegment for next trace part
            TraceSegment nextTraceSegment = new TraceSegment()
            {
                DirPage = segment.DirPage,
                EnterModePars = segment.ExitModePars,
                EnterTimestampMicroSec = segment.ExitTimestampMicroSec
            };

            // Initialize parser
            Init(nextTraceSegment, _options);

            return segment;
        }

        public TraceObj StopTracing(bool parseOD)
        {
            EndOfRawMessages(parseOD);

            return _trace;
        }

        /// <summary>
        /// Second pass: each mode's queued messages are taken out and fed again through
        /// NewMSeqForOD, which rebuilds TraceObjects with OD objects. Returns null when cancelled;
        /// the mode being rebuilt then keeps its queued messages.
        /// </summary>
        private TraceObj ParseOD(IOperationProgress progress)
        {
            foreach (TraceMode traceMode in _trace.TraceObjects)
            {
                List<TraceObject> messageObjects = traceMode.TraceObjects;
                traceMode.TraceObjects = new List<TraceObject>();
                foreach (TraceMessage message in messageObjects)
                {
                    if (progress.IsCanceled) { traceMode.TraceObjects = messageObjects; return null; }
                    progress.Next("");
                    NewMSeqForOD(message, traceMode);
                }
            }
            return _trace;
        }

        /// <summary>
        /// Parses a whole segment. If cancelled, returns what was parsed so far; modes the OD pass
        /// has not finished keep their plain messages.
        /// </summary>
        public static TraceObj Parse(TraceSegment segment, ParseOptions options, IOperationProgress progress)
        {
            Parser parser = new Parser(segment, options);

            List<List<byte>> rawTrace = segment.RawMessages;

            if (rawTrace == null) throw new NullReferenceException();

            // Init progress
            progress.Init("Parse messages...", (ulong)rawTrace.Count);

            foreach (List<byte> rawMessageByteArray in rawTrace)
            {
                if (progress.IsCanceled) return parser.StopTracing(false);
                parser.NewRawMessage(rawMessageByteArray, false);
                progress.Next("");
            }

            TraceObj trace = parser.StopTracing(false);

            if (options.IsParseOD && trace.MSeqNumber > 0)
            {
                progress.Init("Parse On-request Data...", trace.MSeqNumber);
                parser.ParseOD(progress);
            }

            return trace;
        }

        ////////////////////////////////////////////////////////////////////////////////
        // Private part ////////////////////////////////////////////////////////////////

        private List<RawMessage> _rawMessagesList = new List<RawMessage>();
        /// <summary>
        /// 0xFF can never come from a 4-bit counter, so it works as a "no previous frame" marker.
        /// </summary>
        private byte _previousFlowCounter = INVALID_FLOW_COUNTER;
        private const byte INVALID_FLOW_COUNTER = 0xff;
        private const byte FLOW_COUNTER_MASK = 0x0f;

        private enum MSeqState : int
        {
            MasterMessage,
            DeviceMessage,
            LastMessage
        };

        /// <summary>
        /// Builds master/device pairs from the newest raw frame. An event frame stands alone. A
        /// device frame without a master produces an error-flagged message. A second master frame
        /// before any reply closes the pending one as "no device response".
        /// </summary>
        private TraceMessage ComposeMasterDevicePairMessage(bool endOfTrace)
        {
            TraceMessage mesPair = null;
            if (_rawMessagesList.IsNullOrEmpty()) throw new Exception("Trace is invalid");

            // For a missing reply the pending master frame is the newest non-event frame.
            RawMessage rawMes = (endOfTrace ? _rawMessagesList.LastOrDefault(r => r.Direction != RawMessageDirection.Event) : null) ?? _rawMessagesList.Last();
            if (rawMes.Direction == RawMessageDirection.Event)
            {
                // event message is not related to master-device pairs
                mesPair = new TraceMessage();
                mesPair.EventMessage = rawMes;
            }
            else
            {
                // find previous non-event raw message
                RawMessage previousMessage = null;
                for (int i = _rawMessagesList.Count - 2; i >= 0; i--)
                {
                    if (_rawMessagesList[i].Direction != RawMessageDirection.Event)
                    {
                        previousMessage = _rawMessagesList[i];
                        break;
                    }
                }

                switch (_mseqState)
                {
                    case MSeqState.MasterMessage:
                        {
                            if (rawMes.Direction == RawMessageDirection.Device)
                            {
                                mesPair = new TraceMessage();
                                mesPair.DeviceMessage = rawMes;
                                mesPair.Errors.Add("No master message before device message");
                            }
                            else _mseqState = MSeqState.DeviceMessage;
                        }
                        break;
                    case MSeqState.DeviceMessage:
                        {
                            mesPair = new TraceMessage();
                            // For a new master frame the state stays DeviceMessage, so it becomes the
                            // pending one and the frame before it is closed. For a missing reply the
                            // pending frame, rawMes, is closed and none is left pending.
                            if (endOfTrace || rawMes.Direction == RawMessageDirection.Master || previousMessage == null)
                            {
                                mesPair.MasterMessage = endOfTrace || previousMessage == null ? rawMes : previousMessage;
                                mesPair.Errors.Add("No device response message");
                                if (endOfTrace) _mseqState = MSeqState.MasterMessage;
                            }
                            else
                            {
                                mesPair.MasterMessage = previousMessage;
                                mesPair.DeviceMessage = rawMes;
                                _mseqState = MSeqState.MasterMessage;
                            }
                        }
                        break;
                    default:
                        {
                            throw new NotImplementedException(string.Format("message [{0}] has not implemented yet", _mseqState));
                        }
                }
            }
            return mesPair;
        }

        /// <summary>
        /// Flushes a master frame still waiting for its reply, then locks the parser against
        /// further input.
        /// </summary>
        private void EndOfRawMessages(bool parseOD)
        {
            if (_mseqState == MSeqState.LastMessage)
            {
                throw new InvalidOperationException("Wrong state, tracing has been already stopped");
            }

            if (_mseqState == MSeqState.DeviceMessage)
            {
                // Missed devise message on the last M-seq
                NewRawMessage(null, parseOD);
            }

            _mseqState = MSeqState.LastMessage;
            _previousFlowCounter = INVALID_FLOW_COUNTER;
        }
    }
}
