/*
 * Immutable receipt that holds the SKU, subscription state and expiry date; validity and status
 * text are computed from the state on each read through the receipt extensions.
 */
using System;

namespace Galvira.InAppPurchase
{
	public class InAppPurchaseReceipt
		:	IInAppPurchaseReceipt
	{
		public InAppPurchaseReceipt(string sSku, InAppSubscriptionState nSubscriptionState, DateTime tExpirationDate)
		{
			m_sSku = sSku;
			m_nSubscriptionState = nSubscriptionState;
			m_tExpirationDate = tExpirationDate;
		}

		public string Sku
			=> m_sSku;

		public InAppSubscriptionState SubscriptionState
			=> m_nSubscriptionState;

		/// <summary>
		/// MinValue when the purchase is unpurchased, expired or has no known expiry.
		/// </summary>
		public DateTime ExpirationDate
			=> m_tExpirationDate;

		public bool IsValid
			=> this.GetIsValid();

		public string PurchaseStatusText
			=> this.GetPurchaseStatusText();

		private string m_sSku;
		private InAppSubscriptionState m_nSubscriptionState;
		private DateTime m_tExpirationDate;
	}
}
