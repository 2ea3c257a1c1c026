using System;
using com.galnoria.jaltelix.Init.Logger;
using com.galnoria.jaltelix.IoLinkMasters.Gadget.Bootloader;
using com.galnoria.jaltelix.IoLinkMasters.Gadget.ConnectionConfiguration;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster.Revisions.R0;
using com.galnoria.jaltelix.IoLinkMasters.IQMonitor;
using IQToolCore.IQGadget;

namespace com.galnoria.jaltelix.IoLinkMasters.Gadget
{
    /// <summary>
    /// A connected gadget: its link, its identity and the mode it runs in
    /// </summary>
    public class IQGadget
    {
        #region Fields

        private readonly GadgetCommunication _gadgetCommunication;
        private readonly MasterBaseIOL _master;
        private bool _isDisconnected;

        #endregion

        #region Constructor

        /// <summary>
        /// Connects to the gadget, reads its identity and enters the requested mode. A gadget
        /// that is installing new software (bootloader or software update mode) stays in it.
        /// </summary>
        /// <param name="requestedMode">Requested operating mode</param>
        /// <param name="configuration">Connection configuration</param>
        public IQGadget(IQGadgetOperatingMode requestedMode, GadgetConnectionConfiguration configuration)
        {
            _gadgetCommunication = new GadgetCommunication(configuration);
            try
            {
                Identity = new IQGadgetIdentity(_gadgetCommunication);
                Bootloader = new IQBootloader(_gadgetCommunication, Identity);
                _gadgetCommunication.WriteIQParameter(IQInterfaceParamValues.IQParSWToolID, (byte)configuration.ToolID, false);
                byte currentMode = _gadgetCommunication.ReadIQParameter<byte>(IQInterfaceParamValues.IQParIQIOperMode, false);
                // Bootloader (2) and software update (3) have no member: the gadget is installing.
                bool isInstalling = !Enum.IsDefined(typeof(IQGadgetOperatingMode), (int)currentMode);
                _gadgetCommunication.CurrentMode = isInstalling ? IQGadgetOperatingMode.NotSet : (IQGadgetOperatingMode)currentMode;
                ActiveLogger.Debug(ModuleName.GadgetCommunication,
                    $"Connected to {Identity.Gadget}, firmware {Identity.ProductInfo.FirmwareVersion}, mode {currentMode}");

                if (!isInstalling)
                {
                    switch (requestedMode)
                    {
                        case IQGadgetOperatingMode.IOLMaster:
                            _master = Identity.Gadget == Iq2GadgetIdentity.iqLinkR1
                                ? new MasterR1(_gadgetCommunication)
                                : (MasterBaseIOL)new MasterR0(_gadgetCommunication);
                            _master.Init(new IQModeSettings());
                            break;
                        case IQGadgetOperatingMode.IOLMonitor:
                            MonitorIOL = new MonitorIOL(_gadgetCommunication);
                            break;
                        case IQGadgetOperatingMode.GenericDevice:
                            throw new NotSupportedException("Generic device mode is not supported");
                    }
                }
                _gadgetCommunication.LinkClosed += Disconnect;
            }
            catch (Exception)
            {
                _master?.Dispose();
                _gadgetCommunication.Dispose();
                throw;
            }
        }

        #endregion

        #region Events and properties

        /// <summary>
        /// Raised once when the gadget is disconnected or its link is lost
        /// </summary>
        public event Action Disconnected;

        /// <summary>
        /// Identity read on connection
        /// </summary>
        public IQGadgetIdentity Identity { get; private set; }

        /// <summary>
        /// Flashes firmware images and pages into the gadget
        /// </summary>
        public IQBootloader Bootloader { get; private set; }

        /// <summary>
        /// Mode the gadget is in
        /// </summary>
        public IQGadgetOperatingMode OperatingMode
        {
            get { return _gadgetCommunication.CurrentMode; }
        }

        /// <summary>
        /// True while the link is open
        /// </summary>
        public bool IsConnected
        {
            get { return _gadgetCommunication.IsConnected; }
        }

        /// <summary>
        /// The IO-Link master, in IOLMaster mode; null otherwise
        /// </summary>
        public IMasterIOL MasterIOL
        {
            get { return _master; }
        }

        /// <summary>
        /// The IO-Link monitor, in IOLMonitor mode; null otherwise
        /// </summary>
        public MonitorIOL MonitorIOL { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Stops the master, closes the link and raises Disconnected
        /// </summary>
        public void Disconnect()
        {
            lock (_gadgetCommunication)
            {
                if (_isDisconnected)
                    return;
                _isDisconnected = true;
            }
            _master?.Dispose();
            _gadgetCommunication.StopReceiving();
            _gadgetCommunication.Dispose();
            Disconnected?.Invoke();
        }

        #endregion
    }
}
