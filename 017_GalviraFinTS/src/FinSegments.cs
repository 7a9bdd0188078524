using System.Collections.Generic;
using System.IO;

namespace Galvira.FinTS
{
	/// <summary>
	/// An ordered list of segments, e.g. the response segments of an order or the bank
	/// parameter data.
	/// </summary>
	public class FinSegments : List<FinSegment>
	{
		/// <summary>
		/// Finds the segment of the given type with the highest version up to nMaxVersion;
		/// nMaxVersion 0 accepts any version. Returns null if there is none.
		/// </summary>
		public FinSegment FindSegment(string sType, int nMaxVersion)
		{
			FinSegment aFound = null;
			foreach (FinSegment aSegment in this)
			{
				if (aSegment.Type != sType)
					continue;
				int nVersion = aSegment.Version;
				if (nMaxVersion > 0 && nVersion > nMaxVersion)
					continue;
				if (aFound == null || nVersion > aFound.Version)
					aFound = aSegment;
			}
			return aFound;
		}

		/// <summary>
		/// Writes all segments one after the other, each on its own line if fLineBreaks.
		/// </summary>
		public void Write(Stream aStream, bool fLineBreaks)
		{
			foreach (FinSegment aSegment in this)
			{
				aSegment.Write(aStream);
				if (fLineBreaks)
				{
					aStream.WriteByte((byte)'\r');
					aStream.WriteByte((byte)'\n');
				}
			}
		}
	}
}
