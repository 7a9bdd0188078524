// Stand-in for the Android platform: Window. A window has a decor view whose content frame
// (android.R.id.content) holds what SetContentView puts there; flags and attributes are kept.
using System;
using Android.Content;
using Android.Widget;

namespace Android.Views
{
	public abstract class Window : Java.Lang.Object
	{
		protected Window(Context aContext) { Context = aContext; }

		public Context Context { get; }
		public abstract View DecorView { get; }
		public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
		public void SetFlags(WindowManagerFlags nFlags, WindowManagerFlags nMask) => Attributes.Flags = (Attributes.Flags & ~nMask) | (nFlags & nMask);
		public void SetSoftInputMode(SoftInput nMode) => Attributes.SoftInputMode = nMode;
		public void SetLayout(int nWidth, int nHeight) { Attributes.Width = nWidth; Attributes.Height = nHeight; }
		public abstract void SetContentView(View aView);
	}

	internal sealed class PhoneWindow : Window
	{
		readonly FrameLayout m_aDecor;
		internal readonly FrameLayout ContentParent;

		internal PhoneWindow(Context aContext) : base(aContext)
		{
			m_aDecor = new FrameLayout(aContext);
			ContentParent = new FrameLayout(aContext) { Id = Android.Resource.Id.Content };
			m_aDecor.AddView(ContentParent);
		}

		public override View DecorView => m_aDecor;

		public override void SetContentView(View aView)
		{
			ContentParent.RemoveAllViews();
			if (aView != null)
				ContentParent.AddView(aView, aView.LayoutParameters ?? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
		}
	}
}
