using System;
using System.Xml.Serialization;

namespace com.galnoria.jaltelix.IoLinkMasters.Gadget.ConnectionConfiguration
{
    /// <summary>
    /// Connection configuration, kept in the system configuration file
    /// </summary>
    [Serializable]
    public class GadgetConnectionConfiguration : IGadgetConnectionConfiguration, ICloneable
    {
        [XmlElement]
        public int ToolID { get; set; }

        [XmlElement]
        public CommunicationTypes LastCommunication { get; set; } = CommunicationTypes.SerialPort;

        [XmlElement]
        public string SerialPortName { get; set; } = "COM1";

        [XmlElement]
        public string IPAddress { get; set; } = "127.0.0.1";

        [XmlElement]
        public int TcpPort { get; set; } = 5020;

        public object Clone()
        {
            // Every property is an int, an enum or an immutable string, so this shallow copy
            // shares no mutable state with the original.
            return MemberwiseClone();
        }
    }
}
