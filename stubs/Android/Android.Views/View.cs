// Stand-in for the Android platform: View. A view keeps its state (id, tag, visibility, enabled, selection,
// padding, background, layout parameters) and raises its events when the host acts on it (PerformClick, ...).
// Nothing is measured or drawn unless the app asks.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.StandIn;
using Android.Util;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
	public enum FocusSearchDirection { Forward = 2, Up = 33 }
	public enum MeasureSpecMode { Unspecified = 0, AtMost = int.MinValue, Exactly = 0x40000000 }

	public interface IViewParent : IJavaObject
	{
		void RequestLayout();
	}

	public interface IViewManager : IJavaObject
	{
		void AddView(View aView, ViewGroup.LayoutParams aParams);
		void RemoveView(View aView);
		void UpdateViewLayout(View aView, ViewGroup.LayoutParams aParams);
	}

	public partial class View : Java.Lang.Object
	{
		Context m_aContext;
		ViewStates m_nVisibility;
		bool m_fEnabled = true;

		public View(Context aContext) { m_aContext = aContext; }
		public View(Context aContext, IAttributeSet aAttrs) : this(aContext, aAttrs, 0) { }
		public View(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr) : this(aContext, aAttrs, nDefStyleAttr, 0) { }
		public View(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr, int nDefStyleRes)
		{
			m_aContext = aContext;
			if (aAttrs is XmlAttributeSet aXml)
				ReadViewAttributes(aXml);
		}
		protected View(IntPtr pHandle, JniHandleOwnership nTransfer) : base(pHandle, nTransfer) { }

		void ReadViewAttributes(XmlAttributeSet aXml)
		{
			string s = aXml.ValueOf("id");
			if (s != null) Id = ResourceTable.IdOfReference(s);
			s = aXml.ValueOf("visibility");
			if (s != null) m_nVisibility = s == "gone" ? ViewStates.Gone : s == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
			if (aXml.ValueOf("enabled") == "false") m_fEnabled = false;
			if (aXml.ValueOf("clickable") == "true") Clickable = true;
			if (aXml.ValueOf("focusable") == "true") Focusable = true;
			s = aXml.ValueOf("tag");
			if (s != null) Tag = XmlText.Of(s);
			s = aXml.ValueOf("contentDescription");
			if (s != null) ContentDescription = XmlText.Of(s);
			s = aXml.ValueOf("background");
			if (s != null && (s.StartsWith("#") || s.StartsWith("@color/"))) Background = new ColorDrawable(new Color(Resources.ParseColor(s)));
			else if (s != null && s.StartsWith("@drawable/")) Background = Resources.Device.GetDrawable(ResourceTable.IdOfReference(s));
			s = aXml.ValueOf("padding");
			if (s != null) { int n = (int)Resources.ParseDimension(s); SetPadding(n, n, n, n); }
			s = aXml.ValueOf("alpha");
			if (s != null) Alpha = float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
		}

		//---------------------------------------------------------------------
		// State

		public Context Context => m_aContext;
		public Resources Resources => m_aContext?.Resources ?? Resources.Device;
		public virtual int Id { get; set; } = -1;
		public virtual Java.Lang.Object Tag { get; set; }

		public virtual ViewStates Visibility
		{
			get => m_nVisibility;
			set
			{
				if (m_nVisibility == value) return;
				m_nVisibility = value;
				OnVisibilityChanged(this, value);
			}
		}

		protected virtual void OnVisibilityChanged(View aChangedView, ViewStates nVisibility) { }

		public virtual bool Enabled
		{
			get => m_fEnabled;
			set { m_fEnabled = value; RefreshDrawableState(); }
		}

		public bool Clickable { get; set; }
		public bool LongClickable { get; set; }
		public bool Focusable { get; set; }
		public virtual bool Selected { get; set; }
		public virtual bool Activated { get; set; }
		public virtual bool Pressed { get; set; }
		public bool IsFocused { get; private set; }
		public bool DuplicateParentStateEnabled { get; set; }
		public virtual float Alpha { get; set; } = 1f;
		public string ContentDescription { get; set; }
		public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }
		public IViewParent Parent { get; internal set; }

		public Drawable Background { get; set; }
		public void SetBackgroundColor(Color aColor) => Background = new ColorDrawable(aColor);
		public void SetBackgroundResource(int nResId) => Background = nResId == 0 ? null : Resources.GetDrawable(nResId);

		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }
		public virtual void SetPadding(int l, int t, int r, int b) { PaddingLeft = l; PaddingTop = t; PaddingRight = r; PaddingBottom = b; }

		public int Left { get; private set; }
		public int Top { get; private set; }
		public int Right { get; private set; }
		public int Bottom { get; private set; }
		public int Width => Right - Left;
		public int Height => Bottom - Top;
		public int MinimumWidth { get; private set; }
		public int MinimumHeight { get; private set; }
		public void SetMinimumWidth(int n) => MinimumWidth = n;
		public void SetMinimumHeight(int n) => MinimumHeight = n;
		protected virtual int SuggestedMinimumWidth => Math.Max(MinimumWidth, Background?.MinimumWidth ?? 0);
		protected virtual int SuggestedMinimumHeight => Math.Max(MinimumHeight, Background?.MinimumHeight ?? 0);
		public int ScrollX { get; private set; }
		public int ScrollY { get; private set; }
		public void ScrollTo(int x, int y) { ScrollX = x; ScrollY = y; }

		public bool DrawingCacheEnabled { get; set; }
		public Bitmap DrawingCache => Bitmap.CreateBitmap(Math.Max(1, Width), Math.Max(1, Height), Bitmap.Config.Argb8888);
		public void DestroyDrawingCache() { }

		//---------------------------------------------------------------------
		// Layout and drawing are the app's own: the stand-in only calls them when the app asks.

		protected virtual void OnMeasure(int nWidthSpec, int nHeightSpec)
			=> SetMeasuredDimension(GetDefaultSize(SuggestedMinimumWidth, nWidthSpec), GetDefaultSize(SuggestedMinimumHeight, nHeightSpec));

		protected void SetMeasuredDimension(int nWidth, int nHeight) { }

		public static int GetDefaultSize(int nSize, int nSpec) => MeasureSpec.GetMode(nSpec) == MeasureSpecMode.Unspecified ? nSize : MeasureSpec.GetSize(nSpec);

		public static int ResolveSize(int nSize, int nSpec)
		{
			switch (MeasureSpec.GetMode(nSpec))
			{
				case MeasureSpecMode.AtMost: return Math.Min(nSize, MeasureSpec.GetSize(nSpec));
				case MeasureSpecMode.Exactly: return MeasureSpec.GetSize(nSpec);
				default: return nSize;
			}
		}

		public void Layout(int l, int t, int r, int b)
		{
			bool fChanged = l != Left || t != Top || r != Right || b != Bottom;
			int nOldW = Width, nOldH = Height;
			Left = l; Top = t; Right = r; Bottom = b;
			if (fChanged)
				OnSizeChanged(Width, Height, nOldW, nOldH);
			OnLayout(fChanged, l, t, r, b);
		}

		protected virtual void OnLayout(bool fChanged, int l, int t, int r, int b) { }
		protected virtual void OnSizeChanged(int w, int h, int nOldW, int nOldH) { }
		protected virtual void OnDraw(Canvas aCanvas) { }
		protected virtual void OnFinishInflate() { }
		internal void FinishInflate() => OnFinishInflate();
		public void Invalidate() { }
		public virtual void RequestLayout() { }

		public void RefreshDrawableState() => DrawableStateChanged();
		protected virtual void DrawableStateChanged() { }

		protected virtual int[] OnCreateDrawableState(int nExtraSpace)
		{
			var vnState = new List<int>();
			if (Enabled) vnState.Add(Android.Resource.Attribute.StateEnabled);
			if (Selected) vnState.Add(Android.Resource.Attribute.StateSelected);
			if (Pressed) vnState.Add(Android.Resource.Attribute.StatePressed);
			if (IsFocused) vnState.Add(Android.Resource.Attribute.StateFocused);
			var vnResult = new int[vnState.Count + nExtraSpace];
			vnState.CopyTo(vnResult);
			return vnResult;
		}

		protected static int[] MergeDrawableStates(int[] vnBaseState, int[] vnAdditionalState)
		{
			int n = vnBaseState.Length - 1;
			while (n >= 0 && vnBaseState[n] == 0) n--;
			Array.Copy(vnAdditionalState, 0, vnBaseState, n + 1, vnAdditionalState.Length);
			return vnBaseState;
		}

		//---------------------------------------------------------------------
		// Window

		public bool IsAttachedToWindow { get; private set; }
		public Android.OS.IBinder WindowToken => IsAttachedToWindow ? s_aWindowToken : null;
		static readonly Android.OS.IBinder s_aWindowToken = new Android.OS.WindowToken();

		public bool IsShown
		{
			get
			{
				for (View v = this; v != null; v = v.Parent as View)
					if (v.Visibility != ViewStates.Visible)
						return false;
				return IsAttachedToWindow;
			}
		}

		internal virtual void DispatchAttachedToWindow()
		{
			if (IsAttachedToWindow) return;
			IsAttachedToWindow = true;
			OnAttachedToWindow();
		}

		internal virtual void DispatchDetachedFromWindow()
		{
			if (!IsAttachedToWindow) return;
			IsAttachedToWindow = false;
			// a closed window's view gives up the focus without telling
			if (FocusedView == this)
			{
				FocusedView = null;
				IsFocused = false;
			}
			OnDetachedFromWindow();
		}

		protected virtual void OnAttachedToWindow() { }
		protected virtual void OnDetachedFromWindow() { }

		public bool Post(Action fnAction) { Device.Post(fnAction, 0, this); return true; }
		public bool PostDelayed(Action fnAction, long nDelayMillis) { Device.Post(fnAction, nDelayMillis, this); return true; }

		//---------------------------------------------------------------------
		// Finding views

		public View FindViewById(int nId) => nId == -1 ? null : FindViewTraversal(nId);
		public T FindViewById<T>(int nId) where T : View => FindViewById(nId) as T;
		internal virtual View FindViewTraversal(int nId) => Id == nId ? this : null;
		internal virtual View FindViewWithTagTraversal(Java.Lang.Object oTag) => oTag != null && oTag.Equals(Tag) ? this : null;

		//---------------------------------------------------------------------
		// Focus

		public bool RequestFocus()
		{
			if (!Focusable && !(this is Android.Widget.EditText) || !IsAttachedToWindow && Parent == null)
				return false;
			SetFocus(true);
			return true;
		}

		internal void SetFocus(bool fFocus)
		{
			if (IsFocused == fFocus) return;
			if (fFocus && FocusedView != null && FocusedView != this)
				FocusedView.SetFocus(false);
			IsFocused = fFocus;
			FocusedView = fFocus ? this : FocusedView == this ? null : FocusedView;
			OnFocusChanged(fFocus, FocusSearchDirection.Forward, null);
			FocusChange?.Invoke(this, new FocusChangeEventArgs(fFocus));
		}

		internal static View FocusedView;

		protected virtual void OnFocusChanged(bool fGainFocus, FocusSearchDirection nDirection, Rect aPreviouslyFocusedRect) { }

		public View FocusSearch(FocusSearchDirection nDirection) => null;

		//---------------------------------------------------------------------
		// Events raised when the host acts

		public event EventHandler Click;
		public event EventHandler<LongClickEventArgs> LongClick;
		public event EventHandler<TouchEventArgs> Touch;
		public event EventHandler<FocusChangeEventArgs> FocusChange;
		public event EventHandler<KeyEventArgs> KeyPress;

		public bool HasOnClickListeners => Click != null;

		/// <summary>A tap: raises Click (the host's "tap").</summary>
		public virtual bool PerformClick()
		{
			bool fHandled = Click != null;
			Click?.Invoke(this, EventArgs.Empty);
			return fHandled;
		}

		/// <summary>A long press: raises LongClick, else opens the view's context menu.</summary>
		public virtual bool PerformLongClick()
		{
			bool fHandled = false;
			if (LongClick != null)
			{
				var aArgs = new LongClickEventArgs(true);
				LongClick(this, aArgs);
				fHandled |= aArgs.Handled;
			}
			if (!fHandled)
				fHandled = ShowContextMenu();
			return fHandled;
		}

		internal Android.App.Activity ContextMenuOwner { get; set; }

		public virtual bool ShowContextMenu() => ContextMenuOwner != null && ContextMenuOwner.OpenContextMenuFor(this, null);

		/// <summary>A touch: offered to the touch listeners, then OnTouchEvent.</summary>
		public virtual bool DispatchTouchEvent(MotionEvent aEvent)
		{
			if (Touch != null)
			{
				var aArgs = new TouchEventArgs(true, aEvent);
				Touch(this, aArgs);
				if (aArgs.Handled)
					return true;
			}
			return OnTouchEvent(aEvent);
		}

		public virtual bool OnTouchEvent(MotionEvent aEvent) => false;

		public virtual bool DispatchKeyEvent(KeyEvent aEvent)
		{
			if (KeyPress != null)
			{
				var aArgs = new KeyEventArgs(true, aEvent.KeyCode, aEvent);
				KeyPress(this, aArgs);
				if (aArgs.Handled)
					return true;
			}
			return aEvent.Action == KeyEventActions.Down ? OnKeyDown(aEvent.KeyCode, aEvent) : OnKeyUp(aEvent.KeyCode, aEvent);
		}

		public virtual bool OnKeyDown(Keycode nKeyCode, KeyEvent aEvent) => false;
		public virtual bool OnKeyUp(Keycode nKeyCode, KeyEvent aEvent) => false;

		//---------------------------------------------------------------------

		public class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool fHandled) { Handled = fHandled; }
			public bool Handled { get; set; }
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool fHandled, MotionEvent aEvent) { Handled = fHandled; Event = aEvent; }
			public bool Handled { get; set; }
			public MotionEvent Event { get; }
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool fHasFocus) { HasFocus = fHasFocus; }
			public bool HasFocus { get; }
		}

		public class KeyEventArgs : EventArgs
		{
			public KeyEventArgs(bool fHandled, Keycode nKeyCode, KeyEvent aEvent) { Handled = fHandled; KeyCode = nKeyCode; Event = aEvent; }
			public bool Handled { get; set; }
			public Keycode KeyCode { get; }
			public KeyEvent Event { get; }
		}

		public static class MeasureSpec
		{
			const int ModeMask = 0x3 << 30;
			public static int MakeMeasureSpec(int nSize, MeasureSpecMode nMode) => (nSize & ~ModeMask) | ((int)nMode & ModeMask);
			public static MeasureSpecMode GetMode(int nSpec) => (MeasureSpecMode)(nSpec & ModeMask);
			public static int GetSize(int nSpec) => nSpec & ~ModeMask;
		}
	}
}
