using System.Globalization;

using Android.App;

using Galvira.Banking;

namespace Galvira
{
	/// <summary>
	/// Class to start the banking applet from a calling activity like the launcher.
	/// </summary>
	internal static class Start
	{
		/// <summary>
		/// Starts the main activity of the Galvira Banking applet.
		/// </summary>
		/// <param name="aActivity">Calling activity.</param>
		/// <param name="nRequestCode">Request code for the <c>OnActivityResult</c> of the calling application.</param>
		
		public static void StartMainActivity(Activity aActivity, int nRequestCode)
		{
			// Culture setup is best effort; if creating the German culture throws, the activity
			// still starts with the current thread culture unchanged.
			try
			{
				CultureInfo aCultureInfo = new CultureInfo("de-DE", false);
				// Both formatting and resource lookup follow the same culture, so dates and
				// numbers match the UI language.
				System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = aCultureInfo;
			} 
			catch {}
			aActivity.StartActivityForResult(typeof(MainActivity), nRequestCode);
		}
	}
}
