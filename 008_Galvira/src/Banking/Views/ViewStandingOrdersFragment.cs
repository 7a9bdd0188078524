using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Runtime;

//
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.BankingForms;
using Galvira.Forms;

namespace Galvira.Banking.Views
{
	/// <summary>
	/// The Standing Orders View.
	/// </summary>
	public class ViewStandingOrdersFragment : ViewPaymtsBaseFragment
	{
		private AcctStosView m_aModelView;
		private ViewAcctStosListAdapter m_aAdapter;

		/// <summary>
		/// Initializes a new view.
		/// </summary>
		public ViewStandingOrdersFragment()
			: base(Resource.Layout.viewmonthly_fragment)
		{
		}

		//
		// The model-view.
		//
		protected override IModelObjectView OnBankingCreateView(View aFragmentView, Bundle aSavedInstanceState)
		{
			m_aModelView = new AcctStosView(ModelSession.Singleton.Model);
			// Any shows standing orders in every state rather than filtering by state.
			m_aModelView.ShowStates = AcctStoState.Any;  // Show all.
			m_aModelView.Changed += new EventHandler(ModelView_Changed);

			//
			// Create an adapter and update the UI.
			//
			m_aAdapter = new ViewAcctStosListAdapter(m_aModelView);
			// The adapter is attached before _UpdateAdapter runs, so the first item set lands in
			// the visible list.
			ListView.Adapter = m_aAdapter;

			_UpdateAdapter();
			EnableActionMode(true);
			_EnableRefresh();

			return m_aModelView;
		}

		//
		// Clean up.
		//
		protected override void OnBankingDestroyView()
		{
			if (m_aModelView != null)
			{
				m_aModelView.Changed -= new EventHandler(ModelView_Changed);
				m_aModelView.Dispose();
				m_aModelView = null;
			}

			m_aAdapter = null;
		}

		//
		// A list item was selected.
		//
		protected override void OnBankingListViewItemClick(int nPosition)
		{
			//
			// Get the Paymt at the position selected.
			//
			Paymt aItem = m_aAdapter.GetPaymtAt(nPosition);
			if (aItem != null)
			{
				//
				// Load the Paymt on the form.
				//
				Payments.ShowPaymt(aItem);
			}
		}

		//
		// Swipe-to-refresh.
		//
		protected override void OnBankingSwipeRefresh()
		{
			//
			// Go send and receive for accounts that were uploaded.
			//
			m_aModelView.SendReceive(Banking);
		}

		//
		// Add a new standing order.
		//
		protected override void OnBankingFABClick()
		{
			//
			// Create the menu for the types of new standing orders that can be entered.
			//
			PaymtMenu aMenu = PaymtMenu.CreateStandingOrdersNewMenu(Payments);
			// The menu lists the kinds of new standing order; the order is created from the entry
			// the user picks.
			ShowPaymtMenu(aMenu);
		}

		//
		// Progress bar might be enabled or disabled.
		//
		protected override void OnBankingInProgressChanged(bool fInProgress)
		{
			//
			// Update refresh now that progress is changed.
			//
			_EnableRefresh();
		}

		//
		// Return the item at nPosition.  Used for action mode.
		//
		protected override ModelObject OnBankingGetObjectAt(int nPosition)
		{
			//
			// Return the Paymt.  Note we might return null.
			//
			return m_aAdapter.GetPaymtAt(nPosition);
		}

		//
		// Delete standing orders.
		//
		public override bool OnDeleteModelObjects(ActionMode aActionMode, ModelObjectList vSelectedObjects)
		{
			//
			// Delete the selected items.
			//
			Payments?.DeleteStandingOrders(vSelectedObjects, () =>
			{
				//
				// Done.  We must dismiss the ActionMode bar.
				//
				aActionMode.Finish();
			});

			// Returning true reports the delete as handled; the action bar is closed by the
			// callback once deletion is done.
			return true;
		}

		//
		// The Changed event when an action in the model view changes the model.
		//
		private void ModelView_Changed(object sender, EventArgs e)
		{
			//
			// Update the adapter with the items in the view.
			//
			_UpdateAdapter();
			_EnableRefresh();
		}

		//
		// Update the adapter with the current items in the view.
		//
		private void _UpdateAdapter()
		{
			m_aAdapter.SetItems(m_aModelView.GetObjects());

			SetEmptyText(m_aModelView.EmptyText);
		}

		//
		// Determine if the refresh button is enabled.
		//
		private void _EnableRefresh()
		{
			// Refresh stays off while a send/receive is in progress, so swipes cannot overlap one.
			if (Banking == null || Banking.InProgress)
			{
				EnableRefresh(false);
				return;
			}

			//
			// Return true if we have one or more accounts that can be sent and received,
			// or false if there are no accounts.
			//
			Acct[] AllAccts = m_aModelView.GetSendReceiveAccts();
			// A null and an empty account list both disable refresh.
			EnableRefresh(AllAccts != null && AllAccts.Length != 0);
		}
	}
}
