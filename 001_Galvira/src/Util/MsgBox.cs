using System;
using Android.App;
using Android.Content;
using Galvira.BotUtil;

namespace Galvira.Util
{
	/// <summary>
	/// Message boxes over the activity that was resumed last (each activity sets itself with
	/// SetContext in OnResume); errors show as alerts, infos as plain dialogs (BotDialogs).
	/// </summary>
	internal static class MsgBox
	{
		private static Context g_aContext;

		public static void SetContext(Activity aActivity)
		{
			g_aContext = aActivity;
		}

		public static void ShowError(string sMessage)
		{
			BotDialogs.Alert(g_aContext, sMessage);
		}

		public static void ShowError(int nMessageResID)
		{
			BotDialogs.Alert(g_aContext, nMessageResID);
		}

		public static void ShowInfo(string sMessage)
		{
			BotDialogs.Info(g_aContext, sMessage);
		}

		public static void ShowInfo(int nMessageResID)
		{
			BotDialogs.Info(g_aContext, nMessageResID);
		}
	}
}
