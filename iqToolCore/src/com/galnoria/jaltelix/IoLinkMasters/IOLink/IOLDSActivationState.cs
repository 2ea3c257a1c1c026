namespace com.galnoria.jaltelix.IoLinkMasters.IOLink
{
    /// <summary>
    /// Represents a Data Storage ActivationState.
    /// According to IO Link Spec section 10.6.2
    /// </summary>
    public enum IOLDSActivationState
    {
        /// <summary>
        /// ENABLED
        /// </summary>
        Enabled = 0,

        /// <summary>
        /// DISABLED
        /// </summary>
        Disabled = 1,
        /// <summary>
        /// CLEAR
        /// </summary>
        Cleared = 2,
        Active = Enabled,
        Inactive = Disabled,
        Clear = Cleared
    }
}
