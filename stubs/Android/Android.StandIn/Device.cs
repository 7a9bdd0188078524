// Stand-in for the Android platform: the device itself. It holds what a phone would (data folder, the app's
// resources, the activity stack, open dialogs, toasts, notifications, the main thread's queue) and what the host
// hands in (a picked file, a camera picture, recognised text, Bluetooth devices, a biometric enrolment).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;

namespace Android.StandIn
{
	public static class Device
	{
		sealed class WorkItem
		{
			public long nDue;
			public long nSeq;
			public Action fnWork;
			public object oToken;
		}

		static readonly object s_aLock = new object();
		static readonly List<WorkItem> s_vQueue = new List<WorkItem>();
		static long s_nSeq;
		static int s_nUiThread = Environment.CurrentManagedThreadId;
		static string s_sDataDir;

		internal static readonly List<Activity> s_vActivities = new List<Activity>();
		internal static readonly List<Dialog> s_vDialogs = new List<Dialog>();
		internal static readonly Dictionary<string, Java.Lang.Object> s_vServices = new Dictionary<string, Java.Lang.Object>();
		internal static readonly List<(BroadcastReceiver, IntentFilter, Context)> s_vReceivers = new List<(BroadcastReceiver, IntentFilter, Context)>();

		/// <summary>Texts of the toasts and snackbars shown, oldest first.</summary>
		public static List<string> Toasts { get; } = new List<string>();
		/// <summary>Notifications posted (id, notification).</summary>
		public static Dictionary<int, Notification> Notifications { get; } = new Dictionary<int, Notification>();
		/// <summary>Alarms set through the AlarmManager.</summary>
		public static List<PendingIntent> Alarms { get; } = new List<PendingIntent>();
		/// <summary>What the app opened outside itself (viewer, share, mail, browser): the intents, oldest first.</summary>
		public static List<Intent> OutsideIntents { get; } = new List<Intent>();
		/// <summary>The text on the clipboard.</summary>
		public static ClipData Clipboard { get; set; }

		/// <summary>Picture file the camera sees (host's "camera PATH").</summary>
		public static string CameraPicture { get; set; }
		/// <summary>Text the text recogniser finds in the next picture it reads (host or test hands it in).</summary>
		public static string RecognisedText { get; set; }
		/// <summary>Whether a fingerprint is enrolled (not unless a test enrols one).</summary>
		public static bool BiometricEnrolled { get; set; }
		/// <summary>What the user does at the next biometric prompt: true = a matching finger, false = cancel.</summary>
		public static bool BiometricAccepts { get; set; } = true;
		/// <summary>The last known location (none unless the host sets one).</summary>
		public static Android.Locations.Location Location { get; set; }

		/// <summary>The app's Application object.</summary>
		public static Application Application { get; internal set; }
		/// <summary>The package name (from the [Application] Name's package or the resource class's namespace).</summary>
		public static string PackageName { get; set; } = "galvira";

		public static string DataDir
		{
			get
			{
				if (s_sDataDir == null)
					DataDir = Path.Combine(Path.GetTempPath(), "galvira-data");
				return s_sDataDir;
			}
			set
			{
				s_sDataDir = Path.GetFullPath(value);
				Directory.CreateDirectory(s_sDataDir);
			}
		}

		/// <summary>
		/// Start a new, empty device: the calling thread becomes the main (UI) thread; the data folder is kept
		/// unless one is given. Resources stay registered.
		/// </summary>
		public static void Reset(string sDataDir = null)
		{
			lock (s_aLock) s_vQueue.Clear();
			s_nUiThread = Environment.CurrentManagedThreadId;
			if (sDataDir != null)
				DataDir = sDataDir;
			s_vActivities.Clear();
			s_vDialogs.Clear();
			s_vServices.Clear();
			s_vReceivers.Clear();
			Toasts.Clear();
			Notifications.Clear();
			Alarms.Clear();
			OutsideIntents.Clear();
			Clipboard = null;
			CameraPicture = null;
			RecognisedText = null;
			BiometricEnrolled = false;
			BiometricAccepts = true;
			Location = null;
			Application = null;
			PendingRequest = null;
			Android.Bluetooth.BluetoothAdapter.ResetDevice();
			Android.BillingClient.Api.BillingClient.ResetDevice();
			Android.Content.PreferenceStore.ResetDevice();
			Activity.OpenMenu = null;
			Activity.CurrentActionMode = null;
			Android.Views.View.FocusedView = null;
			Android.Views.WindowManagerImpl.s_vOverlays.Clear();
			AndroidX.Lifecycle.ProcessLifecycleOwner.ResetDevice();
		}

		/// <summary>
		/// The resource contract: register the app's generated Resource class (nested Id, Layout, String, ... classes
		/// of const ints) and its Resources/ and Assets/ folders. Ids map to names by reflection over that class.
		/// </summary>
		public static void RegisterResources(Type tResource, string sResourcesDir, string sAssetsDir)
		{
			ResourceTable.Register(tResource, sResourcesDir, sAssetsDir);
			if (tResource.Namespace != null && PackageName == "galvira")
				PackageName = tResource.Namespace.ToLowerInvariant();
		}

		//---------------------------------------------------------------------
		// The main thread's queue

		public static bool IsUiThread => Environment.CurrentManagedThreadId == s_nUiThread;

		internal static long Now => Environment.TickCount64;

