/*
 * Mode parameters, plus a container for one mode's trace objects. IsCompletelyDefined and Messages
 * are left out of the XML.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace com.galnoria.jaltelix.IoLink.Model
{
	[Serializable]
	public class TraceModeParameters
	{
		[XmlAttribute("name")]
		public IOLinkMode Name;
		public bool IsInterleave;
		[XmlIgnore]
		public bool IsCompletelyDefined;
		/// <summary>
		/// -1 and Unknown are the defaults for lengths and the sequence type before they are set.
		/// </summary>
		public MSeqType MSeqType = MSeqType.Unknown;
		public int ODLength = -1;
		public int PDInLength = -1;
		public int PDOutLength = -1;
	}

	[Serializable]
	public class TraceMode : TraceObjectContainer
	{
		public TraceModeParameters Parameters = new TraceModeParameters();

		[XmlIgnore]
		public List<TraceMessage> Messages = new List<TraceMessage>();
	}
}
