// Stand-in for the Android platform: AndroidX fragments. A fragment manager belongs to a FragmentActivity;
// transactions run on the main thread's queue and bring each fragment to its host's state
// (attach, create, create view into its container, start, resume, and back down), as on a device.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Views;

namespace AndroidX.Fragment.App
{
	public class Fragment : Java.Lang.Object, Android.Content.IComponentCallbacks
	{
		internal const int Initializing = 0, Created = 1, ViewCreated = 2, Started = 3, Resumed = 4;
		internal int m_nState;
		internal FragmentManager m_aManager;
		internal ViewGroup m_aContainer;

		public Fragment() { }

		public FragmentActivity Activity => m_aManager?.HostActivity;
		public Context Context => Activity;
		public Bundle Arguments { get; set; }
		public View View { get; internal set; }
		public string Tag { get; internal set; }
		public int Id { get; internal set; }
		public bool IsHidden { get; internal set; }
		public bool IsRemoving { get; internal set; }
		public bool RetainInstance { get; set; }
		public bool HasOptionsMenu { get; private set; }
		public FragmentManager ParentFragmentManager => m_aManager ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " not associated with a fragment manager.");
		public Android.Content.Res.Resources Resources => (Context ?? throw new Java.Lang.IllegalStateException("Fragment not attached to a context.")).Resources;
		public FragmentActivity RequireActivity() => Activity ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " not attached to an activity.");
		public Context RequireContext() => RequireActivity();

		public string GetString(int nResId) => Resources.GetString(nResId);
		public string GetText(int nResId) => Resources.GetText(nResId);

		//---------------------------------------------------------------------
		// Lifecycle

		public virtual void OnAttach(Context aContext) { }
		public virtual void OnAttach(Android.App.Activity aActivity) { }
		public virtual void OnCreate(Bundle aSavedInstanceState) { }
		public virtual View OnCreateView(LayoutInflater aInflater, ViewGroup aContainer, Bundle aSavedInstanceState) => null;
		public virtual void OnViewCreated(View aView, Bundle aSavedInstanceState) { }
		public virtual void OnActivityCreated(Bundle aSavedInstanceState) { }
		public virtual void OnViewStateRestored(Bundle aSavedInstanceState) { }
		public virtual void OnStart() { }
		public virtual void OnResume() { }
		public virtual void OnPause() { }
		public virtual void OnStop() { }
		public virtual void OnDestroyView() { }
		public virtual void OnDestroy() { }
		public virtual void OnDetach() { }
		public virtual void OnSaveInstanceState(Bundle aOutState) { }
		public virtual void OnLowMemory() { }
		public virtual void OnActivityResult(int nRequestCode, int nResultCode, Intent aData) { }
		public virtual void OnRequestPermissionsResult(int nRequestCode, string[] vsPermissions, [GeneratedEnum] Permission[] vnGrantResults) { }
		public virtual void OnCreateOptionsMenu(IMenu aMenu, MenuInflater aInflater) { }
		public virtual void OnPrepareOptionsMenu(IMenu aMenu) { }
		public virtual bool OnOptionsItemSelected(IMenuItem aItem) => false;
		public virtual void OnCreateContextMenu(IContextMenu aMenu, View aView, IContextMenuContextMenuInfo aMenuInfo) { }
		public virtual bool OnContextItemSelected(IMenuItem aItem) => false;

		//---------------------------------------------------------------------
		// Navigation

		public void StartActivityForResult(Intent aIntent, int nRequestCode) => ActivityStack_Start(aIntent, nRequestCode);
		void ActivityStack_Start(Intent aIntent, int nRequestCode) => FragmentManager.StartForFragment(this, aIntent, nRequestCode);

		public void RequestPermissions(string[] vsPermissions, int nRequestCode)
		{
			var vnGranted = Array.ConvertAll(vsPermissions, s => Permission.Granted);
			Device.Post(() => OnRequestPermissionsResult(nRequestCode, vsPermissions, vnGranted));
		}

		public override string ToString() => GetType().Name + "{" + (Tag ?? "") + "}";
	}

	public class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
	{
		public const int StyleNoTitle = 1;

		bool m_fCancelable = true;
		bool m_fDismissed;

		public DialogFragment() { }

		public Dialog Dialog { get; private set; }
		public bool ShowsDialog { get; set; } = true;
		public int Theme { get; private set; }
		public bool Cancelable { get => m_fCancelable; set { m_fCancelable = value; Dialog?.SetCancelable(value); } }
		public void SetStyle(int nStyle, int nTheme) => Theme = nTheme;

		public virtual Dialog OnCreateDialog(Bundle aSavedInstanceState) => new Dialog(RequireActivity(), Theme);
		public virtual void OnCancel(IDialogInterface aDialog) { }
		public virtual void OnDismiss(IDialogInterface aDialog)
		{
			if (!m_fDismissed)
				DismissInternal();
		}

		public void Show(FragmentManager aManager, string sTag)
		{
			m_fDismissed = false;
			aManager.BeginTransaction().Add(this, sTag).Commit();
		}

		public virtual void Dismiss() => DismissInternal();
		public virtual void DismissAllowingStateLoss() => DismissInternal();

		void DismissInternal()
		{
			if (m_fDismissed)
				return;
			m_fDismissed = true;
			Dialog?.Dismiss();
			m_aManager?.BeginTransaction().Remove(this).CommitAllowingStateLoss();
		}

		internal void CreateDialog()
		{
			if (!ShowsDialog)
				return;
			Dialog = OnCreateDialog(null);
			Dialog.SetCancelable(m_fCancelable);
			Dialog.SetOnCancelListener(this);
			Dialog.SetOnDismissListener(this);
		}

		internal void AttachView(View aView)
		{
			if (Dialog != null && aView != null)
				Dialog.SetContentView(aView);
		}

		internal void ShowDialog() => Dialog?.Show();
		internal void DestroyDialog()
		{
			if (Dialog != null && Dialog.IsShowing)
			{
				m_fDismissed = true;
				Dialog.Dismiss();
			}
		}
	}

	public class FragmentActivity : Android.App.Activity
	{
		FragmentManager m_aFragments;
		internal readonly Dictionary<View, Fragment> m_vContextMenuFragments = new Dictionary<View, Fragment>();

		public FragmentActivity() { }

		public FragmentManager SupportFragmentManager => m_aFragments ?? (m_aFragments = FragmentManager.Create(this));

		internal override void PerformCreate(Bundle aState)
		{
			base.PerformCreate(aState);
			SupportFragmentManager.DispatchState(Fragment.ViewCreated);
		}

		internal override void PerformStart()
		{
			base.PerformStart();
			SupportFragmentManager.DispatchState(Fragment.Started);
		}

		internal override void PerformResume()
		{
			base.PerformResume();
			SupportFragmentManager.DispatchState(Fragment.Resumed);
		}

		internal override void PerformPause()
		{
			SupportFragmentManager.DispatchState(Fragment.Started);
			base.PerformPause();
		}

		internal override void PerformStop()
		{
			SupportFragmentManager.DispatchState(Fragment.ViewCreated);
			base.PerformStop();
		}

		internal override void PerformDestroy()
		{
			SupportFragmentManager.DispatchState(Fragment.Initializing);
			base.PerformDestroy();
		}

		// Results for a fragment's request go to that fragment.
		internal override void DispatchActivityResult(int nRequestCode, Result nResult, Intent aData) => base.DispatchActivityResult(nRequestCode, nResult, aData);

		protected override void OnActivityResult(int nRequestCode, [GeneratedEnum] Result nResultCode, Intent aData) { }

		public override void OnRequestPermissionsResult(int nRequestCode, string[] vsPermissions, [GeneratedEnum] Permission[] vnGrantResults) { }

		public override void InvalidateOptionsMenu()
		{
			base.InvalidateOptionsMenu();
			if (m_aOptionsMenu != null && m_aFragments != null)
			{
				var vInflater = MenuInflater;
				foreach (var f in m_aFragments.ActiveFragments.Where(f => f.HasOptionsMenu))
				{
					f.OnCreateOptionsMenu(m_aOptionsMenu, vInflater);
					f.OnPrepareOptionsMenu(m_aOptionsMenu);
				}
			}
		}

		internal override bool OnMenuItemSelectedCore(IMenuItem aItem)
		{
			if (OnOptionsItemSelected(aItem))
				return true;
			return m_aFragments != null && m_aFragments.ActiveFragments.Where(f => f.HasOptionsMenu).Any(f => f.OnOptionsItemSelected(aItem));
		}

		internal override bool OnContextItemSelectedCore(IMenuItem aItem)
		{
			if (OnContextItemSelected(aItem))
				return true;
			return m_vContextMenuFragments.Values.Distinct().Any(f => f.OnContextItemSelected(aItem));
		}

		public override void OnCreateContextMenu(IContextMenu aMenu, View aView, IContextMenuContextMenuInfo aMenuInfo)
		{
			if (m_vContextMenuFragments.TryGetValue(aView, out var aFragment))
				aFragment.OnCreateContextMenu(aMenu, aView, aMenuInfo);
		}

		public virtual void OnAttachFragment(Fragment aFragment) { }
	}

	public class FragmentManager : Java.Lang.Object
	{
		readonly List<Fragment> m_vFragments = new List<Fragment>();
		int m_nState;

		internal FragmentManager(FragmentActivity aHost) { HostActivity = aHost; }

		// Every manager is also the Support library's manager: the app uses both names for the same thing.
		internal static FragmentManager Create(FragmentActivity aHost) => new Android.Support.V4.App.FragmentManager(aHost);

		internal FragmentActivity HostActivity { get; }
		internal IEnumerable<Fragment> ActiveFragments => m_vFragments.ToArray();

		public FragmentTransaction BeginTransaction() => new Android.Support.V4.App.FragmentTransaction(this);
		public Fragment FindFragmentByTag(string sTag) => m_vFragments.LastOrDefault(f => f.Tag == sTag);

		internal readonly List<FragmentTransaction> m_vPending = new List<FragmentTransaction>();

		public bool ExecutePendingTransactions()
		{
			var vPending = m_vPending.ToArray();
			foreach (var aTransaction in vPending)
				aTransaction.Run();
			return vPending.Length > 0;
		}

		internal void DispatchState(int nState)
		{
			m_nState = nState;
			foreach (var f in m_vFragments.ToArray())
				MoveTo(f, m_nState);
		}

		internal void Add(Fragment aFragment, int nContainerId, string sTag)
		{
			if (m_vFragments.Contains(aFragment))
				throw new Java.Lang.IllegalStateException("Fragment already added: " + aFragment);
			aFragment.m_aManager = this;
			aFragment.Id = nContainerId;
			aFragment.Tag = sTag ?? aFragment.Tag;
			aFragment.IsRemoving = false;
			m_vFragments.Add(aFragment);
			MoveTo(aFragment, m_nState);
		}

		internal void Remove(Fragment aFragment)
		{
			if (!m_vFragments.Contains(aFragment))
				return;
			aFragment.IsRemoving = true;
			MoveTo(aFragment, Fragment.Initializing);
			m_vFragments.Remove(aFragment);
			aFragment.m_aManager = null;
		}

		internal void Replace(int nContainerId, Fragment aFragment, string sTag)
		{
			foreach (var f in m_vFragments.Where(f => f.Id == nContainerId).ToArray())
				Remove(f);
			Add(aFragment, nContainerId, sTag);
		}

		/// <summary>A &lt;fragment&gt; tag in a layout: the fragment's view goes into the given container now.</summary>
		public void AddFromLayout(Fragment aFragment, ViewGroup aContainer, string sTag)
		{
			aFragment.m_aManager = this;
			aFragment.Id = aContainer.Id;
			aFragment.Tag = sTag;
			m_vFragments.Add(aFragment);
			aFragment.m_aContainer = aContainer;
			MoveTo(aFragment, Math.Max(m_nState, Fragment.ViewCreated));
		}

		View FindContainer(int nId)
		{
			if (nId == 0) return null;
			return HostActivity?.FindViewById(nId);
		}

		void MoveTo(Fragment f, int nTarget)
		{
			while (f.m_nState < nTarget)
			{
				switch (f.m_nState)
				{
					case Fragment.Initializing:
						f.OnAttach((Context)HostActivity);
						f.OnAttach((Android.App.Activity)HostActivity);
						HostActivity?.OnAttachFragment(f);
						f.OnCreate(null);
						f.m_nState = Fragment.Created;
						break;
					case Fragment.Created:
						var aDialogFragment = f as DialogFragment;
						aDialogFragment?.CreateDialog();
						var aContainer = f.m_aContainer ?? FindContainer(f.Id) as ViewGroup;
						if (aContainer == null && aDialogFragment == null && f.Id != 0)
							throw new Java.Lang.IllegalArgumentException("No view found for id 0x" + f.Id.ToString("x") + " (" + (ResourceTable.NameOf("id", f.Id) ?? "unknown") + ") for fragment " + f);
						var aView = f.OnCreateView(LayoutInflater.From(HostActivity), aDialogFragment != null ? null : aContainer, null);
						f.View = aView;
						f.m_aContainer = aContainer;
						if (aView != null)
						{
							if (aDialogFragment != null)
								aDialogFragment.AttachView(aView);
							else if (aContainer != null && aView.Parent == null)
								aContainer.AddView(aView);
							if (f.IsHidden) aView.Visibility = ViewStates.Gone;
						}
						f.m_nState = Fragment.ViewCreated;
						if (aView != null) f.OnViewCreated(aView, null);
						f.OnActivityCreated(null);
						f.OnViewStateRestored(null);
						break;
					case Fragment.ViewCreated:
						f.OnStart();
						f.m_nState = Fragment.Started;
						(f as DialogFragment)?.ShowDialog();
						break;
					case Fragment.Started:
						f.OnResume();
						f.m_nState = Fragment.Resumed;
						break;
				}
			}
			while (f.m_nState > nTarget)
			{
				switch (f.m_nState)
				{
					case Fragment.Resumed:
						f.OnPause();
						f.m_nState = Fragment.Started;
						break;
					case Fragment.Started:
						f.OnStop();
						f.m_nState = Fragment.ViewCreated;
						break;
					case Fragment.ViewCreated:
						f.OnDestroyView();
						(f as DialogFragment)?.DestroyDialog();
						if (f.View?.Parent is ViewGroup aParent)
							aParent.RemoveView(f.View);
						f.View = null;
						f.m_aContainer = null;
						f.m_nState = Fragment.Created;
						break;
					case Fragment.Created:
						f.OnDestroy();
						f.OnDetach();
						f.m_nState = Fragment.Initializing;
						break;
				}
			}
		}

		internal static void StartForFragment(Fragment aFragment, Intent aIntent, int nRequestCode) => Android.App.ActivityStack.StartFor(aFragment, aIntent, nRequestCode);
	}

	public abstract class FragmentTransaction : Java.Lang.Object
	{
		readonly FragmentManager m_aManager;
		readonly List<Action> m_vOps = new List<Action>();
		bool m_fCommitted;

		internal FragmentTransaction(FragmentManager aManager) { m_aManager = aManager; }

		FragmentTransaction Op(Action fnOp) { m_vOps.Add(fnOp); return this; }

		public FragmentTransaction Add(Fragment aFragment, string sTag) => Op(() => m_aManager.Add(aFragment, 0, sTag));
		public FragmentTransaction Replace(int nContainerId, Fragment aFragment) => Op(() => m_aManager.Replace(nContainerId, aFragment, null));
		public FragmentTransaction Replace(int nContainerId, Fragment aFragment, string sTag) => Op(() => m_aManager.Replace(nContainerId, aFragment, sTag));
		public FragmentTransaction Remove(Fragment aFragment) => Op(() => m_aManager.Remove(aFragment));

		internal void Run()
		{
			if (!m_aManager.m_vPending.Remove(this))
				return;
			foreach (var fnOp in m_vOps)
				fnOp();
		}

		int Schedule()
		{
			if (m_fCommitted)
				throw new Java.Lang.IllegalStateException("commit already called");
			m_fCommitted = true;
			m_aManager.m_vPending.Add(this);
			Device.Post(Run);
			return 1;
		}

		public int Commit() => Schedule();
		public int CommitAllowingStateLoss() => Schedule();
	}

	public abstract class FragmentPagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
	{
		readonly FragmentManager m_aManager;
		readonly Dictionary<int, Fragment> m_vMade = new Dictionary<int, Fragment>();

		protected FragmentPagerAdapter(FragmentManager aManager) { m_aManager = aManager; }

		public abstract Fragment GetItem(int nPosition);
		public virtual long GetItemId(int nPosition) => nPosition;

		internal override View PageView(ViewGroup aContainer, int nPosition)
		{
			if (!m_vMade.TryGetValue(nPosition, out var aFragment))
			{
				aFragment = GetItem(nPosition);
				m_vMade[nPosition] = aFragment;
				m_aManager.Add(aFragment, aContainer.Id, "android:switcher:" + aContainer.Id + ":" + GetItemId(nPosition));
			}
			return aFragment.View;
		}
	}
}

namespace Android.Content
{
	public interface IComponentCallbacks : Android.Runtime.IJavaObject { }
}
