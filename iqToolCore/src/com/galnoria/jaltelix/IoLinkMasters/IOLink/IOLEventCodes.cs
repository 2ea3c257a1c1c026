using System;

namespace com.galnoria.jaltelix.IoLinkMasters.IOLink
{
    /// <summary>
    /// Event codes. According to IO Link Spec SECTION A.6.2
    /// </summary>
    static public class IOLEventCodes
    {
        /// <summary>
        /// Internal “СОMM LOST” error info: Data traffic lost on IO Link
        /// </summary>
        public const Int32 Comlost = 0xFF22;
    }
}
