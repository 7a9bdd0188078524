/*
 * Presents the statement entries of the selected accounts as a sortable, filterable table, where a
 * search term and an optional filter narrow the rows and a status line sums balances. Changes to
 * view settings, to the model's filter collection and to the current filter's properties all lead
 * to Refresh. That refresh happens either at once or after a one-shot half-second timer that
 * merges rapid edits such as typing. OnProvideObjects cancels that timer before rows are gathered,
 * OnFilterObject applies search and filter, OnSortObjects orders by payment date, and OnGetStatus
 * fills the status and opening-balance fields that OnFillReport later prints.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Galvira.FinModel;
using Galvira.Printing;

namespace Galvira.BankingViews
{
	public class AcctStmtView : AcctView<AcctStmtEntry>
	{
		/// <summary>
		/// Each subscription is paired with a flag that Dispose checks, so each handler is removed
		/// exactly once even if Dispose runs twice.
		/// </summary>
		public AcctStmtView(Model aModel) : base(aModel, ViewID.AcctStmt, OnlineSendReceiveFlags.SendAndReceiveAllowed, Txt.Get("AcctStmtView_SendReceiveCaption"))
		{
			// Fields:

			m_fViewSettings = true;
			ViewSettings.Changed += ViewSettings_Changed;

			m_fFiltersCollection = true;
			aModel.Filters.CollectionChanged += Filters_CollectionChanged;

			// Initial refresh:

			Refresh(null);
		}

		/// <summary>
		/// The timer is disposed first so a pending deferred refresh is cancelled before the
		/// subscriptions are removed.
		/// </summary>
		public override void Dispose()
		{
			// Fields:

			if (m_aTimer != null)
			{
				m_aTimer.Dispose();
				m_aTimer = null;
			}

			if (m_aFilter != null)
			{
				m_aFilter.PropertyChanged -= Filter_PropertyChanged;
				m_aFilter = null;
			}

			if (m_fViewSettings)
			{
				ViewSettings.Changed -= ViewSettings_Changed;
				m_fViewSettings = false;
			}

			if (m_fFiltersCollection)
			{
				Model.Filters.CollectionChanged -= Filters_CollectionChanged;
				m_fFiltersCollection = false;
			}

			base.Dispose();
		}

		/// <summary>
		/// Returns null instead of "0" when nothing is unread; 3 unread entries give "3".
		/// </summary>
		public override string BadgeText
		{
			get
			{
				int nUnreadCount = this.UnreadCount;

				return nUnreadCount != 0 ? nUnreadCount.ToString() : null;
			}
		}

		/// <summary>
		/// The status item is included in every case, and the chart item is added only while the
		/// balance chart setting is on.
		/// </summary>
		public AcctStmtViewListFlags ListFlags
		{
			get
			{
				var nFlags = AcctStmtViewListFlags.WithStatusItem;

				if (ViewSettings.BalanceChartEnabled)
					nFlags |= AcctStmtViewListFlags.WithChartItem;

				return nFlags;
			}
		}

		public override string EmptyText
		{
			get
			{
				return FilterOn ? Txt.Get("AcctStmtView_EmptyFilterResult") : Txt.Get("AcctStmtView_EmptyStmt");
			}
		}

		/// <summary>
		/// For OID and the date columns, descending order scrolls to the top and ascending to the
		/// bottom, so the end holding the highest values is shown. With no explicit sort, the
		/// default order from the view settings decides the same way, and every other column starts
		/// at the top.
		/// </summary>
		public override TableScrollPosition DefaultScrollPosition
		{
			get
			{
				if (SortColumn == "OID" ||
					SortColumn == "Date" ||
					SortColumn == "EntryDate" ||
					SortColumn == "ValueDate" ||
					SortColumn == "AnalysisDate")
				{
					return SortOrder == TableSortOrder.Descending ? TableScrollPosition.Top : TableScrollPosition.Bottom;
				}

				if (SortColumn == null || SortOrder == TableSortOrder.Default)
				{
					return ViewSettings.SortOrderDescending ? TableScrollPosition.Top : TableScrollPosition.Bottom;
				}

				return TableScrollPosition.Top;
			}
		}

		/// <summary>
		/// Gives the effective row order by entry date, or Default when that order cannot be relied
		/// on: a selection of more or fewer than one account, or a filter that does not cover a
		/// complete period. A Default result makes GetSplitRenderingFlags skip the split markers.
		/// </summary>
		public TableSortOrder EntryDateSortOrder
		{
			get
			{
				if (AcctCount != 1 || (FilterOn && !Filter.CompletePeriod))
					return TableSortOrder.Default;

				if (SortColumn == "EntryDate" || SortColumn == "Date")
					return SortOrder;

				if (SortColumn == null || SortOrder == TableSortOrder.Default)
				{
					return ViewSettings.SortOrderDescending ? TableSortOrder.Descending : TableSortOrder.Ascending;
				}

				return TableSortOrder.Default;
			}
		}

		/// <summary>
		/// Adds top and bottom markers to members of a split group according to display order. When
		/// ascending, the first entry in the split gets SplitTop and the last gets SplitDown; when
		/// descending, the row order is reversed, so the two markers are swapped.
		/// </summary>
		public AcctStmtEntrySplit GetSplitRenderingFlags(AcctStmtEntry aEntry)
		{
			var aSplit = aEntry.Split;
			var tSortOrder = EntryDateSortOrder;
			
			if ((aSplit & (AcctStmtEntrySplit.SplitJoint | AcctStmtEntrySplit.SplitEntry)) != 0 && tSortOrder != TableSortOrder.Default)
			{
				if (aEntry.FirstInSplit)
					aSplit |= (tSortOrder == TableSortOrder.Ascending ? AcctStmtEntrySplit.SplitTop : AcctStmtEntrySplit.SplitDown);

				if (aEntry.LastInSplit)
					aSplit |= (tSortOrder == TableSortOrder.Ascending ? AcctStmtEntrySplit.SplitDown : AcctStmtEntrySplit.SplitTop);
			}

			return aSplit;
		}

		public static AcctStmtEntry GetSplitMaster(AcctStmtEntry aEntry)
		{
			return aEntry.Stmt.FindSplitMaster(GetSplitOID(aEntry));
		}

		/// <summary>
		/// Masters and singles identify their group by their own OID, and members use SplitOID. Any
		/// other Split value, including one with extra flags combined in, gives -1, and
		/// GetSplitMaster passes that -1 on to FindSplitMaster.
		/// </summary>
		public static int GetSplitOID(AcctStmtEntry aEntry)
		{
			switch (aEntry.Split)
			{
				case AcctStmtEntrySplit.Master:
				case AcctStmtEntrySplit.Single:
					return aEntry.OID;

				case AcctStmtEntrySplit.SplitJoint:
				case AcctStmtEntrySplit.SplitEntry:
					return aEntry.SplitOID;

				default:
					return -1;
			}
		}

		public override bool HasNewButton
		{
			get
			{
				return true;
			}
		}

		public override bool EnableNewButton
		{
			get
			{
				// Enabled when the session has at least one offline account of any of these types.
				return ModelSession.Singleton.HaveOfflineAcctTypes(AcctTypes.Bank | AcctTypes.Cash | AcctTypes.Saving | AcctTypes.Loan | AcctTypes.Other);
			}
		}

		/// <summary>
		/// Creates an entry for the first offline account among the selected ones, skipping online
		/// accounts; null means none qualifies. SupportsNewStmtEntry applies the same test.
		/// </summary>
		public AcctStmtEntry NewStmtEntry()
		{
			foreach (Acct aAcct in SelectedAccts)
			{
				if (aAcct.IsOfflineAccount)
					return new AcctStmtEntry(aAcct, true);
			}

			return null;
		}

		public bool SupportsNewStmtEntry
		{
			get
			{
				foreach (Acct aAcct in SelectedAccts)
				{
					if (aAcct.IsOfflineAccount)
						return true;
				}

				return false;
			}
		}

		public AcctStmtFilter Filter
		{
			get
			{
				return m_aFilter;
			}
			// A refresh happens only when a different filter object is assigned. Edits made to the
			// same object arrive through Filter_PropertyChanged instead.
			set
			{
				if (_SetFilter(value))
					Refresh(null);
			}
		}

		public bool FilterOn
		{
			get
			{
				// Both a missing filter and a filter whose IsNullFilter is true count as off.
				return m_aFilter != null && !m_aFilter.IsNullFilter;
			}
		}

		public bool PresetFilterOn
		{
			get
			{
				return m_aFilter != null && m_aFilter.IsPresetFilter;
			}
		}

		public void ClearFilter()
		{
			Filter = null;
		}

		public string SearchTerm
		{
			get
			{
				return m_sSearchTerm;
			}
		}

		/// <summary>
		/// The amount is reparsed only when the term changes. With fImmediately the refresh runs
		/// now; otherwise it waits 500 ms, and each further call restarts that wait, so a burst of
		/// keystrokes yields one refresh.
		/// </summary>
		public void StartSearch(string sSearchTerm, bool fImmediately)
		{
			if (sSearchTerm != m_sSearchTerm)
			{
				m_sSearchTerm = sSearchTerm;

				_UpdateSearchAmount();
			}

			if (fImmediately)
			{
				Refresh(null);
			}
			else
			{
				_StartDeferredRefreshTimer();
			}
		}

		public string OpeningBalanceLabel
		{
			get
			{
				return m_sOpeningBalanceLabel;
			}
		}

		public decimal OpeningBalanceValue
		{
			get
			{
				return m_nOpeningBalanceValue;
			}
		}

		/// <summary>
		/// Null when OnGetStatus set no opening label, so the report prints no opening line.
		/// </summary>
		public string OpeningBalanceValueDisplayString
		{
			get
			{
				if (String.IsNullOrEmpty(m_sOpeningBalanceLabel))
					return null;

				return ModelAmount.FormatCurrency(m_nOpeningBalanceValue, this.StatusCurrency);
			}
		}

		#region EventHandlers:

		/// <summary>
		/// Drops the current filter after a removal when it is a custom filter that is now detached
		/// (its Parent is null). Preset filters are kept.
		/// </summary>
		void Filters_CollectionChanged(object sender, ModelCollectionChangedEventArgs e)
		{
			if (m_aFilter != null && !m_aFilter.IsPresetFilter && e.Change.HasFlag(ModelCollectionChange.ObjectRemoved) && m_aFilter.Parent == null)
				Filter = null;
		}

		/// <summary>
		/// A rename refreshes at once, and any other property edit is deferred by 500 ms.
		/// </summary>
		void Filter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "FilterName")
				Refresh(null);
			else
				_StartDeferredRefreshTimer();
		}

		void ViewSettings_Changed(object sender, ViewSettingsChangedEventArgs e)
		{
			string sSetting = e.Setting;

			// Only these settings change rows or status values; all other settings are ignored.
			if (sSetting == "BalanceChartEnabled" ||
				sSetting == "ShowCategories" ||
				sSetting == "ViewSettings_AmountFlags" ||
				sSetting == "ViewSettings_AmountFormat")
				Refresh(e);
		}

		#endregion

		#region Private:

		/// <summary>
		/// Threading.Timer calls back on a thread-pool thread, so the refresh is handed to the
		/// model thread.
		/// </summary>
		private void Timer_Callback(Object a)
		{
			Model.RunOnModelThread(_TimerCallback, a);
		}

		#endregion

		// AcctView implementation:

		protected override ModelCollection OnGetCollection(Acct aAcct)
		{
			return aAcct.Stmt;
		}

		protected override decimal OnGetBalance(Acct aAcct, DateTime tDate)
		{
			return aAcct.EntryBalance(tDate);
		}

		protected override void OnProvideObjects(List<AcctStmtEntry> vObjects)
		{
			// A pending deferred refresh is cancelled because this pass already uses the current
			// search and filter state.
			_StopRefreshTimer();

			base.OnProvideObjects(vObjects);
		}

		protected override void OnSortObjects(List<AcctStmtEntry> vObjects)
		{
			IComparer<AcctStmtEntry> aComparer = new PaymtDateComparer<AcctStmtEntry>(ViewSettings.SortOrderDescending);

			vObjects.Sort(aComparer);
		}

		/// <summary>
		/// An entry passes the search when its text matches or its amount equals the parsed search
		/// amount. m_nSearchAmount is decimal.MinValue when there is no usable amount, so it cannot
		/// match by accident. The filter, if any, must also pass.
		/// </summary>
		protected override bool OnFilterObject(AcctStmtEntry aObject)
		{
			if (m_sSearchTerm != null)
			{
				if (!aObject.MatchSearchTerm(m_sSearchTerm) && aObject.Amount != m_nSearchAmount)
					return false;
			}

			return m_aFilter == null || m_aFilter.PassesFilter(aObject);
		}

		protected override void OnGetStatus(ICollection<AcctStmtEntry> vObjects, string sCurrency, out string sStatusLabel, out decimal nStatusValue)
		{
			// Resetting the opening fields first keeps a value from an earlier filter from
			// surviving into the no-filter or search case.
			m_sOpeningBalanceLabel = null;
			m_nOpeningBalanceValue = 0;

			sStatusLabel = null;
			nStatusValue = 0;

			Acct[] vFilterAccts = Session.SelectedAccts;

			bool fIsFilter = m_aFilter != null && !m_aFilter.IsNullFilter;

			// Without filter or search, the status is the sum of each selected account's statement
			// balance converted to sCurrency. Accounts without a statement balance are skipped.
			if (!fIsFilter && String.IsNullOrEmpty(m_sSearchTerm))
			{
				sStatusLabel = Txt.Get("AcctStmtView_StatusEntryBalance");

				foreach (Acct aAcct in vFilterAccts)
				{
					if (aAcct.HaveStmtBalance)
						nStatusValue += GetAcctValueInCurrency(aAcct, aAcct.StmtBalanceValue, sCurrency);
				}
			}
			else
			{
				// For a complete-period filter without search, the opening value is the balance at
				// MinDate and the status is the balance at MaxDate. The opening label is set only
				// when MinDate is a real date, although the opening value is summed regardless.
				if (fIsFilter && m_aFilter.CompletePeriod && String.IsNullOrEmpty(m_sSearchTerm))
				{
					DateTime tDateFrom = m_aFilter.MinDate;
					
					if (tDateFrom > DateTime.MinValue)
						m_sOpeningBalanceLabel = Txt.Get("AcctStmtView_StatusStartBalance");
					
					DateTime tDateTo = m_aFilter.MaxDate;

					sStatusLabel = Txt.Get("AcctStmtView_StatusEntryBalance");

					foreach (Acct aAcct in vFilterAccts)
					{
						if (aAcct.HaveStmtBalance)
						{
							AcctStmt aStmt = aAcct.Stmt;

							m_nOpeningBalanceValue += GetAcctValueInCurrency(aAcct, aStmt.EntryBalance(tDateFrom, true), sCurrency);
							nStatusValue += GetAcctValueInCurrency(aAcct, aStmt.EntryBalance(tDateTo, false), sCurrency);
						}
					}
				}
				else
				{
					// Otherwise the status sums the visible entries; entries of 10 and -4 give 6.
					sStatusLabel = Txt.Get("AcctStmtView_StatusFilter");

					nStatusValue = 0;

					foreach (AcctStmtEntry aObject in vObjects)
						nStatusValue += aObject.DecValueInCurrency(sCurrency);
				}
			}
		}

		/// <summary>
		/// For a full print, this adds the table, the opening and status lines, and a header of
		/// account name and period separated by two tabs. For a selection, it instead adds the
		/// count and total in the status currency; entries of 5, 5 and -2 give count 3 and total 8.
		/// </summary>
		protected override void OnFillReport(ModelDocument aReport, AcctStmtEntry[] vObjects, bool fAllObjects)
		{
			var aReport1 = TableLayout.CreateReportSnippet(Model.Settings, vObjects);
			aReport.AddSnippet(aReport1);

			if (fAllObjects)
			{
				var aReport2 = new ReportDictionary();
				aReport2.TopMargin = 40;

				if (this.OpeningBalanceLabel != null)
					aReport2.AddItem(this.OpeningBalanceLabel, this.OpeningBalanceValueDisplayString);

				aReport2.AddItem(this.StatusLabel, this.StatusValueDisplayString);
				
				aReport.AddSnippet(aReport2);

				string sPeriodText = String.Empty;

				if (m_aFilter != null)
					sPeriodText = m_aFilter.PeriodText;

				string sFilterAcctDisplayName = String.Empty;

				if (Session.SingleAcct != null)
					sFilterAcctDisplayName = Session.SingleAcct.AcctDisplayName;

				// Either part is an empty string when there is no single account or no filter.
				aReport.HeaderText = sFilterAcctDisplayName + "\t\t" + sPeriodText;
			}
			else if (vObjects != null)
			{
				string sReportCurrency = this.StatusCurrency;
				decimal nTotal = 0;

				foreach (AcctStmtEntry aEntry in vObjects)
					nTotal += aEntry.DecValueInCurrency(sReportCurrency);

				var aReport3 = new ReportDictionary();
				aReport3.TopMargin = 40;
				aReport3.AddItem(Txt.Get("AcctStmtView_SelectionCount"), vObjects.Length.ToString());
				aReport3.AddItem(Txt.Get("AcctStmtView_SelectionValue"), ModelAmount.FormatCurrency(nTotal, sReportCurrency));

				aReport.AddSnippet(aReport3);
			}
		}

		#region Search/filter:
		
		/// <summary>
		/// Moves the PropertyChanged subscription from the old filter to the new one and reports
		/// whether anything changed.
		/// </summary>
		private bool _SetFilter(AcctStmtFilter aFilter)
		{
			if (aFilter != m_aFilter)
			{
				if (m_aFilter != null)
					m_aFilter.PropertyChanged -= Filter_PropertyChanged;

				m_aFilter = aFilter;

				if (m_aFilter != null)
					m_aFilter.PropertyChanged += Filter_PropertyChanged;

				return true;
			}

			return false;
		}

		/// <summary>
		/// decimal.MinValue marks "no amount" and is left alone. A parsed -12.5 becomes 12.5, and
		/// zero is turned into MinValue so a term such as "0" does not match every zero-amount
		/// entry.
		/// </summary>
		private void _UpdateSearchAmount()
		{
			m_nSearchAmount = ModelAmount.ParseAmount(m_sSearchTerm);

			if (m_nSearchAmount != decimal.MinValue && m_nSearchAmount < 0)
				m_nSearchAmount = -m_nSearchAmount;

			if (m_nSearchAmount == 0)
				m_nSearchAmount = decimal.MinValue;
		}

		#endregion

		#region Timer:

		/// <summary>
		/// A period of Timeout.Infinite makes the timer fire once. Calling Change again restarts
		/// the 500 ms countdown.
		/// </summary>
		private void _StartDeferredRefreshTimer()
		{
			if (m_aTimer == null)
				m_aTimer = new Timer(Timer_Callback);

			m_aTimer.Change(500, Timeout.Infinite);
		}

		/// <summary>
		/// The timer is disposed rather than paused, so the next deferral creates a new one.
		/// </summary>
		private void _StopRefreshTimer()
		{
			if (m_aTimer != null)
			{
				m_aTimer.Dispose();
				m_aTimer = null;
			}
		}

		private void _TimerCallback(Object a)
		{
			Refresh(null);
		}

		#endregion

		#region Fields:

		private Timer m_aTimer;
		private string m_sSearchTerm;
		/// <summary>
		/// Positive search amount, or decimal.MinValue when none applies.
		/// </summary>
		private decimal m_nSearchAmount;
		private AcctStmtFilter m_aFilter;
		private bool m_fViewSettings;
		private bool m_fFiltersCollection;
		/// <summary>
		/// Set by OnGetStatus; null when no opening balance is shown.
		/// </summary>
		private string m_sOpeningBalanceLabel;
		private decimal m_nOpeningBalanceValue;

		#endregion
	}
}
