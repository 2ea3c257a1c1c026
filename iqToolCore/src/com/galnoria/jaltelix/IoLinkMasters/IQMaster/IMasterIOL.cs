using com.galnoria.jaltelix.IoLinkMasters.IOLink;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster.DataTypes;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster.PortConfiguration;
using com.galnoria.jaltelix.DataTypes;
using System.Collections.Generic;

namespace com.galnoria.jaltelix.IoLinkMasters.IQMaster
{
    /// <summary>
    /// Delegates shared by master port implementations. The state handler gets both modes so
    /// listeners can react to a change without storing the old one.
    /// </summary>
    public delegate void IOLMstEventHandler(IOLEvent iolEvent);

    public delegate void IOLMstODReadRspHandler(IList<byte> odReadResult);

    public delegate void IOLMstStateChangedHandler(PortOperatingModeIOL oldState, PortOperatingModeIOL newState);

    /// <summary>
    /// Contract for one master port. On-request reads and writes report back through the Rsp/ErrRsp
    /// event pairs, not through return values, and IsODReqActive shows whether a request is still
    /// pending.
    /// </summary>
    public interface IMasterIOL
    {
        #region events

        event System.Action DeviceIolCommLost;

        ///<summary>
        ///Event for processing Io-Link events.
        ///</summary>
        event IOLMstEventHandler IOLinkEvent;

        event System.Action IOLMasterCommLost;

        /// <summary>
        /// Event for receive response for power switched
        /// </summary>
        event System.Action IOLPowerSwitchRsp;

        /// <summary>
        /// Event for changing of the port's state.
        /// </summary>
        event IOLMstStateChangedHandler IOLStateChanged;

        /// <summary>
        /// Event for signaling Read errors.
        /// </summary>
        event ErrRspHandler ODReadErrRsp;

        /// <summary>
        /// Event for signalling the Response of Read Data.
        /// </summary>
        event IOLMstODReadRspHandler ODReadRsp;

        /// <summary>
        /// Event for signaling Write errors.
        /// </summary>
        event ErrRspHandler ODWriteErrRsp;

        /// <summary>
        /// Event for signalling the Response to Write Data.
        /// </summary>
        event System.Action ODWriteRsp;

        event System.Action PDInChanged;

        event System.Action PDInValidChanged;

        event System.Action PDOutChanged;
        /// <summary>
        /// Raised when controlling process data output fails, as distinct from SetPDOutErrRsp.
        /// </summary>
        event ErrRspHandler PDOutControlErrRsp;

        /// <summary>
        /// Naming is seen from the master: the master's PD out is the device's PD in.
        /// </summary>
        event System.Action PDOutValidChanged; //!< PD IN Point is PD OUT of the device!

        ///<summary>
        ///Event for signaling errors while setting the operating mode.
        ///</summary>
        event ErrRspHandler SetOperModeErrRsp;

        ///<summary>
        ///Event for signaling errors while setting PD Out.
        ///</summary>
        event ErrRspHandler SetPDOutErrRsp;

        #endregion events

        #region properties

        /// <summary>
        /// Reflects the last SwitchDevicePower result, which IOLPowerSwitchRsp announces.
        /// </summary>
        bool IsDevicePowered { get; }

        ///<summary>
        ///Current state of the port.
        ///</summary>
        PortOperatingModeIOL PortState { get; }


        /// <summary>
        /// Is a device connected. For DO Mode always true.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Port currently processing a Read/Write. 
        /// </summary>
        bool IsODReqActive { get; }

        /// <summary>
        /// Only meaningful together with PDIn. Check it before using the input bytes.
        /// </summary>
        bool IsPDInValid { get; }

        ///<summary>
        ///Current processdata input.
        ///</summary>
        List<byte> PDIn { get; }

        ///<summary>
        ///Current processdata output.
        ///</summary>
        List<byte> PDOut { get; set; }

        /// <summary>
        /// Validity of pdOut.
        /// </summary>
        bool PDOutValidity { get; set; }

        /// <summary>
        /// Version of the master's firmware.
        /// </summary>
        IQVersion FirmwareVersion { get; }

        /// <summary>
        /// Version of the master's IOLink stack firmware.
        /// </summary>
        IQVersion StackVersion { get; }

        #endregion properties

        #region methods

        /// <summary>
        /// Use this method for receive all port diagnostic information.
        /// Send the prepared pdOUT and get back a <see cref="IQMstStatus" />
        /// </summary>
        /// <param name="newPDIn">set pdOUT before send</param>
        /// <returns></returns>
        IQMstStatus GetStatus(List<byte> newPDIn);

        /// <summary>
        /// Request for starting Iodd On-Request a read stage.
        /// </summary>
        void ODReadReq(ushort index, byte subIndex);


        /// <summary>
        /// Request for starting Iodd On-Request a write stage.
        /// </summary>
        void ODWriteReq(ushort index, byte subIndex, IList<byte> data);

        /// <summary>
        /// Iolink event request
        /// </summary>
        /// <returns>IOLEvent if available null otherwise</returns>
        IOLEvent ReadEvent();

        /// <summary>
        /// Sets the port for the given operation mode.
        /// </summary>
        /// <param name="operatingMode">Mode for the port.</param>
        void SetPortMode(PortOperatingModeIOL operatingMode);

        /// <summary>
        /// Reads and writes the whole configuration object at once. IMasterPortConfiguration is
        /// cloneable, so callers can edit a copy before writing it back.
        /// </summary>
        IMasterPortConfiguration ReadPortConfiguration();

        void WritePortConfiguration(IMasterPortConfiguration portConfiguration);

        void SwitchDevicePower(bool isOn);

        #endregion methods
    }
}
