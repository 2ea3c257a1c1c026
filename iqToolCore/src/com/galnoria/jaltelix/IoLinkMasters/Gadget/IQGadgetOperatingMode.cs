namespace com.galnoria.jaltelix.IoLinkMasters.Gadget
{
    /// <summary>
    /// Operating mode of the gadget. The values are those of the parameter IQParIQIOperMode;
    /// 2 (bootloader) and 3 (software update) have no member, so a gadget in one of them is in
    /// none of these modes.
    /// </summary>
    public enum IQGadgetOperatingMode
    {
        /// <summary>
        /// No mode entered (normal start-up mode of the gadget)
        /// </summary>
        NotSet = 0,

        /// <summary>
        /// IO-Link master
        /// </summary>
        IOLMaster = 1,

        /// <summary>
        /// IO-Link monitor
        /// </summary>
        IOLMonitor = 4,

        /// <summary>
        /// Generic IO-Link device
        /// </summary>
        GenericDevice = 5
    }
}