		/// <summary>Queue work for the main thread; it runs when the host pumps.</summary>
		public static void Post(Action fnWork, long nDelayMillis = 0, object oToken = null)
		{
			lock (s_aLock)
				s_vQueue.Add(new WorkItem { nDue = Now + Math.Max(0, nDelayMillis), nSeq = ++s_nSeq, fnWork = fnWork, oToken = oToken });
		}

		internal static void RemoveWork(Func<object, bool> fnMatch)
		{
			lock (s_aLock)
				s_vQueue.RemoveAll(w => w.oToken != null && fnMatch(w.oToken));
		}

		/// <summary>Whether work is queued (due now or later).</summary>
		public static bool HasPendingWork { get { lock (s_aLock) return s_vQueue.Count > 0; } }

		/// <summary>Run the queued work that is due, in order, including work it queues; returns how much ran.</summary>
		public static int Pump(int nMaxItems = 10000)
		{
			int nRan = 0;
			while (nRan < nMaxItems)
			{
				WorkItem aNext;
				lock (s_aLock)
				{
					long nNow = Now;
					aNext = s_vQueue.Where(w => w.nDue <= nNow).OrderBy(w => w.nDue).ThenBy(w => w.nSeq).FirstOrDefault();
					if (aNext == null)
						break;
					s_vQueue.Remove(aNext);
				}
				aNext.fnWork();
				nRan++;
			}
			return nRan;
		}

		/// <summary>Pump until fnDone holds, also waiting for delayed work and background threads, at most nTimeoutMillis.</summary>
		public static bool PumpUntil(Func<bool> fnDone, int nTimeoutMillis = 5000)
		{
			long nEnd = Now + nTimeoutMillis;
			while (true)
			{
				Pump();
				if (fnDone())
					return true;
				if (Now >= nEnd)
					return false;
				Thread.Sleep(10);
			}
		}

		/// <summary>Run work on the main thread now if called there, else queue it.</summary>
		internal static void RunOnMain(Action fnWork)
		{
			if (IsUiThread)
				fnWork();
			else
				Post(fnWork);
		}

		//---------------------------------------------------------------------
		// Activities, dialogs and requests the device answers

		public static IReadOnlyList<Activity> Activities => s_vActivities;
		public static Activity TopActivity => s_vActivities.Count == 0 ? null : s_vActivities[s_vActivities.Count - 1];

		/// <summary>Dialogs showing, the topmost last.</summary>
		public static IReadOnlyList<Dialog> Dialogs => s_vDialogs;
		public static Dialog TopDialog => s_vDialogs.Count == 0 ? null : s_vDialogs[s_vDialogs.Count - 1];

		/// <summary>An intent the device answers for the app (document picker, camera, ...), waiting for the host.</summary>
		public static PendingRequest PendingRequest { get; internal set; }

		/// <summary>Answer the waiting document picker with a file (null = the user cancels).</summary>
		public static bool AnswerDocument(string sPath)
		{
			var aRequest = PendingRequest;
			if (aRequest == null || !aRequest.IsDocument)
				return false;
			PendingRequest = null;
			if (sPath == null)
				aRequest.Deliver(Result.Canceled, null);
			else
				aRequest.Deliver(Result.Ok, new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(Path.GetFullPath(sPath)))));
			return true;
		}

		/// <summary>Answer the waiting camera intent with a picture file (null = the user cancels).</summary>
		public static bool AnswerCamera(string sPath)
		{
			var aRequest = PendingRequest;
			if (aRequest == null || !aRequest.IsCamera)
				return false;
			PendingRequest = null;
			if (sPath == null)
			{
				aRequest.Deliver(Result.Canceled, null);
				return true;
			}
			var aOutput = aRequest.Intent.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput) as Android.Net.Uri;
			if (aOutput != null)
				File.Copy(sPath, ContentStore.PathOf(aOutput), true);
			var aData = new Intent();
			aData.SetData(aOutput ?? Android.Net.Uri.FromFile(new Java.IO.File(Path.GetFullPath(sPath))));
			aRequest.Deliver(Result.Ok, aData);
			return true;
		}

		internal static void Broadcast(Context aSender, Intent aIntent)
		{
			foreach (var (aReceiver, aFilter, aContext) in s_vReceivers.ToArray())
				if (aFilter.Matches(aIntent))
					aReceiver.OnReceive(aContext, aIntent);
		}
	}

	/// <summary>An implicit intent the device itself answers (picker, camera) for an activity or fragment.</summary>
	public sealed class PendingRequest
	{
		internal PendingRequest(Intent aIntent, int nRequestCode, Activity aActivity, AndroidX.Fragment.App.Fragment aFragment)
		{
			Intent = aIntent;
			RequestCode = nRequestCode;
			Activity = aActivity;
			Fragment = aFragment;
		}

		public Intent Intent { get; }
		public int RequestCode { get; }
		public Activity Activity { get; }
		public AndroidX.Fragment.App.Fragment Fragment { get; }
		public bool IsDocument => Intent.Action == Intent.ActionOpenDocument || Intent.Action == Intent.ActionGetContent || Intent.Action == Intent.ActionPick;
		public bool IsCamera => Intent.Action == Android.Provider.MediaStore.ActionImageCapture;

		internal void Deliver(Result nResult, Intent aData)
		{
			Device.Post(() =>
			{
				if (Fragment != null)
					Fragment.OnActivityResult(RequestCode, (int)nResult, aData);
				else
					Activity.DispatchActivityResult(RequestCode, nResult, aData);
			});
		}
	}
}
