// Stand-in for the Android platform: Firebase Cloud Messaging. There is no messaging server, so the device gets
// no push token (the token task ends without a result).
namespace Firebase.Messaging
{
	public class FirebaseMessaging : Java.Lang.Object
	{
		public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

		public Android.Gms.Tasks.Task GetToken() => new Android.Gms.Tasks.Task(null);
	}
}
