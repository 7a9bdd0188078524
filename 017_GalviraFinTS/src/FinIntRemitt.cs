using System;
using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// A class containing the information needed to make an international money transfer.
	/// </summary>
	public class FinIntRemitt
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public FinIntRemitt()
		{
			// The text-line fields start as empty collections so that IsValid and callers can read
			// Count without a null check; the setters keep them non-null.
			m_aOrderingCustName = new SwiftTextLines();
			m_aPayeeInstName = new SwiftTextLines();
			m_aPayeeName = new SwiftTextLines();
			m_aPaymtPurpose = new SwiftTextLines();
		}

		/// <summary>
		/// The ordering customer account. The bank code and account numbers are required.
		/// </summary>
		public FinAcct OrderingCustAcct
		{
			get { return m_aOrderingCustAcct; }
			set
			{
				if (value == null)
					throw new ArgumentNullException();
				m_aOrderingCustAcct = value;
			}
		}
		private FinAcct m_aOrderingCustAcct;

		/// <summary>
		/// Gets or sets the ordering customer name.
		/// </summary>
		public SwiftTextLines OrderingCustName
		{
			get { return m_aOrderingCustName; }
			set
			{
				// The cast to object forces a reference comparison, so an overloaded == on
				// SwiftTextLines cannot affect the null check.
				if ((object) value == null)
					throw new ArgumentNullException();
				m_aOrderingCustName = value;
			}
		}
		private SwiftTextLines m_aOrderingCustName;

		/// <summary>
		/// The payee account. This can be set by passing the Iban and Bic,
		/// or AcctNo and BankCode, or AcctNo and CountryCode properties.
		/// </summary>
		public FinAcct PayeeAcct
		{
			get { return m_aPayeeAcct; }
			set
			{
				if (value == null)
					throw new ArgumentNullException();
				m_aPayeeAcct = value;
			}
		}
		private FinAcct m_aPayeeAcct;

		/// <summary>
		/// Gets or set the payee name.
		/// </summary>
		public SwiftTextLines PayeeName
		{
			get { return m_aPayeeName; }
			set
			{
				if ((object) value == null)
					throw new ArgumentNullException();
				m_aPayeeName = value;
			}
		}
		private SwiftTextLines m_aPayeeName;

		/// <summary>
		/// The ISO 3166-1 alphabetic country code for the country of the paayee.
		/// </summary>
		public string PayeeCountry
		{
			get
			{
				// With no explicit value, the country is derived from the payee account: the BIC
				// wins over the account's numeric CountryCode. Setting null restores this
				// derivation.
				if (m_sPayeeCountry == null)
				{
					if (m_aPayeeAcct != null)
					{
						if (m_aPayeeAcct.BIC != null)
							return SwiftBIC.GetCountryCode(m_aPayeeAcct.BIC);
						else if (m_aPayeeAcct.CountryCode != null)
							return FinIntRemitt.GetAlphaCountryCode(m_aPayeeAcct.CountryCode);
					}
					return null;
				}
				return m_sPayeeCountry;
			}
			set
			{
				if (value != null)
				{
					// Only the format is checked here (two letters), not membership in
					// AlphaCountryCodes.
					if (value.Length != 2 || !SwiftCharset.IsAlpha(value))
						throw new ArgumentException();
				}
				m_sPayeeCountry = value;
			}
		}
		private string m_sPayeeCountry;

		/// <summary>
		/// Gets the AlphaCountryCodes supported by both the EU and by FinTS 3.0.
		/// </summary>
		public static readonly string[] AlphaCountryCodes = new string[]
		{
			"BE",
			"DK",
			"EE",
			"FI",
			"FR",
			"GF",
			"GI",
			"GR",
			"GP",
			"IE",
			"IS",
			"IT",
			"LV",
			"LI",
			"LT",
			"LU",
			"MT",
			"MQ",
			"NL",
			"NO",
			"AT",
			"PL",
			"PT",
			"RE",
			"SE",
			"SK",
			"SI",
			"ES",
			"CZ",
			"HU",
			"GB",
			"CY",
			"BG",
			"RO",
			"DE",
			"CH",
			"HR",
			"YT",
			"MC",
			"BL",
			"MF",
			"PM"
		};

		/// <summary>
		/// Gets the NumericCountryCodes supported by both the EU and by FinTS 3.0.
		/// </summary>
		public static readonly string[] NumericCountryCodes = new string[]
		{
			"056",
			"208",
			"233",
			"246",
			"250",
			"254",
			"292",
			"300",
			"312",
			"372",
			"352",
			"380",
			"428",
			"438",
			"440",
			"442",
			"470",
			"474",
			"528",
			"578",
			"040",
			"616",
			"620",
			"638",
			"752",
			"703",
			"705",
			"724",
			"203",
			"348",
			"826",
			"196",
			"100",
			"642",
			"280",
			"756",
			"191",
			"175",
			"492",
			"652",
			"663",
			"666"
		};

		/// <summary>
		/// Gets the NumericCountryCode for the specified AlphaContryCode.
		/// </summary>
		public static string GetNumericCountryCode(string sAlphaCountryCode)
		{
			if (sAlphaCountryCode == null)
				throw new ArgumentNullException();
			if (sAlphaCountryCode.Length != 2 || !SwiftCharset.IsAlpha(sAlphaCountryCode))
				throw new ArgumentException();
			string sNumericCountryCode = null;
			// AlphaCountryCodes and NumericCountryCodes are parallel tables; index i in one must
			// name the same country as index i in the other, so entries must be added, removed or
			// reordered in both together.
			int n = FinIntRemitt.AlphaCountryCodes.Length;
			for (int i = 0; i < n; ++i)
			{
				if (FinIntRemitt.AlphaCountryCodes[i] == sAlphaCountryCode)
				{
					sNumericCountryCode = FinIntRemitt.NumericCountryCodes[i];
					break;
				}
			}
			// Returns null for a well-formed code that is not in the table; only malformed input
			// throws. The comparison is ordinal, so lower-case letters pass the format check but
			// never match.
			return sNumericCountryCode;
		}

		/// <summary>
		/// Gets the AlphaCountryCode for the specified NumericContryCode.
		/// </summary>
		public static string GetAlphaCountryCode(string sNumericCountryCode)
		{
			if (sNumericCountryCode == null)
				throw new ArgumentNullException();
			if (sNumericCountryCode.Length != 3 || !SwiftCharset.IsNumeric(sNumericCountryCode))
				throw new ArgumentException();
			string sAlphaCountryCode = null;
			int n = FinIntRemitt.NumericCountryCodes.Length;
			for (int i = 0; i < n; ++i)
			{
				if (FinIntRemitt.NumericCountryCodes[i] == sNumericCountryCode)
				{
					sAlphaCountryCode = FinIntRemitt.AlphaCountryCodes[i];
					break;
				}
			}
			// Returns null for a well-formed three-digit code that is not in the table.
			return sAlphaCountryCode;
		}

		/// <summary>
		/// Checks if the given AlphaCountryCode is in table AlphaCountryCodes.
		/// </summary>
		public static bool IsEuAlphaCountryCode(string sAlphaCountryCode)
		{
			// Unlike the converters, null or malformed input does not throw here; it simply
			// returns false.
			int n = FinIntRemitt.AlphaCountryCodes.Length;
			for (int i = 0; i < n; ++i)
				if (FinIntRemitt.AlphaCountryCodes[i] == sAlphaCountryCode)
					return true;
			return false;
		}

		/// <summary>
		/// Gets or sets the payee institution name.
		/// </summary>
		public SwiftTextLines PayeeInstName
		{
			get { return m_aPayeeInstName; }
			set
			{
				if ((object) value == null)
					throw new ArgumentNullException();
				m_aPayeeInstName = value;
			}
		}
		private SwiftTextLines m_aPayeeInstName;

		/// <summary>
		/// The ISO 3166-1 alphabetic country code for the country of the paayee institution.
		/// </summary>
		public string PayeeInstCountry
		{
			get
			{
				// Derived the same way as PayeeCountry, from the payee account's BIC or numeric
				// CountryCode, when no value has been set.
				if (m_sPayeeInstCountry == null)
				{
					if (m_aPayeeAcct != null)
					{
						if (m_aPayeeAcct.BIC != null)
							return SwiftBIC.GetCountryCode(m_aPayeeAcct.BIC);
						else if (m_aPayeeAcct.CountryCode != null)
							return FinIntRemitt.GetAlphaCountryCode(m_aPayeeAcct.CountryCode);
					}
					return null;
				}
				return m_sPayeeInstCountry;
			}
			set
			{
				if (value != null)
				{
					if (value.Length != 2 || !SwiftCharset.IsAlpha(value))
						throw new ArgumentException();
				}
				m_sPayeeInstCountry = value;
			}
		}
		private string m_sPayeeInstCountry;

		/// <summary>
		/// Gets or sets the CostBearer option.
		/// </summary>
		public FinIntRemittCostBearer CostBearer
		{
			get { return m_nCostBearer; }
			set { m_nCostBearer = value; }
		}
		private FinIntRemittCostBearer m_nCostBearer;

		/// <summary>
		/// The cost bearer account.
		/// </summary>
		public FinAcct CostBearerAcct
		{
			get { return m_aCostBearerAcct; }
			set { m_aCostBearerAcct = value; }
		}
		private FinAcct m_aCostBearerAcct;

		/// <summary>
		/// PaymentInstrumentCode.
		/// </summary>
		public string PaymtType
		{
			get { return m_sPaymtType; }
			set
			{
				if (value != null)
				{
					// Payment type and instruction codes are each exactly two digits, or null for
					// unset.
					if (value.Length != 2 || !SwiftCharset.IsNumeric(value))
						throw new ArgumentException();
				}
				m_sPaymtType = value;
			}
		}
		private string m_sPaymtType;

		/// <summary>
		/// Gets or sets payment instruction code 1.
		/// </summary>
		public string InstructionCode1
		{
			get { return m_sInstructionCode1; }
			set
			{
				if (value != null)
				{
					if (value.Length != 2 || !SwiftCharset.IsNumeric(value))
						throw new ArgumentException();
				}
				m_sInstructionCode1 = value;
			}
		}
		private string m_sInstructionCode1;

		/// <summary>
		/// Gets or sets payment instruction code 2.
		/// </summary>
		public string InstructionCode2
		{
			get { return m_sInstructionCode2; }
			set
			{
				if (value != null)
				{
					if (value.Length != 2 || !SwiftCharset.IsNumeric(value))
						throw new ArgumentException();
				}
				m_sInstructionCode2 = value;
			}
		}
		private string m_sInstructionCode2;

		/// <summary>
		/// Gets or sets payment instruction code 3.
		/// </summary>
		public string InstructionCode3
		{
			get { return m_sInstructionCode3; }
			set
			{
				if (value != null)
				{
					if (value.Length != 2 || !SwiftCharset.IsNumeric(value))
						throw new ArgumentException();
				}
				m_sInstructionCode3 = value;
			}
		}
		private string m_sInstructionCode3;

		/// <summary>
		/// Gets or sets payment instruction code 4.
		/// </summary>
		public string InstructionCode4
		{
			get { return m_sInstructionCode4; }
			set
			{
				if (value != null)
				{
					if (value.Length != 2 || !SwiftCharset.IsNumeric(value))
						throw new ArgumentException();
				}
				m_sInstructionCode4 = value;
			}
		}
		private string m_sInstructionCode4;

		/// <summary>
		/// Payment instruction codes in a 8-character string.
		/// </summary>
		public string InstructionCodes
		{
			// Null codes concatenate as empty strings, so the result is 0 to 8 digits with no gaps
			// marking which slot was empty.
			get { return m_sInstructionCode1 + m_sInstructionCode2 + m_sInstructionCode3 + m_sInstructionCode4; }
			set
			{
				// All four codes are cleared first so that setting null, or a shorter string,
				// leaves no pairs from an earlier value.
				m_sInstructionCode1 = null;
				m_sInstructionCode2 = null;
				m_sInstructionCode3 = null;
				m_sInstructionCode4 = null;
				if (value != null)
				{
					// Accepts one to four two-digit pairs only: length must be even, non-zero and
					// at most 8, and all digits. A bad value throws after the four codes were
					// already cleared, so the old codes are lost.
					if ((value.Length & 1) != 0 || value.Length == 0 || value.Length > 8 || !SwiftCharset.IsNumeric(value))
						throw new ArgumentException();
					// Codes fill slots 1 to 3 in input order and "91" always goes to slot 4
					// without using a slot number. Example: "9102" gives slot 4 "91", slot 1 "02".
					// A later "91" or a fourth non-91 pair overwrites slot 4.
					int i = 1;
					for (int n = 0; n < value.Length; n += 2)
					{
						string s = value.Substring(n, 2);
						if (s == "91")
						{
							m_sInstructionCode4 = s;
							continue;
						}
						switch (i++)
						{
							case 1:
								m_sInstructionCode1 = s;
								break;
							case 2:
								m_sInstructionCode2 = s;
								break;
							case 3:
								m_sInstructionCode3 = s;
								break;
							case 4:
								m_sInstructionCode4 = s;
								break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the payment instruction additional information.
		/// </summary>
		public string InstructionAdditionalInfo
		{
			get { return m_sInstructionAdditionalInfo; }
			set
			{
				if (value != null)
				{
					// Additional info is capped at 25 characters, shorter than the 35-character
					// MaxLineLength used for other single lines.
					if (value.Length > 25)
						throw new ArgumentException();
				}
				m_sInstructionAdditionalInfo = value;
			}
		}
		private string m_sInstructionAdditionalInfo;

		/// <summary>
		/// Gets or sets the name and phone for inquiries.
		/// </summary>
		public string NameAndPhoneForInquiries
		{
			get { return m_sNameAndPhoneForInquiries; }
			set
			{
				if (value != null)
				{
					if (value.Length > FinIntRemitt.MaxLineLength)
						throw new ArgumentException();
				}
				m_sNameAndPhoneForInquiries = value;
			}
		}
		private string m_sNameAndPhoneForInquiries;

		/// <summary>
		/// Gets or sets the Amount.
		/// </summary>
		public SwiftAmt Amount
		{
			get { return m_tAmount; }
			set { m_tAmount = value; }
		}
		private SwiftAmt m_tAmount;

		/// <summary>
		/// Gets or sets the PaymtPurpose.
		/// </summary>
		public SwiftTextLines PaymtPurpose
		{
			get { return m_aPaymtPurpose; }
			set
			{
				if ((object) value == null)
					throw new ArgumentNullException();
				m_aPaymtPurpose = value;
			}
		}
		private SwiftTextLines m_aPaymtPurpose;

		/// <summary>
		/// The maximum number of text lines in a field that consists of multiple text lines.
		/// </summary>
		public const int MaxTextLines = 4;

		/// <summary>
		/// The maximum length of a text line.
		/// </summary>
		public const int MaxLineLength = 35;

		/// <summary>
		/// Gets the maximum length of a multi-line text, i.e., MaxTextLines * MaxLineLength.
		/// </summary>
		public const int MaxTextLength = 140;

		/// <summary>
		/// Returns true if all required properties are set.
		/// </summary>
		public bool IsValid
		{
			get
			{
				// Checks run in order: ordering account, payee account, payee institution, amount,
				// cost bearer; the first one that fails makes the result false. The ordering
				// account needs an 8-character bank code and a 2 to 10 character account number.
				if (m_aOrderingCustAcct != null && m_aOrderingCustAcct.BankCode != null && m_aOrderingCustAcct.BankCode.Length == 8 && m_aOrderingCustAcct.AcctNo != null && m_aOrderingCustAcct.AcctNo.Length >= 2 && m_aOrderingCustAcct.AcctNo.Length <= 10)
				{
					if (m_aPayeeAcct != null && (m_aPayeeAcct.AcctNo != null || m_aPayeeAcct.IBAN != null))
					{
						// The payee institution may be identified by bank code, by BIC, or by name
						// lines alone.
						if (m_aPayeeAcct.BankCode != null || m_aPayeeAcct.BIC != null || m_aPayeeInstName.Count > 0)
						{
							// SwiftAmt is read directly, so an unset amount uses its default value
							// and fails the positive-value test.
							if (m_tAmount.Value > 0 && m_tAmount.Currency != null && m_tAmount.Currency.Length == 3)
							{
								// Each cost bearer is tested explicitly, so values cast into the
								// enum from outside these three are rejected.
								if (m_nCostBearer == FinIntRemittCostBearer.OUR || m_nCostBearer == FinIntRemittCostBearer.SHA || m_nCostBearer == FinIntRemittCostBearer.BEN)
								{
									return true;
								}
							}
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// True for an EU standard remittance: a valid remittance in euro with shared costs, to
		/// the IBAN and BIC of a payee whose IBAN country is in the list of EU countries.
		/// </summary>
		public bool IsValidEuStdRemitt
		{
			get
			{
				if (!IsValid || m_tAmount.Currency != "EUR" || m_nCostBearer != FinIntRemittCostBearer.SHA)
					return false;
				string sIBAN = m_aPayeeAcct.IBAN;
				return sIBAN != null && sIBAN.Length > 2 && m_aPayeeAcct.BIC != null && IsEuAlphaCountryCode(sIBAN.Substring(0, 2));
			}
		}
	}
}
