// Stand-in for the Android platform: ViewGroup (children in order, layout parameters kept, attach/detach
// passed down to the children).
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Content;
using Android.Runtime;
using Android.StandIn;
using Android.Util;

namespace Android.Views
{
	public abstract class ViewGroup : View, IViewParent, IViewManager
	{
		readonly List<View> m_vChildren = new List<View>();

		protected ViewGroup(Context aContext) : base(aContext) { }
		protected ViewGroup(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
		protected ViewGroup(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr) : base(aContext, aAttrs, nDefStyleAttr) { }
		protected ViewGroup(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr, int nDefStyleRes) : base(aContext, aAttrs, nDefStyleAttr, nDefStyleRes) { }
		protected ViewGroup(IntPtr pHandle, JniHandleOwnership nTransfer) : base(pHandle, nTransfer) { }

		public virtual int ChildCount => m_vChildren.Count;
		public virtual View GetChildAt(int nIndex) => nIndex >= 0 && nIndex < ChildCount ? ChildrenForRead[nIndex] : null;
		public int IndexOfChild(View aChild) => ChildrenForRead.IndexOf(aChild);
		internal virtual List<View> ChildrenForRead => m_vChildren;
		internal List<View> Children => m_vChildren;

		public void AddView(View aChild) => AddView(aChild, -1);
		public void AddView(View aChild, int nIndex) => AddView(aChild, nIndex, aChild.LayoutParameters ?? GenerateDefaultLayoutParams());
		public virtual void AddView(View aChild, LayoutParams aParams) => AddView(aChild, -1, aParams);

		public virtual void AddView(View aChild, int nIndex, LayoutParams aParams)
		{
			if (aChild.Parent != null)
				throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			aChild.LayoutParameters = aParams;
			aChild.Parent = this;
			if (nIndex < 0 || nIndex > m_vChildren.Count)
				m_vChildren.Add(aChild);
			else
				m_vChildren.Insert(nIndex, aChild);
			if (IsAttachedToWindow)
				aChild.DispatchAttachedToWindow();
			OnViewAdded(aChild);
		}

		public void UpdateViewLayout(View aView, LayoutParams aParams) => aView.LayoutParameters = aParams;

		public virtual void RemoveView(View aChild)
		{
			if (m_vChildren.Remove(aChild))
				Detach(aChild);
		}

		public virtual void RemoveAllViews()
		{
			var vChildren = m_vChildren.ToArray();
			m_vChildren.Clear();
			foreach (var aChild in vChildren)
				Detach(aChild);
		}

		void Detach(View aChild)
		{
			// a removed view that holds the focus loses it (and says so), as on Android
			for (var v = FocusedView; v != null; v = v.Parent as View)
				if (v == aChild) { FocusedView.SetFocus(false); break; }
			aChild.Parent = null;
			aChild.DispatchDetachedFromWindow();
			OnViewRemoved(aChild);
		}

		public virtual void OnViewAdded(View aChild) { }
		public virtual void OnViewRemoved(View aChild) { }

		internal override void DispatchAttachedToWindow()
		{
			base.DispatchAttachedToWindow();
			foreach (var aChild in m_vChildren.ToArray())
				aChild.DispatchAttachedToWindow();
		}

		internal override void DispatchDetachedFromWindow()
		{
			foreach (var aChild in m_vChildren.ToArray())
				aChild.DispatchDetachedFromWindow();
			base.DispatchDetachedFromWindow();
		}

		internal override View FindViewTraversal(int nId)
		{
			if (Id == nId)
				return this;
			foreach (var aChild in ChildrenForRead)
			{
				var aFound = aChild.FindViewTraversal(nId);
				if (aFound != null)
					return aFound;
			}
			return null;
		}

		internal override View FindViewWithTagTraversal(Java.Lang.Object oTag)
		{
			var aFound = base.FindViewWithTagTraversal(oTag);
			foreach (var aChild in ChildrenForRead)
				aFound = aFound ?? aChild.FindViewWithTagTraversal(oTag);
			return aFound;
		}

		public override bool DispatchTouchEvent(MotionEvent aEvent) => OnInterceptTouchEvent(aEvent) ? OnTouchEvent(aEvent) : base.DispatchTouchEvent(aEvent);
		public virtual bool OnInterceptTouchEvent(MotionEvent aEvent) => false;

		protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
		public virtual LayoutParams GenerateLayoutParams(IAttributeSet aAttrs) => new LayoutParams(Context, aAttrs);

		//---------------------------------------------------------------------

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int FillParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int nWidth, int nHeight) { Width = nWidth; Height = nHeight; }
			public LayoutParams(Context aContext, IAttributeSet aAttrs)
			{
				var aXml = aAttrs as XmlAttributeSet;
				Width = Size(aXml?.ValueOf("layout_width"));
				Height = Size(aXml?.ValueOf("layout_height"));
			}

			public int Width { get; set; }
			public int Height { get; set; }

			internal static int Size(string s)
			{
				if (s == null || s == "wrap_content") return WrapContent;
				if (s == "match_parent" || s == "fill_parent") return MatchParent;
				return (int)Math.Round(Android.Content.Res.Resources.ParseDimension(s));
			}
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int nWidth, int nHeight) : base(nWidth, nHeight) { }
			public MarginLayoutParams(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs)
			{
				if (aAttrs is XmlAttributeSet aXml)
				{
					string s = aXml.ValueOf("layout_margin");
					int n = s == null ? 0 : Size(s);
					LeftMargin = Margin(aXml, "layout_marginLeft", "layout_marginStart", n);
					RightMargin = Margin(aXml, "layout_marginRight", "layout_marginEnd", n);
					TopMargin = Margin(aXml, "layout_marginTop", null, n);
					BottomMargin = Margin(aXml, "layout_marginBottom", null, n);
				}
			}

			static int Margin(XmlAttributeSet aXml, string sName, string sOther, int nDefault)
			{
				string s = aXml.ValueOf(sName) ?? (sOther == null ? null : aXml.ValueOf(sOther));
				return s == null ? nDefault : Size(s);
			}

			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }
			public void SetMargins(int l, int t, int r, int b) { LeftMargin = l; TopMargin = t; RightMargin = r; BottomMargin = b; }
		}
	}
}
