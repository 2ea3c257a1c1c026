namespace com.galnoria.jaltelix.IoLinkMasters.Gadget.ConnectionConfiguration
{
    /// <summary>
    /// Kind of link to the gadget
    /// </summary>
    public enum CommunicationTypes
    {
        /// <summary>
        /// USB virtual serial port
        /// </summary>
        SerialPort,

        /// <summary>
        /// TCP over Ethernet
        /// </summary>
        EthernetPort
    }
}
