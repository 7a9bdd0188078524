/*
 * Lists portfolio items from an AcctPortfView with pull-to-refresh, a floating button for new
 * items and multi-select deletion. Each Changed event from the view refills the adapter and
 * re-evaluates whether refresh and the floating button are enabled. Refresh is also re-evaluated
 * whenever the banking progress state changes.
 */
using System;
using Android.OS;
using Android.Views;

using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.BotBanking.ListAdapters;
using Galvira.FinModel;

using Galvira.Forms;

using Resource = Galvira.BotBanking.Resource;
using AcctPortfView = Galvira.BankingViews.AcctPortfView;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;
using ViewAcctPortfListAdapter = Galvira.BotBanking.ListAdapters.ViewAcctPortfListAdapter;

namespace Galvira.BotBanking.Views {
	//
	// ViewPortfolioFragment
	//
	public class ViewPortfolioFragment : ViewBaseFragment {
	//
	// Base
	//

		public ViewPortfolioFragment()
			: base(Resource.Layout.viewportfolio_fragment) {
			}

		protected override IModelObjectView OnBankingCreateView(View aFragmentView, Bundle aSavedInstanceState) {
			// Create view
			m_aPortfView = new AcctPortfView(ModelSession.Singleton.Model);
			// The subscription and view are created before the adapter, because the adapter is
			// built from the view and its ListFlags.
			m_aPortfView.Changed += new EventHandler<EventArgs>(PortfView_Changed);

			// Create adapter
			m_aPortfAdapter = new ViewAcctPortfListAdapter(m_aPortfView, m_aPortfView.ListFlags);
			ListView.Adapter = m_aPortfAdapter;
			_UpdateAdapter();

			// Configure action mode
			EnableActionMode(true);

			// Pull to refresh
			_EnableRefresh();
			// The floating button follows the view's EnableNewButton flag.
			_EnableFAB();

			// Done
			return m_aPortfView;
			}

		protected override void OnBankingDestroyView() {
			if(m_aPortfView != null) {
				m_aPortfView.Changed -= new EventHandler<EventArgs>(PortfView_Changed);

				m_aPortfView.Dispose();
				m_aPortfView = null;
				}

			m_aPortfAdapter = null;
			}

		protected override void OnBankingListViewItemClick(int nPosition) {
			AcctPortfItem aPortfItem = m_aPortfAdapter.GetPortfItemAt(nPosition);

			if(aPortfItem != null)
				Payments?.ShowPortfItem(aPortfItem, FormMode.View);
			}

		protected override void OnBankingSwipeRefresh() {
			// Pull-to-refresh asks the view to send and receive through the Banking object.
			m_aPortfView.SendReceive(Banking);
			}

		protected override void OnBankingFABClick() {
			// NewPortfItem can return null, in which case no form is opened.
			AcctPortfItem aPortfItem = m_aPortfView.NewPortfItem();

			if(aPortfItem != null)
				Payments?.ShowPortfItem(aPortfItem, FormMode.View);
			}

		protected override void OnBankingInProgressChanged(bool fInProgress) {
			_EnableRefresh();
			}

		protected override ModelObject OnBankingGetObjectAt(int nPosition) {
			return m_aPortfAdapter.GetPortfItemAt(nPosition);
			}

		public override bool OnDeleteModelObjects(ActionMode aActionMode, ModelObjectList vSelectedObjects) {
			Payments?.DeletePortfItems(vSelectedObjects, () => aActionMode.Finish());

			return true;
			}

		// Events
		void PortfView_Changed(Object sender, EventArgs e) {
			_UpdateAdapter();
			_EnableRefresh();
			_EnableFAB();
			}

		// Operations
		void _UpdateAdapter() {
			m_aPortfAdapter.SetItems(m_aPortfView.GetObjects());

			SetEmptyText(m_aPortfView.EmptyText);
			}

		void _EnableRefresh() {
			// Refresh is disabled when there is no Banking object or a transfer is running.
			// Otherwise it needs at least one send/receive account: a null array makes the lifted
			// comparison false, just as an empty array does.
			if(Banking == null || Banking.InProgress) {
				EnableRefresh(false);
				}
			else {
				Acct[] vAccts = m_aPortfView.GetSendReceiveAccts();
				EnableRefresh(vAccts?.Length > 0);
				}
			}

		void _EnableFAB() {
			EnableFAB(m_aPortfView.EnableNewButton);
			}

		// Attributes
		AcctPortfView m_aPortfView;
		ViewAcctPortfListAdapter m_aPortfAdapter;
		}
	}
