// Stand-in for the Android platform: Android.Security.Keystore (key protection settings, kept but not enforced).
using System;

namespace Android.Security.Keystore
{
	[Flags]
	public enum KeyStorePurpose { Decrypt = 2 }

	public abstract class KeyProperties : Java.Lang.Object
	{
		public const string KeyAlgorithmAes = "AES";
		public const string BlockModeCbc = "CBC";
		public const string EncryptionPaddingNone = "NoPadding";
	}

	public sealed class KeyProtection : Java.Lang.Object, Java.Security.KeyStore.IProtectionParameter
	{
		KeyProtection() { }
		public KeyStorePurpose Purposes { get; private set; }
		public bool IsUserAuthenticationRequired { get; private set; }

		public sealed class Builder : Java.Lang.Object
		{
			readonly KeyProtection m_aResult = new KeyProtection();
			public Builder(KeyStorePurpose nPurposes) { m_aResult.Purposes = nPurposes; }
			public Builder SetBlockModes(params string[] vsModes) => this;
			public Builder SetEncryptionPaddings(params string[] vsPaddings) => this;
			public Builder SetUserAuthenticationRequired(bool f) { m_aResult.IsUserAuthenticationRequired = f; return this; }
			public KeyProtection Build() => m_aResult;
		}
	}

	public class KeyPermanentlyInvalidatedException : Java.Security.GeneralSecurityException
	{
		public KeyPermanentlyInvalidatedException() { }
	}
}
