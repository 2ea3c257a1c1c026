using System;
using System.ComponentModel;
using System.Xml.Serialization;
using com.galnoria.jaltelix.Utils;

namespace com.galnoria.jaltelix.IoLink.Model
{
	/// <summary>
	/// One parameter service exchange: the master request, the device response and the data taken
	/// from them.
	/// </summary>
	[Serializable]
	public class TraceISDU : TraceObjectContainer
	{
		[XmlIgnore]
		public int index = -1;

		[XmlIgnore]
		public int subIndex = -1;

		[XmlAttribute] public MasterService MstSrv = MasterService.Unknown;
		[XmlAttribute]
		public string Index
		{
			get { return $"0x{index:x4}"; }
			// Convert.ToInt32 with base 16 accepts a "0x" prefix, so this round-trips with the
			// getter.
			set { index = Convert.ToInt32(value, 16); }
		}

		[XmlAttribute]
		public string SubIndex
		{
			get { return $"0x{subIndex:x2}"; }
			set { subIndex = Convert.ToInt32(value, 16); }
		}

		[XmlAttribute] public int ReqLength = -1;

		/// <summary>
		/// Lengths above 16 need an extended length byte in the frame.
		/// </summary>
		[XmlIgnore] public bool IsReqExtLength => ReqLength > 16;

		[XmlIgnore] public byte reqCks;

		[XmlAttribute]
		public string ReqCks
		{
			get { return $"0x{reqCks:x2}"; }
			set { reqCks = Convert.ToByte(value, 16); }
		}

		[XmlIgnore]
		public System.Collections.Generic.List<byte> ReqBytes = new System.Collections.Generic.List<byte>();

		[XmlElement]
		public string MasterRequest
		{
			get { return Utils.Utils.getByteStringFromByteArray(ReqBytes); }
			set { ReqBytes = Utils.Utils.parseByteStringToByteArray(value); }
		}

		/// <summary>
		/// Derived from MstSrv and never serialized; every service not listed maps to Unknown.
		/// </summary>
		[XmlIgnore] public ISDUReqType ReqType
		{
			get
			{
				switch (MstSrv)
				{
					case MasterService.ReadReq8bInd:
					case MasterService.ReadReq8bIndSub:
					case MasterService.ReadReq16bIndSub:
						return ISDUReqType.Read;
					case MasterService.WriteReq8bInd:
					case MasterService.WriteReq8bIndSub:
					case MasterService.WriteReq16bIndSub:
						return ISDUReqType.Write;
					default: return ISDUReqType.Unknown;
				}
			}
		}

		[XmlAttribute]
		public int DataLength = -1;

		[XmlAttribute] public DeviceService DevSrv = DeviceService.Unknown;
		[XmlAttribute] public int RspLength = -1;

		[XmlIgnore] public bool IsRspExtLength => RspLength > 16;

		[XmlIgnore] public byte rspCks;

		[XmlAttribute]
		public string RspCks
		{
			get { return $"0x{rspCks:x2}"; }
			set { rspCks = Convert.ToByte(value, 16); }
		}

		[XmlIgnore]
		public System.Collections.Generic.List<byte> RspBytes = new System.Collections.Generic.List<byte>();

		[XmlElement]
		public string DeviceResponse
		{
			get { return Utils.Utils.getByteStringFromByteArray(RspBytes); }
			set { RspBytes = Utils.Utils.parseByteStringToByteArray(value); }
		}

		[XmlIgnore]
		public System.Collections.Generic.List<byte> data = new System.Collections.Generic.List<byte>();

		[XmlElement]
		public string Data
		{
			get { return Utils.Utils.getByteStringFromByteArray(data); }
			set { data = Utils.Utils.parseByteStringToByteArray(value); }
		}

		[XmlIgnore] public ushort errorCode;

		[XmlElement]
		public string ErrorCode
		{
			// Returns null when the value is zero, so the element is left out and no error is
			// recorded.
			get { return errorCode == 0 ? null : $"0x" + $"{errorCode:x4}"; }

			// The element is absent when there is no error, so this setter runs only for nonzero
			// codes.
			set { errorCode = Convert.ToUInt16(value, 16); }
		}
	}

	[TypeConverter(typeof(EnumDescriptionTypeConverter))]
	public enum ISDUReqType
	{
		[Description("Read")] Read,
		[Description("Write")] Write,
		[Description("Unknown")] Unknown,
		[Description("All")] All
	}

	/// <summary>
	/// Write services have bit 0x80 clear and read services have it set; the high nibble selects
	/// the index and subindex format.
	/// </summary>
	public enum MasterService
	{
		WriteReq8bInd = 0x10,
		// ISDU service T tttt   W RO RW RO WO RO RO RO Write with 8 Bit index
		WriteReq8bIndSub = 0x20,
		// ISDU service T tttt   W RO RW RO WO RO RO RO Write with 8 Bit index and 8 Bit subindex
		WriteReq16bIndSub = 0x30,
		// ISDU service T tttt   W RO RW RO WO RO RO RO Write with 16 Bit index and 8 Bit subindex
		ReadReq8bInd = 0x90,
		// ISDU service T tttt   W RO RW RO RO RO RO RO Read with 8 Bit index
		ReadReq8bIndSub = 0xA0,
		// ISDU service T tttt   W RO RW RO RO RO RO RO Read with 8 Bit index and 8 Bit subindex
		ReadReq16bIndSub = 0xB0,
		// ISDU service T tttt   W RO RW RO RO RO RO RO Read with 16 Bit index and 8 Bit subindex
		Unknown
	}

	public enum DeviceService
	{
		WriteRspErr = 0x40,
		// Negative response for write request      T t W RO RW ND ND ND ND ND ND ND ND ND
		WriteRspOk = 0x50,
		// Positive response for write request      T t W RO RW ND ND ND ND ND ND ND ND ND
		ReadRspErr = 0xC0,
		// Negative response for read request       T t W RO RW ND ND ND ND ND ND ND ND ND
		ReadRspOk = 0xD0,
		// Positive response for read request       T t W RO RW ND ND ND ND ND ND ND ND ND
		Unknown = 0xD1
	}
}
