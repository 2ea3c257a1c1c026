using System;
using System.Collections.Generic;
using System.Linq;

namespace IQGadgetStandIn
{
    /// <summary>
    /// Everything the gadget keeps: operating mode, identity, parameter memory, register 2 and
    /// (in IoLinkPort.cs) the IO-Link port with its device. Every reply is computed from this state.
    /// </summary>
    public sealed partial class GadgetState
    {
        #region Constants and fields

        // Reply STATUS values
        private const byte StatusOk = 0, StatusUnknownCommand = 1, StatusUnknownParameter = 2, StatusBadValue = 3,
            StatusWrongMode = 4, StatusBusy = 6;

        // Channels (IQCommChannel) and the gadget modes of parameter 1
        private const byte ChannelInterface = 0, ChannelIoLink = 1, ChannelMonitor = 2;
        private const byte ModeNormal = 0, ModeMaster = 1, ModeMonitor = 4;


        private readonly object _sync = new object();

        /// <summary>
        /// Parameters that are kept exactly as written, by number.
        /// </summary>
        private readonly Dictionary<byte, byte[]> _parameters = new Dictionary<byte, byte[]>();

        /// <summary>
        /// Register 2 without bit 7, which is the device power kept by the port.
        /// </summary>
        private byte _register2;

        // Identity: versions as [major, minor, ...], product info fields
        private byte[] _bootVersion, _applicationVersion, _hardwareVersion, _stackVersion;
        private ulong _serialNumber;
        private ushort _supportedModes;
        private string _softwareVariant;

        #endregion

        #region Constructor and properties

        /// <summary>
        /// A gadget in normal mode with the identity given in the options.
        /// </summary>
        public GadgetState(StandInOptions options)
        {
            Kind = options.Gadget;
            _bootVersion = VersionBytes(options.Bootloader, 4);
            _applicationVersion = VersionBytes(options.Firmware, 4);
            _hardwareVersion = VersionBytes(options.Hardware, 2);
            _serialNumber = options.Serial;
            // USB, IO-Link master and IO-Link monitor; the iqLink also has Ethernet.
            _supportedModes = (ushort)(0x02 | 0x10 | 0x40 | (Kind == GadgetKind.iqLink ? 0x04 : 0));
            _softwareVariant = "01";
            _stackVersion = new byte[] { 1, 1 };
            // Id the tool writes on connect.
            _parameters[9] = new byte[] { 0 };
            InitPort();
        }

        /// <summary>
        /// Gadget kind; its value is the gadget ID (parameter 8).
        /// </summary>
        public GadgetKind Kind { get; }

        /// <summary>
        /// Operating mode (parameter 1): 0 normal, 1 IO-Link master, 2 bootloader, 3 SW update, 4 monitor.
        /// </summary>
        public byte Mode { get; private set; }

        #endregion

        #region Dispatch

        /// <summary>
        /// Answers one request: the STATUS byte followed by the reply bytes.
        /// </summary>
        public byte[] Handle(byte channel, byte command, byte[] data)
        {
            lock (_sync)
            {
                // 0x01 GetParameter and 0x02 SetParameter are valid on every channel and in every mode.
                if (command == 0x01 || command == 0x02)
                {
                    return command == 0x01 ? GetParameter(data) : SetParameter(data);
                }
                // 0x30 to 0x34 are the bootloader's (Flash.cs), for the application and the monitor image.
                if (command >= 0x30 && command <= 0x34 && (channel == ChannelInterface || channel == ChannelMonitor))
                {
                    return HandleFlash(channel, command, data);
                }
                switch (channel)
                {
                    case ChannelInterface:
                        return command == 0x7F ? RegisterAccess(data) : Reply(StatusUnknownCommand);
                    case ChannelIoLink:
                        return Mode == ModeMaster ? HandleIoLink(command, data) : Reply(StatusWrongMode);
                    case ChannelMonitor:
                        return Mode == ModeMonitor ? HandleMonitor(command, data) : Reply(StatusWrongMode);
                    default:
                        return Reply(StatusUnknownCommand);
                }
            }
        }

        private static byte[] Reply(byte status, params byte[] bytes)
        {
            byte[] reply = new byte[bytes.Length + 1];
            reply[0] = status;
            bytes.CopyTo(reply, 1);
            return reply;
        }

        #endregion

        #region Parameters

