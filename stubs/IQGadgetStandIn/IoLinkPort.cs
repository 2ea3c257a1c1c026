using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IQGadgetStandIn
{
    /// <summary>
    /// The gadget's IO-Link port and the simulated IO-Link device plugged into it: a 2-byte
    /// counter sensor (PD in = counter, PD out = 2 bytes) with an ISDU parameter store.
    /// </summary>
    public sealed partial class GadgetState
    {
        #region Constants and fields

        // PortOperatingModeIOL values
        private const byte PortCheckFault = 3, PortPreoperate = 4, PortOperate = 5;

        // The simulated device
        private const ushort DeviceVendorId = 0x0815;
        private const uint DeviceId = 0x00A1B2;
        private const ushort DeviceFunctionId = 0x0001;
        private const string DeviceSerial = "SN0001234";
        private const int PdInLength = 2, PdOutLength = 2;
        private const ushort CounterStepIndex = 0x40;

        // Events "communication lost" and "new device": single shot | notification | local (master) | instance 0
        private static readonly byte[] CommLostEvent = { 0x58, 0xFF, 0x22 };
        private static readonly byte[] NewDeviceEvent = { 0x58, 0xFF, 0x21 };

        private readonly Dictionary<ushort, IsduEntry> _isdu = new Dictionary<ushort, IsduEntry>();
        private readonly Queue<byte[]> _events = new Queue<byte[]>();
        private ushort _pdInCounter;
        private bool _newPdOutPending;
        private bool _odBusy;
        private byte _odAnswerCommand;
        private byte[] _odAnswer;

        #endregion

        #region Properties

        /// <summary>
        /// Configured port mode (parameter 30, command 0x21), a PortOperatingModeIOL value.
        /// </summary>
        public byte PortMode { get; private set; }

        /// <summary>
        /// Device power (parameter 7 and register 2 bit 7).
        /// </summary>
        public bool DevicePowered { get; private set; }

        /// <summary>
        /// Last PD out given by command 0x23.
        /// </summary>
        public byte[] PdOut { get; private set; }

        /// <summary>
        /// PD out validity as set by MasterCommand 0x98 (valid) / 0x99 (invalid).
        /// </summary>
        public bool PdOutValid { get; private set; }

        /// <summary>
        /// The counter the device sent as PD in in the last port cycle.
        /// </summary>
        public ushort PdInCounter => _pdInCounter;

        /// <summary>
        /// The device talks IO-Link while it is powered and the port is in preoperate or operate.
        /// </summary>
        private bool Communicating => DevicePowered && (PortMode == PortPreoperate || PortMode == PortOperate);

        /// <summary>
        /// State in the status byte: an IO-Link mode without a powered device shows CheckFault.
        /// </summary>
        private byte PortState => PortMode >= PortPreoperate && !DevicePowered ? PortCheckFault : PortMode;

        #endregion

        #region Port setup, parameters and changes

        private sealed class IsduEntry
        {
            public byte[] Value;
            public bool Writable;
            public int MinLength;
            public int MaxLength;
        }

        private void InitPort()
        {
            PortMode = PortOperate;
            DevicePowered = true;
            PdOut = new byte[PdOutLength];
            _parameters[14] = new byte[] { 0 };          // NPN scan mode
            _parameters[22] = new byte[] { 0, 0 };       // configured cycle time operate
            _parameters[24] = new byte[] { 0x11 };       // configured revision ID
            _parameters[25] = new byte[] { 0 };          // inspection level: no check
            _parameters[26] = new byte[] { 0, 0 };       // configured vendor ID
            _parameters[27] = new byte[] { 0, 0, 0 };    // configured device ID
            _parameters[28] = new byte[] { 0, 0 };       // configured function ID
            _parameters[29] = new byte[] { 0 };          // configured serial number (empty)
            _parameters[31] = new byte[] { 0 };          // port cycle
            _parameters[60] = new byte[] { 1 };          // data storage: Disabled
            _parameters[61] = new byte[] { 0 };          // download disabled
            _parameters[62] = new byte[] { 0 };          // upload disabled

            AddIsdu(0x10, Ascii("Sample Vendor"), false, 0, 64);
            AddIsdu(0x12, Ascii("Counter Sensor CS-2"), false, 0, 64);
            AddIsdu(0x15, Ascii(DeviceSerial), false, 0, 16);
            AddIsdu(0x18, Ascii("***"), true, 1, 32);     // application-specific tag
            AddIsdu(CounterStepIndex, new byte[] { 1 }, true, 1, 1); // PD in counter step per cycle
        }

        private void AddIsdu(ushort index, byte[] value, bool writable, int minLength, int maxLength)
        {
            _isdu[index] = new IsduEntry { Value = value, Writable = writable, MinLength = minLength, MaxLength = maxLength };
        }

        /// <summary>
        /// Port mode and the values the master learned from the connected device (41-55).
        /// </summary>
        private byte[] ReadPortParameter(byte number)
        {
            switch (number)
            {
                case 30: return new[] { PortMode };
                case 41: return new byte[] { 0, 23 };           // min cycle time 2.3 ms (0.1 ms units, MSB first)
                case 42: return new byte[] { 1 };               // SIO supported
                case 43: return new byte[] { 8 };               // OD length preoperate
                case 44: return new byte[] { 2 };               // frame type operate: M-sequence TYPE_2_x
                case 45: return new byte[] { 2 };               // OD length operate
                case 46: return new byte[] { 1 };               // ISDU supported
                case 47: return new byte[] { 0x11 };            // revision 1.1
                case 48: return new byte[] { 1, PdInLength };   // [unit is byte, length]
                case 49: return new byte[] { 1, PdOutLength };
                case 50: return new byte[] { 0 };               // no interleave mode
                case 51: return BigEndian(DeviceVendorId, 2);   // real vendor, device, function ID
                case 52: return BigEndian(DeviceId, 3);
                case 53: return BigEndian(DeviceFunctionId, 2);
                case 54: return new[] { (byte)DeviceSerial.Length }.Concat(Ascii(DeviceSerial)).ToArray();
                case 55: return new byte[] { 2 };               // baudrate COM2
                default: return null;
            }
        }

        private static byte[] BigEndian(uint value, int count)
        {
            return Enumerable.Range(0, count).Select(i => (byte)(value >> (8 * (count - 1 - i)))).ToArray();
        }

        private static byte[] Ascii(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }


        private byte[] SetPortMode(byte[] value)
        {
            return value.Length == 1 && value[0] <= PortOperate ? ChangePort(value[0], DevicePowered) : Reply(StatusBadValue);
        }

        private byte[] SetPower(bool on)
        {
            return ChangePort(PortMode, on);
        }

        /// <summary>
        /// Losing the device queues "communication lost", a device that starts to communicate
        /// "new device"; PD out is valid in operate only.
        /// </summary>
        private byte[] ChangePort(byte mode, bool powered)
        {
            bool wasCommunicating = Communicating;
            PortMode = mode;
            DevicePowered = powered;
            if (wasCommunicating != Communicating)
            {
                _events.Enqueue(Communicating ? NewDeviceEvent : CommLostEvent);
            }
            if (PortState != PortOperate)
            {
                PdOutValid = false;
            }
            return Reply(StatusOk);
        }

        #endregion

        #region IO-Link commands

        private byte[] HandleIoLink(byte command, byte[] data)
        {
            switch (command)
            {
                case 0x21: return SetPortMode(data);
                case 0x22: return data.Length == 0 ? GetStatus() : Reply(StatusBadValue);
                case 0x23: return SetPdOut(data);
                case 0x24: return StartOd(data, true);
                case 0x25: return OdAnswer(command);
                case 0x26: return StartOd(data, false);
                case 0x27: return OdAnswer(command);
                case 0x28: return data.Length == 0 ? GetEvent() : Reply(StatusBadValue);
                default: return Reply(StatusUnknownCommand);
            }
        }

        /// <summary>
        /// [status, PD in...]. Each status poll is one port cycle: it hands a new PD out to the
        /// device, finishes a running ISDU transfer, takes a data storage backup if one is due and,
        /// in operate, reads the next counter value.
        /// </summary>
        private byte[] GetStatus()
        {
            bool operate = PortState == PortOperate;
            byte status = (byte)(PortState
                | (operate && PdOutValid ? 0 : 0x08)
                | (operate ? 0 : 0x10)
                | (_events.Count > 0 ? 0x20 : 0)
                | (_odBusy ? 0x40 : 0)
                | (_newPdOutPending ? 0x80 : 0));
            _newPdOutPending = false;
            _odBusy = false;
            UploadDataStorage();
            if (!operate)
            {
                return Reply(StatusOk, status);
            }
            _pdInCounter += _isdu[CounterStepIndex].Value[0];
            return Reply(StatusOk, status, (byte)(_pdInCounter >> 8), (byte)_pdInCounter);
        }

        /// <summary>
        /// In operate PD out must have the device's length; in other modes it is kept as given.
        /// </summary>
        private byte[] SetPdOut(byte[] data)
        {
            if (data.Length == 0 || (PortState == PortOperate && data.Length != PdOutLength))
            {
                return Reply(StatusBadValue);
            }
            PdOut = data;
            _newPdOutPending = true;
            return Reply(StatusOk);
        }

        private byte[] GetEvent()
        {
            return _events.Count == 0 ? Reply(StatusOk, 0, 0, 0) : Reply(StatusOk, _events.Dequeue());
        }

        #endregion

        #region ISDU

        /// <summary>
        /// [idxLo, idxHi, sub, data...]. The answer is ready after the next port cycle (status poll);
        /// until then the transfer is busy.
        /// </summary>
        private byte[] StartOd(byte[] data, bool isWrite)
        {
            if (_odBusy || data.Length < 3 || (!isWrite && data.Length != 3))
            {
                return Reply(_odBusy ? StatusBusy : StatusBadValue);
            }
            ushort index = (ushort)(data[0] | (data[1] << 8));
            IsduEntry entry = null;
            // Without a communicating device the master answers "IO-Link communication error".
            ushort error = !Communicating ? (ushort)0x1000
                : isWrite ? WriteIsdu(index, data[2], data.Skip(3).ToArray())
                : FindIsdu(index, data[2], out entry);
            _odAnswer = error != 0
                ? new[] { (byte)(error >> 8), (byte)error }
                : new byte[] { 0 }.Concat(isWrite ? new byte[0] : entry.Value).ToArray();
            _odAnswerCommand = (byte)(isWrite ? 0x25 : 0x27);
            _odBusy = true;
            return Reply(StatusOk);
        }

        private byte[] OdAnswer(byte command)
        {
            if (_odBusy || _odAnswerCommand != command)
            {
                return Reply(_odBusy ? StatusBusy : StatusBadValue);
            }
            _odAnswerCommand = 0;
            return Reply(StatusOk, _odAnswer);
        }

        /// <summary>
        /// Finds an ISDU parameter: 0x8011 for an unknown index, 0x8012 for a subindex other than 0.
        /// </summary>
        private ushort FindIsdu(ushort index, byte subIndex, out IsduEntry entry)
        {
            return !_isdu.TryGetValue(index, out entry) ? (ushort)0x8011 : subIndex != 0 ? (ushort)0x8012 : (ushort)0;
        }

        /// <summary>
        /// Index 0 subindex 1 is the MasterCommand: 0x98 PD out valid, 0x99 invalid (operate only).
        /// </summary>
        private ushort WriteIsdu(ushort index, byte subIndex, byte[] value)
        {
            if (index == 0)
            {
                if (subIndex != 1 || value.Length != 1 || (value[0] != 0x98 && value[0] != 0x99))
                {
                    return 0x8023;
                }
                if (PortState != PortOperate)
                {
                    return 0x8020;
                }
                PdOutValid = value[0] == 0x98;
                return 0;
            }
            IsduEntry entry;
            ushort error = FindIsdu(index, subIndex, out entry);
            if (error != 0 || !entry.Writable)
            {
                return error != 0 ? error : (ushort)0x8023;
            }
            if (value.Length > entry.MaxLength || value.Length < entry.MinLength)
            {
                return value.Length > entry.MaxLength ? (ushort)0x8033 : (ushort)0x8034;
            }
            entry.Value = value;
            return 0;
        }

        #endregion
    }
}
