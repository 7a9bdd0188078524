// Stand-in for the Android platform: AndroidX AppCompat (activity, alert dialog, toolbar with its menu, search
// view, tinted image views, night mode setting).
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.StandIn;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.AppCompat.App
{
	public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
	{
		public AppCompatActivity() { }
	}

	public static class AppCompatDelegate
	{
		public const int ModeNightFollowSystem = -1;
		public const int ModeNightNo = 1;
		public const int ModeNightYes = 2;
		public static int DefaultNightMode { get; set; } = ModeNightFollowSystem;
	}

	/// <summary>AppCompat's alert dialog: the same dialog as the framework's (built the same way).</summary>
	public class AlertDialog : Android.App.AlertDialog
	{
		protected AlertDialog(Context aContext) : base(aContext) { }

		public new class Builder : Android.App.AlertDialog.Builder
		{
			public Builder(Context aContext) : base(aContext) { }

			Builder Self(Android.App.AlertDialog.Builder b) => this;
			public new Builder SetTitle(string s) => Self(base.SetTitle(s));
			public new Builder SetTitle(int n) => Self(base.SetTitle(n));
			public new Builder SetMessage(string s) => Self(base.SetMessage(s));
			public Builder SetIcon(Drawable a) => this;
			public Builder SetIconAttribute(int n) => this;
			public new Builder SetView(int n) => Self(base.SetView(n));
			public new Builder SetPositiveButton(int n, EventHandler<DialogClickEventArgs> fn) => Self(base.SetPositiveButton(n, fn));
			public new Builder SetNegativeButton(int n, EventHandler<DialogClickEventArgs> fn) => Self(base.SetNegativeButton(n, fn));
			public new Builder SetItems(string[] vs, EventHandler<DialogClickEventArgs> fn) => Self(base.SetItems(vs, fn));
			public new Builder SetAdapter(IListAdapter a, EventHandler<DialogClickEventArgs> fn) => Self(base.SetAdapter(a, fn));
			public new Builder SetSingleChoiceItems(string[] vs, int n, EventHandler<DialogClickEventArgs> fn) => Self(base.SetSingleChoiceItems(vs, n, fn));

			public override AlertDialog Create() => new AlertDialog(Context) { m_aParams = Params };
		}
	}

	public class ActionBarDrawerToggle : Java.Lang.Object, AndroidX.DrawerLayout.Widget.DrawerLayout.IDrawerListener
	{
		readonly AndroidX.DrawerLayout.Widget.DrawerLayout m_aDrawer;
		public ActionBarDrawerToggle(Android.App.Activity aActivity, AndroidX.DrawerLayout.Widget.DrawerLayout aDrawer, AndroidX.AppCompat.Widget.Toolbar aToolbar, int nOpenRes, int nCloseRes)
		{
			m_aDrawer = aDrawer;
			if (aToolbar != null)
				aToolbar.NavigationClick += (s, e) => Toggle();
		}
		public bool DrawerIndicatorEnabled { get; set; } = true;
		public void SyncState() { }
		public virtual void OnDrawerClosed(View aDrawerView) { }
		public virtual void OnDrawerOpened(View aDrawerView) { }
		public void OnConfigurationChanged(Configuration aConfig) { }
		public bool OnOptionsItemSelected(IMenuItem aItem)
		{
			if (aItem == null || aItem.ItemId != Android.Resource.Id.Home || !DrawerIndicatorEnabled)
				return false;
			Toggle();
			return true;
		}
		void Toggle()
		{
			if (m_aDrawer.IsDrawerOpen((int)GravityFlags.Start)) m_aDrawer.CloseDrawers(); else m_aDrawer.OpenDrawer((int)GravityFlags.Start);
		}
	}
}

namespace AndroidX.AppCompat.Content.Res
{
	public static class AppCompatResources
	{
		public static Drawable GetDrawable(Context aContext, int nResId) => aContext.Resources.GetDrawable(nResId);
	}
}

namespace AndroidX.AppCompat.Widget
{
	public class AppCompatImageView : ImageView
	{
		public AppCompatImageView(Context aContext) : base(aContext) { }
		public AppCompatImageView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
		public ColorStateList SupportImageTintList { get => ImageTintList; set => ImageTintList = value; }
	}

	public class AppCompatImageButton : ImageButton
	{
		public AppCompatImageButton(Context aContext) : base(aContext) { }
		public AppCompatImageButton(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
		public ColorStateList SupportImageTintList { get => ImageTintList; set => ImageTintList = value; }
	}

