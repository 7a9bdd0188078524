/*
 * Static helpers for an Android app. They convert between DateTime and Unix-epoch milliseconds,
 * test and name the running Android release, and pick theme color attributes. They also convert dp
 * and sp to pixels and back, show and hide the soft keyboard, and create FileProvider URIs and
 * share intents. They also build locale-specific contexts. The class holds no mutable state, so
 * each method works only from the Context, Build values or arguments it reads. ToUnixEpoch and
 * FromUnixEpoch map DateTime.MinValue and 0 onto each other. PrepareProvideFile yields URIs of the
 * kind Share sends, and RequestFocus reuses ShowSoftInput.
 */
using System;
using System.Collections.Generic;
using System.IO;

using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Content.Res;
using AndroidX.Core.Content;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Views;
using Android.Views.InputMethods;
using Android.OS;
using Android.Util;
using Android.Widget;
using Android.Gms.Common;

using Uri = Android.Net.Uri;

using AndroidX.AppCompat.Widget;
using Android.Runtime;
using Java.Util;
using static Android.Widget.TextView;

namespace Galvira.BotUtil
{
	public static class Bot
	{
		//******************************************************************
        // Constants
		//******************************************************************
		public const ConfigChanges AllConfigChanges = ConfigChanges.Mcc|ConfigChanges.Mnc|ConfigChanges.Locale|ConfigChanges.Touchscreen|ConfigChanges.Keyboard|ConfigChanges.KeyboardHidden|ConfigChanges.Navigation|ConfigChanges.Orientation|ConfigChanges.ScreenLayout|ConfigChanges.UiMode|ConfigChanges.ScreenSize|ConfigChanges.SmallestScreenSize|ConfigChanges.Density|ConfigChanges.LayoutDirection|ConfigChanges.FontScale;
		/// <summary>
		/// Marked Utc so that subtracting it from a value already converted to UTC gives a true
		/// offset, and so FromUnixEpoch results carry Utc kind.
		/// </summary>
		static readonly DateTime g_tUnixEpochBaseDate = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );
		/// <summary>
		/// An amount that has not been given: below every amount.
		/// </summary>
		public const decimal NotSpecifiedDecimal = decimal.MinValue;

		//******************************************************************
		// Util
		//******************************************************************
		public static long ToUnixEpoch( DateTime dt )
		{
			// MinValue is written as 0 instead of a huge negative count, and FromUnixEpoch reads 0
			// back as MinValue.
			if( dt == DateTime.MinValue )
				return 0;

			// Local and Unspecified kinds are treated as local time and shifted to UTC, while Utc
			// values pass unchanged. For example, 00:00:01.0004 UTC on the epoch day gives 1000.4
			// ms, which rounds to 1000.
			dt = TimeZoneInfo.ConvertTimeToUtc( dt );
			return (long) Math.Round((dt - g_tUnixEpochBaseDate).TotalMilliseconds);
		}

		/// <summary>
		/// The UTC time of milliseconds since the Unix epoch; 0 gives MinValue, as ToUnixEpoch
		/// writes it.
		/// </summary>
		public static DateTime FromUnixEpoch( long nMilliseconds )
		{
			if( nMilliseconds == 0 )
				return DateTime.MinValue;

			// AddMilliseconds keeps the base's Utc kind, so a local time passed through
			// ToUnixEpoch comes back expressed in UTC.
			return g_tUnixEpochBaseDate.AddMilliseconds( nMilliseconds );
		}

		//******************************************************************
		// Android
		//******************************************************************
		public static bool AndroidMinVersion( BuildVersionCodes nLevel )
		{
			// True when the device's API level is at least nLevel. For example, a Q device passes
			// a Lollipop check.
			return (nLevel <= Build.VERSION.SdkInt);
		}

		public static string AndroidVersion
		{
			get{
				BuildVersionCodes sdkInt = Build.VERSION.SdkInt;
				// Known levels map to their release numbers, with both KitKat codes giving 4.4.
				// Any level not listed, older or newer, falls back to the device's own release
				// string.
				switch( sdkInt )
				{
				case BuildVersionCodes.JellyBean:			return "4.1";
				case BuildVersionCodes.JellyBeanMr1:		return "4.2";
				case BuildVersionCodes.JellyBeanMr2:		return "4.3";
				case BuildVersionCodes.Kitkat: 
				case BuildVersionCodes.KitkatWatch:			return "4.4";
				case BuildVersionCodes.Lollipop:			return "5.0";
				case BuildVersionCodes.LollipopMr1:			return "5.1";
				case BuildVersionCodes.M:					return "6.0";
				case BuildVersionCodes.N:					return "7.0";
				case BuildVersionCodes.NMr1:				return "7.1";
                case BuildVersionCodes.O:					return "8.0";
				case BuildVersionCodes.OMr1:				return "8.1";
				case BuildVersionCodes.P:					return "9.0";
				case BuildVersionCodes.Q:					return "10.0";
				case BuildVersionCodes.R:					return "11.0";
				case BuildVersionCodes.S:					return "12.0";
				}
				return Build.VERSION.Release;
			}
		}

