// Stand-in for the Android platform: adapters (BaseAdapter, ArrayAdapter, filters). Lists build their rows
// through the adapter's GetView, as on a device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.Runtime;
using Android.StandIn;
using Android.Views;
using Java.Lang;

namespace Android.Widget
{
	public interface IAdapter : IJavaObject
	{
		int Count { get; }
		bool HasStableIds { get; }
		bool IsEmpty { get; }
		int ViewTypeCount { get; }
		Java.Lang.Object GetItem(int nPosition);
		long GetItemId(int nPosition);
		int GetItemViewType(int nPosition);
		View GetView(int nPosition, View aConvertView, ViewGroup aParent);
		void RegisterDataSetObserver(DataSetObserver aObserver);
		void UnregisterDataSetObserver(DataSetObserver aObserver);
	}

	public interface IListAdapter : IAdapter
	{
		bool AreAllItemsEnabled();
		bool IsEnabled(int nPosition);
	}

	public interface ISpinnerAdapter : IAdapter
	{
		View GetDropDownView(int nPosition, View aConvertView, ViewGroup aParent);
	}

	public static class Adapter
	{
		public const int IgnoreItemViewType = -1;
		public const int NoSelection = int.MinValue;
	}

	public interface IFilterable : IJavaObject
	{
		Filter Filter { get; }
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		readonly List<DataSetObserver> m_vObservers = new List<DataSetObserver>();

		protected BaseAdapter() { }
		protected BaseAdapter(IntPtr pHandle, JniHandleOwnership nTransfer) : base(pHandle, nTransfer) { }

		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int nPosition);
		public abstract long GetItemId(int nPosition);
		public abstract View GetView(int nPosition, View aConvertView, ViewGroup aParent);
		public virtual bool HasStableIds => false;
		public virtual bool IsEmpty => Count == 0;
		public virtual int ViewTypeCount => 1;
		public virtual int GetItemViewType(int nPosition) => 0;
		public virtual bool AreAllItemsEnabled() => true;
		public virtual bool IsEnabled(int nPosition) => true;
		public virtual View GetDropDownView(int nPosition, View aConvertView, ViewGroup aParent) => GetView(nPosition, aConvertView, aParent);

