using System;
using System.Diagnostics;
using Galvira.AppBase;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.LocalSettings

	/// <summary>
	/// The settings of this device (not of the wallet), kept in the app settings.
	/// </summary>
	internal static class LocalSettings
	{
		public static AppSettings Settings
		{
			get { return App.Singleton.Settings; }
		}

		public static string GetValue(string sName)						{ return Settings.GetValue(sName); }
		public static void SetValue(string sName, string sValue)		{ Settings.SetValue(sName, sValue); }
		public static void DeleteValue(string sName)					{ Settings.DeleteValue(sName); }
		public static void Flush()										{ Settings.Flush(); }
		public static DateTime GetDateTimeValue(string sName)			{ return Settings.GetDateTimeValue(sName); }
		public static void SetDateTimeValue(string sName, DateTime t)	{ Settings.SetDateTimeValue(sName, t); }

		public static bool RundrufOnStart
		{
			get { return Settings.GetBoolValue("RundrufOnStart"); }
			set { Settings.SetBoolValue("RundrufOnStart", value); }
		}

		public static bool AutoCloseDocket
		{
			get { return Settings.GetBoolValue("OnlineDocketForm_AutoClose"); }
			set { Settings.SetBoolValue("OnlineDocketForm_AutoClose", value); }
		}

		public static bool DocketModal
		{
			get { return Settings.GetBoolValue("OnlineDocketForm_Modal"); }
			set { Settings.SetBoolValue("OnlineDocketForm_Modal", value); }
		}

		public static bool TelemetryDisabled
		{
			get { return Settings.GetBoolValue("TelemetryDisabled"); }
			set { Settings.SetBoolValue("TelemetryDisabled", value); }
		}

		public static bool SoundDisabled
		{
			get { return Settings.GetBoolValue("SoundDisabled"); }
			set { Settings.SetBoolValue("SoundDisabled", value); }
		}

		public static TraceLevel TraceLevel
		{
			get { return (TraceLevel)Settings.GetIntValue("TraceLevel", (int)TraceLevel.Off); }
			set { Settings.SetIntValue("TraceLevel", (int)value); }
		}

		public static int TracesMax
		{
			get { return Settings.GetIntValue("TracesMax", 20); }
			set { Settings.SetIntValue("TracesMax", value); }
		}
	}
}
