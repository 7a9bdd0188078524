using System;
using Java.Util;

namespace Galvira.AppBase
{
	/// <summary>
	/// The application's App object (Banking4 sets it with App.SetAppSingleton); it adds the
	/// language the user chose in the settings.
	/// </summary>
	internal class AppImpl : App
	{
		/// <summary>
		/// The locale of the language setting ("de", "de-CH", ...), or null for the device's
		/// language.
		/// </summary>
		public Locale CurrentLocale
		{
			get
			{
				string sLanguage = Settings.Language;
				if (String.IsNullOrEmpty(sLanguage))
					return null;

				string[] vsParts = sLanguage.Split('-');
				return new Locale(vsParts[0], vsParts.Length > 1 ? vsParts[1] : "");
			}
		}
	}
}
