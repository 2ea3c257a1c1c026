namespace com.galnoria.jaltelix.IoLinkMasters.IOLink
{
    // According to IO Link Spec section 8.1.3
    public enum IOLDeviceState
    {
        /// <summary>
        /// Device in mode INACTIVE
        /// </summary>
        Inactive = 0,

        /// <summary>
        /// Device in mode SIO
        /// </summary>
        SIO = 1,

        /// <summary>
        /// Device in mode Startup
        /// </summary>
        Startup = 2,

        /// <summary>
        /// Device in mode Preoperate
        /// </summary>
        Preoperate = 3,

        /// <summary>
        /// Device in mode Operate
        /// </summary>
        Operate = 4

    }
}
