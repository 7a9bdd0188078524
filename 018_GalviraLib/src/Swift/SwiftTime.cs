using System;

namespace Galvira.Swift
{
	/// <summary>
	/// Text forms of a <see cref="SwiftTime"/>.
	/// </summary>
	public enum SwiftTimeFormat
	{
		HHMMSS = 0,		// HHmmss, as in FinTS data elements
		HH_MM,			// HH:mm
		HHmm			// HHmm
	}

	/// <summary>
	/// A time of day as used in SWIFT and FinTS messages. The default value is the null time.
	/// </summary>
	public struct SwiftTime : IComparable<SwiftTime>
	{
		public SwiftTime(DateTime tTime)
			: this(tTime.Hour, tTime.Minute, tTime.Second)
		{
		}

		public SwiftTime(int nHour, int nMinute, int nSecond)
		{
			m_nSeconds = nHour * 3600 + nMinute * 60 + nSecond + 1;
		}

		public static SwiftTime Null
		{
			get { return default(SwiftTime); }
		}

		public static SwiftTime NullTime
		{
			get { return default(SwiftTime); }
		}

		public bool IsNull
		{
			get { return m_nSeconds == 0; }
		}

		public int Hour
		{
			get { return IsNull ? 0 : (m_nSeconds - 1) / 3600; }
		}

		public int Minute
		{
			get { return IsNull ? 0 : (m_nSeconds - 1) / 60 % 60; }
		}

		public int Second
		{
			get { return IsNull ? 0 : (m_nSeconds - 1) % 60; }
		}

		/// <summary>
		/// Returns the date of the given value at this time of day; the null time leaves it
		/// unchanged.
		/// </summary>
		public DateTime AddTime(DateTime tDate)
		{
			if (IsNull) {
				return tDate;
			}
			return tDate.Date.AddSeconds(m_nSeconds - 1);
		}

		public string ToString(SwiftTimeFormat nFormat)
		{
			if (IsNull) {
				return "";
			}
			switch (nFormat) {
				case SwiftTimeFormat.HH_MM:
					return String.Format("{0:D2}:{1:D2}", Hour, Minute);
				case SwiftTimeFormat.HHmm:
					return String.Format("{0:D2}{1:D2}", Hour, Minute);
				default:
					return String.Format("{0:D2}{1:D2}{2:D2}", Hour, Minute, Second);
			}
		}

		public override string ToString()
		{
			return ToString(SwiftTimeFormat.HHMMSS);
		}

		public int CompareTo(SwiftTime tOther)
		{
			return m_nSeconds.CompareTo(tOther.m_nSeconds);
		}

		public override bool Equals(object aOther)
		{
			return (aOther is SwiftTime) && ((SwiftTime)aOther).m_nSeconds == m_nSeconds;
		}

		public override int GetHashCode()
		{
			return m_nSeconds;
		}

		public static bool operator ==(SwiftTime t1, SwiftTime t2) { return t1.m_nSeconds == t2.m_nSeconds; }
		public static bool operator !=(SwiftTime t1, SwiftTime t2) { return t1.m_nSeconds != t2.m_nSeconds; }

		private readonly int m_nSeconds;	// seconds since midnight plus one, 0 for the null time
	}
}
