using System;
using System.Collections.Generic;

using Galvira.Sepa;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
	/// <summary>
	/// The simple remittance of the Shiny forms: ordering account, payee, IBAN, amount and
	/// purpose. It goes to the bank as a SEPA remittance of the ordering account.
	/// </summary>
	public class OrderShinyRemitt : ISubmitOrder
	{
		public OrderShinyRemitt()
		{
			m_aPayeeIBAN = new SepaIBAN(null);
		}

		/// <summary>
		/// Takes payee, IBAN, amount and purpose of a payee, payment or grabbed payment.
		/// </summary>
		public OrderShinyRemitt(IPaymtTemplate aTemplate) : this()
		{
			m_aOrderingCustAcct = aTemplate.Acct;
			m_sPayeeName = aTemplate.Name;
			m_aPayeeIBAN = SepaIBAN.TryCapture(aTemplate.IBAN);
			m_dAmount = aTemplate.Amount;
			if (aTemplate.PaymtPurpose != null)
				m_sPurpose = aTemplate.PaymtPurpose.Join(" ");
		}

		public Acct OrderingCustAcct
		{
			get { return m_aOrderingCustAcct; }
			set { m_aOrderingCustAcct = value; }
		}

		public string PayeeName
		{
			get { return m_sPayeeName; }
			set { m_sPayeeName = Model.Trim(value); }
		}

		public SepaIBAN PayeeIBAN
		{
			get { return m_aPayeeIBAN; }
			set { m_aPayeeIBAN = value ?? new SepaIBAN(null); }
		}

		public decimal Amount
		{
			get { return m_dAmount; }
			set { m_dAmount = value; }
		}

		public string Purpose
		{
			get { return m_sPurpose; }
			set { m_sPurpose = Model.Trim(value); }
		}

		/// <summary>
		/// The accounts that can send a Shiny remittance.
		/// </summary>
		public static Acct[] GetOrderAccts(Accts vAccts)
		{
			return vAccts.GetAccts(AcctTypes.Bank, true, false, OutboxOrderType.SepaSingRemitt);
		}

		/// <summary>
		/// The given account if it can send the remittance, else the first that can; null if none.
		/// </summary>
		public static Acct ChooseDefaultOrderAcct(Accts vAccts, Acct aCurrentAcct)
		{
			return vAccts.ChooseDefaultOrderAcct(OutboxOrderType.SepaSingRemitt, aCurrentAcct);
		}

		/// <summary>
		/// The SEPA remittance this order stands for.
		/// </summary>
		public AcctPaymt CreatePaymt()
		{
			AcctPaymt aPaymt = new AcctPaymt(m_aOrderingCustAcct, true);
			aPaymt.Class = PaymtClass.SEPA;
			aPaymt.CurrencyCode = "EUR";
			aPaymt.PayeePayerName = m_sPayeeName;
			aPaymt.PayeePayerAcctNo = m_aPayeeIBAN.IBAN;
			aPaymt.Amount = m_dAmount;
			aPaymt.PaymtPurpose = new SwiftTextLines(m_sPurpose, "\n");
			return aPaymt;
		}

		#region ISubmitOrder

		public string ValidateOrder(OutboxOrderType nOrderType)
		{
			if (m_aOrderingCustAcct == null)
				return Txt.Get("OrderShinyRemitt_ErrorNoAcct");
			return CreatePaymt().ValidateOrder(OutboxOrderType.SepaSingRemitt);
		}

		public bool CanSaveOrder(OutboxOrderType nOrderType)
		{
			return false;
		}

		public void SaveOrder(OutboxOrderType nOrderType)
		{
		}

		public bool CanSubmitOrder(OutboxOrderType nOrderType)
		{
			return m_aOrderingCustAcct != null && m_aOrderingCustAcct.SupportsOrder(OutboxOrderType.SepaSingRemitt);
		}

		public OutboxOrder SubmitOrder(Outbox aOutbox, OutboxOrderType nOrderType)
		{
			return CreatePaymt().SubmitOrder(aOutbox, OutboxOrderType.SepaSingRemitt);
		}

		#endregion

		private Acct m_aOrderingCustAcct;
		private string m_sPayeeName;
		private SepaIBAN m_aPayeeIBAN;
		private decimal m_dAmount;
		private string m_sPurpose;
	}
}
