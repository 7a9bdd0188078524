using System;
using System.IO;
using System.Linq;
using System.Text;
using Android.Bluetooth;
using Android.StandIn;
using AndroidX.Fragment.App;
using Galvira.AppBase;
using Galvira.AuthUI;
using Java.Util;
using Xunit;

namespace Galvira.Tests.AuthUI
{
	[Collection("Device")]
	public class AuthUITests
	{
		sealed class Callback : IAuthCallback
		{
			public string sFinished;
			public void GetCredentialFinished(bool fSuccess, bool fFromHHD) => sFinished += fSuccess + "/" + fFromHHD;
			public void SelectObjectFinished(object aObject) { }
		}

		readonly AndroidHost.Host m_aHost;
		readonly Callback m_aCallback = new Callback();

		public AuthUITests()
		{
			string sDir = Path.Combine(Path.GetTempPath(), "galvira-auth-" + Guid.NewGuid().ToString("N"));
			m_aHost = new AndroidHost.Host(typeof(AuthUITests).Assembly, sDir, Path.Combine(AppContext.BaseDirectory, "Resources"), Path.Combine(AppContext.BaseDirectory, "Assets"), typeof(Galvira.Resource));
			App.SetAppSingleton(new AppImpl(), typeof(App).Assembly);
		}

		void GetCredentials(AuthCredential aCredential)
		{
			Assert.True(m_aHost.Start(typeof(FragmentActivity)));
			new Galvira.AuthUI.AuthUI((FragmentActivity)m_aHost.Activity).GetCredentials(m_aCallback, aCredential);
			m_aHost.Pump();
		}

		[Fact]
		public void AuthUIAsksForThePinAndGivesBackWhatTheUserTyped()
		{
			var aCredential = new AuthCredential { Caption = "Sparkasse", Prompt = "Enter the PIN of your online banking", SecretLabel = "PIN", Flags = AuthCredentialFlags.Password };
			GetCredentials(aCredential);
			Assert.Contains("\"Enter the PIN of your online banking\"", m_aHost.Screen);

			m_aHost.Execute("type authcredentialfragment_credentialedittext 12345");
			string sScreen = m_aHost.Execute("tap authcredentialfragment_actionbutton");
			Assert.Equal("True/False", m_aCallback.sFinished);
			Assert.Equal("12345", aCredential.SecretValue);
			Assert.DoesNotContain("authcredentialfragment", sScreen);
		}

		[Fact]
		public void BluetoothTabSendsTheChallengeToTheTanGeneratorAndConfirmsWithItsTan()
		{
			// a chipTAN generator in range that answers each challenge with the TAN the user confirmed on it
			byte[] vbWritten = null;
			byte[] vbScanRecord = new byte[] { 17, 0x07 }.Concat(Convert.FromHexString("000045534957504C4100000001600000")).ToArray();
			var aDevice = new BluetoothDevice("TAN generator", "00:11:22:33:44:55", vbScanRecord, true);
			UUID aService = UUID.FromString("00006001-0000-0041-4C50-574953450000");
			aDevice.AddCharacteristic(aService, UUID.FromString("00006002-0000-0041-4C50-574953450000"), vb => { vbWritten = vb; return Encoding.ASCII.GetBytes("987654"); });
			aDevice.AddCharacteristic(aService, UUID.FromString("00006003-0000-0041-4C50-574953450000"), null);
			BluetoothAdapter.AddDevice(aDevice);
			var aCredential = new AuthCredential { Caption = "Sparkasse", SecretLabel = "TAN", ChallengeHHDUC = "1407123456703100", VersionHHDUC = "1.3", Flags = AuthCredentialFlags.Numeric };
			GetCredentials(aCredential);

			m_aHost.Execute("pick authcredentialfragment_tabstrip 1");
			Assert.True(Device.PumpUntil(() => m_aCallback.sFinished != null));
			AuthHHD.DiscardAuthHHD();
			Assert.Equal(Galvira.FinTS.FinChallengeHHDUC.FromString(aCredential.ChallengeHHDUC, "1.3").CreateTransmissionBlock(), vbWritten);
			Assert.Equal("True/True", m_aCallback.sFinished);
			Assert.Equal("987654", aCredential.SecretValue);
		}
	}
}
