namespace com.galnoria.jaltelix.IoLinkMasters.IOLink
{
    /// <summary>
    /// According to IO Link Spec section A.2.12 InspectionLevel type list.
    /// </summary>
    public enum InspectionLevelIOL
    {
        /// <summary>
        /// The codes 0 to 2 are the byte written through IQParInspectionLevel. Reordering the
        /// members changes what is sent.
        /// </summary>
        NoCheck = 0,
        TypeCompatibility = 1,
        Identical = 2
    }
}