		public virtual void RegisterDataSetObserver(DataSetObserver aObserver) { if (!m_vObservers.Contains(aObserver)) m_vObservers.Add(aObserver); }
		public virtual void UnregisterDataSetObserver(DataSetObserver aObserver) => m_vObservers.Remove(aObserver);
		public virtual void NotifyDataSetChanged() { foreach (var o in m_vObservers.ToArray()) o.OnChanged(); }
		public virtual void NotifyDataSetInvalidated() { foreach (var o in m_vObservers.ToArray()) o.OnInvalidated(); }
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		protected BaseAdapter() { }
		public abstract T this[int nPosition] { get; }
		public override Java.Lang.Object GetItem(int nPosition) => this[nPosition] as Java.Lang.Object;
	}

	public class ArrayAdapter : BaseAdapter, IFilterable
	{
		readonly int m_nResource;
		readonly int m_nTextViewId;
		int m_nDropDownResource;
		bool m_fNotifyOnChange = true;
		protected readonly List<object> m_vItems;

		public ArrayAdapter(Context aContext, int nResource) : this(aContext, nResource, 0, (IList)null) { }
		public ArrayAdapter(Context aContext, int nResource, int nTextViewResourceId) : this(aContext, nResource, nTextViewResourceId, (IList)null) { }
		public ArrayAdapter(Context aContext, int nResource, IList vItems) : this(aContext, nResource, 0, vItems) { }
		public ArrayAdapter(Context aContext, int nResource, Java.Lang.Object[] vItems) : this(aContext, nResource, 0, vItems) { }
		public ArrayAdapter(Context aContext, int nResource, int nTextViewResourceId, IList vItems)
		{
			Context = aContext;
			m_nResource = m_nDropDownResource = nResource;
			m_nTextViewId = nTextViewResourceId;
			m_vItems = vItems == null ? new List<object>() : vItems.Cast<object>().ToList();
		}

		public Context Context { get; }
		public override int Count => m_vItems.Count;
		public override Java.Lang.Object GetItem(int nPosition) => ToJava(m_vItems[nPosition]);
		public override long GetItemId(int nPosition) => nPosition;
		public int GetPosition(Java.Lang.Object oItem) => m_vItems.FindIndex(o => Equals(ToJava(o), oItem) || Equals(o, oItem));
		public void SetDropDownViewResource(int nResource) => m_nDropDownResource = nResource;
		public void SetNotifyOnChange(bool f) => m_fNotifyOnChange = f;
		public virtual Filter Filter => new ArrayFilter(this);

		static Java.Lang.Object ToJava(object o) => o as Java.Lang.Object ?? (o == null ? null : new Java.Lang.String(o.ToString()));

		void Changed() { if (m_fNotifyOnChange) NotifyDataSetChanged(); }
		public void Add(Java.Lang.Object oItem) { m_vItems.Add(oItem); Changed(); }
		public void AddAll(ICollection vItems) { m_vItems.AddRange(vItems.Cast<object>()); Changed(); }
		public void Insert(Java.Lang.Object oItem, int nIndex) { m_vItems.Insert(nIndex, oItem); Changed(); }
		public void Remove(Java.Lang.Object oItem) { int n = GetPosition(oItem); if (n >= 0) m_vItems.RemoveAt(n); Changed(); }
		public void Clear() { m_vItems.Clear(); Changed(); }
		public override void NotifyDataSetChanged() { base.NotifyDataSetChanged(); m_fNotifyOnChange = true; }

		public override View GetView(int nPosition, View aConvertView, ViewGroup aParent) => MakeRow(nPosition, aConvertView, aParent, m_nResource);
		public override View GetDropDownView(int nPosition, View aConvertView, ViewGroup aParent) => MakeRow(nPosition, aConvertView, aParent, m_nDropDownResource);

		View MakeRow(int nPosition, View aConvertView, ViewGroup aParent, int nResource)
		{
			var aView = aConvertView ?? LayoutInflater.From(Context).Inflate(nResource, aParent, false);
			var aText = m_nTextViewId == 0 ? aView as TextView : aView.FindViewById<TextView>(m_nTextViewId);
			if (aText == null)
				throw new IllegalStateException("ArrayAdapter requires the resource ID to be a TextView");
			aText.Text = m_vItems[nPosition]?.ToString() ?? "";
			return aView;
		}

		sealed class ArrayFilter : Filter
		{
			readonly ArrayAdapter m_aAdapter;
			readonly List<object> m_vAll;
			public ArrayFilter(ArrayAdapter aAdapter) { m_aAdapter = aAdapter; m_vAll = aAdapter.m_vItems.ToList(); }
			protected override FilterResults PerformFiltering(ICharSequence sConstraint)
			{
				string s = sConstraint?.ToString() ?? "";
				var vFound = m_vAll.Where(o => (o?.ToString() ?? "").StartsWith(s, StringComparison.CurrentCultureIgnoreCase)).ToList();
				return new FilterResults { Values = new Android.Runtime.JavaList(vFound), Count = vFound.Count };
			}
			protected override void PublishResults(ICharSequence sConstraint, FilterResults aResults)
			{
				m_aAdapter.m_vItems.Clear();
				m_aAdapter.m_vItems.AddRange(((IList)aResults.Values).Cast<object>());
				m_aAdapter.NotifyDataSetChanged();
			}
		}
	}

	public class ArrayAdapter<T> : ArrayAdapter
	{
		public ArrayAdapter(Context aContext, int nResource) : base(aContext, nResource) { }
		public ArrayAdapter(Context aContext, int nResource, T[] vItems) : base(aContext, nResource, 0, vItems) { }
		public ArrayAdapter(Context aContext, int nResource, IList<T> vItems) : base(aContext, nResource, 0, vItems.ToList()) { }
		public ArrayAdapter(Context aContext, int nResource, int nTextViewResourceId, T[] vItems) : base(aContext, nResource, nTextViewResourceId, vItems) { }
		public ArrayAdapter(Context aContext, int nResource, int nTextViewResourceId, IList<T> vItems) : base(aContext, nResource, nTextViewResourceId, vItems.ToList()) { }

		public new T GetItem(int nPosition) => (T)m_vItems[nPosition];
		public void Add(T oItem) { m_vItems.Add(oItem); NotifyDataSetChanged(); }
		public void Remove(T oItem) { m_vItems.Remove(oItem); NotifyDataSetChanged(); }
		public int GetPosition(T oItem) => m_vItems.IndexOf(oItem);
	}

	public abstract class Filter : Java.Lang.Object
	{
		protected Filter() { }
		protected abstract FilterResults PerformFiltering(ICharSequence sConstraint);
		protected abstract void PublishResults(ICharSequence sConstraint, FilterResults aResults);

		public void InvokeFilter(ICharSequence sConstraint)
		{
			var aResults = PerformFiltering(sConstraint);
			Device.RunOnMain(() => PublishResults(sConstraint, aResults));
		}

		public void InvokeFilter(string sConstraint) => InvokeFilter(new Java.Lang.String(sConstraint ?? ""));
		public virtual ICharSequence ConvertResultToStringFormatted(Java.Lang.Object oResult) => new Java.Lang.String(oResult?.ToString() ?? "");

		public class FilterResults : Java.Lang.Object
		{
			public Java.Lang.Object Values { get; set; }
			public int Count { get; set; }
		}
	}
}
