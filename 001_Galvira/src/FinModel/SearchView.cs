/*
 * Keeps a list of payments that match a search term and serves it as a view. UpdateSearch either
 * searches at once or waits for a one-shot thread-pool timer; both paths run _UpdateSearchResult
 * under a lock on m_vSearchResult and then call Refresh. _UpdateSearchResult fills the list
 * through Model.Search and derives the amount filter and the summary text. The overrides hand out
 * the payments, sort them by date and total them in EUR, taking the same lock where they read the
 * list. Dispose stops the timer and detaches the settings handler that the constructor added.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Galvira.Util;

namespace Galvira.FinModel
{
	/// <summary>
	/// The columns by which search results are in date order.
	/// </summary>
	public enum SearchResultSortColumn
	{
		OID,
		Date
	}

	public class SearchView : ModelObjectView<Paymt>
	{
		public SearchView(Model aModel, InvokeUI fnInvokeUI)
			: base(aModel, fnInvokeUI, ViewID.SearchResult)
		{
			// decimal.MinValue means that the term holds no amount, and SearchAmount returns it
			// until a search parses one.
			m_nSearchAmount = decimal.MinValue;
			m_vSearchResult = new ModelObjectList();

			// Dispose removes this handler again.
			ViewSettings.Changed += this.ViewSettings_Changed;
		}

		protected override void Dispose(bool fDisposing)
		{
			if (fDisposing)
			{
				// The timer exists only once a delayed search has been scheduled.
				if (m_aTimer != null)
				{
					m_aTimer.Dispose();
					m_aTimer = null;
				}

				ViewSettings.Changed -= this.ViewSettings_Changed;

			}

			base.Dispose(fDisposing);
		}

		public override string BadgeText
		{
			get
			{
				// An empty result gives null rather than "0"; 3 matches give "3".
				int nCount = this.Count;
				if (nCount != 0)
					return nCount.ToString();
				else
					return null;
			}
		}

		public override TableScrollPosition DefaultScrollPosition
		{
			get
			{
				// For OID or Date, a descending order starts the view at Top and an ascending one
				// at Bottom. With no column or an unspecified order,
				// ViewSettings.SortOrderDescending decides in the same way, and that is the
				// direction OnSortObjects applies. Any other column starts at Top.
				if (this.SortColumn == SearchResultSortColumn.OID.ToString() || this.SortColumn == SearchResultSortColumn.Date.ToString())
				{
					return this.SortOrder == TableSortOrder.Descending ? TableScrollPosition.Top : TableScrollPosition.Bottom;
				}
				else if (this.SortColumn == null || this.SortOrder == TableSortOrder.Unspecified)
				{
					return ViewSettings.SortOrderDescending ? TableScrollPosition.Top : TableScrollPosition.Bottom;
				}
				else
					return TableScrollPosition.Top;
			}
		}

		public void UpdateSearch(string sSearchTerm, bool fImmediately)
		{
			m_sSearchTerm = Model.Trim(sSearchTerm);
			// An empty term skips the delay, so clearing the term empties the results at once.
			if (fImmediately || string.IsNullOrEmpty(m_sSearchTerm))
			{
				// Stops a pending delayed search so that it does not run the same term a second
				// time.
				if (m_aTimer != null)
					m_aTimer.Change(System.Threading.Timeout.Infinite, Timeout.Infinite);
				lock (m_vSearchResult)
					_UpdateSearchResult(m_sSearchTerm);
				Refresh();
			}
			else
			{
				if (m_aTimer == null)
					m_aTimer = new Timer(this.Timer_Callback);

				// Change restarts the 500 ms countdown on every call, so typing "abc" quickly
				// gives a single search 500 ms after the last keystroke. The Infinite period makes
				// the timer fire once.
				m_aTimer.Change(500, System.Threading.Timeout.Infinite);
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread. The lock keeps OnProvideObjects from reading the list
		/// while it is being cleared and refilled.
		/// </summary>
		private void Timer_Callback(object aState)
		{
			lock (m_vSearchResult)
				_UpdateSearchResult(m_sSearchTerm);
			Refresh();
		}

		private void ViewSettings_Changed(object sender, ViewSettingsChangedEventArgs e)
		{
			// Only the descending-sort setting is handled, because OnSortObjects and
			// DefaultScrollPosition read it.
			if (e.Setting == "ViewAcctSortOrderDescending")
				Refresh();
		}

		private void _UpdateSearchResult(string sSearchTerm)
		{
			if (sSearchTerm != null)
			{
				// The lowercased copy is what Model.Search receives.
				sSearchTerm = sSearchTerm.ToLower();
				m_nSearchAmount = Model.ParseAmount(sSearchTerm);
				// A parsed amount of -12.50 is stored as 12.50. The MinValue marker is left as it
				// is.
				if (m_nSearchAmount != decimal.MinValue && m_nSearchAmount < 0)
					m_nSearchAmount = -m_nSearchAmount;
			}
			else
			{
				m_nSearchAmount = decimal.MinValue;
			}

			// The list is cleared first because Model.Search adds to the list it is given.
			m_vSearchResult.Clear();
			Model.Search(sSearchTerm, m_vSearchResult);
			m_tLastSearchTimeStamp = DateTime.Now;

			// A null or empty term gets no info text, but the list still holds what Model.Search
			// returned for it.
			if (string.IsNullOrEmpty(sSearchTerm))
			{
				m_sSearchInfo = null;
				return;
			}

			int nResult = m_vSearchResult.Count;
			// The message is chosen by hit count and shows m_sSearchTerm, the trimmed term, rather
			// than the lowercased copy.
			switch (nResult)
			{
				case 0:
					m_sSearchInfo = Txt.Format("SearchView_FoundNone", m_sSearchTerm, m_tLastSearchTimeStamp);
					break;
				case 1:
					m_sSearchInfo = Txt.Format("SearchView_FoundOne", m_sSearchTerm, m_tLastSearchTimeStamp);
					break;
				default:
					m_sSearchInfo = Txt.Format("SearchView_FoundMany", m_sSearchTerm, nResult, m_tLastSearchTimeStamp);
					break;
			}
		}

		public string SearchTerm
		{
			get { return m_sSearchTerm; }
		}

		public decimal SearchAmount
		{
			get { return m_nSearchAmount; }
		}

		public string SearchInfo
		{
			get { return m_sSearchInfo; }
		}


		protected override void OnProvideObjects(List<Paymt> vObjects)
		{
			lock (m_vSearchResult)
			{
				foreach (Paymt aPaymt in m_vSearchResult)
				{
					vObjects.Add(aPaymt);
				}
			}
		}

		protected override void OnProvideStatus(ICollection<Paymt> vObjects, out string sStatusLabel, out decimal nStatusValue, out string sStatusCurrency)
		{
			sStatusLabel = Txt.Get("SearchView_StatusLabel");
			nStatusValue = decimal.Zero;
			// Every payment is converted to EUR before it is summed, and an empty set totals 0.
			sStatusCurrency = "EUR";

			foreach (Paymt aPaymt in vObjects)
			{
				nStatusValue += aPaymt.DecValueInCurrency(sStatusCurrency);
			}
		}

		protected override void OnSortObjects(List<Paymt> vObjects)
		{
			IComparer<Paymt> aComparer;

			// Payments are ordered by date only, in the direction of the global setting, whatever
			// SortColumn holds.
			bool fDesc = ViewSettings.SortOrderDescending;
			aComparer = new PaymtDateComparer<Paymt>(fDesc);

			vObjects.Sort(aComparer);
		}


		/// <summary>
		/// Created on the first delayed search and disposed in Dispose.
		/// </summary>
		private Timer m_aTimer;
		private string m_sSearchTerm;
		private decimal m_nSearchAmount;
		private DateTime m_tLastSearchTimeStamp;
		private string m_sSearchInfo;
		/// <summary>
		/// The search hits; the same object also serves as the lock between the timer thread and
		/// the readers.
		/// </summary>
		private ModelObjectList m_vSearchResult;
	}
}
