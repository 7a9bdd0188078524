/*
 * Provides static Android helpers: an API-level check, conversions between dp, sp and pixels using
 * the display metrics, short text names for the screen density and size, and showing or hiding the
 * soft keyboard. The keyboard helpers ignore every exception they meet, so a failure just leaves
 * the keyboard as it was.
 */
#region Using Directives

using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Hardware.Input;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

#endregion

namespace Galvira.BotUtil
{
	internal static class Bot
	{
		/// <summary>
		/// True when the device's SDK level is at least nLevel.
		/// </summary>
		public static bool Android (int nLevel)
		{
			return ((int)global::Android.OS.Build.VERSION.SdkInt >= nLevel);
		}

		/// <summary>
		/// Multiplies by the density and rounds; for example, 16 dp at density 1.5 gives 24 pixels.
		/// </summary>
		public static int ScaleDP (Context aContext, double nDP)
		{
			double scale = aContext.Resources.DisplayMetrics.Density;
			return ((int)Math.Round (scale * nDP));
		}

		/// <summary>
		/// Divides by the density and rounds, so 24 pixels at density 1.5 gives 16 dp.
		/// </summary>
		public static int UnscaleDP (Context aContext, double nPixels)
		{
			double scale = aContext.Resources.DisplayMetrics.Density;
			return ((int)Math.Round (nPixels / scale));
		}

		/// <summary>
		/// Uses ScaledDensity, which also includes the user's font scale, so text sizes follow that
		/// setting.
		/// </summary>
		public static int ScaleSP (Context aContext, double nSP)
		{
			double scale = aContext.Resources.DisplayMetrics.ScaledDensity;
			return ((int)Math.Round (scale * nSP));
		}

		/// <summary>
		/// The screen width converted from pixels to dp.
		/// </summary>
		public static int WidthDP (Context aContext)
		{
			int w = (int)aContext.Resources.DisplayMetrics.WidthPixels;
			return (UnscaleDP (aContext, w));
		}

		public static int HeightDP (Context aContext)
		{
			int h = (int)aContext.Resources.DisplayMetrics.HeightPixels;
			return (UnscaleDP (aContext, h));
		}

		/// <summary>
		/// Builds names such as "xhdpi"; a density with no case here becomes its number, for
		/// example "420dpi".
		/// </summary>
		public static string GetScreenDpi (Context aContext)
		{
			DisplayMetricsDensity nDpi = (DisplayMetricsDensity)aContext.Resources.DisplayMetrics.DensityDpi;
			string sDpi;

			switch (nDpi)
			{
				case DisplayMetricsDensity.Low: sDpi = "l"; break;
				case DisplayMetricsDensity.Medium: sDpi = "m"; break;
				case DisplayMetricsDensity.Tv: sDpi = "tv"; break;
				case DisplayMetricsDensity.High: sDpi = "h"; break;
				case DisplayMetricsDensity.Xhigh: sDpi = "xh"; break;
				case DisplayMetricsDensity.Xxhigh: sDpi = "xxh"; break;
				default: sDpi = ((int)nDpi).ToString(); break;
			}

			return (sDpi + "dpi");
		}

		public static string GetScreenSize (Context aContext)
		{
			// Masking with SizeMask keeps only the size bits of the screen layout; an unlisted
			// size is returned as its number.
			ScreenLayout aSize = (aContext.Resources.Configuration.ScreenLayout & ScreenLayout.SizeMask);
			string sSize;

			switch (aSize)
			{
				case ScreenLayout.SizeSmall: sSize = "small"; break;
				case ScreenLayout.SizeNormal: sSize = "normal"; break;
				case ScreenLayout.SizeLarge: sSize = "large"; break;
				case ScreenLayout.SizeXlarge: sSize = "xlarge"; break;
				default: sSize = ((int)aSize).ToString(); break;
			}

			return (sSize);
		}

		/// <summary>
		/// The keyboard is requested even when the view refuses focus, and the focus result is
		/// passed back.
		/// </summary>
		public static bool RequestFocus (Activity aActivity, View aView)
		{
			bool bResult = aView.RequestFocus();
			ShowSoftInput (aActivity, aView);

			return (bResult);
		}
		
		/// <summary>
		/// Any exception, including a failed system service lookup, is swallowed.
		/// </summary>
		public static void ShowSoftInput (Activity aActivity, View aView)
		{
			try
			{
				InputMethodManager aMethodManager = (InputMethodManager)aActivity.GetSystemService (Context.InputMethodService);

				if (aMethodManager != null)
				{
					aMethodManager.ShowSoftInput (aView, 0);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Exceptions are swallowed here as well.
		/// </summary>
		public static void HideSoftInput (Activity aActivity, View aView = null)
		{
			try
			{
				InputMethodManager aMethodManager = (InputMethodManager)aActivity.GetSystemService (Context.InputMethodService);

				if (aMethodManager != null)
				{
					// With no view, the window's own token is passed on to the input method manager.
					aMethodManager.HideSoftInputFromWindow (aView != null ? aView.WindowToken : aActivity.Window.DecorView.WindowToken, 0);
				}
			}
			catch
			{
			}
		}
	}
}
