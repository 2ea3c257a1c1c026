using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

using com.galnoria.jaltelix.Core.Communication;
using com.galnoria.jaltelix.Init.Logger;
using com.galnoria.jaltelix.IoLinkMasters.Gadget;

namespace com.galnoria.jaltelix.Core.ViewModel
{
    /// <summary>
    /// View model base class
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        private const ModuleName _currentModule = ModuleName.ViewModel;
        protected const string NotConnectedString = "Not connected";
        protected const string LoadingString = "Loading";
        protected IQGadgetID _connectedGadgetId;
        protected Window _attachedWindow;

        protected IQGadgetOperatingMode _connectedMode = IQGadgetOperatingMode.NotSet;

        /// <summary>
        /// Connected device string
        /// </summary>
        public string ConnectedDeviceString { get; private set; } = NotConnectedString;

        /// <summary>
        /// Device serial number string
        /// </summary>
        public string SerialNumberString { get; set; } = NotConnectedString;

        /// <summary>
        /// NotSet means no gadget data has been taken; any other mode is shown by its enum name.
        /// </summary>
        public string ConnectedModeString
        {
            get
            {
                if (_connectedMode == IQGadgetOperatingMode.NotSet)
                    return NotConnectedString;

                return _connectedMode.ToString ();
            }
        }

        /// <summary>
        /// Bootloader version string
        /// </summary>
        public string BootloaderVersionString { get; private set; } = NotConnectedString;

        /// <summary>
        /// Firmware version string
        /// </summary>
        public string FirmwareVersionString { get; private set; } = NotConnectedString;

        /// <summary>
        /// Master stack version string
        /// </summary>
        public string MasterStackVersionString { get; private set; } = NotConnectedString;

        /// <summary>
        /// Generic Device stack version string
        /// </summary>
        public string GenericDeviceStackVersionString { get; private set; } = NotConnectedString;

        /// <summary>
        /// Monitor firmware version string
        /// </summary>
        public string MonitorFirmwareVersionString { get; private set; } = NotConnectedString;

        public bool IsConnected
        {
            // Reads the static manager state directly, so it raises no change notification of its
            // own. Views refresh it through the empty-name notification.
            get { return GadgetManager.IsGadgetConnected; }
        }

        public bool IsNotConnected
        {
            get { return GadgetManager.IsGadgetConnected == false; }
        }

        /// <summary>
        /// Returns true if connected device specify IQ Interface type device
        /// </summary>
        public bool IsIqInterface
        {
            get { return _connectedGadgetId == IQGadgetID.IQinterface; }
        }

        /// <summary>
        /// Returns true if connected device specify IQLink device
        /// </summary>
        public bool IsIqLink
        {
            get { return _connectedGadgetId == IQGadgetID.IQLink; }
        }

        /// <summary>
        /// Returns true if connectedType is Master
        /// </summary>
        public bool IsConnectedAsMaster
        {
            get { return _connectedMode == IQGadgetOperatingMode.IOLMaster; }
        }

        /// <summary>
        /// Returns true if connectedType is Generic device
        /// </summary>
        public bool IsConnectedAsGenericDevice
        {
            get { return _connectedMode == IQGadgetOperatingMode.GenericDevice; }
        }

        /// <summary>
        /// Returns true if connectedType is Monitor
        /// </summary>
        public bool IsConnectedAsMonitor
        {
            get { return _connectedMode == IQGadgetOperatingMode.IOLMonitor; }
        }

        /// <summary>
        /// Consturctor
        /// </summary>
        public ViewModelBase ()
        {
            // The handlers attach to static events, so every view model is told about each connect
            // and disconnect, not only the one that started it.
            GadgetManager.Connected += GadgetManager_Connected;
            GadgetManager.Disconnected += GadgetManager_Disconnected;
        }

        /// <summary>
        /// Consturctor with parent window
        /// </summary>
        public ViewModelBase (Window window)
            : this ()
        {
            _attachedWindow = window;
            // A view model created while a gadget is already connected has missed the Connected
            // event, so it loads the gadget data itself.
            if (IsConnected)
            {
                GadgetManager_Connected ();
            }
        }

        /// <summary>
        /// Attaches window
        /// </summary>
        /// <param name="attachedWindow"></param>
        public void AttachWindow (Window attachedWindow)
        {
            _attachedWindow = attachedWindow;
        }

        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Event handler for device disconnection
        /// </summary>
        protected virtual void GadgetManager_Disconnected ()
        {
            // The connect handler also calls this on failure, so it must not rely on a gadget
            // being present.
            _connectedGadgetId = IQGadgetID.Unknown;
            _connectedMode = IQGadgetOperatingMode.NotSet;

            ConnectedDeviceString = NotConnectedString;

            SerialNumberString = NotConnectedString;
            BootloaderVersionString = NotConnectedString;
            FirmwareVersionString = NotConnectedString;

            MasterStackVersionString = NotConnectedString;

            MonitorFirmwareVersionString = NotConnectedString;

            // Requests GUI update
            NotifyPropertyChanged ("");
        }

        /// <summary>
        /// Event handler for device connection
        /// </summary>
        protected virtual void GadgetManager_Connected ()
        {
            try
            {
                // If any of these reads throws, the catch resets every field. This keeps the view
                // from showing a mix of old and new gadget data.
                _connectedGadgetId = GadgetManager.ActiveGadget.Identity.ID;
                _connectedMode = GadgetManager.ActiveGadget.OperatingMode;
                ConnectedDeviceString = _connectedGadgetId.ToString ();

                SerialNumberString = GadgetManager.ActiveGadget.Identity.ProductInfo.SerialNumber;
                BootloaderVersionString = GadgetManager.ActiveGadget.Identity.BootloaderVersion.ToString ();
                FirmwareVersionString = GadgetManager.ActiveGadget.Identity.ProductInfo.FirmwareVersion.ToString ();
            }
            catch (Exception exception)
            {
                ActiveLogger.UILogger.Error (_currentModule, "Getting connected gadget data failed", exception);
                GadgetManager_Disconnected ();
            }

            // Requests GUI update
            NotifyPropertyChanged ("");
        }

        /// <summary>
        /// Requests UI update
        /// </summary>
        public void RaiseUiUpdate ()
        {
            // Lets other code refresh the derived properties, such as IsConnected, when
            // GadgetManager state changes without a Connected or Disconnected event.
            NotifyPropertyChanged ("");
        }

        /// <summary>
        /// Invokes PropertyChangedEventHandler event
        /// </summary>
        /// <param name="propertyName">String calling member name</param>
        protected void NotifyPropertyChanged ([CallerMemberName] string propertyName = "")
        {
            // With CallerMemberName, a call from a property setter passes that property's name. An
            // empty string instead tells WPF bindings that every property of this object changed.
            PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (propertyName));
        }
    }
}
