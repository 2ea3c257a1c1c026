namespace com.galnoria.jaltelix.IoLinkMasters.Gadget.ConnectionConfiguration
{
    /// <summary>
    /// Settings of the link to a gadget
    /// </summary>
    public interface IGadgetConnectionConfiguration
    {
        /// <summary>
        /// Id of the software tool, written to the gadget on connection
        /// </summary>
        int ToolID { get; set; }

        /// <summary>
        /// Link used for the connection
        /// </summary>
        CommunicationTypes LastCommunication { get; set; }

        /// <summary>
        /// Name of the serial port, e.g. COM3 or /dev/ttyACM0
        /// </summary>
        string SerialPortName { get; set; }

        /// <summary>
        /// IP address of the gadget
        /// </summary>
        string IPAddress { get; set; }

        /// <summary>
        /// TCP port of the gadget
        /// </summary>
        int TcpPort { get; set; }
    }
}
