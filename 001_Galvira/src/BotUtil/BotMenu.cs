/*
 * Collects an ordered list of menu entries (items, headers, dividers and gaps) and shows it three
 * ways: as a list dialog, as a navigation drawer list, or as a plain text choice through
 * BotDialogs.Choose. The dialog and the drawer both wrap the menu's own item list in
 * BotMenuListAdapter, so both read the live list. In each of those two cases the click first
 * dismisses the dialog or raises Close, then raises the chosen item's Click event. The adapter
 * enables only rows of type Item, picks a layout per item type, and keeps text aligned when only
 * some items have icons.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Views.InputMethods;
using Android.Graphics;

#endregion

namespace Galvira.BotUtil
{
	public class BotMenu
	{
		private Context m_aContext;
		private string m_sMenuTitle;
		/// <summary>
		/// Raised only by the drawer list's click handler, before the item's own Click.
		/// </summary>
		public event EventHandler Close;

		/// <summary>
		/// Entries appear in the order they were added.
		/// </summary>
		private List<BotMenuItem> m_vMenuItems = new List<BotMenuItem>();

		public BotMenu (Context aContext)
		{
			m_aContext = aContext;
		}

		public Context Context
		{
			get { return m_aContext; }
		}

		public string MenuTitle
		{
			get { return m_sMenuTitle; }
			set { m_sMenuTitle = value; }
		}

		public BotMenuItem AddHeader (int nTextResID)
		{
			return AddHeader (Context.GetString (nTextResID));
		}

		/// <summary>
		/// Header rows are shown but disabled, since the adapter enables only rows of type Item.
		/// </summary>
		public BotMenuItem AddHeader (string sText)
		{
			BotMenuItem aMenuItem = new BotMenuItem ();
			aMenuItem.Text = sText;
			aMenuItem.ItemType = BotMenuListItemType.Header;

			AddItem (aMenuItem);
			return aMenuItem;
		}

		public BotMenuItem AddDivider (int nTextResID)
		{
			return AddDivider (Context.GetString (nTextResID));
		}

		public BotMenuItem AddDivider (string sText)
		{
			BotMenuItem aMenuItem = new BotMenuItem ();
			aMenuItem.Text = sText;
			aMenuItem.ItemType = BotMenuListItemType.Divider;

			AddItem (aMenuItem);
			return aMenuItem;
		}

		/// <summary>
		/// A gap has no text, so GetItems yields null at its index.
		/// </summary>
		public BotMenuItem AddGap()
		{
			BotMenuItem aMenuItem = new BotMenuItem ();
			aMenuItem.ItemType = BotMenuListItemType.Gap;

			AddItem (aMenuItem);
			return aMenuItem;
		}

		public void AddItem (BotMenuItem aMenuItem)
		{
			m_vMenuItems.Add (aMenuItem);
		}

		public BotMenuItem AddItem (int nTextResID, int nImageResID, EventHandler fnEventHandler)
		{
			return AddItem (Context.GetString (nTextResID), nImageResID, fnEventHandler);
		}

		/// <summary>
		/// Only text, icon and click handler are set here; ItemType is left as whatever BotMenuItem
		/// starts with.
		/// </summary>
		public BotMenuItem AddItem (string sText, int nImageResID, EventHandler fnEventHandler)
		{
			BotMenuItem aMenuItem = new BotMenuItem ();
			aMenuItem.Text = sText;
			aMenuItem.ImageDrawableResID = nImageResID;
			aMenuItem.Click += fnEventHandler;

			AddItem (aMenuItem);
			return aMenuItem;
		}

		/// <summary>
		/// Hands out the list itself rather than a copy, so adapters see items added later.
		/// </summary>
		internal IList<BotMenuItem> Items
		{
			get { return m_vMenuItems; }
		}

		/// <summary>
		/// Returns null for an out-of-range index instead of throwing.
		/// </summary>
		public BotMenuItem GetItem (int index)
		{
			if (index < 0 || index >= m_vMenuItems.Count)
				return null;

			BotMenuItem aMenuItem = m_vMenuItems[index];
			return aMenuItem;
		}

		/// <summary>
		/// One entry per item in menu order, including headers, dividers and gaps, so indexes match
		/// item positions.
		/// </summary>
		public string[] GetItems()
		{
			string[] vItems = new string[m_vMenuItems.Count];

			for (int n = 0; n < m_vMenuItems.Count; n++)
			{
				BotMenuItem aMenuItem = m_vMenuItems[n];
				vItems[n] = aMenuItem.Text;
			}

			return (vItems);
		}

		/// <summary>
		/// Each call creates a new dialog, titled with MenuTitle as it stands at that moment.
		/// </summary>
		public void ShowMenu()
		{
			BotMenuDialog aMenu = new BotMenuDialog (this, m_sMenuTitle);
			aMenu.Show ();
		}

		public View BuildDrawer (Activity aActivity, ViewGroup aParentLayout)
		{
			LayoutInflater aInflater = aActivity.LayoutInflater;
			// Inflated with attachToRoot set to false, so the caller must add the returned view to
			// a parent itself.
			View aLayout = aInflater.Inflate (Resource.Layout.BotListNavBar, aParentLayout, false);

			ListView aListView = aLayout.FindViewById<ListView> (Resource.Id.BotListNavBar_List);

			BotMenuListAdapter aAdapter = new BotMenuListAdapter (aInflater, m_vMenuItems);
			aListView.Adapter = aAdapter;

			aListView.ItemClick += (object o, AdapterView.ItemClickEventArgs e) =>
			{
				if (Close != null)
					Close (this, EventArgs.Empty);

				// The adapter indexer gives null for a position outside the list, and in that case
				// no item handler runs.
				BotMenuItem aMenuItem = aAdapter[e.Position];

				if (aMenuItem != null)
					aMenuItem.OnClick (e);
			};

			return aLayout;
		}

		/// <summary>
		/// Passes only the item texts, so the items' Click handlers are not raised; fnEvent
		/// receives the choice instead.
		/// </summary>
		public void Choose (EventHandler<DialogClickEventArgs> fnEvent)
		{
			BotDialogs.Choose (m_aContext, m_sMenuTitle, GetItems(), fnEvent);
		}
	}

	internal class BotMenuDialog : Dialog
	{
		private BotMenu m_aMenu;
		private BotMenuListAdapter m_aAdapter;
		private string m_sTitle;

		/// <summary>
		/// The dialog uses the menu's context; the list is not built until OnCreate runs.
		/// </summary>
		public BotMenuDialog (BotMenu aMenu, string sTitle) : base (aMenu.Context)
		{
			m_aMenu = aMenu;
			m_sTitle = sTitle;
		}

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			// Built from the menu's live Items list, so entries added before the dialog is created
			// are included.
			m_aAdapter = new BotMenuListAdapter (this.LayoutInflater, m_aMenu.Items);
			Color aBackgroundColor = this.Context.Resources.GetColor (Resource.Color.ListBackground);

			ListView aListView = new ListView (this.Context);
			aListView.Id = Android.Resource.Id.List;
			// Setting the cache colour hint to the background colour keeps the list background
			// consistent while scrolling.
			aListView.CacheColorHint = aBackgroundColor;
			aListView.SetBackgroundColor (aBackgroundColor);
			aListView.Adapter = m_aAdapter;
			aListView.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs> (ListView_ItemClick);

			// Both a tap outside the dialog and the back key cancel it without raising any item
			// click.
			this.SetCanceledOnTouchOutside (true);
			this.SetCancelable (true);
			this.SetTitle (m_sTitle);
			this.SetContentView (aListView);
		}

		private void ListView_ItemClick (object aSender, AdapterView.ItemClickEventArgs e)
		{
			// The dialog is dismissed first, so a handler that opens another dialog does not stack
			// on top of this one.
			this.Dismiss();

			BotMenuItem aMenuItem = m_aAdapter[e.Position];

			if (aMenuItem != null)
				aMenuItem.OnClick (e);
		}
	}

	public class BotMenuItem
	{
		private int m_nImageDrawableResID;
		private string m_sText;
		private object m_aTagObject;
		private string m_sTagString;
		private BotMenuListItemType m_nItemType;
		private Drawable m_aImageDrawable;
		public event EventHandler Click;

		public int ImageDrawableResID
		{
			get { return m_nImageDrawableResID; }
			// Changing the resource id drops the cached drawable, so the next GetImageDrawable
			// loads the new one.
			set { m_aImageDrawable = null; m_nImageDrawableResID = value; }
		}

		public string Text
		{
			get { return m_sText; }
			set { m_sText = value; }
		}

		public object TagObject
		{
			get { return m_aTagObject; }
			set { m_aTagObject = value; }
		}

		public string TagString
		{
			get { return m_sTagString; }
			set { m_sTagString = value; }
		}

		public BotMenuListItemType ItemType
		{
			get { return m_nItemType; }
			set { m_nItemType = value; }
		}

		/// <summary>
		/// Loads the drawable once and caches it; with an id of 0 it returns null.
		/// </summary>
		internal Drawable GetImageDrawable (Context aContext)
		{
			if (m_aImageDrawable == null && m_nImageDrawableResID != 0)
			{
				m_aImageDrawable = aContext.Resources.GetDrawable (m_nImageDrawableResID);
			}

			return (m_aImageDrawable);
		}

		/// <summary>
		/// Does nothing when no handler is attached.
		/// </summary>
		internal void OnClick (EventArgs e)
		{
			if (Click != null)
				Click (this, e);
		}
	}

	internal class BotMenuListAdapter : BaseAdapter
	{
		private LayoutInflater m_aInflater;
		private IList<BotMenuItem> m_vItems;

		public BotMenuListAdapter (LayoutInflater aInflater, IList<BotMenuItem> vItems)
		{
			m_aInflater = aInflater;
			m_vItems = vItems;
		}

		public override int Count
		{
			get { return m_vItems.Count; }
		}

		public BotMenuItem this[int nPosition]
		{
			get { return _GetItem (nPosition); }
		}

		public override Java.Lang.Object GetItem (int nPosition)
		{
			return null;
		}

		public override long GetItemId (int nPosition)
		{
			// All ids are 0, which is why HasStableIds reports false.
			return 0;
		}

		public override bool HasStableIds
		{
			get { return false; }
		}

		public override int ViewTypeCount
		{
			// One view type per item kind; each ItemType value must be between 0 and 3 so the list
			// can pool views by type.
			get { return 4; }
		}

		public override int GetItemViewType (int nPosition)
		{
			BotMenuItem aMenuItem = _GetItem (nPosition);

			// Positions outside the list are treated as gaps.
			if (aMenuItem == null)
				return ((int)BotMenuListItemType.Gap);

			return ((int)aMenuItem.ItemType);
		}

		public override bool AreAllItemsEnabled()
		{
			return false;
		}

		/// <summary>
		/// Only rows of type Item can be clicked; headers, dividers and gaps cannot.
		/// </summary>
		public override bool IsEnabled (int nPosition)
		{
			BotMenuListItemType aListItemType = (BotMenuListItemType)GetItemViewType (nPosition);
			return aListItemType == BotMenuListItemType.Item;
		}

		public override View GetView (int nPosition, View aConvertView, ViewGroup aParentView)
		{
			BotMenuListItemType aListItemType = (BotMenuListItemType)GetItemViewType (nPosition);
			BotMenuItem aMenuItem = _GetItem (nPosition);

			// A reused view always has the same view type as this row, so a layout is inflated
			// only for a new view.
			if (aConvertView == null)
			{
				int nLayoutResID = 0;

				switch (aListItemType)
				{
					case BotMenuListItemType.Item: nLayoutResID = Resource.Layout.BotListNavBarItem; break;
					case BotMenuListItemType.Header: nLayoutResID = Resource.Layout.BotListNavBarHeader; break;
					case BotMenuListItemType.Divider: nLayoutResID = Resource.Layout.BotListNavBarDivider; break;
					case BotMenuListItemType.Gap: nLayoutResID = Resource.Layout.BotListNavBarGap; break;
				}

				aConvertView = m_aInflater.Inflate (nLayoutResID, aParentView, false);
			}

			ImageView aImageView = aConvertView.FindViewById<ImageView> (Android.Resource.Id.Icon);

			if (aImageView != null)
			{
				if (aMenuItem.ImageDrawableResID != 0)
				{
					aImageView.SetImageDrawable (aMenuItem.GetImageDrawable (aImageView.Context));
					aImageView.Visibility = ViewStates.Visible;
				}
				else
				{
					aImageView.SetImageDrawable (null);
					// An item without an icon keeps an invisible placeholder when other items have
					// icons, so texts line up; when no item has one, the icon space is removed.
					aImageView.Visibility = _HasAnyIcons ? ViewStates.Invisible : ViewStates.Gone;
				}
			}

			TextView aTextView = aConvertView.FindViewById<TextView> (Android.Resource.Id.Text1);

			if (aTextView != null)
			{
				aTextView.Text = aMenuItem.Text;
			}

			return (aConvertView);
		}

		private BotMenuItem _GetItem (int nPosition)
		{
			if (nPosition < 0 || nPosition >= m_vItems.Count)
				return null;

			return m_vItems[nPosition];
		}

		/// <summary>
		/// Checks every item on each call.
		/// </summary>
		private bool _HasAnyIcons
		{
			get
			{
				foreach (BotMenuItem aMenuItem in m_vItems)
				{
					if (aMenuItem.ImageDrawableResID != 0)
						return true;
				}

				return false;
			}
		}
	}

	/// <summary>
	/// Carries a move from one list position to another.
	/// </summary>
	public class BotListSortedEventArgs : EventArgs
	{
		public int FromPosition
		{
			get;
			set;
		}

		public int ToPosition
		{
			get;
			set;
		}

		/// <summary>
		/// nTopPosition is stored as ToPosition.
		/// </summary>
		public BotListSortedEventArgs(int nFromPosition, int nTopPosition)
		{
			FromPosition = nFromPosition;
			ToPosition = nTopPosition;
		}
	}
}
