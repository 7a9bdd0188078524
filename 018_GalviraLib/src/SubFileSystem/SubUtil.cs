using System;

namespace Galvira.SubFileSystem
{
	/// <summary>
	/// 32-bit time stamps: seconds since 2000-01-01 in local time, which lasts until 2068.
	/// </summary>
	public static class SubUtil
	{
		private static readonly DateTime g_tEpoch = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Local);

		public static int GetTimeStamp()
		{
			return ConvertDateTime(DateTime.Now);
		}

		public static int ConvertDateTime(DateTime tDate)
		{
			return (int)Math.Floor((tDate - g_tEpoch).TotalSeconds);
		}

		public static DateTime ConvertTimeStamp(int nTimeStamp)
		{
			return g_tEpoch.AddSeconds(nTimeStamp);
		}
	}
}
