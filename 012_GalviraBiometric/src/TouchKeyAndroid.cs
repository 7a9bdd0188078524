using Android.Annotation;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Security;
using Android.Widget;
using Java.Security;
using Java.Security.Spec;
using Javax.Crypto.Spec;
using Javax.Crypto;
using Galvira.AppBase;
using Galvira.BotUtil;
using Galvira.Crypto;
using System;
using System.Text;
using AndroidX.Biometric;
using AndroidX.Fragment.App;
using AndroidApp = Android.App.Application;
using JavaException = Java.Lang.Exception;

namespace Galvira.Biometric
{
    /// <summary>
    /// Static methods for setting up TouchKey for Android devices with fingerprint reader
    /// </summary>
    public static class TouchKeyAndroid
    {
        //---------------------------------------------------------------------

        /// <summary>
        /// Get BiometricType drawable image
        /// </summary>
        /// <param name="aContext">Context needed to look up color attribute</param>
        /// <param name="nColorAttr">Android color attribute ID</param>
        /// <returns>Drawable if image is available</returns>
        public static Drawable GetBiometricIcon(Context aContext, int nColorAttr = 0)
        {
            // The fingerprint icon is the default. Every type other than FaceUnlock, including
            // None, shows it, so a device with no biometric still gets an icon.
            int nDrawableId = Resource.Drawable.ic_fingerprint;
            if (TouchKey.BiometricType == BiometricType.FaceUnlock)
                nDrawableId = Resource.Drawable.ic_faceunlock;

            Drawable aDrawable;
            // Zero means no colour attribute was given, so the theme's normal icon drawable is
            // used. Otherwise the icon is tinted with the colour resolved from the attribute.
            if (nColorAttr == 0)
                aDrawable = BotTheme.CreateIconDrawable(aContext, nDrawableId);
            else
                aDrawable = BotDrawable.CreateTintedDrawable(aContext, nDrawableId, BotTheme.GetColor(aContext, nColorAttr, false));

            return aDrawable;
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Install platform-specific implementation, if necessary
        /// </summary>
        /// <returns>TouchKeyImplBase instance</returns>
        public static TouchKeyImplBase InstallTouchKeyImpl()
        {
            // Check if already installed
            var aTouchKeyImpl = (TouchKeyImplBase)TouchKey.Impl;
            // The implementation is installed only once. Later calls return the instance already
            // registered with TouchKey.
            if (aTouchKeyImpl == null)
            {
                int sdk_int = (int)Android.OS.Build.VERSION.SdkInt;
                // Below API 23 nothing is installed and null is returned, so callers must handle a
                // null implementation.
                if (sdk_int >= 23)      // Android 6.0+
                {
                    aTouchKeyImpl = new TouchKeyImplAndroidX();
                    // Registering the instance lets SetTouchKeyImplParent find this same instance
                    // later through TouchKey.Impl.
                    TouchKey.SetTouchKeyImpl(aTouchKeyImpl);
                }
            }

            return aTouchKeyImpl;
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Set TouchKey parent Fragment (on Android platform)
        /// </summary>
        /// <remarks>
        /// On desktop it's not needed, and can be ignored
        /// </remarks>
        /// <param name="aFragment">Parent Fragment</param>
        public static void SetTouchKeyImplParent(AndroidX.Fragment.App.Fragment aFragment)
        {
            var aTouchKeyImpl = (TouchKeyImplBase)TouchKey.Impl;
            // If this runs before InstallTouchKeyImpl, the fragment is silently dropped.
            // RetrieveTouchKey then returns false because it has no parent.
            if (aTouchKeyImpl != null)
                aTouchKeyImpl.ParentFragment = aFragment;
        }

        //---------------------------------------------------------------------
    }

    /// <summary>
    /// Implementation of TouchKeyImplBase for Android X (Android 6.0+)
    /// </summary>
    class TouchKeyImplAndroidX : TouchKeyImplBase
    {
        //---------------------------------------------------------------------

        /// <summary>
        /// Returns the BiometricType supported on this device
        /// </summary>
        public override BiometricType OnGetBiometricType()
        {
            var aBiometricType = BiometricType.None;

            // This uses the application context, so the type can be queried before any parent
            // fragment is set.
            var aBiometricManager = BiometricManager.From(AndroidApp.Context);
            if (aBiometricManager != null)
            {
                // Any result other than success, such as nothing enrolled or no hardware, leaves
                // the type as None.
                var canAuthenticate = aBiometricManager.CanAuthenticate();
                if (canAuthenticate == BiometricManager.BiometricSuccess)
                {
                    // Check for facial auth
                    var aPackageManager = AndroidApp.Context.PackageManager;
                    // Iris hardware is also reported as FaceUnlock. This only checks that the
                    // hardware feature exists, so a device with a face or iris feature reports
                    // FaceUnlock even when the user authenticates by fingerprint.
                    if (aPackageManager.HasSystemFeature(PackageManager.FeatureFace) || aPackageManager.HasSystemFeature(PackageManager.FeatureIris))
                        aBiometricType = BiometricType.FaceUnlock;
                    else
                        aBiometricType = BiometricType.Fingerprint;
                }
            }

            return aBiometricType;
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Request necessary permissions to use biometric authentication
        /// </summary>
        /// <returns>True if required permissions are ensured</returns>
        public override bool OnEnsurePermissions()
        {
            // ParentFragment must be attached to an activity here. Nothing is requested, only
            // checked, and either permission being granted is enough.
            var permission = ParentFragment.Activity.CheckSelfPermission(Android.Manifest.Permission.UseBiometric);
            if (permission == Permission.Granted)
                return true;

            permission = ParentFragment.Activity.CheckSelfPermission(Android.Manifest.Permission.UseFingerprint);
            if (permission == Permission.Granted)
                return true;

            return false;
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Perform the authentication request
        /// </summary>
        /// <param name="sTouchKeyName">Name of TouchKey</param>
        /// <param name="aCipher">Android CryptoObject Cipher</param>
        /// <param name="vbTouchKeyCrypt">Encrypted TouchKey</param>
        /// <param name="sPrompt">Prompt for fingerprint per current language</param>
        /// <param name="fnSuccessHandler">Success handler</param>
        /// <param name="fnFailureHandler">Failure handler</param>
        public override bool OnAuthenticate(string sTouchKeyName, Cipher aCipher, byte[] vbTouchKeyCrypt, string sPrompt, TouchKeySuccessHandler fnSuccessHandler, TouchKeyFailureHandler fnFailureHandler)
        {
            // Setup the authentication callback
            var aCryptoObject = new BiometricPrompt.CryptoObject(aCipher);
            // The callback keeps the encrypted bytes, so decryption happens with the cipher that
            // the prompt unlocks.
            var aAuthenticationCallback = new AuthenticationCallback(this, sTouchKeyName, vbTouchKeyCrypt, fnSuccessHandler, fnFailureHandler);

            // Prepare BiometricPrompt appearance
            var aPromptInfoBuilder = new BiometricPrompt.PromptInfo.Builder();
            aPromptInfoBuilder.SetTitle(App.Singleton.Manifest.AppFullName);
            aPromptInfoBuilder.SetDescription(sPrompt);
            // BiometricPrompt needs negative button text when device credentials are not allowed.
            // Without it, Build throws.
            aPromptInfoBuilder.SetNegativeButtonText(ParentFragment.GetString(Resource.String.touchkeyimpl_cancel));
            var aPromptInfo = aPromptInfoBuilder.Build();
            // The prompt is bound to the parent fragment, and its results arrive through the
            // callback rather than as a return value.
            var aBiometricPrompt = new BiometricPrompt(ParentFragment, aAuthenticationCallback);

            // We are ready for authentication
            aBiometricPrompt.Authenticate(aPromptInfo, aCryptoObject);

            // True only means the prompt was started. The outcome comes later through one of the
            // handlers.
            return true;
        }

        //-------------------------------------------------------------------------

        /// <summary>
        /// Biometric authentication callback class
        /// </summary>
        private class AuthenticationCallback : BiometricPrompt.AuthenticationCallback
        {
            private TouchKeyImplBase m_aTouchKeyImplBase;
            private string m_sTouchKeyName;
            private byte[] m_vbTouchKeyCrypt;
            private TouchKeySuccessHandler m_fnSuccessHandler;
            private TouchKeyFailureHandler m_fnFailureHandler;

            //-------------------------------------------------------------------------

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="aTouchKeyImplBase">Parent TouchKeyImplBase</param>
            /// <param name="sTouchKeyName">Name associated with TouchKey</param>
            /// <param name="vbTouchKeyCrypt">Encrypted TouchKey</param>
            /// <param name="fnSuccessHandler">Success handler</param>
            /// <param name="fnFailureHandler">Failure handler</param>
            public AuthenticationCallback(TouchKeyImplBase aTouchKeyImplBase, string sTouchKeyName, byte[] vbTouchKeyCrypt, TouchKeySuccessHandler fnSuccessHandler, TouchKeyFailureHandler fnFailureHandler)
            {
                m_aTouchKeyImplBase = aTouchKeyImplBase;
                m_sTouchKeyName = sTouchKeyName;
                m_vbTouchKeyCrypt = vbTouchKeyCrypt;
                m_fnSuccessHandler = fnSuccessHandler;
                m_fnFailureHandler = fnFailureHandler;
            }

            //-------------------------------------------------------------------------

            /// <summary>
            /// Called when authentication has succeeded
            /// </summary>
            public override void OnAuthenticationSucceeded(BiometricPrompt.AuthenticationResult aResult)
            {
                // Only the cipher returned in the result has been unlocked by the user, so
                // decryption must use aResult.CryptoObject.Cipher and not the cipher passed in.
                byte[] vbStoreTouchKey = null;

                try
                {
                    // Decrypt TouchKey using CryptoObject.Cipher object
                    vbStoreTouchKey = aResult.CryptoObject.Cipher.DoFinal(m_vbTouchKeyCrypt);
                }
                catch (JavaException aException)
                {
                    App.Singleton.Logging.Exception(aException, "CryptoObject.Cipher.DoFinal");

                    // Since we were operating on stored TouchKey, an error here
                    // may indicate that different fingerprints are enrolled.
                    // Best we can do is to erase the stored TouchKey and inform user.
                    m_aTouchKeyImplBase.EraseTouchKey(m_sTouchKeyName);
                    // The failure handler is optional and is skipped when null. The stored key is
                    // erased before the user is told, so the next attempt finds no TouchKey.
                    m_fnFailureHandler?.Invoke(m_aTouchKeyImplBase.ParentFragment.GetString(Resource.String.touchkeyimpl_cipherexception));
                    return;
                }

                // The success handler is called directly, so a non-null success handler is
                // required.
                m_fnSuccessHandler(vbStoreTouchKey);
            }

            //-------------------------------------------------------------------------

            /// <summary>
            /// Called when authentication has failed
            /// </summary>
            public override void OnAuthenticationError(int nErrorCode, Java.Lang.ICharSequence aString)
            {
                // Timeout and cancel codes report null text, so the caller can tell a dismissed
                // prompt from a real error.
                switch (nErrorCode)
                {
                    case BiometricPrompt.ErrorTimeout:
                    case BiometricPrompt.ErrorCanceled:
                    case BiometricPrompt.ErrorUserCanceled:
                    case BiometricPrompt.ErrorNegativeButton:
                        // These are not interpreted as an "error"
                        m_fnFailureHandler?.Invoke(null);
                        break;
                    default:
                        // For example, the system text "Too many attempts" with code 7 becomes
                        // "Too many attempts (7)".
                        var sText = aString.ToString() + " (" + nErrorCode.ToString() + ")";
                        m_fnFailureHandler?.Invoke(sText);
                        break;
                }
            }

            //-------------------------------------------------------------------------
        }
    }
}
