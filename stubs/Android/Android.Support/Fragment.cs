// Stand-in for the Android platform: the old Support library's fragment names. They are the AndroidX classes
// under their old names (each derives from its AndroidX successor; every fragment manager and transaction is both).
using System;
using Android.Runtime;

namespace Android.Support.V4.App
{
	public class Fragment : AndroidX.Fragment.App.Fragment
	{
		public Fragment() { }
		protected Fragment(IntPtr pHandle, JniHandleOwnership nTransfer) : base(pHandle, nTransfer) { }
		public new FragmentManager FragmentManager => (FragmentManager)base.FragmentManager;
	}

	public class DialogFragment : AndroidX.Fragment.App.DialogFragment
	{
		public DialogFragment() { }
		protected DialogFragment(IntPtr pHandle, JniHandleOwnership nTransfer) : base(pHandle, nTransfer) { }
		public new FragmentManager FragmentManager => (FragmentManager)base.FragmentManager;
	}

	public class FragmentActivity : AndroidX.Fragment.App.FragmentActivity
	{
		public FragmentActivity() { }
		protected FragmentActivity(IntPtr pHandle, JniHandleOwnership nTransfer) : base(pHandle, nTransfer) { }
		public new FragmentManager SupportFragmentManager => (FragmentManager)base.SupportFragmentManager;
	}

	public class FragmentManager : AndroidX.Fragment.App.FragmentManager
	{
		internal FragmentManager(AndroidX.Fragment.App.FragmentActivity aHost, AndroidX.Fragment.App.Fragment aParent) : base(aHost, aParent) { }
		public new FragmentTransaction BeginTransaction() => (FragmentTransaction)base.BeginTransaction();
		public new Fragment FindFragmentByTag(string sTag) => base.FindFragmentByTag(sTag) as Fragment;
	}

	public class FragmentTransaction : AndroidX.Fragment.App.FragmentTransaction
	{
		internal FragmentTransaction(AndroidX.Fragment.App.FragmentManager aManager) : base(aManager) { }
		public new FragmentTransaction Add(AndroidX.Fragment.App.Fragment aFragment, string sTag) => (FragmentTransaction)base.Add(aFragment, sTag);
		public new FragmentTransaction Add(int nContainerId, AndroidX.Fragment.App.Fragment aFragment) => (FragmentTransaction)base.Add(nContainerId, aFragment);
		public new FragmentTransaction Add(int nContainerId, AndroidX.Fragment.App.Fragment aFragment, string sTag) => (FragmentTransaction)base.Add(nContainerId, aFragment, sTag);
		public new FragmentTransaction Replace(int nContainerId, AndroidX.Fragment.App.Fragment aFragment) => (FragmentTransaction)base.Replace(nContainerId, aFragment);
		public new FragmentTransaction Replace(int nContainerId, AndroidX.Fragment.App.Fragment aFragment, string sTag) => (FragmentTransaction)base.Replace(nContainerId, aFragment, sTag);
		public new FragmentTransaction Replace(int nContainerId, Java.Lang.Class aClass, Android.OS.Bundle aArgs) => (FragmentTransaction)base.Replace(nContainerId, aClass, aArgs);
		public new FragmentTransaction Remove(AndroidX.Fragment.App.Fragment aFragment) => (FragmentTransaction)base.Remove(aFragment);
	}
}
