namespace com.galnoria.jaltelix.IoLinkMasters.Gadget
{
    /// <summary>
    /// Gadget kind and master revision; selects the firmware images and the master that runs
    /// the gadget.
    /// </summary>
    public enum Iq2GadgetIdentity
    {
        /// <summary>
        /// iqInterface, run by MasterR0
        /// </summary>
        iqInterfaceR0,

        /// <summary>
        /// iqLink, run by MasterR1
        /// </summary>
        iqLinkR1
    }
}
