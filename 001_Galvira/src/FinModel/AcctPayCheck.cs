using System;
using System.Collections.Generic;
using System.Xml;

using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.AcctPayCheckState

	public enum AcctPayCheckState
	{
		Created = 0     // waiting for the signature of the account's users
	}

	/////////////////////////////////////////////////////////////////////////
	// FinModel.AcctPayCheckSplit

	/// <summary>
	/// One payment of an order that waits for approval.
	/// </summary>
	public class AcctPayCheckSplit
	{
		public string Name { get; set; }
		public string IBAN { get; set; }
		public decimal Amount { get; set; }
		public string CurrencyCode { get; set; }

		public string ListPrimaryText { get { return Name; } }
		public string ListSecondaryText { get { return IBAN; } }
		public string AmountDisplayString { get { return ModelAmount.FormatCurrency(Amount, CurrencyCode); } }
	}

	/////////////////////////////////////////////////////////////////////////
	// FinModel.AcctPayCheck

	/// <summary>
	/// An order of the account that the bank holds until enough of its users approve it; signing
	/// or rejecting it is an order of its own. It is a payment of the account (the list of
	/// payments shows it), whose amount, currency and date are the held order's.
	/// </summary>
	public class AcctPayCheck : Paymt, ISubmitOrder
	{
		private List<AcctPayCheckSplit> m_vSplits = new List<AcctPayCheckSplit>();

		public AcctPayCheck(Acct aAcct) : base(aAcct.Model)
		{
			Acct = aAcct;
			CurrencyCode = aAcct.CurrencyCode;
			ScheduledDate = SwiftDate.NullDate;
		}

		public AcctPayCheckState State { get; set; }
		public string OrderID { get; set; }
		public string OrderTypeText { get; set; }
		public string OrderPartyInfo { get; set; }
		public int OrderCount { get; set; }
		public string OrderBatchReference { get; set; }
		public string OriginatorName { get; set; }
		public string OriginatorUserID { get; set; }
		public DateTime OriginatorTimestamp { get; set; }
		public string DisplayFile { get; set; }
		public string HashText { get; set; }

		public string OriginatorTimestampString
		{
			get { return OriginatorTimestamp.ToShortDateString() + " " + OriginatorTimestamp.ToShortTimeString(); }
		}

		public AcctPayCheckSplit[] GetPayCheckSplits()
		{
			return m_vSplits.ToArray();
		}

		public override string Caption
		{
			get { return OrderTypeText ?? OrderID ?? String.Empty; }
		}

		public override PaymtType Type
		{
			get { return PaymtType.Expense; }
		}

		public override PaymtIcon Icon
		{
			get { return PaymtIcon.Order; }
		}

		public override string TypeCaption
		{
			get { return OrderTypeText; }
		}

		protected override string OnGetDefaultPaymtText()
		{
			return OrderPartyInfo;
		}

		public override int CompareTo(object aObject)
		{
			AcctPayCheck aOther = (AcctPayCheck)aObject;
			int nResult = OriginatorTimestamp.CompareTo(aOther.OriginatorTimestamp);
			return (nResult != 0) ? nResult : OID.CompareTo(aOther.OID);
		}

		#region ISubmitOrder: the signature or the rejection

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
			return State == AcctPayCheckState.Created && Acct.SupportsOrder(nOrderType);
		}

		/// <summary>
		/// Posts the signature or rejection of the held order, named by its order ID.
		/// </summary>
		public OutboxOrder SubmitOrder(Outbox aOutbox, OutboxOrderType nOrderType)
		{
			XmlDocument xmlOrder = new XmlDocument();
			XmlElement xmlData = xmlOrder.CreateElement("PayCheck");
			xmlData.SetAttribute("OrderID", OrderID ?? String.Empty);
			xmlOrder.AppendChild(xmlData);

			OutboxOrder aOrder = new OutboxOrder(Model);
			aOrder.OrderType = nOrderType;
			aOrder.OrderAcctOID = Acct.OID;
			aOrder.OrderAmount = Amount;
			aOrder.OrderText = Caption;
			aOrder.OrderData = xmlData;
			aOutbox.PostOrder(aOrder);
			return aOrder;
		}

		#endregion
	}

	/////////////////////////////////////////////////////////////////////////
	// FinModel.AcctPayChecks

	/// <summary>
	/// The orders of an account that wait for approval, as the bank reports them; they are kept
	/// while the wallet is open, not stored.
	/// </summary>
	public sealed class AcctPayChecks : ModelCollection
	{
		internal AcctPayChecks(Model aModel) : base(aModel, 8, PersistFormat.Bin)
		{
		}
	}
}
