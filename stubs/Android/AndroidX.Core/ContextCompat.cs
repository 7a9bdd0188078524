// Stand-in for the Android platform: AndroidX ContextCompat. The stand-in phone grants every permission the app
// asks for (as Activity.RequestPermissions does), so a permission check answers Granted.
using Android.Content;
using Android.Content.PM;

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		public static Permission CheckSelfPermission(Context aContext, string sPermission) => Permission.Granted;
	}
}
