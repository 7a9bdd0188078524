/*
 * Read-only purchase receipt: product identifier, subscription state, expiry date, a validity flag
 * and the status text to display.
 */
using System;

namespace Galvira.InAppPurchase
{
    public interface IInAppPurchaseReceipt
    {
        string Sku { get; }

		InAppSubscriptionState SubscriptionState { get; }

		DateTime ExpirationDate { get; }

		bool IsValid { get; }

		string PurchaseStatusText { get; }
    }
}
