/*
 * Port configuration that adds nothing to MasterPortConfigurationBase. Constructing it loads the
 * base settings from the gadget, and NPN scan mode and operate cycle time keep their default
 * values.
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
    public class MasterR0PortConfiguration : MasterPortConfigurationBase
    {
        #region Constructors

        public MasterR0PortConfiguration(GadgetCommunication gadgetCommunication) : base(gadgetCommunication)
        {
        }

        #endregion
    }
}
