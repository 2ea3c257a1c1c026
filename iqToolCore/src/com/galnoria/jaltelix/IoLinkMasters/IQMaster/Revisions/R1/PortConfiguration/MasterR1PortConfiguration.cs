/*
 * Port configuration that extends the base with NPN scan mode and operate cycle time. Load and
 * Write each run the base step first and then handle these two parameters. Because the base
 * constructor calls the virtual Load, this override already runs during construction.
 */
using com.galnoria.jaltelix.Init.Logger;
using com.galnoria.jaltelix.IoLinkMasters.Gadget;
using com.galnoria.jaltelix.IoLinkMasters.IQCommunicators;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster.DataStorage;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster.PortConfiguration;
using com.galnoria.jaltelix.Utils;

namespace com.galnoria.jaltelix.IoLinkMasters.IQMaster.Revisions.R1.PortConfiguration
{
    /// <summary>
    /// Class represents the master port configuration.
    /// </summary>
    public class MasterR1PortConfiguration : MasterPortConfigurationBase
    {
        #region Constructors

        public MasterR1PortConfiguration(GadgetCommunication gadgetCommunication) : base(gadgetCommunication)
        {
        }

        #endregion

        #region Methods

        public override void Load()
        {
            base.Load();
            // Runs inside the base constructor's Load call. It relies only on
            // _gadgetCommunication, which the base assigns before calling Load.
            IsNPNScanMode = _gadgetCommunication.ReadIQParameter<bool>(IQInterfaceParamValues.IQParNPNScanMode, false);
            CycleTimeOperateMS = _gadgetCommunication.ReadIQParameter<ushort>(IQInterfaceParamValues.IQParConfigCycleTimeOperate, false);
            // The base Load has already logged once before these two values were read; this second
            // log includes them.
            PrintConfiguration("Port configuration was read from gadget");
        }

        public override void Write(IMasterPortConfiguration portConfiguration)
        {
            // The base parameters and the data-storage state are written first. NPN scan mode and
            // operate cycle time follow.
            base.Write(portConfiguration);
            // Logs this object's loaded values, not the ones being written from portConfiguration.
            // The base Write has already logged the same text once.
            PrintConfiguration("Try to write port configuration");
            _gadgetCommunication.WriteIQParameter(IQInterfaceParamValues.IQParNPNScanMode, portConfiguration.IsNPNScanMode, false);
            _gadgetCommunication.WriteIQParameter(IQInterfaceParamValues.IQParConfigCycleTimeOperate, portConfiguration.CycleTimeOperateMS, false);
        }
        #endregion
    }
}
