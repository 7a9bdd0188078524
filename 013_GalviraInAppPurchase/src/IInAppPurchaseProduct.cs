/*
 * Read-only product description that the store form displays: identifier, texts, billing type,
 * price and currency, visibility and button caption.
 */
namespace Galvira.InAppPurchase
{
    public interface IInAppPurchaseProduct
    {
		string Sku { get; }

        string Title { get; }

		string Description { get; }

		InAppPurchaseProductType ProductType { get; }

		decimal Price { get; }

		string CurrencyCode { get; }

        bool Visible { get; }

		string PurchaseButtonText { get; }
    }
}
