namespace com.galnoria.jaltelix.IoLinkMasters.IOLink
{
    /// <summary>
    /// Byte lengths of the identification values of an IO-Link device
    /// </summary>
    public static class IOLDevIdentByteLength
    {
        public const int DeviceID = 3;
        public const int FunctionID = 2;
        public const int VendorID = 2;
        public const int SerialNumber = 16;
    }
}
