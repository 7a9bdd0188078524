// Stand-in for the Android platform: ViewPager and PagerAdapter. The pager holds the page views its adapter
// makes and shows the current one; the host changes pages with "pick PAGER N".
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Database;
using Android.Runtime;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace AndroidX.ViewPager.Widget
{
	public abstract class PagerAdapter : Java.Lang.Object
	{
		readonly List<DataSetObserver> m_vObservers = new List<DataSetObserver>();

		protected PagerAdapter() { }
		public abstract int Count { get; }
		public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int nPosition) => null;
		public string GetPageTitle(int nPosition) => GetPageTitleFormatted(nPosition)?.ToString();
		public virtual Java.Lang.Object InstantiateItem(ViewGroup aContainer, int nPosition) => throw new Java.Lang.RuntimeException("Required method instantiateItem was not overridden");
		public virtual bool IsViewFromObject(View aView, Java.Lang.Object oObject) => aView == oObject;
		public void RegisterDataSetObserver(DataSetObserver aObserver) => m_vObservers.Add(aObserver);
		public void UnregisterDataSetObserver(DataSetObserver aObserver) => m_vObservers.Remove(aObserver);

		// The view of a page: what InstantiateItem added to the container.
		internal virtual View PageView(ViewGroup aContainer, int nPosition)
		{
			int nBefore = aContainer.ChildCount;
			var oItem = InstantiateItem(aContainer, nPosition);
			if (oItem is View aView)
				return aView;
			for (int i = nBefore; i < aContainer.ChildCount; i++)
				if (IsViewFromObject(aContainer.GetChildAt(i), oItem))
					return aContainer.GetChildAt(i);
			return null;
		}
	}

	public class ViewPager : ViewGroup
	{
		PagerAdapter m_aAdapter;
		int m_nCurrent;
		readonly Dictionary<int, View> m_vPages = new Dictionary<int, View>();
		readonly RowsChangedObserver m_aObserver;

		public ViewPager(Context aContext) : base(aContext) { m_aObserver = new RowsChangedObserver(this); }
		public ViewPager(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { m_aObserver = new RowsChangedObserver(this); }

		public PagerAdapter Adapter
		{
			get => m_aAdapter;
			set
			{
				m_aAdapter?.UnregisterDataSetObserver(m_aObserver);
				m_aAdapter = value;
				m_aAdapter?.RegisterDataSetObserver(m_aObserver);
				m_vPages.Clear();
				m_nCurrent = 0;
				Device.Post(() => ShowPage(false));
				AdapterChange?.Invoke(this, EventArgs.Empty);
			}
		}

		public event EventHandler<PageSelectedEventArgs> PageSelected;
		public event EventHandler AdapterChange;
		readonly List<IOnPageChangeListener> m_vListeners = new List<IOnPageChangeListener>();

		public int CurrentItem
		{
			get => m_nCurrent;
			set => SetCurrentItem(value, true);
		}

		public void SetCurrentItem(int nItem, bool fSmoothScroll)
		{
			if (m_aAdapter == null || nItem < 0 || nItem >= m_aAdapter.Count)
				return;
			bool fChanged = nItem != m_nCurrent;
			m_nCurrent = nItem;
			ShowPage(fChanged);
		}

		void ShowPage(bool fRaise)
		{
			if (m_aAdapter == null || m_aAdapter.Count == 0)
				return;
			if (!m_vPages.ContainsKey(m_nCurrent))
				m_vPages[m_nCurrent] = m_aAdapter.PageView(this, m_nCurrent);
			var aCurrent = m_vPages[m_nCurrent];
			foreach (var aChild in Children)
				aChild.Visibility = aChild == aCurrent ? ViewStates.Visible : ViewStates.Gone;
			if (fRaise)
			{
				foreach (var l in m_vListeners.ToArray()) l.OnPageSelected(m_nCurrent);
				PageSelected?.Invoke(this, new PageSelectedEventArgs(m_nCurrent));
			}
		}

		internal void DataChanged()
		{
			foreach (var aPage in m_vPages.Values)
				if (aPage != null && aPage.Parent == this) RemoveView(aPage);
			m_vPages.Clear();
			if (m_aAdapter != null && m_nCurrent >= m_aAdapter.Count) m_nCurrent = Math.Max(0, m_aAdapter.Count - 1);
			ShowPage(false);
		}

		protected override void OnLayout(bool fChanged, int l, int t, int r, int b) { }

		sealed class RowsChangedObserver : DataSetObserver
		{
			readonly ViewPager m_aPager;
			public RowsChangedObserver(ViewPager aPager) { m_aPager = aPager; }
			public override void OnChanged() => m_aPager.DataChanged();
		}

		public interface IOnPageChangeListener : IJavaObject
		{
			void OnPageSelected(int nPosition);
		}

		public class PageSelectedEventArgs : EventArgs
		{
			public PageSelectedEventArgs(int nPosition) { Position = nPosition; }
			public int Position { get; }
		}

		public class PageScrolledEventArgs : EventArgs
		{
			public PageScrolledEventArgs(int nPosition, float fOffset, int nOffsetPixels) { Position = nPosition; }
			public int Position { get; }
		}
	}
}
