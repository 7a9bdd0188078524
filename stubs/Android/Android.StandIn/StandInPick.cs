// Stand-in for the Android platform: what the host may act on besides plain views: the menus a view carries
// (toolbars, navigation views) and the items of tab bars.
using System.Collections.Generic;
using Android.Views;

namespace Android.StandIn
{
	public static class StandInPick
	{
		public static IEnumerable<Menu> MenusOf(View aView)
		{
			switch (aView)
			{
				case AndroidX.AppCompat.Widget.Toolbar t: yield return (Menu)t.Menu; break;
				case AndroidX.AppCompat.Widget.ActionMenuView a: yield return (Menu)a.Menu; break;
				case Google.Android.Material.Navigation.NavigationView n: yield return (Menu)n.Menu; break;
			}
		}

		public static bool Pick(View aView, string sPosition)
		{
			if (aView is Google.Android.Material.Tabs.TabLayout aTabs && int.TryParse(sPosition, out int n) && aTabs.GetTabAt(n) != null)
			{
				aTabs.GetTabAt(n).Select();
				return true;
			}
			return false;
		}
	}
}
