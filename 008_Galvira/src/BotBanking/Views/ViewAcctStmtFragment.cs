/*
 * Shows the model's account statement entries in a list that an AcctStmtView drives.
 * OnBankingCreateView builds the view, its filter and the adapter, and subscribes to Changed.
 * After that, every Changed event reloads the adapter and recomputes the refresh and FAB state.
 * OnBankingDestroyView reverses this: it unsubscribes before disposing the view and drops both
 * references. Tapping a row either opens the entry read-only or, for some non-entry rows, opens
 * the filter panel. The FAB either checks all entries or creates a new one.
 */
using System;

using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Runtime;

using Galvira.Forms;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.BotBanking.ListAdapters;
using AcctStmtView = Galvira.BankingViews.AcctStmtView;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;
using ViewAcctStmtListAdapter = Galvira.BotBanking.ListAdapters.ViewAcctStmtListAdapter;

namespace Galvira.BotBanking.Views
{
	/// <summary>
	/// Fragment that displays an account statement.
	/// </summary>
	public class ViewAcctStmtFragment : ViewPaymtsBaseFragment
	{
		/// <summary>
		/// Id given to the filter menu item. OnBankingMenuItemClick recognises the item by
		/// comparing against it.
		/// </summary>
		private const int MENUID_FILTER = 101;

		private AcctStmtView m_aStmtView;
		private ViewAcctStmtListAdapter m_aStmtAdapter;

		public ViewAcctStmtFragment()
			: base(FinModel.ViewID.AcctStmt, Resource.Layout.viewacctstmt_fragment)
		{ }

		protected override IModelObjectView OnBankingCreateView(View aFragmentView,
			Bundle aSavedInstanceState)
		{
			// Create the object model view for our list.
			m_aStmtView = new AcctStmtView(FinModel.ModelSession.Singleton.Model);
			// This filter object is the one _ShowFilterPanel later hands to the filter form, so
			// edits made there act on this view.
			m_aStmtView.Filter = new AcctStmtFilter(FinModel.ModelSession.Singleton.Model);
			m_aStmtView.Changed += StmtView_Changed;

			// If Categories is null or empty, the adapter uses the list item layout without the
			// category icon.
			bool fShowCategories = m_aStmtView.Model.Categories != null
				&& !m_aStmtView.Model.Categories.IsEmpty;
			int nLayoutID = fShowCategories
				? Resource.Layout.viewacct_stmtlistitem
				: Resource.Layout.viewacct_stmtnoiconlistitem;

			// Setup our list adapter.
			m_aStmtAdapter = new ViewAcctStmtListAdapter(m_aStmtView,
				CategoryIconSource, _OnCategoryIconClick, nLayoutID,
				m_aStmtView.ListFlags);
			ListView.Adapter = m_aStmtAdapter;
			// This has to run after the adapter is created and assigned, because _UpdateAdapter
			// dereferences m_aStmtAdapter.
			_UpdateAdapter();

			AddSearchMenuItem(aFragmentView.Context.GetString(Resource.String.viewacctstmt_search));
			AddMenuItem(GetString(Resource.String.viewacctstmt_filtermenuitem),
				MENUID_FILTER, Resource.Drawable.ic_menu_filter);

			EnableActionMode(true);
			SetupContextBar();

			// Update state.
			_EnableRefresh();
			_EnableFAB();
			return m_aStmtView;
		}

		protected override void OnBankingDestroyView()
		{
			if (m_aStmtView != null)
			{
				// Unsubscribing first matters: a later Changed event would otherwise reach
				// _UpdateAdapter after m_aStmtAdapter is set to null.
				m_aStmtView.Changed -= StmtView_Changed;
				m_aStmtView.Dispose();
				m_aStmtView = null;
			}
			m_aStmtAdapter = null;
		}

		protected override void OnBankingListViewItemClick(int nPosition)
		{
			// A null result means the row holds no statement entry. In that case the row's prefix
			// type decides whether the filter panel opens.
			FinModel.AcctStmtEntry aEntry = (FinModel.AcctStmtEntry)
				m_aStmtAdapter.GetPaymtAt(nPosition);

			if (aEntry != null)
				Payments?.ShowStmtEntry(aEntry, FormMode.Readonly, m_aStmtView.GetObjects());
			else
			{
				int nPrefix = m_aStmtAdapter.GetPrefixTypeAt(nPosition);
				if (nPrefix >= 3)
					_ShowFilterPanel();
			}
		}

