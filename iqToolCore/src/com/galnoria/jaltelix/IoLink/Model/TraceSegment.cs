/*
 * One trace segment, holding entry and exit timestamps in microseconds, the direct page, and mode
 * parameters at entry and exit. RawMessages stays in memory only.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace com.galnoria.jaltelix.IoLink.Model
{
	[Serializable]
	public class TraceSegment
	{
		[XmlAttribute("enterTimestampMicroSec")]
		public UInt64 EnterTimestampMicroSec;
		[XmlAttribute("exitTimestampMicroSec")]
		public UInt64 ExitTimestampMicroSec;

		public DirectPage DirPage = new DirectPage();
		public TraceModeParameters EnterModePars = new TraceModeParameters();
		public TraceModeParameters ExitModePars = new TraceModeParameters();

		[XmlIgnore]
		public List<List<byte>> RawMessages;
	}
}
