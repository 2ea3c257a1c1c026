/*
 * Reads and writes the identity and capabilities of the device on the IO-Link port. Each property
 * access becomes a parameter transfer through the shared GadgetCommunication. Nothing is cached:
 * every getter sends a fresh ReadIQParameter and decodes the returned bytes, so two reads can
 * differ. Multi-byte identifiers are byte-reversed in both directions, and Require length checks
 * throw before any decoding. Every getter that has a setter reads a parameter named IQParReal...
 * or the real revision ID, while its setter writes the configuration parameter, so a written value
 * is not what the same property reads back.
 */
using System.Collections.Generic;
using System.Linq;
using com.galnoria.jaltelix.IoLinkMasters.Gadget;
using com.galnoria.jaltelix.IoLinkMasters.IOLink;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster.DataTypes;
using com.galnoria.jaltelix.Utils;

namespace com.galnoria.jaltelix.IoLinkMasters.IQMaster.ConnectedDevice
{
    public class DeviceIOLConnected 
    {
        #region Events

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Fields

        /// <summary>
        /// The only state of the class. Each property goes through this object, so an instance is
        /// only usable while the communication behind it is.
        /// </summary>
        private GadgetCommunication _gadgetCommunication;
        #endregion

        #region Constructors

        public DeviceIOLConnected(GadgetCommunication gadgetCommunication)
        {
            _gadgetCommunication = gadgetCommunication;
        }

        #endregion

        #region Properties

        public BaudrateIOL Baudrate
        {
            get
            {
                // Only the first response byte is used; it is cast straight to BaudrateIOL, and
                // any further bytes are ignored.
                return (BaudrateIOL)(_gadgetCommunication.ReadIQParameter(new IQIOLParameter(IQInterfaceParamValues.IQParRealConnectionBaudrate)))[0];
            }

        }

        public uint DeviceID
        {
            get
            {
                var response = _gadgetCommunication.ReadIQParameter(new IQIOLParameter(IQInterfaceParamValues.IQParRealDeviceID));
                // Rejects any response whose byte count is not exactly
                // IOLDevIdentByteLength.DeviceID, before conversion could read a wrong number of
                // bytes.
                Require.That(response.Count == IOLDevIdentByteLength.DeviceID, () => "Connected Device ID wrong length");

                // The byte order is reversed before AsUInt32. The setter reverses as well, so both
                // directions use the same ordering of the parameter bytes.
                return response.Reverse().AsUInt32();
            }
            set
            {
                // Of the uint's byte list, only the first IOLDevIdentByteLength.DeviceID bytes are
                // kept and then reversed. The target is IQParDeviceID, not the IQParRealDeviceID
                // the getter reads.
                _gadgetCommunication.WriteIQParameter(new IQIOLParameter(IQInterfaceParamValues.IQParDeviceID), value.AsByteList().GetRange(0, IOLDevIdentByteLength.DeviceID).Reverse().ToList());
            }
        }

        public int FrameTypeOperate
        {
            get
            {
                // The first response byte, widened to int.
                return System.Convert.ToInt32((_gadgetCommunication.ReadIQParameter(new IQIOLParameter(IQInterfaceParamValues.IQParFrameTypeOperate)))[0]);
            }

        }

        public ushort FunctionID
        {
            get
            {
                var response = _gadgetCommunication.ReadIQParameter(new IQIOLParameter(IQInterfaceParamValues.IQParRealDeviceFunctionID));
                // Same exact-length rule as DeviceID, here against
                // IOLDevIdentByteLength.FunctionID.
                Require.That(response.Count == IOLDevIdentByteLength.FunctionID, () => "Connected Device Function ID wrong length");

                return response.Reverse().AsUInt16();
            }
            set
            {
                // Unlike the DeviceID setter, there is no GetRange trim: all bytes of the ushort
                // are reversed and written to the configuration parameter.
                _gadgetCommunication.WriteIQParameter(new IQIOLParameter(IQInterfaceParamValues.IQParDeviceFunctionID), value.AsByteList().Reverse().ToList());
            }
        }

        public bool IsInterleaveMode
        {
            get
            {
                // Only the first byte is decoded, through IQGadgetBoolean's conversion to bool.
                // The two properties below follow the same pattern.
                return (bool)new IQGadgetBoolean((_gadgetCommunication.ReadIQParameter(new IQIOLParameter(IQInterfaceParamValues.IQParIsInterleaveMode)))[0]);
            }

        }

        public bool IsISDUSupported
        {
            get
            {
                return (bool)new IQGadgetBoolean((_gadgetCommunication.ReadIQParameter(new IQIOLParameter(IQInterfaceParamValues.IQParIsISDUSupported)))[0]);
            }
        }

        public bool IsSIOSupported
        {
            get
            {
                return (bool)new IQGadgetBoolean((_gadgetCommunication.ReadIQParameter(new IQIOLParameter(IQInterfaceParamValues.IQParIsSIOSupported)))[0]);
            }
        }

