using System;
using System.Linq;
using Galvira.Json;
using Galvira.Interweb;
using Galvira.Csv;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.Crypto;

namespace Galvira.Scraper
{
	/// <summary>
	/// Scraper for account information from the web portal of the German bank Postbank.
	/// </summary>
	public class ScraperPostbank : Scraper
	{
		/// <summary>
		/// Display name of this scraper, looked up as localized text and passed to the base
		/// constructor.
		/// </summary>
		static internal readonly string NAME = Txt.Get("ScraperPostbank_Name");

		internal const string INTERNET = "https://meine.postbank.de";
		internal const string BANKCODE = "10010010";
		/// <summary>
		/// Issuer codes are the first six digits of a 16-digit card number, as extracted by
		/// _GetIssuerCode. The first five map to Visa and the last two to MasterCard, in icon,
		/// scrape check and product name alike.
		/// </summary>
		internal const string ISSUERCODE_403594 = "403594";
		internal const string ISSUERCODE_410403 = "410403";
		internal const string ISSUERCODE_465596 = "465596";
		internal const string ISSUERCODE_490744 = "490744";
		internal const string ISSUERCODE_494116 = "494116";
		internal const string ISSUERCODE_541556 = "541556";
		internal const string ISSUERCODE_541576 = "541576";

		//===============================================================================================
		// Constructor
		//===============================================================================================

		/// <summary>
		/// Initializes a new instance of the <see cref="ScraperPostbank"/> class.
		/// </summary>
		public ScraperPostbank() : base(NAME, null, 100)
		{
		}

		/// <summary>
		/// Called to retrieve the "IconName" property from the corresponding <see cref="IScraperContact"/> for
		/// a given <see cref="SepaAccount"/>.
		/// </summary>
		/// <param name="aAcct">The SepaAccount with which an instance of IScraperContact will be associated.</param>
		/// <returns>A string, or null.</returns>
		/// <remarks>
		/// The value returned will in the IScraperContact.IconName property. The IconName property can be used
		/// in a user interface to show a unique icon for each individual Scraper.
		/// </remarks>
		public override string OnGetIconName(SepaAccount aAcct)
		{
			// Without an account, the generic bank icon is returned instead of throwing.
			if (aAcct == null) return "PoBa";
			string sIconName = "PoBa";
			//
			if (aAcct.TypeCode == "CRDC") // Card
			{
				// Null for any account that is not a 16-digit numeric card number, so such cards
				// keep the generic icon.
				string sIssuerCode = _GetIssuerCode(aAcct);
				if (sIssuerCode != null)
				{
					// Unknown issuer codes fall through and keep the generic icon.
					switch (sIssuerCode)
					{
					case ISSUERCODE_403594:
					case ISSUERCODE_410403:
					case ISSUERCODE_465596:
					case ISSUERCODE_490744:
					case ISSUERCODE_494116:
						sIconName = "Visa";
						break;

					case ISSUERCODE_541556:
					case ISSUERCODE_541576:
						sIconName = "MasterCard";
						break;
					}
				}
			}
			return sIconName;
		}

		/// <summary>
		/// Called to determine whether this <see cref="Scraper"/> can make account queries for
		/// a given account.
		/// </summary>
		/// <param name="aAcct">The <see cref="SepaAccount"/> to take into consideration.</param>
		/// <returns>True if account queries are possible for the given account, False if not.</returns>
		public override bool OnCanScrape(SepaAccount aAcct)
		{
			// Unknown account types and unlisted bank codes also return false through fScrape.
			if (aAcct == null) return false; //nothing to scrape if no account
			//
			bool fScrape = false;
			string sBankCode = aAcct.GermanBankCode;
			switch (aAcct.TypeCode)
			{
			case "CACC": // Current Account
				// Only current accounts with one of these bank codes are accepted; a null
				// GermanBankCode matches none of them.
				if ((sBankCode == BANKCODE)
				 || (sBankCode == "20110011")
				 || (sBankCode == "20110022")
				 || (sBankCode == "70110088")
				 || (sBankCode == "59010066")
				 || (sBankCode == "54510067")
				 || (sBankCode == "86010090"))
				{
					fScrape = true;
				}
				break;

			case "CRDC": // Card
				// Cards are accepted by issuer code alone; the bank code is not checked for them.
				string sIssuerCode = _GetIssuerCode(aAcct);
				if (sIssuerCode != null)
				{
					switch (sIssuerCode)
					{
					case ISSUERCODE_403594:
					case ISSUERCODE_410403:
					case ISSUERCODE_465596:
					case ISSUERCODE_490744:
					case ISSUERCODE_494116:
					case ISSUERCODE_541556:
					case ISSUERCODE_541576:
						fScrape = true;
						break;
					}
				}
				break;
			}
			return fScrape;
		}

		/// <summary>
		/// Called to create the corresponding <see cref="IScraperContact"/> for a given <see cref="SepaAccount"/>.
		/// </summary>
		/// <param name="aAcct">The <see cref="SepaAccount"/> with which an instance of <see cref="IScraperContact"/> will be associated.</param>
		/// <returns>An instance of a type implementing <see cref="IScraperContact"/>, or null.</returns>
		public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
		{
			if (aAcct == null) return null;
			//
			ScraperContactPostbank aContact = new ScraperContactPostbank();
			// Falls back to BANKCODE when the account carries no German bank code, for example a
			// card.
			aContact.BankCode = aAcct.GermanBankCode ?? BANKCODE;
			//
			string sIssuerCode = _GetIssuerCode(aAcct);
			// ProductName stays unset for non-card accounts and for cards with an unlisted issuer
			// code.
			if (sIssuerCode != null)
			{
				switch (sIssuerCode)
				{
				case ISSUERCODE_403594:
				case ISSUERCODE_410403:
				case ISSUERCODE_465596:
				case ISSUERCODE_490744:
				case ISSUERCODE_494116:
					aContact.ProductName = Txt.Get("ScraperPostbank_DisplayName_Visa");
					break;

				case ISSUERCODE_541556:
				case ISSUERCODE_541576:
					aContact.ProductName = Txt.Get("ScraperPostbank_DisplayName_MasterCard");
					break;
				}
			}
			return aContact;
		}

		//===============================================================================================
		// Internal Methods
		//===============================================================================================

		/// <summary>
		/// Returns the issuer code found within the account number of a card.
		/// </summary>
		private static string _GetIssuerCode(SepaAccount aAcct)
		{
			// Only card accounts have an issuer code; every other type yields null.
			if ((aAcct == null) || (aAcct.TypeCode != "CRDC")) return null;
			//
			string sAcctNum = aAcct.OtherId;
			if (string.IsNullOrEmpty(sAcctNum)) return null;
			// 16-digit card number
			if (sAcctNum.Length != 16) return null;
			// Rejects card numbers containing spaces or other non-digits, so "4035 9400 ..."
			// yields null rather than "4035 9".
			if (!SepaUtil.IsNumeric(sAcctNum)) return null;
			//
			// Note: the issuer code is the first 6 digits in the (16-digit) account number
			return sAcctNum.Substring(0, 6);
		}
	}
}
