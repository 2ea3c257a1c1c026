using System;
using System.Linq;
using System.Text;
using com.galnoria.jaltelix.Init.Logger;
using com.galnoria.jaltelix.IoLinkMasters.Gadget;
using com.galnoria.jaltelix.IoLinkMasters.IOLink;
using com.galnoria.jaltelix.IoLinkMasters.IQCommunicators;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster.DataStorage;
using com.galnoria.jaltelix.Utils;

namespace com.galnoria.jaltelix.IoLinkMasters.IQMaster.PortConfiguration
{
    /// <summary>
    /// Class represents master port configuration.
    /// </summary>
    public class MasterPortConfigurationBase : IMasterPortConfiguration, ICloneable
    {
        #region Fields

        private const Init.Logger.ModuleName _currentModule = Init.Logger.ModuleName.IQIOLink;
        protected GadgetCommunication _gadgetCommunication;

        #endregion

        #region Constructors

        /// <summary>
        /// Calls the virtual Load, so an override runs before the derived constructor body.
        /// Building an instance always reads from the gadget.
        /// </summary>
        public MasterPortConfigurationBase(GadgetCommunication gadgetCommunication)
        {
            _gadgetCommunication = gadgetCommunication;
            Load();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the operating mode.
        /// </summary>
        public PortOperatingModeIOL OperatingMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether is npn scan mode is use.
        /// </summary>
        public bool IsNPNScanMode { get; set; }

        /// <summary>
        /// Gets or sets the cycle time in operate mode in milli seconds
        /// </summary>
        public ushort CycleTimeOperateMS { get; set; }

        /// <summary>
        /// Gets or sets the inspection level. 
        /// <value>The level indicates how deep the device identification should be performed by the master)</value>
        /// </summary>
        public InspectionLevelIOL InspectionLevel { get; set; }

        /// <summary>
        /// Gets or sets the revision id according to iolink.
        /// <value>The revision id -  identifies the version of the IOL-port</value>
        /// </summary>        
        public RevisionIdIOL RevisionIoLink { get; set; }

        /// <summary>
        /// Gets or sets the device id compability.
        /// <value>	It is set manually and must explicitly correspond to a probed IOL-device </value>
        /// </summary>
        public uint DeviceIDCompability { get; set;}

        /// <summary>
        /// Gets or sets the vendor id compability. 
        /// <value>It is set manually and must explicitly correspond to a probed IOL-device</value>
        /// </summary>
        public ushort VendorIDCompability { get; set; }

        /// <summary>
        /// Gets or sets the serial number compability. 
        ///  <value>It is set manually and must explicitly correspond to a probed IOL-device</value>
        /// </summary>
        public string SerialNummerCompability { get; set; }

        /// <summary>
        /// Gets or sets the data storage.
        /// </summary>
        public IDataStorageIoLink DataStorage { get; set; }

        #endregion

        #region Methods

        /// <summary> 
        /// Reads the port configuration from the gadget
        /// </summary>
        public virtual void Load()
        {
            // Values are cast straight to the enums, so a byte without a defined member is kept as
            // that raw number.
            OperatingMode = (PortOperatingModeIOL)(_gadgetCommunication.ReadIQParameter<byte>(IQInterfaceParamValues.IQParPortOperMode, false));
            RevisionIoLink = (RevisionIdIOL)(_gadgetCommunication.ReadIQParameter<byte>(IQInterfaceParamValues.IQParConfigRevisionID, false));
            InspectionLevel = (InspectionLevelIOL)(_gadgetCommunication.ReadIQParameter<byte>(IQInterfaceParamValues.IQParInspectionLevel, false));
            VendorIDCompability = (_gadgetCommunication.ReadIQParameter<ushort>(IQInterfaceParamValues.IQParDeviceVendorID, true));
            DeviceIDCompability = (_gadgetCommunication.ReadIQParameterUint24(IQInterfaceParamValues.IQParDeviceID, true));
            SerialNummerCompability = (_gadgetCommunication.ReadIQParameterString(IQInterfaceParamValues.IQParDeviceSernum, false)).RemoveSpecialCharacters();
            // A new DataStorageBase reads the data-storage state from the gadget in its
            // constructor and replaces the previous one.
            this.DataStorage = new DataStorageBase(_gadgetCommunication);
            
            PrintConfiguration("Port configuration was read from gadget");
        }

        /// <summary>
        /// Writes the port configuration to the gadget.        
        /// </summary>
        public virtual void Write(IMasterPortConfiguration portConfiguration)
        {
            PrintConfiguration("Try to write port configuration");
            _gadgetCommunication.WriteIQParameter(IQInterfaceParamValues.IQParPortOperMode, (byte)portConfiguration.OperatingMode, false);
            _gadgetCommunication.WriteIQParameter(IQInterfaceParamValues.IQParConfigRevisionID, (byte)portConfiguration.RevisionIoLink, false);
            _gadgetCommunication.WriteIQParameter(IQInterfaceParamValues.IQParInspectionLevel, (byte)portConfiguration.InspectionLevel, false);
            _gadgetCommunication.WriteIQParameter(IQInterfaceParamValues.IQParDeviceVendorID, portConfiguration.VendorIDCompability, true);
            // BitConverter gives four bytes in machine order, least significant first on
            // little-endian hosts. Dropping the last keeps 24 bits: 0x00123456 becomes 56 34 12.
            var iqDeviceIDDigits = System.BitConverter.GetBytes(portConfiguration.DeviceIDCompability).ToList();
            iqDeviceIDDigits.RemoveAt(iqDeviceIDDigits.Count - 1);//BitConverter has always 4 digits, we need 3 digi for this param.
            _gadgetCommunication.WriteIQParameter(IQInterfaceParamValues.IQParDeviceID, iqDeviceIDDigits, true);
            var iqSerNum = portConfiguration.SerialNummerCompability.RemoveSpecialCharacters();
            // ASCII encoding turns characters outside ASCII into '?'. The length prefix counts
            // encoded bytes, and Convert.ToByte throws above 255.
            var iqSerNumDigits = System.Text.Encoding.ASCII.GetBytes(iqSerNum).ToList();
            iqSerNumDigits.Insert(0, System.Convert.ToByte(
                                                    iqSerNumDigits.Count
                                                )
            );
            _gadgetCommunication.WriteIQParameter(IQInterfaceParamValues.IQParDeviceSernum, iqSerNumDigits, false); //it is a string without padding char.
            // The state comes from the argument but is applied through this object's data storage.
            // If it equals the current state, nothing is written and only a warning is logged.
            this.DataStorage.UpdateState(portConfiguration.DataStorage.DSState);
        }

        /// <summary>
        /// Shallow copy: the clone shares the gadget connection and the same DataStorage object.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("OperatingMode = {0}", this.OperatingMode));
            sb.AppendLine(string.Format("CycleTimeOperateMS = {0}", this.CycleTimeOperateMS));
            sb.AppendLine(string.Format("InspectionLevel = {0}", this.InspectionLevel));
            sb.AppendLine(string.Format("DeviceIDCompability = {0}", this.DeviceIDCompability));
            sb.AppendLine(string.Format("VendorIDCompability = {0}", this.VendorIDCompability));
            sb.AppendLine("SerialNummerCompability = " + this.SerialNummerCompability);
            return sb.ToString();
        }

        public void PrintConfiguration(String headerString)
        {
            // The header is skipped when null or whitespace. The configuration text is always
            // logged.
            if (!String.IsNullOrWhiteSpace(headerString))
            {
                ActiveLogger.UILogger.Debug(_currentModule, headerString);
            }
            ActiveLogger.UILogger.Debug(_currentModule, this.ToString());
        }
        #endregion
    }
}
