/*
 * Maps the local instrument codes CORE, COR1 and B2B to display texts, and maps listed
 * two-character text keys to one of these codes.
 */
using Galvira.Util;

namespace Galvira.FinModel
{
	public static class SepaLocalInstrumentCodeConverter
	{
		public static string GetDescription(string sLocalInstrCode)
		{
			switch (sLocalInstrCode)
			{
				case "CORE":
					return Txt.Get("SepaLocalInstrumentCode_CORE");
				case "COR1":
					return Txt.Get("SepaLocalInstrumentCode_COR1");
				case "B2B":
					return Txt.Get("SepaLocalInstrumentCode_B2B");
			}
			// An unlisted or null code gives null.
			return null;
		}

		public static string[] GetAllCodes()
		{
			return new string[] {
				"CORE",
				"COR1",
				"B2B",
			};
		}

		public static string[] GetAllDescriptions()
		{
			// The result follows the order of GetAllCodes, so entry i describes code i.
			string[] vDisplayedCodes = GetAllCodes();
			string[] vDisplayedNames = new string[vDisplayedCodes.Length];
			for (int i = 0; i < vDisplayedCodes.Length; i++)
			{
				vDisplayedNames[i] = GetDescription(vDisplayedCodes[i]);
			}

			return vDisplayedNames;
		}

		internal static string FromTextKey(string sTextKey)
		{
			switch (sTextKey)
			{
				case "05":
				case "09":
				case "71":
				case "81":
				case "92":
				case "95":
					return "CORE";	// basiscore
				case "01":
					return "COR1";
				case "04":
				case "08":
				case "74":
				case "84":
				case "96":
				case "97":
					return "B2B";
				// Keys that are not listed, and null, give null.
				default:
					return null;
			}
		}
	}
}
