// Stand-in for the Android platform: adapters (BaseAdapter, ArrayAdapter, filters). Lists build their rows
// through the adapter's GetView, as on a device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.Runtime;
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
	}

	public interface IFilterable : IJavaObject
	{
		Filter Filter { get; }
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		readonly List<DataSetObserver> m_vObservers = new List<DataSetObserver>();

		protected BaseAdapter() { }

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
		protected readonly List<object> m_vItems;

		public ArrayAdapter(Context aContext, int nResource, IList vItems) : this(aContext, nResource, 0, vItems) { }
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
		public void SetDropDownViewResource(int nResource) => m_nDropDownResource = nResource;
		public virtual Filter Filter => new ArrayFilter(this);

		static Java.Lang.Object ToJava(object o) => o as Java.Lang.Object ?? (o == null ? null : new Java.Lang.String(o.ToString()));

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
		public ArrayAdapter(Context aContext, int nResource, T[] vItems) : base(aContext, nResource, 0, vItems) { }
	}

	public abstract class Filter : Java.Lang.Object
	{
		protected Filter() { }
		protected abstract FilterResults PerformFiltering(ICharSequence sConstraint);
		protected abstract void PublishResults(ICharSequence sConstraint, FilterResults aResults);

		public class FilterResults : Java.Lang.Object
		{
			public Java.Lang.Object Values { get; set; }
			public int Count { get; set; }
		}
	}
}
