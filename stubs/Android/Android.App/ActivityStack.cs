// Stand-in for the Android platform: the device's activity stack. Starting and finishing go through the main
// thread's queue as on a device; results come back to the caller before it resumes; implicit intents the device
// answers itself (document picker, camera) wait for the host; viewers and share sheets are recorded.
using System;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.StandIn;

namespace Android.App
{
	public static class ActivityStack
	{
		/// <summary>The class marked [Activity(MainLauncher = true)] in an assembly, or null.</summary>
		public static Type FindLauncher(Assembly aAssembly)
		{
			if (aAssembly == null)
				return null;
			return Types(aAssembly).FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
		}

		/// <summary>The class marked [Application] in an assembly, or null.</summary>
		public static Type FindApplication(Assembly aAssembly)
		{
			if (aAssembly == null)
				return null;
			return Types(aAssembly).FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<ApplicationAttribute>() != null);
		}

		static Type[] Types(Assembly aAssembly)
		{
			try { return aAssembly.GetTypes(); }
			catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
		}

		/// <summary>Make the app's Application object and call its OnCreate.</summary>
		public static Application CreateApplication(Type tApplication)
		{
			var aCtor = tApplication.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
			var aApp = aCtor != null
				? (Application)aCtor.Invoke(null)
				: (Application)Activator.CreateInstance(tApplication, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer }, null);
			Device.Application = aApp;
			aApp.OnCreate();
			return aApp;
		}

		internal static void Start(Context aFrom, Intent aIntent, int nRequestCode, AndroidX.Fragment.App.Fragment aFragment)
		{
			var aCaller = aFrom as Activity ?? aFragment?.Activity;
			if (aIntent.ComponentType != null)
			{
				if (typeof(Service).IsAssignableFrom(aIntent.ComponentType))
				{
					Service.Start(aFrom, aIntent);
					return;
				}
				if (!typeof(Activity).IsAssignableFrom(aIntent.ComponentType))
					throw new ActivityNotFoundException("Unable to find explicit activity class " + aIntent.ComponentType.FullName);
				var tActivity = aIntent.ComponentType;
				Device.Post(() => Launch(tActivity, aIntent, aCaller, nRequestCode, aFragment));
				return;
			}
			if (aIntent.Action == Intent.ActionChooser && aIntent.GetParcelableExtra(Intent.ExtraIntent) is Intent aTarget)
				aIntent = aTarget;
			if (aIntent.Action == Intent.ActionOpenDocument || aIntent.Action == Intent.ActionGetContent || aIntent.Action == Intent.ActionPick
				|| aIntent.Action == Android.Provider.MediaStore.ActionImageCapture)
			{
				// a new request replaces one the user left open
				Device.PendingRequest = new PendingRequest(aIntent, nRequestCode, aCaller, aFragment);
				return;
			}
			if (aIntent.ResolveActivity(null) == null)
				throw new ActivityNotFoundException("No Activity found to handle " + aIntent);
			Device.OutsideIntents.Add(aIntent);
		}

		internal static void StartFor(AndroidX.Fragment.App.Fragment aFragment, Intent aIntent, int nRequestCode) => Start(aFragment.RequireActivity(), aIntent, nRequestCode, aFragment);

		static void Launch(Type tActivity, Intent aIntent, Activity aCaller, int nRequestCode, AndroidX.Fragment.App.Fragment aFragment)
		{
			var aTop = Device.TopActivity;
			if (aIntent.Flags.HasFlag(ActivityFlags.ClearTask))
				foreach (var a in Device.Activities.ToArray())
					Remove(a, false);
			else if (aIntent.Flags.HasFlag(ActivityFlags.ClearTop) && Device.Activities.Any(a => a.GetType() == tActivity))
			{
				var aExisting = Device.Activities.Last(a => a.GetType() == tActivity);
				foreach (var a in Device.Activities.Skip(Device.Activities.ToList().IndexOf(aExisting) + 1).Reverse().ToArray())
					Remove(a, false);
				if (aIntent.Flags.HasFlag(ActivityFlags.SingleTop))
				{
					aExisting.Intent = aIntent;
					aExisting.OnNewIntentCore(aIntent);
					Resume(aExisting);
					return;
				}
				Remove(aExisting, false);
			}
			else if (aTop != null && aTop.GetType() == tActivity && (aIntent.Flags.HasFlag(ActivityFlags.SingleTop) || tActivity.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTop))
			{
				aTop.Intent = aIntent;
				aTop.OnNewIntentCore(aIntent);
				return;
			}
			aTop = Device.TopActivity;

			var aActivity = (Activity)Activator.CreateInstance(tActivity);
			aActivity.Attach(Device.Application);
			aActivity.Intent = aIntent;
			aActivity.m_aCaller = aCaller;
			aActivity.m_nRequestCode = nRequestCode;
			aActivity.m_aCallerFragment = aFragment;
			aActivity.m_sTheme = tActivity.GetCustomAttribute<ActivityAttribute>()?.Theme;
			if (aTop != null && aTop.IsResumed)
				aTop.PerformPause();
			Device.s_vActivities.Add(aActivity);
			aActivity.PerformCreate(null);
			if (aActivity.IsFinishing)
				return;
			aActivity.PerformStart();
			aActivity.PerformResume();
			if (aTop != null && aTop.IsStarted && Device.s_vActivities.Contains(aTop))
				aTop.PerformStop();
			if (aTop != null && aTop.Intent != null && aTop.Intent.Flags.HasFlag(ActivityFlags.NoHistory))
				Finish(aTop);
		}

		static void Resume(Activity aActivity)
		{
			if (!aActivity.IsStarted)
				aActivity.PerformRestart();
			if (!aActivity.IsResumed)
				aActivity.PerformResume();
		}

		internal static void Finish(Activity aActivity)
		{
			if (aActivity.IsFinishing)
				return;
			aActivity.IsFinishing = true;
			Device.Post(() => Remove(aActivity, true));
		}

		static void Remove(Activity aActivity, bool fResumeNext)
		{
			if (!Device.s_vActivities.Contains(aActivity))
				return;
			aActivity.IsFinishing = true;
			bool fWasTop = Device.TopActivity == aActivity;
			if (aActivity.IsResumed)
				aActivity.PerformPause();
			Device.s_vActivities.Remove(aActivity);
			foreach (var aDialog in Device.s_vDialogs.Where(d => d.OwnerActivity == aActivity).ToArray())
				Device.s_vDialogs.Remove(aDialog);
			if (aActivity.m_aCaller != null && aActivity.m_nRequestCode >= 0)
				aActivity.m_aCaller.m_vPendingResults.Add((aActivity.m_nRequestCode, aActivity.m_nResultCode, aActivity.m_aResultData, aActivity.m_aCallerFragment));
			var aNext = Device.TopActivity;
			if (fResumeNext && fWasTop && aNext != null)
				Resume(aNext);
			else if (aNext != null && aNext.IsResumed && aNext.m_vPendingResults.Count > 0)
			{
				aNext.PerformPause();
				aNext.PerformResume();
			}
			if (aActivity.IsStarted)
				aActivity.PerformStop();
			aActivity.PerformDestroy();
		}

		internal static void Recreate(Activity aActivity)
		{
			Device.Post(() =>
			{
				int nIndex = Device.s_vActivities.IndexOf(aActivity);
				if (nIndex < 0)
					return;
				var aState = new Bundle();
				aActivity.SaveState(aState);
				if (aActivity.IsResumed) aActivity.PerformPause();
				if (aActivity.IsStarted) aActivity.PerformStop();
				aActivity.PerformDestroy();
				var aNew = (Activity)Activator.CreateInstance(aActivity.GetType());
				aNew.Attach(Device.Application);
				aNew.Intent = aActivity.Intent;
				aNew.m_aCaller = aActivity.m_aCaller;
				aNew.m_nRequestCode = aActivity.m_nRequestCode;
				aNew.m_sTheme = aActivity.m_sTheme;
				Device.s_vActivities[nIndex] = aNew;
				aNew.PerformCreate(aState);
				if (aNew.IsFinishing)
					return;
				aNew.PerformStart();
				aNew.RestoreState(aState);
				if (nIndex == Device.s_vActivities.Count - 1)
					aNew.PerformResume();
			});
		}

		/// <summary>The back key, as a device sends it to the top activity.</summary>
		public static void Back()
		{
			var aTop = Device.TopActivity;
			if (aTop == null)
				return;
			aTop.DispatchKeyEvent(new Android.Views.KeyEvent(Android.Views.KeyEventActions.Down, Android.Views.Keycode.Back));
			aTop.DispatchKeyEvent(new Android.Views.KeyEvent(Android.Views.KeyEventActions.Up, Android.Views.Keycode.Back));
		}
	}

	public partial class Activity
	{
		internal void OnNewIntentCore(Intent aIntent) => OnNewIntent(aIntent);
		internal void SaveState(Bundle aState) => OnSaveInstanceState(aState);
		internal void RestoreState(Bundle aState) => OnRestoreInstanceState(aState);
	}
}
