using System;

using com.galnoria.jaltelix.IoLinkMasters.Gadget;
using com.galnoria.jaltelix.IoLinkMasters.Gadget.ConnectionConfiguration;
using com.galnoria.jaltelix.IoLinkMasters.IOLink;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster.PortConfiguration;

namespace com.galnoria.jaltelix.Core.Communication
{
    /// <summary>
    /// Gadget manager static class for connection handling
    /// </summary>
    public static class GadgetManager
    {
        /// <summary>
        /// Null whenever no gadget is connected; Connect and gadget_Disconnected keep it in step
        /// with IsGadgetConnected.
        /// </summary>
        private static IQGadget _gadget;

        /// <summary>
        /// Disconnection event definition
        /// </summary>
        public static event Action Disconnected;

        /// <summary>
        /// Connection event definition
        /// </summary>
        public static event Action Connected;

        /// <summary>
        /// Get information about connection status
        /// </summary>
        public static bool IsGadgetConnected { get; private set; }

        /// <summary>
        /// Get connected gadget instance
        /// </summary>
        public static IQGadget ActiveGadget
        {
            get { return _gadget; }
        }

        /// <summary>
        /// Connect using system configured connection configuration
        /// with specified operating mode
        /// </summary>
        /// <param name="requestedMode">Requested operating mode</param>
        public static void Connect (IQGadgetOperatingMode requestedMode)
        {
            // Requires Initializator.ReadSystemConfig to have run, since SystemConfig is
            // dereferenced here.
            Connect (requestedMode, Initializator.SystemConfig.ConnectionConfiguration);
        }

        /// <summary>
        /// Connect using specified connection configuration
        /// and with specified operating mode
        /// </summary>
        /// <param name="requestedMode">Requested operating mode</param>
        /// <param name="gadgetConnectionConfiguration">Custom connection configuration</param>
        public static void Connect (IQGadgetOperatingMode requestedMode, GadgetConnectionConfiguration gadgetConnectionConfiguration)
        {
            // Only one gadget at a time. Connecting again without Disconnect throws and keeps the
            // current gadget.
            if (_gadget != null)
                throw new Exception ("gadget has already connected");
            // If the IQGadget constructor throws, _gadget stays null and no Connected event is
            // raised.
            _gadget = new IQGadget (requestedMode, gadgetConnectionConfiguration);
            gadget_Connected ();
        }

        /// <summary>
        /// Disconnect gadget and raise disconnected event
        /// </summary>
        public static void Disconnect ()
        {
            // With no gadget, this does nothing and raises no event.
            if (_gadget != null)
            {
                // Unsubscribing before Disconnect means gadget_Disconnected runs only once here,
                // through the direct call below, even if the gadget raises its own event.
                _gadget.Disconnected -= gadget_Disconnected;
                _gadget.Disconnect ();
                gadget_Disconnected ();
            }
        }

        /// <summary>
        /// Read configuration of IO response gadget
        /// </summary>
        /// <returns>IO response configuration instance</returns>
        public static IMasterPortConfiguration ReadPortConfiguration ()
        {
            if (_gadget == null)
                throw new Exception ("gadget has not connected");
            return _gadget.MasterIOL.ReadPortConfiguration ();
        }

        /// <summary>
        /// Write configuration of IO response gadget
        /// </summary>
        /// <param name="portConfiguration"></param>
        public static void WritePortConfiguration (IMasterPortConfiguration portConfiguration)
        {
            if (_gadget == null)
                throw new Exception ("gadget has not connected");
            _gadget.MasterIOL.WritePortConfiguration (portConfiguration);
        }

        /// <summary>
        /// Returns true if a gadget is connected as master and its port is not in the given mode
        /// </summary>
        /// <param name="mode">Port operating mode</param>
        public static bool IsMasterStateActive (PortOperatingModeIOL mode)
        {
            // The order of the checks matters: ActiveGadget is read only after IsGadgetConnected
            // is true.
            return IsGadgetConnected
                && ActiveGadget.OperatingMode == IQGadgetOperatingMode.IOLMaster
                && !(ActiveGadget.MasterIOL.PortState == mode);
        }

        private static void gadget_Disconnected ()
        {
            IsGadgetConnected = false;
            // Handlers still see ActiveGadget during Disconnected, since _gadget is cleared only
            // afterwards, while IsGadgetConnected is already false.
            Disconnected?.Invoke ();
            _gadget = null;
        }

        private static void gadget_Connected ()
        {
            _gadget.Disconnected += gadget_Disconnected;
            // Set before Connected is raised, so handlers such as the view model's see
            // IsGadgetConnected as true.
            IsGadgetConnected = true;
            Connected?.Invoke ();
        }
    }
}
