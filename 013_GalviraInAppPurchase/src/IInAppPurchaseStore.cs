/*
 * Declares what an in-app purchase store offers: a product list, a receipt per product, and
 * purchase, restore, promo-code and subscription-management flows started against a form host,
 * plus a Changed event.
 */
using System;

namespace Galvira.InAppPurchase
{
public interface IInAppPurchaseStore
    {
    event EventHandler Changed;

    IInAppPurchaseProduct[] GetProducts();
    IInAppPurchaseReceipt GetReceipt(IInAppPurchaseProduct aProduct);
    void StartPurchase(Galvira.Forms.IFormHost aHost, IInAppPurchaseProduct aProduct);

    Boolean CanRestorePurchases { get; }
    void StartRestorePurchases(Galvira.Forms.IFormHost aHost);

    Boolean CanRedeemPromoCode { get; }
    void StartRedeemPromoCode(Galvira.Forms.IFormHost aHost);

    Boolean CanManageSubscriptions { get; }
    void StartManageSubscriptions(Galvira.Forms.IFormHost aHost);
    }
}
