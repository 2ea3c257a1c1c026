/*
 * Fluent builder for parse settings: Create returns an instance, and each setter changes it and
 * returns the same object. Length settings are stored in their own DirectPage, which
 * mergeDirPageWith lays over another page. The segment size defaults to 10000.
 */
using com.galnoria.jaltelix.IoLink.Model;

namespace com.galnoria.jaltelix.IoLink.Parser
{
	public class ParseOptions
	{
		private DirectPage dirPage = new DirectPage();
		private bool isParseOD;
		private ulong segmentSize = 10000;

		private ParseOptions()
		{
		}

		public static ParseOptions Create()
		{
			return new ParseOptions();
		}

		public ParseOptions PDInLengthByte(int value)
		{
			// A value of 0 or less leaves the byte-length flag false.
			dirPage.IsPDInByteLen = value > 0;
			dirPage.PDInLenOper = value;
			return this;
		}

		public ParseOptions PDOutLengthByte(int value)
		{
			dirPage.IsPDOutByteLen = value > 0;
			dirPage.PDOutLenOper = value;
			return this;
		}

		public ParseOptions ODLengthBytePreoper(int value)
		{
			dirPage.ODlengthPreoper = value;
			return this;
		}

		public ParseOptions ODLengthByteOper(int value)
		{
			dirPage.ODlengthOper = value;
			return this;
		}

		public ParseOptions ParseOD(bool value)
		{
			isParseOD = value;
			return this;
		}

		public ParseOptions RawMessageDirectionType(RawMessageDirectionTypes value)
		{
			RawMessageDirType = value;
			return this;
		}

		public ParseOptions TraceSegmentSize(ulong value)
		{
			segmentSize = value;
			return this;
		}

		public DirectPage DirectPage
		{
			get {
				return dirPage;
			}
		}

		public bool IsParseOD
		{
			get {
				return isParseOD;
			}
		}

		public RawMessageDirectionTypes RawMessageDirType { get; private set; }

		public ulong SegmentSize
		{
			get {
				return segmentSize;
			}
		}

		/// <summary>
		/// Copies only values above 0, so unset or zero options keep the other page's values; it
		/// changes the argument and returns it.
		/// </summary>
		public DirectPage mergeDirPageWith(DirectPage otherDirPage)
		{
			if (DirectPage.PDInLenOper > 0)
			{
				otherDirPage.IsPDInByteLen = DirectPage.IsPDInByteLen;
				otherDirPage.PDInLenOper = DirectPage.PDInLenOper;
			}
			if (DirectPage.PDOutLenOper > 0)
			{
				otherDirPage.IsPDOutByteLen = DirectPage.IsPDOutByteLen;
				otherDirPage.PDOutLenOper = DirectPage.PDOutLenOper;
			}
			if (DirectPage.ODlengthPreoper > 0)
			{
				otherDirPage.ODlengthPreoper = DirectPage.ODlengthPreoper;
			}
			if (DirectPage.ODlengthOper > 0)
			{
				otherDirPage.ODlengthOper = DirectPage.ODlengthOper;
			}
			return otherDirPage;
		}
	}
}
