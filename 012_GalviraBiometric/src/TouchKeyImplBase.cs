using System;
using System.Security.Cryptography;
using JavaException = Java.Lang.Exception;
using Galvira.Crypto;
using Galvira.AppBase;
using Android.Annotation;
using Android.OS;
using Java.Security;
using Android.Graphics;
using Java.Security.Spec;
using Javax.Crypto.Spec;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Security;
using Android.Security.Keystore;
using AndroidX.Fragment.App;

namespace Galvira.Biometric
{
    /// <summary>
    /// Abstract Android base class for platform-specific TouchKey services
    /// </summary>
    public abstract class TouchKeyImplBase : ITouchKey
    {
        //---------------------------------------------------------------------

        // KeyStore constants
        static readonly string KEYSTORE_ALGORITHM = KeyProperties.KeyAlgorithmAes;
        static readonly string KEYSTORE_BLOCKMODE = KeyProperties.BlockModeCbc;
        static readonly string KEYSTORE_PADDING = KeyProperties.EncryptionPaddingNone;
        /// <summary>
        /// This builds "AES/CBC/NoPadding". With no padding, the input to DoFinal must be a
        /// multiple of 16 bytes or the cipher throws. For example, a 32-byte TouchKey gives 32
        /// encrypted bytes.
        /// </summary>
        static readonly string KEYSTORE_CIPHER = KEYSTORE_ALGORITHM + "/" + KEYSTORE_BLOCKMODE + "/" + KEYSTORE_PADDING;

        /// <summary>
        /// This is the provider name of the platform keystore. Keys stored under it stay in the
        /// device keystore rather than in app settings.
        /// </summary>
        const string KEYSTORENAME = "AndroidKeyStore";

        /// <summary>
        /// Each prefix plus the TouchKey name forms a settings key, for example
        /// "TouchKeyCrypt_main" and "TouchKeyIV_main" for the name "main".
        /// </summary>
        const string SETTINGS_TOUCHKEYCRYPT = "TouchKeyCrypt_";
        const string SETTINGS_TOUCHKEYIV = "TouchKeyIV_";

        const string NAME_FACEUNLOCK = "Face Unlock";

        //---------------------------------------------------------------------

        private AndroidX.Fragment.App.Fragment m_aParentFragment = null;
        private Java.Security.KeyStore m_aAndroidKeyStore;
        private AppSettings m_aAppSettings;

        //---------------------------------------------------------------------

