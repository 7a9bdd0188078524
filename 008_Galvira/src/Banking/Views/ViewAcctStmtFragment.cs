using System;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

using Galvira.FinModel;
using Galvira.Forms;
using Galvira.BankingForms;

namespace Galvira.Banking.Views
{
	/// <summary>
	/// Displays the account statement.
	/// </summary>

	public class ViewAcctStmtFragment : ViewPaymtsBaseFragment
	{
		/// <summary>
		/// Menu item ID handed to AddMenuItem and matched again in OnBankingMenuItemClick; the two
		/// must stay equal.
		/// </summary>
		private const int MENUID_FILTER = 101;

		private AcctStmtView                m_aStmtView;
		private ViewAcctStmtListAdapter     m_aStmtAdapter;

		public ViewAcctStmtFragment() : base(Resource.Layout.viewacctstmt_fragment)
		{
		}

		protected override IModelObjectView OnBankingCreateView(View aFragmentView, Bundle aSavedInstanceState)
		{
			// Create the view
			m_aStmtView = new AcctStmtView(ModelSession.Singleton.Model);
			// Clear any search left in the filter so the screen always opens unsearched.
			m_aStmtView.Filter.Search = null;
			// FilterOn must match the filter's state, so it is derived rather than set to a fixed
			// value.
			m_aStmtView.FilterOn      = (!m_aStmtView.Filter.IsNullFilter);
			m_aStmtView.Changed      += new EventHandler(StmtView_Changed);

			// Create the adapter
			int nItemResource       = (!m_aStmtView.Model.Categories.IsEmpty) ?
				Resource.Layout.viewacct_stmtlistitem : Resource.Layout.viewacct_stmtnoiconlistitem;

			// The category click handler and list flags are given to the adapter here; the item
			// layout depends on whether any categories exist.
			m_aStmtAdapter = new ViewAcctStmtListAdapter(m_aStmtView, CategoryIconSource,
				new Action<View, AcctStmtEntry>(_OnCategoryIconClick), nItemResource, m_aStmtView.ListFlags);
			ListView.Adapter = m_aStmtAdapter;
			
			// The adapter needs its items before the menu and FAB are set up, because later state
			// checks read the view.
			_UpdateAdapter();

			// Setup menu
			AddSearchMenuItem(
				aFragmentView.Context.GetString(Resource.String.viewacctstmt_search));

			AddMenuItem(GetString(Resource.String.viewacctstmt_filtermenuitem), MENUID_FILTER, 
				Resource.Drawable.ic_menu_filter);

			// Enable other features
			EnableActionMode(true);
			// Sets up the context bar for the statement list, which the assets screen does not
			// use.
			SetupContextBar();
			_EnableRefresh();
			_EnableFAB();

			return m_aStmtView;
			}

		protected override void OnBankingDestroyView()
		{		
			if (m_aStmtView != null)
			{
				// Unsubscribe before Dispose so a late Changed event can't reach a fragment whose
				// view is gone.
				m_aStmtView.Changed -= new EventHandler(StmtView_Changed);
				m_aStmtView.Dispose();
				m_aStmtView = null;
			}

			m_aStmtAdapter = null;
		}

		protected override void OnBankingListViewItemClick(int nPosition)	
		{
			// Returns null for the prefix or postfix rows, which hold no statement entry.
			AcctStmtEntry aStmtEntry = (AcctStmtEntry)m_aStmtAdapter.GetPaymtAt(nPosition);
			if (aStmtEntry != null)
			{
				Payments?.ShowStmtEntry(aStmtEntry, FormMode.View, m_aStmtView.GetObjects());
			}
			else if (m_aStmtAdapter.GetPrefixTypeAt(nPosition) >= 3)
			{
				// Clicked on the prefix or postfix item, which lets the user manage the filter.
				_ShowFilterPanel();
			}
		}

		protected override bool OnBankingMenuItemClick(int nItemID)
		{
			if (nItemID == MENUID_FILTER)
			{
				// Show the filter panel
				m_aStmtView.FilterOn = true;
				_ShowFilterPanel();
				return true;
			}

			// If we get here, the menu ID isn't recognized
			return false;
		}

		protected override bool OnBankingSearchTextChange(string sSearchText)
		{
			// Any search text, including an empty one, turns filtering on; StmtView_Changed
			// recomputes FilterOn afterwards.
			m_aStmtView.FilterOn = true;
			m_aStmtView.Filter.Search = sSearchText;

			return true;
		}

