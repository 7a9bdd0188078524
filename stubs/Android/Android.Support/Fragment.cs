// Stand-in for the Android platform: the old Support library's fragment names. They are the AndroidX classes
// under their old names (each derives from its AndroidX successor; every fragment manager and transaction is both).

namespace Android.Support.V4.App
{
	public class DialogFragment : AndroidX.Fragment.App.DialogFragment
	{
		public DialogFragment() { }
	}

	public class FragmentManager : AndroidX.Fragment.App.FragmentManager
	{
		internal FragmentManager(AndroidX.Fragment.App.FragmentActivity aHost) : base(aHost) { }
		public new FragmentTransaction BeginTransaction() => (FragmentTransaction)base.BeginTransaction();
	}

	public class FragmentTransaction : AndroidX.Fragment.App.FragmentTransaction
	{
		internal FragmentTransaction(AndroidX.Fragment.App.FragmentManager aManager) : base(aManager) { }
		public new FragmentTransaction Add(AndroidX.Fragment.App.Fragment aFragment, string sTag) => (FragmentTransaction)base.Add(aFragment, sTag);
	}
}
