/*
 * Drives an IO-Link master over a GadgetCommunication link by polling its status and turning the
 * replies into events. The constructor puts the gadget into master mode and reads the versions and
 * device power. Init must follow, because it creates the timers that polling and every request
 * depend on. Each status-timer tick calls IQMstStatusHandler, which decodes the status byte and PD
 * in, completes a pending OD read or write, fetches a queued IO-Link event, and passes the result
 * to the state and PD handlers. Requests send a command, set a pending flag under _syncObj and
 * start a timeout timer; a matching status change or the timeout then clears the flag and raises
 * the success or error event.
 */
using com.galnoria.jaltelix.Init.Logger;
using com.galnoria.jaltelix.IoLinkMasters.Gadget;
using com.galnoria.jaltelix.IoLinkMasters.IOLink;
using com.galnoria.jaltelix.IoLinkMasters.IQCommunicators;
using com.galnoria.jaltelix.IoLinkMasters.IQComm;
using com.galnoria.jaltelix.DataTypes;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster.ConnectedDevice;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster.DataTypes;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster.PortConfiguration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using com.galnoria.jaltelix.Utils;

namespace com.galnoria.jaltelix.IoLinkMasters.IQMaster
{
    /// <summary>
    /// Shared base for IO-Link masters; derived classes supply port mode and port configuration
    /// handling and may override power reading and switching. Mutable request state is guarded by
    /// _syncObj because the System.Timers.Timer handlers run on thread-pool threads alongside
    /// caller requests.
    /// </summary>
    public abstract class MasterBaseIOL : IMasterIOL, IDisposable
    {
        #region Constructor

        /// <summary>
        /// Talks to the gadget at once (a mode switch if needed, then the version reads and a power
        /// read), so the link must already be connected. Timers are not created here, so Init has
        /// to run before any request or polling.
        /// </summary>
        public MasterBaseIOL(GadgetCommunication gadgetCommunication)
        {
            _gadgetCommunication = gadgetCommunication;
            //We presuppose that each device get into Master mode with this constructor
            if (_gadgetCommunication.CurrentMode != IQGadgetOperatingMode.IOLMaster)
            {
                // Written only when the cached mode differs, and CurrentMode is updated straight
                // after, so later instances on the same link skip the write.
                _gadgetCommunication
                    .WriteIQParameter<byte>(IQInterfaceParamValues.IQParIQIOperMode,
                                        (byte)IQGadgetOperatingMode.IOLMaster, false);
                _gadgetCommunication.CurrentMode = IQGadgetOperatingMode.IOLMaster;
            }

            //Create connected device (initially without one yet)
            _activeDevice = new DeviceIOLConnected(gadgetCommunication);

            //Read stack and firmware version
            readMasterVersion();

            IsDevicePowered = ReadDevicePower();
        }
        #endregion

        public event Action IOLMasterCommLost;
        /// <summary>
        /// Raised from EventHandler when the device reports a Comlost IO-Link event, in place of
        /// IOLinkEvent.
        /// </summary>
        public event Action DeviceIolCommLost;

        /// <summary>
        /// Fired when new IO-Link event has been triggered by connected IO-Link device
        /// </summary>
        public event IOLMstEventHandler IOLinkEvent;

        /// <summary>
        /// Fired when new IO-Link state has been detected
        /// </summary>
        public event IOLMstStateChangedHandler IOLStateChanged;

        /// <summary>
        /// Fired when OD read response with error flag was received
        /// </summary>
        public event ErrRspHandler ODReadErrRsp;

        /// <summary>
        /// Fired when OD read response was received
        /// </summary>
        public event IOLMstODReadRspHandler ODReadRsp;

        /// <summary>
        /// Fired when OD write errror response was received
        /// </summary>
        public event ErrRspHandler ODWriteErrRsp;

        /// <summary>
        /// Fired when OD write response was received
        /// </summary>
        public event Action ODWriteRsp;

        /// <summary>
        /// Fired when PD in was changed
        /// </summary>
        public event Action PDInChanged;

        /// <summary>
        /// Fired when PD in validity was changed
        /// </summary>
        public event Action PDInValidChanged;

        /// <summary>
        /// Fired when PD out was changed
        /// </summary>
        public event Action PDOutChanged;

        /// <summary>
        /// Fired when PD out control response was received
        /// </summary>
        public event ErrRspHandler PDOutControlErrRsp;

        /// <summary>
        /// Fired when PD out validity was changed
        /// </summary>
        public event Action PDOutValidChanged;

        /// <summary>
        /// Fired when set operating mode response was received
        /// </summary>
        public event ErrRspHandler SetOperModeErrRsp;

        /// <summary>
        /// Fired when Set PD out response was received
        /// </summary>
        public event ErrRspHandler SetPDOutErrRsp;

		/// <summary>
        /// Fired when IO-Link power switch was changed
        /// </summary>
        public event Action IOLPowerSwitchRsp;

        /// <summary>
        /// Indicates if IO-Link device is powered or not
        /// </summary>
        public bool IsDevicePowered { get; protected set; }

        /// <summary>
        /// Returns firmware version
        /// </summary>
        public IQVersion FirmwareVersion { get; protected set; }

        /// <summary>
        /// Got the current stack version.
        /// </summary>
        public IQVersion StackVersion { get; protected set; }

