// Stand-in for the Android platform: AdapterView, ListView and Spinner. Rows are made through the adapter's
// GetView (all rows up to a screenful of 200) when they are read; the host's "pick" performs an item click,
// which also sets the choice state; a spinner raises ItemSelected when its selection changes.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Database;
using Android.Runtime;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public enum ChoiceMode { None = 0, Single = 1, Multiple = 2, MultipleModal = 3 }

	public abstract class AdapterView : ViewGroup
	{
		public const int InvalidPosition = -1;
		public const long InvalidRowId = long.MinValue;
		public const int ItemViewTypeIgnore = -1;

		/// <summary>How many rows a list makes at most (a tall screenful).</summary>
		internal const int MaxRows = 200;

		View m_aEmptyView;

		protected AdapterView(Context aContext) : base(aContext) { }
		protected AdapterView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
		protected AdapterView(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr) : base(aContext, aAttrs, nDefStyleAttr) { }
		protected AdapterView(IntPtr pHandle, JniHandleOwnership nTransfer) : base(pHandle, nTransfer) { }

		internal abstract IAdapter RawAdapter { get; }

		public virtual int Count => RawAdapter?.Count ?? 0;
		public virtual int FirstVisiblePosition => 0;
		public virtual int LastVisiblePosition => Math.Min(Count, MaxRows) - 1;
		public virtual int SelectedItemPosition { get; protected set; } = InvalidPosition;
		public virtual View SelectedView => null;
		public abstract void SetSelection(int nPosition);

		public View EmptyView
		{
			get => m_aEmptyView;
			set { m_aEmptyView = value; UpdateEmptyView(); }
		}

		internal void UpdateEmptyView()
		{
			if (m_aEmptyView == null) return;
			bool fEmpty = RawAdapter == null || RawAdapter.IsEmpty;
			m_aEmptyView.Visibility = fEmpty ? ViewStates.Visible : ViewStates.Gone;
		}

		public long GetItemIdAtPosition(int nPosition) => RawAdapter == null || nPosition < 0 || nPosition >= Count ? InvalidRowId : RawAdapter.GetItemId(nPosition);

		public event EventHandler<ItemClickEventArgs> ItemClick;
		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
		public event EventHandler<ItemSelectedEventArgs> ItemSelected;
		public event EventHandler<NothingSelectedEventArgs> NothingSelected;

		/// <summary>A tap on a row (the host's "pick").</summary>
		public virtual bool PerformItemClick(View aView, int nPosition, long nId)
		{
			bool fHandled = ItemClick != null;
			ItemClick?.Invoke(this, new ItemClickEventArgs(this, aView, nPosition, nId));
			return fHandled;
		}

		/// <summary>A long press on a row: ItemLongClick, else the list's context menu.</summary>
		public virtual bool PerformItemLongClick(View aView, int nPosition, long nId)
		{
			bool fHandled = false;
			if (ItemLongClick != null)
			{
				var aArgs = new ItemLongClickEventArgs(true, this, aView, nPosition, nId);
				ItemLongClick(this, aArgs);
				fHandled |= aArgs.Handled;
			}
			if (!fHandled && ContextMenuOwner != null)
				fHandled = ContextMenuOwner.OpenContextMenuFor(this, new AdapterContextMenuInfo(aView, nPosition, nId));
			return fHandled;
		}

		internal void RaiseItemSelected(int nPosition)
		{
			if (nPosition < 0)
			{
				NothingSelected?.Invoke(this, new NothingSelectedEventArgs(this));
				return;
			}
			View aView = SelectedView;
			long nId = GetItemIdAtPosition(nPosition);
			ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, aView, nPosition, nId));
		}

		/// <summary>The view the adapter makes for a position (a row the list holds, or a new one).</summary>
		public View RowView(int nPosition)
		{
			int nIndex = nPosition - FirstVisiblePosition;
			if (nIndex >= 0 && nIndex < ChildCount)
				return GetChildAt(nIndex);
			return RawAdapter?.GetView(nPosition, null, this);
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView aParent, View aView, int nPosition, long nId) { Parent = aParent; View = aView; Position = nPosition; Id = nId; }
			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public class ItemLongClickEventArgs : EventArgs
		{
			public ItemLongClickEventArgs(bool fHandled, AdapterView aParent, View aView, int nPosition, long nId) { Handled = fHandled; Parent = aParent; View = aView; Position = nPosition; Id = nId; }
			public bool Handled { get; set; }
			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public class ItemSelectedEventArgs : EventArgs
		{
			public ItemSelectedEventArgs(AdapterView aParent, View aView, int nPosition, long nId) { Parent = aParent; View = aView; Position = nPosition; Id = nId; }
			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public class NothingSelectedEventArgs : EventArgs
		{
			public NothingSelectedEventArgs(AdapterView aParent) { Parent = aParent; }
			public AdapterView Parent { get; }
		}

		public class AdapterContextMenuInfo : Java.Lang.Object, IContextMenuContextMenuInfo
		{
			public AdapterContextMenuInfo(View aTargetView, int nPosition, long nId) { TargetView = aTargetView; Position = nPosition; Id = nId; }
			public View TargetView { get; }
			public int Position { get; }
			public long Id { get; }
		}
	}

	public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
	{
		protected AdapterView(Context aContext) : base(aContext) { }
		protected AdapterView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
		protected AdapterView(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr) : base(aContext, aAttrs, nDefStyleAttr) { }
		protected AdapterView(IntPtr pHandle, JniHandleOwnership nTransfer) : base(pHandle, nTransfer) { }

		public abstract T Adapter { get; set; }
		internal override IAdapter RawAdapter => Adapter;
	}

	/// <summary>The rows of a list or spinner follow its adapter: a change marks them for remaking.</summary>
	internal sealed class RowsObserver : DataSetObserver
	{
		readonly Action m_fnChanged;
		public RowsObserver(Action fnChanged) { m_fnChanged = fnChanged; }
		public override void OnChanged() => m_fnChanged();
		public override void OnInvalidated() => m_fnChanged();
	}

	public abstract class AbsListView : AdapterView<IListAdapter>
	{
		IListAdapter m_aAdapter;
		readonly RowsObserver m_aObserver;
		List<View> m_vRows;
		bool m_fRowsDirty = true;
		ChoiceMode m_nChoiceMode;
		readonly SparseBooleanArray m_aChecked = new SparseBooleanArray();
		IMultiChoiceModeListener m_aMultiChoiceListener;
		StandInActionMode m_aChoiceActionMode;
		internal readonly List<View> m_vHeaders = new List<View>();
		internal readonly List<View> m_vFooters = new List<View>();

		protected AbsListView(Context aContext) : this(aContext, null) { }
		protected AbsListView(Context aContext, IAttributeSet aAttrs) : this(aContext, aAttrs, 0) { }
		protected AbsListView(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr) : base(aContext, aAttrs, nDefStyleAttr)
		{
			m_aObserver = new RowsObserver(RowsChanged);
			var aXml = aAttrs as XmlAttributeSet;
			string s = aXml?.ValueOf("choiceMode");
			if (s != null) m_nChoiceMode = s == "singleChoice" ? ChoiceMode.Single : s == "multipleChoice" ? ChoiceMode.Multiple : s == "multipleChoiceModal" ? ChoiceMode.MultipleModal : ChoiceMode.None;
			s = aXml?.ValueOf("entries");
			if (s != null && aContext != null)
				Adapter = new ArrayAdapter(aContext, Android.Resource.Layout.SimpleListItem1, aContext.Resources.GetStringArray(ResourceTable.IdOfReference(s)));
		}
		protected AbsListView(IntPtr pHandle, JniHandleOwnership nTransfer) : base(pHandle, nTransfer) { m_aObserver = new RowsObserver(RowsChanged); }

		public override IListAdapter Adapter
		{
			get => m_aAdapter;
			set
			{
				m_aAdapter?.UnregisterDataSetObserver(m_aObserver);
				m_aAdapter = value;
				m_aAdapter?.RegisterDataSetObserver(m_aObserver);
				m_aChecked.Clear();
				RowsChanged();
			}
		}

		void RowsChanged()
		{
			m_fRowsDirty = true;
			UpdateEmptyView();
		}

		public override int Count => HeaderViewsCount + (m_aAdapter?.Count ?? 0) + FooterViewsCount;
		public int HeaderViewsCount => m_vHeaders.Count;
		public int FooterViewsCount => m_vFooters.Count;

		// The rows: headers, then the adapter's views, then footers.
		internal override List<View> ChildrenForRead
		{
			get
			{
				if (m_fRowsDirty || m_vRows == null)
				{
					m_fRowsDirty = false;
					if (m_vRows != null)
						foreach (var aOld in m_vRows)
							if (!m_vHeaders.Contains(aOld) && !m_vFooters.Contains(aOld))
							{
								aOld.Parent = null;
								aOld.DispatchDetachedFromWindow();
							}
					var vRows = new List<View>(m_vHeaders);
					int nItems = Math.Min(m_aAdapter?.Count ?? 0, MaxRows);
					for (int i = 0; i < nItems; i++)
					{
						var aRow = m_aAdapter.GetView(i, null, this);
						if (aRow == null) continue;
						if (aRow.Parent is ViewGroup aOldParent && aOldParent != this) aOldParent.RemoveView(aRow);
						vRows.Add(aRow);
					}
					vRows.AddRange(m_vFooters);
					m_vRows = vRows;
					int nPosition = 0;
					foreach (var aRow in m_vRows)
					{
						aRow.Parent = this;
						if (IsAttachedToWindow) aRow.DispatchAttachedToWindow();
						if (aRow is ICheckable aCheckable) aCheckable.Checked = m_aChecked.Get(nPosition);
						else if (m_nChoiceMode != ChoiceMode.None) aRow.Activated = m_aChecked.Get(nPosition);
						nPosition++;
					}
				}
				return m_vRows;
			}
		}

		public override int ChildCount => ChildrenForRead.Count;

		internal override void DispatchAttachedToWindow()
		{
			base.DispatchAttachedToWindow();
			if (m_vRows != null)
				foreach (var aRow in m_vRows) aRow.DispatchAttachedToWindow();
		}

		internal override void DispatchDetachedFromWindow()
		{
			if (m_vRows != null)
				foreach (var aRow in m_vRows) aRow.DispatchDetachedFromWindow();
			base.DispatchDetachedFromWindow();
		}

		public override void SetSelection(int nPosition) => SelectedItemPosition = nPosition;
		public void InvalidateViews() => m_fRowsDirty = true;
		protected virtual void LayoutChildren() => m_fRowsDirty = true;
		public int PointToPosition(int x, int y) => InvalidPosition;
		public void SmoothScrollBy(int nDistance, int nDuration) { }
		public Android.Graphics.Color CacheColorHint { get; set; }

		//---------------------------------------------------------------------
		// Choice

		public ChoiceMode ChoiceMode
		{
			get => m_nChoiceMode;
			set { m_nChoiceMode = value; m_aChecked.Clear(); m_fRowsDirty = true; }
		}

		public SparseBooleanArray CheckedItemPositions => m_nChoiceMode == ChoiceMode.None ? null : m_aChecked;
		public int CheckedItemCount { get { int n = 0; for (int i = 0; i < m_aChecked.Size(); i++) if (m_aChecked.ValueAt(i)) n++; return n; } }
		public bool IsItemChecked(int nPosition) => m_aChecked.Get(nPosition);

		public void SetItemChecked(int nPosition, bool fChecked)
		{
			if (m_nChoiceMode == ChoiceMode.None) return;
			if (m_nChoiceMode == ChoiceMode.MultipleModal && fChecked && m_aChoiceActionMode == null && m_aMultiChoiceListener != null)
				StartChoiceMode();
			if (m_nChoiceMode == ChoiceMode.Single && fChecked)
				m_aChecked.Clear();
			bool fOld = m_aChecked.Get(nPosition);
			if (fChecked) m_aChecked.Put(nPosition, true); else m_aChecked.Delete(nPosition);
			ShowChecked(nPosition, fChecked);
			if (m_aChoiceActionMode != null && fOld != fChecked)
			{
				m_aMultiChoiceListener.OnItemCheckedStateChanged(m_aChoiceActionMode, nPosition, GetItemIdAtPosition(nPosition), fChecked);
				if (CheckedItemCount == 0)
					m_aChoiceActionMode.Finish();
			}
		}

		void ShowChecked(int nPosition, bool fChecked)
		{
			if (m_vRows == null || m_fRowsDirty) return;
			if (m_nChoiceMode == ChoiceMode.Single)
				for (int i = 0; i < m_vRows.Count; i++)
					SetRowChecked(m_vRows[i], i == nPosition && fChecked);
			else if (nPosition < m_vRows.Count)
				SetRowChecked(m_vRows[nPosition], fChecked);
		}

		static void SetRowChecked(View aRow, bool fChecked)
		{
			if (aRow is ICheckable c) c.Checked = fChecked; else aRow.Activated = fChecked;
		}

		public void ClearChoices() => m_aChecked.Clear();

		public void SetMultiChoiceModeListener(IMultiChoiceModeListener aListener) => m_aMultiChoiceListener = aListener;

		void StartChoiceMode()
		{
			var aMode = new StandInActionMode(Context, m_aMultiChoiceListener);
			if (!aMode.Start()) return;
			m_aChoiceActionMode = aMode;
			aMode.OnFinished = () => { m_aChoiceActionMode = null; m_aChecked.Clear(); m_fRowsDirty = true; Android.App.Activity.CurrentActionMode = null; };
			Android.App.Activity.CurrentActionMode = aMode;
		}

		public override bool PerformItemClick(View aView, int nPosition, long nId)
		{
			if (m_nChoiceMode == ChoiceMode.Single)
				SetItemChecked(nPosition, true);
			else if (m_nChoiceMode == ChoiceMode.Multiple || m_nChoiceMode == ChoiceMode.MultipleModal && m_aChoiceActionMode != null)
			{
				SetItemChecked(nPosition, !IsItemChecked(nPosition));
				if (m_nChoiceMode == ChoiceMode.MultipleModal)
					return true;
			}
			return base.PerformItemClick(aView, nPosition, nId);
		}

		public override bool PerformItemLongClick(View aView, int nPosition, long nId)
		{
			if (m_nChoiceMode == ChoiceMode.MultipleModal && m_aMultiChoiceListener != null && m_aChoiceActionMode == null)
			{
				SetItemChecked(nPosition, true);
				return true;
			}
			return base.PerformItemLongClick(aView, nPosition, nId);
		}

		public interface IMultiChoiceModeListener : ActionMode.ICallback
		{
			void OnItemCheckedStateChanged(ActionMode aMode, int nPosition, long nId, bool fChecked);
		}

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int w, int h) : base(w, h) { }
			public LayoutParams(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
		}
	}

	public class ListView : AbsListView
	{
		public ListView(Context aContext) : base(aContext) { }
		public ListView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
		public ListView(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr) : base(aContext, aAttrs, nDefStyleAttr) { }
		protected ListView(IntPtr pHandle, JniHandleOwnership nTransfer) : base(pHandle, nTransfer) { }

		public void AddFooterView(View aView, Java.Lang.Object oData, bool fSelectable) { m_vFooters.Add(aView); InvalidateViews(); }
		public int DividerHeight { get; set; } = 2;
		public void SetFooterDividersEnabled(bool f) { }
		public void SetSelectionFromTop(int nPosition, int y) => SetSelection(nPosition);
		protected override void OnLayout(bool fChanged, int l, int t, int r, int b) { }
	}

	public class GridView : AbsListView
	{
		public GridView(Context aContext) : base(aContext) { }
		public GridView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
		protected override void OnLayout(bool fChanged, int l, int t, int r, int b) { }
	}

	public abstract class AbsSpinner : AdapterView<ISpinnerAdapter>
	{
		ISpinnerAdapter m_aAdapter;
		readonly RowsObserver m_aObserver;
		View m_aSelectedView;
		int m_nSelected = InvalidPosition;
		int m_nNotified = InvalidPosition;

		protected AbsSpinner(Context aContext) : this(aContext, null) { }
		protected AbsSpinner(Context aContext, IAttributeSet aAttrs) : this(aContext, aAttrs, 0) { }
		protected AbsSpinner(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr) : base(aContext, aAttrs, nDefStyleAttr)
		{
			m_aObserver = new RowsObserver(AdapterChanged);
			string s = (aAttrs as XmlAttributeSet)?.ValueOf("entries");
			if (s != null && aContext != null)
				Adapter = new ArrayAdapter(aContext, Android.Resource.Layout.SimpleSpinnerItem, aContext.Resources.GetStringArray(ResourceTable.IdOfReference(s)));
		}

		public override ISpinnerAdapter Adapter
		{
			get => m_aAdapter;
			set
			{
				m_aAdapter?.UnregisterDataSetObserver(m_aObserver);
				m_aAdapter = value;
				m_aAdapter?.RegisterDataSetObserver(m_aObserver);
				m_nNotified = InvalidPosition;
				m_nSelected = InvalidPosition;
				AdapterChanged();
			}
		}

		void AdapterChanged()
		{
			int nCount = m_aAdapter?.Count ?? 0;
			int nSelected = nCount == 0 ? InvalidPosition : Math.Max(0, Math.Min(m_nSelected, nCount - 1));
			Select(nSelected);
			UpdateEmptyView();
		}

		public override int SelectedItemPosition { get => m_nSelected; protected set => Select(value); }
		public override View SelectedView => m_aSelectedView;
		public override void SetSelection(int nPosition) => Select(nPosition);

		// The selection shows the adapter's view for it; ItemSelected follows on the main thread when it changed.
		void Select(int nPosition)
		{
			if (m_aSelectedView != null)
			{
				Children.Remove(m_aSelectedView);
				m_aSelectedView.Parent = null;
				m_aSelectedView.DispatchDetachedFromWindow();
			}
			m_nSelected = nPosition;
			m_aSelectedView = nPosition >= 0 && m_aAdapter != null && nPosition < m_aAdapter.Count ? m_aAdapter.GetView(nPosition, null, this) : null;
			if (m_aSelectedView != null)
			{
				if (m_aSelectedView.Parent is ViewGroup aOld) aOld.RemoveView(m_aSelectedView);
				Children.Add(m_aSelectedView);
				m_aSelectedView.Parent = this;
				if (IsAttachedToWindow) m_aSelectedView.DispatchAttachedToWindow();
			}
			Device.Post(() =>
			{
				if (m_nSelected == m_nNotified) return;
				m_nNotified = m_nSelected;
				RaiseItemSelected(m_nSelected);
			});
		}

		public override int Count => m_aAdapter?.Count ?? 0;
	}

	public class Spinner : AbsSpinner
	{
		public Spinner(Context aContext) : base(aContext) { }
		public Spinner(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

		protected override void OnLayout(bool fChanged, int l, int t, int r, int b) { }

		// A tap on a spinner opens its choices; the host's "pick ID N" then sets one.
		public override bool PerformClick() => base.PerformClick() || true;
	}

	public class SearchView : LinearLayout
	{
		public SearchView(Context aContext) : base(aContext) { }
		public SearchView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

		public string Query { get; private set; } = "";
		public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
		public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

		/// <summary>The user types a query (and submits it).</summary>
		public void SetQuery(string sQuery, bool fSubmit)
		{
			Query = sQuery ?? "";
			QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(false, Query));
			if (fSubmit)
				QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(false, Query));
		}

		public class QueryTextChangeEventArgs : EventArgs
		{
			public QueryTextChangeEventArgs(bool fHandled, string sNewText) { Handled = fHandled; NewText = sNewText; }
			public bool Handled { get; set; }
			public string NewText { get; }
		}

		public class QueryTextSubmitEventArgs : EventArgs
		{
			public QueryTextSubmitEventArgs(bool fHandled, string sQuery) { Handled = fHandled; Query = sQuery; }
			public bool Handled { get; set; }
			public string Query { get; }
		}

		public class CloseEventArgs : EventArgs
		{
			public CloseEventArgs(bool fHandled) { Handled = fHandled; }
			public bool Handled { get; set; }
		}
	}
}
