/*
 * One captured frame as XML attributes: direction, event type, 4-bit flow counter, error flag,
 * timestamp in microseconds, and the payload, which is written through the byte string
 * XMLSerialBytes because DataBytes itself is ignored.
 */
using com.galnoria.jaltelix.Utils;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace com.galnoria.jaltelix.IoLink.Model
{
    [Serializable]
    public class RawMessage
    {
        [XmlAttribute("direction")]
        public RawMessageDirection Direction;

        [XmlAttribute("event")]
        public TriggerEventType Event;

        [XmlAttribute("flowcount")]
        public byte FlowCounter;

        [XmlAttribute("error")]
        public bool Error;

        public const uint InfiniteTime = 0xFFFFFFFF;

        [XmlAttribute("timestampMicroSec")]
        public ulong TimestampMicroSec;

        [XmlAttribute("bytes")]
        public string XMLSerialBytes
        {
            get
            {
                return DataBytes.getByteStringFromByteArray();
            }
            set
            {
                DataBytes = value.parseByteStringToByteArray();
            }
        }

        /// <summary>
        /// Null until set by the parser or by the XMLSerialBytes setter.
        /// </summary>
        [XmlIgnore]
        public List<byte> DataBytes;
    }
}
