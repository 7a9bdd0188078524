/*
 * Derives a receipt's display text and its validity from its subscription state; the receipt class
 * exposes both through these extensions.
 */
using System;

namespace Galvira.InAppPurchase
{
	public static class IInAppPurchaseReceiptExt
	{
		public static string GetPurchaseStatusText(this IInAppPurchaseReceipt aReceipt)
		{
			DateTime tExpirationDate = aReceipt.ExpirationDate;
			// States without a case, such as None and Unpurchased, fall through and return this
			// empty string.
			string sMessage = string.Empty;
			switch (aReceipt.SubscriptionState)
			{
				case InAppSubscriptionState.Valid:
					// The expiry date is the only format argument, so the resource string decides
					// how the date is rendered.
					sMessage = Txt.Format("IInAppPurchaseReceipt_PurchaseStatusText_Valid", tExpirationDate);
					break;

				case InAppSubscriptionState.ValidExpiringSoon:
					sMessage = Txt.Format("IInAppPurchaseReceipt_PurchaseStatusText_ValidExpiringSoon", tExpirationDate);
					break;

				case InAppSubscriptionState.ExpiredGracePeriod:
					sMessage = Txt.Format("IInAppPurchaseReceipt_PurchaseStatusText_ExpiredGracePeriod", tExpirationDate);
					break;

				case InAppSubscriptionState.Expired:
					sMessage = Txt.Format("IInAppPurchaseReceipt_PurchaseStatusText_Expired", tExpirationDate);
					break;
			}
			return sMessage;
		}

		/// <summary>
		/// The grace period still counts as valid; Expired, Unpurchased, None and any other state
		/// give false.
		/// </summary>
		public static bool GetIsValid(this IInAppPurchaseReceipt aReceipt)
			=> aReceipt.SubscriptionState == InAppSubscriptionState.Valid
			|| aReceipt.SubscriptionState == InAppSubscriptionState.ValidExpiringSoon
			|| aReceipt.SubscriptionState == InAppSubscriptionState.ExpiredGracePeriod;
	}
}
