// Stand-in for the Android platform: java.security.KeyStore ("AndroidKeyStore" kept in memory) and key types.
using System;
using System.Collections.Generic;

namespace Java.Security
{
	public interface IKey : Android.Runtime.IJavaObject
	{
		string Algorithm { get; }
		byte[] GetEncoded();
	}

	namespace Spec
	{
		public interface IAlgorithmParameterSpec : Android.Runtime.IJavaObject { }
		public interface IKeySpec : Android.Runtime.IJavaObject { }
	}

	public class GeneralSecurityException : Java.Lang.Exception
	{
		public GeneralSecurityException() { }
		public GeneralSecurityException(string sMessage) : base(sMessage) { }
	}

	public class KeyStore : Java.Lang.Object
	{
		// The device's key store outlives the app's objects, as on a device.
		static readonly Dictionary<string, Dictionary<string, IEntry>> s_vStores = new Dictionary<string, Dictionary<string, IEntry>>();
		readonly Dictionary<string, IEntry> m_vEntries;

		KeyStore(Dictionary<string, IEntry> vEntries) { m_vEntries = vEntries; }

		public interface IEntry : Android.Runtime.IJavaObject { }
		public interface IProtectionParameter : Android.Runtime.IJavaObject { }
		public interface ILoadStoreParameter : Android.Runtime.IJavaObject { }

		public sealed class SecretKeyEntry : Java.Lang.Object, IEntry
		{
			public SecretKeyEntry(Javax.Crypto.ISecretKey aKey) { SecretKey = aKey; }
			public Javax.Crypto.ISecretKey SecretKey { get; }
		}

		public static KeyStore GetInstance(string sType)
		{
			lock (s_vStores)
			{
				if (!s_vStores.TryGetValue(sType, out var vEntries))
					s_vStores[sType] = vEntries = new Dictionary<string, IEntry>();
				return new KeyStore(vEntries);
			}
		}

		public void Load(ILoadStoreParameter aParam) { }
		public bool ContainsAlias(string sAlias) { lock (m_vEntries) return m_vEntries.ContainsKey(sAlias); }
		public void DeleteEntry(string sAlias) { lock (m_vEntries) m_vEntries.Remove(sAlias); }
		public void SetEntry(string sAlias, IEntry aEntry, IProtectionParameter aProtection) { lock (m_vEntries) m_vEntries[sAlias] = aEntry; }

		public IKey GetKey(string sAlias, char[] vPassword)
		{
			lock (m_vEntries)
				return m_vEntries.TryGetValue(sAlias, out var aEntry) && aEntry is SecretKeyEntry aSecret ? aSecret.SecretKey : null;
		}
	}
}