		protected override bool OnBankingMenuItemClick(int nItemID)
		{
			if (nItemID == MENUID_FILTER)
			{
				_ShowFilterPanel();
				return true;
			}
			return false;
		}

		protected override bool OnBankingSearchTextChange(string sSearchText)
		{
			// Each keystroke restarts the search on the view. The resulting Changed event then
			// reloads the adapter.
			m_aStmtView.StartSearch(sSearchText, false);
			return true;
		}

		protected override void OnBankingSwipeRefresh()
		{
			m_aStmtView.SendReceive(Banking);
		}

		protected override void OnBankingFABClick()
		{
			// The order here mirrors _EnableFAB: check-all wins over creating an entry. Keep both
			// in step so the icon matches the action.
			if (m_aStmtView.EnableCheckAll)
				m_aStmtView.CheckAll();
			else if (m_aStmtView.SupportsNewStmtEntry)
			{
				FinModel.AcctStmtEntry aStmtEntry = m_aStmtView.NewStmtEntry();
				if (aStmtEntry != null)
					Payments?.NewPaymt(aStmtEntry);
			}
		}

		protected override void OnBankingInProgressChanged(bool fInProgress)
		{
			_EnableRefresh();
		}

		protected override FinModel.ModelObject OnBankingGetObjectAt(int nPosition)
		{
			return m_aStmtAdapter.GetPaymtAt(nPosition);
		}

		public override bool OnDeleteModelObjects(ActionMode aActionMode, FinModel.ModelObjectList vSelectedObjects)
		{
			// Request the paymt parent delete the selected objects.
			Payments?.DeleteStmtEntries(vSelectedObjects,
				() => { aActionMode.Finish(); });
			// Returning true does not mean the delete is done. The action mode ends only when
			// Payments runs the callback, and if Payments is null, nothing is deleted.
			return true;
		}

		private void StmtView_Changed(object sender, EventArgs e)
		{
			_UpdateAdapter();
			_EnableRefresh();
			_EnableFAB();
		}

		private void _UpdateAdapter()
		{
			m_aStmtAdapter.SetItems(m_aStmtView.GetObjects());
			SetEmptyText(m_aStmtView.EmptyText);
		}

		private void _EnableRefresh()
		{
			// Refresh stays off when there is no banking object or a send/receive is running.
			// Otherwise it needs at least one account, so an empty array from GetSendReceiveAccts
			// disables it.
			if (Banking == null || Banking.InProgress)
			{
				EnableRefresh(false);
				return;
			}

			Acct[] vAccts = m_aStmtView.GetSendReceiveAccts();
			EnableRefresh(vAccts != null && vAccts.Length > 0);
		}

		private void _EnableFAB()
		{
			bool fShow = false;
			// 0 is passed as the icon when neither action applies.
			int nIconResID = 0;

			fShow = m_aStmtView.EnableCheckAll;
			if (fShow)
				nIconResID = Resource.Drawable.ic_menu_doublecheck;
			else
			{
				fShow = m_aStmtView.SupportsNewStmtEntry;
				if (fShow)
					nIconResID = Resource.Drawable.ic_add;
			}

			EnableFAB(fShow, nIconResID);
		}

		private void _ShowFilterPanel()
		{
			FilterPanel aPanel = new FilterPanel(
				m_aStmtView.Model, FilterPanelFeatures.Default);
			// The form opens in Add mode on the view's own filter object.
			FormActivity.ShowForm(Activity, 0,
				aPanel, m_aStmtView.Filter, FormMode.Add);
		}

		private void _OnCategoryIconClick(View aIconView, FinModel.AcctStmtEntry aStmtEntry)
		{
			CategoryPickerDialog.Show(aIconView.Context,
				FinModel.ModelSession.Singleton.Model.Categories.GetCategories(
				FinModel.PseudoCategories.AutoIndustry,
				aStmtEntry.SuggestCategory(), false), CategoryIconSource,
				aStmtEntry.UserCategory,
				(object sender, CategorySelectedEventArgs e) => {
					// The entry is changed in place. NotifyDataSetChanged redraws the rows without
					// a new SetItems call.
					aStmtEntry.SelectCategory(e.Category);
					m_aStmtAdapter.NotifyDataSetChanged();
				}, null);
		}
	}
}