        public double MinCycleTimeMS
        {
            get
            {

                var response = _gadgetCommunication.ReadIQParameter(new IQIOLParameter(IQInterfaceParamValues.IQParMinCycleTime));
                // Big-endian count of tenths of a millisecond. For example, bytes 0x01, 0x2C give
                // (1 * 256 + 44) / 10.0 = 30.0 ms. The 10.0 literal keeps the division in floating
                // point.
                return ((response[0] * 256) + response[1]) / 10.0;
            }

        }
        public int ODLengthOperate
        {
            get
            {
                return System.Convert.ToInt32((_gadgetCommunication.ReadIQParameter(new IQIOLParameter(IQInterfaceParamValues.IQParODLengthOperate)))[0]);

            }
        }

        public int ODLengthPreoperate
        {
            get
            {
                return System.Convert.ToInt32((_gadgetCommunication.ReadIQParameter(new IQIOLParameter(IQInterfaceParamValues.IQParODLengthPreoperate)))[0]);

            }
        }

        public PDLength PDInLength
        {
            get
            {
                var response = _gadgetCommunication.ReadIQParameter(new IQIOLParameter(IQInterfaceParamValues.IQParPDInLength)); 
                // Byte 0 is a flag that selects the unit, and byte 1 is the length in that unit.
                IQGadgetBoolean pdInByteUnit = new IQGadgetBoolean(response[0]);
                // If the flag decodes to true and byte 1 is 2, the result is a PDLength that
                // prints as "2 Byte"; if false, it prints "2 Bit".
                return new PDLength(response[1], (bool)pdInByteUnit ? PDLength.PDLengthUnit.Byte : PDLength.PDLengthUnit.Bit);
            }
        }

        public PDLength PDOutLength
        {
            get
            {
                var response = _gadgetCommunication.ReadIQParameter(new IQIOLParameter(IQInterfaceParamValues.IQParPDOutLength));
                IQGadgetBoolean pdOutByteUnit = new IQGadgetBoolean(response[0]);
                return new PDLength(response[1], (bool)pdOutByteUnit ? PDLength.PDLengthUnit.Byte : PDLength.PDLengthUnit.Bit);
            }
        }

        public RevisionIdIOL RevisionID
        {
            get
            {
                // Reads the device's real revision, but the setter below writes the configured
                // revision parameter.
                return (RevisionIdIOL)(_gadgetCommunication.ReadIQParameter(new IQIOLParameter(IQInterfaceParamValues.IQParRealRevisionID)))[0];
            }

            set
            {
                // The enum is sent as a single byte.
                _gadgetCommunication.WriteIQParameter(new IQIOLParameter(IQInterfaceParamValues.IQParConfigRevisionID), new List<byte>() { value.GetValue<byte>() });
            }
        }

        public string SerialNumber
        {
            get
            {
                var response = _gadgetCommunication.ReadIQParameter(new IQIOLParameter(IQInterfaceParamValues.IQParRealDeviceSernum));
                // Byte 0 is a length prefix that may not exceed
                // IOLDevIdentByteLength.SerialNumber. An empty response fails here rather than at
                // the index.
                Require.That(response.Count > 0 && response[0] <= IOLDevIdentByteLength.SerialNumber, () => "Connected Device serial number wrong length");

                // Takes response[0] bytes after the prefix. For example, [3, b1, b2, b3] decodes
                // b1..b3 and ignores any trailing bytes.
                return response.GetRange(1, response[0]).AsStringUTF16PerByte();
            }
            set
            {
                // The limit is checked on the string's character count, the same number that
                // becomes the prefix byte below.
                Require.That(value.Length <= IOLDevIdentByteLength.SerialNumber, () => string.Format("Connected Device serial number wrong length ({0} bytes).", value.Length));                
                var iqSerNum = value.AsByteListNoEncoding();
                // Prepends the length prefix that the getter expects, so the written layout
                // mirrors the read layout.
                iqSerNum.Insert(0, System.Convert.ToByte(
                                                            value.Length
                                                        )
                                );
                _gadgetCommunication.WriteIQParameter(new IQIOLParameter(IQInterfaceParamValues.IQParDeviceSernum), iqSerNum);
            }
        }

        public ushort VendorID
        {
            get
            {
                var response = _gadgetCommunication.ReadIQParameter(new IQIOLParameter(IQInterfaceParamValues.IQParRealDeviceVendorID));
                // Same exact-length rule, against IOLDevIdentByteLength.VendorID.
                Require.That(response.Count == IOLDevIdentByteLength.VendorID, () => "Connected Device Vendor ID wrong length");

                return response.Reverse().AsUInt16();
            }
            set
            {
                // All bytes of the ushort are reversed before writing, matching the reversal in
                // the getter.
                _gadgetCommunication.WriteIQParameter(new IQIOLParameter(IQInterfaceParamValues.IQParDeviceVendorID), value.AsByteList().Reverse().ToList());
            }
        }

        #endregion
    }
}
