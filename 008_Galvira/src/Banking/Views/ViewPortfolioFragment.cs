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
	/// The Portfolio View.
	/// </summary>
	public class ViewPortfolioFragment : ViewBaseFragment
	{
		/// <summary>
		/// The model view is created in OnBankingCreateView and disposed in OnBankingDestroyView,
		/// so each view lifetime owns one instance and one Changed subscription.
		/// </summary>
		private AcctPortfView m_aPortfView;
		private ViewAcctPortfListAdapter m_aPortfAdapter;

		/// <summary>
		/// Initializes a new view.
		/// </summary>
		public ViewPortfolioFragment()
			: base(Resource.Layout.viewportfolio_fragment)
		{
		}

		//
		// The model-view.
		//
		protected override IModelObjectView OnBankingCreateView(View aFragmentView, Bundle aSavedInstanceState)
		{
			m_aPortfView = new AcctPortfView(ModelSession.Singleton.Model);
			m_aPortfView.Changed += new EventHandler(PortfView_Changed);

			//
			// Create an adapter and update the UI.
			//
			m_aPortfAdapter = new ViewAcctPortfListAdapter(m_aPortfView, m_aPortfView.ListFlags);
			// The adapter is attached before _UpdateAdapter runs, so the first item set lands in
			// the list the user sees.
			ListView.Adapter = m_aPortfAdapter;

			_UpdateAdapter();
			EnableActionMode(true);
			_EnableRefresh();
			_EnableFAB();
					
			return m_aPortfView;
		}

		//
		// Clean up.
		//
		protected override void OnBankingDestroyView()
		{
			if (m_aPortfView != null)
			{
				// A freshly built delegate still detaches the handler added at creation, because
				// delegate equality compares target and method.
				m_aPortfView.Changed -= new EventHandler(PortfView_Changed);
				m_aPortfView.Dispose();
				m_aPortfView = null;
			}

			m_aPortfAdapter = null;
		}

		//
		// A list item was selected.
		//
		protected override void OnBankingListViewItemClick(int nPosition)
		{
			AcctPortfItem aItem = m_aPortfAdapter.GetPortfItemAt(nPosition);
			if (aItem != null)
			{
				//
				// Load the item on the form.
				//
				Payments?.ShowPortfItem(aItem, FormMode.View);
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
			m_aPortfView.SendReceive(Banking);
		}

		//
		// Add a new Portfolio Item.
		//
		protected override void OnBankingFABClick()
		{
			// New items are offered only when an account without an online connection exists; the
			// FAB is enabled on the same condition in _EnableFAB.
			if (m_aPortfView.HaveOfflineAccts)
			{
				AcctPortfItem aItem = m_aPortfView.NewPortfItem();
				if (aItem != null)
				{
					//
					// Load the item on the form.
					//
					Payments?.ShowPortfItem(aItem, FormMode.View);
				}
			}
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
			// Return the Portfolio Item.
			//
			return m_aPortfAdapter.GetPortfItemAt(nPosition);
		}

		//
		// Delete Portfolio Items.
		//
		public override bool OnDeleteModelObjects(ActionMode aActionMode, ModelObjectList vSelectedObjects)
		{
			//
			// Delete the selected items.
			//
			Payments?.DeletePortfItems(vSelectedObjects, () =>
			{
				//
				// Done.  We must dismiss the ActionMode bar.
				//
				aActionMode.Finish();
			});

			// Returning true reports the delete as handled; the action bar is closed later by the
			// callback, not here.
			return true;
		}

		//
		// The Changed event when an action in the model view changes the model.
		//
		private void PortfView_Changed(object sender, EventArgs e)
		{
			_UpdateAdapter();
			_EnableRefresh();
			_EnableFAB();
		}

		//
		// Update the adapter with the current items in the view.
		//
		private void _UpdateAdapter()
		{
			m_aPortfAdapter.SetItems(m_aPortfView.GetObjects());

			SetEmptyText(m_aPortfView.EmptyText);
		}

		//
		// Determine if the refresh button is enabled.
		//
		private void _EnableRefresh()
		{
			// Refresh stays off while a send/receive is in progress, so a second swipe cannot
			// start an overlapping one.
			if (Banking == null || Banking.InProgress)
			{
				EnableRefresh(false);
				return;
			}

			//
			// Return true if we have one or more accounts that can be sent and received,
			// or false if there are no accounts.
			//
			Acct[] AllAccts = m_aPortfView.GetSendReceiveAccts();
			// A null and an empty account list both disable refresh.
			EnableRefresh(AllAccts != null && AllAccts.Length != 0);
		}

		//
		// Determine if the FAB is enabled (can show the plus + button).
		//
		private void _EnableFAB()
		{
			//
			// Enable the plus + button if there are accounts in the model
			// that are not linked to online connections and can be used for 
			// entering a new Portfolio Item manually.
			//
			EnableFAB(m_aPortfView.HaveOfflineAccts, 0);
		}
	}
}
