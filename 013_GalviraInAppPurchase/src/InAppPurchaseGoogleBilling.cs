/*
 * Wraps the Google Play Billing client for subscriptions and drives a small state machine through
 * its asynchronous callbacks. StartConnection moves the state from Null to Initializing. A
 * successful setup queries SKU details for the configured SKUs; when they arrive, the state
 * becomes Ready, Changed is raised and a purchase query starts. Each successful purchase result,
 * whether from that query or from a purchase flow, replaces the cached purchase list, acknowledges
 * purchased items not yet acknowledged and raises Changed. GetProducts and FindPurchase turn the
 * cached details and purchases into product and receipt objects, deriving state and expiry from
 * the purchase data.
 */
using Android.Content;
using Android.BillingClient.Api;
using Android.App;
using Galvira.Json;
using Java.Lang;
using Galvira.AppBase;
using System;
using System.Collections.Generic;

namespace Galvira.InAppPurchase
{
	public class InAppPurchaseGoogleBilling
		:	Java.Lang.Object
		,	IBillingClientStateListener
		,	IPurchasesUpdatedListener
		,	ISkuDetailsResponseListener
		,	IPurchasesResponseListener
		,	IAcknowledgePurchaseResponseListener
	{
		/// <summary>
		/// Registers this object as the purchases-updated listener; the connection starts only when
		/// StartConnection is called.
		/// </summary>
		public InAppPurchaseGoogleBilling(Context aContext, string[] vsSkus)
		{
			m_vsSkus = vsSkus;

			BillingClient.Builder aBuilder = BillingClient.NewBuilder(aContext);
			aBuilder.SetListener(this);
			// Pending purchases are not in the Purchased state, so they show as Unpurchased and
			// are not acknowledged.
			aBuilder.EnablePendingPurchases();
			m_aBillingClient = aBuilder.Build();
		}

		public event EventHandler Changed;

		public GoogleBillingState State
		{
			get { return m_nState; }
		}

		public bool StartConnection()
		{
			// Only an instance still in Null connects; in any other state, including
			// ServiceNotAvailable, this returns false.
			if (State != GoogleBillingState.Null)
			{
				return false;
			}

			m_nState = GoogleBillingState.Initializing;
			m_aBillingClient.StartConnection(this);
			return true;
		}

		public bool EndConnection()
		{
			// Works only in Ready; if a query or an acknowledgement is pending, this returns
			// false.
			if (State != GoogleBillingState.Ready)
			{
				return false;
			}

			m_nState = GoogleBillingState.Null;
			m_aBillingClient.EndConnection();
			return true;
		}

		public bool StartQueryPurchases()
		{
			if (State != GoogleBillingState.Ready)
			{
				return false;
			}

			// The busy state blocks other Ready-only calls until OnQueryPurchasesResponse sets
			// Ready again, which it does even on error.
			m_nState = GoogleBillingState.PendingQueryPurchases;
			// Only subscription purchases are queried, matching the Subs type used for the
			// SKU-details query.
			m_aBillingClient.QueryPurchasesAsync(BillingClient.SkuType.Subs, this);

			return true;
		}
	
		public bool StartPurchase(Activity aActivity, string sSku)
		{
			// BillingFlowParams takes a SkuDetails object, so the SKU must be among the details
			// already loaded.
			if (State != GoogleBillingState.Ready || m_vSkuDetails == null)
			{
				return false;
			}

			SkuDetails aSkuDetails = _FindSkuDetails(sSku);
			if (aSkuDetails == null)
			{
				return false;
			}

			BillingFlowParams.Builder aBuilder = BillingFlowParams.NewBuilder();
			aBuilder.SetSkuDetails(aSkuDetails);
			BillingFlowParams aFlowParams = aBuilder.Build();

			// Ok means only that the flow launched; the purchase outcome arrives later through
			// OnPurchasesUpdated.
			BillingResult aBillingResult = m_aBillingClient.LaunchBillingFlow(aActivity, aFlowParams);
			if (aBillingResult.ResponseCode == BillingResponseCode.Ok)
			{
				return true;
			}
			else
			{
				App.Singleton.Logging.Message(aBillingResult.DebugMessage);
			}

			return false;
		}

		public IInAppPurchaseProduct[] GetProducts()
		{
			// Null until SKU details have loaded; InAppStore treats both null and empty as having
			// no store.
			if (m_vSkuDetails == null)
			{
				return null;
			}

			// New product objects are built on every call.
			int nCount = m_vSkuDetails.Count;
			IInAppPurchaseProduct[] vProducts = new IInAppPurchaseProduct[nCount];
			for (int i = 0; i < nCount; i++)
			{
				vProducts[i] = _ConvertSkuDetails(m_vSkuDetails[i]);
			}

			return vProducts;
		}

		public IInAppPurchaseReceipt FindPurchase(string sSku)
		{
			// Returns null before purchases are loaded, for an unknown SKU, or when no purchase
			// lists the SKU.
			if (m_vPurchases != null)
			{
				SkuDetails aSkuDetails = _FindSkuDetails(sSku);
				if (aSkuDetails == null)
				{
					return null;
				}

				// The type from the SKU details sets the fallback expiry period used when the
				// purchase data carries no expiry.
				InAppPurchaseProductType nProductType = _ConvertProductType(aSkuDetails);
				foreach (Purchase aPurchase in m_vPurchases)
				{
					// A purchase can list several SKUs; the first purchase that contains this SKU
					// is used.
					if (aPurchase.Skus.Contains(sSku))
					{
						return _ConvertPurchase(aPurchase, sSku, nProductType);
					}
				}
			}

			return null;
		}
	
		protected virtual void OnChanged(EventArgs e)
		{
			if (Changed != null)
			{
				Changed(this, e);
			}
		}

		public void OnBillingSetupFinished(BillingResult aBillingResult)
		{
			// On success, loading continues with SKU details, and the state stays Initializing
			// until they arrive.
			if (aBillingResult.ResponseCode == BillingResponseCode.Ok)
			{
				_StartQuerySkuDetails();
			}
			else
			{
				App.Singleton.Logging.Message(aBillingResult.DebugMessage);
   				// StartConnection accepts only Null, so calling it again from this state returns
   				// false.
   				m_nState = GoogleBillingState.ServiceNotAvailable;
			}
		}

		public void OnSkuDetailsResponse(BillingResult aBillingResult, IList<SkuDetails> vSkuDetails)
		{
			// On failure the state stays Initializing and the details stay null, so products and
			// purchases remain unavailable.
			if (aBillingResult.ResponseCode == BillingResponseCode.Ok)
			{
				m_vSkuDetails = vSkuDetails;
				// Ready must be set before StartQueryPurchases, which requires it; Changed fires
				// first, so listeners see products before receipts.
				m_nState = GoogleBillingState.Ready;
				OnChanged(EventArgs.Empty);
				StartQueryPurchases();
			}
			else
			{
				App.Singleton.Logging.Message(aBillingResult.DebugMessage);
			}
		}

		public void OnBillingServiceDisconnected()
		{
			// Reconnects at once; a successful setup then reloads the SKU details and purchases.
			m_nState = GoogleBillingState.Initializing;
			m_aBillingClient.StartConnection(this);
		}

		public void OnPurchasesUpdated(BillingResult aBillingResult, IList<Purchase> vPurchases)
		{
			if (aBillingResult.ResponseCode == BillingResponseCode.Ok)
			{
				// The list from a purchase flow replaces the whole cache, so FindPurchase sees
				// only these purchases until the next query.
				m_vPurchases = vPurchases;
				_HandlePurchases();
				OnChanged(EventArgs.Empty);
			}
			else
			{
				App.Singleton.Logging.Message(aBillingResult.DebugMessage);
			}
		}

		public void OnQueryPurchasesResponse(BillingResult aBillingResult, IList<Purchase> vPurchases)
		{
			// Ready is set before the result is checked, so a failed query does not leave the
			// object busy.
			m_nState = GoogleBillingState.Ready;
			if (aBillingResult.ResponseCode == BillingResponseCode.Ok)
			{
				m_vPurchases = vPurchases;
				_HandlePurchases();
				OnChanged(EventArgs.Empty);
			}
			else
			{
				App.Singleton.Logging.Message(aBillingResult.DebugMessage);
			}
		}

		private void _StartQuerySkuDetails()
		{
			SkuDetailsParams.Builder aBuilder = SkuDetailsParams.NewBuilder();
			// The SKUs come from the constructor, and only subscription details are requested.
			aBuilder.SetSkusList(m_vsSkus);
			aBuilder.SetType(BillingClient.SkuType.Subs);
			m_aBillingClient.QuerySkuDetails(aBuilder.Build(), this);
		}

		private IInAppPurchaseProduct _ConvertSkuDetails(SkuDetails aSkuDetails)
		{
			// Prices arrive in micros, so 4990000 becomes 4.99; converting to decimal before the
			// division keeps the cents exact.
			return new InAppPurchaseProduct(
				aSkuDetails.Sku,
				aSkuDetails.Title,
				aSkuDetails.Description,
				_ConvertProductType(aSkuDetails),
				(decimal)aSkuDetails.PriceAmountMicros / 1000000,
				aSkuDetails.PriceCurrencyCode);
		}

		private IInAppPurchaseReceipt _ConvertPurchase(Purchase aPurchase, string sSku, InAppPurchaseProductType nProductType)
		{
			InAppSubscriptionState nState;
			DateTime tExpirationDate = DateTime.MinValue;
			// Anything not in the Purchased state, including pending purchases, is reported as
			// Unpurchased with no expiry.
			if (aPurchase == null || aPurchase.PurchaseState != PurchaseState.Purchased)
			{
				nState = InAppSubscriptionState.Unpurchased;
				tExpirationDate = DateTime.MinValue;
			}
			else
			{
				// Reads expiryTimeMillis from the purchase's JSON, with 0 as the default.
				double dExpirationTime = JsonObject.Parse(aPurchase.OriginalJson).GetIfNotNaN("expiryTimeMillis", 0.0);
				if (dExpirationTime != 0)
				{
					tExpirationDate = JsonDate.SetTime(dExpirationTime);
				}
				else if (aPurchase.PurchaseTime != 0)
				{
					// Without an expiry in the data, the expiry is estimated from the purchase
					// time: one period later, truncated to midnight, minus one second. For
					// example, a monthly purchase on the 10th at 15:00 gives the 9th of the next
					// month at 23:59:59.
					DateTime tPurchaseTime = JsonDate.SetTime(aPurchase.PurchaseTime);
					switch (nProductType)
					{
						case InAppPurchaseProductType.Monthly:
							tExpirationDate = tPurchaseTime.AddMonths(1).Date.AddSeconds(-1);
							break;

						case InAppPurchaseProductType.Yearly:
							tExpirationDate = tPurchaseTime.AddYears(1).Date.AddSeconds(-1);
							break;
					}
				}

				// MinValue here means no expiry could be worked out (an unknown product type or
				// zero times), and the purchase is then treated as valid with no end.
				if (tExpirationDate == DateTime.MinValue)
				{
					nState = InAppSubscriptionState.Valid; // (never expires);
				}
				else if (tExpirationDate < DateTime.Today)
				{
					nState = InAppSubscriptionState.Expired;
					tExpirationDate = DateTime.MinValue;
				}
				else
				{
					// An expiry within the next seven days gives ValidExpiringSoon; for example,
					// today plus 3 days is soon, while today plus 10 days is plain Valid.
					DateTime tWarningLevel = DateTime.Today.AddDays(7);
					nState = tExpirationDate < tWarningLevel
						? InAppSubscriptionState.ValidExpiringSoon
						: InAppSubscriptionState.Valid;
				}
			}

			return new InAppPurchaseReceipt(sSku, nState, tExpirationDate);
		}

		private static InAppPurchaseProductType _ConvertProductType(SkuDetails aSkuDetails)
		{
			// One-time items map to Single, and subscriptions map by their ISO 8601 period: P1M is
			// monthly and P1Y is yearly. Other periods, such as P1W, and other types give
			// _Unknown.
			if (aSkuDetails.Type == BillingClient.SkuType.Inapp)
			{
				return InAppPurchaseProductType.Single;
			}
			else if (aSkuDetails.Type == BillingClient.SkuType.Subs)
			{
				switch (aSkuDetails.SubscriptionPeriod)
				{
					case "P1M":
						return InAppPurchaseProductType.Monthly;

					case "P1Y":
						return InAppPurchaseProductType.Yearly;
				}
			}

			return InAppPurchaseProductType._Unknown;
		}

		/// <summary>
		/// Linear search of the cached details by SKU; returns null before the details have loaded.
		/// </summary>
		private SkuDetails _FindSkuDetails(string sManifestProductId)
		{
			if (m_vSkuDetails == null)
			{
				return null;
			}

			foreach (SkuDetails aSkuDetails in m_vSkuDetails)
			{
				if (aSkuDetails.Sku == sManifestProductId)
				{
					return aSkuDetails;
				}
			}

			return null;
		}

		private void _HandlePurchases()
		{
			if (m_vPurchases != null)
			{
				foreach (Purchase aPurchase in m_vPurchases)
				{
					_HandlePurchase(aPurchase);
				}
			}
		}

		private void _HandlePurchase(Purchase aPurchase)
		{
			// Only purchased, unacknowledged items are acknowledged; the state stays
			// PendingAcknowledgePurchase until the response sets Ready again.
			if (aPurchase.PurchaseState == PurchaseState.Purchased && !aPurchase.IsAcknowledged)
			{
				m_nState = GoogleBillingState.PendingAcknowledgePurchase;

				AcknowledgePurchaseParams.Builder aBuilder = AcknowledgePurchaseParams.NewBuilder();
				aBuilder.SetPurchaseToken(aPurchase.PurchaseToken);
				AcknowledgePurchaseParams aParams = aBuilder.Build();
				
				m_aBillingClient.AcknowledgePurchase(aParams, this);
			}
		}

		public void OnAcknowledgePurchaseResponse(BillingResult aBillingResult)
		{
			// Ready is restored whatever the result; a failure is only logged.
			m_nState = InAppPurchaseGoogleBilling.GoogleBillingState.Ready;

			if (aBillingResult.ResponseCode != BillingResponseCode.Ok)
			{
				App.Singleton.Logging.Message(aBillingResult.DebugMessage);
			}
		}

		private BillingClient m_aBillingClient;
		private string[] m_vsSkus;
		/// <summary>
		/// Latest purchases; null until the first successful query or update.
		/// </summary>
		private IList<Purchase> m_vPurchases;
		/// <summary>
		/// Null until SKU details load; this gates GetProducts and StartPurchase.
		/// </summary>
		private IList<SkuDetails> m_vSkuDetails;
		private GoogleBillingState m_nState;

		/// <summary>
		/// Null before connecting, Initializing during connection and the details query, Ready for
		/// calls, the two Pending states while a query or acknowledgement runs, and
		/// ServiceNotAvailable after a failed setup.
		/// </summary>
		public enum GoogleBillingState
		{
			Null,
			Initializing,
			Ready,
			PendingQueryPurchases,
			PendingAcknowledgePurchase,
			ServiceNotAvailable
		}
	}
}
