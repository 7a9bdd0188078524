using System;
using System.Collections;

using Galvira.Sepa;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
	/// <summary>
	/// One SEPA direct debit of the same amount and purpose from each of several payers, under
	/// their mandates, sent as a multiple direct debit of the ordering account.
	/// </summary>
	public class OrderMultPayerDirDeb : ISubmitOrder
	{
		private IList m_vPayers;

		public OrderMultPayerDirDeb(IList vPayers)
		{
			m_vPayers = vPayers;
			ScheduledDate = DateTime.MinValue;
		}

		public Acct OrderingCustAcct { get; set; }
		public decimal Amount { get; set; }
		public string Purpose { get; set; }
		public string CreditorId { get; set; }
		public string InitiatorName { get; set; }
		public SepaTriState BatchBooking { get; set; }
		public DateTime ScheduledDate { get; set; }
		public int Count { get { return m_vPayers.Count; } }

		/// <summary>
		/// The debits are basic (core) direct debits.
		/// </summary>
		public string LocalInstrumentCode { get { return "CORE"; } }

		/// <summary>
		/// True if every selected object is a payer with a mandate and an IBAN.
		/// </summary>
		public static bool CanCreateOrderMultDirDeb(ModelObjectList vPayees)
		{
			if (vPayees == null || vPayees.Count == 0)
				return false;
			foreach (ModelObject aObject in vPayees) {
				Payee aPayee = aObject as Payee;
				if (aPayee == null || (aPayee.PayeeType & PayeeTypes.Payer) == 0
					|| String.IsNullOrEmpty(aPayee.MandateId) || String.IsNullOrEmpty(aPayee.IBAN))
					return false;
			}
			return true;
		}

		#region ISubmitOrder

		public string ValidateOrder(OutboxOrderType nOrderType)
		{
			return null;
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
			return OrderingCustAcct != null && OrderingCustAcct.SupportsOrder(OutboxOrderType.SepaMultDirDeb);
		}

		/// <summary>
		/// Makes a debit from each payer, joins them into a batch and posts it.
		/// </summary>
		public OutboxOrder SubmitOrder(Outbox aOutbox, OutboxOrderType nOrderType)
		{
			ModelObjectList vPaymts = new ModelObjectList(m_vPayers.Count);
			foreach (Payee aPayer in m_vPayers) {
				AcctPaymt aPaymt = new AcctPaymt(aPayer, PaymtClass.SEPA, false);
				aPaymt.Acct = OrderingCustAcct;
				aPaymt.Amount = Amount;
				aPaymt.PaymtPurpose = new SwiftTextLines(Purpose);
				aPaymt.CreditorId = CreditorId;
				aPaymt.LocalInstrumentCode = LocalInstrumentCode;
				OrderingCustAcct.Paymts.Add(aPaymt);
				vPaymts.Add(aPaymt);
			}
			AcctPaymt aMaster = OrderingCustAcct.Paymts.MakeBatch(vPaymts, PaymtClass.SEPA);
			aMaster.InitiatorName = InitiatorName;
			aMaster.BatchBooking = BatchBooking;
			aMaster.ScheduledDate = new SwiftDate(ScheduledDate);
			return new OrderSepaMultRemitt(aMaster).SubmitOrder(aOutbox, OutboxOrderType.SepaMultDirDeb);
		}

		#endregion
	}
}
