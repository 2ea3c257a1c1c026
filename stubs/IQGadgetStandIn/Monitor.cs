using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace IQGadgetStandIn
{
    /// <summary>
    /// Monitor mode: after StartTracing (0x40 [baudrate 0 auto, 1..3 COM1..COM3]) the gadget records
    /// the M-sequences its IO-Link port runs and sends each half as an unsolicited frame (channel 2,
    /// command 0x80) until StopTracing (0x41), a change of mode or the end of the connection. The port
    /// starts its device up (wake-up, MasterIdent, direct page reads, master cycle time, Preoperate),
    /// reads the device identification over ISDU in preoperate and then, if its mode is operate,
    /// runs operate cycles with the device's counter as PD in and the stored PD out.
    /// A raw frame is a state byte (bits 0-3 flow counter, bit 7 set for the device half; an event
    /// frame has no octets and its type in bits 4-7), a 48-bit big-endian time stamp in ticks of
    /// 1/1.152 µs and the UART octets of one M-sequence half.
    /// </summary>
    public sealed partial class GadgetState
    {
        #region Constants and fields

        private const byte MonitorFrameCommand = 0x80;
        private const byte StartTracingCommand = 0x40, StopTracingCommand = 0x41;

        // The recording thread wakes every tick and sends the cycles that are due, at most this many.
        private const int MonitorTickMs = 2, MaxCyclesPerTick = 16;

        // The port wakes the device up shortly after the monitor is armed.
        private const double StartDelayMicroSec = 10000;
        private const double TicksPerMicroSec = 1.152;
        // Device response time and the pause after a cycle, in bit times
        private const int ResponseBits = 5, PauseBits = 11;

        // Master commands (direct page address 0) and the wake-up event type
        private const byte CommandFallback = 0x5A, CommandMasterIdent = 0x95, CommandPdOutOperate = 0x98,
            CommandDeviceOperate = 0x99, CommandPreoperate = 0x9A;
        private const byte EventWakeUp = 1;

        // ISDU read with 8-bit index (service 9, length 3); vendor name, product name, serial number
        private const byte IsduReadRequest = 0x93;
        private static readonly byte[] IdentificationIndexes = { 0x10, 0x12, 0x15 };

        /// <summary>
        /// The running recording; null while the monitor is not tracing.
        /// </summary>
        private MonitorSession _monitor;

        #endregion

        #region Properties

        /// <summary>
        /// Sends an unsolicited frame (channel, command, data) to the connected client.
        /// </summary>
        public Action<byte, byte, byte[]> SendUnsolicited { get; set; }

        #endregion

        #region Types

        /// <summary>
        /// Where the port's script of cycles leads: nothing, preoperate or operate.
        /// </summary>
        private enum PortPhase
        {
            Off,
            Preoperate,
            Operate
        }

        /// <summary>
        /// M-sequence type and octet counts of one communication mode.
        /// </summary>
        private sealed class Framing
        {
            public int Type, OdLength, PdInLength, PdOutLength;
        }

        private sealed class MonitorSession
        {
            public readonly Stopwatch Clock = Stopwatch.StartNew();
            public readonly Queue<Action> Script = new Queue<Action>();
            public byte Baudrate;
            public PortPhase Phase;
            public bool PdOutValid;
            public int FlowCounter;
            public double BusMicroSec = StartDelayMicroSec;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Ends a recording when the client goes away.
        /// </summary>
        public void LinkClosed()
        {
            lock (_sync)
            {
                _monitor = null;
            }
        }

        private byte[] HandleMonitor(byte command, byte[] data)
        {
            switch (command)
            {
                case StartTracingCommand:
                    if (data.Length != 1 || data[0] > 3)
                    {
                        return Reply(StatusBadValue);
                    }
                    MonitorSession session = new MonitorSession { Baudrate = data[0] };
                    _monitor = session;
                    new Thread(() => RecordPort(session)) { IsBackground = true, Name = "IQGadgetStandIn monitor" }.Start();
                    return Reply(StatusOk);
                case StopTracingCommand:
                    if (data.Length != 0)
                    {
                        return Reply(StatusBadValue);
                    }
                    _monitor = null;
                    return Reply(StatusOk);
                default:
                    return Reply(StatusUnknownCommand);
            }
        }

        #endregion

        #region Recording

        /// <summary>
        /// Runs the port cycles in step with the clock. Frames are sent under the state lock, so
        /// none follows the reply to StopTracing.
        /// </summary>
        private void RecordPort(MonitorSession session)
        {
            while (true)
            {
                Thread.Sleep(MonitorTickMs);
                lock (_sync)
                {
                    if (_monitor != session || Mode != ModeMonitor)
                    {
                        if (_monitor == session)
                        {
                            _monitor = null;
                        }
                        return;
                    }
                    double now = session.Clock.Elapsed.TotalMilliseconds * 1000;
                    for (int i = 0; i < MaxCyclesPerTick && session.BusMicroSec <= now; i++)
                    {
                        RunPortCycle(session, now);
                    }
                }
            }
        }

        /// <summary>
        /// Without a communicating device, or at a baudrate other than the device's, there is nothing
        /// the monitor can decode; the port starts up again when the device answers.
        /// </summary>
        private void RunPortCycle(MonitorSession session, double now)
        {
            if (!Communicating || (session.Baudrate != 0 && session.Baudrate != ReadPortParameter(55)[0]))
            {
                session.Script.Clear();
                session.Phase = PortPhase.Off;
                session.BusMicroSec = now + MonitorTickMs * 1000;
                return;
            }
            if (session.Script.Count == 0)
            {
                PlanPort(session);
            }
            session.Script.Dequeue()();
        }

        /// <summary>
        /// Queues the next cycles: the start-up into preoperate, the switch to operate or back (via
        /// fallback), the PD out validity command, or one idle cycle.
        /// </summary>
        private void PlanPort(MonitorSession session)
        {
            Framing startup = new Framing { Type = 0, OdLength = 1 };
            Framing preoperate = PreoperateFraming();
            Framing operate = OperateFraming();
            switch (session.Phase)
            {
                case PortPhase.Off:
                    byte[] page = DirectPage(preoperate, operate);
                    session.Script.Enqueue(() => SendEvent(session, EventWakeUp));
                    session.Script.Enqueue(() => Cycle(session, startup, 0x20, CommandMasterIdent));
                    for (byte address = 2; address <= 13; address++)
                    {
                        byte read = (byte)(0xA0 | address), value = page[address];
                        session.Script.Enqueue(() => Cycle(session, startup, read, value));
                    }
                    session.Script.Enqueue(() => Cycle(session, startup, 0x21, page[1]));
                    session.Script.Enqueue(() => Cycle(session, startup, 0x20, CommandPreoperate));
                    foreach (byte index in IdentificationIndexes)
                    {
                        PlanIsduRead(session, preoperate, index);
                    }
                    session.Phase = PortPhase.Preoperate;
                    break;
                case PortPhase.Preoperate when PortMode == PortOperate:
                    session.Script.Enqueue(() => Cycle(session, preoperate, 0x20, CommandDeviceOperate));
                    session.PdOutValid = false;
                    session.Phase = PortPhase.Operate;
                    break;
                case PortPhase.Preoperate:
                    session.Script.Enqueue(() => Cycle(session, preoperate, 0xF1));
                    break;
                case PortPhase.Operate when PortMode != PortOperate:
                    session.Script.Enqueue(() => Cycle(session, operate, 0x20, CommandFallback));
                    session.Phase = PortPhase.Off;
                    break;
                case PortPhase.Operate when PdOutValid != session.PdOutValid:
                    byte command = PdOutValid ? CommandPdOutOperate : CommandDeviceOperate;
                    session.Script.Enqueue(() => Cycle(session, operate, 0x20, command));
                    session.PdOutValid = PdOutValid;
                    break;
                default:
                    session.Script.Enqueue(() => Cycle(session, operate, 0xF1));
                    break;
            }
        }

        /// <summary>
        /// ISDU read of an 8-bit index: the request (START 0x70, then COUNT 0x61...), one busy cycle
        /// while the device works, the response (START 0xF0, then COUNT 0xE1...), then IDLE.
        /// </summary>
        private void PlanIsduRead(MonitorSession session, Framing framing, byte index)
        {
            byte[] request = WithIsduCheck(new List<byte> { IsduReadRequest, index });
            IsduEntry entry;
            ushort error = FindIsdu(index, 0, out entry);
            List<byte> response = error != 0
                ? new List<byte> { 0xC4, (byte)(error >> 8), (byte)error }
                : entry.Value.Length + 2 <= 15
                    ? new List<byte> { (byte)(0xD0 | (entry.Value.Length + 2)) }
                    : new List<byte> { 0xD1, (byte)(entry.Value.Length + 3) };
            if (error == 0)
            {
                response.AddRange(entry.Value);
            }
            PlanSegments(session, framing, request, 0x70, 0x60);
            session.Script.Enqueue(() => Cycle(session, framing, 0xF0, 0x01));
            PlanSegments(session, framing, WithIsduCheck(response), 0xF0, 0xE0);
            session.Script.Enqueue(() => Cycle(session, framing, 0xF1));
        }

        private void PlanSegments(MonitorSession session, Framing framing, byte[] bytes, byte start, byte count)
        {
            for (int k = 0; k * framing.OdLength < bytes.Length; k++)
            {
                byte control = k == 0 ? start : (byte)(count | (k & 0x0F));
                byte[] segment = bytes.Skip(k * framing.OdLength).Take(framing.OdLength).ToArray();
                session.Script.Enqueue(() => Cycle(session, framing, control, segment));
            }
        }

        /// <summary>
        /// Appends the ISDU check byte, which makes the XOR of all bytes zero.
        /// </summary>
        private static byte[] WithIsduCheck(List<byte> bytes)
        {
            bytes.Add(bytes.Aggregate((byte)0, (check, b) => (byte)(check ^ b)));
            return bytes.ToArray();
        }

        #endregion

        #region Frames

        /// <summary>
        /// One M-sequence. Master half: MC, CKT, PD out, OD on a write; device half: OD on a read,
        /// PD in, CKS. The OD given is padded with zeros to the mode's length. Each operate cycle
        /// reads the next counter value.
        /// </summary>
        private void Cycle(MonitorSession session, Framing framing, byte control, params byte[] od)
        {
            bool isRead = (control & 0x80) != 0;
            byte[] odOctets = od.Concat(new byte[framing.OdLength]).Take(framing.OdLength).ToArray();
            List<byte> master = new List<byte> { control, (byte)(framing.Type << 6) };
            master.AddRange(PdOut.Concat(new byte[framing.PdOutLength]).Take(framing.PdOutLength));
            List<byte> device = new List<byte>();
            if (isRead)
            {
                device.AddRange(odOctets);
            }
            else
            {
                master.AddRange(odOctets);
            }
            if (framing.PdInLength > 0)
            {
                _pdInCounter += _isdu[CounterStepIndex].Value[0];
                device.AddRange(BigEndian(_pdInCounter, framing.PdInLength));
            }
            device.Add(0); // CKS: no event, PD in valid
            master[1] |= Checksum6(master);
            device[device.Count - 1] |= Checksum6(device);

            double octetMicroSec = 11e6 / new[] { 4800, 38400, 230400 }[ReadPortParameter(55)[0] - 1];
            double deviceAt = session.BusMicroSec + (master.Count + ResponseBits / 11.0) * octetMicroSec;
            SendRawFrame(session, 0x00, session.BusMicroSec, master);
            SendRawFrame(session, 0x80, deviceAt, device);
            double minCycleMicroSec = (ReadPortParameter(41)[0] << 8 | ReadPortParameter(41)[1]) * 100.0;
            session.BusMicroSec = Math.Max(session.BusMicroSec + minCycleMicroSec,
                deviceAt + (device.Count + PauseBits / 11.0) * octetMicroSec);
        }

        private void SendEvent(MonitorSession session, byte eventType)
        {
            SendRawFrame(session, (byte)(eventType << 4), session.BusMicroSec, new List<byte>());
            session.BusMicroSec += 1000;
        }

        private void SendRawFrame(MonitorSession session, byte state, double atMicroSec, List<byte> octets)
        {
            ulong ticks = (ulong)(atMicroSec * TicksPerMicroSec);
            List<byte> frame = new List<byte> { (byte)(state | session.FlowCounter) };
            session.FlowCounter = (session.FlowCounter + 1) & 0x0F;
            for (int shift = 40; shift >= 0; shift -= 8)
            {
                frame.Add((byte)(ticks >> shift));
            }
            frame.AddRange(octets);
            SendUnsolicited?.Invoke(ChannelMonitor, MonitorFrameCommand, frame.ToArray());
        }

        /// <summary>
        /// IO-Link checksum of one M-sequence half whose checksum bits are still zero: the XOR of
        /// 0x52 and every octet, compressed to 6 bits (bit 5 = c7^c5^c3^c1, bit 4 = c6^c4^c2^c0,
        /// bits 3..0 = c7^c6, c5^c4, c3^c2, c1^c0).
        /// </summary>
        private static byte Checksum6(IEnumerable<byte> octets)
        {
            int c = octets.Aggregate(0x52, (x, b) => x ^ b);
            int Bit(int i) => (c >> i) & 1;
            return (byte)((Bit(7) ^ Bit(5) ^ Bit(3) ^ Bit(1)) << 5 | (Bit(6) ^ Bit(4) ^ Bit(2) ^ Bit(0)) << 4 |
                          (Bit(7) ^ Bit(6)) << 3 | (Bit(5) ^ Bit(4)) << 2 | (Bit(3) ^ Bit(2)) << 1 | (Bit(1) ^ Bit(0)));
        }

        #endregion

        #region Device description

        /// <summary>
        /// Preoperate: type 0 with one OD octet, type 1 with more.
        /// </summary>
        private Framing PreoperateFraming()
        {
            int od = ReadPortParameter(43)[0];
            return new Framing { Type = od == 1 ? 0 : 1, OdLength = od };
        }

        private Framing OperateFraming()
        {
            return new Framing
            {
                Type = ReadPortParameter(44)[0] & 3,
                OdLength = ReadPortParameter(45)[0],
                PdInLength = PdByteCount(ReadPortParameter(48)),
                PdOutLength = PdByteCount(ReadPortParameter(49))
            };
        }

        /// <summary>
        /// [unit is byte, length]: a length in bits takes whole octets.
        /// </summary>
        private static int PdByteCount(byte[] length)
        {
            return length[0] != 0 ? length[1] : (length[1] + 7) / 8;
        }

        /// <summary>
        /// Direct page 1 as the device reports it, with the master cycle time the port runs (the
        /// device's minimum) at address 1.
        /// </summary>
        private byte[] DirectPage(Framing preoperate, Framing operate)
        {
            byte[] page = new byte[16];
            int minCycle = ReadPortParameter(41)[0] << 8 | ReadPortParameter(41)[1];
            page[1] = page[2] = CycleTimeOctet(minCycle);
            bool hasPd = operate.PdInLength + operate.PdOutLength > 0;
            int preoperateCode = preoperate.OdLength == 1 ? 0 : preoperate.OdLength == 2 ? 1 : preoperate.OdLength == 8 ? 2 : 3;
            int operateCode = operate.OdLength == 1 ? 0 : operate.OdLength == 2 ? (hasPd ? 5 : 1) : operate.OdLength == 8 ? 6 : 7;
            page[3] = (byte)(preoperateCode << 4 | operateCode << 1 | (ReadPortParameter(46)[0] != 0 ? 1 : 0));
            page[4] = ReadPortParameter(47)[0];
            page[5] = (byte)(PdLengthOctet(ReadPortParameter(48)) | (ReadPortParameter(42)[0] != 0 ? 0x40 : 0));
            page[6] = PdLengthOctet(ReadPortParameter(49));
            ReadPortParameter(51).CopyTo(page, 7);
            ReadPortParameter(52).CopyTo(page, 9);
            ReadPortParameter(53).CopyTo(page, 12);
            return page;
        }

        /// <summary>
        /// Cycle time in 0.1 ms as time base (bits 7-6) and multiplier: 0.1 ms steps up to 6.3 ms,
        /// then 6.4 ms + 0.4 ms steps, then 32 ms + 1.6 ms steps.
        /// </summary>
        private static byte CycleTimeOctet(int tenthMs)
        {
            return tenthMs < 64 ? (byte)tenthMs
                : tenthMs < 320 ? (byte)(0x40 | (tenthMs - 64) / 4)
                : (byte)(0x80 | Math.Min(63, (tenthMs - 320) / 16));
        }

        /// <summary>
        /// Bit 7 set: length in octets minus one; clear: length in bits.
        /// </summary>
        private static byte PdLengthOctet(byte[] length)
        {
            return length[0] != 0 ? (byte)(0x80 | (length[1] - 1)) : length[1];
        }

        #endregion
    }
}
