using System;
using System.Globalization;

namespace Galvira.Json
{
	/// <summary>
	/// Dates as JSON carries them: milliseconds since 1970-01-01 UTC (as JavaScript's getTime),
	/// and ISO 8601 text.
	/// </summary>
	public static class JsonDate
	{
		/// <summary>
		/// Milliseconds since 1970-01-01 UTC; a date that is not UTC counts as local time.
		/// </summary>
		public static double GetTime(DateTime tDate)
		{
			return (tDate.ToUniversalTime() - DateTime.UnixEpoch).TotalMilliseconds;
		}

		/// <summary>
		/// The local time of milliseconds since 1970-01-01 UTC.
		/// </summary>
		public static DateTime SetTime(double dMilliseconds)
		{
			return DateTime.UnixEpoch.AddMilliseconds(dMilliseconds).ToLocalTime();
		}

		/// <summary>
		/// "2024-03-15"
		/// </summary>
		public static string ToDateString(DateTime tDate)
		{
			return tDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// "2024-03-15T08:30:00"
		/// </summary>
		public static string ToDateTimeString(DateTime tDate)
		{
			return tDate.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A date or date and time in ISO 8601 text, as the two methods above write it.
		/// </summary>
		public static DateTime Parse(string sDate)
		{
			return DateTime.Parse(sDate, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		}
	}
}
