/*
 * Top-level list of trace segments, serialized as plain child elements.
 */
using System;
using System.Collections.Generic;

namespace com.galnoria.jaltelix.IoLink.Model
{
	[Serializable]
	public class TraceSegments
	{
		public List<TraceSegment> Segments = new List<TraceSegment>();
	}
}
