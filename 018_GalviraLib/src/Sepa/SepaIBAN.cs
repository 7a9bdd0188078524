using System;
using System.Collections.Generic;
using System.Text;

namespace Galvira.Sepa
{
	/// <summary>
	/// An international bank account number (ISO 13616), held in its captured form (upper case,
	/// no blanks). A null IBAN stands for a missing or invalid one.
	/// </summary>
	public class SepaIBAN
	{
	// construction ----------------------------------------------------

		/// <summary>
		/// Captures the IBAN from the text; empty text gives a null IBAN, an invalid IBAN throws a
		/// <see cref="SepaException"/>.
		/// </summary>
		public SepaIBAN(string sIBAN)
		{
			sIBAN = Capture(sIBAN);
			if (sIBAN != null && !IsValid(sIBAN)) {
				throw new SepaException(SepaExceptionCode.InvalidIban, sIBAN);
			}
			m_sIBAN = sIBAN;
		}

		private SepaIBAN()
		{
		}

		/// <summary>The captured IBAN, or a null IBAN when the text holds no valid IBAN.</summary>
		public static SepaIBAN TryCapture(string sIBAN)
		{
			sIBAN = Capture(sIBAN);
			SepaIBAN aIBAN = new SepaIBAN();
			if (sIBAN != null && IsValid(sIBAN)) {
				aIBAN.m_sIBAN = sIBAN;
			}
			return aIBAN;
		}

		internal static SepaIBAN NullIBAN
		{
			get { return new SepaIBAN(); }
		}

	// properties ------------------------------------------------------

		public string IBAN
		{
			get { return m_sIBAN; }
		}

		public bool IsNull
		{
			get { return m_sIBAN == null; }
		}

		public string CountryCode
		{
			get { return GetCountryCode(m_sIBAN); }
		}

		/// <summary>The German bank code (BLZ) of a German IBAN, else null.</summary>
		public string BankCode
		{
			get { return GetGermanBankCode(m_sIBAN); }
		}

		/// <summary>The German account number of a German IBAN, else null.</summary>
		public string AcctNo
		{
			get { return GetGermanAcctNo(m_sIBAN); }
		}

		/// <summary>The IBAN in groups of four characters.</summary>
		public string Format()
		{
			return Format(m_sIBAN);
		}

		public override string ToString()
		{
			return m_sIBAN ?? "";
		}

		public override bool Equals(object aOther)
		{
			SepaIBAN aIBAN = aOther as SepaIBAN;
			return (object)aIBAN != null && aIBAN.m_sIBAN == m_sIBAN;
		}

		public override int GetHashCode()
		{
			return (m_sIBAN ?? "").GetHashCode();
		}

		public static bool operator ==(SepaIBAN a1, SepaIBAN a2)
		{
			if ((object)a1 == null || (object)a2 == null) return (object)a1 == (object)a2;
			return a1.m_sIBAN == a2.m_sIBAN;
		}

		public static bool operator !=(SepaIBAN a1, SepaIBAN a2)
		{
			return !(a1 == a2);
		}

		public static implicit operator string(SepaIBAN aIBAN)
		{
			return ((object)aIBAN == null) ? null : aIBAN.m_sIBAN;
		}

	// static helpers --------------------------------------------------

		/// <summary>The text without blanks and in upper case; null for empty text.</summary>
		public static string Capture(string sIBAN)
		{
			if (sIBAN == null) return null;
			StringBuilder aIBAN = new StringBuilder(sIBAN.Length);
			foreach (char c in sIBAN) {
				if (!Char.IsWhiteSpace(c)) aIBAN.Append(Char.ToUpperInvariant(c));
			}
			return (aIBAN.Length == 0) ? null : aIBAN.ToString();
		}

		/// <summary>
		/// Checks the form (country code, two check digits, up to 30 letters or digits), the
		/// length of a SEPA country and the mod-97 check digits. Blanks are ignored.
		/// </summary>
		public static bool IsValid(string sIBAN)
		{
			sIBAN = Capture(sIBAN);
			if (sIBAN == null || sIBAN.Length < 15 || sIBAN.Length > 34) return false;
			if (!_IsLetter(sIBAN[0]) || !_IsLetter(sIBAN[1]) || !Char.IsDigit(sIBAN[2]) || !Char.IsDigit(sIBAN[3])) {
				return false;
			}
			SepaIBANSpec aSpec = SepaIBANSpec.Find(sIBAN.Substring(0, 2));
			if (aSpec != null && aSpec.Length != sIBAN.Length) {
				return false;
			}
			foreach (char c in sIBAN) {
				if (!_IsLetter(c) && !Char.IsDigit(c)) return false;
			}
			return Mod97(sIBAN.Substring(4) + sIBAN.Substring(0, 4)) == 1;
		}

