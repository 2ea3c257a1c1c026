/*
 * Container whose Count attribute mirrors its child list. A loaded Count value is discarded.
 */
using System;
using System.Xml.Serialization;

namespace com.galnoria.jaltelix.IoLink.Model
{
	[Serializable]
	public class TraceIDLE : TraceObjectContainer
	{
		[XmlAttribute]
		public int Count
		{
			get { return base.TraceObjects.Count; }
			set { }
		}
	}
}
