namespace com.galnoria.jaltelix.IoLinkMasters.IOLink
{
    /// <summary>
    /// Represents a Port OperatingModeIOL.
    /// As specified in IO Link Spec section A.2.7 
    /// </summary>
    public enum PortOperatingModeIOL
    {
        /// <summary>
        /// Port inactive
        /// </summary>
        Inactive = 0,

        /// <summary>
        /// Port in Mode DO output
        /// </summary>
        DO = 1,

        /// <summary>
        /// Port in Mode DI input
        /// </summary>
        DI = 2,

        /// <summary>
        /// Port in Mode CheckFault, different to spec (show faults)
        /// </summary>
        CheckFault = 3,

        /// <summary>
        /// Port in mode IO Link Preoperate.
        /// </summary>
        Preoperate = 4,

        /// <summary>
        /// Portr in mode IO Link Operate
        /// </summary>
        Operate = 5
    }
}
