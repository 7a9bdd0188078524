using Android.Content;
using Android.Net;
using Galvira.AppBase;
using Galvira.BotUtil;
using Galvira.FinModel;
using System;
using Uri = Android.Net.Uri;

namespace Galvira.BankingForms {

	#region HelpVideo static class

	/// <summary>Recommended behaviors for watching help videos.</summary>
	public static class HelpVideo {
		private const string APPPARAM_YOUTUBEVIDEOID = "YouTubeVideoID";

		/// <summary>Setting name for tracking whether user was asked whether to watch YouTube video.</summary>
		private const string SETTING_DIDASKYOUTUBEVIDEO = "DidAskYouTubeVideo";


		/// <summary>Indicates whether the user was already asked whether to watch YouTube video.</summary>
		public static bool DidAskYouTubeVideo {
			get { return LocalSettings.Settings.GetBoolValue(SETTING_DIDASKYOUTUBEVIDEO); }
			set { LocalSettings.Settings.SetBoolValue(SETTING_DIDASKYOUTUBEVIDEO, value); }
		}


		/// <summary>If YouTubeVideoID is specified, ask user whether to watch a YouTube video, and record that it was offered.</summary>
		public static void ConfirmWatchYouTubeVideo(Context aContext) {
			if (!HasYouTubeVideo) {
				return;
			}
			// Only a positive answer plays the video; the offer is recorded as made whatever the
			// user answers.
			BotDialogs.Question(aContext, null, Resource.String.helpvideo_askwatch, delegate(object a, DialogClickEventArgs e) {
				WatchYouTubeVideo(aContext, YouTubeVideoID);
			});
			DidAskYouTubeVideo = true;
		}


		public static bool HasYouTubeVideo {
			// An absent or empty app parameter means there is no video to offer.
			get { return !string.IsNullOrEmpty(YouTubeVideoID); }
		}


		/// <summary>Gets the YouTube video ID as configured for this package.</summary>
		public static string YouTubeVideoID {
			get { return App.Singleton.Manifest.GetAppParameter(APPPARAM_YOUTUBEVIDEOID); }
		}


		/// <summary>Launches YouTube app to display given YouTube video, or a browser if the app is missing.</summary>
		/// <param name="aContext">Context to use for starting the YouTube app.</param>
		/// <param name="sVideoID">YouTube ID of video to play.</param>
		public static void WatchYouTubeVideo(Context aContext, string sVideoID) {
			Intent intent = new Intent(Intent.ActionView, Uri.Parse("vnd.youtube:" + sVideoID));
			Intent intentBrowser = new Intent(Intent.ActionView, Uri.Parse("http://www.youtube.com/watch?v=" + sVideoID));

			try {
				// The vnd.youtube scheme opens the YouTube app when it is installed; otherwise
				// ActivityNotFoundException falls back to the web page.
				aContext.StartActivity(intent);
			}
			catch (ActivityNotFoundException) {
				// An exception thrown by this browser fallback is not caught by the handler below.
				aContext.StartActivity(intentBrowser);
			} catch (Exception e) {
				App.Singleton.Logging.Exception(e, "WatchYouTubeVideo()");
			}
		}
	}

	#endregion
}
