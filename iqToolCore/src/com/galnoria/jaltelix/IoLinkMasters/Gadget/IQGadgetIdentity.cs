using System.Linq;
using com.galnoria.jaltelix.DataTypes;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster;

namespace com.galnoria.jaltelix.IoLinkMasters.Gadget
{
    /// <summary>
    /// Identity of a connected gadget, read from its parameters when it connects
    /// </summary>
    public class IQGadgetIdentity
    {
        #region Constructor

        /// <summary>
        /// Reads the identity through the given link
        /// </summary>
        public IQGadgetIdentity(GadgetCommunication gadgetCommunication)
        {
            ID = (IQGadgetID)gadgetCommunication.ReadIQParameter<byte>(IQInterfaceParamValues.IQParGadgetID, false);
            Gadget = ID == IQGadgetID.IQLink ? Iq2GadgetIdentity.iqLinkR1 : Iq2GadgetIdentity.iqInterfaceR0;
            BootloaderVersion = new IQVersion(gadgetCommunication.ReadIQParameterObject(IQInterfaceParamValues.IQParBootVersion, false), 4);
            ProductInfo = new IQProductInfo(gadgetCommunication.ReadIQParameterObject(IQInterfaceParamValues.IQParProductInfo, false).ToList())
            {
                FirmwareVersion = MasterBaseIOL.ReadFirmwareVersion(gadgetCommunication)
            };
        }

        #endregion

        #region Properties

        /// <summary>
        /// Product ID
        /// </summary>
        public IQGadgetID ID { get; private set; }

        /// <summary>
        /// Gadget kind and master revision
        /// </summary>
        public Iq2GadgetIdentity Gadget { get; private set; }

        /// <summary>
        /// Product information; its FirmwareVersion is the running application's version
        /// </summary>
        public IQProductInfo ProductInfo { get; private set; }

        /// <summary>
        /// Bootloader version
        /// </summary>
        public IQVersion BootloaderVersion { get; private set; }

        #endregion
    }
}
