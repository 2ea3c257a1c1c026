namespace com.galnoria.jaltelix.IoLinkMasters.Gadget
{
    /// <summary>
    /// Product ID the gadget reports in the parameter IQParGadgetID
    /// </summary>
    public enum IQGadgetID
    {
        /// <summary>
        /// Not identified
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// iqInterface
        /// </summary>
        IQinterface = 1,

        /// <summary>
        /// iqLink
        /// </summary>
        IQLink = 2
    }
}
