using System.Reflection;
using System.Resources;

namespace Galvira.VisionML
{
	/// <summary>
	/// Provides access to the text resources of this assembly.
	/// </summary>
	internal sealed class Txt
	{
		//--- Constructor -----

		static Txt()
		{
			Assembly aAssembly = typeof(Txt).GetTypeInfo().Assembly;
			g_aTextResource = new ResourceManager("Galvira.VisionML.Text", aAssembly);
		}

		//--- Methods -----

		/// <summary>
		/// Get the text resource with the given name. If no such resource exists, the
		/// name itself is returned.
		/// </summary>
		public static string Get(string sResName)
		{
			// Null or empty names yield null rather than the name, so Format would then throw on a
			// null format string.
			if (sResName == null || sResName == string.Empty) return null;

			// ResourceManager.GetString returns null for an unknown name; falling back to the name
			// keeps Format from receiving a null format string.
			string sText = g_aTextResource.GetString(sResName);
			if (sText == null) return sResName;
			return sText;
		}//Get

		/// <summary>
		/// Get the text resource with the given name, or null if no such resource exists.
		/// </summary>
		public static string TryGet(string sResName)
		{
			if (sResName == null || sResName == string.Empty) return null;
			return g_aTextResource.GetString(sResName);
		}//TryGet

		/// <summary>
		/// Format the text resource with the given name using the given parameters.
		/// </summary>
		public static string Format(string sResName, params object[] vaParams)
		{
			// Placeholders follow string.Format rules; a resource with more placeholders than
			// parameters throws FormatException.
			return string.Format(Get(sResName), vaParams);
		}//Format

		//--- Member Variables -----
		static ResourceManager g_aTextResource;

	}//class Txt

}//namespace
