/*
 * Holds the app-wide store and opens the purchase form only when that store reports at least one
 * product.
 */
using Galvira.Forms;
using System;

namespace Galvira.InAppPurchase
{
	public static class InAppStore
	{
		public static IInAppPurchaseStore Singleton
		{
			get { return g_aInAppPurchaseStore; }
			set { g_aInAppPurchaseStore = value; }
		}
		
		public static bool HasStore
		{
			get
			{
				if (g_aInAppPurchaseStore == null)
				{
					return false;
				}

				// Asks the store on every read; on Android the store returns null before billing
				// details load, so HasStore is false until then.
				IInAppPurchaseProduct[] vProducts = g_aInAppPurchaseStore.GetProducts();
				return vProducts != null && vProducts.Length > 0;
			}
		}

		public static void OpenStore(IFormHost aFormHost, EventHandler fnOnStoreClosed)
		{
			if (!HasStore)
			{
				return;
			}

			InAppPurchaseForm aForm = new InAppPurchaseForm(g_aInAppPurchaseStore);
			if (fnOnStoreClosed != null)
			{
				aForm.FormDestroyed += fnOnStoreClosed;
			}

			// The form is shown in Destructive mode, and fnOnStoreClosed runs when the form is
			// destroyed.
			aFormHost.ShowForm(aForm, null, FormMode.Destructive);
		}
		
		private static IInAppPurchaseStore g_aInAppPurchaseStore;
	}
}
