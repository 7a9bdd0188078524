// Stand-in for the Android platform: AndroidX layouts (DrawerLayout, SwipeRefreshLayout) and RecyclerView with
// its adapter, view holders and touch helper. A recycler view builds its rows through the adapter's
// OnCreateViewHolder/OnBindViewHolder when they are read; the host picks a row with "pick ID N" (a tap on it).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace AndroidX.DrawerLayout.Widget
{
	public class DrawerLayout : ViewGroup
	{
		readonly List<IDrawerListener> m_vListeners = new List<IDrawerListener>();
		readonly HashSet<View> m_vOpen = new HashSet<View>();

		public DrawerLayout(Context aContext) : base(aContext) { }
		public DrawerLayout(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
		public DrawerLayout(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr) : base(aContext, aAttrs, nDefStyleAttr) { }

		// The drawers are the children with a layout_gravity; the first child is the content.
		View Drawer(int nGravity) => Children.Skip(1).FirstOrDefault();

		public void AddDrawerListener(IDrawerListener aListener) => m_vListeners.Add(aListener);
		public void RemoveDrawerListener(IDrawerListener aListener) => m_vListeners.Remove(aListener);
		public bool IsDrawerOpen(View aDrawer) => aDrawer != null && m_vOpen.Contains(aDrawer);
		public bool IsDrawerOpen(int nGravity) => IsDrawerOpen(Drawer(nGravity));
		public void OpenDrawer(int nGravity) => OpenDrawer(Drawer(nGravity));

		public void OpenDrawer(View aDrawer)
		{
			if (aDrawer == null || !m_vOpen.Add(aDrawer)) return;
			foreach (var l in m_vListeners.ToArray()) l.OnDrawerOpened(aDrawer);
			DrawerOpened?.Invoke(this, new DrawerOpenedEventArgs(aDrawer));
		}

		public void CloseDrawer(View aDrawer)
		{
			if (aDrawer == null || !m_vOpen.Remove(aDrawer)) return;
			foreach (var l in m_vListeners.ToArray()) l.OnDrawerClosed(aDrawer);
			DrawerClosed?.Invoke(this, new DrawerClosedEventArgs(aDrawer));
		}

		public void CloseDrawers() { foreach (var v in m_vOpen.ToArray()) CloseDrawer(v); }
		public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;
		public event EventHandler<DrawerClosedEventArgs> DrawerClosed;
		protected override void OnLayout(bool fChanged, int l, int t, int r, int b) { }

		public interface IDrawerListener : IJavaObject
		{
			void OnDrawerClosed(View aDrawerView);
			void OnDrawerOpened(View aDrawerView);
		}

		public class DrawerOpenedEventArgs : EventArgs
		{
			public DrawerOpenedEventArgs(View aDrawer) { DrawerView = aDrawer; }
			public View DrawerView { get; }
		}

		public class DrawerClosedEventArgs : EventArgs
		{
			public DrawerClosedEventArgs(View aDrawer) { DrawerView = aDrawer; }
			public View DrawerView { get; }
		}

		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams(int w, int h, int nGravity) : base(w, h) { Gravity = nGravity; }
			public int Gravity { get; set; }
		}
	}
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
	public class SwipeRefreshLayout : ViewGroup
	{
		public SwipeRefreshLayout(Context aContext) : base(aContext) { }
		public SwipeRefreshLayout(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

		public bool Refreshing { get; set; }
		public event EventHandler Refresh;

		/// <summary>The user pulls down to refresh.</summary>
		public void PerformRefresh()
		{
			Refreshing = true;
			Refresh?.Invoke(this, EventArgs.Empty);
		}

		protected override void OnLayout(bool fChanged, int l, int t, int r, int b) { }
	}
}

namespace AndroidX.RecyclerView.Widget
{
	public class RecyclerView : ViewGroup
	{
		public const int NoPosition = -1;

		Adapter m_aAdapter;
		List<ViewHolder> m_vHolders;
		bool m_fDirty = true;
		readonly AdapterDataObserver m_aObserver;

		public RecyclerView(Context aContext) : base(aContext) { m_aObserver = new RowsObserver(this); }
		public RecyclerView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { m_aObserver = new RowsObserver(this); }

		public void SetLayoutManager(LayoutManager aManager) { }
		public void ScrollToPosition(int nPosition) { }

		public void SetAdapter(Adapter aAdapter)
		{
			m_aAdapter?.UnregisterAdapterDataObserver(m_aObserver);
			m_aAdapter = aAdapter;
			m_aAdapter?.RegisterAdapterDataObserver(m_aObserver);
			m_fDirty = true;
		}

		internal override List<View> ChildrenForRead
		{
			get
			{
				if (m_fDirty || m_vHolders == null)
				{
					m_fDirty = false;
					foreach (var aOld in Children.ToArray())
						RemoveView(aOld);
					m_vHolders = new List<ViewHolder>();
					int nCount = Math.Min(m_aAdapter?.ItemCount ?? 0, Android.Widget.AdapterView.MaxRows);
					for (int i = 0; i < nCount; i++)
					{
						var aHolder = m_aAdapter.CreateViewHolder(this, m_aAdapter.GetItemViewType(i));
						aHolder.m_nPosition = i;
						m_aAdapter.OnBindViewHolder(aHolder, i);
						m_vHolders.Add(aHolder);
						if (aHolder.ItemView.Parent == null)
							AddView(aHolder.ItemView);
					}
				}
				return Children;
			}
		}

		public override int ChildCount => ChildrenForRead.Count;
		internal void RowsChanged() => m_fDirty = true;
		protected override void OnLayout(bool fChanged, int l, int t, int r, int b) { }

		sealed class RowsObserver : AdapterDataObserver
		{
			readonly RecyclerView m_aView;
			public RowsObserver(RecyclerView aView) { m_aView = aView; }
			public override void OnChanged() => m_aView.RowsChanged();
			public override void OnItemRangeChanged(int nStart, int nCount) => m_aView.RowsChanged();
			public override void OnItemRangeMoved(int nFrom, int nTo, int nCount) => m_aView.RowsChanged();
		}

		public abstract class Adapter : Java.Lang.Object
		{
			readonly List<AdapterDataObserver> m_vObservers = new List<AdapterDataObserver>();
			protected Adapter() { }
			public abstract int ItemCount { get; }
			public abstract ViewHolder OnCreateViewHolder(ViewGroup aParent, int nViewType);
			public abstract void OnBindViewHolder(ViewHolder aHolder, int nPosition);
			public virtual int GetItemViewType(int nPosition) => 0;
			public virtual long GetItemId(int nPosition) => -1;
			public bool HasStableIds { get; set; }
			public ViewHolder CreateViewHolder(ViewGroup aParent, int nViewType) => OnCreateViewHolder(aParent, nViewType);
			public void RegisterAdapterDataObserver(AdapterDataObserver aObserver) => m_vObservers.Add(aObserver);
			public void UnregisterAdapterDataObserver(AdapterDataObserver aObserver) => m_vObservers.Remove(aObserver);
			public void NotifyDataSetChanged() { foreach (var o in m_vObservers.ToArray()) o.OnChanged(); }
			public void NotifyItemChanged(int nPosition) { foreach (var o in m_vObservers.ToArray()) o.OnItemRangeChanged(nPosition, 1); }
			public void NotifyItemMoved(int nFrom, int nTo) { foreach (var o in m_vObservers.ToArray()) o.OnItemRangeMoved(nFrom, nTo, 1); }
		}

		public abstract class AdapterDataObserver : Java.Lang.Object
		{
			protected AdapterDataObserver() { }
			public virtual void OnChanged() { }
			public virtual void OnItemRangeChanged(int nStart, int nCount) { }
			public virtual void OnItemRangeMoved(int nFrom, int nTo, int nCount) { }
		}

		public abstract class ViewHolder : Java.Lang.Object
		{
			internal int m_nPosition = -1;
			protected ViewHolder(View aItemView) { ItemView = aItemView ?? throw new Java.Lang.IllegalArgumentException("itemView may not be null"); }
			public View ItemView { get; }
			public int AdapterPosition => m_nPosition;
			public int BindingAdapterPosition => m_nPosition;
		}

		public abstract class LayoutManager : Java.Lang.Object { }
		public abstract class ItemDecoration : Java.Lang.Object { }
	}

	public class LinearLayoutManager : RecyclerView.LayoutManager
	{
		public LinearLayoutManager(Context aContext) { }
		public bool ReverseLayout { get; set; }
	}

	/// <summary>Drag and swipe on a recycler view's rows: the host moves a row with ItemTouchHelper.Move.</summary>
	public class ItemTouchHelper : RecyclerView.ItemDecoration
	{
		public const int Up = 1;
		public const int Down = 2;

		public ItemTouchHelper(Callback aCallback) { }
		public void AttachToRecyclerView(RecyclerView aView) { }
		public void StartDrag(RecyclerView.ViewHolder aHolder) { }

		public abstract class Callback : Java.Lang.Object
		{
			protected Callback() { }
			public abstract int GetMovementFlags(RecyclerView aView, RecyclerView.ViewHolder aHolder);
			public abstract bool OnMove(RecyclerView aView, RecyclerView.ViewHolder aHolder, RecyclerView.ViewHolder aTarget);
			public abstract void OnSwiped(RecyclerView.ViewHolder aHolder, int nDirection);
			public virtual bool CanDropOver(RecyclerView aView, RecyclerView.ViewHolder aCurrent, RecyclerView.ViewHolder aTarget) => true;
			public virtual void ClearView(RecyclerView aView, RecyclerView.ViewHolder aHolder) { }
			public virtual bool IsLongPressDragEnabled => true;
			public virtual bool IsItemViewSwipeEnabled => true;
			public static int MakeMovementFlags(int nDragFlags, int nSwipeFlags) => (nSwipeFlags << 8) | (nDragFlags << 16);
		}
	}
}
