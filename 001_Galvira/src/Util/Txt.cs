using System;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Galvira.Util
{
	/// <summary>
	/// Provides access to the text resources "Galvira.Util.Text" of the app, and the small text
	/// helpers that go with them.
	/// </summary>
	internal sealed class Txt
	{
		//--- Constructor -----

		static Txt()
		{
			Assembly aAssembly = typeof(Txt).GetTypeInfo().Assembly;
			g_aTextResource = new ResourceManager("Galvira.Util.Text", aAssembly);
		}

		//--- Methods -----

		/// <summary>
		/// Get the text resource with the given name. If no such resource exists, the
		/// name itself is returned.
		/// </summary>
		public static string Get(string sResName)
		{
			if (sResName == null || sResName == string.Empty) return null;

			string sText = TryGet(sResName);
			if (sText == null) return sResName;
			return sText;
		}//Get

		/// <summary>
		/// Get the text resource with the given name, or null if no such resource exists.
		/// </summary>
		public static string TryGet(string sResName)
		{
			if (sResName == null || sResName == string.Empty) return null;
			string sText = g_aTextResource.GetString(sResName);
			// Replace ß with ss for German (Switzerland)
			if (sText != null && CultureInfo.CurrentUICulture.Name == "de-CH")
				sText = sText.Replace("ß", "ss");
			return sText;
		}//TryGet

		/// <summary>
		/// Format the text resource with the given name using the given parameters.
		/// </summary>
		public static string Format(string sResName, params object[] vaParams)
		{
			return string.Format(Get(sResName), vaParams);
		}//Format

		/// <summary>
		/// Parses a whole number; null, empty or unparsable text gives nDefault.
		/// </summary>
		public static int TryParseInt32(string sValue, int nDefault)
		{
			int nValue;
			if (sValue == null || !Int32.TryParse(sValue.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue))
				return nDefault;
			return nValue;
		}//TryParseInt32

		/// <summary>
		/// Splits a text at each occurrence of sSeparator; a null text gives no parts.
		/// </summary>
		public static string[] Split(string sText, string sSeparator)
		{
			if (sText == null) return new string[0];
			return sText.Split(new string[] { sSeparator }, StringSplitOptions.None);
		}//Split

		//--- Member Variables -----
		static ResourceManager g_aTextResource;

	}//class Txt

	/// <summary>
	/// Initial list capacities named by the kind of data they hold.
	/// </summary>
	internal static class MIME
	{
		internal static class Type
		{
			public const int TanLists = 42;
		}
	}

}//namespace
