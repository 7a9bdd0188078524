using System.Reflection;
using System.Resources;

namespace Galvira.Scraper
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
			g_aTextResource = new ResourceManager("Galvira.Scraper.Text", aAssembly);
		}

		//--- Methods -----

		/// <summary>
		/// Get the text resource with the given name. If no such resource exists, the
		/// name itself is returned.
		/// </summary>
		public static string Get(string sResName)
		{
			if (sResName == null || sResName == string.Empty) return null;

			string sText = g_aTextResource.GetString(sResName);
			if (sText == null) return sResName;
			return sText;
		}//Get

		/// <summary>
		/// Format the text resource with the given name using the given parameters.
		/// </summary>
		public static string Format(string sResName, params object[] vaParams)
		{
			return string.Format(Get(sResName), vaParams);
		}//Format

		//--- Member Variables -----
		static ResourceManager g_aTextResource;

	}//class Txt

}//namespace
