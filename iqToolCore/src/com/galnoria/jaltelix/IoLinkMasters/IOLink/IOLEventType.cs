namespace com.galnoria.jaltelix.IoLinkMasters.IOLink
{
    /// <summary>
    /// Event type as enum. According to IO Link Spec SECTION A.6.3
    /// </summary>
    public enum IOLEventType
    {
        /// <summary>
        /// Reserved
        /// </summary>
        Reserved = 0b00000000, 

        /// <summary>
        /// Notification (e.g. diagnosis information: device temporarily unavailable due to local operation)
        /// </summary>
        Notification = 0b00010000, 

        /// <summary>
        /// Warning (e.g. diagnosis information: limit exceeded).
        /// </summary>
        Warning = 0b00100000, 

        /// <summary>
        /// Error (e.g. diagnosis information: device hardware error).
        /// </summary>
        Error = 0b00110000
    }
}
