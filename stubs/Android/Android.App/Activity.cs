// Stand-in for the Android platform: Activity and Application. The lifecycle runs through the device's activity
// stack (ActivityStack); results, permissions, menus and the back key come the way a device sends them.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
	public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

	public partial class Activity : ContextThemeWrapper
	{
		Window m_aWindow;
		internal Menu m_aOptionsMenu;
		internal readonly List<View> m_vContextMenuViews = new List<View>();
		internal readonly List<(int, Result, Intent, AndroidX.Fragment.App.Fragment)> m_vPendingResults = new List<(int, Result, Intent, AndroidX.Fragment.App.Fragment)>();
		internal Result m_nResultCode = Result.Canceled;
		internal Intent m_aResultData;
		internal Activity m_aCaller;
		internal int m_nRequestCode = -1;
		internal AndroidX.Fragment.App.Fragment m_aCallerFragment;
		internal string m_sTheme;

		public Activity() : base() { }

		/// <summary>The open context or popup menu the host can pick from (null if none).</summary>
		public static Menu OpenMenu { get; internal set; }
		/// <summary>The contextual action bar (choice mode), if one is up.</summary>
		public static ActionMode CurrentActionMode { get; internal set; }

		public Intent Intent { get; set; }
		public Window Window => m_aWindow ?? (m_aWindow = new PhoneWindow(this));
		public IWindowManager WindowManager => (IWindowManager)GetSystemService(WindowService);
		public LayoutInflater LayoutInflater => LayoutInflater.From(this);
		public virtual MenuInflater MenuInflater => new MenuInflater(this);
		public bool IsFinishing { get; internal set; }
		public bool IsDestroyed { get; internal set; }
		internal bool IsResumed { get; set; }
		internal bool IsStarted { get; set; }
		internal override string ThemeName => m_sTheme;

		string m_sTitle;
		public string Title { get => m_sTitle; set => m_sTitle = value; }

		//---------------------------------------------------------------------
		// Content

		public virtual void SetContentView(int nLayoutResId) => ((PhoneWindow)Window).SetContentView(LayoutInflater.Inflate(nLayoutResId, ((PhoneWindow)Window).ContentParent, false));
		public virtual void SetContentView(View aView) => ((PhoneWindow)Window).SetContentView(aView);
		public View FindViewById(int nId) => Window.DecorView.FindViewById(nId);
		public T FindViewById<T>(int nId) where T : View => Window.DecorView.FindViewById<T>(nId);

		//---------------------------------------------------------------------
		// Lifecycle (called by the activity stack)

		protected virtual void OnCreate(Bundle aSavedInstanceState) { }
		protected virtual void OnPostCreate(Bundle aSavedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnRestart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPostResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnSaveInstanceState(Bundle aOutState) { }
		protected virtual void OnRestoreInstanceState(Bundle aSavedInstanceState) { }
		protected virtual void OnNewIntent(Intent aIntent) { }
		protected virtual void OnActivityResult(int nRequestCode, [GeneratedEnum] Result nResultCode, Intent aData) { }
		public virtual void OnConfigurationChanged(Configuration aNewConfig) { }
		public virtual void OnUserInteraction() { }
		public virtual bool OnSearchRequested() => false;
		public virtual void OnRequestPermissionsResult(int nRequestCode, string[] vsPermissions, [GeneratedEnum] Permission[] vnGrantResults) { }

		internal virtual void PerformCreate(Bundle aState)
		{
			OnCreate(aState);
			OnPostCreate(aState);
		}

		internal virtual void PerformStart()
		{
			IsStarted = true;
			OnStart();
			AndroidX.Lifecycle.ProcessLifecycleOwner.ActivityStarted();
		}

		internal virtual void PerformRestart()
		{
			OnRestart();
			PerformStart();
		}

		internal virtual void PerformResume()
		{
			var vResults = m_vPendingResults.ToArray();
			m_vPendingResults.Clear();
			foreach (var (nRequest, nResult, aData, aFragment) in vResults)
				if (aFragment != null)
					aFragment.OnActivityResult(nRequest, (int)nResult, aData);
				else
					OnActivityResult(nRequest, nResult, aData);
			IsResumed = true;
			OnResume();
			OnPostResume();
			Window.DecorView.DispatchAttachedToWindow();
			if (m_aOptionsMenu == null)
				InvalidateOptionsMenu();
		}

		internal virtual void PerformPause()
		{
			IsResumed = false;
			OnPause();
		}

		internal virtual void PerformStop()
		{
			IsStarted = false;
			OnStop();
			AndroidX.Lifecycle.ProcessLifecycleOwner.ActivityStopped();
		}

		internal virtual void PerformDestroy()
		{
			IsDestroyed = true;
			OnDestroy();
			Window.DecorView.DispatchDetachedFromWindow();
		}

		/// <summary>A result for this activity (or one of its fragments); delivered before it resumes.</summary>
		internal virtual void DispatchActivityResult(int nRequestCode, Result nResult, Intent aData)
		{
			if (IsResumed)
				OnActivityResult(nRequestCode, nResult, aData);
			else
				m_vPendingResults.Add((nRequestCode, nResult, aData, null));
		}

		//---------------------------------------------------------------------
		// Navigation

		public virtual void StartActivityForResult(Intent aIntent, int nRequestCode) => ActivityStack.Start(this, aIntent, nRequestCode, null);
		public void StartActivityForResult(Type tActivity, int nRequestCode) => StartActivityForResult(new Intent(this, tActivity), nRequestCode);
		public override void StartActivity(Intent aIntent) => ActivityStack.Start(this, aIntent, -1, null);

		public void SetResult(Result nResultCode) { m_nResultCode = nResultCode; m_aResultData = null; }
		public void SetResult(Result nResultCode, Intent aData) { m_nResultCode = nResultCode; m_aResultData = aData; }

		public virtual void Finish() => ActivityStack.Finish(this);
		public virtual void Recreate() => ActivityStack.Recreate(this);
		public void RunOnUiThread(Action fnAction) => Device.RunOnMain(fnAction);

		// The user grants what the app asks for.
		public void RequestPermissions(string[] vsPermissions, int nRequestCode)
		{
			var vnGranted = Array.ConvertAll(vsPermissions, s => Permission.Granted);
			Device.Post(() => OnRequestPermissionsResult(nRequestCode, vsPermissions, vnGranted));
		}

		//---------------------------------------------------------------------
		// Keys and the back button

		public virtual void OnBackPressed() => Finish();

		public virtual bool OnKeyDown(Keycode nKeyCode, KeyEvent aEvent) => nKeyCode == Keycode.Back;

		public virtual bool OnKeyUp(Keycode nKeyCode, KeyEvent aEvent)
		{
			if (nKeyCode == Keycode.Back && !aEvent.IsCanceled)
			{
				OnBackPressed();
				return true;
			}
			return false;
		}

		public virtual bool DispatchKeyEvent(KeyEvent aEvent)
		{
			OnUserInteraction();
			if (View.FocusedView != null && View.FocusedView.DispatchKeyEvent(aEvent))
				return true;
			return aEvent.Action == KeyEventActions.Down ? OnKeyDown(aEvent.KeyCode, aEvent) : OnKeyUp(aEvent.KeyCode, aEvent);
		}

		//---------------------------------------------------------------------
		// Menus

		public virtual bool OnCreateOptionsMenu(IMenu aMenu) => true;
		public virtual bool OnPrepareOptionsMenu(IMenu aMenu) => true;
		public virtual bool OnOptionsItemSelected(IMenuItem aItem) => false;

		/// <summary>The options menu as the action bar shows it (null if the activity makes none).</summary>
		public Menu OptionsMenu => m_aOptionsMenu;

		public virtual void InvalidateOptionsMenu()
		{
			var aMenu = new Menu(this);
			aMenu.OnItemPicked = i => OnMenuItemSelectedCore(i);
			if (OnCreateOptionsMenu(aMenu) && OnPrepareOptionsMenu(aMenu))
				m_aOptionsMenu = aMenu;
			else
				m_aOptionsMenu = null;
		}

		internal virtual bool OnMenuItemSelectedCore(IMenuItem aItem) => OnOptionsItemSelected(aItem);

		public virtual void OnCreateContextMenu(IContextMenu aMenu, View aView, IContextMenuContextMenuInfo aMenuInfo) { }
		public virtual bool OnContextItemSelected(IMenuItem aItem) => false;
		public virtual void OnContextMenuClosed(IMenu aMenu) { }

		public void RegisterForContextMenu(View aView)
		{
			aView.ContextMenuOwner = this;
			aView.LongClickable = true;
			m_vContextMenuViews.Add(aView);
		}

		public void UnregisterForContextMenu(View aView)
		{
			if (aView.ContextMenuOwner == this)
				aView.ContextMenuOwner = null;
			m_vContextMenuViews.Remove(aView);
		}

		public void CloseContextMenu()
		{
			if (OpenMenu != null)
			{
				var aMenu = OpenMenu;
				OpenMenu = null;
				OnContextMenuClosed(aMenu);
			}
		}

		internal bool OpenContextMenuFor(View aView, IContextMenuContextMenuInfo aInfo)
		{
			var aMenu = new Menu(this) { MenuInfo = aInfo };
			aMenu.OnItemPicked = i =>
			{
				OpenMenu = null;
				return OnContextItemSelectedCore(i);
			};
			OnCreateContextMenu(aMenu, aView, aInfo);
			if (aMenu.Size() == 0)
				return false;
			OpenMenu = aMenu;
			return true;
		}

		internal virtual bool OnContextItemSelectedCore(IMenuItem aItem) => OnContextItemSelected(aItem);
	}

	public class Application : ContextWrapper
	{
		public Application() : base(null) { }
		protected Application(IntPtr pHandle, JniHandleOwnership nTransfer) : base(pHandle, nTransfer) { }

		/// <summary>The application's context (the app's Application object once it is made).</summary>
		public static Context Context => (Context)Device.Application ?? s_aFallback;
		static readonly Context s_aFallback = new Application();

		public virtual void OnCreate() { }

	}
}
