using System;
using System.Collections.Generic;

namespace Galvira.Sepa
{
	/// <summary>
	/// Balance types of camt statements. Names for one code are equal values; the code of each
	/// type is in <see cref="SepaBalance.TypeCode"/>.
	/// </summary>
	public enum SepaBalanceType
	{
		Opening = 0,					// OPBD opening booked
		PreviouslyClosedBooked = 1,		// PRCD
		interimBooked = 2,				// ITBD
		ITBD = 2,
		Available = 3,					// ITAV interim available
		ClosingAvailable = 4,			// CLAV
		Forward = 5,					// FWAV forward available
		ClosingBooked = 6,				// CLBD
		Closing = 6,
		Booked = 6,
		Balance = 6,
		Money = 6,
		Invoice = 6,
		Expected = 7,					// XPCD
		CreditLine = 8					// INFO information, e.g. a credit limit
	}

	/// <summary>
	/// A balance of a camt statement (Bal): type, signed amount, date and credit line.
	/// </summary>
	public class SepaBalance
	{
		public SepaBalance()
		{
		}

		public SepaBalance(decimal dValue, string sCurrency, DateTime tDate, SepaBalanceType nType)
		{
			m_aAmount.SetValue(dValue);
			m_aAmount.Currency = sCurrency;
			m_tDate = tDate;
			Type = nType;
		}

		public SepaAmount Amount
		{
			get { return m_aAmount; }
		}

		public DateTime Date
		{
			get { return m_tDate; }
			set { m_tDate = value; }
		}

		/// <summary>The balance type code, e.g. "CLBD".</summary>
		public string TypeCode
		{
			get { return m_sTypeCode; }
			set { m_sTypeCode = value; }
		}

		/// <summary>The type of the code; a code without a type gives an unnamed value (-1).</summary>
		public SepaBalanceType Type
		{
			get {
				int nIndex = Array.IndexOf(g_vsTypeCodes, m_sTypeCode);
				return (SepaBalanceType)nIndex;
			}
			set { m_sTypeCode = g_vsTypeCodes[(int)value]; }
		}

		public SepaAmount CreditLineAmount
		{
			get { return m_aCreditLineAmount; }
		}

		public bool CreditLineIncluded
		{
			get { return m_fCreditLineIncluded; }
			set { m_fCreditLineIncluded = value; }
		}

		// codes by SepaBalanceType value
		private static readonly string[] g_vsTypeCodes = {
			"OPBD", "PRCD", "ITBD", "ITAV", "CLAV", "FWAV", "CLBD", "XPCD", "INFO"
		};

		private readonly SepaAmount m_aAmount = new SepaAmount("Amt", true);
		private readonly SepaAmount m_aCreditLineAmount = new SepaAmount("Amt", false);
		private DateTime m_tDate;
		private string m_sTypeCode = "CLBD";
		private bool m_fCreditLineIncluded;
	}

	/// <summary>
	/// Booking status of a statement entry; the code is in <see cref="SepaStatementEntry.Status"/>.
	/// </summary>
	public enum SepaStatementEntryStatus
	{
		Booked = 0,				// BOOK
		Pending,				// PDNG
		Future,					// INFO, not yet booked
		AccountOwnerPending		// PDNG, held back by the account owner
	}

	/// <summary>
	/// A camt account report (Rpt), statement (Stmt) or notification (Ntfctn): account, period,
	/// balances and entries.
	/// </summary>
	public class SepaStatement
	{
		/// <param name="sTagName">"Rpt", "Stmt" or "Ntfctn"</param>
		public SepaStatement(string sTagName)
		{
			m_sTagName = sTagName;
		}

		public string TagName
		{
			get { return m_sTagName; }
		}

		internal string Identification { get; set; }

		internal string ElectronicSequenceNumber { get; set; }

		internal DateTime CreationDateTime { get; set; }

