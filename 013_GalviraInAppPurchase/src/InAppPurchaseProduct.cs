/*
 * Immutable product built from store data. Visibility is fixed to true, and the button caption is
 * computed on each read from the type, price and currency through the shared extension.
 */
namespace Galvira.InAppPurchase
{
	public class InAppPurchaseProduct
		:	IInAppPurchaseProduct
	{
		public InAppPurchaseProduct(string sSku, string sTitle, string sDescription, InAppPurchaseProductType nProductType, decimal nPrice, string sCurrency)
    	{
			m_sSku = sSku;
			m_sTitle = sTitle;
			m_sDescription = sDescription;
			m_nProductType = nProductType;
			m_nPrice = nPrice;
			m_sCurrencyCode = sCurrency;
    	}

		public string Sku
			=> m_sSku;

		public string Title
			=> m_sTitle;

		public string Description
			=> m_sDescription;

		public InAppPurchaseProductType ProductType
			=> m_nProductType;

		public decimal Price
			=> m_nPrice;

		public string CurrencyCode
			=> m_sCurrencyCode;

		/// <summary>
		/// Every product built here is shown, though the form still reads Visible on each refresh.
		/// </summary>
		public bool Visible
			=> true;

		public string PurchaseButtonText
			=> this.GetPurchaseButtonText();

		private string m_sSku;
		private string m_sTitle;
		private string m_sDescription;
		private InAppPurchaseProductType m_nProductType;
		private decimal m_nPrice;
		private string m_sCurrencyCode;
	}
}
