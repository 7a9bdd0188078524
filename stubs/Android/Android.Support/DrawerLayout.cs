// Stand-in for the Android platform: the old Support library's DrawerLayout, which is the AndroidX one under its
// old name.
using Android.Content;
using Android.Util;

namespace Android.Support.V4.Widget
{
	public class DrawerLayout : AndroidX.DrawerLayout.Widget.DrawerLayout
	{
		public DrawerLayout(Context aContext) : base(aContext) { }
		public DrawerLayout(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
		public DrawerLayout(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr) : base(aContext, aAttrs, nDefStyleAttr) { }
	}
}
