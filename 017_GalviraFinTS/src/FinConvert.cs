using System.Text;

namespace Galvira.FinTS
{
	/// <summary>
	/// Converts text to and from the DTA character set: upper case letters, digits, blank and
	/// . , &amp; - / + * $ %, with the German umlauts coded as [ (Ä), \ (Ö), ] (Ü) and ~ (ß).
	/// </summary>
	public static class FinConvert
	{
		/// <summary>
		/// Converts text to DTA: upper case, umlauts coded (fWithUmlaut) or spelled out (AE,
		/// OE, UE, SS), any other character replaced by a blank. Null gives an empty string.
		/// </summary>
		public static string ToDta(string sText, bool fWithUmlaut)
		{
			if (sText == null)
				return "";
			StringBuilder sb = new StringBuilder(sText.Length);
			foreach (char c in sText.ToUpperInvariant())
			{
				int nUmlaut = UMLAUTS.IndexOf(c);
				if (nUmlaut >= 0)
					sb.Append(fWithUmlaut ? DTAUMLAUTS.Substring(nUmlaut, 1) : SPELLEDUMLAUTS[nUmlaut]);
				else if (DTACHARS.IndexOf(c) >= 0)
					sb.Append(c);
				else
					sb.Append(' ');
			}
			return sb.ToString();
		}

		/// <summary>
		/// Decodes the umlauts of DTA text; null stays null.
		/// </summary>
		public static string FromDta(string sDta)
		{
			if (sDta == null)
				return null;
			StringBuilder sb = new StringBuilder(sDta.Length);
			foreach (char c in sDta)
			{
				int nUmlaut = DTAUMLAUTS.IndexOf(c);
				sb.Append((nUmlaut >= 0) ? UMLAUTS[nUmlaut] : c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// True when the text holds only characters of the DTA character set.
		/// </summary>
		public static bool IsDta(string sText)
		{
			if (sText == null)
				return false;
			foreach (char c in sText)
			{
				if (DTACHARS.IndexOf(c) < 0 && DTAUMLAUTS.IndexOf(c) < 0)
					return false;
			}
			return true;
		}

		private const string DTACHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789 .,&-/+*$%";
		private const string UMLAUTS = "ÄÖÜß";
		private const string DTAUMLAUTS = "[\\]~";
		private static readonly string[] SPELLEDUMLAUTS = { "AE", "OE", "UE", "SS" };
	}
}
