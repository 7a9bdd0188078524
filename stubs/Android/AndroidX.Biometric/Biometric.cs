// Stand-in for the Android platform: AndroidX Biometric. No finger is enrolled unless a test enrols one
// (Device.BiometricEnrolled); then a prompt succeeds with the cipher it was given, or is cancelled when the
// test says the user cancels (Device.BiometricAccepts = false).
using System;
using Android.StandIn;

namespace AndroidX.Biometric
{
	public class BiometricManager : Java.Lang.Object
	{
		public const int BiometricSuccess = 0;
		public const int BiometricErrorNoneEnrolled = 11;

		public static BiometricManager From(Android.Content.Context aContext) => new BiometricManager();
		public int CanAuthenticate() => Device.BiometricEnrolled ? BiometricSuccess : BiometricErrorNoneEnrolled;
	}

	public class BiometricPrompt : Java.Lang.Object
	{
		public const int ErrorTimeout = 3;
		public const int ErrorCanceled = 5;
		public const int ErrorUserCanceled = 10;
		public const int ErrorNoBiometrics = 11;
		public const int ErrorNegativeButton = 13;

		readonly AuthenticationCallback m_aCallback;

		public BiometricPrompt(AndroidX.Fragment.App.Fragment aFragment, AuthenticationCallback aCallback) { m_aCallback = aCallback; }

		public void Authenticate(PromptInfo aInfo, CryptoObject aCrypto)
		{
			Device.Post(() =>
			{
				if (!Device.BiometricEnrolled)
					m_aCallback.OnAuthenticationError(ErrorNoBiometrics, new Java.Lang.String("No fingerprints enrolled."));
				else if (!Device.BiometricAccepts)
					m_aCallback.OnAuthenticationError(ErrorNegativeButton, new Java.Lang.String(aInfo.NegativeButtonText ?? "Cancel"));
				else
					m_aCallback.OnAuthenticationSucceeded(new AuthenticationResult(aCrypto));
			});
		}

		public abstract class AuthenticationCallback : Java.Lang.Object
		{
			protected AuthenticationCallback() { }
			public virtual void OnAuthenticationError(int nErrorCode, Java.Lang.ICharSequence sErrString) { }
			public virtual void OnAuthenticationSucceeded(AuthenticationResult aResult) { }
		}

		public class AuthenticationResult : Java.Lang.Object
		{
			internal AuthenticationResult(CryptoObject aCrypto) { CryptoObject = aCrypto; }
			public CryptoObject CryptoObject { get; }
		}

		public class CryptoObject : Java.Lang.Object
		{
			public CryptoObject(Javax.Crypto.Cipher aCipher) { Cipher = aCipher; }
			public Javax.Crypto.Cipher Cipher { get; }
		}

		public class PromptInfo : Java.Lang.Object
		{
			public string Title { get; private set; }
			public string Description { get; private set; }
			public string NegativeButtonText { get; private set; }

			public class Builder : Java.Lang.Object
			{
				readonly PromptInfo m_aInfo = new PromptInfo();
				public Builder SetTitle(string s) { m_aInfo.Title = s; return this; }
				public Builder SetDescription(string s) { m_aInfo.Description = s; return this; }
				public Builder SetNegativeButtonText(string s) { m_aInfo.NegativeButtonText = s; return this; }
				public PromptInfo Build() => m_aInfo;
			}
		}
	}
}
