/*
 * Compiles four case-insensitive patterns once in the static constructor and hands out the same
 * Regex instances through read-only properties.
 */
using System.Text.RegularExpressions;

namespace Galvira.VisionML.Banking
{
	public static class PaymentRegexHelper
	{
		//--- Constructor -----

		static PaymentRegexHelper()
		{
			g_aInvoiceNoRegex = new Regex(REGEX_INVOICENO, RegexOptions.IgnoreCase);
			g_aClientNoRegex = new Regex(REGEX_CLIENTNO, RegexOptions.IgnoreCase);
			g_aNumberRegex = new Regex(REGEX_NUMBER, RegexOptions.IgnoreCase);
			// The greedy .+ backtracks to the last legal-form suffix preceded by a space, so "Abc
			// Def GmbH & Co. KG Nord" yields "Abc Def GmbH & Co. KG"; a line with no such suffix
			// gives no match.
			g_aCompanyNameRegex = new Regex(@"^.+[ ](?:" + REGEX_LEGALNAMES + @")\b", RegexOptions.IgnoreCase);
		}

		//--- Properties -----

		public static Regex InvoiceNoRegex
		{
			get { return g_aInvoiceNoRegex; }
		}

		public static Regex ClientNoRegex
		{
			get { return g_aClientNoRegex; }
		}

		public static Regex NumberRegex
		{
			get { return g_aNumberRegex; }
		}

		public static Regex CompanyNameRegex
		{
			get { return g_aCompanyNameRegex; }
		}

		//--- Constants -----

		private const string REGEX_NUMBER = @"(?:[ \-]?NR\.?|[ \-]?NUMMER)";
		private const string REGEX_CLIENTNO = @"^KUNDEN?(?:[ \-]?NR\.?|[ \-]?NUMMER)?\s*:?";
		/// <summary>
		/// Anchored at the start, so it only recognises a label that opens the text it is matched
		/// against.
		/// </summary>
		private const string REGEX_INVOICENO = @"^(?:RECHNUNGS?|RE|RG)(?:[ \-]?NR\.?|[ \-]?NUMMER)?\s*:?";
		private const string REGEX_LEGALNAMES = @"(?:KG|KGaA|GmbH|AG|oHG|e\.\s?K\.|eK|e\.\s?V\.|eV|e\.\s?G\.|eG|GbR|PartG|SCE|SPE|SE|UG|Inc\.?|Ltd\.?)";

		//--- Member Variables -----
		static readonly Regex g_aInvoiceNoRegex;
		static readonly Regex g_aClientNoRegex;
		static readonly Regex g_aNumberRegex;
		static readonly Regex g_aCompanyNameRegex;

	}//class PaymentRegexHelper
}//namespace
