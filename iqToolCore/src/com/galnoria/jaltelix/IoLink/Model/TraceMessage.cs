/*
 * Enums for IO-Link modes, commands, direct page parameter addresses, M-sequence types, message
 * types, channels and directions, each with XML-friendly names. TraceMessage records one decoded
 * master/device exchange. Bytes such as the address/control byte and the two checksums live in
 * fields the serializer skips. They are written as "0x.." strings through paired properties.
 * Process data and on-request byte lists are stored the same way, as single strings. Nested ISDU
 * and event buffer objects hang off the message as child elements.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using com.galnoria.jaltelix.Utils;

namespace com.galnoria.jaltelix.IoLink.Model
{
	public enum IOLinkMode
	{
		Unknown = 0x0,
		Startup = 0x01,
		Preoperate = 0x02,
		Operate = 0x03
	}

	public enum IOLinkCommand
	{
		/// <summary>
		/// -1 lies outside any byte value, so it cannot clash with a real command.
		/// </summary>
		NoCommand = -1,
		Fallback = 0x5a,
		MasterIdent = 0x95,
		DeviceIdent = 0x96,
		Startup = 0x97,
		ProcessDataOutputOperate = 0x98,
		Operate = 0x99,
		Preoperate = 0x9A
	}

	/// <summary>
	/// Addresses run 0x00–0x0F. None (0x10) is one past them and is the default in TraceMessage.
	/// </summary>
	public enum DirectPageParameter
	{
		MasterCommand = 0x00,
		MasterCycleTime = 0x01,
		DeviceMinCycleTime = 0x02,
		MSequenceCapability = 0x03,
		RevisionID = 0x04,
		ProcessDataInput = 0x05,
		ProcessDataOutput = 0x06,
		VendorID_MSB = 0x07,
		VendorID_LSB = 0x08,
		DeviceID_MSB = 0x09,
		DeviceID_MID = 0x0a,
		DeviceID_LSB = 0x0b,
		FunctionID_MSB = 0x0c,
		FunctionID_LSB = 0x0d,
		Reserved = 0x0e,
		SystemCommand = 0x0f,
		None = 0x10,
	}

	[TypeConverter(typeof(EnumDescriptionTypeConverter))]
	public enum MSeqType
	{
		[Description("Unknown")] Unknown = -1,
		[Description("Type 0")] Type0 = 0x00,
		[Description("Type 1")] Type1 = 0x40,
		[Description("Type 2")] Type2 = 0x80,
		[Description("Type 3")] Reserved = 0xC0,
		[Description("All")] All
	}

	[TypeConverter(typeof(EnumDescriptionTypeConverter))]
	public enum MesType
	{
		[Description("Unknown")] Unknown = 0x00,
		[Description("Command")] CMD = 0x01,
		[Description("Write par.")] ParWrite = 0x02,
		[Description("Read par.")] ParRead = 0x03,
		[Description("Idle message")] ISDUIdle = 0x04,
		[Description("ISDU start write")] ISDUStartWrite = 0x05,
		[Description("ISDU busy")] ISDUBusy = 0x06,
		[Description("ISDU no service")] ISDUNoService = 0x07,
		[Description("ISDU start read")] ISDUStartRead = 0x08,
		[Description("ISDU abort")] ISDUAbort = 0x09,
		[Description("ISDU count write")] ISDUCountWrite = 0x0a,
		[Description("ISDU count read")] ISDUCountRead = 0x0b,
		[Description("Reserved")] ISDUCtrlReserved = 0x0c,
		[Description("PD in read")] PDInRead = 0x0d,
		[Description("PD out write")] PDOutWrite = 0x0e,
		[Description("Read event status")] EventReadStatus = 0x0f,
		[Description("Read event buffer")] EventReadBuffer = 0x10,
		[Description("reset event status")] EventResetStatus = 0x11,
		[Description("All")] All
	}

	/// <summary>
	/// Channel values use bits 5–6 (0x00–0x60), apart from the direction bit.
	/// </summary>
	[TypeConverter(typeof(EnumDescriptionTypeConverter))]
	public enum MessageChannel
	{
		[Description("Process Data")] PD = 0x00,
		[Description("Page")] PAGE = 0x20,
		[Description("Event")] EVENT = 0x40,
		[Description("ISDU")] ISDU = 0x60,
		[Description("Unknown")] Unknown = 0xFF,
		[Description("All")] All
	}

	[TypeConverter(typeof(EnumDescriptionTypeConverter))]
	public enum MessageDirection
	{
		/// <summary>
		/// Read is bit 7 and Write is zero, so direction does not overlap the channel bits.
		/// </summary>
		[Description("Read")] Read = 0x80,
		[Description("Write")] Write = 0x00,
		[Description("Unknown")] Unknown = 0xFF,
		[Description("All")] All
	}

	[Serializable]
	public class TraceMessage : TraceObject
	{
		/// <summary>
		/// Defaults to -1 until a value is assigned.
		/// </summary>
		[XmlAttribute] public double CycleTimeMilliSec = -1;

		[XmlAttribute]
		public string Command
		{
			get
			{
				// Returns null rather than "NoCommand", so XmlSerializer leaves the attribute out.
				if (command != IOLinkCommand.NoCommand)
					return command.ToString();
				return null;
			}
			set
			{
				// A missing attribute loads back as NoCommand.
				if (value == null)
				{
					command = IOLinkCommand.NoCommand;
					return;
				}

				// The text must be an IOLinkCommand name or a number, or Enum.Parse throws.
				command = (IOLinkCommand) Enum.Parse(typeof(IOLinkCommand), value);
			}
		}

		[XmlIgnore] public IOLinkCommand command = IOLinkCommand.NoCommand;
		/// <summary>
		/// Written under the shorter name AddrCtrl, as two hex digits.
		/// </summary>
		[XmlAttribute("AddrCtrl")] public string AddressCtrl
		{
			get { return $"0x{addressCtrl:x2}"; }
			set { addressCtrl = Convert.ToByte(value, 16); }
		}

		[XmlIgnore]
		public byte addressCtrl;
		[XmlAttribute] public MessageChannel ch = MessageChannel.Unknown;
		/// <summary>
		/// Skipped by the serializer, so it is not restored on load.
		/// </summary>
		[XmlIgnore] public IOLinkMode mode;

		/// <summary>
		/// One raw message per side: master, device and event.
		/// </summary>
		[XmlElement] public RawMessage MasterMessage;
		[XmlElement] public RawMessage DeviceMessage;
		[XmlElement] public RawMessage EventMessage;

		[XmlAttribute] public MesType type;
		[XmlAttribute] public MessageDirection dir;
		[XmlAttribute] public MSeqType mseqType;

		/// <summary>
		/// Defaults to None, which is outside the 0x00–0x0F address range.
		/// </summary>
		[XmlAttribute("DirPar")] public DirectPageParameter DirectPageParameter =
			com.galnoria.jaltelix.IoLink.Model.DirectPageParameter.None;
		[XmlAttribute] public bool eventFlag;

		/// <summary>
		/// Skipped by the serializer, so it reads false after loading.
		/// </summary>
		[XmlIgnore] public bool startOfNewCommunication;

		[XmlAttribute] public bool pdInvalid;
		[XmlAttribute]
		public string MstCks
		{
			get { return $"0x{mstcks:x2}"; }
			set { mstcks = Convert.ToByte(value, 16); }
		}

		[XmlIgnore] public byte mstcks;
		[XmlAttribute]
		public string DevCks
		{
			get { return $"0x{devcks:x2}"; }
			set { devcks = Convert.ToByte(value, 16); }
		}

		[XmlIgnore] public byte devcks;

		/// <summary>
		/// Unlike TraceISDU's lists, these byte lists have no initializer and stay null until
		/// assigned.
		/// </summary>
		[XmlIgnore] public List<byte> PDOut;

		[XmlElement]
		public string PDOutput
		{
			get { return Utils.Utils.getByteStringFromByteArray(PDOut); }
			set { PDOut = Utils.Utils.parseByteStringToByteArray(value); }
		}

		[XmlIgnore] public List<byte> PDOutInterleave;

		[XmlElement]
		public string PDOutputInterleave
		{
			get { return Utils.Utils.getByteStringFromByteArray(PDOutInterleave); }
			set { PDOutInterleave = Utils.Utils.parseByteStringToByteArray(value); }
		}

		[XmlIgnore] public List<byte> OD;

		[XmlElement]
		public string OnRequestData
		{
			get { return Utils.Utils.getByteStringFromByteArray(OD); }
			set { OD = Utils.Utils.parseByteStringToByteArray(value); }
		}

		[XmlIgnore] public List<byte> PDIn;

		[XmlElement]
		public string PDInput
		{
			get { return Utils.Utils.getByteStringFromByteArray(PDIn); }
			set { PDIn = Utils.Utils.parseByteStringToByteArray(value); }
		}

		[XmlIgnore] public List<byte> PDInInterleave;

		[XmlElement]
		public string PDInputInterleave
		{
			get { return Utils.Utils.getByteStringFromByteArray(PDInInterleave); }
			set { PDInInterleave = Utils.Utils.parseByteStringToByteArray(value); }
		}

		/// <summary>
		/// Nested objects written as child elements of the message.
		/// </summary>
		[XmlElement] public TraceISDU ISDU;
		[XmlElement] public TraceEventBuffer EventBuffer;
	}
}
