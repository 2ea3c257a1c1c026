namespace com.galnoria.jaltelix.IoLinkMasters.Gadget
{
    /// <summary>
    /// Channel byte of a frame: the part of the gadget a command is meant for
    /// </summary>
    public enum IQCommChannel
    {
        /// <summary>
        /// The gadget itself: parameters, power register, bootloader
        /// </summary>
        IQInterface = 0,

        /// <summary>
        /// The IO-Link master port
        /// </summary>
        IOLink = 1,

        /// <summary>
        /// The IO-Link monitor
        /// </summary>
        IQMonitor = 2
    }
}
