using System;
using System.Collections.Generic;

namespace Galvira.Sepa
{
	/// <summary>
	/// The message in a <see cref="SepaDocument"/>: a payment initiation (pain) or a bank to
	/// customer message (camt).
	/// </summary>
	public abstract class SepaMessage
	{
		protected SepaMessage(string sTagName)
		{
			m_sTagName = sTagName;
		}

		/// <summary>The root element of the message, e.g. "CstmrCdtTrfInitn".</summary>
		internal string TagName
		{
			get { return m_sTagName; }
		}

		/// <summary>Message identification (GrpHdr/MsgId).</summary>
		public string MessageIdentification { get; set; }

		private readonly string m_sTagName;
	}

	// ----------------------------------------------------------------------------------------
	// pain.001 / pain.008 payment initiation

	/// <summary>
	/// A customer payment initiation (pain.001 credit transfers, pain.008 direct debits): group
	/// header and payment informations.
	/// </summary>
	public abstract class SepaPaymentInitiation : SepaMessage
	{
		protected SepaPaymentInitiation(string sTagName)
			: base(sTagName)
		{
		}

		public SepaPartyIdentification InitiatingParty
		{
			get { return m_aInitiatingParty; }
		}

		public SepaPaymentInformations PaymentInformations
		{
			get { return m_vPaymentInformations; }
		}

		public int NumberOfTransactions
		{
			get {
				int nCount = 0;
				foreach (SepaPaymentInformation aPmtInf in m_vPaymentInformations) nCount += aPmtInf.NumberOfTransactions;
				return nCount;
			}
		}

		/// <summary>The sum of all transaction amounts.</summary>
		public decimal ControlSum
		{
			get {
				decimal dSum = 0;
				foreach (SepaPaymentInformation aPmtInf in m_vPaymentInformations) dSum += aPmtInf.ControlSum;
				return dSum;
			}
		}

		/// <summary>A new payment information of this message's kind; it is not added yet.</summary>
		public abstract SepaPaymentInformation NewPaymentInformation();

		private readonly SepaPartyIdentification m_aInitiatingParty = new SepaPartyIdentification();
		private readonly SepaPaymentInformations m_vPaymentInformations = new SepaPaymentInformations();
	}

	public class SepaCreditTransferPaymentInitiation : SepaPaymentInitiation
	{
		public SepaCreditTransferPaymentInitiation()
			: base("CstmrCdtTrfInitn")
		{
		}

		public override SepaPaymentInformation NewPaymentInformation()
		{
			return new SepaCreditTransferPaymentInformation();
		}
	}

	public class SepaDirectDebitPaymentInitiation : SepaPaymentInitiation
	{
		public SepaDirectDebitPaymentInitiation()
			: base("CstmrDrctDbtInitn")
		{
		}

		public override SepaPaymentInformation NewPaymentInformation()
		{
			return new SepaDirectDebitPaymentInformation();
		}
	}

	public class SepaPaymentInformations : List<SepaPaymentInformation>
	{
	}

	/// <summary>
	/// A payment information (PmtInf): the transactions from or to one account on one date.
	/// </summary>
	public abstract class SepaPaymentInformation
	{
		public string PaymentInformationIdentification { get; set; }

		public SepaTriState BatchBooking { get; set; }

		public abstract SepaMessageType MessageType { get; }

		public List<SepaTransactionInformation> TransactionInformations
		{
			get { return m_vTransactionInformations; }
		}

		public int NumberOfTransactions
		{
			get { return m_vTransactionInformations.Count; }
		}

		public decimal ControlSum
		{
			get {
				decimal dSum = 0;
				foreach (SepaTransactionInformation aTxInf in m_vTransactionInformations) dSum += aTxInf.Amount;
				return dSum;
			}
		}

		/// <summary>A new transaction of this payment information's kind; it is not added yet.</summary>
		public abstract SepaTransactionInformation NewTransactionInformation();

		private readonly List<SepaTransactionInformation> m_vTransactionInformations = new List<SepaTransactionInformation>();
	}

	/// <summary>
	/// A credit transfer payment information: the debtor, his account and the execution date.
	/// </summary>
	public class SepaCreditTransferPaymentInformation : SepaPaymentInformation
	{
		public override SepaMessageType MessageType
		{
			get { return SepaMessageType.CreditTransfer; }
		}

		public DateTime RequestedExecutionDate { get; set; }

		public SepaPartyIdentification Debtor { get; } = new SepaPartyIdentification();

		public SepaIBAN DebtorAccountIBAN { get; set; } = SepaIBAN.NullIBAN;

