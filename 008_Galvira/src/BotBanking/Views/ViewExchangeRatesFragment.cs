/*
 * Lists the exchange rates of the session model through an ExchangeRatesView and reloads items,
 * status line and empty text whenever that view raises Changed. Swipe refresh asks Banking to
 * download rates for the view's model. The FAB creates a new rate through the view and opens it in
 * detail mode, as an item click does for an existing rate. OnBankingCreateView sets up the view
 * and the adapter that the other handlers rely on, and OnBankingDestroyView unhooks and disposes
 * the view and clears both fields.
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
	public class ViewExchangeRatesFragment : ViewBaseFragment
	{
		// ========================================================================
		// Instance Variables
		// ========================================================================

		private ExchangeRatesView m_aModelView;
		/// <summary>
		/// Filled in _UpdateAdapter with the rates and a status label and value; item clicks and
		/// OnBankingGetObjectAt read objects back from it.
		/// </summary>
		private ModelObjectListAdapter m_aAdapter;


		// ========================================================================
		// Constructors
		// ========================================================================

		// ------------------------------------------------------------------------
		//## --BEGIN CONSTRUCTOR--
		// ------------------------------------------------------------------------
		public ViewExchangeRatesFragment() : base(Resource.Layout.viewexchangerates_fragment)
		{
		}
		//## --END CONSTRUCTOR--


		// ========================================================================
		// Event Handlers
		// ========================================================================

		private void ModelView_Changed(object sender, EventArgs e)
		{
			// Any change reloads items, status and empty text together.
			_UpdateAdapter();
		}


		// ========================================================================
		// Methods
		// ========================================================================

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override IModelObjectView OnBankingCreateView(View aFragmentView, Bundle aSavedInstanceState)
		{
			// Built over the shared session model; OnBankingDestroyView removes this Changed
			// handler before it calls Dispose, in that order.
			m_aModelView = new ExchangeRatesView(ModelSession.Singleton.Model);
			m_aModelView.Changed += ModelView_Changed;

			// The adapter is attached to the list first and filled right after, so rates appear
			// without waiting for a Changed event.
			m_aAdapter = new ModelObjectListAdapter(0, 0);
			ListView.Adapter = m_aAdapter;
			_UpdateAdapter();

			// Turns on multi-select action mode for the rate list.
			EnableActionMode(true);

			return m_aModelView;
		}

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override void OnBankingDestroyView()
		{
			// The null check lets a second destroy call pass without effect; the adapter needs
			// only its reference dropped.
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
		protected override void OnBankingListViewItemClick(int nPosition)
		{
			// A null result for this position leaves the click without effect.
			ExchangeRate aQuote = (ExchangeRate)m_aAdapter.GetObjectAt(nPosition);
			if (aQuote != null)
			{
				// Show details of item at the specified position
				Payments?.ShowExchangeRate(aQuote, FormMode.Detail);
			}
		}
		//## --END METHOD--

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override void OnBankingSwipeRefresh()
		{
			// Download exchange rates
			Banking?.DownloadExchangeRates(m_aModelView.Model);
		}
		//## --END METHOD--

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override void OnBankingFABClick()
		{
			// Add exchange rate
			ExchangeRate aQuote = m_aModelView.NewExchangeRate();
			// If NewExchangeRate returns null, no form is opened.
			if (aQuote != null)
			{
				// Show details of the new exchange rate
				Payments?.ShowExchangeRate(aQuote, FormMode.Detail);
			}
		}

		// ------------------------------------------------------------------------
		protected override ModelObject OnBankingGetObjectAt(int nPosition)
		{
			// Reads from the adapter's current items, the same lookup the item click uses.
			return m_aAdapter.GetObjectAt(nPosition);
		}
		//## --END METHOD--

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		private void _UpdateAdapter()
		{
			// Items, the status pair from StatusLabel and StatusValueDisplayString, and the empty
			// text are all refreshed from the same view state in one pass.
			m_aAdapter.SetItems(m_aModelView.GetObjects());
			m_aAdapter.SetStatus(m_aModelView.StatusLabel, m_aModelView.StatusValueDisplayString);
			SetEmptyText(m_aModelView.EmptyText);
		}
		//## --END METHOD--

	}
	// ************************************************************************
	//## --END CLASS--
	// ************************************************************************

}
