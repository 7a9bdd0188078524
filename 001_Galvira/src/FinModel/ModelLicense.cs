using System;
using Galvira.AppBase;
using Galvira.InAppPurchase;
using Galvira.Util;
using Txt = Galvira.Util.Txt;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.ModelLicense

	/// <summary>
	/// The licence of the app. The app sets its own licence check as Singleton at start; the
	/// purchases that unlock editions are in InAppPurchases.
	/// </summary>
	public abstract class ModelLicense
	{
		protected ModelLicense()
		{
		}

		public static ModelLicense Singleton
		{
			get { return g_aSingleton; }
			set { g_aSingleton = value; }
		}

		/// <summary>
		/// Whether online banking is licensed.
		/// </summary>
		public abstract bool HasBanking { get; }

		/// <summary>
		/// Tells in the docket of a script why online banking is not available.
		/// </summary>
		public abstract void AppendNoBankingDocketMessages(OnlineScript aScript);

		public bool HasEBICS
		{
			get { return InAppPurchases.HasEBICS; }
		}

		/// <summary>
		/// The note on the Starter edition (one bank code), or null once a purchase lifts it.
		/// </summary>
		public string StarterInfoText
		{
			get {
				if (InAppPurchases.HasMultiBank || InAppPurchases.HasBusiness)
					return null;
				string sBankCode = InAppPurchases.StarterBankCode;
				return String.IsNullOrEmpty(sBankCode)
					? Txt.Get("Model_StarterWithoutBankCode")
					: Txt.Format("Model_StarterWithBankCode", sBankCode);
			}
		}

		/// <summary>
		/// Adds the note on the Starter edition to the model's notifications, or removes it once a
		/// purchase lifts it.
		/// </summary>
		public void ProduceNotifications(Model aModel)
		{
			ModelNotifications vNotifications = aModel.Notifications;
			vNotifications.RemoveByKey(STARTERNOTIFICATIONKEY);
			string sText = StarterInfoText;
			if (sText != null)
				vNotifications.Add(new ModelNotification(STARTERNOTIFICATIONKEY, ModelNotificationSeverity.Info, sText, ModelNotificationAction.OpenStore));
		}

		/// <summary>
		/// Card reader support needs no unlocking in this edition.
		/// </summary>
		public void UnlockRSCT()
		{
		}

		private const string STARTERNOTIFICATIONKEY = "ModelLicense_Starter";
		private static ModelLicense g_aSingleton;
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.InAppPurchases

	/// <summary>
	/// What the user has bought. Each edition is unlocked only by a valid receipt of the app
	/// store for its product; without store or receipt, nothing is unlocked. Without the
	/// multi-bank purchase the Starter edition allows a single bank code, StarterBankCode, which
	/// the first contact that connects fixes (see OnlineScript.Connect).
	/// </summary>
	public static class InAppPurchases
	{
		public const string PRODUCT_MULTIBANK = "multibank";
		public const string PRODUCT_BUSINESS = "business";
		public const string PRODUCT_EBICS = "ebics";

		public static bool HasMultiBank
		{
			get { return _HasValidReceipt(PRODUCT_MULTIBANK); }
		}

		public static bool HasBusiness
		{
			get { return _HasValidReceipt(PRODUCT_BUSINESS); }
		}

		public static bool HasEBICS
		{
			get { return _HasValidReceipt(PRODUCT_EBICS); }
		}

		/// <summary>
		/// The one bank code of the Starter edition, kept in the device's settings; null until
		/// the first contact connects.
		/// </summary>
		public static string StarterBankCode
		{
			get { return App.Singleton.Settings.GetValue(STARTERBANKCODEKEY); }
			set {
				App.Singleton.Settings.SetValue(STARTERBANKCODEKEY, value);
				App.Singleton.Settings.Flush();
			}
		}

		/// <summary>
		/// A product is bought when the store has a valid receipt for a product id that ends in
		/// the product's name (ids may carry the package as prefix).
		/// </summary>
		private static bool _HasValidReceipt(string sProduct)
		{
			IInAppPurchaseStore aStore = InAppStore.Singleton;
			if (aStore == null)
				return false;
			IInAppPurchaseProduct[] vProducts = aStore.GetProducts();
			if (vProducts == null)
				return false;
			foreach (IInAppPurchaseProduct aProduct in vProducts) {
				if (aProduct.Sku == null || !aProduct.Sku.EndsWith(sProduct, StringComparison.OrdinalIgnoreCase))
					continue;
				IInAppPurchaseReceipt aReceipt = aStore.GetReceipt(aProduct);
				if (aReceipt != null && aReceipt.GetIsValid())
					return true;
			}
			return false;
		}

		private const string STARTERBANKCODEKEY = "InAppPurchases_StarterBankCode";
	}
}