		public string DebtorAccountCurrency { get; set; }

		public SepaBIC DebtorAgentBIC { get; set; } = SepaBIC.NullBIC;

		public override SepaTransactionInformation NewTransactionInformation()
		{
			return new SepaCreditTransferTransactionInformation();
		}
	}

	/// <summary>
	/// A direct debit payment information: the creditor, his account, the collection date, the
	/// local instrument (CORE, COR1, B2B) and the sequence type (FRST, RCUR, OOFF, FNAL).
	/// </summary>
	public class SepaDirectDebitPaymentInformation : SepaPaymentInformation
	{
		public override SepaMessageType MessageType
		{
			get { return SepaMessageType.DirectDebit; }
		}

		public DateTime RequestedCollectionDate { get; set; }

		public SepaPartyIdentification Creditor { get; } = new SepaPartyIdentification();

		public SepaIBAN CreditorAccountIBAN { get; set; } = SepaIBAN.NullIBAN;

		public string CreditorAccountCurrency { get; set; }

		public SepaBIC CreditorAgentBIC { get; set; } = SepaBIC.NullBIC;

		public string CreditorSchemeIdentification { get; set; }

		public string LocalInstrumentCode { get; set; }

		public string SequenceType { get; set; }

		public override SepaTransactionInformation NewTransactionInformation()
		{
			return new SepaDirectDebitTransactionInformation();
		}
	}

	/// <summary>
	/// One transaction of a payment information: amount, references and remittance information.
	/// </summary>
	public abstract class SepaTransactionInformation
	{
		public decimal Amount { get; set; }

		public string AmountCurrency { get; set; }

		public string EndToEndId { get; set; }

		public string PurposeCode { get; set; }

		public string RemittanceInformation { get; set; }
	}

	/// <summary>
	/// A credit transfer transaction (CdtTrfTxInf): the creditor and his account.
	/// </summary>
	public class SepaCreditTransferTransactionInformation : SepaTransactionInformation
	{
		public SepaPartyIdentification Creditor { get; } = new SepaPartyIdentification();

		public SepaIBAN CreditorAccountIBAN { get; set; } = SepaIBAN.NullIBAN;

		public SepaBIC CreditorAgentBIC { get; set; } = SepaBIC.NullBIC;
	}

	/// <summary>
	/// A direct debit transaction (DrctDbtTxInf): the debtor, his account and the mandate.
	/// </summary>
	public class SepaDirectDebitTransactionInformation : SepaTransactionInformation
	{
		public SepaPartyIdentification Debtor { get; } = new SepaPartyIdentification();

		public SepaIBAN DebtorAccountIBAN { get; set; } = SepaIBAN.NullIBAN;

		public SepaBIC DebtorAgentBIC { get; set; } = SepaBIC.NullBIC;

		public string MandateIdentification { get; set; }

		public DateTime MandateDateOfSignature { get; set; }

		public string CreditorSchemeIdentification { get; set; }
	}

	// ----------------------------------------------------------------------------------------
	// camt.052 / camt.053 bank to customer messages

	/// <summary>
	/// A bank to customer message (camt.052 account report, camt.053 statement) with its
	/// statements.
	/// </summary>
	public abstract class SepaBankToCustomerMessage : SepaMessage
	{
		protected SepaBankToCustomerMessage(string sTagName, string sStatementTagName)
			: base(sTagName)
		{
			m_sStatementTagName = sStatementTagName;
		}

		public List<SepaStatement> Statements
		{
			get { return m_vStatements; }
		}

		/// <summary>The first statement; an empty message gets a new one.</summary>
		public SepaStatement Statement
		{
			get {
				if (m_vStatements.Count == 0) {
					m_vStatements.Add(new SepaStatement(m_sStatementTagName));
				}
				return m_vStatements[0];
			}
		}

		private readonly string m_sStatementTagName;
		private readonly List<SepaStatement> m_vStatements = new List<SepaStatement>();
	}

	/// <summary>camt.052: reports (Rpt) of booked and pending entries.</summary>
	public class SepaBankToCustomerAccountReport : SepaBankToCustomerMessage
	{
		public SepaBankToCustomerAccountReport(string sTagName)
			: base(sTagName, "Rpt")
		{
		}
	}

	/// <summary>camt.053: statements (Stmt) of booked entries.</summary>
	public class SepaBankToCustomerStatement : SepaBankToCustomerMessage
	{
		public SepaBankToCustomerStatement(string sTagName)
			: base(sTagName, "Stmt")
		{
		}
	}
}
