/*
 * Implements the store on Android over one process-wide Google Billing instance, which the static
 * constructor creates and connects when the manifest lists product SKUs. Each store object
 * attaches to that instance only while it has Changed subscribers. It captures the subscriber's
 * synchronization context, so billing callbacks are raised again on that context. Queries and
 * purchase starts forward to the billing instance; they do nothing or return null when no SKUs
 * were configured.
 */
using System;
using Galvira.Forms;
using Android.App;
using System.Threading;
using Galvira.AppBase;

namespace Galvira.InAppPurchase
{
    public class InAppPurchaseStoreImpl
        : IInAppPurchaseStore
        // (We need to explicitly implement IDisposable on Android to avoid XA0104.)
        , IDisposable
    {
		private const string MANIFEST_INAPPPRODUCTSKUS = "InAppProductSkus";

		static InAppPurchaseStoreImpl()
		{
			string sSKUs = App.Singleton.Manifest.GetAppParameter(MANIFEST_INAPPPRODUCTSKUS);
			if (!string.IsNullOrEmpty(sSKUs))
			{
				// The parameter is a semicolon-separated SKU list; for example, "a;b" gives two
				// SKUs.
				g_vsInAppProductSkus = sSKUs.Split(';');
				g_aGoogleBilling = new InAppPurchaseGoogleBilling(Application.Context, g_vsInAppProductSkus);
				// The connection starts once per process, when this type is first used, before any
				// instance exists.
				g_aGoogleBilling.StartConnection();
			}
		}

		public InAppPurchaseStoreImpl()
		{
		}

        public void Dispose()
        {
            // Detaches from the billing instance only while handlers remain, since removing the
            // last handler has already detached it.
            if (m_fnChanged != null)
            {
                if (g_aGoogleBilling != null)
                {
                    g_aGoogleBilling.Changed -= GoogleBilling_Changed;
                }
                m_fnChanged = null;
            }
        }

        public event EventHandler Changed
        {
            add
            {
                // The first subscriber attaches to the billing instance and fixes the UI context;
                // later subscribers share both.
                if (m_fnChanged == null && g_aGoogleBilling != null)
				{
					m_aUIContext = SynchronizationContext.Current;
                    g_aGoogleBilling.Changed += GoogleBilling_Changed;
				}
				m_fnChanged += value;
            }
            remove
            {
                m_fnChanged -= value;
                // Once the last handler is removed, the store detaches so the static billing
                // instance stops referencing this object.
                if (m_fnChanged == null && g_aGoogleBilling != null)
				{
                    g_aGoogleBilling.Changed -= GoogleBilling_Changed;
					m_aUIContext = null;
				}
            }
        }

        public IInAppPurchaseProduct[] GetProducts()
		{
			return g_aGoogleBilling?.GetProducts();
        }

		public IInAppPurchaseReceipt GetReceipt(IInAppPurchaseProduct aProduct)
		{
			// Null when no SKUs were configured or no purchase matches the SKU.
			return g_aGoogleBilling?.FindPurchase(aProduct.Sku);
		}

		public void StartPurchase(IFormHost aHost, IInAppPurchaseProduct aProduct)
		{
			// The host must be an activity host; any other host makes this cast throw.
			IFormHostActivity aActivityHost = (IFormHostActivity)aHost;
			g_aGoogleBilling?.StartPurchase(aActivityHost.Activity, aProduct.Sku);
		}

		public bool CanRestorePurchases
			=> true;

		public void StartRestorePurchases(IFormHost aHost)
		{
			// The host is not used; restoring queries purchases again, and a successful query
			// raises Changed.
			g_aGoogleBilling?.StartQueryPurchases();
		}

		public bool CanRedeemPromoCode
			=> false;

		public void StartRedeemPromoCode(IFormHost aHost)
		{
		}

		public bool CanManageSubscriptions
			=> true;

		public void StartManageSubscriptions(IFormHost aHost)
		{
			// Subscriptions are managed on the Play Store's account page rather than through the
			// billing client.
			App.Singleton.LaunchWebPage("https://play.google.com/store/account/subscriptions");
		}

		private void GoogleBilling_Changed(object sender, EventArgs e)
		{
			// When no context was captured, or this is the captured context, handlers are raised
			// directly. Otherwise Send runs them on the captured context and blocks the billing
			// thread until they finish.
			if (m_aUIContext == null || m_aUIContext == SynchronizationContext.Current)
			{
				// No context or we're already on the UI thread.
				OnChanged(e);
			}
			else
			{
				// Switch to the UI thread.
				m_aUIContext.Send(delegate(object aObject)
				{
					OnChanged((EventArgs)aObject);
				}, e);
			}
		}

		protected virtual void OnChanged(EventArgs e)
		{
			if (m_fnChanged != null)
			{
				m_fnChanged(this, e);
			}
		}

        private SynchronizationContext m_aUIContext;
        /// <summary>
        /// Backing field for the custom Changed accessors.
        /// </summary>
        private event EventHandler m_fnChanged;
		private static string[] g_vsInAppProductSkus;
		private static InAppPurchaseGoogleBilling g_aGoogleBilling;
    }
}
