// Stand-in for the Android platform: menus (options, context, popup, toolbar and navigation menus). A menu keeps
// its items; the host lists them and picks one ("menu ID").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.StandIn;
using Java.Lang;

namespace Android.Views
{
	public interface IMenu : IJavaObject
	{
		IMenuItem Add(int nGroupId, int nItemId, int nOrder, int nTitleRes);
		IMenuItem Add(int nGroupId, int nItemId, int nOrder, ICharSequence sTitle);
		ISubMenu AddSubMenu(int nGroupId, int nItemId, int nOrder, ICharSequence sTitle);
		IMenuItem FindItem(int nId);
		IMenuItem GetItem(int nIndex);
		int Size();
		void RemoveItem(int nId);
		void SetGroupCheckable(int nGroupId, bool fCheckable, bool fExclusive);
	}

	public interface ISubMenu : IMenu
	{
		IMenuItem Item { get; }
	}

	public interface IContextMenu : IMenu
	{
		IContextMenu SetHeaderTitle(ICharSequence sTitle);
	}

	public interface IContextMenuContextMenuInfo : IJavaObject { }

	public interface IMenuItemOnMenuItemClickListener : IJavaObject
	{
		bool OnMenuItemClick(IMenuItem aItem);
	}

	public interface IMenuItem : IJavaObject
	{
		int ItemId { get; }
		int GroupId { get; }
		int Order { get; }
		ICharSequence TitleFormatted { get; }
		Drawable Icon { get; }
		bool IsEnabled { get; }
		bool IsVisible { get; }
		bool IsChecked { get; }
		bool IsCheckable { get; }
		View ActionView { get; }
		bool IsActionViewExpanded { get; }
		ISubMenu SubMenu { get; }
		IMenuItem SetTitle(int nTitleRes);
		IMenuItem SetTitle(ICharSequence sTitle);
		IMenuItem SetIcon(int nIconRes);
		IMenuItem SetIcon(Drawable aIcon);
		IMenuItem SetEnabled(bool fEnabled);
		IMenuItem SetVisible(bool fVisible);
		IMenuItem SetChecked(bool fChecked);
		IMenuItem SetCheckable(bool fCheckable);
		void SetShowAsAction(ShowAsAction nAction);
		IMenuItem SetActionView(View aView);
		IMenuItem SetActionView(int nLayoutRes);
		bool CollapseActionView();
		IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener aListener);
	}

	public static class IMenuExtensions
	{
		public static IMenuItem Add(this IMenu aMenu, int nGroupId, int nItemId, int nOrder, string sTitle) => aMenu.Add(nGroupId, nItemId, nOrder, new Java.Lang.String(sTitle ?? ""));
	}

	public static class IMenuItemExtensions
	{
		public static IMenuItem SetTitle(this IMenuItem aItem, string sTitle) => aItem.SetTitle(new Java.Lang.String(sTitle ?? ""));
	}

	public static class IContextMenuExtensions
	{
		public static IContextMenu SetHeaderTitle(this IContextMenu aMenu, string sTitle) => aMenu.SetHeaderTitle(new Java.Lang.String(sTitle ?? ""));
	}

	/// <summary>The stand-in's menu: items in order; a pick runs the item's listener, then the menu's owner.</summary>
	public class Menu : Java.Lang.Object, IContextMenu, ISubMenu
	{
		internal readonly List<MenuItem> m_vItems = new List<MenuItem>();
		internal readonly Context m_aContext;

		public Menu(Context aContext) { m_aContext = aContext; }

		/// <summary>Header title of a context menu or sub-menu.</summary>
		public string HeaderTitle { get; private set; }
		public IMenuItem Item { get; internal set; }
		internal Func<IMenuItem, bool> OnItemPicked { get; set; }
		internal IContextMenuContextMenuInfo MenuInfo { get; set; }
		/// <summary>The toolbar that shows the menu: an expanded action view is put into it.</summary>
		internal ViewGroup Bar { get; set; }
		public IReadOnlyList<MenuItem> Items => m_vItems;

		string Text(int nRes) => nRes == 0 ? "" : (m_aContext?.Resources ?? Android.Content.Res.Resources.Device).GetString(nRes);

		public IMenuItem Add(int nGroupId, int nItemId, int nOrder, int nTitleRes) => Add(nGroupId, nItemId, nOrder, new Java.Lang.String(Text(nTitleRes)));

		public IMenuItem Add(int nGroupId, int nItemId, int nOrder, ICharSequence sTitle)
		{
			var aItem = new MenuItem(this, nGroupId, nItemId, nOrder, sTitle?.ToString());
			int nAt = m_vItems.FindIndex(i => i.Order > nOrder);
			if (nAt < 0) m_vItems.Add(aItem); else m_vItems.Insert(nAt, aItem);
			return aItem;
		}

		public ISubMenu AddSubMenu(int nGroupId, int nItemId, int nOrder, ICharSequence sTitle)
		{
			var aItem = (MenuItem)Add(nGroupId, nItemId, nOrder, sTitle);
			aItem.m_aSubMenu = new Menu(m_aContext) { Item = aItem, HeaderTitle = sTitle?.ToString(), OnItemPicked = i => OnItemPicked?.Invoke(i) ?? false };
			return aItem.m_aSubMenu;
		}

		public IMenuItem FindItem(int nId)
		{
			foreach (var aItem in m_vItems)
			{
				if (aItem.ItemId == nId)
					return aItem;
				var aSub = aItem.m_aSubMenu?.FindItem(nId);
				if (aSub != null)
					return aSub;
			}
			return null;
		}

		public IMenuItem GetItem(int nIndex) => m_vItems[nIndex];
		public int Size() => m_vItems.Count;
		public void RemoveItem(int nId) => m_vItems.RemoveAll(i => i.ItemId == nId);
		public void SetGroupCheckable(int nGroupId, bool fCheckable, bool fExclusive) { foreach (var i in m_vItems.Where(i => i.GroupId == nGroupId)) { i.SetCheckable(fCheckable); i.m_fExclusive = fExclusive; } }

		public IContextMenu SetHeaderTitle(ICharSequence sTitle) { HeaderTitle = sTitle?.ToString(); return this; }

		/// <summary>Pick an item as the user would: the item's own listener first, then the menu's owner;
		/// then an item whose action view collapses (the toolbar's search) expands it into the bar, as Android does.</summary>
		public bool Perform(IMenuItem aItem)
		{
			var aMine = aItem as MenuItem;
			if (aMine != null && (!aMine.IsEnabled || !aMine.IsVisible))
				return false;
			if (aMine != null && aMine.IsCheckable)
				aMine.SetChecked(aMine.m_fExclusive || !aMine.IsChecked);
			bool fDone = aMine?.m_aClickListener != null && aMine.m_aClickListener.OnMenuItemClick(aItem) || (OnItemPicked?.Invoke(aItem) ?? false);
			return (aMine?.ExpandActionView() ?? false) || fDone;
		}

		/// <summary>Fill the menu from a menu resource (Resources/menu/NAME.xml).</summary>
		internal void Inflate(int nMenuRes)
		{
			string sFile = ResourceTable.FileOf("menu", nMenuRes) ?? throw new Android.Content.Res.Resources.NotFoundException("Menu resource ID #0x" + nMenuRes.ToString("x"));
			AddFrom(XDocument.Load(sFile).Root, 0);
		}

		void AddFrom(XElement aMenu, int nGroupId)
		{
			foreach (var aElement in aMenu.Elements())
			{
				var aXml = new Android.Util.XmlAttributeSet(aElement);
				if (aElement.Name.LocalName == "group")
				{
					int nGroup = ResourceTable.IdOfReference(aXml.ValueOf("id"));
					AddFrom(aElement, nGroup);
					string sMode = aXml.ValueOf("checkableBehavior");
					if (sMode == "single" || sMode == "all")
						SetGroupCheckable(nGroup, true, sMode == "single");
					continue;
				}
				if (aElement.Name.LocalName != "item")
					continue;
				int nId = ResourceTable.IdOfReference(aXml.ValueOf("id"));
				int nOrder = int.TryParse(aXml.ValueOf("orderInCategory"), out int n) ? n : 0;
				string sTitle = XmlText.Of(aXml.ValueOf("title")) ?? "";
				var aSubMenu = aElement.Element("menu");
				MenuItem aItem;
				if (aSubMenu != null)
				{
					var aSub = (Menu)AddSubMenu(nGroupId, nId, nOrder, new Java.Lang.String(sTitle));
					aSub.AddFrom(aSubMenu, 0);
					aItem = (MenuItem)aSub.Item;
				}
				else
					aItem = (MenuItem)Add(nGroupId, nId, nOrder, new Java.Lang.String(sTitle));
				if (aXml.ValueOf("visible") == "false") aItem.SetVisible(false);
				if (aXml.ValueOf("enabled") == "false") aItem.SetEnabled(false);
				if (aXml.ValueOf("checkable") == "true") aItem.SetCheckable(true);
				if (aXml.ValueOf("checked") == "true") aItem.SetChecked(true);
				string sShow = aXml.ValueOf("showAsAction");
				if (sShow != null)
					aItem.SetShowAsAction(sShow.Contains("always") ? ShowAsAction.Always : sShow.Contains("ifRoom") ? ShowAsAction.IfRoom : ShowAsAction.Never);
				string sActionLayout = aXml.ValueOf("actionLayout");
				if (sActionLayout != null && m_aContext != null)
					aItem.SetActionView(ResourceTable.IdOfReference(sActionLayout));
				string sActionView = aXml.ValueOf("actionViewClass");
				if (sActionView != null && m_aContext != null)
				{
					var tView = ViewTypes.Find(sActionView);
					if (tView != null)
						aItem.SetActionView((View)Activator.CreateInstance(tView, m_aContext));
				}
			}
		}
	}

	public class MenuItem : Java.Lang.Object, IMenuItem
	{
		readonly Menu m_aMenu;
		internal Menu m_aSubMenu;
		internal IMenuItemOnMenuItemClickListener m_aClickListener;
		internal bool m_fExclusive;
		string m_sTitle;

		internal MenuItem(Menu aMenu, int nGroupId, int nItemId, int nOrder, string sTitle)
		{
			m_aMenu = aMenu;
			GroupId = nGroupId;
			ItemId = nItemId;
			Order = nOrder;
			m_sTitle = sTitle;
		}

		public string Title => m_sTitle;
		public int ItemId { get; }
		public int GroupId { get; }
		public int Order { get; }
		public ICharSequence TitleFormatted => new Java.Lang.String(m_sTitle ?? "");
		public Drawable Icon { get; private set; }
		public bool IsEnabled { get; private set; } = true;
		public bool IsVisible { get; private set; } = true;
		public bool IsChecked { get; private set; }
		public bool IsCheckable { get; private set; }
		public ShowAsAction ShowAsAction { get; private set; }
		public View ActionView { get; private set; }
		public bool IsActionViewExpanded { get; private set; }
		public ISubMenu SubMenu => m_aSubMenu;

		public IMenuItem SetTitle(int nTitleRes) { m_sTitle = m_aMenu.m_aContext?.GetString(nTitleRes) ?? Android.Content.Res.Resources.Device.GetString(nTitleRes); return this; }
		public IMenuItem SetTitle(ICharSequence sTitle) { m_sTitle = sTitle?.ToString(); return this; }
		public IMenuItem SetIcon(int nIconRes) { Icon = nIconRes == 0 ? null : Android.Content.Res.Resources.Device.GetDrawable(nIconRes); return this; }
		public IMenuItem SetIcon(Drawable aIcon) { Icon = aIcon; return this; }
		public IMenuItem SetEnabled(bool fEnabled) { IsEnabled = fEnabled; return this; }
		public IMenuItem SetVisible(bool fVisible) { IsVisible = fVisible; return this; }
		public IMenuItem SetCheckable(bool fCheckable) { IsCheckable = fCheckable; return this; }

		public IMenuItem SetChecked(bool fChecked)
		{
			if (fChecked && m_fExclusive)
				foreach (var i in m_aMenu.m_vItems.Where(i => i.GroupId == GroupId && i != this))
					i.IsChecked = false;
			IsChecked = fChecked;
			return this;
		}

		public void SetShowAsAction(ShowAsAction nAction) => ShowAsAction = nAction;
		public IMenuItem SetActionView(View aView) { ActionView = aView; return this; }
		public IMenuItem SetActionView(int nLayoutRes) { ActionView = LayoutInflater.From(m_aMenu.m_aContext).Inflate(nLayoutRes, null); return this; }
		internal bool ExpandActionView()
		{
			if (IsActionViewExpanded || ActionView == null || !ShowAsAction.HasFlag(ShowAsAction.CollapseActionView))
				return false;
			IsActionViewExpanded = true;
			m_aMenu.Bar?.AddView(ActionView);
			return true;
		}

		public bool CollapseActionView()
		{
			if (!IsActionViewExpanded)
				return false;
			IsActionViewExpanded = false;
			m_aMenu.Bar?.RemoveView(ActionView);
			// a search view clears its query when it collapses, as Android's does
			(ActionView as AndroidX.AppCompat.Widget.SearchView)?.SetQuery("", false);
			return true;
		}
		public IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener aListener) { m_aClickListener = aListener; return this; }
		public override string ToString() => m_sTitle;
	}

	public class MenuInflater : Java.Lang.Object
	{
		readonly Context m_aContext;
		public MenuInflater(Context aContext) { m_aContext = aContext; }
		public void Inflate(int nMenuRes, IMenu aMenu) => ((Menu)aMenu).Inflate(nMenuRes);
	}

	public abstract class ActionMode : Java.Lang.Object
	{
		public string Title { get; set; }
		public abstract void Finish();

		public interface ICallback : IJavaObject
		{
			bool OnActionItemClicked(ActionMode aMode, IMenuItem aItem);
			bool OnCreateActionMode(ActionMode aMode, IMenu aMenu);
			void OnDestroyActionMode(ActionMode aMode);
			bool OnPrepareActionMode(ActionMode aMode, IMenu aMenu);
		}
	}

	/// <summary>The contextual action bar: its menu is picked through the host like any other.</summary>
	internal sealed class StandInActionMode : ActionMode
	{
		readonly ICallback m_aCallback;
		readonly Menu m_aMenu;
		internal Action OnFinished;

		internal StandInActionMode(Context aContext, ICallback aCallback)
		{
			m_aCallback = aCallback;
			m_aMenu = new Menu(aContext) { OnItemPicked = i => m_aCallback.OnActionItemClicked(this, i) };
		}

		internal bool Start()
		{
			if (!m_aCallback.OnCreateActionMode(this, m_aMenu))
				return false;
			m_aCallback.OnPrepareActionMode(this, m_aMenu);
			return true;
		}

		internal Menu StandInMenu => m_aMenu;

		public override void Finish()
		{
			m_aCallback.OnDestroyActionMode(this);
			OnFinished?.Invoke();
		}
	}
}
