// Stand-in for the Android platform: Google Play Billing. The store answers unpaid: it knows no products and no
// purchases, and a purchase flow can't be paid on this device. Only a test's own call (AddTestProduct,
// AddTestPurchase) puts a product or a purchase in the store.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.StandIn;

namespace Android.BillingClient.Api
{
	public enum BillingResponseCode
	{
		Ok = 0,
		BillingUnavailable = 3, ItemNotOwned = 8
	}

	public enum PurchaseState { Purchased = 1 }

	public sealed class BillingResult : Java.Lang.Object
	{
		internal BillingResult(BillingResponseCode nCode, string sMessage) { ResponseCode = nCode; DebugMessage = sMessage; }
		public BillingResponseCode ResponseCode { get; }
		public string DebugMessage { get; }
	}

	public sealed class Purchase : Java.Lang.Object
	{
		internal Purchase(string sSku, long nPurchaseTime, string sOriginalJson)
		{
			Skus = new List<string> { sSku };
			PurchaseTime = nPurchaseTime;
			OriginalJson = sOriginalJson ?? "{}";
			PurchaseToken = Guid.NewGuid().ToString("N");
		}
		public IList<string> Skus { get; }
		public PurchaseState PurchaseState => PurchaseState.Purchased;
		public long PurchaseTime { get; }
		public string OriginalJson { get; }
		public string PurchaseToken { get; }
		public bool IsAcknowledged { get; internal set; }
	}

	public sealed class SkuDetails : Java.Lang.Object
	{
		internal SkuDetails(string sSku, string sType, string sTitle, string sDescription, long nPriceMicros, string sCurrency, string sPeriod)
		{
			Sku = sSku; Type = sType; Title = sTitle; Description = sDescription; PriceAmountMicros = nPriceMicros; PriceCurrencyCode = sCurrency; SubscriptionPeriod = sPeriod;
		}
		public string Sku { get; }
		public string Type { get; }
		public string Title { get; }
		public string Description { get; }
		public long PriceAmountMicros { get; }
		public string PriceCurrencyCode { get; }
		public string SubscriptionPeriod { get; }
	}

	public interface IBillingClientStateListener : Android.Runtime.IJavaObject
	{
		void OnBillingServiceDisconnected();
		void OnBillingSetupFinished(BillingResult aResult);
	}

	public interface IPurchasesUpdatedListener : Android.Runtime.IJavaObject { void OnPurchasesUpdated(BillingResult aResult, IList<Purchase> vPurchases); }
	public interface IPurchasesResponseListener : Android.Runtime.IJavaObject { void OnQueryPurchasesResponse(BillingResult aResult, IList<Purchase> vPurchases); }
	public interface ISkuDetailsResponseListener : Android.Runtime.IJavaObject { void OnSkuDetailsResponse(BillingResult aResult, IList<SkuDetails> vSkuDetails); }
	public interface IAcknowledgePurchaseResponseListener : Android.Runtime.IJavaObject { void OnAcknowledgePurchaseResponse(BillingResult aResult); }

	public sealed class AcknowledgePurchaseParams : Java.Lang.Object
	{
		public string PurchaseToken { get; private set; }
		public static Builder NewBuilder() => new Builder();
		public sealed class Builder : Java.Lang.Object
		{
			string m_sToken;
			public Builder SetPurchaseToken(string sToken) { m_sToken = sToken; return this; }
			public AcknowledgePurchaseParams Build() => new AcknowledgePurchaseParams { PurchaseToken = m_sToken };
		}
	}

	public sealed class BillingFlowParams : Java.Lang.Object
	{
		public SkuDetails SkuDetails { get; private set; }
		public static Builder NewBuilder() => new Builder();
		public sealed class Builder : Java.Lang.Object
		{
			SkuDetails m_aSku;
			public Builder SetSkuDetails(SkuDetails aSku) { m_aSku = aSku; return this; }
			public BillingFlowParams Build() => new BillingFlowParams { SkuDetails = m_aSku };
		}
	}

	public sealed class SkuDetailsParams : Java.Lang.Object
	{
		public IList<string> SkusList { get; private set; }
		public string SkuType { get; private set; }
		public static Builder NewBuilder() => new Builder();
		public sealed class Builder : Java.Lang.Object
		{
			IList<string> m_vsSkus = new List<string>();
			string m_sType;
			public Builder SetSkusList(IList<string> vsSkus) { m_vsSkus = vsSkus; return this; }
			public Builder SetType(string sType) { m_sType = sType; return this; }
			public SkuDetailsParams Build() => new SkuDetailsParams { SkusList = m_vsSkus, SkuType = m_sType };
		}
	}

