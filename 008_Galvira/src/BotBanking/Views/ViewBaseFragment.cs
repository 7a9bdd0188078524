/*
 * Hosts a list screen for banking data: it inflates a layout with an optional swipe-refresh, list,
 * empty view, floating action button and context toolbar, and sends their events to protected
 * virtual hooks that subclasses override. OnAttach caches the host as IMainActivity and subscribes
 * to the banking in-progress event, and OnDetach undoes both. OnCreateView finds the controls and
 * then calls the abstract OnBankingCreateView, whose returned model view gates delete, print and
 * object lookup. OnDestroyView ends any action mode and releases the controls. While a
 * multi-select action mode is active, checked list positions are turned into model objects through
 * the abstract OnBankingGetObjectAt.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views.Animations;
using Android.Webkit;

using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.Snackbar;

using AndroidX.Fragment.App;
using AndroidX.SwipeRefreshLayout.Widget;
using AndroidX.AppCompat;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;

using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.Forms;

using SearchView = AndroidX.AppCompat.Widget.SearchView;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;

namespace Galvira.BotBanking.Views
{
	//--------------------------------------------------------------------------
	/// <summary>
	/// Specifies the base class for all Banking fragment activities.
	/// </summary>
	public abstract class ViewBaseFragment : AndroidX.Fragment.App.Fragment,
		IViewFragment, AbsListView.IMultiChoiceModeListener, ActionMode.ICallback, IMenuItemOnMenuItemClickListener
	{
		/// <summary>
		/// Action mode IDs are read only by OnActionItemClicked. The subclass in this document
		/// numbers its own items above the VIEWBASE values (101 to 103), so they never reach the
		/// built-in cases.
		/// </summary>
		public const	int						MENUID_ACTIONMODE_SELECTALL	= 1;
		public const	int						MENUID_ACTIONMODE_DELETE	= 2;
		public const	int						MENUID_ACTIONMODE_PRINT		= 3;
		public const	int						MENUID_ACTIONMODE_VIEWBASE	= 100;

		public const	int						MENUID_SEARCH				= 1;
		public const	int						MENUID_RELOAD				= 2;
		public const	int						MENUID_HELP					= 3;
		public const	int						MENUID_VIEWBASE				= 100;

		//----------------------------------------------------------------------
		protected ViewBaseFragment(int nLayoutResID) : base()
		{
			// OnCreateView is sealed, so this constructor argument is the only way a subclass
			// chooses its layout.
			m_nFragmentLayoutResID = nLayoutResID;
		}

		//----------------------------------------------------------------------
		[Obsolete]
		public override void OnAttach(Activity aActivity)
		{
			// The cast throws InvalidCastException if the host activity does not implement
			// IMainActivity. OnCreate, which reads the saved bundle, runs after OnAttach, so the
			// title below is applied only if it was already set on this instance.
			m_aMainActivity = (IMainActivity)aActivity;

			// Restore saved state
			if (!string.IsNullOrEmpty(m_sTitle))
			{
				m_aMainActivity.SetTitle(m_sTitle);
			}

			// Register for "in-progress" changes
			m_aMainActivity.Banking.InProgressChanged += Banking_InProgressChanged;

			base.OnAttach(aActivity);
		}

		//----------------------------------------------------------------------
		public override void OnCreate(Bundle aSavedInstanceState)
		{
			// Restore view state
			m_sTitle = aSavedInstanceState?.GetString("m_sTitle");

			base.OnCreate(aSavedInstanceState);
		}

		//----------------------------------------------------------------------
		/// <summary>
		/// Provides type specific initialization.
		/// </summary>
		sealed
		public override View OnCreateView(LayoutInflater aLayoutInflater, ViewGroup aViewGroup,
			Bundle aSavedInstanceState)
		{
			// Inflate layout
			View aView = aLayoutInflater.Inflate(m_nFragmentLayoutResID, aViewGroup, false);

			// Find controls
			m_aSwipeRefreshLayout = aView.FindViewById<SwipeRefreshLayout>(Resource.Id.swiperefresh);
			m_aListView = aView.FindViewById<ListView>(Android.Resource.Id.List);
			m_aEmptyView = aView.FindViewById(Android.Resource.Id.Empty);

			// Setup controls
			if (m_aListView != null && m_aEmptyView != null)
			{
				// The list shows this view by itself whenever its adapter has no items.
				m_aListView.EmptyView = m_aEmptyView;
			}

			if (m_aSwipeRefreshLayout != null)
			{
				m_aSwipeRefreshLayout.Refresh += SwipeRefreshLayout_Refresh;
			}

			if (m_aListView != null)
			{
				m_aListView.ItemClick += ListView_ItemClick;
			}

			m_aFAB = aView.FindViewById<FloatingActionButton>(Resource.Id.fab);
			if (m_aFAB != null)
			{
				m_aFAB.Click += FAB_Click;
				// Captures the layout's initial FAB visibility so OnDestroyActionMode can restore
				// it after the mode hid the button.
				m_nFABVisibility = m_aFAB.Visibility;

				// Add footer to list view for non-overlapped FAB
				if (m_aListView != null)
				{
					// An empty 88dp footer lets the last row scroll clear of the FAB. It is added
					// as not selectable, so the adapter reports it disabled and Select All skips
					// it. Because it sits after the items, item positions do not shift.
					View aFooterView = new View(aView.Context);
					aFooterView.LayoutParameters = new AbsListView.LayoutParams(AbsListView.LayoutParams.MatchParent,
						Bot.ScaleDP(aView.Context, 88));
					m_aListView.AddFooterView(aFooterView, null, false);
					m_aListView.SetFooterDividersEnabled(false);
				}
			}

			// Note that this old Toolbar widget is required for the ActionMode to work
			// on Androi version older than 5.0!!!
			m_aContextBar = aView.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.contextbar);

			// Call virtual for fragment specifics
			m_aModelView = OnBankingCreateView(aView, aSavedInstanceState);

			// By now m_aModelView holds whatever the subclass returned. If that is null,
			// OnDeleteItems, OnPrintItems and GetObjects do nothing and return false or null.
			return aView;
		}

		//----------------------------------------------------------------------
		sealed
		public override void OnDestroyView()
		{
			// Finish any active action mode
			FinishActionMode();

			// Call virtual for fragment specifics
			OnBankingDestroyView();

			// Cleanup controls
			if (m_aSwipeRefreshLayout != null)
			{
				// Handlers are removed and fields cleared so the fragment stops referencing the
				// destroyed view tree. OnCreateView hooks fresh controls if the view is recreated.
				m_aSwipeRefreshLayout.Refresh -= SwipeRefreshLayout_Refresh;
				m_aSwipeRefreshLayout = null;
			}

			if (m_aListView != null)
			{
				m_aListView.ItemClick -= ListView_ItemClick;
				m_aListView = null;
			}

			m_aEmptyView = null;

			if (m_aFAB != null)
			{
				m_aFAB.Click -= FAB_Click;
				m_aFAB = null;
			}

			m_aContextBar = null;

			if (m_aSearchMenuItem != null)
			{
				// The cast relies on AddSearchMenuItem having received an AppCompat SearchView as
				// the item's action view.
				SearchView aSearchView = (SearchView)m_aSearchMenuItem.ActionView;
				aSearchView.QueryTextChange -= SearchView_QueryTextChange;
				aSearchView.QueryTextSubmit -= SearchView_QueryTextSubmit;
				// Clearing the field lets AddSearchMenuItem add the item again for a new view. The
				// refresh and help items are kept, so their Add methods do nothing on a later
				// view.
				m_aSearchMenuItem = null;
			}

			// Cleanup
			m_aModelView = null;

			base.OnDestroyView();
		}

		//----------------------------------------------------------------------
		public override void OnDetach()
		{
			// Cleanup
			m_aCategoryIconSource = null;

			// Unregister for "in-progress" changes
			m_aMainActivity.Banking.InProgressChanged -= Banking_InProgressChanged;

			// Unsubscribing has to happen before this line, because it needs the activity. After
			// this, Banking and Payments return null, and SetTitle, AddMenuItem and NavigateTo do
			// nothing.
			m_aMainActivity = null;
			base.OnDetach();
		}

		//----------------------------------------------------------------------
		public override void OnSaveInstanceState(Bundle aSavedInstanceState)
		{
			// Save view state
			aSavedInstanceState.PutString("m_sTitle", m_sTitle);

			base.OnSaveInstanceState(aSavedInstanceState);
		}

		//======================================================================
		public bool OnMenuItemClick(IMenuItem aMenuItem)
		{
			// Reload and Help are matched first, for every menu this fragment listens to. Any
			// other ID goes to the action mode when the emulated context bar is showing, and
			// otherwise to the subclass.
			switch (aMenuItem.ItemId)
			{
				//--------------------------------------------------------------
				case MENUID_RELOAD:
					OnBankingSwipeRefresh();
					return true;

				//--------------------------------------------------------------
				case MENUID_HELP:
					OnBankingHelp();
					return true;

				//--------------------------------------------------------------
				default:
					// Emulated Toolbar action mode?
					if (m_aContextBar != null && m_aContextBar.Visibility == ViewStates.Visible &&
						m_aCurrentActionMode != null)
					{
						// Items added through AddContextMenuItem reach the action mode's handler
						// this way, with the current mode passed in.
						return OnActionItemClicked(m_aCurrentActionMode, aMenuItem);
					}
					else
					{
						// Call virtual for subclass to process the menu action
						return OnBankingMenuItemClick(aMenuItem.ItemId);
					}
			}
		}

		//======================================================================

		public virtual bool OnCreateActionMode(ActionMode aActionMode, IMenu aMenu)
		{
			// Select All and Delete are always offered. Print appears only when
			// EnableActionMode(true) set m_fActionModePrint.
			IMenuItem aSelectAllMenuItem = aMenu.Add(0, MENUID_ACTIONMODE_SELECTALL, 1, Resource.String.viewbasefragment_selectall);
			aSelectAllMenuItem.SetIcon(Resource.Drawable.ic_menu_checkall);
			aSelectAllMenuItem.SetShowAsAction(ShowAsAction.Always);

			IMenuItem aDeleteMenuItem = aMenu.Add(0, MENUID_ACTIONMODE_DELETE, 2, Resource.String.viewbasefragment_delete);
			aDeleteMenuItem.SetIcon(Resource.Drawable.ic_delete);
			aDeleteMenuItem.SetShowAsAction(ShowAsAction.Always);

			if (m_fActionModePrint)
			{
				// Add common print action
				IMenuItem aPrintMenuItem = aMenu.Add(0, MENUID_ACTIONMODE_PRINT, 3, Resource.String.viewbasefragment_print);
				aPrintMenuItem.SetIcon(Resource.Drawable.ic_print);
				aPrintMenuItem.SetShowAsAction(ShowAsAction.Always);
			}

			// The stored mode is what FinishActionMode and the context-bar path in OnMenuItemClick
			// act on.
			m_aCurrentActionMode = aActionMode;
			return true;
		}

		//----------------------------------------------------------------------
		public virtual bool OnPrepareActionMode(ActionMode aActionMode, IMenu aMenu)
		{
			// Disallow swipe-to-refresh while action mode active
			if (m_aSwipeRefreshLayout != null)
			{
				// Swipe refresh and the FAB are suppressed while items are selected and restored
				// in OnDestroyActionMode.
				m_aSwipeRefreshLayout.Enabled = false;
			}

			// Hide FAB while action mode active
			if (m_aFAB != null)
			{
				m_aFAB.Visibility = ViewStates.Gone;
			}

			// Workaround for ActionMode getting hidden by TabHost on Android 4
			if (m_aContextBar != null)
			{
				m_aContextBar.Visibility = ViewStates.Visible;
			}

			// The title is the checked count; for example, three checked rows give "3". This
			// assumes a list exists, which is true whenever EnableActionMode has run.
			aActionMode.Title = m_aListView.CheckedItemCount.ToString();
			// Returning false tells the framework the menu was not changed here.
			return false;
		}

		//----------------------------------------------------------------------
		public virtual void OnDestroyActionMode(ActionMode aActionMode)
		{
			// Reenable swipe-to-refresh when action mode closed
			if (m_aSwipeRefreshLayout != null)
			{
				m_aSwipeRefreshLayout.Enabled = true;
			}

			// Reset FAB when action mode closed
			if (m_aFAB != null)
			{
				// Restores the visibility saved in OnCreateView or by the last EnableFAB call, not
				// simply Visible.
				m_aFAB.Visibility = m_nFABVisibility;
			}

			// Workaround for ActionMode getting hidden by TabHost on Android 4
			if (m_aContextBar != null)
			{
				m_aContextBar.Visibility = ViewStates.Gone;
			}

			m_aCurrentActionMode = null;
		}

		//----------------------------------------------------------------------
		public virtual bool OnActionItemClicked(ActionMode aActionMode, IMenuItem aMenuItem)
		{
			// Positions are read once, so the subclass hook and the built-in cases work on the
			// same snapshot.
			bool fHandled = false;

			// Build array of checked ListView items
			int[] vnItemPositions = _GetCheckedItemPositions();

			// External delegate gets first crack at it...
			fHandled = OnActionItemsClicked(aActionMode, vnItemPositions, aMenuItem.ItemId);
			// A subclass returning true from OnActionItemsClicked takes over any ID, including the
			// built-in ones.
			if (!fHandled)
			{
				// Action handling based on checked items...
				switch (aMenuItem.ItemId)
				{
					//----------------------------------------------------------
					// Common "Select All" action
					case MENUID_ACTIONMODE_SELECTALL:
						// Count includes the footer; IsEnabled is false for it and for any
						// disabled row, so only real selectable items get checked. Each check
						// fires OnItemCheckedStateChanged, which updates the title, and the mode
						// stays open.
						for (int i = 0; i < m_aListView.Count; i++)
						{
							if (m_aListView.Adapter.IsEnabled(i))
							{
								m_aListView.SetItemChecked(i, true);
							}
						}
						fHandled = true;
						break;

					//----------------------------------------------------------
					// Common "Delete" action
					case MENUID_ACTIONMODE_DELETE:
						fHandled = OnDeleteItems(aActionMode, vnItemPositions);
						break;

					//----------------------------------------------------------
					// Common "Print" action
					case MENUID_ACTIONMODE_PRINT:
						fHandled = OnPrintItems(aActionMode, vnItemPositions);
						break;
				}
			}

			// An ID that nobody handles returns false.
			return fHandled;
		}

		//----------------------------------------------------------------------
		public virtual void OnItemCheckedStateChanged(ActionMode aActionMode, int nPosition,
			long nID, bool fChecked)
		{
			// Update number of list items checked
			aActionMode.Title = m_aListView.CheckedItemCount.ToString();
		}

		//----------------------------------------------------------------------
		/// <summary>
		/// Called when user selects delete item for the model objects in ListView.
		/// </summary>
		public virtual bool OnDeleteItems(ActionMode aActionMode, int[] vnItemPositions)
		{
			// Without a model view, false is returned and the action mode stays open.
			if (m_aModelView != null)
			{
				ModelObjectList aSelectedObjects = GetObjects(vnItemPositions);

				// Delegate to view for deleting appropriate objects
				return OnDeleteModelObjects(aActionMode, aSelectedObjects);
			}

			return false;
		}

		//----------------------------------------------------------------------
		/// <summary>
		/// Called when model objects are selected for deletion.
		/// </summary>
		public virtual bool OnDeleteModelObjects(ActionMode aActionMode, ModelObjectList vSelectedObjects)
		{
			// The action mode is finished only through the callback given to DeleteObjects. When
			// Payments is null nothing is deleted, yet true is still returned.
			Payments?.DeleteObjects(vSelectedObjects, null, () => { aActionMode.Finish(); });
			return true;
		}

		//----------------------------------------------------------------------
		/// <summary>
		/// Called when user selects print item for the model objects in ListView.
		/// </summary>
		public virtual bool OnPrintItems(ActionMode aActionMode, int[] vnItemPositions)
		{
			if (m_aModelView != null)
			{
				// The selection is turned into a report by the model view and printed with the
				// model's table page format. The action mode is not finished here.
				ModelObjectList aSelectedObjects = GetObjects(vnItemPositions);

				// Create report by Banking view
				Galvira.Printing.ReportDocument aReportDocument = m_aModelView.CreateReportForObjectList(aSelectedObjects);
				// Print (display printing dialog, etc.)
				Galvira.Printing.ReportPageFormat aReportPageFormat = m_aModelView.Model.GetTablePageFormat();
				FormPrinter.PrintReport(Activity, aReportDocument, aReportPageFormat);

				return true;
			}

			return false;
		}

		//----------------------------------------------------------------------
		/// <summary>
		/// Called when user selects a custom menu item for model objects in ListView.
		/// </summary>
		public virtual bool OnActionItemsClicked(ActionMode aActionMode, int[] vnItemPositions,
			int nMenuItemID)
		{
			// The default of false lets OnActionItemClicked fall through to Select All, Delete and
			// Print.
			return false;
		}

		//----------------------------------------------------------------------
		protected ModelObjectList GetCheckedObjects()
		{
			// Returns null, not an empty list, when there is no model view.
			ModelObjectList aSelectedObjects = null;

			if (m_aModelView != null)
			{
				// Build array of checked ListView items
				int[] vnItemPositions = _GetCheckedItemPositions();
				aSelectedObjects = GetObjects(vnItemPositions);
			}

			return aSelectedObjects;
		}

		//----------------------------------------------------------------------
		protected ModelObjectList GetObjects(int[] vnItemPositions)
		{
			// Each position is mapped in order through OnBankingGetObjectAt, and whatever that
			// returns, null included, is added. For example, positions {0, 4} give a list of two
			// entries.
			ModelObjectList aSelectedObjects = null;
			if (m_aModelView != null)
			{
				int nCount = vnItemPositions.Length;
				aSelectedObjects = new ModelObjectList(nCount);

				for (int i = 0; i < nCount; i++)
				{
					ModelObject aModelObject = OnBankingGetObjectAt(vnItemPositions[i]);
					aSelectedObjects.Add(aModelObject);
				}
			}

			return aSelectedObjects;
		}

		//----------------------------------------------------------------------
		protected void FinishActionMode()
		{
			if (m_aCurrentActionMode != null)
			{
				// Clearing the field here leaves it null even if OnDestroyActionMode has not
				// cleared it yet.
				m_aCurrentActionMode.Finish();
				m_aCurrentActionMode = null;
			}
		}

		//----------------------------------------------------------------------
		protected IMenuItem AddContextMenuItem(string sTitle, int nItemId, int nIconResID)
		{
			// Returns null when the layout has no context bar.
			IMenu aMenu = null;
			IMenuItem aMenuItem = null;

			if (m_aContextBar != null)
			{
				aMenu = m_aContextBar.Menu;

				// Theme colours feed a state drawable, so the icon looks different when the item
				// is disabled.
				Color aItemColor = BotTheme.GetColor(Activity, Resource.Attribute.shinyColorTextPrimary, false);
				Color aDisabledColor = BotTheme.GetColor(Activity, Resource.Attribute.shinyColorTextSecondary, true);
				Drawable aDrawable = BotDrawable.CreateStateDrawable(Activity, nIconResID,
					aItemColor, aDisabledColor);

				aMenuItem = aMenu.Add(0, nItemId, 0, sTitle);
				aMenuItem.SetIcon(aDrawable);
				aMenuItem.SetShowAsAction(ShowAsAction.Always);
				// With this fragment as listener, clicks go through OnMenuItemClick and, while the
				// context bar is visible during an action mode, on to OnActionItemClicked.
				aMenuItem.SetOnMenuItemClickListener(this);
				// Items start disabled, so the caller must enable them.
				aMenuItem.SetEnabled(false);
			}

			return aMenuItem;
		}

		//----------------------------------------------------------------------
		public void AddSearchMenuItem(string sHelpText)
		{
			if (m_aSearchMenuItem == null)
			{
				// The activity builds the item. It may return null, and then no search events are
				// hooked.
				m_aSearchMenuItem = m_aMainActivity.AddSearchMenuItem(sHelpText,
					MENUID_SEARCH, Resource.Drawable.ic_menu_search);

				if (m_aSearchMenuItem != null)
				{
					// Hook up search events...
					SearchView aSearchView = (SearchView)m_aSearchMenuItem.ActionView;
					// Both typing and submitting go to OnBankingSearchTextChange.
					aSearchView.QueryTextChange += SearchView_QueryTextChange;
					aSearchView.QueryTextSubmit += SearchView_QueryTextSubmit;
				}
			}
		}

		//----------------------------------------------------------------------
		public void AddRefreshMenuItem(string sHelpText)
		{
			if (m_aRefreshMenuItem == null)
			{
				// Clicks on this item reach OnMenuItemClick as MENUID_RELOAD and run the same hook
				// as a swipe refresh.
				m_aRefreshMenuItem = AddMenuItem(sHelpText, MENUID_RELOAD,
					Resource.Drawable.ic_menu_refresh);
			}
		}

		//----------------------------------------------------------------------
		public void EnableRefresh(bool fEnable)
		{
			// One switch covers both refresh paths, the menu item and the swipe gesture.
			if (m_aRefreshMenuItem != null)
			{
				m_aRefreshMenuItem.SetEnabled(fEnable);
			}
			if (m_aSwipeRefreshLayout != null)
			{
				m_aSwipeRefreshLayout.Enabled = fEnable;
			}
		}

		//----------------------------------------------------------------------
		public void EnableFAB(bool fEnable, int nIconResID=0)
		{
			if (m_aFAB != null)
			{
				// The saved visibility is updated as well, so ending an action mode restores this
				// new state.
				m_aFAB.Visibility = m_nFABVisibility = fEnable ? ViewStates.Visible : ViewStates.Gone;
				// Zero means keep the current icon.
				if (nIconResID != 0)
				{
					m_aFAB.SetImageResource(nIconResID);
				}
			}
		}

		//----------------------------------------------------------------------
		public void AddHelpMenuItem()
		{
			if (m_aHelpMenuItem == null)
			{
				m_aHelpMenuItem = AddMenuItem(GetString(Resource.String.viewbasefragment_help), MENUID_HELP,
					Resource.Drawable.ic_help);
			}
		}

		//----------------------------------------------------------------------
		public void EnableHelp(bool fEnable)
		{
			m_aHelpMenuItem?.SetEnabled(fEnable);
		}

		//----------------------------------------------------------------------
		public void EnableActionMode(bool fActionModePrint)
		{
			// The flag is read in OnCreateActionMode. This must run after OnCreateView, because it
			// uses the list directly.
			m_fActionModePrint = fActionModePrint;
			m_aListView.SetMultiChoiceModeListener(this);
			// In modal multi-choice mode a long press starts the action mode, and this fragment
			// receives its callbacks.
			m_aListView.ChoiceMode = ChoiceMode.MultipleModal;
		}

		//======================================================================
		public ListView ListView
		{
			get { return m_aListView; }
		}

		public View EmptyView
		{
			get { return m_aEmptyView; }
		}

		public OnlineBanking Banking
		{
			// Null once detached.
			get { return m_aMainActivity?.Banking; }
		}

		public Payments Payments
		{
			get { return m_aMainActivity?.Payments; }
		}

		//----------------------------------------------------------------------
		// IViewFragment implementation
		//----------------------------------------------------------------------
		public void SetTitle(string sTitle)
		{
			// Save title
			m_sTitle = sTitle;

			// The title is stored even while detached, so it is saved to the bundle and applied on
			// the next OnAttach.
			m_aMainActivity?.SetTitle(m_sTitle);
		}

		//----------------------------------------------------------------------
		public IMenuItem AddMenuItem(string sTitle, int nItemId, int nIconResID)
		{
			// The cast throws if the activity does not implement IViewMenu. This fragment is
			// passed as the click listener, and the result is null when detached.
			return ((IViewMenu)m_aMainActivity)?.AddMenuItem(sTitle, nItemId, nIconResID, this);
		}

		//----------------------------------------------------------------------
		public void UpdateMenuItem(IMenuItem aMenuItem, string sTitle, int nIconResID)
		{
			((IViewMenu)m_aMainActivity)?.UpdateMenuItem(aMenuItem, sTitle, nIconResID);
		}

		//----------------------------------------------------------------------
		public void ShowPaymtMenu(PaymtMenu aMenu)
		{
			BotMenu aBotMenu = BankingPanelImpl.CreatePaymtMenu(Activity, aMenu);
			aBotMenu.Choose();
		}

		//----------------------------------------------------------------------
		public void SetEmptyText(string sEmptyText)
		{
			if (m_aEmptyView != null)
			{
				// See if the empty view is a text view
				TextView aTextView = m_aEmptyView as TextView;
				// Empty views that are not TextViews are left unchanged.
				if (aTextView != null)
				{
					aTextView.Text = sEmptyText;
				}
			}
		}

		//----------------------------------------------------------------------
		public void NavigateTo(ViewID nViewID, bool fPushBack)
		{
			m_aMainActivity?.NavigateTo(nViewID, fPushBack);
		}

		//----------------------------------------------------------------------
		public IMainActivity MainActivity
		{
			get { return m_aMainActivity; }
		}

		//----------------------------------------------------------------------
		public CategoryIconSource CategoryIconSource
		{
			// Created lazily on first use and released in OnDetach. It stays null while there is
			// no host Activity.
			get
			{
				// Get CategoryIconStore and bitmaps only when needed by current view
				if (m_aCategoryIconSource == null)
				{
					Activity aActivity = Activity;
					if (aActivity != null)
					{
						m_aCategoryIconSource = new CategoryIconSource(aActivity);
					}
				}

				return m_aCategoryIconSource;
			}
		}

		//----------------------------------------------------------------------
		public bool OnBackPressed()
		{
			// Dismiss expanded search box first
			if (m_aSearchMenuItem != null && m_aSearchMenuItem.IsActionViewExpanded)
			{
				// Collapsing the search box consumes the back press, so the subclass is not asked.
				m_aSearchMenuItem.CollapseActionView();
				return true;
			}

			// See if derived controller handles it...
			return OnBankingBackPressed();
		}

		//======================================================================
		protected virtual bool OnBankingBackPressed()
		{
			// The default hooks do nothing and report not handled.
			return false;
		}

		protected virtual void OnBankingSwipeRefresh()
		{
		}

		protected virtual void OnBankingHelp()
		{
		}

		protected virtual void OnBankingListViewItemClick(int nPosition)
		{
		}

		protected virtual void OnBankingFABClick()
		{
		}

		/// <summary>
		/// The return value becomes the SearchView event's Handled flag.
		/// </summary>
		protected virtual bool OnBankingSearchTextChange(string sSearchText)
		{
			return false;
		}

		protected virtual void OnBankingInProgressChanged(bool fInProgress)
		{
		}

		protected virtual bool OnBankingMenuItemClick(int nItemID)
		{
			return false;
		}

		//----------------------------------------------------------------------
		private void Banking_InProgressChanged(object sender, EventArgs e)
		{
			// Checks for a missing activity before reading Banking.InProgress.
			if (m_aMainActivity != null)
			{
				OnBankingInProgressChanged(m_aMainActivity.Banking.InProgress);
			}
		}

		//----------------------------------------------------------------------
		private void SwipeRefreshLayout_Refresh(object sender, EventArgs e)
		{
			OnBankingSwipeRefresh();
			// The spinner is cleared as soon as the hook returns, so work the hook starts in the
			// background is not shown by the spinner.
			m_aSwipeRefreshLayout.Refreshing = false;
		}

		//----------------------------------------------------------------------
		private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// The position is passed through unchanged; the footer is not selectable.
			OnBankingListViewItemClick(e.Position);
		}

		//----------------------------------------------------------------------
		private void FAB_Click(object sender, EventArgs e)
		{
			OnBankingFABClick();
		}

		//----------------------------------------------------------------------
		private void SearchView_QueryTextSubmit(object sender, SearchView.QueryTextSubmitEventArgs e)
		{
			e.Handled = OnBankingSearchTextChange(e.Query);
		}

		private void SearchView_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
		{
			e.Handled = OnBankingSearchTextChange(e.NewText);
		}

		//----------------------------------------------------------------------
		private int[] _GetCheckedItemPositions()
		{
			// Build array of checked ListView items
			Android.Util.SparseBooleanArray aCheckedItemPositions =
				m_aListView.CheckedItemPositions;

			// The sparse array can hold false entries for unchecked rows, so only true values are
			// kept. For example, {2:true, 5:false, 7:true} gives [2, 7] in key order.
			int nCount = aCheckedItemPositions.Size();
			List<int> aCheckedItemPositionsList = new List<int>(nCount);

			for (int i = 0; i < nCount; i++)
			{
				if (aCheckedItemPositions.ValueAt(i))
				{
					int nIndex = aCheckedItemPositions.KeyAt(i);
					aCheckedItemPositionsList.Add(nIndex);
				}
			}

			return aCheckedItemPositionsList.ToArray();
		}

		//======================================================================
		protected abstract IModelObjectView OnBankingCreateView(View aFragmentView, Bundle aSavedInstanceState);
		/// <summary>
		/// Called before the base releases its controls, while the list still exists.
		/// </summary>
		protected abstract void OnBankingDestroyView();
		/// <summary>
		/// Maps a list position to its model object, used by GetObjects for delete and print.
		/// </summary>
		protected abstract ModelObject OnBankingGetObjectAt(int nPosition);

		//======================================================================
		private int						m_nFragmentLayoutResID			= 0;

		private IMainActivity			m_aMainActivity					= null;
		private CategoryIconSource		m_aCategoryIconSource			= null;
		private string					m_sTitle						= null;

		private IMenuItem				m_aSearchMenuItem				= null;
		private IMenuItem				m_aRefreshMenuItem				= null;
		private IMenuItem				m_aHelpMenuItem					= null;

		private SwipeRefreshLayout		m_aSwipeRefreshLayout			= null;
		private ListView				m_aListView						= null;
		private View					m_aEmptyView					= null;
		private FloatingActionButton	m_aFAB							= null;
		/// <summary>
		/// Remembers the FAB visibility outside action mode; updated by EnableFAB.
		/// </summary>
		private ViewStates				m_nFABVisibility				= ViewStates.Gone;
		/// <summary>
		/// The emulated context bar; while it is visible with an active mode, OnMenuItemClick
		/// routes clicks to the action mode.
		/// </summary>
		private AndroidX.AppCompat.Widget.Toolbar	m_aContextBar		= null;

		private IModelObjectView		m_aModelView					= null;
		private ActionMode				m_aCurrentActionMode			= null;
		/// <summary>
		/// Set by EnableActionMode and read when the action mode menu is built.
		/// </summary>
		private bool					m_fActionModePrint				= false;
	}

}
