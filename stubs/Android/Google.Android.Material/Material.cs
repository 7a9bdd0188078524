// Stand-in for the Android platform: Material components (floating action button, tabs, navigation view with its
// menu, date picker). The old Support library's Design names are the same classes (derived from these).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.StandIn;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.Internal
{
	public class VisibilityAwareImageButton : ImageButton
	{
		public VisibilityAwareImageButton(Context aContext) : base(aContext) { }
		public VisibilityAwareImageButton(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
	}
}

namespace Google.Android.Material.FloatingActionButton
{
	public class FloatingActionButton : Google.Android.Material.Internal.VisibilityAwareImageButton
	{
		public FloatingActionButton(Context aContext) : base(aContext) { }
		public FloatingActionButton(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
	}
}

namespace Google.Android.Material.Button
{
	public class MaterialButton : global::Android.Widget.Button
	{
		public MaterialButton(Context aContext) : base(aContext) { }
		public MaterialButton(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
	}
}

namespace Google.Android.Material.Tabs
{
	/// <summary>A tab bar: the host picks a tab with "pick ID N".</summary>
	public class TabLayout : HorizontalScrollView
	{
		readonly List<Tab> m_vTabs = new List<Tab>();
		Tab m_aSelected;

		public TabLayout(Context aContext) : base(aContext) { }
		public TabLayout(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

		public int TabCount => m_vTabs.Count;
		public int SelectedTabPosition => m_aSelected == null ? -1 : m_vTabs.IndexOf(m_aSelected);
		public event EventHandler<TabSelectedEventArgs> TabSelected;
		public event EventHandler<TabUnselectedEventArgs> TabUnselected;
		public event EventHandler<TabReselectedEventArgs> TabReselected;

		public Tab NewTab() => new Tab(this);
		public Tab GetTabAt(int nIndex) => nIndex >= 0 && nIndex < m_vTabs.Count ? m_vTabs[nIndex] : null;
		public void AddTab(Tab aTab) => AddTab(aTab, m_vTabs.Count == 0);
		public void AddTab(Tab aTab, bool fSelected)
		{
			m_vTabs.Add(aTab);
			if (fSelected) SelectTab(aTab);
		}
		public void RemoveAllTabs() { m_vTabs.Clear(); m_aSelected = null; }

		public void SelectTab(Tab aTab)
		{
			if (aTab == m_aSelected)
			{
				if (aTab != null) TabReselected?.Invoke(this, new TabReselectedEventArgs(aTab));
				return;
			}
			var aOld = m_aSelected;
			m_aSelected = aTab;
			if (aOld != null) TabUnselected?.Invoke(this, new TabUnselectedEventArgs(aOld));
			if (aTab != null) TabSelected?.Invoke(this, new TabSelectedEventArgs(aTab));
		}

		public void SetupWithViewPager(AndroidX.ViewPager.Widget.ViewPager aPager)
		{
			RemoveAllTabs();
			if (aPager?.Adapter == null) return;
			for (int i = 0; i < aPager.Adapter.Count; i++)
				AddTab(NewTab().SetText(aPager.Adapter.GetPageTitle(i)), i == aPager.CurrentItem);
			TabSelected += (s, e) => aPager.SetCurrentItem(e.Tab.Position, true);
		}

		public class Tab : Java.Lang.Object
		{
			readonly TabLayout m_aParent;
			internal Tab(TabLayout aParent) { m_aParent = aParent; }
			public string Text { get; private set; }
			public Java.Lang.Object Tag { get; private set; }
			public int Position => m_aParent.m_vTabs.IndexOf(this);
			public Tab SetText(string sText) { Text = sText; return this; }
			public Tab SetText(int nResId) { Text = m_aParent.Context.GetString(nResId); return this; }
			public Tab SetTag(Java.Lang.Object oTag) { Tag = oTag; return this; }
			public void Select() => m_aParent.SelectTab(this);
		}

		public class TabSelectedEventArgs : EventArgs
		{
			public TabSelectedEventArgs(Tab aTab) { Tab = aTab; }
			public Tab Tab { get; }
		}

		public class TabUnselectedEventArgs : EventArgs
		{
			public TabUnselectedEventArgs(Tab aTab) { Tab = aTab; }
			public Tab Tab { get; }
		}

		public class TabReselectedEventArgs : EventArgs
		{
			public TabReselectedEventArgs(Tab aTab) { Tab = aTab; }
			public Tab Tab { get; }
		}
	}
}

namespace Google.Android.Material.Navigation
{
	/// <summary>A navigation drawer's menu: the host picks its items with "menu ID".</summary>
	public class NavigationView : FrameLayout
	{
		global::Android.Views.Menu m_aMenu;
		public NavigationView(Context aContext) : base(aContext) { }
		public NavigationView(Context aContext, IAttributeSet aAttrs) : this(aContext, aAttrs, 0) { }
		public NavigationView(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr) : base(aContext, aAttrs, nDefStyleAttr)
		{
			var aXml = aAttrs as XmlAttributeSet;
			string s = aXml?.ValueOf("menu");
			if (s != null) InflateMenu(ResourceTable.IdOfReference(s));
			s = aXml?.ValueOf("headerLayout");
			if (s != null) InflateHeaderView(ResourceTable.IdOfReference(s));
		}

		public IMenu Menu => m_aMenu ?? (m_aMenu = new global::Android.Views.Menu(Context) { OnItemPicked = RaiseItemSelected });
		public IMenuItem CheckedItem { get; set; }
		public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;
		public void InflateMenu(int nMenuRes) => new MenuInflater(Context).Inflate(nMenuRes, Menu);

		public View InflateHeaderView(int nLayoutRes)
		{
			var aHeader = LayoutInflater.From(Context).Inflate(nLayoutRes, this, false);
			AddView(aHeader);
			return aHeader;
		}

		bool RaiseItemSelected(IMenuItem aItem)
		{
			var aArgs = new NavigationItemSelectedEventArgs(false, aItem);
			NavigationItemSelected?.Invoke(this, aArgs);
			if (aArgs.Handled) CheckedItem = aItem;
			return aArgs.Handled;
		}

		public class NavigationItemSelectedEventArgs : EventArgs
		{
			public NavigationItemSelectedEventArgs(bool fHandled, IMenuItem aItem) { Handled = fHandled; MenuItem = aItem; }
			public bool Handled { get; set; }
			public IMenuItem MenuItem { get; }
		}
	}
}

namespace Google.Android.Material.DatePicker
{
	public interface IMaterialPickerOnPositiveButtonClickListener : IJavaObject
	{
		void OnPositiveButtonClick(Java.Lang.Object oSelection);
	}

	public sealed class CalendarConstraints : Java.Lang.Object
	{
		public long OpenAt { get; private set; }

		public sealed class Builder : Java.Lang.Object
		{
			long m_nOpenAt;
			public Builder SetOpenAt(long nMillis) { m_nOpenAt = nMillis; return this; }
			public CalendarConstraints Build() => new CalendarConstraints { OpenAt = m_nOpenAt };
		}
	}

	/// <summary>A date picker dialog; OK hands the chosen day (UTC midnight, in milliseconds) to the listeners.</summary>
	public class MaterialDatePicker : AndroidX.Fragment.App.DialogFragment
	{
		readonly List<IMaterialPickerOnPositiveButtonClickListener> m_vListeners = new List<IMaterialPickerOnPositiveButtonClickListener>();
		long m_nSelection;

		public bool AddOnPositiveButtonClickListener(IMaterialPickerOnPositiveButtonClickListener aListener) { m_vListeners.Add(aListener); return true; }

		public override global::Android.App.Dialog OnCreateDialog(global::Android.OS.Bundle aSavedInstanceState)
		{
			var tDate = DateTimeOffset.FromUnixTimeMilliseconds(m_nSelection).UtcDateTime;
			var aPicker = new global::Android.Widget.DatePicker(RequireContext()) { Id = ResourceTable.IdForNewName("datePicker") };
			aPicker.UpdateDate(tDate.Year, tDate.Month - 1, tDate.Day);
			return new global::Android.App.AlertDialog.Builder(RequireContext())
				.SetView(aPicker)
				.SetPositiveButton(global::Android.Resource.String.Ok, (s, e) =>
				{
					m_nSelection = new DateTimeOffset(new DateTime(aPicker.Year, aPicker.Month + 1, aPicker.DayOfMonth, 0, 0, 0, DateTimeKind.Utc)).ToUnixTimeMilliseconds();
					foreach (var l in m_vListeners.ToArray()) l.OnPositiveButtonClick(new Java.Lang.Long(m_nSelection));
				})
				.SetNegativeButton(global::Android.Resource.String.Cancel, (s, e) => { })
				.Create();
		}

		public sealed class Builder : Java.Lang.Object
		{
			long m_nSelection = new DateTimeOffset(DateTime.UtcNow.Date).ToUnixTimeMilliseconds();
			public static Builder DatePicker() => new Builder();
			public Builder SetCalendarConstraints(CalendarConstraints aConstraints) => this;
			public Builder SetSelection(Java.Lang.Object oSelection) { if (oSelection is Java.Lang.Long n) m_nSelection = n.LongValue(); return this; }
			public MaterialDatePicker Build() => new MaterialDatePicker { m_nSelection = m_nSelection };
		}
	}
}

namespace Google.Android.Material.Snackbar { internal static class NamespaceMarker { } }
namespace Google.Android.Material.TextField { internal static class NamespaceMarker { } }
namespace Com.Google.Android.Material.TextField { internal static class NamespaceMarker { } }
