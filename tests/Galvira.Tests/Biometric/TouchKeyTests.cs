using System;
using System.IO;
using Android.StandIn;
using AndroidX.Fragment.App;
using Galvira.AppBase;
using Galvira.Biometric;
using Galvira.Crypto;
using Xunit;

namespace Galvira.Tests.Biometric
{
	[Collection("Device")]
	public class TouchKeyTests
	{
		public class TouchKeyActivity : FragmentActivity { }

		[Fact]
		public void TouchKeyIsRefusedWhenNoBiometricIsEnrolled()
		{
			string sDir = Path.Combine(Path.GetTempPath(), "galvira-touchkey-" + Guid.NewGuid().ToString("N"));
			var aHost = new AndroidHost.Host(typeof(TouchKeyTests).Assembly, sDir, Path.Combine(AppContext.BaseDirectory, "Resources"), Path.Combine(AppContext.BaseDirectory, "Assets"), typeof(Galvira.Resource));
			App.SetAppSingleton(new AppImpl(), typeof(App).Assembly);
			Assert.True(aHost.Start(typeof(TouchKeyActivity)));
			var aFragment = new Fragment();
			((FragmentActivity)aHost.Activity).SupportFragmentManager.BeginTransaction().Add(aFragment, "touchkey").Commit();
			aHost.Pump();

			TouchKeyImplBase aTouchKey = TouchKeyAndroid.InstallTouchKeyImpl();
			TouchKeyAndroid.SetTouchKeyImplParent(aFragment);
			Assert.True(aTouchKey.StoreTouchKey("wallet", new byte[32]));
			Assert.Equal(BiometricType.None, TouchKey.BiometricType);

			bool fReleased = false;
			string sError = null;
			Assert.True(aTouchKey.RetrieveTouchKey("wallet", "Unlock", vb => fReleased = true, s => sError = s));
			aHost.Pump();
			Assert.False(fReleased);
			Assert.EndsWith("(" + AndroidX.Biometric.BiometricPrompt.ErrorNoBiometrics + ")", sError);
		}
	}
}
