namespace com.galnoria.jaltelix.IoLinkMasters.IOLink
{
    /// <summary>
    /// Indices for direct page parameters. According to IO Link Spec section B.1.8.
    /// </summary>
    public enum IOLDirectPageParameters
    {
        /// <summary>
        /// Device minimum cycle time.
        /// </summary>
        MinCycTime = 0,

        /// <summary>
        /// Device M-Sequence Capability.
        /// </summary>
        MseqCap = 1,

        /// <summary>
        /// Revision ID for the device.
        /// </summary>
        RevID = 2,

        /// <summary>
        /// Length of process data in if the device. 
        /// </summary>
        PDIn = 3,

        /// <summary>
        /// Length of process data out of the device.
        /// </summary>
        PDOut = 4,

        /// <summary>
        /// High byte of Vendor Id.
        /// </summary>
        VenIDHi = 5,

        /// <summary>
        /// Low byte of Vendor Id.
        /// </summary>
        VenIDLo = 6,

        /// <summary>
        /// High byte of Device Id.
        /// </summary>
        DevIDHi = 7,

        /// <summary>
        /// Middle byte of Device Id.
        /// </summary>
        DevIDMid = 8,

        /// <summary>
        /// Low byte of Device Id.
        /// </summary>
        DevIDLo = 9,

        /// <summary>
        /// High byte of Function Id.
        /// </summary>
        FunIDHi = 10,

        /// <summary>
        /// Low byte of function id.
        /// </summary>
        FunIDLo = 11
    }
}
