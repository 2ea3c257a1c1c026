using com.galnoria.jaltelix.IoLinkMasters.IOLink;
using com.galnoria.jaltelix.IoLinkMasters.IQMaster.DataStorage;

namespace com.galnoria.jaltelix.IoLinkMasters.IQMaster.PortConfiguration
{
    /// <summary>
    /// Cloneable so callers can change a copy and pass it to WritePortConfiguration.
    /// </summary>
    public interface IMasterPortConfiguration : System.ICloneable
    {
        /// <summary>
        /// Deprecated in IOLINK 1.1
        /// For PNP partly not used by Device
        /// Used for SIO/NPN
        /// </summary>
        PortOperatingModeIOL OperatingMode { get; set; }

        /// <summary>
        /// Only used if Port configured in SIO Mode as NPN
        /// </summary>
        bool IsNPNScanMode { get; set; }

        /// <summary>
        /// 0x0000 -> Maximum cycletime allowed
        /// 0x0001 .. 0xFFFD -> Maximum cycletime in ms
        /// </summary>
        ushort CycleTimeOperateMS { get; set; }

        /// <summary>
        /// Its value is sent as the one byte of IQParInspectionLevel.
        /// </summary>
        InspectionLevelIOL InspectionLevel { get; set; }

        /// <summary>
        /// Its value is sent as the one byte of IQParConfigRevisionID.
        /// </summary>
        RevisionIdIOL RevisionIoLink { get; set; }

        /// <summary>
        /// 0 -> No usage of DeviceIDCompability in IOLINK V1.1
        /// Parsed to System.UInt24
        /// </summary>
        uint DeviceIDCompability { get; set; }

        /// <summary>
        /// 0 -> No usage of VendorIDCompability in IOLINK V1.1
        /// </summary>
        ushort VendorIDCompability { get; set; }

        /// <summary>
        /// Only max. 16 Chars considered
        /// </summary>
        string SerialNummerCompability { get; set; }

        /// <summary>
        /// Holds the Data Storage state sent through the IQParDS entries.
        /// </summary>
        IDataStorageIoLink DataStorage { get; set; }
    }
}
