/*
 * Defines a menu model whose items can be shown either as a pop-up choice dialog or as the list of
 * a side drawer. BotMenu keeps an ordered list of BotMenuItem entries. Both display paths wrap
 * that same live list in a BotMenuListAdapter, which picks a layout per item type and lets only
 * regular items be tapped. A tap is mapped back to its item by position and delivered through the
 * item's Click event, with a BotMenuItemClickEventArgs carrying the activity and an optional
 * caller-supplied context object. Item icons are created lazily from resource IDs and cached on
 * the item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace Galvira.BotUtil
{
	/// <summary>
	/// Custom (content-containing) menu item arguments.
	/// </summary>
	public class BotMenuItemClickEventArgs : System.EventArgs
	{
		/// <summary>
		/// The context is an arbitrary object passed through from Choose, or null when the tap
		/// comes from a drawer built by BuildDrawer.
		/// </summary>
		public BotMenuItemClickEventArgs(Android.App.Activity aActivity, object aContext)
		{
			m_aActivity = aActivity;
			m_aContext = aContext;
		}

		public Android.App.Activity Activity { get { return m_aActivity; } }
		public object Context { get { return m_aContext; } }

		/// <summary>
		/// Private implementation
		/// </summary>
		private Android.App.Activity m_aActivity;
		private object m_aContext;
	}

	/// <summary>
	/// Custom (content-containing) menu item.
	/// </summary>
	public class BotMenuItem
	{

        public event System.EventHandler<BotMenuItemClickEventArgs> Click;


		/// <summary>
		/// Setting a resource ID drops any cached or assigned drawable, so GetImageDrawable builds
		/// a fresh one from the new ID; assigning ImageDrawable afterwards takes precedence over
		/// the ID.
		/// </summary>
		public int ImageDrawableResID { get { return m_nImageDrawableResID; }
                                        set { m_aImageDrawable = null; m_nImageDrawableResID = value; } }
		public Android.Graphics.Drawables.Drawable ImageDrawable { get { return m_aImageDrawable; }
                                                                   set { m_aImageDrawable = value; } }
        /// <summary>
        /// True when either a drawable or a non-zero resource ID is present, without creating the
        /// drawable; resource ID 0 means no icon.
        /// </summary>
        public bool HasIcon { get { return m_aImageDrawable != null || m_nImageDrawableResID != 0; } }

		public string Text { get { return m_sText; }
										   set { m_sText = value; } }
		public object TagObject { get { return m_aTagObject; }
										   set { m_aTagObject = value; } }
		public string TagString { get { return m_sTagString; }
										   set { m_sTagString = value; } }
		public BotMenuListItemType ItemType { get { return m_nItemType; }
											   set { m_nItemType = value; } }
        

        public void RaiseClickEvent(Android.App.Activity aActivity, object aContext)
        {
            OnClick(new BotMenuItemClickEventArgs(aActivity, aContext));
        }

        /// <summary>
        /// Builds the icon on first request from the resource ID through
        /// BotTheme.CreateIconDrawable and caches it on the item, so later list rows reuse the same
        /// drawable instance; returns null when the item has neither a drawable nor a resource ID.
        /// </summary>
        internal Android.Graphics.Drawables.Drawable GetImageDrawable(Android.Content.Context aContext)
        {
            // is image needed?
            if (m_aImageDrawable == null && m_nImageDrawableResID != 0)
            {
                // create it
                m_aImageDrawable = BotTheme.CreateIconDrawable(aContext, m_nImageDrawableResID);
            }
            return m_aImageDrawable;
        }

        protected internal void OnClick(BotMenuItemClickEventArgs e)
        {
            if (Click != null)
            {
                Click(this, e);
            }
        }

        // Private data
        private int m_nImageDrawableResID;
        private Android.Graphics.Drawables.Drawable m_aImageDrawable;
        private string m_sText;
        private object m_aTagObject;
        private string m_sTagString;
        private BotMenuListItemType m_nItemType;
	}

	/// <summary>
	/// Custom (content-containing) menu.
	/// </summary>
    public class BotMenu
    {
        /// <summary>
        /// Construction
        /// </summary>
        public BotMenu(Android.App.Activity aActivity)
        {
            m_aActivity = aActivity;
        }
        /// <summary>
        /// The context must be an Activity; any other Context makes the cast throw
        /// InvalidCastException before the menu exists.
        /// </summary>
        public BotMenu(Context aContext) : this((Android.App.Activity)aContext)
        {
        }

        /// <summary>
        /// The title of the menu's pop-up list.
        /// </summary>
        public string MenuTitle { get { return m_sMenuTitle; } set { m_sMenuTitle = value; } }
        /// <summary>
        /// Raised when an item of the drawer is tapped.
        /// </summary>
        public event System.EventHandler Close;
        /// <summary>
        /// Returns the live backing list, not a copy, so changes made through it show up in any
        /// adapter already built over the list.
        /// </summary>
        internal IList<BotMenuItem> Items { get { return m_vMenuItems; } }

        public Android.App.Activity Activity { get { return m_aActivity; } }
        public int ItemLayoutResID { get { return m_nItemLayoutResID; } set { m_nItemLayoutResID = value; } }
        public int ItemCount { get { return m_vMenuItems.Count; } }

        /// <summary>
        /// Add a menu header section caption.
        /// </summary>
        public BotMenuItem AddHeader(int nTextResID)
        {
            return AddHeader(m_aActivity.GetString(nTextResID));
        }
        public BotMenuItem AddHeader(string sText)
        {
            var aMenuItem = new BotMenuItem();
            aMenuItem.Text = sText;
            aMenuItem.ItemType = BotMenuListItemType.Header;
            AddItem(aMenuItem);
            return aMenuItem;
        }
        /// <summary>
        /// Add a divider.
        /// </summary>
        public BotMenuItem AddDivider()
        {
            var aMenuItem = new BotMenuItem();
            aMenuItem.ItemType = BotMenuListItemType.Divider;
            AddItem(aMenuItem);
            return aMenuItem;
        }
        public BotMenuItem AddDivider(int nTextResID)
        {
            return AddDivider(m_aActivity.GetString(nTextResID));
        }
        /// <summary>
        /// A divider may carry text, but the text appears only if the divider layout contains a
        /// view with the Text1 ID, since GetView fills that view only when it exists.
        /// </summary>
        public BotMenuItem AddDivider(string sText)
        {
            var aMenuItem = AddDivider();
            aMenuItem.Text = sText;
            return aMenuItem;
        }
        /// <summary>
        /// Add a gap (no text).
        /// </summary>
        public BotMenuItem AddGap()
        {
            var aMenuItem = new BotMenuItem();
            aMenuItem.ItemType = BotMenuListItemType.Gap;
            AddItem(aMenuItem);
            return aMenuItem;
        }

        /// <summary>
        /// Build the menu as the list of a side drawer; a tap raises Close, then the item's click.
        /// </summary>
        public View BuildDrawer(Android.App.Activity aActivity, ViewGroup aParentLayout)
        {
            // Inflating with attachToRoot false uses the parent only for layout parameters, so the
            // caller must add the returned view itself.
            LayoutInflater aInflater = aActivity.LayoutInflater;
            View aLayout = aInflater.Inflate(Resource.Layout.BotListNavBar, aParentLayout, false);
            ListView aListView = aLayout.FindViewById<ListView>(Resource.Id.BotListNavBar_List);
            var aAdapter = new BotMenuListAdapter(aInflater, this, m_vMenuItems);
            aListView.Adapter = aAdapter;
            aListView.ItemClick += (object o, AdapterView.ItemClickEventArgs e) =>
            {
                // Close fires before the item's handler, so a Close handler sees the tap first;
                // the args carry the activity but no context object.
                Close?.Invoke(this, System.EventArgs.Empty);
                // Only regular items reach here, because the adapter disables the other types; an
                // out-of-range position yields null and is skipped.
                aAdapter[e.Position]?.OnClick(new BotMenuItemClickEventArgs(aActivity, null));
            };
            return aLayout;
        }

        /// <summary>
        /// Add a clickable menu item.
        /// </summary>
        public void AddItem(BotMenuItem aMenuItem)
        {
            m_vMenuItems.Add(aMenuItem);
        }
        public BotMenuItem AddItem(int nTextResID, int nImageResID, System.EventHandler<BotMenuItemClickEventArgs> fnEventHandler)
        {
            return AddItem(m_aActivity.GetString(nTextResID), nImageResID, fnEventHandler);
        }
        /// <summary>
        /// A zero image ID gives an item without an icon, and a null handler leaves Click empty so
        /// the item can be wired later.
        /// </summary>
        public BotMenuItem AddItem(string sText, int nImageResID, System.EventHandler<BotMenuItemClickEventArgs> fnEventHandler)
        {
            var aMenuItem = new BotMenuItem();
            aMenuItem.Text = sText;
            aMenuItem.ImageDrawableResID = nImageResID;
            if (fnEventHandler != null)
            {
                aMenuItem.Click += fnEventHandler;
            }
            AddItem(aMenuItem);
            return aMenuItem;
        }

        /// <summary>
        /// Retrieve menu item by index.
        /// </summary>
        public BotMenuItem GetItem(int nIndex)
        {
            // Out-of-range indexes return null instead of throwing, which lets Choose pass the
            // dialog's index straight through.
            if (nIndex < 0 || nIndex >= m_vMenuItems.Count)
            {
                return null;
            }
            return m_vMenuItems[nIndex];
        }

        /// <summary>
        /// Display menu as a pop-up list.
        /// </summary>
        public void Choose(System.EventHandler<DialogClickEventArgs> fnEvent)
        {
            // Each call builds a new adapter over the current items, so the dialog reflects the
            // list as it stands at that moment.
            var aAdapter = new BotMenuListAdapter(m_aActivity.LayoutInflater, this, m_vMenuItems);
            BotDialogs.Choose(m_aActivity, m_sMenuTitle, aAdapter, fnEvent);
        }
        public void Choose(object aContext = null)
        {
            Choose(delegate(object aSender, Android.Content.DialogClickEventArgs e) {
                // e.Which is read as a list position; values that match no item, such as the
                // negative dialog button codes, are dropped by the null check.
                var aMenuItem = GetItem(e.Which);
                if (aMenuItem != null)
                {
                    	 // The context object given to Choose is forwarded unchanged to the item's
                    	 // handlers.
                    	 aMenuItem.OnClick(new BotMenuItemClickEventArgs(m_aActivity, aContext));
                }
            });
        }

        /// <summary>
        /// Private implementation
        /// </summary>
        private Android.App.Activity m_aActivity;
        private string m_sMenuTitle;
        private int m_nItemLayoutResID;
        /// <summary>
        /// Items keep insertion order; that order is both the display order and the position used
        /// to map taps back to items.
        /// </summary>
        private List<BotMenuItem> m_vMenuItems = new List<BotMenuItem>();
    }


	/// <summary>
	/// Adapter used by the list presented to the user.
	/// </summary>
    class BotMenuListAdapter : BaseAdapter
    {
        /// <summary>
        /// Construction
        /// </summary>
        public BotMenuListAdapter(Android.Views.LayoutInflater aInflater, BotMenu aMenu, IList<BotMenuItem> vItems)
        {
            m_aInflater = aInflater;
            m_aMenu = aMenu;
            m_vItems = vItems;
        }

        /// <summary>
        /// Overridden: Count
        /// </summary>
        public override int Count { get { return m_vItems.Count; } }
        
        /// <summary>
        /// Data access
        /// </summary>
        private BotMenuItem _GetItem(int nPosition)
        {
            if (nPosition >= 0 && nPosition < m_vItems.Count)
            {
                return m_vItems[nPosition];
            }
            return null;
        }

        public BotMenuItem this[int nPosition] { get { return _GetItem(nPosition); } }

        /// <summary>
        /// Overridden: GetItem
        /// </summary>
        public override Java.Lang.Object GetItem(int nPosition)
        {
            return null;
        }

        /// <summary>
        /// Overridden: GetItemId
        /// </summary>
        public override long GetItemId(int nPosition)
        {
            return 0;
        }

        /// <summary>
        /// Overridden: HasStableIds
        /// </summary>
        public override bool HasStableIds { get { return false; } }
        
        /// <summary>
        /// Overridden: ViewTypeCount
        /// </summary>
        public override int ViewTypeCount { get { return 4; } }

        /// <summary>
        /// Overridden: GetIemType
        /// </summary>
        public override int GetItemViewType(int nPosition)
        {
            // The item type's integer value serves as the view type, so ListView recycles rows
            // only among items of the same type; Android requires it to lie between 0 and
            // ViewTypeCount minus 1, here 0 to 3.
            var aMenuItem = _GetItem(nPosition);
            if (aMenuItem == null)
            {
                return 2;
            }
            return (int)aMenuItem.ItemType;
        }

        /// <summary>
        /// Overridden: AreAllItemsEnabled
        /// </summary>
        public override bool AreAllItemsEnabled()
        {
            // Returning false makes the ListView ask IsEnabled for each row, which keeps headers,
            // dividers and gaps from being tapped or highlighted.
            return false;
        }

        /// <summary>
        /// Overridden: IsEnabled
        /// </summary>
        public override bool IsEnabled(int nPosition)
        {
            var nIemType = (BotMenuListItemType)GetItemViewType(nPosition);
            return (nIemType == BotMenuListItemType.Item);
        }

        /// <summary>
        /// Overridden: GetView
        /// </summary>
        public override Android.Views.View GetView(int nPosition, Android.Views.View aConvertView, Android.Views.ViewGroup aParentView)
        {
            var nIemType = (BotMenuListItemType)GetItemViewType(nPosition);
            var aMenuItem = _GetItem(nPosition);

            // A recycled view is only passed back for a row of the same view type, so a new layout
            // is inflated only when none is available, and the per-type layout choice below stays
            // valid for reused views.
            if (aConvertView == null)
            {
                int nLayoutID = 0;
                switch (nIemType)
                {
                    // A custom item layout set on the menu replaces the default when non-zero; it
                    // should use the Icon and Text1 IDs, since the code below looks views up by
                    // those IDs and skips any it cannot find.
                    case BotMenuListItemType.Item: nLayoutID = (m_aMenu.ItemLayoutResID == 0) ? Resource.Layout.botmenu_listitem : m_aMenu.ItemLayoutResID; break;
                    case BotMenuListItemType.Header: nLayoutID = Resource.Layout.botmenu_headeritem; break;
                    case BotMenuListItemType.Divider: nLayoutID = Resource.Layout.botmenu_divideritem; break;
                    case BotMenuListItemType.Gap: nLayoutID = Resource.Layout.BotListNavBarGap; break;
                }
                aConvertView = m_aInflater.Inflate(nLayoutID, aParentView, false);
            }

            // Both views are optional: a layout without an icon or text view simply skips that
            // part, so the same code serves all four layouts.
            var aIconImageView = (ImageView)aConvertView.FindViewById(Android.Resource.Id.Icon);
            if (aIconImageView != null)
            {
                var aDrawable = aMenuItem.GetImageDrawable(aIconImageView.Context);
                if (aDrawable != null)
                {
                    aIconImageView.SetImageDrawable(aDrawable);
                    aIconImageView.Visibility = Android.Views.ViewStates.Visible;
                }
                else
                {
                    // Clearing the image matters for recycled rows, which would otherwise keep the
                    // previous item's icon.
                    aIconImageView.SetImageDrawable(null);
                    // When any item in the menu has an icon, icon-less rows keep the icon's space
                    // (Invisible) so all texts line up; when none do, the view is removed (Gone)
                    // and the text starts at the edge.
                    aIconImageView.Visibility = _HasAnyIcons ? Android.Views.ViewStates.Invisible : Android.Views.ViewStates.Gone;
                }
            }

            var aTextView = (TextView)aConvertView.FindViewById(Android.Resource.Id.Text1);
            if (aTextView != null)
            {
                aTextView.Text = aMenuItem.Text;
            }
            
            return aConvertView;
        }

        /// <summary>
        /// Scans the item list on each access and returns at the first item with an icon, so each
        /// icon-less row can cost a pass over the items.
        /// </summary>
        private bool _HasAnyIcons
        {
            get
            {
                foreach (var aMenuItem in m_vItems)
                {
                    if (aMenuItem.HasIcon)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Private implementation
        /// </summary>
        private Android.Views.LayoutInflater m_aInflater;
        private BotMenu m_aMenu;
        private IList<BotMenuItem> m_vItems;
    }
}
