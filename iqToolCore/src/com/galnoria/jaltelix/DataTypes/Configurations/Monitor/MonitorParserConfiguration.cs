/*
 * Holds XML-serializable parser settings: input and output process data lengths, OD sizes for two
 * modes, and a baud rate. Each length starts at auto detection, -1 as AutoDetect or
 * ODDataSize.AUTO. The baud rate has no initializer, so it starts at 0, which is
 * RawMessageBaudrate.AUTO.
 */
using com.galnoria.jaltelix.IoLinkMasters.IQMonitor.DataTypes;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace com.galnoria.jaltelix.DataTypes.Configurations.Monitor
{
    [Serializable]
    [XmlRoot]
    public class MonitorParserConfiguration
    {
        public const int AutoDetect = -1;

        [XmlElement]
        public int PDInLength { get; set; } = AutoDetect;

        [XmlElement]
        public int PDOutLength { get; set; } = AutoDetect;

        [XmlElement]
        public ODDataSize ODLengthOper { get; set; } = ODDataSize.AUTO;

        [XmlElement]
        public ODDataSize ODLengthPreoper { get; set; } = ODDataSize.AUTO;

        [XmlElement]
        public RawMessageBaudrate IoLinkBaudrate { get; set; }

        /// <summary>
        /// MemberwiseClone copies every member here, since all are ints or enums, so the copy
        /// shares no state with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        [XmlRoot]
        public enum ODDataSize
        {
            [EnumMember]
            AUTO = -1,

            [EnumMember]
            OD_1 = 1,

            [EnumMember]
            OD_2 = 2,

            [EnumMember]
            OD_8 = 8,

            [EnumMember]
            OD_32 = 32,
        }
    }
}
