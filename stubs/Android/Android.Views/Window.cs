// Stand-in for the Android platform: Window. A window has a decor view whose content frame
// (android.R.id.content) holds what SetContentView puts there; flags and attributes are kept.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;

namespace Android.Views
{
	public abstract class Window : Java.Lang.Object
	{
		protected Window(Context aContext) { Context = aContext; }

		public Context Context { get; }
		public abstract View DecorView { get; }
		public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
		public View CurrentFocus => View.FocusedView;
		public Color StatusBarColor { get; set; }
		public Color NavigationBarColor { get; set; }
		public void SetStatusBarColor(Color aColor) => StatusBarColor = aColor;
		public void SetNavigationBarColor(Color aColor) => NavigationBarColor = aColor;
		public void SetFlags(WindowManagerFlags nFlags, WindowManagerFlags nMask) => Attributes.Flags = (Attributes.Flags & ~nMask) | (nFlags & nMask);
		public void AddFlags(WindowManagerFlags nFlags) => Attributes.Flags |= nFlags;
		public void ClearFlags(WindowManagerFlags nFlags) => Attributes.Flags &= ~nFlags;
		public void SetSoftInputMode(SoftInput nMode) => Attributes.SoftInputMode = nMode;
		public void SetLayout(int nWidth, int nHeight) { Attributes.Width = nWidth; Attributes.Height = nHeight; }
		public void SetGravity(GravityFlags nGravity) => Attributes.Gravity = nGravity;
		public void SetBackgroundDrawable(Drawable aDrawable) { }
		public void SetBackgroundDrawableResource(int nResId) { }
		public void SetDimAmount(float f) => Attributes.DimAmount = f;
		public void SetWindowAnimations(int nResId) => Attributes.WindowAnimations = nResId;
		public void SetType(WindowManagerTypes nType) => Attributes.Type = nType;
		public bool RequestFeature(WindowFeatures nFeature) => true;
		public void SetTitle(Java.Lang.ICharSequence sTitle) { }
		public View FindViewById(int nId) => DecorView.FindViewById(nId);
		public T FindViewById<T>(int nId) where T : View => DecorView.FindViewById<T>(nId);
		public abstract void SetContentView(View aView);
		public void SetContentView(int nLayoutResId) => SetContentView(LayoutInflater.From(Context).Inflate(nLayoutResId, null));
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
