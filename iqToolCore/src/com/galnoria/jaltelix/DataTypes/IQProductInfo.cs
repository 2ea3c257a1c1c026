using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using com.galnoria.jaltelix.Utils;

namespace com.galnoria.jaltelix.DataTypes
{
    /// <summary>
    /// Class IQProductInfo provides all basic info of the IQrfPro gadget
    /// </summary>
    public class IQProductInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Defines the customer specif supported modes of an IQrfPro gadget
        /// </summary>
        public enum CustomerSpecific
        {
            /// <summary>
            /// Empty
            /// </summary>
            Empty = 0x0000,
            /// <summary>
            /// Trigger supported
            /// </summary>
            Trigger = 0x0001
        };

        /// <summary>
        /// Defines the supported modes of an IQrfPro gadget
        /// </summary>
        public enum SupportedMode
        {
            /// <summary>
            /// Empty
            /// </summary>
            Empty = 0x0000,
            /// <summary>
            /// RS232 supported
            /// </summary>
            RS232 = 0x0001,
            /// <summary>
            /// USB supported
            /// </summary>
            USB = 0x0002,
            /// <summary>
            /// Ethernet supported
            /// </summary>
            Ethernet = 0x0004,
            /// <summary>
            /// reserved 3
            /// </summary>
            Reserved3 = 0x0008,
            /// <summary>
            /// Master supported
            /// </summary>
            Master = 0x0010,
            /// <summary>
            /// Device supported
            /// </summary>
            Device = 0x0020,
            /// <summary>
            /// Monitor supported
            /// </summary>
            Monitor = 0x0040,
            /// <summary>
            /// TGA supported
            /// </summary>
            TGA = 0x0080,
            /// <summary>
            /// FD supported
            /// </summary>
            FD = 0x0100,
            /// <summary>
            /// EMC supported
            /// </summary>
            EMC = 0x0200,
            /// <summary>
            /// reserved 11
            /// </summary>
            Reserved11 = 0x0400,
            /// <summary>
            /// reserved 12
            /// </summary>
            Reserved12 = 0x0800
        }

        /// <summary>
        /// Byte layout read by FromBytes: 2 bytes hardware version, 8 bytes serial number (most
        /// significant first), 8 reserved bytes, 2 bytes supported modes (low byte first), 2 ASCII
        /// bytes software variant, 1 customer-specific byte.
        /// </summary>
        private const int HardwareVersionLength = 2;
        private const int SerialNumberLength = 8;
        private const int ReservedBytesFirstLength = 8;
        private const int SupportedModeLength = 2;
        private const int SoftwareVariantLength = 2;

        /// <summary>
        /// Initializes a new instance of the <see cref="IQProductInfo"/> class
        /// </summary>
        public IQProductInfo()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IQProductInfo" /> class.
        /// </summary>
        /// <param name="bytes">List of bytes containing product info</param>
        public IQProductInfo(List<byte> bytes)
        {
            // FromBytes removes bytes from the front of this list, so the caller's list no longer
            // holds the full product info afterwards.
            FromBytes(bytes);
        }

        private bool _hasEthernet;
        private bool _hasRS232;
        private bool _hasTrigger;
        private bool _hasUSB;
        /// <summary>
        /// Default versions have four elements, all zero, and print as "NA" until set.
        /// </summary>
        private IQVersion _hardwareVersion = new IQVersion();
        private IQVersion _firmwareVersion = new IQVersion();
        private bool _isEMCTester;
        private bool _isGenericDevice;
        private bool _isIOLMaster;
        private bool _isIOLMonitor;
        /// <summary>
        /// Kept as a number; the SerialNumber property formats and parses it as decimal text.
        /// </summary>
        private ulong _serialNumber;
        /// <summary>
        /// Always two ASCII bytes. The default "00" is also the value an empty string sets.
        /// </summary>
        private byte[] _softwareVariant = { (byte)'0',(byte)'0' };

        /// <summary>
        /// Gets or sets the version of the hardware.
        /// </summary>
        /// <value>The version of the hardware.</value>
        public IQVersion HardwareVersion
        {
            get { return _hardwareVersion; }
            set
            {
                _hardwareVersion = value;
                // Every setter raises PropertyChanged for all product-info properties, not only
                // the one that changed.
                UpdateView();
            }
        }

