/*
 * Looks up localised UI text by key, first in the application's resource manager and then in this
 * assembly's Text resources. When neither has the key, the key itself is returned. Get, TryGet and
 * Format all go through the same lookup.
 */
using System;
using System.Text;
using System.Reflection;
using System.Resources;
using System.Globalization;
using Galvira.AppBase;

namespace Galvira.BankingViews
{
	//***************************************************************************
	//	Class: Txt
	//---------------------------------------------------------------------------
	/// <summary>
	/// Static method to look up and format text from the local .resx file.
	/// </summary>
	//---------------------------------------------------------------------------

	internal sealed class Txt
	{
		//---------------------------------------------------------------------------

		static Txt ()
		{
			Assembly	aAssembly = Assembly.GetExecutingAssembly ();

			// App.Singleton.AppResource may be null, in which case TryGet uses only the local
			// resources.
			g_aAppResource = App.Singleton.AppResource;
			g_aTextResource = new ResourceManager ("Galvira.BankingViews.Text", aAssembly);
		}

		//---------------------------------------------------------------------------

		public static string Get (string sResName)
		{
			string	s = TryGet (sResName);

			return (s ?? sResName);
		}

		//---------------------------------------------------------------------------

		public static string TryGet (string sResName)
		{
			if (String.IsNullOrEmpty (sResName))
				return (null);

			// A null result from the application resources also falls through to the local ones.
			string	s = g_aAppResource?.GetString (sResName) ?? g_aTextResource.GetString (sResName);

			// For the de-CH UI culture, each ß is replaced by ss.
			if ((s != null) && (CultureInfo.CurrentUICulture.Name == "de-CH"))

				s = s.Replace ("ß", "ss");

			return (s);
		}

		//---------------------------------------------------------------------------

		public static string Format (string sResName, params object[] vaParams)
		{
			// String.Format throws FormatException when the text has more placeholders than
			// vaParams supplies.
			return (String.Format (Get (sResName), vaParams));
		}

		//---------------------------------------------------------------------------

		static ResourceManager	g_aAppResource;
		static ResourceManager	g_aTextResource;
	}
}
