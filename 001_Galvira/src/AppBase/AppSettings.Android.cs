using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Content;

namespace Galvira.AppBase
{
	/// <summary>
	/// Settings stored as strings in a private shared preferences file ("App" for the app's).
	/// </summary>
	internal class AppSettingsAndroid : AppSettings
	{
		private ISharedPreferences m_vPreferences;

		/// <summary>
		/// The user lets screenshots of the app's screens be taken.
		/// </summary>
		public static bool ScreenShotEnabled
		{
			get { return App.Singleton.Settings.GetBoolValue("ScreenShotEnabled"); }
			set { App.Singleton.Settings.SetBoolValue("ScreenShotEnabled", value); }
		}

		/// <summary>
		/// A back press leaves the main screen only when pressed twice.
		/// </summary>
		public static bool ConfirmExit
		{
			get { return App.Singleton.Settings.GetBoolValue("ConfirmExit", true); }
			set { App.Singleton.Settings.SetBoolValue("ConfirmExit", value); }
		}

		public AppSettingsAndroid(Context aContext, string sName = "App")
		{
			m_vPreferences = aContext.GetSharedPreferences(sName, FileCreationMode.Private);
		}

		protected override string OnGetValue(string sValueName)
		{
			string sValue = m_vPreferences.GetString(sValueName, null);
			return sValue;
		}
		
		protected override void OnSetValue(string sValueName, string sValue)
		{
			ISharedPreferencesEditor aEditor = m_vPreferences.Edit();
			aEditor.PutString(sValueName, sValue);
			// Every change is committed synchronously on its own, so OnFlush has nothing left to
			// write.
			aEditor.Commit();
		}
		
		protected override void OnDeleteValue(string sValueName)
		{
			ISharedPreferencesEditor aEditor = m_vPreferences.Edit();
			aEditor.Remove(sValueName);
			aEditor.Commit();
		}
		
		protected override string[] OnGetValueNames()
		{
			IDictionary<string, object> aPrefs = m_vPreferences.All;
			ICollection<string> aKeys = aPrefs.Keys;
			
			string[] asNames = new string[aKeys.Count];
			aKeys.CopyTo(asNames, 0);
			
			return asNames;
		}
	}
}
