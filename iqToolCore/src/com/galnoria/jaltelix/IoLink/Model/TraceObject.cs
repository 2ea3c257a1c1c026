using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace com.galnoria.jaltelix.IoLink.Model
{
	/// <summary>
	/// Error tracking shared by all trace items; an item counts as faulty when it has at least one
	/// error text.
	/// </summary>
	public interface WithError
	{
		ISet<string> Errors { get; set; }
		bool IsError { get; }
	}

	[Serializable]
	public class TraceObject : WithError
	{
		[XmlIgnore]
		public ISet<string> Errors
		{
			get { return errors; }
			set { errors = value; }
		}

		private ISet<string> errors = new HashSet<string>();

		[XmlArrayItem("Error")]
		public string[] ErrorList
		{
			// Null when there are no errors, so the element is left out of the XML. An array, not
			// a list, so that loading hands the read items to the setter.
			get { return IsError ? new List<string>(Errors).ToArray() : null; }
			// A null value keeps the current set; duplicate texts collapse into one.
			set { if (value != null) Errors = new HashSet<string>(value); }
		}

		[XmlIgnore]
		public bool IsError => Errors.Count > 0;
	}
}
