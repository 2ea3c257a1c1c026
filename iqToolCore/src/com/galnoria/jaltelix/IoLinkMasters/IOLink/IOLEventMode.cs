namespace com.galnoria.jaltelix.IoLinkMasters.IOLink
{
    /// <summary>
    /// Event mode as enum. According to IO Link Spec SECTION A.6.3
    /// </summary>
    public enum IOLEventMode
    {
        /// <summary>
        /// reserved
        /// </summary>
        Reserved = 0b00000000,

        /// <summary>
        /// Event single shot
        /// </summary>
        SingleShot = 0b01000000,

        /// <summary>
        /// Event disappears
        /// </summary>
        Disappears = 0b10000000,

        /// <summary>
        /// Event appears
        /// </summary>
        Appears = 0b11000000,
    }
}
