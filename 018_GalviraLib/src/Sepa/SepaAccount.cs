using System;

namespace Galvira.Sepa
{
	/// <summary>
	/// An account (camt Acct, CdtrAcct, DbtrAcct): IBAN or other identification, currency, name,
	/// type, owner and servicing institution.
	/// </summary>
	public class SepaAccount
	{
		public SepaIBAN IBAN
		{
			get { return m_aIBAN; }
			set { m_aIBAN = value ?? SepaIBAN.NullIBAN; }
		}

		/// <summary>Identification other than an IBAN, e.g. a BBAN or a card number.</summary>
		public string OtherId { get; set; }

		/// <summary>Scheme of the other identification, e.g. "BBAN".</summary>
		public string OtherSchemeNameCode { get; set; }

		public string Currency { get; set; }

		public string Name { get; set; }

		/// <summary>Account type, e.g. "CACC" current account or "CRDC" credit card.</summary>
		public string TypeCode { get; set; }

		public SepaPartyIdentification Owner
		{
			get { return m_aOwner; }
		}

		public SepaFinancialInstitutionIdentification Servicer
		{
			get { return m_aServicer; }
		}

		/// <summary>
		/// The German bank code: from a German IBAN, from an 18 digit BBAN, or the clearing code of
		/// the servicer.
		/// </summary>
		public string GermanBankCode
		{
			get {
				if (!m_aIBAN.IsNull) return SepaGermanIBAN.GetBankCode(m_aIBAN.IBAN);
				if (_IsGermanBBAN()) return OtherId.Substring(0, 8);
				return m_aServicer.ClearingSystemMemberIdentification;
			}
		}

		/// <summary>The German account number, from the same sources as the bank code.</summary>
		public string GermanAcctNo
		{
			get {
				if (!m_aIBAN.IsNull) return SepaGermanIBAN.GetAcctNo(m_aIBAN.IBAN);
				if (_IsGermanBBAN()) return OtherId.Substring(8).TrimStart('0');
				return OtherId;
			}
		}

		/// <summary>An account is identified by an IBAN or another identification.</summary>
		public bool IsValid()
		{
			return !m_aIBAN.IsNull || !String.IsNullOrEmpty(OtherId);
		}

		private bool _IsGermanBBAN()
		{
			return OtherSchemeNameCode == "BBAN" && OtherId != null && OtherId.Length == 18
				&& SepaUtil.IsNumeric(OtherId);
		}

		private SepaIBAN m_aIBAN = SepaIBAN.NullIBAN;
		private readonly SepaPartyIdentification m_aOwner = new SepaPartyIdentification();
		private readonly SepaFinancialInstitutionIdentification m_aServicer = new SepaFinancialInstitutionIdentification();
	}

	/// <summary>
	/// A party (camt/pain Dbtr, Cdtr, Ownr, InitgPty): name, postal address and, for creditors,
	/// the SEPA creditor identifier.
	/// </summary>
	public class SepaPartyIdentification
	{
		public string Name { get; set; }

		public SepaPostalAddress PostalAddress
		{
			get { return m_aPostalAddress; }
		}

		public string CreditorSchemeIdentification { get; set; }

		private readonly SepaPostalAddress m_aPostalAddress = new SepaPostalAddress();
	}

	/// <summary>
	/// A postal address (PstlAdr): country code and free address lines.
	/// </summary>
	public class SepaPostalAddress
	{
		public string Country { get; set; }

		public string[] AddressLines { get; set; }
	}

	/// <summary>
	/// A financial institution (FinInstnId): BIC, clearing system member (e.g. German bank code),
	/// name or other identification.
	/// </summary>
	public class SepaFinancialInstitutionIdentification
	{
		public SepaBIC BIC
		{
			get { return m_aBIC; }
			set { m_aBIC = value ?? SepaBIC.NullBIC; }
		}

		public string ClearingSystemMemberIdentification { get; set; }

		/// <summary>The clearing system, e.g. "DEBLZ".</summary>
		public string ClearingSystemCode { get; set; }

		public string Name { get; set; }

		public string OtherId { get; set; }

		private SepaBIC m_aBIC = SepaBIC.NullBIC;
	}
}