		public static int AttrColorPrimary 
		{
			get{ 
				// From Lollipop the platform attribute is used; older devices use this library's
				// own attribute ID. The two accessors below choose the same way.
				return AndroidMinVersion(BuildVersionCodes.Lollipop) ? Android.Resource.Attribute.ColorPrimary : Resource.Attribute.colorPrimary; 
			}
		}

		public static int AttrColorAccent
		{
			get{ 
				return AndroidMinVersion(BuildVersionCodes.Lollipop) ? Android.Resource.Attribute.ColorAccent : Resource.Attribute.colorAccent; 
			}
		}

		public static int AttrColorControlNormal
		{
			get{ 
				return AndroidMinVersion(BuildVersionCodes.Lollipop) ? Android.Resource.Attribute.ColorControlNormal : Resource.Attribute.colorControlNormal; 
			}
		}

		//******************************************************************
		// Views
		//******************************************************************
		public static View Inflate( ViewGroup aViewGroup, int nResourceID )
		{
			LayoutInflater inflater = LayoutInflater.From(aViewGroup.Context);
			// The parent supplies layout parameters, but attachToRoot is false, so the caller must
			// add the returned view itself.
			return inflater.Inflate(nResourceID, aViewGroup, false);
		}

		//******************************************************************
		// Resources
		//******************************************************************
		public static int ScaleDP( this Context aContext, double nDP )
		{
			// Extension method on Context. With density 2.0, 16.4 dp gives 32.8, which rounds to
			// 33 px.
			double nScale = aContext.Resources.DisplayMetrics.Density;
			return (int) Math.Round( nScale * nDP );
		}

		public static float FloatScaleDP( Context aContext, float nDP )
		{
			// Same as ScaleDP but unrounded, for float-based drawing sizes.
			float nScale = aContext.Resources.DisplayMetrics.Density;
			return nScale * nDP;
		}

		public static int UnscaleDP( Context aContext, double nPixels )
		{
			// Inverse of ScaleDP. With density 3.0, 1080 px gives 360 dp.
			double nScale = aContext.Resources.DisplayMetrics.Density;
			return (int) Math.Round( nPixels / nScale );
		}

		public static float FloatUnscaleDP( Context aContext, float nPixels )
		{
			float nScale = aContext.Resources.DisplayMetrics.Density;
			return nPixels / nScale;
		}

		public static int ScaleSP( Context aContext, double nSP )
		{
			// ScaledDensity includes the user's font scale. With density 2 and font scale 1.15, 14
			// sp gives 32.2, which rounds to 32 px.
			double nScale = aContext.Resources.DisplayMetrics.ScaledDensity;
			return (int) Math.Round( nScale * nSP );
		}

		public static int WidthDP( Context aContext )
		{
			int nWidthDP = aContext.Resources.Configuration.ScreenWidthDp;
			// A value of 0 means the configuration does not define the width, so the pixel width
			// is converted to dp instead.
			if( nWidthDP == 0 )
			{
				nWidthDP = aContext.Resources.DisplayMetrics.WidthPixels;
				nWidthDP = Bot.UnscaleDP( aContext, nWidthDP );
			}
			return nWidthDP;
		}

		public static int HeightDP( Context aContext )
		{
			int nHeightDP = aContext.Resources.Configuration.ScreenHeightDp;
			// Same fallback as WidthDP, applied to the height.
			if( nHeightDP == 0 )
			{
				nHeightDP = aContext.Resources.DisplayMetrics.HeightPixels;
				nHeightDP = Bot.UnscaleDP( aContext, nHeightDP );
			}
			return nHeightDP;
		}

		public static float HMargin( Context aContext )
		{
			// GetDimension resolves the dimension resource to pixels for the current
			// configuration, as a float. The three accessors below work the same way.
			return aContext.Resources.GetDimension(Resource.Dimension.hmargin);
		}

		public static float VMargin( Context aContext )
		{
			return aContext.Resources.GetDimension(Resource.Dimension.vmargin);
		}

