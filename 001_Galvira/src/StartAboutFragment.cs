using Android.OS;
using Android.Views;
using Android.Widget;

using Galvira.AppBase;
using Galvira.BotUtil;

namespace Galvira
{
	/// <summary>
	/// Fragment to show app info.
	/// </summary>
	internal class StartAboutFragment : BotFragment
	{
		/// <summary>
		/// Inflate the layout for the about panel when this fragment is ready.
		/// </summary>
		
		public override View OnCreateView(LayoutInflater aLayoutInflater, ViewGroup aViewGroup, Bundle aBundle)
		{
			App aApp = App.Singleton;
			
			// Passing false for attachToRoot leaves it to the fragment framework to add the
			// returned view to the container.
			View aView = aLayoutInflater.Inflate(Resource.Layout.StartAboutFragment, aViewGroup, false);
			
			TextView aTextView = (TextView)aView.FindViewById(Resource.Id.HeaderTextView);
			aTextView.Text = aApp.Manifest.AppFullName;
			
			string sText = 
				      GetString(Resource.String.Build)             + " " + aApp.AppBuild + "\r\n\r\n"
				    + aApp.Manifest.AppAbout     + "\r\n\r\n"
				    + aApp.Manifest.AppCopyright + "\r\n\r\n"
				    
				    + GetString(Resource.String.Screen)            + " "
				    + Bot.GetScreenSize(this.Activity)    + " "
				    + Bot.GetScreenDpi(this.Activity)     + " "
				    + Bot.WidthDP(this.Activity)          + "x"
					+ Bot.HeightDP(this.Activity)         + "\r\n"
					
					+ GetString(Resource.String.DataFolder)          + " "
					+ aApp.MyDocumentsPath;

			TextView aInfoTextView = (TextView)aView.FindViewById(Resource.Id.InfoTextView);
			aInfoTextView.Text = sText;
			
			View aOKButton = aView.FindViewById(Resource.Id.CloseButton);
			aOKButton.Click += new System.EventHandler(delegate
			{
				// Closing ends the whole hosting activity, not just this fragment.
				this.Activity.Finish();
			});
			
			return aView;
		}
	}
}