		protected override void OnBankingSwipeRefresh()
		{
			m_aStmtView.SendReceive(Banking);
		}

		protected override void OnBankingFABClick()
		{
			// Check all takes priority over adding an entry, matching the FAB icon picked in
			// _EnableFAB.
			if (m_aStmtView.EnableCheckAll)
			{
				m_aStmtView.CheckAll();
			}
			else if (m_aStmtView.SupportsNewStmtEntry)
			{
				AcctStmtEntry aStmtEntry = m_aStmtView.NewStmtEntry();
				if (aStmtEntry != null)
				{
					Payments?.NewPaymt(aStmtEntry);
				}
			}
		}

		protected override void OnBankingInProgressChanged(bool fInProgress)
		{
			_EnableRefresh();
		}

		protected override ModelObject OnBankingGetObjectAt(int nPosition)
		{
			return m_aStmtAdapter.GetPaymtAt(nPosition);
		}

		public override bool OnDeleteModelObjects(ActionMode aActionMode, ModelObjectList vSelectedObjects)
		{
			// Confirm and delete
			Payments?.DeleteStmtEntries(vSelectedObjects, 
				delegate
				{
					// Called back
					aActionMode.Finish();
				});

			// Return true so that ModelObjectView doesn't respond in any way 
			// because we've handled it here.
			return true;
		}

		private void StmtView_Changed(object sender, EventArgs e)
		{
			// Update the state
			m_aStmtView.FilterOn = (!m_aStmtView.Filter.IsNullFilter);

			_UpdateAdapter();
			_EnableRefresh();
			_EnableFAB();
		}
			
		private void _UpdateAdapter()
		{
			// Update the adapter with the items and empty text
			m_aStmtAdapter.SetItems(m_aStmtView.GetObjects());
			SetEmptyText(m_aStmtView.EmptyText);
		}

		private void _EnableRefresh()
		{
			// Ready to refresh if not in progress
			if ((Banking == null) || Banking.InProgress)
			{
				EnableRefresh(false);
			}
			else
			{
				// Return true if I have at least one account to refresh
				Acct[] vAccts = m_aStmtView.GetSendReceiveAccts();
				EnableRefresh((vAccts != null) && (vAccts.Length > 0));
			}
		}

		private void _EnableFAB()
		{
			// Enable the FAB based on the view state
			bool fEnable = false;
			// Zero means no icon when the FAB is disabled.
			int nImage = 0;

			// Check all?
			fEnable = m_aStmtView.EnableCheckAll;
			if (fEnable)
			{
				nImage = Resource.Drawable.ic_menu_doublecheck;
			}
			else
			{
				// New statement entry?
				fEnable = m_aStmtView.SupportsNewStmtEntry;
				if (fEnable)
				{
					nImage = Resource.Drawable.ic_add;
				}
			}

			// Apply
			EnableFAB(fEnable, nImage);
		}

		private void _ShowFilterPanel()
		{
			// Show the panel 
			FilterPanel aFilterPanel = new FilterPanel(m_aStmtView.Model);
			// The panel edits m_aStmtView.Filter directly; the view's Changed event refreshes the
			// list.
			FormActivity.ShowForm(Activity, 0, aFilterPanel, m_aStmtView.Filter, FormMode.Edit, null);
		}

		private void _OnCategoryIconClick(View aIconView, AcctStmtEntry aStmtEntry)
		{
			// Categories include all categories, plus possibly the suggested category
			CategoryCollection vCategories = ModelSession.Singleton.Model.Categories.GetCategories(
				PseudoCategories.Uncategorized | PseudoCategories.Expense, aStmtEntry.SuggestedCategory);

			// Show the category selection panel
			CategoryPickerDialog.Show(aIconView.Context, vCategories, CategoryIconSource, 
				aStmtEntry.UserCategory,
				delegate (object sender, CategorySelectedEventArgs e)
				{
					// Update the cat, and we need to update the adapter because cat icons are updated directly
					// and don't fire the change event
					aStmtEntry.BeginUpdate();
					aStmtEntry.UserCategory = e.CategoryFullName;
					// Picking a category also marks the entry as read.
					aStmtEntry.ReadStatus = true;
					aStmtEntry.EndUpdate();

					// Category changes don't raise the view's Changed event, so the list must be
					// redrawn here.
					m_aStmtAdapter.NotifyDataSetChanged();
				}, 
				null);
		}
	}
}
