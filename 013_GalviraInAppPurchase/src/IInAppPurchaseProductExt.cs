/*
 * Builds the caption for a product's purchase button. Monthly and yearly subscriptions use
 * localized format strings that take the price and currency, and every other type shows the price
 * with two decimals followed by the currency code.
 */
namespace Galvira.InAppPurchase
{
	public static class IInAppPurchaseProductExt
	{
		public static string GetPurchaseButtonText(this IInAppPurchaseProduct aProduct)
		{
			string sText;
			switch (aProduct.ProductType)
			{
				case InAppPurchaseProductType.Monthly:
					sText = Txt.Format("IInAppPurchaseProduct_PurchaseButtonText_Monthly", aProduct.Price, aProduct.CurrencyCode);
					break;

				case InAppPurchaseProductType.Yearly:
					sText = Txt.Format("IInAppPurchaseProduct_PurchaseButtonText_Yearly", aProduct.Price, aProduct.CurrencyCode);
					break;

				default:
					sText = aProduct.Price.ToString("N2") + " " + aProduct.CurrencyCode;
					break;
			}

			return sText;
		}
	}
}
