/*
 * Holds a device's direct-page bytes together with parameters the parser infers, and maps both to
 * XML. The 16-byte array is stored as a byte string, and the vendor, device and function IDs are
 * computed from fixed offsets in it on every read. Process-data lengths are shown from bytes 5 and
 * 6. When read back from XML, they go into PDInLenOper/PDOutLenOper and the byte/bit flags. A
 * value of -1 or MSeqType.Unknown means the value is not yet known.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using com.galnoria.jaltelix.IoLink.Model;
using com.galnoria.jaltelix.Utils;

namespace com.galnoria.jaltelix.IoLink.Model
{
    public class DirectPage
    {
        public DirectPage()
        {


        }
        
        [XmlIgnore]
        public byte[] bytes = new byte[16];

        [XmlElement("Bytes")]
        public string XMLSerialBytes
        {
            get
            {
                return bytes.ToList().getByteStringFromByteArray();
            }
            set
            {
                // Replaces the whole array, so its length follows the parsed string.
                bytes = value.parseByteStringToByteArray().ToArray();
            }
        }

        [XmlElement("MasterCycleTime")]
        public double MasterCycleTime = -1;

        [XmlElement("DeviceMinCycleTime")]
        public double DeviceMinCycleTime = -1;

        [XmlIgnore]
        public bool IsPDInByteLen, IsPDOutByteLen;

        /// <summary>
        /// Three states: -1 is unknown, 0 is unsupported, above 0 is supported; ISDUSupport reports
        /// unknown as false, and setting it loses the unknown state.
        /// </summary>
        [XmlIgnore]
        public int isduSupport = -1;

        [XmlElement]
        public bool ISDUSupport
        {
            get
            {
                return this.isduSupport > 0;
            }
            set
            {
                isduSupport = value ? 1 : 0;
            }
        }

        [XmlElement("MSeqCodePreoper")]
        public int MSeqCodePreoper = -1;

        [XmlElement("MSeqTypePreoper")]
        public MSeqType MSeqTypePreoper = MSeqType.Unknown;

        [XmlElement("ODlengthPreoper")]
        public int ODlengthPreoper = -1;

        [XmlElement("MSeqCodeOper")]
        public int MSeqCodeOper = -1;

        [XmlElement("MSeqTypeOper")]
        public MSeqType MSeqTypeOper = MSeqType.Unknown;

        [XmlElement("ODlengthOper")]
        public int ODlengthOper = -1;

        [XmlElement("ProccessDataInput")]
        public string ProccessDataInput
        {
            get
            {
                if (PDInLenOper == -1) return "unknown";
                // The low 5 bits of byte 5 hold a length code: code 3 gives "4 bytes" when
                // IsPDInByteLen is set and "3 bits" otherwise.
                return PDToString(bytes[5] & 0x1f, IsPDInByteLen);
            }
            set
            {
                // Writes PDInLenOper and the flag, not the bytes array that the getter reads.
                ParsePD(value, out PDInLenOper, out IsPDInByteLen);
            }
        }

        [XmlElement("ProccessDataOutput")]
        public string ProccessDataOutput
        {
            get
            {
                if (PDOutLenOper == -1) return "unknown";
                return PDToString(bytes[6] & 0x1f, IsPDOutByteLen);
            }
            set
            {
                ParsePD(value, out PDOutLenOper, out IsPDOutByteLen);
            }
        }

        [XmlElement("RevisionID")]
        public string RevisionID = "";

        [XmlElement("VendorID")]
        public Int32 VendorID
        {
            // Big-endian: bytes[7]=0x01 and bytes[8]=0x2C give 300. The empty setter only lets
            // XmlSerializer write the property; loaded values are dropped.
            get { return bytes[7] * 0x100 + bytes[8]; }
            set { }
        }

        [XmlElement("DeviceID")]
        public Int32 DeviceID
        { 
           get { return bytes[9] * 0x10000 + bytes[10]*0x100 + bytes[11]; }
           set{ }
        }

        [XmlElement("FunctionID")]
        public Int32 FunctionID
        {
            get { return bytes[12] * 0x100 + bytes[13]; }
            set { }
        }

        [XmlElement]
        public bool IsInterleave;

        [XmlIgnore]
        public bool IsCompletelyDefined;

        [XmlIgnore]
        public int PDInLenOper = -1, PDOutLenOper = -1;

        private static string PDToString(int length, bool isByte)
        {
            if (isByte) length++;
            return length.ToString() + " " + (isByte ? "bytes" : "bits");
        }

        private static void ParsePD(string pd, out int length, out bool isByte)
        {
            if (pd == "unknown")
            {
                length = -1;
                isByte = false;
                return;
            }

            length = Convert.ToInt32(pd.Split(' ')[0]);
            isByte = pd.EndsWith("bytes");
            // Byte lengths stay as given; bit lengths become a byte count, so "8 bits" gives 1 and
            // "12 bits" gives 2.
            length = isByte ? length : length<=8? 1:2;
        }
        
    }
}
