using System;
using Galvira.Swift;

namespace Galvira.FinTS
{
    /// <summary>
    /// Builds orders that reject direct debit indications using HKDSW.
    /// </summary>
    public class FinSepaDirectDebitRejectBuilder : FinOrderBuilder
    {
        #region Data members

        /// <summary>
        /// Reject reason codes must be exactly four characters long; Build enforces that length.
        /// </summary>
        public const string REASON_MD01 = "MD01"; // no mandate
        public const string REASON_MD06 = "MD06"; // refund requested by customer
        #endregion
        #region Constructor

        public FinSepaDirectDebitRejectBuilder(FinContact aContact)
            : base(aContact, FinAcctTypeClass.Giro)
        {
            FinOrderSegmentInfo[] vaInfos = new FinOrderSegmentInfo[] {
				new FinOrderSegmentInfo(FinSegName.HKDSW, FinSegName.HIDSWS, 1, 300, true) };

            Init(vaInfos);
        }
        #endregion
        #region New order method

        /// <summary>
        /// Build a reject order. 
        /// </summary>
        /// <param name="aDirDebInd">direct debit indication identified the contents of the request.
        /// Usually your application uses the 
        /// FinSepaDirectDebitIndication.OrderID value retrieved by a previous call to FinSepaDirectDebitIndicationListBuilder.Build followed by 
        /// FinSepaDirectDebitIndicationList.Execute.</param>
        /// <param name="sReason">an optional FinSepaDirectDebitRejectBuilder.REASON_XXXX constant that specifies the 
        /// reason for rejecting the direct debit indication; can be null if the bank does not provide any choice in this regard.</param>
        /// <returns></returns>
        public FinOrder Build(FinSepaDirectDebitIndication aDirDebInd, string sReason)
        {
            // Only the fields that are set are copied into the request, so an indication with just
            // an order ID still gives a valid minimal request.
            if (aDirDebInd == null)
                throw new ArgumentNullException();

            if (sReason != null && sReason.Length != 4)
                throw new ArgumentException();

            FinSegment aSegment = BuildOrderSegment();
            
            if (aDirDebInd.CustAcct != null)
                aSegment.SetIntlAccount((int)FinSepaDirectDebitRejectSegment.CustomerAcct, 1, aDirDebInd.CustAcct, SepaDomesticAcctAllowed);

			// Entry time is written only together with an entry date, since both share one element
			// group.
			if (!aDirDebInd.EntryDate.IsNull)
			{
				aSegment.SetDateElement((int)FinSepaDirectDebitRejectSegment.EntryDate, 1, aDirDebInd.EntryDate);
				if (!aDirDebInd.EntryTime.IsNull)
					aSegment.SetTimeElement((int)FinSepaDirectDebitRejectSegment.EntryDate, 2, aDirDebInd.EntryTime);
			}

			if (!aDirDebInd.Amount.IsNull)
				aSegment.SetAmount((int)FinSepaDirectDebitRejectSegment.Amt, 1, aDirDebInd.Amount);

			if (aDirDebInd.CreditorAcct != null)
				aSegment.SetIntlAccount((int)FinSepaDirectDebitRejectSegment.CreditorAcct, 1, aDirDebInd.CreditorAcct, SepaDomesticAcctAllowed);

			if (!string.IsNullOrEmpty(aDirDebInd.CreditorName))
				aSegment.SetStringElement((int)FinSepaDirectDebitRejectSegment.CreditorName, 1, aDirDebInd.CreditorName);

			if (!aDirDebInd.ZkaCodes.IsEmpty())
				aSegment.SetStringElement((int)FinSepaDirectDebitRejectSegment.CreditorTransactionCodes, 1, aDirDebInd.ZkaCodes.ToString());

			if (!string.IsNullOrEmpty(aDirDebInd.EndToEndId))
				aSegment.SetStringElement((int)FinSepaDirectDebitRejectSegment.EndToEndId, 1, aDirDebInd.EndToEndId);

			if (!string.IsNullOrEmpty(aDirDebInd.MandateId))
				aSegment.SetStringElement((int)FinSepaDirectDebitRejectSegment.MandateId, 1, aDirDebInd.MandateId);

			if (!string.IsNullOrEmpty(aDirDebInd.CreditorId))
				aSegment.SetStringElement((int)FinSepaDirectDebitRejectSegment.CreditorId, 1, aDirDebInd.CreditorId);

			// The reason is written only when given, since it is optional for banks that offer no
			// choice.
			if (sReason != null)
				aSegment.SetStringElement((int)FinSepaDirectDebitRejectSegment.RejectReason, 1, sReason);

			if (!string.IsNullOrEmpty(aDirDebInd.PaymtPurpose))
				aSegment.SetStringElement((int)FinSepaDirectDebitRejectSegment.PaymtPurpose, 1, aDirDebInd.PaymtPurpose);

			if (!string.IsNullOrEmpty(aDirDebInd.OrderID))
				aSegment.SetStringElement((int)FinSepaDirectDebitRejectSegment.InternalOrderID, 1, aDirDebInd.OrderID);

            FinOrder aOrder = new FinOrder(aSegment, "FinOrder");
            return aOrder;
        }

        /// <summary>
        /// Build a reject order for the direct debit indication with the given order ID.
        /// </summary>
		public FinOrder Build(string sOrderID, string sReason)
		{
			if (sOrderID == null)
				throw new ArgumentNullException();

			// The order ID goes through the same length limit as
			// FinSepaDirectDebitIndication.OrderID. An empty ID is rejected here as well, although
			// the other overload would leave it out.
			if (sOrderID.Length == 0 || sOrderID.Length > (int)FinMaxLen.InternalOrderID)
				throw new ArgumentException();

			// Builds a minimal indication that carries only the order ID, then reuses the full
			// overload.
			FinSepaDirectDebitIndication aDirDebInd = new FinSepaDirectDebitIndication();
			aDirDebInd.OrderID = sOrderID;

			return Build(aDirDebInd, sReason);
		}
        #endregion
        #region Builder specific properties

        /// <summary>
        /// Specifies whether the bank rertrieves order data or not.
        /// </summary>
        public bool OrderDataRequired
        {
            get { return GetBoolParameter(1); }
        }

        public Swift.SwiftAmt PriceForReject
        {
            get { return GetAmountParameter(2); }
        }
        #endregion
    }
}
