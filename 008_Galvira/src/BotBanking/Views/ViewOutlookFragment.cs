/*
 * Shows the payments of all accounts through an AcctOutlookView and selects all accounts in the
 * session before building it. Items come from the view's GetObjects and are reloaded, with the
 * empty text, on each Changed event. A tap opens the payment, the FAB opens the new-item menu from
 * PaymtMenu.CreateOutlookNewMenu, the help item lists the payment icons the view can show, and
 * checked items are deleted through Payments. OnBankingCreateView must run before these handlers,
 * and OnBankingDestroyView unhooks and disposes the view and drops the adapter.
 */
namespace Galvira.BotBanking.Views
{
	using System;

	using Android.App;
	using Android.OS;
	using Android.Text;
	using Android.Util;
	using Android.Views;
	using Android.Widget;

	using Galvira.Forms;
	using Galvira.BankingForms;
	using Galvira.BankingViews;
	using Galvira.FinModel;

	using AppCompatActivity = AndroidX.AppCompat.App.AppCompatActivity;
	using IModelObjectView = Galvira.BankingViews.IModelObjectView;


	// ************************************************************************
	//## --BEGIN CLASS--
	// ************************************************************************
	/// <summary>
	/// Lets the user view the combined "outlook" of all banks and securities
	/// accounts, lets the user create new transfers, and shows help for the
	/// icons of outlook items.
	/// </summary>
	public class ViewOutlookFragment : ViewPaymtsBaseFragment
	{
		// ========================================================================
		// Instance Variables
		// ========================================================================

		private AcctOutlookView m_aModelView;
		/// <summary>
		/// Built over m_aModelView and filled with Paymt arrays; GetPaymtAt maps positions back to
		/// payments for clicks and object lookups.
		/// </summary>
		private ListAdapters.ViewOutlookListAdapter m_aAdapter;


		// ========================================================================
		// Constructors
		// ========================================================================

		// ------------------------------------------------------------------------
		//## --BEGIN CONSTRUCTOR--
		// ------------------------------------------------------------------------
		public ViewOutlookFragment() : base(ViewID.AcctOutlook, Resource.Layout.viewoutlook_fragment)
		{
		}
		//## --END CONSTRUCTOR--


		// ========================================================================
		// Event Handlers
		// ========================================================================

		private void ModelView_Changed(object sender, EventArgs e)
		{
			// Each change reloads all payments and the empty text.
			_RefreshListView();
		}


		// ========================================================================
		// Methods
		// ========================================================================

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override IModelObjectView OnBankingCreateView(View aFragmentView, Bundle aSavedInstanceState)
		{
			// All accounts are selected before the view is built, so the outlook starts from the
			// whole account set rather than an earlier single selection.
			ModelSession.Singleton.SelectAllAccts();
			m_aModelView = new AcctOutlookView(ModelSession.Singleton.Model);
			m_aModelView.Changed += ModelView_Changed;

			// The help item added here leads to OnBankingHelp, which shows the icons from
			// GetPossiblePaymtIcons.
			AddHelpMenuItem();
			EnableActionMode(false);
			SetupContextBar();

			// Set list adapter
			m_aAdapter = new BotBanking.ListAdapters.ViewOutlookListAdapter(m_aModelView);
			ListView.Adapter = m_aAdapter;

			// Fills the list once now rather than waiting for the first Changed event.
			_RefreshListView();

			return m_aModelView;
		}

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override void OnBankingDestroyView()
		{
			// Changed is removed before Dispose; the null check lets a second destroy call pass
			// without effect.
			if (m_aModelView != null)
			{
				m_aModelView.Changed -= ModelView_Changed;
				m_aModelView.Dispose();
				m_aModelView = null;
			}
			m_aAdapter = null;
		}
		//## --END METHOD--

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override void OnBankingHelp()
		{
			// Show help for icons that can be used in the outlook window
			Payments.ShowPaymtIconHelp(m_aModelView.ViewID, m_aModelView.GetPossiblePaymtIcons());
		}
		//## --END METHOD--

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override void OnBankingListViewItemClick(int nPosition)
		{
			Paymt aPaymt = m_aAdapter.GetPaymtAt(nPosition);
			// Positions with no payment give null and the tap is ignored.
			if (aPaymt != null)
			{
				Payments.ShowPaymt(aPaymt);
			}
		}
		//## --END METHOD--

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override void OnBankingFABClick()
		{
			// The menu is rebuilt from the current Payments on every FAB tap.
			PaymtMenu aMenu = PaymtMenu.CreateOutlookNewMenu(Payments);
			ShowPaymtMenu(aMenu);
		}
		//## --END METHOD--

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override ModelObject OnBankingGetObjectAt(int nPosition)
		{
			return m_aAdapter.GetPaymtAt(nPosition);
		}
		//## --END METHOD--

		// ------------------------------------------------------------------------
		public override bool OnDeleteModelObjects(ActionMode aActionMode, ModelObjectList vSelectedObjects)
		{
			// Ask whether to delete
			Payments?.DeleteObjects(vSelectedObjects, null, () => { aActionMode.Finish(); });
			// Returns true at once; the action mode is finished only in the callback passed to
			// DeleteObjects, so it stays open when Payments is null.
			return true;
		}

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		private void _RefreshListView()
		{
			// The full payment array replaces the adapter's items each time, and the empty text is
			// set from the same view state.
			Paymt[] vPaymts = m_aModelView.GetObjects();
			m_aAdapter.SetItems(vPaymts);
			SetEmptyText(m_aModelView.EmptyText);
		}
		//## --END METHOD--

	}
	// ************************************************************************
	//## --END CLASS--
	// ************************************************************************

}