	public abstract class BillingClient : Java.Lang.Object
	{
		static readonly List<SkuDetails> s_vProducts = new List<SkuDetails>();
		static readonly List<(string, Purchase)> s_vPurchases = new List<(string, Purchase)>();

		internal static void ResetDevice()
		{
			s_vProducts.Clear();
			s_vPurchases.Clear();
		}

		/// <summary>A test's own call: the store offers a product.</summary>
		public static void AddTestProduct(string sSku, string sType, string sTitle, string sDescription, long nPriceMicros, string sCurrency, string sPeriod)
			=> s_vProducts.Add(new SkuDetails(sSku, sType, sTitle, sDescription, nPriceMicros, sCurrency, sPeriod));

		/// <summary>A test's own call: the user owns a purchase of a product.</summary>
		public static void AddTestPurchase(string sSku, string sType, long nPurchaseTime, string sOriginalJson)
			=> s_vPurchases.Add((sType, new Purchase(sSku, nPurchaseTime, sOriginalJson)));

		public static class SkuType
		{
			public const string Inapp = "inapp";
			public const string Subs = "subs";
		}

		public static Builder NewBuilder(Context aContext) => new Builder();

		public sealed class Builder : Java.Lang.Object
		{
			IPurchasesUpdatedListener m_aListener;
			public Builder SetListener(IPurchasesUpdatedListener aListener) { m_aListener = aListener; return this; }
			public Builder EnablePendingPurchases() => this;
			public BillingClient Build() => new StoreClient(m_aListener);
		}

		public abstract void StartConnection(IBillingClientStateListener aListener);
		public abstract void EndConnection();
		public abstract BillingResult LaunchBillingFlow(Activity aActivity, BillingFlowParams aParams);
		public abstract void QueryPurchasesAsync(string sSkuType, IPurchasesResponseListener aListener);
		public abstract void QuerySkuDetails(SkuDetailsParams aParams, ISkuDetailsResponseListener aListener);
		public abstract void AcknowledgePurchase(AcknowledgePurchaseParams aParams, IAcknowledgePurchaseResponseListener aListener);

		sealed class StoreClient : BillingClient
		{
			readonly IPurchasesUpdatedListener m_aListener;
			static readonly BillingResult s_aOk = new BillingResult(BillingResponseCode.Ok, "");

			public StoreClient(IPurchasesUpdatedListener aListener) { m_aListener = aListener; }

			public override void StartConnection(IBillingClientStateListener aListener)
			{
				Device.Post(() => aListener.OnBillingSetupFinished(s_aOk));
			}

			public override void EndConnection() { }

			// Nothing can be paid on this device.
			public override BillingResult LaunchBillingFlow(Activity aActivity, BillingFlowParams aParams)
				=> new BillingResult(BillingResponseCode.BillingUnavailable, "Billing is unavailable on this device");

			public override void QueryPurchasesAsync(string sSkuType, IPurchasesResponseListener aListener)
			{
				var vPurchases = s_vPurchases.Where(p => p.Item1 == sSkuType).Select(p => p.Item2).ToList();
				Device.Post(() => aListener.OnQueryPurchasesResponse(s_aOk, vPurchases));
			}

			public override void QuerySkuDetails(SkuDetailsParams aParams, ISkuDetailsResponseListener aListener)
			{
				var vDetails = s_vProducts.Where(p => p.Type == aParams.SkuType && aParams.SkusList.Contains(p.Sku)).ToList();
				Device.Post(() => aListener.OnSkuDetailsResponse(s_aOk, vDetails));
			}

			public override void AcknowledgePurchase(AcknowledgePurchaseParams aParams, IAcknowledgePurchaseResponseListener aListener)
			{
				var aPurchase = s_vPurchases.Select(p => p.Item2).FirstOrDefault(p => p.PurchaseToken == aParams.PurchaseToken);
				if (aPurchase != null)
					aPurchase.IsAcknowledged = true;
				Device.Post(() => aListener.OnAcknowledgePurchaseResponse(aPurchase != null ? s_aOk : new BillingResult(BillingResponseCode.ItemNotOwned, "")));
			}
		}
	}
}