        /// <summary>
        /// Gets or sets the version of the firmware.
        /// </summary>
        /// <value>The version of the firmware.</value>
        public IQVersion FirmwareVersion
        {
            get { return _firmwareVersion; }
            set
            {
                _firmwareVersion = value;
                UpdateView();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has ethernet.
        /// </summary>
        /// <value><c>true</c> if this instance has ethernet; otherwise, <c>false</c>.</value>
        public bool HasEthernet
        {
            get { return _hasEthernet; }
            set
            {
                _hasEthernet = value;
                UpdateView();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has RS232.
        /// </summary>
        /// <value><c>true</c> if this instance has RS232; otherwise, <c>false</c>.</value>
        public bool HasRS232
        {
            get { return _hasRS232; }
            set
            {
                _hasRS232 = value;
                UpdateView();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has trigger.
        /// </summary>
        /// <value><c>true</c> if this instance has trigger; otherwise, <c>false</c>.</value>
        public bool HasTrigger
        {
            get { return _hasTrigger; }
            set
            {
                _hasTrigger = value;
                UpdateView();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has USB.
        /// </summary>
        /// <value><c>true</c> if this instance has USB; otherwise, <c>false</c>.</value>
        public bool HasUSB
        {
            get { return _hasUSB; }
            set
            {
                _hasUSB = value;
                UpdateView();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is EMC tester.
        /// </summary>
        /// <value><c>true</c> if this instance is EMC tester; otherwise, <c>false</c>.</value>
        public bool IsEMCTester
        {
            get { return _isEMCTester; }
            set
            {
                _isEMCTester = value;
                UpdateView();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is generic device.
        /// </summary>
        /// <value><c>true</c> if this instance is generic device; otherwise, <c>false</c>.</value>
        public bool IsGenericDevice
        {
            get { return _isGenericDevice; }
            set
            {
                _isGenericDevice = value;
                UpdateView();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is IOL master.
        /// </summary>
        /// <value><c>true</c> if this instance is IOL master; otherwise, <c>false</c>.</value>
        public bool IsIOLMaster
        {
            get { return _isIOLMaster; }
            set
            {
                _isIOLMaster = value;
                UpdateView();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is IOL monitor.
        /// </summary>
        /// <value><c>true</c> if this instance is IOL monitor; otherwise, <c>false</c>.</value>
        public bool IsIOLMonitor
        {
            get { return _isIOLMonitor; }
            set
            {
                _isIOLMonitor = value;
                UpdateView();
            }
        }

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        /// <value>The serial number.</value>
        public string SerialNumber
        {
            // Decimal text without leading zeros, e.g. 42 rather than "00000042".
            get { return _serialNumber.ToString(); }
            set
            {
                // ulong.Parse throws on null, non-numeric or negative text, or on values above
                // 18446744073709551615. In that case the old value stays and no notification is
                // raised.
                _serialNumber = ulong.Parse(value);
                UpdateView();
            }
        }

        /// <summary>
        /// Gets the serial number as a number.
        /// </summary>
        public ulong SerialNumberInt
        {
            get { return _serialNumber; }
        }

        /// <summary>
        /// Gets or sets the software variant.
        /// </summary>
        /// <value>The software variant.</value>
        public string SoftwareVariant
        {
            get { return Encoding.ASCII.GetString(_softwareVariant); }
            set
            {
                // Empty text resets the variant to "00", and any length other than 2 throws.
                // Encoding.ASCII writes characters outside ASCII as '?'.
                if (value == "")
                    _softwareVariant = Encoding.ASCII.GetBytes("00");
                else if (value.Length != 2) throw new FormatException("Wrong software variant length");
                else _softwareVariant = Encoding.ASCII.GetBytes(value);
                UpdateView();
            }
        }

        /// <summary>
        /// Inits all values from conected gadget
        /// </summary>
        /// <param name="bytes">List of bytes containing product info</param>
        public virtual void FromBytes(IList<byte> bytes)
        {
            // The hardware version is two elements, major and minor, taken from bytes 0 and 1.
            _hardwareVersion = new IQVersion(bytes, HardwareVersionLength);
            // Consumed bytes are removed from the front, so the offsets below count from the new
            // start of the list.
            bytes.RemoveRange(0, HardwareVersionLength);

            // The serial number arrives most significant byte first. Reversing suits
            // BitConverter's little-endian read, e.g. 00 00 00 00 00 00 01 02 gives 258.
            _serialNumber = BitConverter.ToUInt64(bytes.GetRange(0, SerialNumberLength).Reverse().ToArray(), 0);
            // Drops the serial number and the 8 reserved bytes in one step, 18 bytes in total with
            // the version.
            bytes.RemoveRange(0, SerialNumberLength + ReservedBytesFirstLength);

            // Low byte first, e.g. bytes 11 02 give 0x0211, which is RS232, Master and EMC.
            ushort supportMode = bytes[0];
            supportMode |= (ushort)(bytes[1] << 8);
            // TGA, FD and the reserved bits are not mapped to properties, so ToBytes writes them
            // back as zero.
            _hasRS232 = ((ushort)SupportedMode.RS232 & supportMode) != 0;
            _hasUSB = ((ushort)SupportedMode.USB & supportMode) != 0;
            _hasEthernet = ((ushort)SupportedMode.Ethernet & supportMode) != 0;

            _isIOLMaster = ((ushort)SupportedMode.Master & supportMode) != 0;
            _isGenericDevice = ((ushort)SupportedMode.Device & supportMode) != 0;
            _isIOLMonitor = ((ushort)SupportedMode.Monitor & supportMode) != 0;
            _isEMCTester = ((ushort)SupportedMode.EMC & supportMode) != 0;

            // The supported-mode bytes are still at index 0, so the variant is at 2 to 3 and the
            // customer byte at 4. Input needs at least 23 bytes. Shorter input throws partway,
            // after some fields are already overwritten.
            _softwareVariant = bytes.GetRange(SupportedModeLength, SoftwareVariantLength).ToArray();

            var customerSpecificSupported = bytes[SupportedModeLength + SoftwareVariantLength];
            // Only the Trigger bit of the customer byte is used; the other bits are ignored.
            _hasTrigger = ((byte)CustomerSpecific.Trigger & customerSpecificSupported) != 0;
        }

        /// <summary>
        /// Converts data of the <see cref="IQProductInfo"/> in list of bytes.
        /// </summary>
        /// <returns>List of bytes with data of <see cref="IQProductInfo"/>.</returns>
        public virtual List<byte> ToBytes()
        {
            var bytes = new List<byte>();

            bytes.AddRange(HardwareVersion.ToList());
            // Reversed to most significant byte first, matching what FromBytes expects.
            bytes.AddRange(BitConverter.GetBytes(_serialNumber).Reverse());

            // Eight zero bytes fill the reserved block that FromBytes skips.
            bytes.AddRange(IOLDataTypeExtensions.CreateEmptyByteArray(ReservedBytesFirstLength, 0));
            // Only the bits FromBytes maps are set here; TGA, FD and the reserved bits are always
            // zero.
            IList<byte> supportedModes = ((ushort)((HasRS232 ? SupportedMode.RS232 : SupportedMode.Empty) |
                                (HasUSB ? SupportedMode.USB : SupportedMode.Empty) |
                                (HasEthernet ? SupportedMode.Ethernet : SupportedMode.Empty) |
                                (IsIOLMaster ? SupportedMode.Master : SupportedMode.Empty) |
                                (IsIOLMonitor ? SupportedMode.Monitor : SupportedMode.Empty) |
                                (IsGenericDevice ? SupportedMode.Device : SupportedMode.Empty) |
                                (IsEMCTester ? SupportedMode.EMC : SupportedMode.Empty))).AsByteList();
            bytes.AddRange(supportedModes);

            // Always two bytes: the default, the setter and FromBytes each store exactly two.
            bytes.AddRange(_softwareVariant);

            bytes.Add((byte)(HasTrigger ? CustomerSpecific.Trigger : CustomerSpecific.Empty));

            // Trailing zero byte after the customer byte; FromBytes does not read it.
            bytes.Add(0);

            return bytes;
        }

        /// <summary>
        /// Updates the view, when product info changed.
        /// </summary>
        public virtual void UpdateView()
        {
            // FromBytes writes fields directly and raises nothing, so call this afterwards to
            // refresh bindings. The names must match property names for bindings to react.
            OnPropertyChanged("HardwareVersion");
            OnPropertyChanged("SerialNumber");
            OnPropertyChanged("SoftwareVariant");
            OnPropertyChanged("MonitorApplicationVersion");
            OnPropertyChanged("HasRS232");
            OnPropertyChanged("HasUSB");
            OnPropertyChanged("HasEthernet");
            OnPropertyChanged("HasTrigger");
            OnPropertyChanged("IsIOLMaster");
            OnPropertyChanged("IsGenericDevice");
            OnPropertyChanged("IsIOLMonitor");
            OnPropertyChanged("IsEMCTester");
            OnPropertyChanged("FirmwareVersion");
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="E:PropertyChanged" /> event.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        protected void OnPropertyChanged(string name)
        {
            // Copied to a local so that a handler removed on another thread between the check and
            // the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