	/// <summary>The action menu of a toolbar: its items are picked with the host's "menu ID".</summary>
	public class ActionMenuView : LinearLayout
	{
		Menu m_aMenu;
		public ActionMenuView(Context aContext) : base(aContext) { }
		public ActionMenuView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
		protected ActionMenuView(IntPtr pHandle, JniHandleOwnership nTransfer) : base(pHandle, nTransfer) { }

		public IMenu Menu => m_aMenu ?? (m_aMenu = new Menu(Context) { OnItemPicked = i => RaiseMenuItemClick(i) });
		public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

		bool RaiseMenuItemClick(IMenuItem aItem)
		{
			var aArgs = new MenuItemClickEventArgs(false, aItem);
			MenuItemClick?.Invoke(this, aArgs);
			return aArgs.Handled;
		}

		protected override void OnMeasure(int nWidthSpec, int nHeightSpec) => base.OnMeasure(nWidthSpec, nHeightSpec);

		public class MenuItemClickEventArgs : EventArgs
		{
			public MenuItemClickEventArgs(bool fHandled, IMenuItem aItem) { Handled = fHandled; Item = aItem; }
			public bool Handled { get; set; }
			public IMenuItem Item { get; }
		}
	}

	/// <summary>A toolbar: title, navigation button (tapped with the host's "tap ID" on the toolbar's
	/// navigation) and a menu whose items the host picks with "menu ID".</summary>
	public class Toolbar : ViewGroup
	{
		Menu m_aMenu;
		public Toolbar(Context aContext) : base(aContext) { }
		public Toolbar(Context aContext, IAttributeSet aAttrs) : this(aContext, aAttrs, 0) { }
		public Toolbar(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr) : base(aContext, aAttrs, nDefStyleAttr)
		{
			var aXml = aAttrs as XmlAttributeSet;
			Title = XmlText.Of(aXml?.ValueOf("title"));
			Subtitle = XmlText.Of(aXml?.ValueOf("subtitle"));
			string sMenu = aXml?.ValueOf("menu");
			if (sMenu != null) InflateMenu(ResourceTable.IdOfReference(sMenu));
		}

		public IMenu Menu => m_aMenu ?? (m_aMenu = new Menu(Context) { OnItemPicked = i => RaiseMenuItemClick(i), Bar = this });
		public string Title { get; set; }
		public string Subtitle { get; set; }
		public Java.Lang.ICharSequence TitleFormatted { get => Title == null ? null : new Java.Lang.String(Title); set => Title = value?.ToString(); }
		public void SetTitle(int nResId) => Title = Context.GetString(nResId);
		public Drawable NavigationIcon { get; set; }
		public string NavigationContentDescription { get; set; }
		public void SetNavigationContentDescription(int nResId) => NavigationContentDescription = nResId == 0 ? null : Context.GetString(nResId);
		public void InflateMenu(int nMenuRes) => new MenuInflater(Context).Inflate(nMenuRes, Menu);

		public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
		public event EventHandler<NavigationClickEventArgs> NavigationClick;

		/// <summary>A tap on the navigation button (the host's "tap ID" on a toolbar).</summary>
		public void PerformNavigationClick() => NavigationClick?.Invoke(this, new NavigationClickEventArgs(this));
		public override bool PerformClick() => NavigationClick != null ? Do(PerformNavigationClick) : base.PerformClick();
		static bool Do(Action fn) { fn(); return true; }

		bool RaiseMenuItemClick(IMenuItem aItem)
		{
			var aArgs = new MenuItemClickEventArgs(false, aItem);
			MenuItemClick?.Invoke(this, aArgs);
			return aArgs.Handled;
		}

		protected override void OnLayout(bool fChanged, int l, int t, int r, int b) { }

		public class MenuItemClickEventArgs : EventArgs
		{
			public MenuItemClickEventArgs(bool fHandled, IMenuItem aItem) { Handled = fHandled; Item = aItem; }
			public bool Handled { get; set; }
			public IMenuItem Item { get; }
		}

		public class NavigationClickEventArgs : EventArgs
		{
			public NavigationClickEventArgs(Toolbar aToolbar) { Toolbar = aToolbar; }
			public Toolbar Toolbar { get; }
		}

		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams(int w, int h) : base(w, h) { }
			public LayoutParams(int w, int h, GravityFlags nGravity) : base(w, h) { Gravity = nGravity; }
			public GravityFlags Gravity { get; set; }
		}
	}

	/// <summary>AppCompat's search view: the host types a query into it and submits it.</summary>
	public class SearchView : LinearLayout
	{
		public SearchView(Context aContext) : base(aContext) { }
		public SearchView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

		public string Query { get; private set; } = "";
		public int InputType { get; set; }
		public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
		public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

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
