// Stand-in for the Android platform: Google Play services (availability check and the Task its clients hand
// back). The device has Play services; a task is done when it is handed back.
using System.Threading.Tasks;
using Android.Content;

namespace Android.Gms.Common
{
	public class GoogleApiAvailability : Java.Lang.Object
	{
		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

		public int IsGooglePlayServicesAvailable(Context aContext) => ConnectionResult.Success;
	}

	public static class ConnectionResult
	{
		public const int Success = 0;
		public const int ServiceMissing = 1;
	}
}

namespace Android.Gms.Tasks
{
	public class Task : Java.Lang.Object
	{
		public Task(Java.Lang.Object oResult) { Result = oResult; }

		public Java.Lang.Object Result { get; }
		public bool IsComplete => true;
	}
}

namespace Android.Gms.Extensions
{
	public static class TasksExtensions
	{
		public static Task<Java.Lang.Object> AsAsync(this Android.Gms.Tasks.Task aTask) => System.Threading.Tasks.Task.FromResult(aTask.Result);
	}
}
