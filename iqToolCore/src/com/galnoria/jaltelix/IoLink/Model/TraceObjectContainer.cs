/*
 * Base class for trace nodes whose children are kept in one list of TraceObject.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace com.galnoria.jaltelix.IoLink.Model
{
	[Serializable]
	public class TraceObjectContainer : TraceObject
	{
		private List<TraceObject> traceObjects = new List<TraceObject>();

		/// <summary>
		/// Each concrete child type is written under its own element name. A new subclass stored
		/// here needs an entry of its own.
		/// </summary>
		[XmlArrayItem("Message", typeof(TraceMessage))]
		[XmlArrayItem("ISDU", typeof(TraceISDU))]
		[XmlArrayItem("EVENTS", typeof(TraceEventBuffer))]
		[XmlArrayItem("Mode", typeof(TraceMode))]
		[XmlArrayItem("IDLE", typeof(TraceIDLE))]
		public List<TraceObject> TraceObjects
		{
			get { return traceObjects; }
			set { traceObjects = value; }
		}
	}
}
