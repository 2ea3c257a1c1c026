namespace com.galnoria.jaltelix.IoLinkMasters.IOLink
{
    /// <summary>
    /// IO-Link transmission rate
    /// </summary>
    public enum BaudrateIOL
    {
        /// <summary>
        /// No communication
        /// </summary>
        None = 0,

        /// <summary>
        /// 4.8 kbit/s
        /// </summary>
        COM1 = 1,

        /// <summary>
        /// 38.4 kbit/s
        /// </summary>
        COM2 = 2,

        /// <summary>
        /// 230.4 kbit/s
        /// </summary>
        COM3 = 3
    }
}
