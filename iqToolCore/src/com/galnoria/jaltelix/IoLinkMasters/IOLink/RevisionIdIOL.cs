namespace com.galnoria.jaltelix.IoLinkMasters.IOLink
{
    /// <summary>
    /// According to IO Link Spec section B.1.8 RevisionID Type list.
    /// </summary>
    public enum RevisionIdIOL
    {
        /// <summary>
        /// The values are the raw RevisionID byte, 0x10 for V1.0 and 0x11 for V1.1. The same byte
        /// goes through IQParConfigRevisionID, so members must keep these exact values.
        /// </summary>
        V10 = 0x10,
        V11 = 0x11
    }
}
