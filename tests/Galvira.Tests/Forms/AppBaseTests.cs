using System;
using System.IO;
using Android.StandIn;
using Galvira.AppBase;
using Xunit;

namespace Galvira.Tests.Forms
{
	[Collection("Device")]
	public class AppBaseTests
	{
		static string Shipped(string sFolder) => Path.Combine(AppContext.BaseDirectory, sFolder);

		static void StartApp(string sAssetsDir)
		{
			Device.Reset(Path.Combine(Path.GetTempPath(), "galvira-forms-" + Guid.NewGuid().ToString("N")));
			Device.RegisterResources(typeof(Galvira.Resource), Shipped("Resources"), sAssetsDir);
			App.SetAppSingleton(new AppImpl(), typeof(App).Assembly);
		}

		[Fact]
		public void ManifestIsReadWithItsSealAndRefusedWhenChanged()
		{
			StartApp(Shipped("Assets"));
			Assert.Equal("Galvira", App.Singleton.Manifest.AppProductID);
			Assert.Equal("Galvira Banking", App.Singleton.Caption);

			string sChanged = Path.Combine(Path.GetTempPath(), "galvira-assets-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(sChanged);
			string sXml = File.ReadAllText(Path.Combine(Shipped("Assets"), "Manifest.xml"));
			File.WriteAllText(Path.Combine(sChanged, "Manifest.xml"), sXml.Replace("galvira.example/support", "elsewhere.example/support"));
			Assert.Throws<ApplicationException>(() => StartApp(sChanged));
		}

		[Fact]
		public void SettingsAreKeptInSharedPreferencesAndReadBack()
		{
			StartApp(Shipped("Assets"));
			DateTime tDate = new DateTime(2024, 5, 17, 8, 30, 0);
			var aSettings = new AppSettingsAndroid(Android.App.Application.Context);
			aSettings.Timeout = -5;
			aSettings.SetBoolValue("Sounds", true);
			aSettings.SetDateTimeValue("LastRundruf", tDate);
			aSettings.SetDoubleValue("Rate", 1.25);
			aSettings.Language = "de-CH";

			// a new process on the same device reads them from the preferences file
			Device.Reset();
			var aRead = new AppSettingsAndroid(Android.App.Application.Context);
			Assert.Equal(0, aRead.Timeout);
			Assert.True(aRead.GetBoolValue("Sounds"));
			Assert.Equal(tDate, aRead.GetDateTimeValue("LastRundruf"));
			Assert.Equal(1.25, aRead.GetDoubleValue("Rate"));
			Assert.Equal("CH", new AppImpl().CurrentLocale.Country);
		}
	}
}