        public TouchKeyImplBase()
        {
            // Get platform keystore object
            m_aAndroidKeyStore = Java.Security.KeyStore.GetInstance(KEYSTORENAME);
            // A KeyStore must be loaded before use. AndroidKeyStore takes no input stream, so null
            // is passed.
            m_aAndroidKeyStore.Load(null);

            m_aAppSettings = App.Singleton.Settings;
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Parent Fragment responsible for authentication
        /// </summary>
        public AndroidX.Fragment.App.Fragment ParentFragment
        {
            get { return m_aParentFragment; }
            set { m_aParentFragment = value; }
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// BiometricType being used on this device
        /// </summary>
        public BiometricType BiometricType { get { return OnGetBiometricType(); } }

        //---------------------------------------------------------------------

        /// <summary>
        /// Name being used on this device to describe the BiometricType (NULL if none)
        /// </summary>
        public string BiometricName
        {
            get
            {
                var nBiometricType = BiometricType;
                // Only face unlock gets a display name. Fingerprint and None both return null.
                if (nBiometricType == BiometricType.FaceUnlock)
                    return NAME_FACEUNLOCK;

                return null;
            }
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Store an encryted TouchKey on this device.
        /// </summary>
        /// <param name="sTouchKeyName">Name of TouchKey being created</param>
        /// <param name="vbTouchKey">TouchKey to encrypt and store</param>
        /// <returns>True if TouchKey is stored</returns>
        public bool StoreTouchKey(string sTouchKeyName, byte[] vbTouchKey)
        {
            // Create a random key
            var vbStoreKey = new byte[32];
            // 32 random bytes give an AES-256 key.
            CryRandom.FillRandomBytes(vbStoreKey, 0, 32);

            // Setup Cipher object
            var aNewKeySpecs = new SecretKeySpec(vbStoreKey, KEYSTORE_ALGORITHM);
            var aCipher = Javax.Crypto.Cipher.GetInstance(KEYSTORE_CIPHER);
            // Init in encrypt mode without an IV lets the cipher generate a random IV, which GetIV
            // then returns for storage.
            aCipher.Init(Javax.Crypto.CipherMode.EncryptMode, aNewKeySpecs);

            // Encrypt the TouchKey with Cipher
            var vbCryptTouchKey = aCipher.DoFinal(vbTouchKey);

            // Get Initialization Vector (IV) (if any)
            var vbCryptIV = aCipher.GetIV();

            // Store encrypted TouchKey and Initialization Vector in shared preferences
            m_aAppSettings.SetValue(SETTINGS_TOUCHKEYCRYPT + sTouchKeyName, Convert.ToBase64String(vbCryptTouchKey));
            // The IV must be stored next to the ciphertext, because CBC decryption in
            // RetrieveTouchKey needs the same IV.
            m_aAppSettings.SetValue(SETTINGS_TOUCHKEYIV + sTouchKeyName, Convert.ToBase64String(vbCryptIV));

            // Store encryption KeySpecs with reference by sTouchKeyName
            var aNewKeyEntry = new KeyStore.SecretKeyEntry(aNewKeySpecs);
            // The raw key is imported for decryption only, after the encryption above has already
            // been done in process. Because user authentication is required, a decrypt cipher made
            // from this entry works only after the biometric prompt succeeds.
            var aBuilder = new KeyProtection.Builder(KeyStorePurpose.Decrypt);
            aBuilder.SetBlockModes(new string[] { KEYSTORE_BLOCKMODE });
            aBuilder.SetEncryptionPaddings(new string[] { KEYSTORE_PADDING });
            aBuilder.SetUserAuthenticationRequired(true);
            // An existing alias with the same name is replaced. The settings are written first, so
            // if SetEntry throws, the settings hold data with no key, and HaveTouchKey then
            // reports false.
            m_aAndroidKeyStore.SetEntry(sTouchKeyName, aNewKeyEntry, aBuilder.Build());

            return true;
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Erase a TouchKey stored on this device
        /// </summary>
        /// <param name="sTouchKeyName">Name of TouchKey replacing device</param>
        public void EraseTouchKey(string sTouchKeyName)
        {
            // Remove cipher from shared preferences
            m_aAppSettings.DeleteValue(SETTINGS_TOUCHKEYCRYPT + sTouchKeyName);
            // Settings are removed before the keystore entry, so they are cleared even if the
            // keystore deletion fails.
            m_aAppSettings.DeleteValue(SETTINGS_TOUCHKEYIV + sTouchKeyName);

            // Remove KeyStore entry
            try
            {
                m_aAndroidKeyStore.DeleteEntry(sTouchKeyName);      // Undocumented exception (don't pick on crash on no entry)
            }
            catch { }
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Check if this device has a stored TouchKey
        /// </summary>
        /// <param name="sTouchKeyName">Name for the TouchKey</param>
        /// <returns>True if device has TouchKey</returns>
        public bool HaveTouchKey(string sTouchKeyName)
        {
            // Check if secret form exists in shared preferences
            string sTouchKeyCrypt = m_aAppSettings.GetValue(SETTINGS_TOUCHKEYCRYPT + sTouchKeyName);
            string sTouchKeyIV = m_aAppSettings.GetValue(SETTINGS_TOUCHKEYIV + sTouchKeyName);
            // Both the ciphertext and the IV must be present, as well as the keystore alias, for a
            // TouchKey to count as stored.
            if (string.IsNullOrEmpty(sTouchKeyCrypt) || string.IsNullOrEmpty(sTouchKeyIV))
                return false;

            // Make sure we still have KeyStore entry
            return m_aAndroidKeyStore.ContainsAlias(sTouchKeyName);
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Retrieve an unencrypted TouchKey from this device
        /// </summary>
        /// <param name="sTouchKeyName">Name of TouchKey being retrieved</param>
        /// <param name="sPrompt">Prompt for fingerprint per current language</param>
        /// <param name="fnSuccessHandler">Success handler</param>
        /// <param name="fnFailureHandler">Failure handler</param>
        /// <returns>True if initiation was successful</returns>
        public bool RetrieveTouchKey(string sTouchKeyName, string sPrompt, TouchKeySuccessHandler fnSuccessHandler, TouchKeyFailureHandler fnFailureHandler)
        {
            // Must have a parent Fragment
            if (m_aParentFragment == null)
                return false;

            // Ensure device permissions
            if (!OnEnsurePermissions())
                return false;

            // Get previosly stored encrypted TouchKey and Initialization Vector (IV)
            string sTouchKeyCrypt = m_aAppSettings.GetValue(SETTINGS_TOUCHKEYCRYPT + sTouchKeyName);
            string sTouchKeyIV = m_aAppSettings.GetValue(SETTINGS_TOUCHKEYIV + sTouchKeyName);
            // Missing data returns false without calling either handler.
            if (string.IsNullOrEmpty(sTouchKeyCrypt) || string.IsNullOrEmpty(sTouchKeyIV))
                return false;
            byte[] vbTouchKeyCrypt = Convert.FromBase64String(sTouchKeyCrypt);
            byte[] vbTouchKeyIV = Convert.FromBase64String(sTouchKeyIV);

            // Get encryption KeySpecs from KeyStore
            Java.Security.IKey aKeySpecs = null;
            try
            {
                aKeySpecs = m_aAndroidKeyStore.GetKey(sTouchKeyName, null);
            }
            catch { }           // undocumented exception if entry not found

            // A missing keystore entry means the stored ciphertext can never be decrypted, so the
            // settings are cleared as well.
            if (aKeySpecs == null)
            {
                // TouchKey no longer exists in KeyStore, so lets erase any leftover entries
                EraseTouchKey(sTouchKeyName);
                return false;
            }

            // Setup Cipher logic
            Javax.Crypto.Cipher aCipher;
            try
            {
                aCipher = Javax.Crypto.Cipher.GetInstance(KEYSTORE_CIPHER);
                // Init throws KeyPermanentlyInvalidatedException once the enrolled biometrics
                // change after the key was stored. The key is then unusable, so the TouchKey is
                // erased.
                aCipher.Init(Javax.Crypto.CipherMode.DecryptMode, aKeySpecs, new Javax.Crypto.Spec.IvParameterSpec(vbTouchKeyIV));
            }
            catch (Android.Security.Keystore.KeyPermanentlyInvalidatedException)
            {
                // New bio enrolled, let's drop the TouchKey entries
                EraseTouchKey(sTouchKeyName);
                return false;
            }
            catch (Exception aException)
            {
                // Other failures leave the stored TouchKey in place, so a later retry can still
                // succeed.
                App.Singleton.Logging.Exception(aException, "Failed to create FingerprintManager CryptoObject");
                return false;
            }

            // Platform-specific method to continue from here
            return OnAuthenticate(sTouchKeyName, aCipher, vbTouchKeyCrypt, sPrompt, fnSuccessHandler, fnFailureHandler);
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Returns the BiometricType supported on this device
        /// </summary>
        public abstract BiometricType OnGetBiometricType();

        //---------------------------------------------------------------------

        /// <summary>
        /// If necessary, it should request necessary permissions to use biometric authentication
        /// </summary>
        /// <returns>True if required permissions are ensured</returns>
        public abstract bool OnEnsurePermissions();

        //---------------------------------------------------------------------

        /// <summary>
        /// Perform the necessary steps to complete the biometric authentication.
        /// On completion, it should call either the success or failure handler.
        /// </summary>
        /// <param name="sTouchKeyName">Name of TouchKey</param>
        /// <param name="aCipher">Android CryptoObject Cipher</param>
        /// <param name="vbTouchKeyCrypt">Encrypted TouchKey</param>
        /// <param name="sPrompt">Prompt for fingerprint per current language</param>
        /// <param name="fnSuccessHandler">Success handler</param>
        /// <param name="fnFailureHandler">Failure handler</param>
        public abstract bool OnAuthenticate(string sTouchKeyName, Javax.Crypto.Cipher aCipher, byte[] vbTouchKeyCrypt, string sPrompt, TouchKeySuccessHandler fnSuccessHandler, TouchKeyFailureHandler fnFailureHandler);

        //---------------------------------------------------------------------
    }
}
