using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Resources;

using Galvira.AppBase;

namespace Galvira.BankingForms {
	/// <summary>
	/// Wrapper class for different text resources.
	/// Support for:
	/// - Fetching platform-specific text resources,
	/// - Auto-completing text formatting,
	/// - Text localization.
	/// </summary>
	internal sealed class Txt {
		//==============================================================================
		/* Private constants */

		private const string PLATFORM = "Android";
		private const string BASENAME = "Galvira.BankingForms";
		private const string RESOURCE = "Text";

		//==============================================================================
		/* Static constructor */

		static Txt() {
			Assembly aAssembly = System.Reflection.Assembly.GetExecutingAssembly();

			// App.Singleton must be set up before Txt is first used, because the static
			// constructor reads it.
			g_aAppResource = App.Singleton.AppResource;
			g_aSharedTextResource = new ResourceManager(BASENAME + "." + RESOURCE, aAssembly);
			g_aPlatformTextResource = new ResourceManager(BASENAME + "." + PLATFORM + "." + RESOURCE, aAssembly);
		}

		//==============================================================================
		/* Public methods */

		/// <summary>
		/// Get the localized text string from the specified resource . If the specified resource name doesn't exist,
		/// then this method is expected to return the unmodified resource name, indicating to the caller that this
		/// resource needs to be translated into Text.resx.
		/// </summary>
		/// <param name="sResName">Text ID for the source text to retrieve.</param>
		/// <returns>
		/// Localized text string.
		/// </returns>
		public static String Get(String sResName) {
			if (String.IsNullOrEmpty(sResName)) {
				return null;
			}
			String sText = TryGet(sResName);
			// A missing text returns the key itself, so callers always get visible text. A null or
			// empty key returns null.
			return sText ?? sResName;
		}

		/// <summary>
		/// Gets the localized text string from the specified resource.
		/// </summary>
		/// <param name="sResName">The name of the resource to retrieve.</param>
		/// <returns>
		/// Localized text string or null.
		/// </returns>
		public static String TryGet(String sResName) {
			if (String.IsNullOrEmpty(sResName)) {
				return null;
			}
			// Lookup order: app resource first (it may be null), then platform-specific text, then
			// shared text. The first non-null result wins.
			String sText = g_aAppResource?.GetString(sResName) ??
				// try finding a platform-specific text first and then fall back to a cross-platform text
				g_aPlatformTextResource.GetString(sResName) ?? g_aSharedTextResource.GetString(sResName);
			// Applies only to the exact culture name "de-CH". Neutral "de" and other German
			// cultures keep ß.
			if ((sText != null) && (CultureInfo.CurrentUICulture.Name == "de-CH")) {
				// Replace ß with ss for German (Switzerland)
				sText = sText.Replace("ß", "ss");
			}
			return sText;
		}

		/// <summary>
		/// Gets the localized text string for the specified resource and composes the substrings into a formatted text.
		/// 
		/// * This is a shortcut for String.Format() that is using fetching the format string resource using Txt class.
		/// 
		/// Usage example:
		/// 
		/// String sText = Txt.Format("HelloMessage_Text", aFirstName, aLastName);
		/// 
		/// </summary>
		/// <param name="sResName">The name of the resource to retrieve.</param>
		/// <param name="vaParams"> </param>
		/// <returns>
		/// Localized text string formatted with the respective substrings.
		/// </returns>
		public static String Format(String sResName, params Object[] vaParams) {
			// Get returns null for a null or empty key, and String.Format then throws
			// ArgumentNullException. A missing key uses the key itself as the format string.
			return String.Format(Get(sResName), vaParams);
		}

		//==============================================================================
		/* Private fields */

		private static ResourceManager g_aAppResource;
		private static ResourceManager g_aSharedTextResource;
		private static ResourceManager g_aPlatformTextResource;
	}
}
