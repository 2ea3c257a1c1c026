using com.galnoria.jaltelix.IoLinkMasters.IOLink;

namespace com.galnoria.jaltelix.IoLinkMasters.IQGenericDevice
{
    /// <summary>
    /// Each property maps to a one-entry interface parameter: IQParGenDevDirPage (12 bytes),
    /// IQParGenDevSupportedBaudrate (1 byte) and IQParGenDevMstCycTime (1 byte).
    /// </summary>
    public interface IGenericDeviceConfiguration
    {
        /// <summary>
        /// Contains information about the device.
        /// </summary>
        IQGenericDeviceDPP DirectParameterPage { get; set; }

        /// <summary>
        /// Baudrate for the communication.
        /// </summary>
        BaudrateIOL SupportedBaudrate { get; set; }

        /// <summary>
        /// Described in SPS: MasterCycleTime – 
        /// Configure of Io Link Master Cycle Time between reading and writing the 
        /// corresponding PD to take into consideration real-time characteristics 
        /// in timestamp writing/reading procedure between device and SPS
        /// </summary>
        byte MasterCycleTime { get; set; }
    }
}