        /// <summary>
        /// Returns active (connected) device
        /// </summary>
        public DeviceIOLConnected ActiveDevice { get { return _activeDevice; } }

        /// <summary>
        /// Returns length parameters for PD out
        /// </summary>
        public PDLength PDOutLength { get { return _activeDevice.PDOutLength; } }

        /// <summary>
        /// Returns Port Operating mode
        /// </summary>
        public PortOperatingModeIOL PortState { get { return _iqMstStatus.state; } }

        /// <summary>
        /// Indicates if IO-Link communication is established
        /// </summary>
        public bool IsCommunicating
        {
            get
            {
                // Needs both a live gadget link and a port state that IsCommunicatingState
                // classifies as communicating; PortState is the value cached from polling, not a
                // fresh read.
                return IsConnected && IOLPortStateExtensions.IsCommunicatingState(PortState);
            }
        }

        /// <summary>
        /// Returns true if OD request is active, otherwise false
        /// </summary>
        public bool IsODReqActive
        {
            // True if the cached isODActive flag is set or this class has its own OD read or write
            // pending, so it is already true between sending a request and the poll that completes
            // it.
            get { return _iqMstStatus.isODActive || _currentOdRequest != ODRequestType.None; }
        }

        /// <summary>
        /// Indicated if PD in validity is valid or not
        /// </summary>
        public bool IsPDInValid { get { return !_iqMstStatus.isPDInInvalid; } }

        /// <summary>
        /// Indicates if class is disposed
        /// </summary>
        public bool IsDisposed { get { return _disposed; } }

        /// <summary>
        /// Returns PD in
        /// </summary>
        public List<byte> PDIn
        {
            get
            {
                // An empty list comes back as a new instance, so callers never get null before the
                // first poll or after ResetData.
                if (_pdIn == null || _pdIn.Count == 0)
                {
                    return new List<byte>();
                }

                // In DI mode only the first byte is returned, as a one-byte copy; otherwise the
                // cached list itself is returned, which later polls replace rather than modify.
                if (_iqMstStatus.state == PortOperatingModeIOL.DI)
                {
                    return _pdIn.GetRange(0, 1);
                }

                return _pdIn;
            }
        }

        /// <summary>
        /// Gets/sets PD out
        /// </summary>
        public List<byte> PDOut
        {
            get
            {
                if (_pdOut == null || _pdOut.Count == 0)
                {
                    return new List<byte>();
                }

                // DO mode mirrors DI: only the first byte is exposed, as a copy.
                if (_iqMstStatus.state == PortOperatingModeIOL.DO)
                {
                    return _pdOut.GetRange(0, 1);
                }

                return _pdOut;
            }
            // Setting does not change the getter at once: PDOut changes only when a later poll
            // confirms the write, and stays as it was on timeout.
            set { SetPDOutRequest(value); }
        }

        /// <summary>
        /// Gets/sets PD out validity
        /// </summary>
        public bool PDOutValidity
        {
            get
            {
                return !_iqMstStatus.isPDOutInvalid;
            }
            set
            {
                // Sends the PD out control write; the getter keeps showing the cached flag until a
                // poll reports the new value.
                PDOutControlReq(value);
            }
        }

