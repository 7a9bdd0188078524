// Stand-in for the Android platform: java.util.Locale and java.util.UUID.
using System;
using System.Globalization;

namespace Java.Util
{
	public class Locale : Java.Lang.Object
	{
		public Locale(string sLanguage, string sCountry) { Language = sLanguage ?? ""; Country = sCountry ?? ""; }
		public string Language { get; }
		public string Country { get; } = "";
		public static Locale Default
		{
			get
			{
				var aCulture = CultureInfo.CurrentCulture;
				string sRegion = "";
				try { if (!aCulture.IsNeutralCulture && aCulture.Name != "") sRegion = new RegionInfo(aCulture.Name).TwoLetterISORegionName; } catch (ArgumentException) { }
				return new Locale(aCulture.TwoLetterISOLanguageName, sRegion);
			}
		}
		public override string ToString() => Country == "" ? Language : Language + "_" + Country;
	}

	public sealed class UUID : Java.Lang.Object
	{
		readonly Guid m_aGuid;
		UUID(Guid aGuid) { m_aGuid = aGuid; }
		public static UUID FromString(string s) => new UUID(Guid.Parse(s));
		public override string ToString() => m_aGuid.ToString("D");
		public override bool Equals(object o) => o is UUID u && u.m_aGuid == m_aGuid;
		public override int GetHashCode() => m_aGuid.GetHashCode();
	}
}
