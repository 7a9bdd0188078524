/*
 * Turns the statement filter's amount and period choices into ordered lists, localized captions
 * and concrete date ranges. It also keeps the persisted list of named filters, keeps each
 * statement's split master entries, orders entries by value date, and drives the statement view.
 * The view owns a filter. Changes to that filter are debounced through a timer before the entry
 * list is refreshed, and each entry is tested against the filter only while FilterOn is set.
 * OnGetStatus computes the status and opening-balance figures that OnFillReport later prints.
 * Period ranges are computed from DateTime.Today on every call, so the same period gives different
 * dates on different days.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel {
// AcctStmtFilterAmount  . . . . . . . . . . . . . . . . . . . . . .

    public static class AcctStmtFilterAmountConverter {

        /// <summary>
        /// The order of the amount list shown to the user.
        /// </summary>
        public static AcctStmtFilterAmount[] GetAllValues() {
            return new AcctStmtFilterAmount[] {
                AcctStmtFilterAmount.IgnoreAmount, AcctStmtFilterAmount.IncludeCredit,
                AcctStmtFilterAmount.IncludeDebit, AcctStmtFilterAmount.IncludeBoth };
            }

        /// <summary>
        /// The text key is built from the enum member's name, e.g. IncludeCredit reads
        /// "AcctStmtFilterAmount_IncludeCredit", so renaming a member changes the key it needs.
        /// </summary>
        public static string GetDescription(AcctStmtFilterAmount nAmount) {
            return Txt.Get("AcctStmtFilterAmount_" + nAmount.ToString());
            }

        /// <summary>
        /// Descriptions come out in the same order as GetAllValues, so index i in one array matches
        /// index i in the other, and a picker's selected index maps straight back to its value.
        /// </summary>
        public static string[] GetAllDescriptions() {
            AcctStmtFilterAmount[] vAmountValues = GetAllValues();
            string[] vsDescriptions = new string[vAmountValues.Length];
            for (int i = 0; i < vAmountValues.Length; i++)
                vsDescriptions[i] = GetDescription(vAmountValues[i]);
            return vsDescriptions;
            }
        }

// AcctStmtFilterPeriod  . . . . . . . . . . . . . . . . . . . . . . 

    public static class AcctStmtFilterPeriodConverter {

        /// <summary>
        /// Month periods fill their text with the month name, quarter periods with the quarter
        /// number (1 to 4), and year periods with the year; the other periods use fixed text. A
        /// value not listed in the switch returns null.
        /// </summary>
        public static string GetDescription(AcctStmtFilterPeriod nPeriod) {
            string sRet = null;

            switch (nPeriod) {
                case AcctStmtFilterPeriod.Null:
                        sRet = Txt.Get("AcctStmtFilterPeriod_Null");
                        break;
                case AcctStmtFilterPeriod.Specified:
                        sRet = Txt.Get("AcctStmtFilterPeriod_Specified");
                        break;
                case AcctStmtFilterPeriod.CurrentMonth:
                        sRet = Txt.Format("AcctStmtFilterPeriod_CurrentMonth", GetMonthName(nPeriod));
                        break;
                case AcctStmtFilterPeriod.PreviousMonth:
                        sRet = Txt.Format("AcctStmtFilterPeriod_PreviousMonth", GetMonthName(nPeriod));
                        break;
                case AcctStmtFilterPeriod.CurrentYear:
                        sRet = Txt.Format("AcctStmtFilterPeriod_CurrentYear", GetYear(nPeriod));
                        break;
                case AcctStmtFilterPeriod.PreviousYear:
                        sRet = Txt.Format("AcctStmtFilterPeriod_PreviousYear", GetYear(nPeriod));
                        break;
                case AcctStmtFilterPeriod.CurrentQuarter:
                        sRet = Txt.Format("AcctStmtFilterPeriod_CurrentQuarter", GetQuarter(nPeriod));
                        break;
                case AcctStmtFilterPeriod.PreviousQuarter:
                        sRet = Txt.Format("AcctStmtFilterPeriod_PreviousQuarter", GetQuarter(nPeriod));
                        break;
                case AcctStmtFilterPeriod.LastMonth:
                        sRet = Txt.Get("AcctStmtFilterPeriod_LastMonth");
                        break;
                case AcctStmtFilterPeriod.LastYear:
                        sRet = Txt.Get("AcctStmtFilterPeriod_LastYear");
                        break;
                case AcctStmtFilterPeriod.LastQuarter:
                        sRet = Txt.Get("AcctStmtFilterPeriod_LastQuarter");
                        break;
                }

            return sRet;
            }


        public static AcctStmtFilterPeriod[] GetAllValues() {

            // The enum's default value comes first, followed by the fixed choice, the rolling
            // windows and then the calendar periods; GetAllDescriptions keeps this order.
            AcctStmtFilterPeriod[] vRet = new AcctStmtFilterPeriod[] {
                                                                        default(AcctStmtFilterPeriod),
                                                                        AcctStmtFilterPeriod.Specified,
                                                                        AcctStmtFilterPeriod.LastMonth,
                                                                        AcctStmtFilterPeriod.LastQuarter,
                                                                        AcctStmtFilterPeriod.LastYear,
                                                                        AcctStmtFilterPeriod.CurrentMonth,
                                                                        AcctStmtFilterPeriod.CurrentQuarter,
                                                                        AcctStmtFilterPeriod.CurrentYear,
                                                                        AcctStmtFilterPeriod.PreviousMonth,
                                                                        AcctStmtFilterPeriod.PreviousQuarter,
                                                                        AcctStmtFilterPeriod.PreviousYear,
                                                                        };
            return vRet;
            }


        public static string[] GetAllDescriptions() {
            AcctStmtFilterPeriod[] vPeriodValues = GetAllValues();
            string[] vRet = new string[vPeriodValues.Length];

            for (int i = 0; i < vPeriodValues.Length; i++) {
                vRet[i] = GetDescription(vPeriodValues[i]);
                }

            return vRet;
            }


        /// <summary>
        /// Calendar periods snap to the first day of the month, quarter or year, Specified passes
        /// the caller's date through, and the Last* periods are rolling windows that start the same
        /// day one month, quarter or year back. Any other value gives DateTime.MinValue, meaning no
        /// lower bound.
        /// </summary>
        public static DateTime GetMinDate(AcctStmtFilterPeriod nPeriod, DateTime tSpecifiedMinDate) {
            DateTime tToday = DateTime.Today;
            DateTime tRet = DateTime.MinValue;

            switch (nPeriod) {
                case AcctStmtFilterPeriod.Specified:
                    tRet = tSpecifiedMinDate;
                    break;
                case AcctStmtFilterPeriod.CurrentMonth:
                    tRet = new DateTime(tToday.Year, tToday.Month, 1);
                    break;
                case AcctStmtFilterPeriod.PreviousMonth:
                    // In January, AddMonths(-1) lands in December of the previous year, so the
                    // year is taken from the shifted date and not from today.
                    DateTime tLastMonth = tToday.AddMonths(-1);
                    tRet = new DateTime(tLastMonth.Year, tLastMonth.Month, 1);
                    break;
                case AcctStmtFilterPeriod.CurrentYear:
                    tRet = new DateTime(tToday.Year, 1, 1);
                    break;
                case AcctStmtFilterPeriod.PreviousYear:
                    tRet = new DateTime(tToday.Year - 1, 1, 1);
                    break;
                case AcctStmtFilterPeriod.CurrentQuarter:
                    // In May, _GetQuarter gives 2, so the range starts on the first of April of
                    // the current year.
                    tRet = _GetFirstOfQuarter(_GetQuarter(tToday), tToday.Year);
                    break;
                case AcctStmtFilterPeriod.PreviousQuarter:
                    // Stepping back three months crosses the year correctly: in February this
                    // lands in November of last year, which is quarter 4, so the range starts on
                    // the first of October of that year.
                    DateTime tPrevQ = tToday.AddMonths(-3);
                    tRet = _GetFirstOfQuarter(_GetQuarter(tPrevQ), tPrevQ.Year);
                    break;
                case AcctStmtFilterPeriod.LastMonth:
                    // AddMonths clamps to the last valid day, so on the 31st of March the window
                    // starts on the 28th or 29th of February.
                    tRet = tToday.AddMonths(-1);
                    break;
                case AcctStmtFilterPeriod.LastYear:
                    tRet = tToday.AddYears(-1);
                    break;
                case AcctStmtFilterPeriod.LastQuarter:
                    tRet = tToday.AddMonths(-3);
                    break;
                }

            return tRet;
            }


        /// <summary>
        /// Mirrors GetMinDate: calendar periods end on their last day, Specified passes the
        /// caller's date through, and the rolling windows end today. Any other value gives
        /// DateTime.MaxValue, meaning no upper bound.
        /// </summary>
        public static DateTime GetMaxDate(AcctStmtFilterPeriod nPeriod, DateTime tSpecifiedMaxDate) {
            DateTime tToday = DateTime.Today;
            DateTime tRet = DateTime.MaxValue;

            switch (nPeriod) {
                case AcctStmtFilterPeriod.Specified:
                    tRet = tSpecifiedMaxDate;
                    break;
                case AcctStmtFilterPeriod.CurrentMonth:
                    // DaysInMonth gives the true month length, including 29 in a leap-year
                    // February.
                    tRet = new DateTime(tToday.Year, tToday.Month, DateTime.DaysInMonth(tToday.Year, tToday.Month));
                    break;
                case AcctStmtFilterPeriod.PreviousMonth:
                    DateTime tLastMonth = tToday.AddMonths(-1);
                    tRet = new DateTime(tLastMonth.Year, tLastMonth.Month, DateTime.DaysInMonth(tLastMonth.Year, tLastMonth.Month));
                    break;
                case AcctStmtFilterPeriod.CurrentYear:
                    tRet = new DateTime(tToday.Year, 12, 31);
                    break;
                case AcctStmtFilterPeriod.PreviousYear:
                    tRet = new DateTime(tToday.Year - 1, 12, 31);
                    break;
                case AcctStmtFilterPeriod.CurrentQuarter:
                    tRet = _GetLastOfQuarter(_GetQuarter(tToday), tToday.Year);
                    break;
                case AcctStmtFilterPeriod.PreviousQuarter:
                    DateTime tPrevQ = tToday.AddMonths(-3);
                    tRet = _GetLastOfQuarter(_GetQuarter(tPrevQ), tPrevQ.Year);
                    break;
                case AcctStmtFilterPeriod.LastMonth:
                // All three rolling windows share the same end, today; only their start differs in
                // GetMinDate.
                case AcctStmtFilterPeriod.LastYear:
                case AcctStmtFilterPeriod.LastQuarter:
                    tRet = tToday;
                    break;
                }

            return tRet;
			}


		/// <summary>
		/// Returns 0 for every period that is not CurrentMonth or PreviousMonth, and GetMonthName
		/// treats 0 as "no month".
		/// </summary>
		public static int GetMonth(AcctStmtFilterPeriod nPeriod) {
            DateTime tToday = DateTime.Today;
            int nRet = 0;
            switch (nPeriod) {
                case AcctStmtFilterPeriod.CurrentMonth:
                    nRet = tToday.Month;
                    break;
                case AcctStmtFilterPeriod.PreviousMonth:
                    nRet = tToday.AddMonths(-1).Month;
                    break;
                }

            return nRet;
            }


        /// <summary>
        /// The month name comes from the current culture, so the caption follows the UI language.
        /// It is null for periods without a month.
        /// </summary>
        public static string GetMonthName(AcctStmtFilterPeriod nPeriod) {
            int nMonth = GetMonth(nPeriod);
            string sRet = null;
            if (nMonth != 0) {
                System.Globalization.DateTimeFormatInfo tFormat = CultureInfo.CurrentCulture.DateTimeFormat;
                sRet = tFormat.GetMonthName(nMonth);
                }

            return sRet;
            }


        /// <summary>
        /// CurrentMonth and PreviousMonth also get a quarter: the quarter holding today or last
        /// month. Every other period gives 0.
        /// </summary>
        public static int GetQuarter(AcctStmtFilterPeriod nPeriod) {
            DateTime tToday = DateTime.Today;
            int nRet = 0;

            switch (nPeriod) {
                case AcctStmtFilterPeriod.CurrentMonth:
                case AcctStmtFilterPeriod.CurrentQuarter:
                    nRet = _GetQuarter(tToday);
                    break;
                case AcctStmtFilterPeriod.PreviousMonth:
                    nRet = _GetQuarter(tToday.AddMonths(-1));
                    break;
                case AcctStmtFilterPeriod.PreviousQuarter:
                    nRet = _GetQuarter(tToday.AddMonths(-3));
                    break;
                }

            return nRet;
            }


        /// <summary>
        /// PreviousQuarter takes the year of the date three months back, so from January to March
        /// it is last year. Periods without a calendar year (Specified and the rolling windows)
        /// give 0.
        /// </summary>
        public static int GetYear(AcctStmtFilterPeriod nPeriod) {
            DateTime tToday = DateTime.Today;
            int nRet = 0;

            switch (nPeriod) {
                case AcctStmtFilterPeriod.CurrentMonth:
                case AcctStmtFilterPeriod.CurrentYear:
                case AcctStmtFilterPeriod.CurrentQuarter:
                    nRet = tToday.Year;
                    break;
                case AcctStmtFilterPeriod.PreviousMonth:
                    DateTime tLastMonth = tToday.AddMonths(-1);
                    nRet = tLastMonth.Year;
                    break;
                case AcctStmtFilterPeriod.PreviousQuarter:
                    nRet = tToday.AddMonths(-3).Year;
                    break;
                case AcctStmtFilterPeriod.PreviousYear:
                    nRet = tToday.Year - 1;
                    break;
                }

            return nRet;
            }


        private static int _GetQuarter(DateTime tDate) {
            // Integer division maps months to quarters: months 1 to 3 give 1, 4 to 6 give 2, and
            // 12 gives 14 / 3 = 4.
            return (tDate.Month + 2) / 3;
            }


        private static DateTime _GetFirstOfQuarter(int nQuarter, int nYear) {
            // The first month of quarter q is 3q - 2: quarter 1 gives January and quarter 4 gives
            // October.
            int nMonth = nQuarter * 3 - 2;
            return new DateTime(nYear, nMonth, 1);
            }


        private static DateTime _GetLastOfQuarter(int nQuarter, int nYear) {
            // The last month of quarter q is 3q, and its length sets the day: quarter 2 gives June
            // 30 and quarter 4 gives December 31.
            int nMonth = nQuarter * 3;
            return new DateTime(nYear, nMonth, DateTime.DaysInMonth(nYear, nMonth));
            }

        }

// AcctStmtFilters . . . . . . . . . . . . . . . . . . . . . . . . . .

    public sealed class AcctStmtFilters : ModelCollection {

        /// <summary>
        /// The filters are kept as one collection stored in binary form; only the model creates it.
        /// </summary>
        internal AcctStmtFilters(Model aModel) : base(aModel, 42, PersistFormat.Bin) {
            }


        /// <summary>
        /// Each binary record read during loading is turned into one filter and added without going
        /// through Add.
        /// </summary>
        protected override bool OnReadBin(PersistBinData aBinData) {
            AcctStmtFilter aFilter = new AcctStmtFilter(Model, aBinData);
            LoadObject(aFilter);
            return true;
            }


        /// <summary>
        /// Filters are keyed by name: a filter whose name is already present replaces the stored
        /// one in place, and any other filter is inserted. The returned position comes from
        /// ReplaceObject or InsertObject.
        /// </summary>
        public override int Add(ModelObject aObject) {
            AcctStmtFilter aFilter = (AcctStmtFilter) aObject;

            AcctStmtFilter aMatchingFilter = FindFilter(aFilter.FilterName);
            int nRet;
            if (aMatchingFilter != null) {
                nRet = ReplaceObject(aMatchingFilter, aFilter);
                }
            else {
                nRet = InsertObject(aFilter);
                }

            return nRet;
            }


        /// <summary>
        /// Stores a filter under its name (replacing one of the same name) and saves the list.
        /// </summary>
        public void SaveFilter(AcctStmtFilter aFilter) {
            // Because Add replaces by name, saving under an existing name overwrites that filter.
            // The whole list is then written out.
            Add(aFilter);
            Save();
            }

        /// <summary>
        /// A filter can be deleted exactly when a filter of that name exists.
        /// </summary>
        public bool CanDeleteFilter(string sFilterName) {
            return FindFilter(sFilterName) != null;
            }

        /// <summary>
        /// Removes the filter of that name; false if there is none.
        /// </summary>
        public bool DeleteFilter(string sFilterName) {
            AcctStmtFilter aFilter = FindFilter(sFilterName);
            if (aFilter == null)
                return false;
            Remove(aFilter);
            return true;
            }

        /// <summary>
        /// Names are compared with string ==, which is ordinal and case-sensitive, so "Rent" and
        /// "rent" are different filters. The first match wins; Add keeps names unique.
        /// </summary>
        public AcctStmtFilter FindFilter(string sFilterName) {
            foreach (AcctStmtFilter aFilter in this) {
                if (aFilter.FilterName == sFilterName) {
                    return aFilter;
                    }
                }

            return null;
            }
        }

// AcctStmtMasterEntries . . . . . . . . . . . . . . . . . . . . . .

    internal sealed class AcctStmtMasterEntries : ModelCollection {
        /// <summary>
        /// The owning statement supplies the account for the load path, the account handed to each
        /// entry, and the split lookup in RemoveOrphanEntries.
        /// </summary>
        private AcctStmt m_aStmt;

		public AcctStmtMasterEntries(Model aModel, AcctStmt aStmt) : base(aModel, 42, PersistFormat.Bin) {
			m_aStmt = aStmt;
            // For an account whose OID is 7, this loads "Acct7/StmtMasterEntries" on Unix or
            // "Acct7\StmtMasterEntries" on Windows, relative to wherever Load resolves it.
            string sPath = "Acct" + m_aStmt.Acct.OID.ToString() + Path.DirectorySeparatorChar + "StmtMasterEntries";
            Load(sPath);

            // Entries of every account type except PayPal are forced to the account's currency
            // after loading. PayPal entries keep the currency they were stored with.
            if (aStmt.Acct.AcctType != AcctTypes.PayPal) {
                string sCurrency = aStmt.Acct.Currency;
                foreach (AcctStmtEntry aEntry in this) {
                    if (aEntry.CurrencyCode != sCurrency) {
                        aEntry.CurrencyCode = sCurrency;
                        }
                    }
                }
			}


        protected override bool OnReadBin(PersistBinData aBinData) {
            // Entries are built with the statement's account so they belong to it from the start.
            AcctStmtEntry aEntry = new AcctStmtEntry(Model, m_aStmt.Acct, aBinData);
            LoadObject(aEntry);
            return true;
            }


        internal AcctStmt Stmt {
            get { return m_aStmt; }
            }


        /// <summary>
        /// A master entry is kept only if it still has split slaves and their values add up to its
        /// own. Otherwise it is removed as an orphan.
        /// </summary>
        internal void RemoveOrphanEntries() {
            ArrayList aEntriesToRemove = new ArrayList();

            foreach (AcctStmtEntry aEntry in this) {
                ModelObjectList aSlaves = m_aStmt.FindSplitSlaves(aEntry.OID);
                if (aSlaves == null || aSlaves.Count == 0) {
                    aEntriesToRemove.Add(aEntry);
                    continue;
                    }

                // Master 100 with slaves 60 and 40 sums to 100 and stays; with slaves 60 and 30
                // the sum is 90, so the master is removed.
                decimal nSums = 0;
                foreach (AcctStmtEntry aSlave in aSlaves) {
                    nSums += aSlave.DecValue;
                    }

                if (nSums != aEntry.DecValue) {
                    aEntriesToRemove.Add(aEntry);
                    }
                }

            // Removal happens after the loop, so the collection is not changed while it is being
            // enumerated.
            RemoveObjects(aEntriesToRemove);
            }


        public AcctStmtEntry Find(int nOID) {
            return (AcctStmtEntry) FindObject(nOID);
            }


        /// <summary>
        /// Matching is done by each stored entry's IsDuplicate, and the first hit is returned; null
        /// means no duplicate.
        /// </summary>
        public AcctStmtEntry FindDuplicate(AcctStmtEntry aStmtEntry) {
            foreach (AcctStmtEntry aEntry in this) {
                if (aEntry.IsDuplicate(aStmtEntry)) {
                    return aEntry;
                    }
                }

            return null;
            }

        /// <summary>
        /// Removes entries from the front only, stopping at the first one dated on or after
        /// tPurgeDate. An older entry that sits behind a newer one stays, so only a leading run of
        /// old entries is purged.
        /// </summary>
        public void Purge(SwiftDate tPurgeDate) {
            BeginUpdate();
            while (Count > 0) {
                AcctStmtEntry aEntry = (AcctStmtEntry) ObjectAt(0);
                if (aEntry.EntryDate >= tPurgeDate) {
                    break;
                    }

                RemoveObject(aEntry);
                }
            EndUpdate();
            }
        }

// AcctStmtValueDateComparer . . . . . . . . . . . . . . . . . . . .

    public class AcctStmtValueDateComparer : IComparer, IComparer<AcctStmtEntry> {
		/// <summary>
		/// When set, every comparison result is negated, which reverses the whole order.
		/// </summary>
		private bool m_fDescending;
        

        public AcctStmtValueDateComparer(bool fDescending) {
			m_fDescending = fDescending;
			}


		int IComparer.Compare(object x, object y) {
            int nRet = _Compare((AcctStmtEntry) x, (AcctStmtEntry)y);
            // Both interfaces share _Compare and apply the same negation, so the non-generic and
            // generic sorts order entries identically.
            return !m_fDescending ? nRet : -nRet;
            }


        int IComparer<AcctStmtEntry>.Compare(AcctStmtEntry x, AcctStmtEntry y) {
            int nRet = _Compare(x, y);
            return !m_fDescending ? nRet : -nRet;
            }


        /// <summary>
        /// The same instance compares equal. A null entry sorts before any entry in ascending order
        /// and, because of the negation, after all entries when descending.
        /// </summary>
        private int _Compare(AcctStmtEntry x, AcctStmtEntry y) {
            if (Object.ReferenceEquals(x, y)) {
                return 0;
                }

            if (x == null) {
                return -1;
                }

            if (y == null) {
                return 1;
                }

            int nOIDx = x.OID;
            SwiftDate tDatex = x.ValueDate;

            int nOIDy = y.OID;
            SwiftDate tDatey = y.ValueDate;

            // Order is by value date, then OID
            int nRet = tDatex.CompareTo(tDatey);
            if (nRet == 0) {
                // Entries with the same value date are ordered by OID, so the order stays fixed
                // across sorts.
                nRet = nOIDx - nOIDy;
                }

            return nRet;
            }

        }

// AcctStmtView  . . . . . . . . . . . . . . . . . . . . . . . . . . .

    public class AcctStmtView : AcctView<AcctStmtEntry> {
        /// <summary>
        /// Created on the first filter change and reused after that; Dispose releases it.
        /// </summary>
        private System.Threading.Timer m_aTimer;

        private AcctStmtFilter m_aFilter;
		/// <summary>
		/// While false, OnFilterObject lets every entry through, even if the filter has criteria
		/// set.
		/// </summary>
		private bool		m_fFilterOn;

	    /// <summary>
	    /// Set by OnGetStatus only when a complete-period filter has a lower date bound; it is
	    /// cleared again at the start of every OnGetStatus call.
	    /// </summary>
	    private string      m_sOpeningBalanceLabel;
        private decimal     m_nOpeningBalanceValue;


        /// <summary>
        /// The view starts with an empty filter that is switched off, and it listens for sort-order
        /// and filter changes until it is disposed.
        /// </summary>
        public AcctStmtView(Model aModel, InvokeUI fnInvokeUI) : base(aModel, fnInvokeUI, ViewID.Acct, OnlineSendReceiveFlags.Balances | OnlineSendReceiveFlags.Statements, Txt.Get("AcctStmtView_SendReceiveCaption")) {
			m_aFilter = new AcctStmtFilter(aModel);
			m_fFilterOn = false;

            ViewSettings.Changed += new ViewSettingsChangedEventHandler(ViewSettings_Changed);
			m_aFilter.Changed += new EventHandler(Filter_Changed);
			}


		protected override void Dispose(bool fDisposing) {
			if (fDisposing) {
                if (m_aTimer != null) {
                    m_aTimer.Dispose();
                    m_aTimer = null;
                    }

                // Removing a newly created delegate works because delegates compare equal when
                // target and method match.
                ViewSettings.Changed -= new ViewSettingsChangedEventHandler(ViewSettings_Changed);
				m_aFilter.Changed -= new EventHandler(Filter_Changed);
				}

			base.Dispose(fDisposing);
			}


        /// <summary>
        /// Returns null when nothing is unread, and otherwise the unread count across all selected
        /// accounts.
        /// </summary>
        public override string BadgeText {
            get {
                int nCount = UnreadCount;
                return nCount != 0 ? nCount.ToString() : null;
                }
            }


        /// <summary>
        /// For the chronological columns the newest entries are at the end in ascending order, so
        /// the view scrolls to the bottom; in descending order they are at the top. With no column
        /// or Auto sorting, the stored sort setting decides in the same way. Any other column
        /// starts at the top.
        /// </summary>
        public override TableScrollPosition DefaultScrollPosition {
            get {
                if (SortColumn == "OID" || SortColumn == "EntryDate" || SortColumn == "ValueDate") {
                    return SortOrder == TableSortOrder.Descending ? TableScrollPosition.Top : TableScrollPosition.Bottom;
                    }

                if (SortColumn == null || SortOrder == TableSortOrder.Auto) {
                    return !ViewSettings.SortOrderDescending ? TableScrollPosition.Bottom : TableScrollPosition.Top;
                    }

                return TableScrollPosition.Top;
                }
            }


        /// <summary>
        /// The entries shown for an account come from its statement.
        /// </summary>
        protected override ModelCollection OnGetCollection(Acct aAcct) {
            return aAcct.Stmt;
            }


        public static AcctStmtEntry GetSplitMaster(AcctStmtEntry aEntry) {
            return aEntry.Stmt.FindSplitMaster(GetSplitOID(aEntry));
            }


        /// <summary>
        /// A master's split group is identified by its own OID, a slave's by the master OID it
        /// records, and an entry outside any split gives -1.
        /// </summary>
        public static int GetSplitOID(AcctStmtEntry aEntry) {
            switch (aEntry.Split) {
                case AcctStmtEntrySplit.SplitMaster:    return aEntry.OID;
                case AcctStmtEntrySplit.SplitSlave:     return aEntry.SplitOID;
                }

            return -1;
            }


        /// <summary>
        /// The new entry belongs to the first selected offline account. Null means no selected
        /// account allows manual entries.
        /// </summary>
        public AcctStmtEntry NewStmtEntry() {
            foreach (Acct aAcct in SelectedAccts) {
                if (aAcct.IsOfflineAccount) {
                    return new AcctStmtEntry(aAcct, true);
                    }
                }

            return null;
            }


		/// <summary>
		/// The Changed subscription moves from the old filter to the new one, so edits to a
		/// replaced filter no longer refresh the view. Assigning the filter refreshes at once, with
		/// no timer delay.
		/// </summary>
		public AcctStmtFilter Filter {
			get { return m_aFilter; }
			set { 
				if (value != m_aFilter) {
					if (m_aFilter != null) {
						m_aFilter.Changed -= new EventHandler(Filter_Changed);
						}

					m_aFilter = value; 

					if (m_aFilter != null) {
						m_aFilter.Changed += new EventHandler(Filter_Changed);
						}

					Refresh();
					}
				}
			}


		/// <summary>
		/// Switching the filter on or off refreshes immediately; setting the same value again does
		/// nothing.
		/// </summary>
		public bool FilterOn {
			get { return m_fFilterOn; }
			set {
				if (value != m_fFilterOn) {
					m_fFilterOn = value;
					Refresh();
					}
				}
			}


        public int UnreadCount {
            get {
                int nCount = 0;
                foreach (Acct aAcct in SelectedAccts) {
                    nCount += aAcct.Stmt.UnreadCount;
                    }

                return nCount;
                }
            }


		public string OpeningBalanceLabel {
            get { return m_sOpeningBalanceLabel; }
			}


        public decimal OpeningBalanceValue {
            get { return m_nOpeningBalanceValue; }
	        }


        /// <summary>
        /// Null unless OnGetStatus set an opening-balance label. Otherwise the opening value is
        /// formatted in the status currency.
        /// </summary>
        public string OpeningBalanceValueDisplayString {
            get {
                return !String.IsNullOrEmpty(m_sOpeningBalanceLabel) ? 
                        this.Model.FormatCurrency(m_nOpeningBalanceValue, StatusCurrency) : 
                        null;
                }
            }


		/// <summary>
		/// Of all view settings, only the descending sort-order setting triggers a refresh.
		/// </summary>
		private void ViewSettings_Changed(object sender, ViewSettingsChangedEventArgs e) {
            if (e.Setting == "ViewAcctSortOrderDescending") {
				Refresh();
				}
			}


		/// <summary>
		/// Each filter change restarts a one-shot 500 ms countdown, so a burst of edits leads to
		/// one Refresh 500 ms after the last edit. Timer callbacks run on a thread-pool thread.
		/// </summary>
		private void Filter_Changed(object sender, EventArgs e) {
			if (m_aTimer == null) {
				m_aTimer = new System.Threading.Timer(Timer_Callback);
				}
			m_aTimer.Change(500, Timeout.Infinite);
			}


		private void Timer_Callback(object aState) {
			Refresh();
			}


		protected override bool OnSupportsSendReceive(OnlineContact aContact, Acct aAcct) {
			return aContact.SupportsStatement(aAcct);
			}


        /// <summary>
        /// Sorting always uses the payment-date comparer with the stored descending setting.
        /// </summary>
        protected override void OnSortObjects(List<AcctStmtEntry> vObjects) {
            IComparer<AcctStmtEntry> aComparer;

            bool fDescending = ViewSettings.SortOrderDescending;

            aComparer = new PaymtDateComparer<AcctStmtEntry>(fDescending);
			vObjects.Sort(aComparer);
			}


		protected override bool OnFilterObject(AcctStmtEntry aObject) {
			return m_fFilterOn ? m_aFilter.PassesFilter(aObject) : true;
			}
		

        /// <summary>
        /// The status has four outcomes. With no account, it is the total of the listed entries. An
        /// account without a statement balance date shows its online balance. A complete-period
        /// filter shows statement balances at the range ends. Any other filter gives the total of
        /// the filtered entries, and with no filter the statement balance is shown. Opening-balance
        /// fields are cleared first, so stale values never carry over.
        /// </summary>
        protected override void OnGetStatus(Acct aAcct, ICollection<AcctStmtEntry> vObjects, string sCurrency, out string sStatusLabel, out decimal nStatusValue) {
            m_sOpeningBalanceLabel = null;
            m_nOpeningBalanceValue = 0;

	       
            if (aAcct != null) {
                AcctStmt aStmt = aAcct.Stmt;
                
                if (aAcct.StmtBalanceDate.IsNull) {
                    sStatusLabel = Txt.Get("AcctStmtView_NoStmtBalance");
                    nStatusValue = aAcct.OnlineBalanceValue;
                    return;
                    }

                if (m_fFilterOn) {
                    if (m_aFilter.CompletePeriod) {

                        DateTime tMaxDate = m_aFilter.MaxDate;
                        // An open-ended range is closed at the statement balance date, falling
                        // back to today.
                        if (tMaxDate == DateTime.MaxValue) {
                            tMaxDate = !aAcct.StmtBalanceDate.IsNull ? aAcct.StmtBalanceDate.ToDateTime() : DateTime.Today;
                            }

                        DateTime tMinDate = m_aFilter.MinDate;
                        // An opening balance is shown only when the range has a real lower bound.
                        if (tMinDate > DateTime.MinValue) {
                            m_sOpeningBalanceLabel = Txt.Format("AcctStmtView_StatusStartBalance", tMinDate);
                            m_nOpeningBalanceValue = aStmt.EntryBalance(tMinDate, true);
                            }

                        sStatusLabel = Txt.Format("AcctStmtView_StatusEntryBalance", tMaxDate);
                        nStatusValue = aStmt.EntryBalance(tMaxDate, false);

                        return;
                        }

                    else {
                        sStatusLabel = Txt.Get("AcctStmtView_StatusFilter");
                        nStatusValue = 0;

                        // Each entry is converted into the status currency before adding, so
                        // mixed-currency entries still give one total.
                        foreach (AcctStmtEntry aEntry in vObjects) {
                            nStatusValue += aEntry.DecValueInCurrency(sCurrency);
                            }
                        }
                    }

                else {
                    // With the filter off, the figure is the account's stored statement balance,
                    // labelled with its balance date.
                    DateTime tDate = aAcct.StmtBalanceDate.IsNull ? DateTime.Today : aAcct.StmtBalanceDate.ToDateTime();
                    sStatusLabel = Txt.Format("AcctStmtView_StatusEntryBalance", tDate);
                    nStatusValue = aAcct.StmtBalanceValue;
                    return;
                    }
                }

            else {
                sStatusLabel = Txt.Get("AcctStmtView_StatusFilter");
                nStatusValue = 0;

                // Without a single account, the status is the sum of the visible entries,
                // converted into the status currency.
                foreach (AcctStmtEntry aEntry in vObjects) {
                    nStatusValue += aEntry.DecValueInCurrency(sCurrency);
                    }
                }
            }
					

        /// <summary>
        /// The entry table is always printed. The balance block and page header are added only when
        /// the whole list is printed, and they use the figures from the last OnGetStatus.
        /// </summary>
        protected override void OnFillReport(ModelDocument aReport, AcctStmtEntry[] vObjects, bool fAllObjects) {
            Printing.ReportSnippet aStmtEntries = this.TableLayout.CreateReportSnippet(this.Model.Settings, vObjects);
            aReport.AddSnippet(aStmtEntries);
            
            if (fAllObjects) {
                Printing.ReportDictionary aItems = new Printing.ReportDictionary();
                aItems.TopMargin = 40;

                if (m_sOpeningBalanceLabel != null) {
                    aItems.AddItem(m_sOpeningBalanceLabel, OpeningBalanceValueDisplayString);
                    }

                aItems.AddItem(StatusLabel, StatusValueDisplayString);

                aReport.AddSnippet(aItems);

                // The period text appears in the header only while the filter is on. Otherwise the
                // header shows just the account name followed by two tabs.
                string sPeriod = "";
                if (m_fFilterOn) {
                    sPeriod = m_aFilter.PeriodText;
                    }

                string sAcctName;
                if (this.SelectedAcct != null) {
                    sAcctName = this.SelectedAcct.AcctDisplayName;
                    }
                else {
                    // With no single account selected, the header names all accounts instead.
                    sAcctName = Txt.Get("AcctStmtView_AllAccts");
                    }

                aReport.HeaderText = sAcctName + "\t\t" + sPeriod;
                }
            }
		}
    }
