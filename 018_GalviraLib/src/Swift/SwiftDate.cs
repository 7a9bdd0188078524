using System;
using System.Globalization;

namespace Galvira.Swift
{
	/// <summary>
	/// Text forms of a <see cref="SwiftDate"/> for <see cref="SwiftDate.ToString(SwiftDateFormat)"/>
	/// and <see cref="SwiftDate.Parse(string, SwiftDateFormat)"/>.
	/// </summary>
	public enum SwiftDateFormat
	{
		None = 0,			// yyyy-MM-dd
		ISO,				// yyyy-MM-dd
		YYYYMMDD,			// yyyyMMdd, as in FinTS data elements
		YYYYMMDD_DASH,		// yyyy-MM-dd
		Short,				// yyMMdd, as in SWIFT MT fields
		Database,			// yyyy-MM-dd
		Ansi,				// yyyy-MM-dd
		Parse1				// parse only: any of the forms above
	}

	/// <summary>
	/// A calendar date as used in SWIFT and FinTS messages. The default value is the null date,
	/// which converts to and from <see cref="DateTime.MinValue"/>.
	/// </summary>
	public struct SwiftDate : IComparable<SwiftDate>
	{
	// construction ----------------------------------------------------

		public SwiftDate(DateTime tDate)
		{
			m_nDate = (tDate == DateTime.MinValue)
						? 0 : tDate.Year * 10000 + tDate.Month * 100 + tDate.Day;
		}

		/// <summary>
		/// 0, 0, 0 is the null date (as binary model files store it).
		/// </summary>
		public SwiftDate(int nYear, int nMonth, int nDay)
			: this((nYear | nMonth | nDay) == 0 ? DateTime.MinValue : new DateTime(nYear, nMonth, nDay))
		{
		}

		public static SwiftDate Now
		{
			get { return new SwiftDate(DateTime.Today); }
		}

		public static SwiftDate Null
		{
			get { return default(SwiftDate); }
		}

		public static SwiftDate NullDate
		{
			get { return default(SwiftDate); }
		}

	// properties ------------------------------------------------------

		public bool IsNull
		{
			get { return m_nDate == 0; }
		}

		public int Year
		{
			get { return m_nDate / 10000; }
		}

		public int Month
		{
			get { return m_nDate / 100 % 100; }
		}

		public int Day
		{
			get { return m_nDate % 100; }
		}

		public DateTime ToDateTime()
		{
			return IsNull ? DateTime.MinValue : new DateTime(Year, Month, Day);
		}

	// parsing and formatting ------------------------------------------

		/// <summary>
		/// Parses a date in any of the known forms; null or blank text gives the null date.
		/// </summary>
		public static SwiftDate Parse(string sDate)
		{
			return Parse(sDate, SwiftDateFormat.Parse1);
		}

		/// <summary>
		/// Parses a date, trying the given form first and then the other known forms. Throws
		/// <see cref="SwiftException"/> when the text is no date.
		/// </summary>
		public static SwiftDate Parse(string sDate, SwiftDateFormat nFormat)
		{
			if (sDate == null || sDate.Trim().Length == 0) {
				return NullDate;
			}
			sDate = sDate.Trim();
			// an ISO date with a time part is taken by its date
			if (sDate.Length > 10 && sDate[4] == '-' && sDate[10] == 'T') {
				sDate = sDate.Substring(0, 10);
			}
			DateTime tDate;
			if (DateTime.TryParseExact(sDate, _GetPattern(nFormat), CultureInfo.InvariantCulture,
					DateTimeStyles.None, out tDate)
				|| DateTime.TryParseExact(sDate, g_vsParsePatterns, CultureInfo.InvariantCulture,
					DateTimeStyles.None, out tDate)) {
				return new SwiftDate(tDate);
			}
			throw new SwiftException("Invalid date: " + sDate);
		}

		public string ToString(SwiftDateFormat nFormat)
		{
			if (IsNull) {
				return "";
			}
			return ToDateTime().ToString(_GetPattern(nFormat), CultureInfo.InvariantCulture);
		}

		public override string ToString()
		{
			return ToString(SwiftDateFormat.ISO);
		}

		private static string _GetPattern(SwiftDateFormat nFormat)
		{
			switch (nFormat) {
				case SwiftDateFormat.YYYYMMDD:
					return "yyyyMMdd";
				case SwiftDateFormat.Short:
					return "yyMMdd";
				default:
					return "yyyy-MM-dd";
			}
		}

	// comparison ------------------------------------------------------

		public int CompareTo(SwiftDate tOther)
		{
			return m_nDate.CompareTo(tOther.m_nDate);
		}

		public override bool Equals(object aOther)
		{
			return (aOther is SwiftDate) && ((SwiftDate)aOther).m_nDate == m_nDate;
		}

		public override int GetHashCode()
		{
			return m_nDate;
		}

		public static implicit operator SwiftDate(DateTime tDate)
		{
			return new SwiftDate(tDate);
		}

		public static bool operator ==(SwiftDate t1, SwiftDate t2) { return t1.m_nDate == t2.m_nDate; }
		public static bool operator !=(SwiftDate t1, SwiftDate t2) { return t1.m_nDate != t2.m_nDate; }
		public static bool operator <(SwiftDate t1, SwiftDate t2) { return t1.m_nDate < t2.m_nDate; }
		public static bool operator >(SwiftDate t1, SwiftDate t2) { return t1.m_nDate > t2.m_nDate; }
		public static bool operator <=(SwiftDate t1, SwiftDate t2) { return t1.m_nDate <= t2.m_nDate; }
		public static bool operator >=(SwiftDate t1, SwiftDate t2) { return t1.m_nDate >= t2.m_nDate; }

	// fields ----------------------------------------------------------

		private static readonly string[] g_vsParsePatterns = {
			"yyyy-MM-dd", "yyyyMMdd", "yyMMdd", "dd.MM.yyyy", "d.M.yyyy", "dd.MM.yy", "d.M.yy"
		};

		private readonly int m_nDate;		// yyyymmdd, 0 for the null date
	}
}