		public SepaAccount Account
		{
			get { return m_aAccount; }
			set { m_aAccount = value ?? new SepaAccount(); }
		}

		public DateTime FromDateTime { get; set; }

		public DateTime ToDateTime { get; set; }

		public List<SepaBalance> Balances
		{
			get { return m_vBalances; }
		}

		public SepaStatementEntries Entries
		{
			get { return m_vEntries; }
		}

		/// <summary>Removes all balances and entries.</summary>
		public void Clear()
		{
			m_vBalances.Clear();
			m_vEntries.Clear();
		}

		private readonly string m_sTagName;
		private SepaAccount m_aAccount = new SepaAccount();
		private readonly List<SepaBalance> m_vBalances = new List<SepaBalance>();
		private readonly SepaStatementEntries m_vEntries = new SepaStatementEntries();
	}

	/// <summary>
	/// The entries of a statement.
	/// </summary>
	public class SepaStatementEntries : List<SepaStatementEntry>
	{
		/// <summary>Inserts the entry in booking date order.</summary>
		public void InsertEntry(SepaStatementEntry aEntry)
		{
			InsertEntry(aEntry, true);
		}

		/// <summary>
		/// Inserts the entry after all entries booked on or before its booking date (entries
		/// without booking date last) when sepaSort is set, else appends it.
		/// </summary>
		public void InsertEntry(SepaStatementEntry aEntry, bool sepaSort)
		{
			if (!sepaSort) {
				Add(aEntry);
				return;
			}
			DateTime tDate = _SortDate(aEntry);
			int nIndex = Count;
			while (nIndex > 0 && _SortDate(this[nIndex - 1]) > tDate) {
				nIndex--;
			}
			Insert(nIndex, aEntry);
		}

		private static DateTime _SortDate(SepaStatementEntry aEntry)
		{
			return (aEntry.BookingDate == DateTime.MinValue) ? DateTime.MaxValue : aEntry.BookingDate.Date;
		}
	}

	/// <summary>
	/// A statement entry (Ntry): amount, dates, status, bank transaction code, batch data and the
	/// details of its transactions.
	/// </summary>
	public class SepaStatementEntry
	{
		public SepaStatementEntry()
		{
		}

		/// <summary>A booked entry with the given transaction details.</summary>
		public static SepaStatementEntry CreateEntry(SepaTransactionDetails aDetails)
		{
			SepaStatementEntry aEntry = new SepaStatementEntry();
			aEntry.m_vTransactionDetails.Add(aDetails);
			return aEntry;
		}

		public SepaAmount Amount
		{
			get { return m_aAmount; }
		}

		public DateTime BookingDate { get; set; }

		public DateTime ValueDate { get; set; }

		/// <summary>Status code: "BOOK", "PDNG" or "INFO".</summary>
		public string Status
		{
			get { return m_sStatus; }
			set { m_sStatus = value; }
		}

		public SepaStatementEntryStatus StatusCode
		{
			get {
				switch (m_sStatus) {
					case "PDNG": return SepaStatementEntryStatus.Pending;
					case "INFO":
					case "FUTR": return SepaStatementEntryStatus.Future;
					default: return SepaStatementEntryStatus.Booked;
				}
			}
			set {
				switch (value) {
					case SepaStatementEntryStatus.Pending:
					case SepaStatementEntryStatus.AccountOwnerPending:
						m_sStatus = "PDNG";
						break;
					case SepaStatementEntryStatus.Future:
						m_sStatus = "INFO";
						break;
					default:
						m_sStatus = "BOOK";
						break;
				}
			}
		}

		public bool ReversalIndicator { get; set; }

		public string AccountServicerReference { get; set; }

		/// <summary>Proprietary bank transaction code, e.g. "NTRF+020+9310" (DK).</summary>
		public string BankTransactionCode { get; set; }

		public string AdditionalEntryInformation { get; set; }

		public string BatchPaymentInformationIdentification { get; set; }

		public int BatchNumberOfTransactions { get; set; }