		public static float HPadding( Context aContext )
		{
			return aContext.Resources.GetDimension(Resource.Dimension.hpadding);
		}

		public static float VPadding( Context aContext )
		{
			return aContext.Resources.GetDimension(Resource.Dimension.vpadding);
		}

		public static string GetScreenDpi( Context aContext )
		{
			string sDpi;
			DisplayMetricsDensity nDensityDpi = aContext.Resources.DisplayMetrics.DensityDpi;

			// Named density buckets give a short prefix. Any other density comes out as its
			// number, so 420 returns "420dpi".
			switch( nDensityDpi )
			{
			case DisplayMetricsDensity.Low:			sDpi = "l";		break;	// 120dpi
			case DisplayMetricsDensity.Medium:		sDpi = "m";		break;	// 160dpi
			case DisplayMetricsDensity.Tv:			sDpi = "tv";	break;	// 213dpi
			case DisplayMetricsDensity.High:		sDpi = "h";		break;	// 240dpi
			case DisplayMetricsDensity.Xhigh:		sDpi = "xh";	break;	// 320dpi
			case DisplayMetricsDensity.Xxhigh:		sDpi = "xxh";	break;	// 480dpi
			case DisplayMetricsDensity.Xxxhigh:		sDpi = "xxxh";	break;	// 640dpi
			default:
				sDpi = ((int) nDensityDpi).ToString();
				break;
			}
			return sDpi + "dpi";
		}

		public static string GetScreenSize( Context aContext )
		{
			string sSize;
			// The mask keeps only the size bits, since ScreenLayout also carries other layout
			// bits. An unlisted value, such as 0, is returned as its number.
			ScreenLayout nSizeConfig = aContext.Resources.Configuration.ScreenLayout & ScreenLayout.SizeMask;

			switch( nSizeConfig)
			{
			case ScreenLayout.SizeSmall:				sSize = "small";	break;	// 320x426 dp   320x470 dp
			case ScreenLayout.SizeNormal:				sSize = "normal";	break;	// 320x470 dp   480x640 dp
			case ScreenLayout.SizeLarge:				sSize = "large";	break;	// 480x640 dp   540x720 dp
			case ScreenLayout.SizeXlarge:				sSize = "xlarge";	break;	// 720x960 dp   1280x~1000 dp
			default:
				sSize = ((int) nSizeConfig).ToString();
				break;
			}
			return sSize;
		}

		//******************************************************************
		// Keyboard
		//******************************************************************
		public static bool RequestFocus( Activity aActivity, View aView )
		{
			// The focus result is returned whether or not the keyboard appears, because
			// ShowSoftInput swallows its own errors.
			bool fToReturn = aView.RequestFocus();
			ShowSoftInput( aActivity, aView );
			return fToReturn;
		}

		//******************************************************************
		// Keyboard
		//******************************************************************
		public static Activity FindActivity( Context aContext )
		{
			if( aContext == null )
				return null;

			Activity aActivity = aContext as Activity;
			// Walks down the BaseContext chain of ContextWrapper layers, such as a theme wrapper
			// around an activity, until an Activity appears. Reaching a context that is not a
			// wrapper returns null.
			while( aActivity == null )
			{
				ContextWrapper aWrapper = aContext as ContextWrapper;
				if( aWrapper == null )
					break;

				aContext = aWrapper.BaseContext;
				aActivity = aContext as Activity;
			}

			return aActivity;
		}

		public static void ShowSoftInput( Activity aActivity, View aView )
		{
			// Any exception is swallowed, so a missing or failing input service simply leaves the
			// keyboard as it was.
			try
			{
				InputMethodManager aManager = aActivity.GetSystemService(Context.InputMethodService) as InputMethodManager;
				if( aManager != null )
					aManager.ShowSoftInput(aView, (ShowFlags) 0);
			}
			catch
			{
			}
		}

		public static void HideSoftInput( Activity aActivity, View aView = null )
		{
			try
			{
				InputMethodManager aManager = aActivity.GetSystemService(Context.InputMethodService) as InputMethodManager;
				if( aManager != null )
					aManager.HideSoftInputFromWindow( aView != null ? aView.WindowToken : aActivity.Window.DecorView.WindowToken, (HideSoftInputFlags) 0);
			}
			catch
			{
			}
		}

