using System;
using System.IO;
using Android.BillingClient.Api;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.InAppPurchase;
using Xunit;

namespace Galvira.Tests.InAppPurchase
{
	[Collection("Device")]
	public class InAppPurchaseTests
	{
		[Fact]
		public void StoreListsTheBillingProductsAndShowsAPurchasePastItsExpiryAsExpired()
		{
			string sDir = Path.Combine(Path.GetTempPath(), "galvira-store-" + Guid.NewGuid().ToString("N"));
			var aHost = new AndroidHost.Host(typeof(InAppPurchaseTests).Assembly, sDir, Path.Combine(AppContext.BaseDirectory, "Resources"), Path.Combine(AppContext.BaseDirectory, "Assets"), typeof(Galvira.Resource));
			App.SetAppSingleton(new AppImpl(), typeof(App).Assembly);
			BillingClient.AddTestProduct("galvira.multibank", BillingClient.SkuType.Subs, "Multi-bank", "Accounts at every bank", 19990000, "EUR", "P1Y");
			Assert.True(aHost.Start(typeof(FormHostActivity)));
			InAppStore.Singleton = new InAppPurchaseStoreImpl();
			aHost.Pump();
			Assert.True(InAppStore.HasStore);

			InAppStore.OpenStore((FormHostActivity)aHost.Activity, null);
			aHost.Pump();
			Assert.Contains("\"Multi-bank\"", aHost.Screen);
			Assert.DoesNotContain("expired", aHost.Screen);

			long nLastYear = DateTimeOffset.UtcNow.AddYears(-1).ToUnixTimeMilliseconds();
			BillingClient.AddTestPurchase("galvira.multibank", BillingClient.SkuType.Subs, nLastYear, "{\"expiryTimeMillis\":" + (nLastYear + 86400000) + "}");
			string sScreen = aHost.Execute("tap InAppPurchaseForm_StartRestorePurchasesButton");
			Assert.Contains("Purchase status text expired", sScreen);
		}
	}
}