		/// <summary>The entry books a batch of a known number of transactions.</summary>
		public bool Batch
		{
			get { return BatchNumberOfTransactions > 0; }
		}

		public List<SepaTransactionDetails> TransactionDetails
		{
			get { return m_vTransactionDetails; }
		}

		private readonly SepaAmount m_aAmount = new SepaAmount("Amt", true);
		private string m_sStatus = "BOOK";
		private readonly List<SepaTransactionDetails> m_vTransactionDetails = new List<SepaTransactionDetails>();
	}

	/// <summary>
	/// The details of one transaction of an entry (TxDtls): references, amounts, parties, agents,
	/// purpose and remittance information.
	/// </summary>
	public class SepaTransactionDetails
	{
		public string AccountServicerReference { get; set; }
		public string PaymentInformationIdentification { get; set; }
		public string EndToEndId { get; set; }
		public string TransactionIdentification { get; set; }
		public string MandateIdentification { get; set; }

		public SepaAmount InstructedAmount { get { return m_aInstructedAmount; } }
		public SepaAmount TransactionAmount { get { return m_aTransactionAmount; } }
		public SepaCharges Charges { get { return m_aCharges; } }

		public string BankTransactionCode { get; set; }
		public string BankTransactionCodeIssuer { get; set; }

		public SepaPartyIdentification Debtor { get { return m_aDebtor; } }
		public SepaAccount DebtorAccount { get { return m_aDebtorAccount; } }
		public SepaPartyIdentification UltimateDebtor { get { return m_aUltimateDebtor; } }
		public SepaPartyIdentification Creditor { get { return m_aCreditor; } }
		public SepaAccount CreditorAccount { get { return m_aCreditorAccount; } }
		public SepaPartyIdentification UltimateCreditor { get { return m_aUltimateCreditor; } }
		public SepaFinancialInstitutionIdentification DebtorAgent { get { return m_aDebtorAgent; } }
		public SepaFinancialInstitutionIdentification CreditorAgent { get { return m_aCreditorAgent; } }

		public string PurposeCode { get; set; }

		/// <summary>Unstructured remittance information; several lines are joined by line breaks.</summary>
		public string RemittanceInformation { get; set; }

		/// <summary>Structured creditor reference, e.g. an RF reference.</summary>
		public string CreditorReferenceInformation { get; set; }

		public DateTime TransactionDateTime { get; set; }

		public string ReturnInformationReasonCode { get; set; }

		public string AdditionalTransactionInformation { get; set; }

		private readonly SepaAmount m_aInstructedAmount = new SepaAmount("InstdAmt", false);
		private readonly SepaAmount m_aTransactionAmount = new SepaAmount("TxAmt", true);
		private readonly SepaCharges m_aCharges = new SepaCharges();
		private readonly SepaPartyIdentification m_aDebtor = new SepaPartyIdentification();
		private readonly SepaAccount m_aDebtorAccount = new SepaAccount();
		private readonly SepaPartyIdentification m_aUltimateDebtor = new SepaPartyIdentification();
		private readonly SepaPartyIdentification m_aCreditor = new SepaPartyIdentification();
		private readonly SepaAccount m_aCreditorAccount = new SepaAccount();
		private readonly SepaPartyIdentification m_aUltimateCreditor = new SepaPartyIdentification();
		private readonly SepaFinancialInstitutionIdentification m_aDebtorAgent = new SepaFinancialInstitutionIdentification();
		private readonly SepaFinancialInstitutionIdentification m_aCreditorAgent = new SepaFinancialInstitutionIdentification();
	}

	/// <summary>
	/// Charges of a transaction (Chrgs).
	/// </summary>
	public class SepaCharges
	{
		public SepaAmount TotalChargesAndTaxAmount
		{
			get { return m_aTotal; }
		}

		private readonly SepaAmount m_aTotal = new SepaAmount("TtlChrgsAndTaxAmt", false);
	}
}
