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
	}
}
