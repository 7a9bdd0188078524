/*
 * Lists standing orders from an AcctStosView with pull-to-refresh, multi-select deletion and a
 * floating button that opens a menu of new standing-order types. Each Changed event refills the
 * adapter and re-evaluates refresh, and a change in banking progress re-evaluates refresh too.
 * Because the ViewID is StandingOrders rather than Inbox, the base category picker never offers
 * the categorizer pseudo-category here.
 */
using System;
using Android.OS;
using Android.Views;

using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.BotUtil;
using Galvira.BotBanking.ListAdapters;
using Galvira.FinModel;

using Galvira.Forms;

using Resource = Galvira.BotBanking.Resource;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;
using ViewAcctStosListAdapter = Galvira.BotBanking.ListAdapters.ViewAcctStosListAdapter;

namespace Galvira.BotBanking.Views {
	//
	// ViewStandingOrdersFragment
	//
	public class ViewStandingOrdersFragment : ViewPaymtsBaseFragment {
	//
	// Base
	//

		public ViewStandingOrdersFragment()
			: base(ViewID.StandingOrders, Resource.Layout.viewmonthly_fragment) {
			}

		protected override IModelObjectView OnBankingCreateView(View aFragmentView, Bundle aSavedInstanceState) {
			// Create view
			m_aModelView = new AcctStosView(ModelSession.Singleton.Model);
			m_aModelView.Changed += new EventHandler<EventArgs>(ModelView_Changed);

			// Create adapter
			m_aAdapter = new ViewAcctStosListAdapter(m_aModelView);
			ListView.Adapter = m_aAdapter;
			// Fills the adapter once at creation; later refreshes arrive through
			// ModelView_Changed.
			_UpdateAdapter();

			// Configure action mode
			EnableActionMode(true);

			// Pull to refresh
			_EnableRefresh();

			// Done
			return m_aModelView;
			}

		protected override void OnBankingDestroyView() {
			if(m_aModelView != null) {
				m_aModelView.Changed -= new EventHandler<EventArgs>(ModelView_Changed);

				m_aModelView.Dispose();
				m_aModelView = null;
				}

			m_aAdapter = null;
			}

		protected override void OnBankingListViewItemClick(int nPosition) {
			Paymt aPaymt = m_aAdapter.GetPaymtAt(nPosition);

			if(aPaymt != null) {
				// Opens the payment without a form mode, unlike the other list views.
				Payments.ShowPaymt(aPaymt);
				}
			}

		protected override void OnBankingSwipeRefresh() {
			m_aModelView.SendReceive(Banking);
			}

		protected override void OnBankingFABClick() {
			// Shows a menu of standing-order types instead of opening a form directly.
			PaymtMenu aNewMenu = PaymtMenu.CreateStandingOrdersNewMenu(Payments);
			ShowPaymtMenu(aNewMenu);
			}

		protected override void OnBankingInProgressChanged(bool fInProgress) {
			_EnableRefresh();
			}

		protected override ModelObject OnBankingGetObjectAt(int nPosition) {
			return m_aAdapter.GetPaymtAt(nPosition);
			}

		public override bool OnDeleteModelObjects(ActionMode aActionMode, ModelObjectList vSelectedObjects) {
			// DeleteStandingOrders receives a callback that closes the action mode, and true marks
			// the request as handled.
			Payments?.DeleteStandingOrders(vSelectedObjects, () => aActionMode.Finish());

			return true;
			}

		// Events
		void ModelView_Changed(Object sender, EventArgs e) {
			_UpdateAdapter();
			_EnableRefresh();
			}

		// Operations
		void _UpdateAdapter() {
			m_aAdapter.SetItems(m_aModelView.GetObjects());

			SetEmptyText(m_aModelView.EmptyText);
			}

		void _EnableRefresh() {
			// Refresh is enabled only when Banking exists, is idle and the view reports at least
			// one send/receive account; a null or empty array disables it.
			if(Banking == null || Banking.InProgress) {
				EnableRefresh(false);
				}
			else {
				Acct[] vAccts = m_aModelView.GetSendReceiveAccts();
				EnableRefresh(vAccts?.Length > 0);
				}
			}

		// Attributes
		AcctStosView m_aModelView;
		ViewAcctStosListAdapter m_aAdapter;
		}
	}