		public static void EditorAction( Object aSender, EditorActionEventArgs e, ImeAction nAction, Action fnAction )
		{
			// The matching IME action runs fnAction at once. A hardware key with an Unspecified
			// action is consumed on key-down and runs fnAction only on a key-up that was not
			// canceled, so one press fires once. Anything else is left unhandled for default
			// processing.
			if( e.ActionId == nAction )
			{
				fnAction();
				e.Handled = true;
			}
			else if( e.ActionId == ImeAction.Unspecified && e.Event != null )
			{
				KeyEvent aKey = e.Event;
				if( aKey.Action == KeyEventActions.Down )
					e.Handled = true;
				else if( aKey.Action == KeyEventActions.Up && (aKey.Flags&KeyEventFlags.Canceled) == 0 )
				{
					fnAction();
					e.Handled = true;
				}
			}
			else
				e.Handled = false;
		}
 
		//******************************************************************
		// FileProvider
		//******************************************************************
		public static Uri PrepareProvideFile( Context aContext, string sDir, string sFileName, out string sAbsolutePath )
		{
			// The authority is built from the application's package name plus ".fileprovider", so
			// a provider with exactly that authority must exist for GetUriForFile to accept it.
			string sFileProviderAuthority = aContext.ApplicationContext.PackageName + ".fileprovider";
			return PrepareProvideFile( aContext, sFileProviderAuthority, sDir, sFileName, out sAbsolutePath );
		}

		public static Uri PrepareProvideFile( Context aContext, string sAuthority, string sDir, string sFileName, out string sAbsolutePath )
		{
			// Creates sDir under the app's internal files directory; Mkdirs returning false for an
			// existing directory is ignored.
			Java.IO.File aParentDir = new Java.IO.File( aContext.FilesDir, sDir );
			aParentDir.Mkdirs();

			Java.IO.File aFile = new Java.IO.File( aParentDir, sFileName );
			// Any earlier file is removed but nothing new is created. The caller is expected to
			// write the content to sAbsolutePath.
			aFile.Delete();
			sAbsolutePath = aFile.AbsolutePath;

			Uri aUri = FileProvider.GetUriForFile( aContext, sAuthority, aFile );

			// Only the Java file wrappers are released; the returned URI and the path string stay
			// usable.
			aFile.Dispose();
			aFile = null;

			aParentDir.Dispose();
			aParentDir = null;

			return aUri;
		}

		//******************************************************************
		// Share
		//******************************************************************
		public static bool Share( Context aContext, string sMimeType, params Uri[] vUris )
		{
			// Null or empty input returns false without building an intent.
			if( vUris == null || vUris.Length == 0 )
				return false;

			// One URI uses ACTION_SEND with a single stream extra. Several use
			// ACTION_SEND_MULTIPLE with a parcelable list.
			bool fMultiple = (vUris.Length > 1);
			Intent aIntent = new Intent( fMultiple ? Intent.ActionSendMultiple : Intent.ActionSend );

			// A null or empty MIME type falls back to a generic binary type.
			if( sMimeType != null && sMimeType.Length > 0 )
				aIntent.SetType(sMimeType);
			else
				aIntent.SetType("application/octet-stream");

			if( fMultiple )
			{
				List<IParcelable> vParcelables = new List<IParcelable>();
				vParcelables.AddRange( vUris );
				aIntent.PutParcelableArrayListExtra(Intent.ExtraStream, vParcelables);
			}
			else
				aIntent.PutExtra(Intent.ExtraStream, vUris[0]);

			try
			{
				// The chooser is titled from this library's string resource. Any failure to start
				// it, or a null chooser, is reported as false.
				Intent aChoose = Intent.CreateChooser(aIntent, aContext.GetString(Resource.String.bot_share));
				if( aChoose == null )
					return false;

				aContext.StartActivity(aChoose);
				return true;
			}
			catch
			{
				return false;
			}
		}

        //*****************************************************************
        // Locale
        //*****************************************************************
        //Context for new locale by overriding Configuration
        public static Context LocalizeContext( Context aContext, Locale aLocale )
        {
            Configuration aConfiguration = new Configuration( aContext.Resources.Configuration );
            // The locale is set on a copy of the context's current Configuration object before a new context
            // is built from it.
            aConfiguration.SetLocale( aLocale );

            // The returned context uses the changed configuration, while aContext keeps its own
            // locale.
            return aContext.CreateConfigurationContext( aConfiguration );
        }

		//*****************************************************************
		// Google
		//*****************************************************************
		public static bool IsPlayServicesAvailable()
		{
			// Uses the application context, so no activity is needed. Any status other than
			// Success, such as missing or outdated, gives false.
			int nAvailable = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable( Android.App.Application.Context );
			return (nAvailable == ConnectionResult.Success);
		}
    }
}
