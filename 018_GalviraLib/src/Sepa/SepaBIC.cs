using System;
using System.Text.RegularExpressions;

namespace Galvira.Sepa
{
	/// <summary>
	/// A business identifier code (ISO 9362) of 8 or 11 characters, held in its captured form. A
	/// null BIC stands for a missing or invalid one.
	/// </summary>
	public class SepaBIC
	{
		/// <summary>
		/// Captures the BIC from the text; empty text gives a null BIC, an invalid BIC throws a
		/// <see cref="SepaException"/>.
		/// </summary>
		public SepaBIC(string sBIC)
		{
			sBIC = Capture(sBIC);
			if (sBIC != null && !IsValid(sBIC)) {
				throw new SepaException(SepaExceptionCode.InvalidBic, sBIC);
			}
			m_sBIC = sBIC;
		}

		private SepaBIC()
		{
		}

		public static SepaBIC NullBIC
		{
			get { return new SepaBIC(); }
		}

		/// <summary>The captured BIC, or a null BIC when the text holds no valid BIC.</summary>
		public static SepaBIC TryCapture(string sBIC)
		{
			sBIC = Capture(sBIC);
			SepaBIC aBIC = new SepaBIC();
			if (sBIC != null && IsValid(sBIC)) {
				aBIC.m_sBIC = sBIC;
			}
			return aBIC;
		}

		public string BIC
		{
			get { return m_sBIC; }
		}

		public bool IsNull
		{
			get { return m_sBIC == null; }
		}

		public string CountryCode
		{
			get { return GetCountryCode(m_sBIC); }
		}

		public override string ToString()
		{
			return m_sBIC ?? "";
		}

		public override bool Equals(object aOther)
		{
			SepaBIC aBIC = aOther as SepaBIC;
			return (object)aBIC != null && aBIC.m_sBIC == m_sBIC;
		}

		public override int GetHashCode()
		{
			return (m_sBIC ?? "").GetHashCode();
		}

		public static bool operator ==(SepaBIC a1, SepaBIC a2)
		{
			if ((object)a1 == null || (object)a2 == null) return (object)a1 == (object)a2;
			return a1.m_sBIC == a2.m_sBIC;
		}

		public static bool operator !=(SepaBIC a1, SepaBIC a2)
		{
			return !(a1 == a2);
		}

		/// <summary>The text without blanks and in upper case; null for empty text.</summary>
		public static string Capture(string sBIC)
		{
			return SepaIBAN.Capture(sBIC);
		}

		/// <summary>
		/// Bank code (4 letters), country (2 letters), location (2), branch (3, optional). Blanks
		/// and case are ignored.
		/// </summary>
		public static bool IsValid(string sBIC)
		{
			sBIC = Capture(sBIC);
			return sBIC != null && g_aBicRegex.IsMatch(sBIC);
		}

		public static string GetCountryCode(string sBIC)
		{
			sBIC = Capture(sBIC);
			return (sBIC == null || sBIC.Length < 6) ? null : sBIC.Substring(4, 2);
		}

		private static readonly Regex g_aBicRegex = new Regex(@"^[A-Z]{6}[A-Z0-9]{2}([A-Z0-9]{3})?$");

		private string m_sBIC;
	}
}