		public static string GetCountryCode(string sIBAN)
		{
			sIBAN = Capture(sIBAN);
			return (sIBAN == null || sIBAN.Length < 2) ? null : sIBAN.Substring(0, 2);
		}

		public static string GetGermanBankCode(string sIBAN)
		{
			return SepaGermanIBAN.GetBankCode(sIBAN);
		}

		public static string GetGermanAcctNo(string sIBAN)
		{
			return SepaGermanIBAN.GetAcctNo(sIBAN);
		}

		/// <summary>The IBAN in groups of four characters, e.g. "DE89 3704 0044 0532 0130 00".</summary>
		public static string Format(string sIBAN)
		{
			sIBAN = Capture(sIBAN);
			if (sIBAN == null) return null;
			StringBuilder aText = new StringBuilder();
			for (int i = 0; i < sIBAN.Length; i += 4) {
				if (i > 0) aText.Append(' ');
				aText.Append(sIBAN.Substring(i, Math.Min(4, sIBAN.Length - i)));
			}
			return aText.ToString();
		}

		/// <summary>
		/// The remainder modulo 97 of the number made by replacing each letter with its value
		/// (A = 10 ... Z = 35), as in ISO 7064 MOD 97-10.
		/// </summary>
		internal static int Mod97(string s)
		{
			int nRest = 0;
			foreach (char c in s) {
				int nValue = Char.IsDigit(c) ? c - '0' : Char.ToUpperInvariant(c) - 'A' + 10;
				nRest = (nValue > 9) ? (nRest * 100 + nValue) % 97 : (nRest * 10 + nValue) % 97;
			}
			return nRest;
		}

		/// <summary>Two check digits that make the number valid under <see cref="Mod97"/>.</summary>
		internal static string CheckDigits(string sBody, string sCountryCode)
		{
			return (98 - Mod97(sBody + sCountryCode + "00")).ToString("D2");
		}

		private static bool _IsLetter(char c)
		{
			return c >= 'A' && c <= 'Z';
		}

		private string m_sIBAN;
	}

	/// <summary>
	/// The IBAN length of a country of the SEPA scheme.
	/// </summary>
	public class SepaIBANSpec
	{
		private SepaIBANSpec(string sCountryCode, int nLength)
		{
			m_sCountryCode = sCountryCode;
			m_nLength = nLength;
		}

		public static IEnumerable<SepaIBANSpec> Specs
		{
			get { return g_vSpecs; }
		}

		/// <summary>The spec of the country, or null when it is not in the SEPA scheme.</summary>
		public static SepaIBANSpec Find(string sCountryCode)
		{
			foreach (SepaIBANSpec aSpec in g_vSpecs) {
				if (aSpec.m_sCountryCode == sCountryCode) return aSpec;
			}
			return null;
		}

		public string CountryCode
		{
			get { return m_sCountryCode; }
		}

		public int Length
		{
			get { return m_nLength; }
		}

		private static readonly SepaIBANSpec[] g_vSpecs = {
			new SepaIBANSpec("AD", 24), new SepaIBANSpec("AT", 20), new SepaIBANSpec("BE", 16),
			new SepaIBANSpec("BG", 22), new SepaIBANSpec("CH", 21), new SepaIBANSpec("CY", 28),
			new SepaIBANSpec("CZ", 24), new SepaIBANSpec("DE", 22), new SepaIBANSpec("DK", 18),
			new SepaIBANSpec("EE", 20), new SepaIBANSpec("ES", 24), new SepaIBANSpec("FI", 18),
			new SepaIBANSpec("FR", 27), new SepaIBANSpec("GB", 22), new SepaIBANSpec("GI", 23),
			new SepaIBANSpec("GR", 27), new SepaIBANSpec("HR", 21), new SepaIBANSpec("HU", 28),
			new SepaIBANSpec("IE", 22), new SepaIBANSpec("IS", 26), new SepaIBANSpec("IT", 27),
			new SepaIBANSpec("LI", 21), new SepaIBANSpec("LT", 20), new SepaIBANSpec("LU", 20),
			new SepaIBANSpec("LV", 21), new SepaIBANSpec("MC", 27), new SepaIBANSpec("MT", 31),
			new SepaIBANSpec("NL", 18), new SepaIBANSpec("NO", 15), new SepaIBANSpec("PL", 28),
			new SepaIBANSpec("PT", 25), new SepaIBANSpec("RO", 24), new SepaIBANSpec("SE", 24),
			new SepaIBANSpec("SI", 19), new SepaIBANSpec("SK", 24), new SepaIBANSpec("SM", 27),
			new SepaIBANSpec("VA", 22)
		};

		private readonly string m_sCountryCode;
		private readonly int m_nLength;
	}
}
