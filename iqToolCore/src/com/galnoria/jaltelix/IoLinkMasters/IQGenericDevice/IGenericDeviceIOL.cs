/*
 * Defines the contract for a generic IQ device on the IO-Link side, with the command codes and
 * on-request data types it uses. Callers push process input data and events into the device and
 * manage its ISDU table. The device reports state changes, communication loss, OD requests and
 * process data changes through events. Failed event sends and failed PDIn setting are reported
 * through the ErrRspHandler events IOLEventNotSent and SetPDInErrRsp.
 */
using System.Collections.Generic;
using com.galnoria.jaltelix.DataTypes;
using com.galnoria.jaltelix.IoLinkMasters.IOLink;

namespace com.galnoria.jaltelix.IoLinkMasters.IQGenericDevice
{

    /// <summary>
    /// Types of generic device commands.
    /// </summary>
    public enum IQGenericDeviceCommand
    {
        /// <summary>
        /// The codes run consecutively from 0x31 to 0x3A, ten values, apart from the master command
        /// range 0x21 to 0x28.
        /// </summary>
        GetDevStatus = 0x31,
        SetPDIn = 0x32,
        GetODReq = 0x33,
        SendEvent = 0x34,
        AddISDU = 0x35,
        RemoveISDU = 0x36,
        RemoveAllISDU = 0x37,
        GetISDUVal = 0x38,
        SetISDUVal = 0x39,
        GetISDU = 0x3A,
    }

    /// <summary>
    /// Type of On-Request-Data.
    /// </summary>
    public enum IQODReqType
    {
        Write = 0,
        WriteErr = 1,
        /// <summary>
        /// Read and ReadErr take the implicit values 2 and 3 after WriteErr = 1, so inserting a
        /// member here shifts them.
        /// </summary>
        Read,
        ReadErr
    };

    public interface IGenericDeviceIOL
    {
        event ErrRspHandler IOLEventNotSent;

        event System.Action IOLEventSent;

        event GenericDeviceBase.IQDevStateChangedHandler IOLStateChanged;

        event System.Action IQCommLost;

        event GenericDeviceBase.ODRequestHandler NewODRequest;

        event System.Action PDInChanged;

        event ErrRspHandler PDInControlErrRsp;

        event System.Action PDInValidChanged;

        event System.Action PDOutChanged;

        event System.Action PDOutValidChanged;

        event ErrRspHandler SetPDInErrRsp;

        IOLDeviceState IOLState { get; }

        bool IsConnected { get; }

        bool IsEventReq { get; }

        bool IsODRequest { get; }

        bool IsPDInValid { get; set; }

        bool IsPDOutValid { get; }

        List<byte> PDIn { get; set; }

        List<byte> PDOut { get; }

        IGenericDeviceConfiguration Configuration { get; }

        /// <summary>
        /// Version of the firmware of the device.
        /// </summary>
        IQVersion DeviceFirmwareVersion { get; }

        /// <summary>
        /// Version of the stack firmware of the device.
        /// </summary>
        IQVersion DeviceStackVersion { get; }

       
        void AddIsdu(List<byte> isdu);


        IList<byte> GetISDU(ushort address);


        GenericDeviceStatus GetStatus(List<byte> pdOut);

        void RemoveAllISDU();

        void SendEventReq(IOLEvent iolEvent);

        void SetISDUValue(ushort index, byte subindex, List<byte> value);


    }
}
