using System;

namespace Galvira.Sepa
{
	/// <summary>
	/// Credit or debit (camt CdtDbtInd). The code is spelled several ways; the values of one kind
	/// are equal.
	/// </summary>
	public enum SepaCreditDebitIndicator
	{
		CRDT = 0,
		Crdt = 0,
		Credit = 0,
		CreditTransaction = 0,
		DBIT = 1,
		Dbit = 1,
		Debit = 1,
		DebitTransaction = 1
	}

	/// <summary>
	/// An amount without sign, its currency and, where the element has one, its credit/debit
	/// indicator.
	/// </summary>
	public class SepaAmount
	{
		/// <param name="sTagName">the XML element of the amount, e.g. "Amt" or "InstdAmt"</param>
		/// <param name="fCreditDebit">whether the element has a credit/debit indicator</param>
		/// <remarks>Both only describe the amount; <see cref="SepaDocument"/> names the elements.</remarks>
		public SepaAmount(string sTagName, bool fCreditDebit)
		{
		}

		/// <summary>True when an amount or currency has been set.</summary>
		internal bool IsSet
		{
			get { return m_dAmount != 0 || m_sCurrency != null; }
		}

		public decimal Amount
		{
			get { return m_dAmount; }
			set { m_dAmount = value; }
		}

		public string Currency
		{
			get { return m_sCurrency; }
			set { m_sCurrency = value; }
		}

		public SepaCreditDebitIndicator CreditDebitIndicator
		{
			get { return m_nCreditDebitIndicator; }
			set { m_nCreditDebitIndicator = value; }
		}

		public bool IsDebit
		{
			get { return m_nCreditDebitIndicator == SepaCreditDebitIndicator.DBIT; }
		}

		/// <summary>The signed amount: negative for a debit.</summary>
		public decimal Value
		{
			get { return IsDebit ? -m_dAmount : m_dAmount; }
		}

		/// <summary>Sets amount and indicator from a signed amount.</summary>
		public void SetValue(decimal dValue)
		{
			m_dAmount = Math.Abs(dValue);
			m_nCreditDebitIndicator = (dValue < 0) ? SepaCreditDebitIndicator.DBIT : SepaCreditDebitIndicator.CRDT;
		}

		private decimal m_dAmount;
		private string m_sCurrency;
		private SepaCreditDebitIndicator m_nCreditDebitIndicator;
	}
}
