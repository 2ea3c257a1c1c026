/*
 * A traced event for XML storage. The qualifier byte and the code integer sit in fields the
 * serializer skips. They reach the XML only through hex-string properties, so the file holds
 * "0x.." text while code works with numbers. The enums below supply display names through their
 * Description attributes. Their values fall in separate bit ranges of one byte: instance 0–7,
 * source bit 3, type bits 4–5 and mode bits 6–7.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using com.galnoria.jaltelix.Utils;

namespace com.galnoria.jaltelix.IoLink.Model
{
	[Serializable]
	public class TraceEvent
	{
		[XmlIgnore]
		public byte qualifier;

		[XmlAttribute]
		public string Qualifier
		{
			// Two lowercase hex digits, e.g. qualifier 10 becomes "0x0a".
			get { return $"0x{qualifier:x2}"; }
			// Convert.ToByte with base 16 accepts the "0x" prefix written by the getter.
			set { qualifier = Convert.ToByte(value, 16); }
		}

		[XmlAttribute]
		public EventInstance Instance;
		[XmlAttribute]
		public EventSource Source;
		[XmlAttribute]
		public EventType Type;
		[XmlAttribute]
		public EventMode Mode;

		[XmlIgnore] public int code;

		[XmlAttribute]
		public string Code
		{
			// At least four hex digits, e.g. code 6144 becomes "0x1800". Larger values print more
			// digits.
			get { return $"0x{code:x4}"; }
			set { code = Convert.ToInt32(value, 16); }
		}
	}

	[TypeConverter(typeof(EnumDescriptionTypeConverter))]
	public enum EventInstance
	{
		[Description("Unknown")] Unknown = 0,
		[Description("User type 1")] Reserved1 = 1,
		[Description("User type 2")] Reserved2 = 2,
		[Description("User type 3")] Reserved3 = 3,
		[Description("Application")] Application = 4,
		[Description("User type 5")] Reserved5 = 5,
		[Description("User type 6")] Reserved6 = 6,
		[Description("User type 7")] Reserved7 = 7,
		/// <summary>
		/// All follows Reserved7 without a value, so it gets 8.
		/// </summary>
		[Description("All")] All
	}

	[TypeConverter(typeof(EnumDescriptionTypeConverter))]
	public enum EventSource
	{
		[Description("Device")] DeviceRemote = 0x00,
		[Description("Master")] MasterLocal = 0x08,
		/// <summary>
		/// All takes 0x09, one past MasterLocal.
		/// </summary>
		[Description("All")] All
	}

	[TypeConverter(typeof(EnumDescriptionTypeConverter))]
	public enum EventType
	{
		[Description("Reserved")] Reserved = 0x00,
		[Description("Notification")] Notification = 0x10,
		[Description("Warning")] Warning = 0x20,
		[Description("Error")] Error = 0x30,
		/// <summary>
		/// All takes 0x31, one past Error.
		/// </summary>
		[Description("All")] All
	}

	[TypeConverter(typeof(EnumDescriptionTypeConverter))]
	public enum EventMode
	{
		[Description("Reserved")] Reserved = 0x00,
		[Description("Signle shot")] SingleShot = 0x40,
		[Description("Disappears")] Disappears = 0x80,
		[Description("Appears")] Appears = 0xC0,
		/// <summary>
		/// All takes 0xC1, one past Appears.
		/// </summary>
		[Description("All")] All
	}

	public enum TriggerEventType : byte
	{
		/// <summary>
		/// The non-zero values are distinct single bits (1, 2, 4), so they can be OR-ed together.
		/// </summary>
		Timestamp = 0x00,
		WakeUp = 1,
		Trigger0RisingEdge = 2,
		Trigger1RisingEdge = 4
	}

	public enum EventState
	{
		Idle,
		ReadEvent
	}
}
