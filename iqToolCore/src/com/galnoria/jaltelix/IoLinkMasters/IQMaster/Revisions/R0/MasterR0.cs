/*
 * Master implementation for revision R0. It uses the same read-before-write pattern as MasterR1,
 * but with MasterR0PortConfiguration, which adds nothing to the base configuration, so NPN scan
 * mode and operate cycle time are neither loaded nor written for this revision.
 */
using com.galnoria.jaltelix.IoLinkMasters.Gadget;
using com.galnoria.jaltelix.Init.Logger;
using com.galnoria.jaltelix.IoLinkMasters.IOLink;
using com.galnoria.jaltelix.IoLinkMasters.IQCommunicators;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster.DataTypes;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster.DataStorage;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster.PortConfiguration;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster.Revisions.R1.PortConfiguration;
using com.galnoria.jaltelix.Utils;

namespace com.galnoria.jaltelix.IoLinkMasters.IQMaster.Revisions.R0
{
    /// <summary>
    /// Class represents the IO-Link master functions.
    /// </summary>
    public class MasterR0 : MasterBaseIOL
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MasterR0"/> class.
        /// </summary>
        /// <param name="gadgetCommunication">
        /// The gadget communication.
        /// </param>
        public MasterR0(GadgetCommunication gadgetCommunication) : base(gadgetCommunication)
        {
        }

        public override IMasterPortConfiguration ReadPortConfiguration()
        {
            // A new object is created per call, and its base constructor reads the port settings
            // from the gadget immediately.
            _portConfiguration = new MasterR0PortConfiguration(_gadgetCommunication);

            return _portConfiguration;
        }

        public override void WritePortConfiguration(IMasterPortConfiguration portConfiguration)
        {
            // Throws until ReadPortConfiguration has stored a configuration. The passed object
            // only supplies values.
            Require.That(_portConfiguration != null, () => "Read the port configuration before writing it");
            ((_portConfiguration as MasterR0PortConfiguration)).Write(portConfiguration);
        }

        #endregion
    }
}
