using System;
using Galvira.BotUtil;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Galvira.AppBase
{
	/// <summary>
	/// The typeface of the app's screen titles.
	/// </summary>
	public static class AppTypeface
	{
		private static readonly BotTypeface g_aTitleTypeface = new BotTypeface("SansSerif");

		public static void SetTitle(Toolbar aToolbar, string sTitle)
		{
			g_aTitleTypeface.SetTitle(aToolbar, sTitle);
		}

		public static void SetTitle(Toolbar aToolbar, int nTitleResID)
		{
			g_aTitleTypeface.SetTitle(aToolbar, nTitleResID);
		}
	}
}