        private byte[] GetParameter(byte[] data)
        {
            if (data.Length != 1)
            {
                return Reply(StatusBadValue);
            }
            byte[] value = ReadParameter(data[0]);
            return value == null ? Reply(StatusUnknownParameter) : Reply(StatusOk, value);
        }

        private byte[] ReadParameter(byte number)
        {
            byte[] stored;
            switch (number)
            {
                case 1: return new[] { Mode };
                case 2: return _bootVersion;
                case 3: return _applicationVersion;
                case 5: return ProductInfo();
                case 7: return new[] { (byte)(DevicePowered ? 1 : 0) };
                case 8: return new[] { (byte)Kind };
                case 16: return _stackVersion;
                default:
                    return _parameters.TryGetValue(number, out stored) ? stored : ReadPortParameter(number);
            }
        }

        /// <summary>
        /// Writes a parameter. Read-only and unknown numbers give STATUS 2, a wrong length STATUS 3.
        /// </summary>
        private byte[] SetParameter(byte[] data)
        {
            if (data.Length < 1)
            {
                return Reply(StatusBadValue);
            }
            byte number = data[0];
            byte[] value = data.Skip(1).ToArray();
            switch (number)
            {
                case 1: return SetMode(value);
                case 7: return value.Length == 1 ? SetPower(value[0] != 0) : Reply(StatusBadValue);
                case 30: return SetPortMode(value);
                case 60: return SetDataStorageActivation(value);
            }
            byte[] stored;
            if (!_parameters.TryGetValue(number, out stored))
            {
                return Reply(StatusUnknownParameter);
            }
            // The device serial number is [length, characters...] with at most 16 characters.
            bool lengthOk = number == 29
                ? value.Length >= 1 && value[0] <= 16 && value.Length == value[0] + 1
                : value.Length == stored.Length;
            if (!lengthOk)
            {
                return Reply(StatusBadValue);
            }
            _parameters[number] = value;
            return Reply(StatusOk);
        }

        /// <summary>
        /// Master and monitor mode can be entered from normal, master or monitor mode only.
        /// </summary>
        private byte[] SetMode(byte[] value)
        {
            bool fromOk = Mode == ModeNormal || Mode == ModeMaster || Mode == ModeMonitor;
            if (value.Length != 1 || !fromOk || (value[0] != ModeMaster && value[0] != ModeMonitor))
            {
                return Reply(StatusBadValue);
            }
            Mode = value[0];
            return Reply(StatusOk);
        }

        /// <summary>
        /// HW major, minor, serial (8 bytes, MSB first), 8 zero bytes, supported modes (LSB first),
        /// software variant (2 ASCII bytes), customer byte, 0.
        /// </summary>
        private byte[] ProductInfo()
        {
            List<byte> info = new List<byte>(_hardwareVersion);
            info.AddRange(BitConverter.GetBytes(_serialNumber).Reverse());
            info.AddRange(new byte[8]);
            info.Add((byte)_supportedModes);
            info.Add((byte)(_supportedModes >> 8));
            info.AddRange(_softwareVariant.Select(c => (byte)c));
            info.Add(_customerByte);
            info.Add(0);
            return info.ToArray();
        }

        private static byte[] VersionBytes(Version version, int count)
        {
            int[] parts = { version.Major, version.Minor, version.Build, version.Revision };
            return parts.Take(count).Select(p => (byte)Math.Max(p, 0)).ToArray();
        }

        #endregion

        #region Register access

        /// <summary>
        /// Command 0x7F: [2, reg, mask] reads (value AND mask), [1, reg, mask, value] writes the masked
        /// bits. Only register 2 exists; its bit 7 is the device power.
        /// </summary>
        private byte[] RegisterAccess(byte[] data)
        {
            bool isRead = data.Length == 3 && data[0] == 2;
            bool isWrite = data.Length == 4 && data[0] == 1;
            if (!isRead && !isWrite || data[1] != 2)
            {
                return Reply(!isRead && !isWrite ? StatusBadValue : StatusUnknownParameter);
            }
            byte mask = data[2];
            byte current = (byte)(_register2 | (DevicePowered ? 0x80 : 0));
            if (isRead)
            {
                return Reply(StatusOk, (byte)(current & mask));
            }
            byte written = (byte)((current & ~mask) | (data[3] & mask));
            _register2 = (byte)(written & 0x7F);
            return SetPower((written & 0x80) != 0);
        }

        #endregion
    }
}
