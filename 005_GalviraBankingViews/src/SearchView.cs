/*
 * Searches the Model for the entered term and lists the matching payments by date, with a status
 * line summing their values in the default currency. Input is trimmed and lower-cased. Unless an
 * immediate update is requested, the refresh is delayed by a one-shot 500 ms timer that each new
 * input restarts, and the timer callback hands the refresh to the model thread. Account changes
 * also refresh the results.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Galvira.FinModel;

namespace Galvira.BankingViews
{
	//***************************************************************************
	//	Class: SearchView
	//---------------------------------------------------------------------------
	/// <summary>
	/// This class implements a page that is displaying all Paymts that contain
	/// a search term that the user entered in the search field.
	/// </summary>
	//---------------------------------------------------------------------------

	public class SearchView : ModelObjectView<Paymt>
	{
		//---------------------------------------------------------------------------

		public SearchView (Model aModel, PaymtType nPaymtTypes = PaymtType.Transaction) : base (aModel, ViewID.SearchView)
		{
			// -1 marks that no search amount is known. No initial Refresh is issued here; the
			// first one comes from UpdateSearch or an account change.
			m_nSearchAmount = -1M;
			m_nPaymtTypes = nPaymtTypes;

			m_vAccts = aModel.Accts;
			m_vAccts.Changed += new EventHandler (Accts_Changed);
		}

		//---------------------------------------------------------------------------

		public override void Dispose ()
		{
			if (m_vAccts != null) {

				m_vAccts.Changed -= new EventHandler (Accts_Changed);
				m_vAccts = null;
			}

			if (m_aTimer != null) {

				m_aTimer.Dispose ();
				m_aTimer = null;
			}

			base.Dispose ();
		}

		//---------------------------------------------------------------------------

		public override string EmptyText {

			get {

				if (string.IsNullOrEmpty (m_sSearchTerm))
					return (Txt.Get ("SearchView_EmptyNoSearch"));
				else
					return (Txt.Format ("SearchView_EmptyNoResult", m_sSearchTerm));
			}
		}

		//---------------------------------------------------------------------------

		public override string BadgeText {

			get {

				// Uses the number of listed results, and an empty result shows no badge.
				int nCount = Count;

				if (nCount == 0)
					return (null);
				else
					return (nCount.ToString ());
			}
		}

		//---------------------------------------------------------------------------

		public override TableScrollPosition DefaultScrollPosition {

			get {

				// The OID and Date columns scroll to the bottom when sorted descending and to the
				// top otherwise. With no column or an undefined order,
				// ViewSettings.SortOrderDescending decides, and other columns start at the top.
				if ((SortColumn == "OID") || (SortColumn == "Date")) {

					if (SortOrder == TableSortOrder.Descending)
						return (TableScrollPosition.Bottom);
					else
						return (TableScrollPosition.Top);
				}
				else if ((SortColumn == null) || (SortOrder == TableSortOrder.Undefined)) {

					if (ViewSettings.SortOrderDescending)
						return (TableScrollPosition.Bottom);
					else
						return (TableScrollPosition.Top);
				}
				else
					return (TableScrollPosition.Top);
			}
		}

		//---------------------------------------------------------------------------

		public void UpdateSearch (string sSearchTerm, bool fImmediately)
		{
			sSearchTerm = Model.Trim (sSearchTerm);

			if (sSearchTerm != null)
				sSearchTerm = sSearchTerm.ToLower ();

			decimal		nSearchAmount = -1;

			if (sSearchTerm != null) {

				// A negative parse result other than the -1 marker is negated, so -25 becomes 25.
				nSearchAmount = ModelAmount.ParseAmount (sSearchTerm);
			
				if ((nSearchAmount != -1) && (nSearchAmount < 0))
					nSearchAmount = -nSearchAmount;
			}

			// Cancels any pending delayed refresh (-1, -1 disables the timer) before the new term
			// is stored.
			if (m_aTimer != null)
				m_aTimer.Change (-1, -1);

			m_sSearchTerm = sSearchTerm;
			m_nSearchAmount = nSearchAmount;

			// An empty term refreshes at once even when fImmediately is false. Otherwise the timer
			// is created on first use and armed for a single shot after 500 ms, so several
			// keystrokes within that time lead to one refresh.
			if (fImmediately || string.IsNullOrEmpty (m_sSearchTerm))
				Refresh (null);
			else {

				if (m_aTimer == null)
					m_aTimer = new Timer (Timer_Callback);

				m_aTimer.Change (500, -1);
			}
		}

		//---------------------------------------------------------------------------

		public string SearchTerm {

			get {
				return (m_sSearchTerm);
			}
		}

		//---------------------------------------------------------------------------

		public decimal SearchAmount {

			get {
				return (m_nSearchAmount);
			}
		}

		//---------------------------------------------------------------------------

		public string SearchInfo {

			get {
				return (m_sSearchInfo);
			}
		}

		//---------------------------------------------------------------------------

		protected override void OnProvideObjects (List<Paymt> vObjects)
		{
			ModelObjectList		aObjectList = new ModelObjectList ();

			Model.Search (m_sSearchTerm, aObjectList);

			// The timestamp and the result count build SearchInfo. No match, one match and many
			// matches (with the count) each use their own text, and an empty term clears it.
			m_tLastSearchTimeStamp = DateTime.Now;

			if (string.IsNullOrEmpty (m_sSearchTerm))
				m_sSearchInfo = null;
			else {

				int		nCount = aObjectList.Count;

				if (nCount == 0)
					m_sSearchInfo = Txt.Format ("SearchView_FoundNone",
													m_sSearchTerm, m_tLastSearchTimeStamp);
				else if (nCount == 1)
					m_sSearchInfo = Txt.Format ("SearchView_FoundOne",
													m_sSearchTerm, m_tLastSearchTimeStamp);
				else
					m_sSearchInfo = Txt.Format ("SearchView_FoundMany",
													m_sSearchTerm, nCount, m_tLastSearchTimeStamp);
			}

			foreach (Paymt m in aObjectList) {

				vObjects.Add (m);
			}
		}

		//---------------------------------------------------------------------------

		protected override void OnProvideStatus (ICollection<Paymt> vObjects, out string sStatusLabel, out decimal nStatusValue, out string sStatusCurrency)
		{
			sStatusLabel = Txt.Get ("SearchView_StatusLabel");
			nStatusValue = 0;
			// Each result is converted to the default currency before summing, so mixed-currency
			// results give one total.
			sStatusCurrency = ModelRegionInfo.DefaultCurrencyCode;

			foreach (Paymt m in vObjects) {

				nStatusValue += m.DecValueInCurrency (sStatusCurrency);
			}
		}

		//---------------------------------------------------------------------------

		protected override void OnSortObjects (List<Paymt> vObjects)
		{
			IComparer <Paymt>		aSortOrder = new PaymtDateComparer <Paymt> (ViewSettings.SortOrderDescending);

			vObjects.Sort (aSortOrder);
		}

		//---------------------------------------------------------------------------

		void Timer_Callback (object a)
		{
			// The timer fires on a thread-pool thread, so the refresh is posted to the model
			// thread instead of running here.
			Model.RunOnModelThread (delegate (object e) {

				Refresh (null);				

			}, null);
		}

		//---------------------------------------------------------------------------

		void Accts_Changed (object sender, EventArgs e)
		{
			Refresh (e);
		}

		//---------------------------------------------------------------------------

		PaymtType		m_nPaymtTypes;
		Accts			m_vAccts;
		Timer			m_aTimer;
		string			m_sSearchTerm;
		decimal			m_nSearchAmount;
		DateTime		m_tLastSearchTimeStamp;
		string			m_sSearchInfo;
	}
}
