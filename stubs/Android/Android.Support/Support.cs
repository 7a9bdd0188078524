// Stand-in for the Android platform: the old Support library's names (V4, V7, Design). Each is its AndroidX or
// Material successor under the old name, so code that mixes both generations works on the same objects.
using Android.Content;
using Android.Util;

namespace Android.Support.V4
{
	internal static class NamespaceMarker { }
}

namespace Android.Support.V4.View
{
	internal static class NamespaceMarker { }
}

namespace Android.Support.V4.App
{
	public class ActivityCompat : AndroidX.Core.App.ActivityCompat { }
	public class NotificationCompat : AndroidX.Core.App.NotificationCompat { }
	public class NotificationManagerCompat : AndroidX.Core.App.NotificationManagerCompat
	{
		NotificationManagerCompat(Context aContext) : base(aContext) { }
		public static new NotificationManagerCompat From(Context aContext) => new NotificationManagerCompat(aContext);
	}

	public abstract class JobIntentService : AndroidX.Core.App.JobIntentService
	{
		protected JobIntentService() { }
	}
}

namespace Android.Support.V4.Content
{
	public class ContextCompat : AndroidX.Core.Content.ContextCompat { }
	public class FileProvider : AndroidX.Core.Content.FileProvider { }
}

namespace Android.Support.V4.Widget
{
	public class DrawerLayout : AndroidX.DrawerLayout.Widget.DrawerLayout
	{
		public DrawerLayout(Context aContext) : base(aContext) { }
		public DrawerLayout(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
		public DrawerLayout(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr) : base(aContext, aAttrs, nDefStyleAttr) { }
	}

	public class SwipeRefreshLayout : AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout
	{
		public SwipeRefreshLayout(Context aContext) : base(aContext) { }
		public SwipeRefreshLayout(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
	}
}

namespace Android.Support.V7.App
{
	public class ActionBarDrawerToggle : AndroidX.AppCompat.App.ActionBarDrawerToggle
	{
		public ActionBarDrawerToggle(Android.App.Activity aActivity, AndroidX.DrawerLayout.Widget.DrawerLayout aDrawer, AndroidX.AppCompat.Widget.Toolbar aToolbar, int nOpenRes, int nCloseRes) : base(aActivity, aDrawer, aToolbar, nOpenRes, nCloseRes) { }
	}
}

namespace Android.Support.V7.Widget
{
	public class AppCompatImageView : AndroidX.AppCompat.Widget.AppCompatImageView
	{
		public AppCompatImageView(Context aContext) : base(aContext) { }
		public AppCompatImageView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
	}

	public class Toolbar : AndroidX.AppCompat.Widget.Toolbar
	{
		public Toolbar(Context aContext) : base(aContext) { }
		public Toolbar(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
	}

	public class SearchView : AndroidX.AppCompat.Widget.SearchView
	{
		public SearchView(Context aContext) : base(aContext) { }
		public SearchView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
	}
}

namespace Android.Support.Design.Widget
{
	public class FloatingActionButton : Google.Android.Material.FloatingActionButton.FloatingActionButton
	{
		public FloatingActionButton(Context aContext) : base(aContext) { }
		public FloatingActionButton(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
	}

	public class NavigationView : Google.Android.Material.Navigation.NavigationView
	{
		public NavigationView(Context aContext) : base(aContext) { }
		public NavigationView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
	}

	public class TabLayout : Google.Android.Material.Tabs.TabLayout
	{
		public TabLayout(Context aContext) : base(aContext) { }
		public TabLayout(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
	}
}