        /// <summary>
        /// Indicates if Port Manager connected
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return _gadgetCommunication != null && _gadgetCommunication.IsConnected;
            }
        }

        #region Section IO-Link Master

        /// <summary>
        /// True for one 500 ms interval after the port leaves a communicating state; reads
        /// _tfbdTimer, so it only works after Init.
        /// </summary>
        protected bool IsTFBDTimerRunning
        {
            get { return _tfbdTimer.Enabled; }
        }

        /// <summary>
        /// Selects IO-Link Master operating mode
        /// </summary>
        /// <param name="settings">Operating mode</param>
        public void Init(IQToolCore.IQGadget.IQModeSettings settings)
        {
            lock (_syncObj)
            {
                _gadgetCommunication.WriteIQParameter(
                        new IQIOLParameter(IQInterfaceParamValues.IQParIQIOperMode),
                        new List<byte>
                            {
                                IQGadgetOperatingMode.IOLMaster.GetValue<byte>()
                            });

                // Must be cleared before GetStatus, which returns null while disposed; it also
                // lets Init restart an instance after Dispose.
                _disposed = false;

                // One status poll is made before the timers start; its status and PD in are
                // discarded and do not update the cache.
                _ = GetStatus(new List<byte>());

                // Starts polling; from here on the timeout timers used by the request methods
                // exist.
                InitTimers(settings.StatusTimerMS, settings.RequestTimeoutMS);
            }

            ActiveLogger.Trace(ModuleName.IQMaster,
                "Master mode initialized");
        }

        /// <summary>
        /// Gets current status and PD in
        /// </summary>
        /// <param name="newPDIn">New PD in</param>
        /// <returns>Universal status code</returns>
        public IQMstStatus GetStatus(List<byte> newPDIn)
        {
            // IQMstStatusHandler treats this null as the signal to end the poll.
            if (IsDisposed)
            {
                return null;
            }

            ExceptionalVerify.NullArgument(newPDIn,
                "GetStatus: process data input list is null");

            //Sends request
            IList<byte> recvData = _gadgetCommunication.SendRecvCommand(IQCommChannel.IOLink,
                IQMasterCommand.GetStatus.GetValue<byte>(), new List<byte>());

            //Decode status and output PD In data
            byte iqMasterStatus = recvData[0];
            // The reply's first byte is the status byte and the rest is PD in, so a reply needs at
            // least one byte. The caller's list is cleared and refilled so it holds exactly the PD
            // in just received.
            recvData.RemoveAt(0);
            newPDIn.Clear();
            newPDIn.AddRange(recvData);

            //Universal status
            IQMstStatus retVal = new IQMstStatus
            {
                state = (PortOperatingModeIOL)(iqMasterStatus & 0x07),
                isPDOutInvalid = ((iqMasterStatus & 0x08) == 0x08),
                isPDInInvalid = ((iqMasterStatus & 0x10) == 0x10),
                isEvent = ((iqMasterStatus & 0x20) == 0x20),
                isODActive = ((iqMasterStatus & 0x40) == 0x40),
                isNewPDOutSet = ((iqMasterStatus & 0x80) == 0x80)
            };
            // Example decode: status 0x4B gives state 3 (bits 0-2), PD out invalid (0x08), PD in
            // valid, no event, OD active (0x40) and no new PD out pending (0x80 clear).
            ActiveLogger.Debug(ModuleName.IQMaster,
                $"Status: state={retVal.state}, " +
                $"pdOutValid={!retVal.isPDOutInvalid}, " +
                $"pdInValid={!retVal.isPDInInvalid}, " +
                $"event={retVal.isEvent}, " +
                $"ODactive={retVal.isODActive}, " +
                $"newPdOut={retVal.isNewPDOutSet}, " +
                $"pdIn=" + string.Join(":", newPDIn));
            return retVal;
        }

        /// <summary>
        /// Starts OD (on-request data exchange) reading
        /// </summary>
        /// <param name="index">OD Index</param>
        /// <param name="subIndex">OD subindex</param>
        public void ODReadReq(ushort index, byte subIndex)
        {
            if (IsDisposed)
            {
                return;
            }

            lock (_syncObj)
            {
                // Only one OD request can be outstanding at a time; a second one is rejected with
                // error code 0 instead of being queued. The check holds the lock, so two requests
                // at once cannot both pass it.
                if (_currentOdRequest != ODRequestType.None)
                {
                    ODReadErrRsp?.Invoke(0, "OD Read request failed, OD request is already pending");
                    return;
                }

                // The command, the pending flag and the timer start all happen under the lock that
                // the poll also takes, so no poll can see the flag without the request having been
                // sent.
                StartODRead(index, subIndex);
                _currentOdRequest = ODRequestType.ODRead;
                // The OD timeout fires OnODTimeoutEvent unless a poll sees the OD activity end
                // first and GetODReadResponse disables the timer.
                _odTimeoutTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Starts OD (on-request data exchange) writing
        /// </summary>
        /// <param name="index">OD Index</param>
        /// <param name="subIndex">OD subindex</param>
        /// <param name="data">OD data</param>
        public void ODWriteReq(ushort index, byte subIndex, IList<byte> data)
        {
            if (IsDisposed)
            {
                return;
            }

            lock (_syncObj)
            {
                if (_currentOdRequest != ODRequestType.None)
                {
                    ODWriteErrRsp?.Invoke(0, "OD Write request failed, OD request is already pending");
                    return;
                }

                // Index 0, subindex 1 with 0x98 or 0x99 is the PD out control write that
                // PDOutControlReq issues itself; refusing it here keeps validity changes on
                // PDOutValidity and its own flag and timer. The check reads data[0], so data must
                // hold at least one byte when index is 0 and subindex is 1.
                if (index == 0x0 && subIndex == 0x1 && (data[0] == 0x98 || data[0] == 0x99))
                {
                    ODWriteErrRsp?.Invoke(0, "To set PD out validity (PD out control) use IsPDOutValid property");
                    return;
                }

                StartODWrite(index, subIndex, data);
                _currentOdRequest = ODRequestType.ODWrite;
                _odTimeoutTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Allows getting already cached events from the IO-Link Master
        /// </summary>
        /// <returns>IO-Link event</returns>
        public IOLEvent ReadEvent()
        {
            // Sends GetEvent with no payload and lets IOLEvent.parse decode the reply; the poll
            // calls it only when status bit 0x20 is set, but it can also be called directly.
            if (IsDisposed)
                return null;
            IList<byte> recvData = _gadgetCommunication.SendRecvCommand(
                IQCommChannel.IOLink, IQMasterCommand.GetEvent.GetValue<byte>(), new List<byte>());
            IOLEvent iolEvent = new IOLEvent();
            iolEvent.parse(recvData);

            return iolEvent;
        }

        #endregion

        /// <summary>
        /// Port mode, configuration read and configuration write are overridable; these base
        /// versions throw NotImplementedException.
        /// </summary>
        public virtual void SetPortMode(PortOperatingModeIOL operatingMode)
        {

            throw new NotImplementedException("Changing operating mode has not implemented yet");

        }

        public virtual IMasterPortConfiguration ReadPortConfiguration()
        {
            throw new NotImplementedException();
        }

        public virtual void WritePortConfiguration(IMasterPortConfiguration portConfiguration)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads firmware version
        /// </summary>
        /// <returns>Firmware version (since 151214)</returns>
        public static IQVersion ReadFirmwareVersion(GadgetCommunication gadgetCommunication)
        {
            ActiveLogger.Trace(ModuleName.IQCommunication,
                "Reading firmware version parameter");
            // Static, so the version can be read from a connection without a master instance;
            // readMasterVersion passes 2 instead of 4 as the second IQVersion argument for the
            // stack version.
            return new IQVersion((gadgetCommunication).ReadIQParameterObject(IQInterfaceParamValues.IQParApplVersion, false), 4);
        }

        /// <summary>
        /// Swich IO-Link power in Master mode. (for indirect master mode)
        /// </summary>
        /// <param name="isOn">power on flag</param>
        public virtual void SwitchDevicePower(bool isOn)
        {
            ActiveLogger.Debug(ModuleName.IQMaster,
                $"SwitchIOLPowerImpl: value={isOn}");
            // Read-modify-write of the control byte: the current value is fetched with the same
            // command and payload that ReadDevicePower sends, only bit 0x80 is changed and the
            // other bits are written back unchanged. Example: 0x05 becomes 0x85 for on, and 0x85
            // becomes 0x05 for off.
            IList<byte> deviceCntrl = _gadgetCommunication.SendRecvCommand(IQCommChannel.IQInterface, 127,
                new List<byte>()
                  {
                    2,2,0xff
                  });
            deviceCntrl[0] = isOn
                    ? (byte)(deviceCntrl[0] | 0x80)
                    : (byte)(deviceCntrl[0] & ~0x80);
            // The write uses the same prefix with its first byte set to 1, followed by the
            // modified control byte.
            _gadgetCommunication.SendRecvCommand(IQCommChannel.IQInterface, 127,
                new List<byte>()
                  {
                    1,2,0xff, 
                    deviceCntrl[0]
                  });
            // The power flag is read back rather than assumed, and IOLPowerSwitchRsp is raised
            // whether or not the state actually changed.
            IsDevicePowered = ReadDevicePower();
            IOLPowerSwitchRsp?.Invoke();
        }

        /// <summary>
        /// One poll cycle, run from the status timer. The status read, OD completion and event
        /// fetch run under _syncObj; state, PD and event handling run after the lock is released.
        /// An OD response is fetched only once the master has cleared its OD-active bit while this
        /// class has a request pending.
        /// </summary>
        protected void IQMstStatusHandler()
        {
            //get status and PD
            List<byte> newPDIn = new List<byte>();
            IQMstStatus newIQMstStatus;
            IOLEvent iolEvent = null;
            lock (_syncObj)
            {
                newIQMstStatus = GetStatus(newPDIn);
                // GetStatus returns null once the instance is disposed.
                if (newIQMstStatus == null)
                {
                    return;
                }

                // handling of OD-Read end
                if (_currentOdRequest != ODRequestType.None &&
                    !newIQMstStatus.isODActive)
                {
                    _iqMstStatus.isODActive = false;

                    switch (_currentOdRequest)
                    {
                        case ODRequestType.ODRead:
                            GetODReadResponse();
                            break;

                        case ODRequestType.ODWrite:
                            GetODWriteResponse();
                            break;

                        default:
                            // Not reached while _currentOdRequest holds one of the enum values,
                            // since None is excluded by the condition above.
                            throw new NotSupportedException("Unsupported OD request type");
                    }
                }

                if (newIQMstStatus.isEvent)
                {
                    // The event is fetched inside the lock but raised only after state and PD
                    // handling.
                    iolEvent = ReadEvent();
                }
            }

            // handle actual status and PD in
            IOLinkStateHandler(newIQMstStatus);

            // Runs after IOLinkStateHandler, so after a change across the communicating boundary
            // PD in is compared with the freshly emptied cache and PDInChanged fires if any bytes
            // arrived.
            PDStatusHandler(newIQMstStatus, newPDIn);

            // handle event
            if (iolEvent != null)
            {
                EventHandler(iolEvent);
            }
        }

        #region Private section

        protected void OnSetOperModeErrRsp(ushort errorCode, string errorMessage)
        {
            SetOperModeErrRsp?.Invoke(errorCode, errorMessage);
        }

        /// <summary>
        /// Comlost is handled here instead of being forwarded: a pending operating-mode change is
        /// cancelled with error code 0, DeviceIolCommLost is raised and IOLinkEvent is not. Every
        /// other event goes to IOLinkEvent unchanged.
        /// </summary>
        private void EventHandler(IOLEvent iolEvent)
        {
            // intercept the IO-Link communication down event
            if (iolEvent.Code == IOLEventCodes.Comlost)
            {
                if (_isSetOperMode) // cancell mode setting
                {
                    _setOperModeTimeoutTimer.Enabled = false;
                    _isSetOperMode = false;
                    OnSetOperModeErrRsp(0,
                        "IO-Link commuication is lost.");
                }

                DeviceIolCommLost?.Invoke();
                return;
            }

            IOLinkEvent?.Invoke(iolEvent);
        }

        /// <summary>
        /// Called under _syncObj once the master has finished the OD read. The timeout is stopped
        /// first so OnODTimeoutEvent cannot report a request that is already being answered, and
        /// the pending request is cleared before the events are raised, so a subscriber can start
        /// the next request from its handler on the same thread.
        /// </summary>
        private void GetODReadResponse()
        {
            _odTimeoutTimer.Enabled = false;
            IList<byte> recvData = _gadgetCommunication.SendRecvCommand(IQCommChannel.IOLink,
                IQMasterCommand.ODReadResponse.GetValue<byte>(), new List<byte>());

            //Let's see if there is any error
            ushort errorCode = 0;
            string errorMessage = "";
            ParseODErrRsp(recvData, out errorMessage, out errorCode);

            _currentOdRequest = ODRequestType.None;

            if (errorCode != 0)
            {
                ODReadErrRsp?.Invoke(errorCode, errorMessage);
                return;
            }

            // data length depends on settings during OD-read request, 
            // first byte contains error indicator
            recvData.RemoveAt(0);
            ODReadRsp?.Invoke(recvData);
        }

        /// <summary>
        /// Same sequence as GetODReadResponse, except that a successful write carries no data to
        /// report.
        /// </summary>
        private void GetODWriteResponse()
        {
            _odTimeoutTimer.Enabled = false;
            IList<byte> recvData = _gadgetCommunication.SendRecvCommand(IQCommChannel.IOLink,
                IQMasterCommand.ODWriteResponse.GetValue<byte>(), new List<byte>());

            //Let's see if there is any error
            ushort errorCode = 0;
            string errorMessage = "";
            ParseODErrRsp(recvData, out errorMessage, out errorCode);

            _currentOdRequest = ODRequestType.None;

            if (errorCode != 0)
            {
                ODWriteErrRsp?.Invoke(errorCode, errorMessage);
                return;
            }

            ODWriteRsp?.Invoke();
        }

        /// <summary>
        /// The null checks matter because the timers only exist after Init, while Dispose may run
        /// before it.
        /// </summary>
        private void DisableTimers()
        {
            if (_statusTimer != null)
            {
                _statusTimer.Enabled = false;
            }
            if (_setOperModeTimeoutTimer != null)
            {
                _setOperModeTimeoutTimer.Enabled = false;
            }
            if (_odTimeoutTimer != null)
            {
                _odTimeoutTimer.Enabled = false;
            }
            if (_pdOutControlTimeoutTimer != null)
            {
                _pdOutControlTimeoutTimer.Enabled = false;
            }
            if (_setPdOutTimeoutTimer != null)
            {
                _setPdOutTimeoutTimer.Enabled = false;
            }
        }

        /// <summary>
        /// Each timer is created and subscribed once, then stopped and given its interval on every
        /// call, so repeated Init calls re-arm the timers without adding duplicate Elapsed
        /// handlers. Only the status timer is started here; the request methods start the timeout
        /// timers and IOLinkStateHandler starts the TFBD timer.
        /// </summary>
        private void InitTimers(int statusTimerTickMS, int timeoutTimerTickMS)
        {
            //Status timer
            if (_statusTimer == null)
            {
                _statusTimer = new Timer();
                _statusTimer.Elapsed += OnStatusTimerElapsedEvent;
            }
            _statusTimer.Enabled = false;
            // Disabling before setting the interval and enabling again restarts the status period
            // from now with the new value.
            _statusTimer.Interval = statusTimerTickMS;
            _statusTimer.Enabled = true;

            //Timer for TFBD
            if (_tfbdTimer == null)
            {
                _tfbdTimer = new Timer();
                _tfbdTimer.Elapsed += OnTFBDTimerElapsedEvent;
            }
            _tfbdTimer.Enabled = false;
            // Fixed at 500 ms, independent of the settings passed to Init.
            _tfbdTimer.Interval = 500;

            // set operating mode timeout timer
            if (_setOperModeTimeoutTimer == null)
            {
                _setOperModeTimeoutTimer = new Timer();
                _setOperModeTimeoutTimer.Elapsed += OnSetOperModeTimeoutEvent;
            }
            _setOperModeTimeoutTimer.Enabled = false;
            _setOperModeTimeoutTimer.Interval = timeoutTimerTickMS;

            if (_odTimeoutTimer == null)
            {
                _odTimeoutTimer = new Timer();
                _odTimeoutTimer.Elapsed += OnODTimeoutEvent;
            }
            _odTimeoutTimer.Enabled = false;
            _odTimeoutTimer.Interval = timeoutTimerTickMS;

            if (_pdOutControlTimeoutTimer == null)
            {
                _pdOutControlTimeoutTimer = new Timer();
                _pdOutControlTimeoutTimer.Elapsed += OnPDOutControlTimeoutEvent;
            }
            _pdOutControlTimeoutTimer.Enabled = false;
            _pdOutControlTimeoutTimer.Interval = timeoutTimerTickMS;

            if (_setPdOutTimeoutTimer == null)
            {
                _setPdOutTimeoutTimer = new Timer();
                _setPdOutTimeoutTimer.Elapsed += OnSetPDOutTimeoutEvent;
            }
            _setPdOutTimeoutTimer.Enabled = false;
            _setPdOutTimeoutTimer.Interval = timeoutTimerTickMS;
        }

        /// <summary>
        /// Does nothing unless the polled port state differs from the cached one. Any state change
        /// counts as the end of a pending operating-mode request, so its timeout is cancelled
        /// whatever the new state is.
        /// </summary>
        private void IOLinkStateHandler(IQMstStatus newIQMstStatus)
        {
            if (_iqMstStatus.state != newIQMstStatus.state)
            {
                PortOperatingModeIOL oldState;
                lock (_syncObj)
                {
                    _setOperModeTimeoutTimer.Enabled = false;         // cancel possible operating mode timeout
                    _isSetOperMode = false;
                    oldState = _iqMstStatus.state;
                    _iqMstStatus.state = newIQMstStatus.state;
                }
                // Raised outside the lock with the old and new states.
                IOLStateChanged?.Invoke(oldState, newIQMstStatus.state);

                // Only a change between communicating and non-communicating states clears the PD
                // caches and stops the OD, PD out control and set PD out timeouts; a change
                // between two communicating states keeps them.
                if (oldState.IsCommunicatingState()
                        != _iqMstStatus.state.IsCommunicatingState())
                {
                    _pdIn = new List<byte>();
                    _pdOut = new List<byte>();

                    // reset state data
                    _odTimeoutTimer.Enabled = false;
                    _pdOutControlTimeoutTimer.Enabled = false;
                    _setPdOutTimeoutTimer.Enabled = false;

                    if (!_iqMstStatus.state.IsCommunicatingState())
                    {
                        // Leaving communication opens the TFBD window, which its elapsed handler
                        // closes after one interval.
                        _tfbdTimer.Enabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Fires when no poll has seen the OD request finish in time. The pending request is read
        /// and cleared under the lock, and the timer is switched off because System.Timers.Timer
        /// repeats by default. The error is raised outside the lock with code 0, on the read or
        /// write event matching the request that was pending.
        /// </summary>
        private void OnODTimeoutEvent(object source, ElapsedEventArgs e)
        {
            ODRequestType oldRequestType;
            lock (_syncObj)
            {
                _odTimeoutTimer.Enabled = false;
                oldRequestType = _currentOdRequest;
                _currentOdRequest = ODRequestType.None;
            }

            switch (oldRequestType)
            {
                case ODRequestType.ODRead:
                    ODReadErrRsp?.Invoke(0, "OD Read request failed, timeout occured");
                    break;

                case ODRequestType.ODWrite:
                    ODWriteErrRsp?.Invoke(0, "OD Write request failed, timeout occured");
                    break;

                default:
                    throw new NotSupportedException("Unsupported OD request type");
            }
        }
        
        /// <summary>
        /// Reports with code 0 only while a PD out control write is still waiting; PDStatusHandler
        /// clears _isPdOutControlReq when the PD out invalid flag changes, which turns a late tick
        /// into a no-op.
        /// </summary>
        private void OnPDOutControlTimeoutEvent(object source, ElapsedEventArgs e)
        {
            ushort errorCode = 0;
            if (_isPdOutControlReq)
            {
                lock (_syncObj)
                {
                    _pdOutControlTimeoutTimer.Enabled = false;
                    _isPdOutControlReq = false;
                }
                PDOutControlErrRsp?.Invoke(
                    errorCode, "PD out control request failed, timeout occured");
            }
        }

        /// <summary>
        /// Same pattern for the operating-mode request, which a port state change or a Comlost
        /// event ends before the timeout.
        /// </summary>
        private void OnSetOperModeTimeoutEvent(object source, ElapsedEventArgs e)
        {
            if (_isSetOperMode)
            {
                lock (_syncObj)
                {
                    _setOperModeTimeoutTimer.Enabled = false;
                    _isSetOperMode = false;
                }

                SetOperModeErrRsp?.Invoke(0,
                    "Set operation mode request failed, state has not changed before timeout");
            }
        }

        /// <summary>
        /// Same pattern for set PD out, which PDStatusHandler ends when the master clears its
        /// new-PD-out bit.
        /// </summary>
        private void OnSetPDOutTimeoutEvent(object source, ElapsedEventArgs e)
        {
            ushort errorCode = 0;

            if (_isSetPdOutReq)
            {
                lock (_syncObj)
                {
                    _setPdOutTimeoutTimer.Enabled = false;
                    _isSetPdOutReq = false;
                }
                SetPDOutErrRsp?.Invoke(
                    errorCode, "Set PD out request failed, timeout occured");
            }
        }

        private void OnStatusTimerElapsedEvent(object source, ElapsedEventArgs e)
        {
            // While the gadget link is down the tick returns with the timer still enabled, so
            // polling resumes by itself once the link is back.
            if (!_gadgetCommunication.IsConnected)
            {
                return;
            }

            // The timer is stopped while a poll runs so that a slow exchange cannot overlap the
            // next tick, and it is restarted, also after a failed poll, only if the link is still
            // up and the instance is not disposed.
            _statusTimer.Enabled = false;
            try
            {
                IQMstStatusHandler();
            }
            finally
            {
                //Make sure we haven't been disconnected during handleing. Then we don't want to start again.
                if (_gadgetCommunication.IsConnected && !IsDisposed)
                {
                    _statusTimer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// The TFBD timer only marks a period: it switches itself off at its first tick, so it runs
        /// for exactly one interval.
        /// </summary>
        private void OnTFBDTimerElapsedEvent(object source, ElapsedEventArgs e)
        {
            _tfbdTimer.Enabled = false;
        }

        /// <summary>
        /// Decodes the ISDU error at the start of an OD response. A zero first byte means success
        /// and leaves code 0 with an empty message; otherwise the first two bytes form a big-endian
        /// code, so the reply needs at least two bytes.
        /// </summary>
        private void ParseODErrRsp(IList<byte> recvData, out string errMessage, out ushort errorCode)
        {
            errorCode = 0;
            errMessage =  "";
            if (recvData[0] != 0)
            {
                // Example: bytes 0x80, 0x11 give 0x8011 and the message "IO-Link ISDU error 0x8011
                // (text)", with the table text in the parentheses, or empty parentheses if
                // IOLinkErrorCodes.description has no entry for the code.
                errorCode = (ushort)(((recvData[0] << 8) & 0xff00) + recvData[1]);
                if (IOLinkErrorCodes.description.ContainsKey(errorCode))
                {
                    errMessage += IOLinkErrorCodes.description[errorCode];
                }
                errMessage = "IO-Link ISDU error 0x" + string.Format("{0:X04}", errorCode) + " (" + errMessage + ")";
            }

        }

        /// <summary>
        /// Sends the control write directly, without the ODWriteReq checks and without touching
        /// _currentOdRequest; true maps to 0x98 and false to 0x99. Completion is seen by
        /// PDStatusHandler when the polled PD out invalid flag changes, or else by the timeout.
        /// </summary>
        private void PDOutControlReq(bool isPDOutValid)
        {
            lock (_syncObj)
            {
                StartODWrite(0, 1, new List<byte> { (byte)(isPDOutValid ? 0x98 : 0x99) });
                _isPdOutControlReq = true;
                _pdOutControlTimeoutTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Called after each poll with the freshly decoded status and PD in; each block updates its
        /// cached field and raises its event only when the value differs.
        /// </summary>
        private void PDStatusHandler(IQMstStatus newIQMstStatus, List<byte> newPDIn)
        {
            // handling of PD in invalid flag
            if (_iqMstStatus.isPDInInvalid != newIQMstStatus.isPDInInvalid)
            {
                _iqMstStatus.isPDInInvalid = newIQMstStatus.isPDInInvalid;
                PDInValidChanged?.Invoke();
            }

            // handling of PD in value
            if (newPDIn.Count != _pdIn.Count ||
                !_pdIn.SequenceEqual(newPDIn))
            {
                _pdIn = newPDIn;
                PDInChanged?.Invoke();
            }

            // handling of PD out invalid flag
            if (_iqMstStatus.isPDOutInvalid != newIQMstStatus.isPDOutInvalid)
            {
                // Any change of the PD out invalid flag, whatever caused it, ends a pending PD out
                // control request as a success.
                _pdOutControlTimeoutTimer.Enabled = false;
                _isPdOutControlReq = false;
                _iqMstStatus.isPDOutInvalid = newIQMstStatus.isPDOutInvalid;
                PDOutValidChanged?.Invoke();
            }

            // handling of PD out value
            if (_isSetPdOutReq && !newIQMstStatus.isNewPDOutSet)
            {
                // A pending set PD out completes once the master reports no new PD out waiting
                // (bit 0x80 clear); only then is the staged data copied to the cache that PDOut
                // returns.
                _iqMstStatus.isNewPDOutSet = false;
                _setPdOutTimeoutTimer.Enabled = false;
                _isSetPdOutReq = false;
                _pdOut = _pdOutToSet;
                PDOutChanged?.Invoke();
            }
        }

        /// <summary>
        /// Returns the cached status and PD to their initial empty values; Dispose calls it under
        /// the lock.
        /// </summary>
        private void ResetData()
        {
            _iqMstStatus = new IQMstStatus();
            _pdIn = new List<byte>();
            _pdOut = new List<byte>();
        }

        /// <summary>
        /// The timeout reports an error only if _isSetOperMode is also set when it fires.
        /// </summary>
        protected void EnableOperModeTimeoutTimer()
        {
            _setOperModeTimeoutTimer.Enabled = true;
        }

        private void SetPDOutImpl(List<byte> pdOut)
        {
            _gadgetCommunication.SendRecvCommand(
                IQCommChannel.IOLink, IQMasterCommand.SetPDOut.GetValue<byte>(), pdOut);
        }

        /// <summary>
        /// The length check refuses data only when a SetPDOutErrRsp subscriber exists and the port
        /// is not in DO mode; otherwise any length is sent. Example: with a PD out length of 2,
        /// [0x01] is refused with code 0 if SetPDOutErrRsp has a subscriber. Accepted data is sent
        /// at once and staged in _pdOutToSet until a poll confirms it.
        /// </summary>
        private void SetPDOutRequest(List<byte> data)
        {
            if (PDOutLength.Value != data.Count &&
                SetPDOutErrRsp != null &&
                _iqMstStatus.state != PortOperatingModeIOL.DO)
            {
                SetPDOutErrRsp(0, "Set PD out request failed, wrong byte length");
                return;
            }

            lock (_syncObj)
            {
                SetPDOutImpl(data);
                _pdOutToSet = data;
                _isSetPdOutReq = true;
                _setPdOutTimeoutTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Builds the payload as index low byte, index high byte, subindex; index 0x1234 with
        /// subindex 2 gives 0x34, 0x12, 0x02. The reply is ignored, because the result arrives
        /// later through polling.
        /// </summary>
        private void StartODRead(ushort index, byte subIndex)
        {
            ActiveLogger.Debug(ModuleName.IQMaster,
                $"StartODRead: idx={index}, subidx={subIndex}");
            List<byte> odReadRqst = new List<byte>();
            odReadRqst.Insert(0, (byte)(index & 0xff));
            odReadRqst.Insert(1, (byte)((index >> 8) & 0xff));
            odReadRqst.Insert(2, subIndex);
            _gadgetCommunication.SendRecvCommand(IQCommChannel.IOLink,
                IQMasterCommand.ODReadRequest.GetValue<byte>(), odReadRqst);
        }

        /// <summary>
        /// Same little-endian index layout as StartODRead, followed by the data bytes as given.
        /// </summary>
        private void StartODWrite(ushort index, byte subIndex, IList<byte> data)
        {
            ActiveLogger.Debug(ModuleName.IQMaster,
                $"StartODWrite: idx={index}, subidx={subIndex}, data={string.Join(":", data)}");
            List<byte> odWriteRqst = new List<byte>();
            odWriteRqst.Add((byte)(index & 0xff));
            odWriteRqst.Add((byte)((index >> 8) & 0xff));
            odWriteRqst.Add(subIndex);

            odWriteRqst.AddRange(data);
            _gadgetCommunication.SendRecvCommand(IQCommChannel.IOLink,
                IQMasterCommand.ODWriteRequest.GetValue<byte>(), odWriteRqst);
        }

        /// <summary>
        /// The power state is bit 0x80 of the first byte returned by command 127 on the interface
        /// channel. The constructor calls this method, so an override runs before the derived
        /// constructor body has run.
        /// </summary>
        protected virtual bool ReadDevicePower()
        {
            IList<byte> deviceCntrl = _gadgetCommunication.SendRecvCommand(IQCommChannel.IQInterface, 127,
                new List<byte>()
                  {
                    2,2,0xff
                  });
            return (deviceCntrl[0] & 0x80) == 0x80;
        }

        /// <summary>
        /// Called only from the constructor, so StackVersion and FirmwareVersion are read once per
        /// instance.
        /// </summary>
        private void readMasterVersion()
        {
            ActiveLogger.Trace(ModuleName.IQCommunication,
                "Reading Master stack version parameter");
            StackVersion = new IQVersion(_gadgetCommunication.ReadIQParameterObject(IQInterfaceParamValues.IQParMstStackVersion, false), 2);
            FirmwareVersion = ReadFirmwareVersion(_gadgetCommunication);
        }


        #endregion

        #region IDisposable section

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the first call does work: it stops the timers and clears the cached data under the
        /// lock, and later calls do nothing. The timers are kept, so Init can re-arm them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                lock (_syncObj)
                {
                    DisableTimers();
                    ResetData();
                }
                ActiveLogger.Trace(ModuleName.IQMaster,
                    "Master mode disposed");
                // Once set, GetStatus and the request methods return early, and the status timer
                // is not re-armed after its current tick.
                _disposed = true;
            }
        }

        #endregion

        #region Members

        /// <summary>
        /// Guards pending-request state, the cached status and timer switching shared between
        /// caller threads and the Elapsed handlers, which run on thread-pool threads.
        /// </summary>
        private readonly object _syncObj = new object();

        protected GadgetCommunication _gadgetCommunication;
        /// <summary>
        /// Cached status; the handlers copy single fields from each new poll as they act on them,
        /// so it is not a full copy of the last poll.
        /// </summary>
        protected IQMstStatus _iqMstStatus = new IQMstStatus();
        protected List<byte> _pdIn = new List<byte>();
        protected List<byte> _pdOut = new List<byte>();

        /// <summary>
        /// Set while an operating-mode change is pending; cleared on any port state change, on a
        /// Comlost event and on its timeout.
        /// </summary>
        protected bool _isSetOperMode;

        private bool _disposed;

        /// <summary>
        /// At most one OD request is tracked at a time; None means no read or write is waiting for
        /// the master.
        /// </summary>
        private enum ODRequestType
        {
            None = 0,
            ODRead = 1,
            ODWrite = 2
        };
        private ODRequestType _currentOdRequest = ODRequestType.None;

        /// <summary>
        /// Flag pdOutControlReq
        /// True: mater waits for req
        /// </summary>
        protected bool _isPdOutControlReq;
        /// <summary>
        /// True from SetPDOutRequest until the confirming poll or the set PD out timeout;
        /// _pdOutToSet holds the data sent in the meantime.
        /// </summary>
        protected bool _isSetPdOutReq;
        protected List<byte> _pdOutToSet = new List<byte>();

        protected DeviceIOLConnected _activeDevice;
        protected IMasterPortConfiguration _portConfiguration;

        /// <summary>
        /// Created in InitTimers and null before Init; the four timeout timers get the request
        /// timeout from the settings, the status timer the poll interval.
        /// </summary>
        protected System.Timers.Timer _odTimeoutTimer;
        protected System.Timers.Timer _pdOutControlTimeoutTimer;
        protected System.Timers.Timer _setOperModeTimeoutTimer;
        protected System.Timers.Timer _setPdOutTimeoutTimer;
        protected System.Timers.Timer _statusTimer;
        protected System.Timers.Timer _tfbdTimer;

        /// <summary>
        /// For the OD read, OD write, PD out control and set PD out timeouts, the matching prefix
        /// followed by _TimeoutErr equals the full error text raised above.
        /// </summary>
        protected const string _ODReadErrPrefix = "OD Read request failed, ";
        protected const string _ODWriteErrPrefix = "OD Write request failed, ";
        protected const string _PDOutControlErrPrefix = "PD out control request failed, ";
        protected const string _setOperModeErrPrefix = "Set operation mode request failed, ";
        protected const string _SetPDOutErrPrefix = "Set PD out request failed, ";
        protected const string _TimeoutErr = "timeout occured";

        #endregion
    }
}
