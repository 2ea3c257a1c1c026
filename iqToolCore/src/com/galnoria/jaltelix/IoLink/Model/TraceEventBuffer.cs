/*
 * An event buffer's raw bytes together with its decoded events. In the XML the bytes appear as one
 * string, converted by the Utils helpers.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using com.galnoria.jaltelix.Utils;

namespace com.galnoria.jaltelix.IoLink.Model
{
	[Serializable]
	public class TraceEventBuffer : TraceObjectContainer
	{
		[XmlIgnore]
		public List<byte> EBuffer = new List<byte>(new byte[19]);

		[XmlElement]
		public string EventBuffer
		{
			get { return Utils.Utils.getByteStringFromByteArray(EBuffer); }
			set { EBuffer = Utils.Utils.parseByteStringToByteArray(value); }
		}

		[XmlArrayItem("Event", typeof(TraceEvent))]
		public List<TraceEvent> events = new List<TraceEvent>();
	}
}
