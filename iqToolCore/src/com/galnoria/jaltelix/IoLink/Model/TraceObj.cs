/*
 * XML root of a parsed trace: the TraceObject container plus the direct page and a count of
 * composed master/device pairs.
 */
using com.galnoria.jaltelix.IoLink.Model;
using System;
using System.Xml.Serialization;

namespace com.galnoria.jaltelix.IoLink.Model
{
    [XmlRoot("TraceObject")]
    [Serializable]
    public class TraceObj : TraceObjectContainer
    {
        [XmlElement]
        public DirectPage DirectPage = new DirectPage();

        [XmlAttribute]
        public UInt64 MSeqNumber;
    }
}
