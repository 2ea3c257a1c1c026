namespace com.galnoria.jaltelix.IoLinkMasters.IOLink
{
    /// <summary>
    /// Rules on port operating modes
    /// </summary>
    public static class IOLPortStateExtensions
    {
        /// <summary>
        /// True where the port talks IO-Link with a device (Preoperate, Operate)
        /// </summary>
        public static bool IsCommunicatingState(this PortOperatingModeIOL state)
        {
            return state == PortOperatingModeIOL.Preoperate || state == PortOperatingModeIOL.Operate;
        }
    }
}
