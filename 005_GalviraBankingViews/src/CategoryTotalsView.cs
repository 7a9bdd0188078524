/*
 * Builds per-month category totals from the payment accounts and exposes a selected window of
 * months (month, quarter, year, custom month range or all) for display and printing. Calculate
 * rebuilds the monthly buckets from every statement entry and widens the known start and end dates
 * to cover them. It then reselects the current window. SelectRange, GoToDate, Next and Prev move
 * that window and raise Changed. The monthly list is shared state, because _ProduceTotals creates
 * a bucket for any month that is asked for. Report creation reads the current selection, so
 * Calculate or SelectRange must have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galvira.FinModel;
using Galvira.AppBase;
using Galvira.Printing;

namespace Galvira.BankingViews
{
    // ---- CategoryTotalsView class declaration ----------------------------------------
    // Summary totals of all payment account assigned categories, faciliating budget monitoring.

    public class CategoryTotalsView : IModelObjectView
    {
        private Model m_aModel;
        private string m_sCurrency;
        /// <summary>
        /// Holds one bucket per calendar month, in the order the buckets were created, and is
        /// searched linearly.
        /// </summary>
        private List<CategoryTotals> m_vMonthlyCategoryTotals;
        /// <summary>
        /// Start is inclusive and end is exclusive. Together they span every bucket, and they never
        /// span less than the current month.
        /// </summary>
        private DateTime m_tStartDate;
        private DateTime m_tEndDate;
        private CategoryTotalsSelection m_aSelection;
        private CategoryTotalsRange m_nRange;
        private int m_nMonths;

        public event EventHandler<EventArgs> Changed;
        public event EventHandler<EventArgs> ScrollToNewest;

        public CategoryTotalsView(Model aModel)
        {
            m_aModel = aModel;
            m_sCurrency = ModelRegionInfo.DefaultCurrencyCode;
            m_nRange = aModel.TotalsSettings.Range;
            // The initial month count comes from the helper for the saved range, with no custom
            // count.
            m_nMonths = CategoryTotalsHelper.GetMonths(m_nRange, 0);

            m_vMonthlyCategoryTotals = new List<CategoryTotals>();
            // The list must be allocated before this call, because _ResetTotals clears it.
            _ResetTotals();
        }

        public bool Collapse(CategoryTotalsBucket nBucket, Category aCategory)
        {
            // Expansion state lives in the model's categories, keyed by bucket and full name, so
            // every view on the same model shares it. Changed is raised only when the call reports
            // a change.
            bool fChanged = m_aModel.Categories.Expansion.Collapse(nBucket, aCategory.FullName);
            if (fChanged)
            {
                OnChanged(EventArgs.Empty);
            }
            return fChanged;
        }

        public bool Expand(CategoryTotalsBucket nBucket, Category aCategory)
        {
            bool fChanged = m_aModel.Categories.Expansion.Expand(nBucket, aCategory.FullName);
            if (fChanged)
            {
                OnChanged(EventArgs.Empty);
            }
            return fChanged;
        }

        public bool ToggleExpanded(CategoryTotalsBucket nBucket, Category aCategory)
        {
            // Unlike Collapse and Expand, this always raises Changed and returns the new expanded
            // state, not whether anything changed.
            bool fNewExpanded = m_aModel.Categories.Expansion.ToggleExpanded(nBucket, aCategory.FullName);
            OnChanged(EventArgs.Empty);
            return fNewExpanded;
        }

        public void Calculate()
        {
            // The start date is read before _ResetTotals clears the selection. This keeps the
            // window the user was viewing. With no selection yet, the start is derived from today
            // for the saved range.
            DateTime tDate = m_aSelection != null ? m_aSelection.StartDate : new CategoryTotalsHelper(m_aModel, m_aModel.TotalsSettings).GetStartDate(m_nRange, DateTime.Today);
            _ResetTotals();
            DateTime tToday = DateTime.Today;
            AcctStmt aStmt;
            Acct[] vPaymentAccts = CategoryTotalsSettings.GetAccts(m_aModel).ToArray();
            foreach (Acct aAcct in vPaymentAccts)
            {
                aStmt = aAcct.Stmt;
                if (aStmt != null)
                {
                    foreach (AcctStmtEntry aEntry in aStmt)
                    {
                        // The entry's analysis date relative to today, not its booking date,
                        // decides which month's bucket receives it.
                        DateTime tAnalysisDate = aEntry.GetAnalysisDate(tToday);
                        CategoryTotals aMonthlyTotals = _ProduceTotals(tAnalysisDate);
                        aMonthlyTotals.AddPaymt(aEntry);
                    }
                }
            }
            // The bounds can only grow. If today is in June and the earliest entry is in January,
            // the start moves to the first of January and the end stays on the first of July.
            foreach (CategoryTotals aMonthlyTotals in m_vMonthlyCategoryTotals)
            {
                if (aMonthlyTotals.StartDate < m_tStartDate)
                {
                    m_tStartDate = aMonthlyTotals.StartDate;
                }
                if (aMonthlyTotals.EndDate > m_tEndDate)
                {
                    m_tEndDate = aMonthlyTotals.EndDate;
                }
            }
            // Reselects with the previous start and month count so the window survives
            // recalculation; the private variant raises no Changed event.
            _SelectRange(m_nRange, tDate, m_nMonths);
        }

        public void Dispose()
        {
            m_aModel = null;
            m_vMonthlyCategoryTotals = null;
            m_tStartDate = DateTime.MinValue;
            m_tEndDate = DateTime.MinValue;
            m_aSelection = null;
            Changed = null;
        }

        public string Currency
        {
            get { return m_sCurrency; }
        }

        public DateTime StartDate
        {
            get { return m_tStartDate; }
        }

        public DateTime EndDate
        {
            get { return m_tEndDate; }
        }

        public CategoryTotalsSelection CurrentSelection
        {
            get { return m_aSelection; }
        }

        public void SelectRange(CategoryTotalsRange nRange, DateTime tStartDate, int nMonths = 0)
        {
            // The public variant raises Changed after the selection is rebuilt, so listeners see
            // the new window.
            _SelectRange(nRange, tStartDate, nMonths);
            OnChanged(EventArgs.Empty);
        }

        public void GoToDate(DateTime tDate)
        {
            SelectRange(m_nRange, tDate, m_nMonths);
        }

        public bool Next()
        {
            if (HasNext)
            {
                // Shifts by the current window length. A quarter starting on the first of April
                // moves to the first of July.
                SelectRange(m_nRange, m_aSelection.StartDate.AddMonths(m_nMonths), m_nMonths);
                return true;
            }
            return false;
        }

        public bool Prev()
        {
            if (HasPrev)
            {
                SelectRange(m_nRange, m_aSelection.StartDate.AddMonths(-m_nMonths), m_nMonths);
                return true;
            }
            return false;
        }

        public bool HasNext
        {
            get
            {
                // No paging for the All range, for a zero month count, or before any selection
                // exists.
                if (m_nRange == CategoryTotalsRange.All || m_nMonths == 0 || m_aSelection == null)
                {
                    return false;
                }
                // The end bound is exclusive. With the end on the first of July, a quarter
                // starting on the first of April gives the first of July, which is not earlier
                // than the end, so HasNext is false.
                return m_aSelection.StartDate.AddMonths(m_nMonths) < m_tEndDate;
            }
        }

        public bool HasPrev
        {
            get
            {
                if (m_nRange == CategoryTotalsRange.All || m_nMonths == 0 || m_aSelection == null)
                {
                    return false;
                }
                // Paging back is allowed as long as the selection starts after the earliest known
                // month.
                return m_aSelection.StartDate > m_tStartDate;
            }
        }

        public ICommand GetSendReceiveCommand(Action fnCalculate)
        {
            // The command stays enabled and reports success after invoking the supplied delegate.
            return new SendReceiveCommand(fnCalculate);
        }

        private class SendReceiveCommand : Command
        {
            private Action m_fnCalculate;

            public SendReceiveCommand(Action fnCalculate)
                : base(Txt.Get("CategoryTotalsView_SendReceiveName"), Txt.Get("CategoryTotalsView_SendReceiveCaption"))
            {
                m_fnCalculate = fnCalculate;
                Enabled = true;
            }

            protected override bool OnExecute()
            {
                m_fnCalculate();
                return true;
            }
        }

        protected virtual void OnChanged(EventArgs aArgs)
        {
            if (Changed != null)
            {
                Changed(this, aArgs);
            }
        }

        // ---------------- IModelObjectView implementation ---------------------

        public Model Model
        {
            get { return m_aModel; }
        }

        public ViewID ViewID
        {
            get { return ViewID.CategoryTotals; }
        }

        /// <summary>
        /// This view has no object rows, so the list-related members return empty or neutral
        /// values.
        /// </summary>
        public int Count
        {
            get { return 0; }
        }

        public string EmptyText
        {
            get { return null; }
        }

        public string StatusLabel
        {
            get { return null; }
        }

        public decimal StatusValue
        {
            // MinValue here stands for "no status value", unlike a real zero.
            get { return decimal.MinValue; }
        }

        public string StatusCurrency
        {
            get { return null; }
        }

        public string StatusValueDisplayString
        {
            get { return null; }
        }

        public string BadgeText
        {
            get { return null; }
        }

        public int UnreadCount
        {
            get { return 0; }
        }

        public void CheckAll()
        {
        }

        public bool EnableCheckAll
        {
            get { return false; }
        }

        public bool HasNewButton
        {
            get { return false; }
        }

        public bool EnableNewButton
        {
            get { return false; }
        }

        // ---------------- Table layout -------------------------

        /// <summary>
        /// This view provides no table layout.
        /// </summary>
        public TableLayout TableLayout
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the name of the currently sorted column.
        /// </summary>
        public string SortColumn
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the sort direction of the currently sorted column.
        /// </summary>
        public TableSortOrder SortOrder
        {
            get { return TableSortOrder.None; }
        }

        /// <summary>
        /// Sorting is not supported by this view.
        /// </summary>
        public void SetSortOrder(string sSortColumn, TableSortOrder nSortOrder)
        {
        }

        /// <summary>
        /// Determines default unsorted scroll behavior.
        /// </summary>
        public TableScrollPosition DefaultScrollPosition
        {
            get { return TableScrollPosition.None; }
        }

        // -------------------- Printing -------------------

        public ReportDocument CreateReport(int[] vnObjectIndices)
        {
            return _CreateReport();
        }

        public ReportDocument CreateReportForObjectList(ModelObjectList aObjectList)
        {
            return _CreateReport();
        }

        // ---------------- Precalculations ---------------------

        private void _ResetTotals()
        {
            // Resets to a single span from the first of this month up to the first of next month,
            // with no buckets and no selection.
            m_vMonthlyCategoryTotals.Clear();
            DateTime tToday = DateTime.Today;
            DateTime tStartDate = new DateTime(tToday.Year, tToday.Month, 1);
            m_tStartDate = tStartDate;
            m_tEndDate = tStartDate.AddMonths(1);
            m_aSelection = null;
        }

        private CategoryTotals _ProduceTotals(DateTime tDate)
        {
            foreach (CategoryTotals aTotals in m_vMonthlyCategoryTotals)
            {
                // The half-open test means a date on the first of the next month belongs to the
                // next bucket.
                if (tDate >= aTotals.StartDate && tDate < aTotals.EndDate)
                {
                    return aTotals;
                }
            }
            // A date of 17 May creates the bucket from 1 May up to 1 June.
            DateTime tStartDate = new DateTime(tDate.Year, tDate.Month, 1);
            DateTime tEndDate = tStartDate.AddMonths(1);
            CategoryTotals aMonthlyTotals = new CategoryTotals(m_aModel, m_sCurrency, tStartDate, tEndDate);
            m_vMonthlyCategoryTotals.Add(aMonthlyTotals);
            return aMonthlyTotals;
        }

        // --------------- Working with monthly totals -----------------

        public CategoryTotals[] GetAllMonthlyTotals()
        {
            return GetMonthlyTotals(CategoryTotalsRange.All, DateTime.MinValue, 0);
        }

        public CategoryTotals[] GetMonthlyTotals(CategoryTotalsRange nRange, DateTime tStartDate, int nMonths)
        {
            List<CategoryTotals> vTotals = new List<CategoryTotals>();
            DateTime tStartDate2, tEndDate2;
            // All ignores the arguments and uses the known bounds. Other ranges take nMonths
            // months from tStartDate.
            if (nRange == CategoryTotalsRange.All)
            {
                tStartDate2 = m_tStartDate;
                tEndDate2 = m_tEndDate;
            }
            else
            {
                tStartDate2 = tStartDate;
                tEndDate2 = tStartDate.AddMonths(nMonths);
            }
            // Walks month by month. Each step reuses or creates the bucket containing that date,
            // so even queries add empty months.
            while (tStartDate2 < tEndDate2)
            {
                vTotals.Add(_ProduceTotals(tStartDate2));
                tStartDate2 = tStartDate2.AddMonths(1);
            }
            return vTotals.ToArray();
        }

        private void _SelectRange(CategoryTotalsRange nRange, DateTime tStartDate, int nMonths)
        {
            // The helper normalizes the requested start for the range before the month count is
            // chosen.
            tStartDate = new CategoryTotalsHelper(m_aModel, m_aModel.TotalsSettings).GetStartDate(nRange, tStartDate);
            switch (nRange)
            {
                case CategoryTotalsRange.Month:
                    m_nMonths = 1;
                    break;

                case CategoryTotalsRange.Quarter:
                    m_nMonths = 3;
                    break;

                case CategoryTotalsRange.Year:
                    m_nMonths = 12;
                    break;

                case CategoryTotalsRange.MonthRange:
                    // A custom range needs at least one month. The range may be replaced by
                    // whatever the helper detects for that start and length.
                    m_nMonths = nMonths > 0 ? nMonths : 1;
                    nRange = CategoryTotalsHelper.DetectRange(tStartDate, m_nMonths);
                    break;

                case CategoryTotalsRange.All:
                    tStartDate = m_tStartDate;
                    // A start in January of one year and an end in March of the next gives 12 + (3
                    // − 1) = 14 months.
                    m_nMonths = (int)(m_tEndDate.Year - m_tStartDate.Year) * 12 + (m_tEndDate.Month - m_tStartDate.Month);
                    break;
            }
            // The range is written back to the model's settings only when it actually changes.
            if (nRange != m_nRange)
            {
                m_nRange = nRange;
                m_aModel.TotalsSettings.Range = nRange;
            }
            // Building the selection asks for its months' buckets, which creates any that are
            // missing.
            m_aSelection = new CategoryTotalsSelection(m_aModel, m_sCurrency, GetMonthlyTotals(m_nRange, tStartDate, m_nMonths), m_nRange, tStartDate, m_nMonths);
        }

        // ------------------- Reporting --------------------

        private ReportDocument _CreateReport()
        {
            CategoryTotalsItem[] vItems;
            // Smart devices get the summary only, with zero rows visible; other platforms get
            // summary and details.
            if ((App.Singleton.Platform & AppPlatform.AllSmartDevices) != 0)
            {
                vItems = m_aSelection.GetTableItems(CategoryTotalsTableFlags.SummaryOnly | CategoryTotalsTableFlags.ZeroVisible);
            }
            else
            {
                vItems = m_aSelection.GetTableItems(CategoryTotalsTableFlags.SummaryAndDetails);
            }
            ReportDocument aReport = m_aModel.CreateReportDocument(ViewID.CategoryTotals, null);
            aReport.HeaderText = m_aSelection.Title;
            TableLayout aTable = new TableLayout(ViewID.CategoryTotals, AcctTypes.All);
            ReportTable aReportTable = (ReportTable)aTable.CreateReportSnippet(m_aModel.Settings, null);
            ReportTableRow aRow;
            foreach (CategoryTotalsItem aItem in vItems)
            {
                aRow = new ReportTableRow(aReportTable);
                switch (aItem.ItemType)
                {
                    case CategoryTotalsItemType.BucketDebit:
                    case CategoryTotalsItemType.BucketCredit:
                    case CategoryTotalsItemType.Abstract:
                        // Bucket header rows and abstract rows are shaded; unspecified-category
                        // rows use grey text.
                        aRow.BackColor = ReportColor.LightGray;
                        break;
                    case CategoryTotalsItemType.CategoryUnspecified:
                        aRow.ForeColor = ReportColor.Gray;
                        break;
                }
                // Plain-text cells show depth as 8 spaces per level, so an IndentCount of 2 gives
                // 16 spaces.
                aRow.AddCell(new string(' ', aItem.IndentCount * 8) + aItem.Label);
                // Missing dates, zero counts and zero amounts are shown as empty cells, not zeros.
                aRow.AddCell(aItem.Date != DateTime.MinValue ? aItem.Date.ToShortDateString() : string.Empty);
                aRow.AddCell(aItem.Count != 0 ? aItem.Count.ToString() : string.Empty);
                aRow.AddCell(aItem.DecValue != 0.0m ? ModelAmount.FormatAmount(aItem.DecValue, 2) : string.Empty);
                // The "%" format multiplies by 100, so 0.125 prints as "12.50 %".
                aRow.AddCell(aItem.Percent != 0.0m ? aItem.Percent.ToString("#0.00 %") : string.Empty);
                aRow.AddCell(aItem.Budget != 0.0m ? ModelAmount.FormatAmount(aItem.Budget, 2) : string.Empty);
                aRow.AddCell(aItem.PercentBudgetUsed != 0.0m ? aItem.PercentBudgetUsed.ToString("#0.00 %") : string.Empty);
                aReportTable.Rows.Add(aRow);
            }
            aReport.AddSnippet(aReportTable);
            return aReport;
        }
    }
}
