namespace com.galnoria.jaltelix.IoLinkMasters.IOLink
{
    /// <summary>
    /// Values 0 to 4 fit in the three low bits, which the mode, type and source enums leave free.
    /// </summary>
    public enum IOLEventInstance
    {
        /// <summary>
        /// unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// PL (physical layer)
        /// </summary>
        PL = 1,

        /// <summary>
        /// DL (data link layer)
        /// </summary>
        DL = 2,

        /// <summary>
        /// AL (application layer)
        /// </summary>
        AL = 3,

        /// <summary>
        /// application (reserved for device applications)
        /// </summary>
        Application = 4,
    }
}
