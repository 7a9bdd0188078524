namespace Galvira.FinModel
{
    using System;
    using Galvira.Swift;

    /// <summary>
    /// Helper class for the CategoryTotals* Command classes. Contains the methods
    /// for computing the start and end date of the period being considered.
    /// </summary>
    public class CategoryTotalsHelper
    {
        /// <summary>
        /// The helper keeps references to the model and the settings object and copies neither, so
        /// later settings changes apply to the next computation.
        /// </summary>
        public CategoryTotalsHelper(Model aModel,CategoryTotalsSettings aSettings)
        {
            m_aModel = aModel;
            m_aSettings = aSettings;
        }

        /// <summary>
        /// The number of months of a range (nMonths for a MonthRange); 0 for All, which spans the
        /// data, and for the ranges shorter than a month.
        /// </summary>
        public static int GetMonths(CategoryTotalsRange nRange, int nMonths)
        {
            switch (nRange) {
                case CategoryTotalsRange.Month:         return 1;
                case CategoryTotalsRange.Quarter:       return 3;
                case CategoryTotalsRange.Year:          return 12;
                case CategoryTotalsRange.MonthRange:    return Math.Max(nMonths, 1);
            }
            return 0;
        }

        /// <summary>
        /// The range nMonths months make: a month, a quarter or a year, else a MonthRange.
        /// </summary>
        public static CategoryTotalsRange DetectRange(DateTime tStartDate, int nMonths)
        {
            switch (nMonths) {
                case 1:     return CategoryTotalsRange.Month;
                case 3:     return CategoryTotalsRange.Quarter;
                case 12:    return CategoryTotalsRange.Year;
            }
            return CategoryTotalsRange.MonthRange;
        }

        /// <summary>
        /// Compute the start date of a period based on a reference date.
        /// </summary>
        /// <param name="nRange">Range type. If nRange is
        /// <c>CategoryTotalsRange.All</c>, <c>DateTime.MinValue</c> is returned.</param>
        /// <param name="tDate">Reference date.</param>
        /// <returns>Start date of the period containing the reference date.</returns>
        public DateTime GetStartDate(CategoryTotalsRange nRange,DateTime tDate)
        {
            DateTime tStartDate = DateTime.MinValue;
            int nCurMonth,nDistance;

            switch (nRange) {
                    
                case CategoryTotalsRange.Day:
                    tStartDate = tDate.Date;
                    break;
                    
                case CategoryTotalsRange.Week:
                    // DayOfWeek counts Sunday as 0. Shifting by 6 modulo 7 gives Monday 0 and
                    // Sunday 6, so a Sunday goes back six days to the Monday before it.
                    tStartDate = tDate.Date.AddDays(-(((int)tDate.DayOfWeek+6)%7)); // Assume monday is the start
                    break;
                    
                case CategoryTotalsRange.Month:
                case CategoryTotalsRange.MonthRange:
                    // A month period can begin on a salary date or a start day later than the
                    // reference date. For example, with start day 25, a reference date of 10 March
                    // gives 25 March.
                    tStartDate = _GetMonthStartDate(tDate);
                    // When that start lies after the reference date, the period that holds the
                    // date began in the month before. In the example that is 25 February.
                    if (tStartDate > tDate) tStartDate = GetPredecessorStartDate(CategoryTotalsRange.Month,tStartDate); // Take the previous period
                    break;
                    
                case CategoryTotalsRange.Quarter:
                    // This is the offset of the quarter's first month within a three-month cycle.
                    // With StartMonth 2 it is 1, so quarters begin in February, May, August and
                    // November.
                    int nQuarterStartMonth = (m_aSettings.StartMonth-1)%3;
                    nCurMonth = (tDate.Month-1)%3;
                    // Quarter starts are always the first of a month, and the start day and salary
                    // settings are ignored here.
                    tStartDate = new DateTime(tDate.Year,tDate.Month,1);
                    // Adding 3 keeps the distance from being negative. For January with StartMonth
                    // 2, 0 becomes 3, so the distance is 2 and the quarter starts on 1 November of
                    // the year before.
                    if (nCurMonth < nQuarterStartMonth) nCurMonth += 3;
                    nDistance = nCurMonth-nQuarterStartMonth;
                    tStartDate = tStartDate.AddMonths(-nDistance);
                    break;
                    
                case CategoryTotalsRange.Year:
                    nCurMonth = tDate.Month;
                    // Months before StartMonth belong to a year that began in the calendar year
                    // before. With StartMonth 4, 15 February 2020 maps to 1 April 2019.
                    if (nCurMonth >= m_aSettings.StartMonth) {
                        // A StartMonth outside 1 to 12 makes the DateTime constructor throw.
                        tStartDate = new DateTime(tDate.Year,m_aSettings.StartMonth,1);
                    }
                    else {
                        tStartDate = new DateTime(tDate.Year-1,m_aSettings.StartMonth,1);
                    }
                    break;
                    
                case CategoryTotalsRange.All:
                    tStartDate = DateTime.MinValue;
                    break;
            }

            return tStartDate;
        }

        /// <summary>
        /// Compute the start date for the predecessor of a period.
        /// </summary>
        /// <param name="nRange">Range type.</param>
        /// <param name="tStartDate">Start date of the period.</param>
        /// <param name="nMonths">Number of months for <c>MonthRange</c> ranges.</param>
        /// <returns>Start date of predecessor.</returns>
        public DateTime GetPredecessorStartDate(CategoryTotalsRange nRange,DateTime tStartDate,int nMonths = 0)
        {
            DateTime tPredDate = DateTime.MinValue;

            switch (nRange) {

                    case CategoryTotalsRange.Day:
                        tPredDate = tStartDate.AddDays(-1);
                        break;

                    case CategoryTotalsRange.Week:
                        tPredDate = tStartDate.AddDays(-7);
                        break;

                    case CategoryTotalsRange.Month:
                        // The start is recomputed inside the month before rather than simply
                        // shifted by one month, because a salary date or a clamped start day can
                        // fall on a different day in each month.
                        tPredDate = _GetMonthStartDate(tStartDate.AddMonths(-1));
                        break;

                    case CategoryTotalsRange.Quarter:
                        tPredDate = tStartDate.AddMonths(-3);
                        break;

                    case CategoryTotalsRange.Year:
                        tPredDate = tStartDate.AddYears(-1);
                        break;

                    case CategoryTotalsRange.All:
                        tPredDate = DateTime.MinValue;

                        break;

                    case CategoryTotalsRange.MonthRange:
                        // With the default of 0 months this stays in the same month, so callers
                        // using MonthRange must pass a positive month count.
                        tPredDate = _GetMonthStartDate(tStartDate.AddMonths(-nMonths));
                        break;
            }

            return tPredDate;
        }

        /// <summary>
        /// Compute the start date for the successor of a period.
        /// </summary>
        /// <param name="nRange">Range type.</param>
        /// <param name="tStartDate">Start date of the period.</param>
        /// <param name="nMonths">Number of months for <c>MonthRange</c> ranges.</param>
        /// <returns>Start date of successor.</returns>
        public DateTime GetSuccessorStartDate(CategoryTotalsRange nRange,DateTime tStartDate,int nMonths = 0)
        {
            DateTime tSuccDate = DateTime.MinValue;

            switch (nRange) {

                    case CategoryTotalsRange.Day:
                        tSuccDate = tStartDate.AddDays(+1);
                        break;

                    case CategoryTotalsRange.Week:
                        tSuccDate = tStartDate.AddDays(+7);
                        break;

                    case CategoryTotalsRange.Month:
                        tSuccDate = _GetMonthStartDate(tStartDate.AddMonths(+1));
                        break;

                    case CategoryTotalsRange.Quarter:
                        tSuccDate = tStartDate.AddMonths(+3);
                        break;

                    case CategoryTotalsRange.Year:
                        tSuccDate = tStartDate.AddYears(+1);
                        break;

                    case CategoryTotalsRange.All:
                        // MaxValue stands for an open end, mirroring MinValue as the open start of
                        // the All range.
                        tSuccDate = DateTime.MaxValue;
                        break;

                    case CategoryTotalsRange.MonthRange:
                        // Like the predecessor, the successor is re-anchored in the target month
                        // so that a salary-based start can move from month to month.
                        tSuccDate = _GetMonthStartDate(tStartDate.AddMonths(nMonths));
                        break;
            }

            return tSuccDate;
        }

        /// <summary>
        /// Find the earliest statement entry date.
        /// </summary>
        /// <returns>Earliest entry date of all considered accounts, or
        /// <c>DateTime.MinValue</c> if there is none.</returns>
        public DateTime FindEarliestDate()
        {
            SwiftDate tEarliestDate = SwiftDate.NullDate;
            // Accounts that carry either exclusion flag are skipped, which is a wider filter than
            // CategoryTotalsSettings.GetAccts applies.
            AcctFlags nExclFlags = AcctFlags.ExcludeFromTotals | AcctFlags.ExcludeFromCategoryTotals;

            foreach (Acct aAcct in m_aModel.Accts) {

                if ((aAcct.Flags & nExclFlags) != 0) continue;

                AcctStmt aStmt = aAcct.Stmt;
                if (aStmt == null) continue;
                if (aStmt.FirstEntryDate.IsNull) continue;

                // The first account with a date seeds the minimum. Null dates never take part in
                // the comparison.
                if (tEarliestDate.IsNull || (aStmt.FirstEntryDate < tEarliestDate)) {
                    tEarliestDate = aStmt.FirstEntryDate;
                }
            }

            if (!tEarliestDate.IsNull) {
                return tEarliestDate.ToDateTime();
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Compute the start date of a monthly period, considering the current settings
        /// for start day and salary transfer determination.
        /// </summary>
        /// <param name="tRefDate">Reference date within the month.</param>
        /// <returns>Start date of this period.</returns>
        private DateTime _GetMonthStartDate(DateTime tRefDate)
        {
            DateTime tStartDate;

            // A StartDay of 0 selects salary detection. Any other value is clamped to the length
            // of the month.
            if (m_aSettings.StartDay == 0) {
                tStartDate = _FindSalaryDate(tRefDate);
            }
            else {
                tStartDate = _AdjustMonthStartDay(tRefDate);
            }

            return tStartDate;
        }

        /// <summary>
        /// Try to find a salary transfer within the indicated month.
        /// </summary>
        /// <param name="tRefDate">Reference date within the month.</param>
        /// <returns>Entry date of the largest salary transfer found for the month of the
        /// reference date. If no salary transfer can be found,
        /// the reference date is returned.</returns>
        private DateTime _FindSalaryDate(DateTime tRefDate)
        {
            DateTime tMonthStart = new DateTime(tRefDate.Year,tRefDate.Month,1);
            DateTime tMonthEnd = tMonthStart.AddMonths(+1);
            SwiftDate tMbMonthStart = new SwiftDate(tMonthStart);
            SwiftDate tMbMonthEnd = new SwiftDate(tMonthEnd);
            AcctFlags nExclFlags = AcctFlags.ExcludeFromTotals | AcctFlags.ExcludeFromCategoryTotals;
            // Starting from 0 means only credits with a positive amount are considered. On equal
            // amounts the first entry found wins.
            decimal dMaxAmount = 0;
            SwiftDate tSelectedDate = SwiftDate.NullDate;

            foreach (Acct aAcct in m_aModel.Accts) {

                if ((aAcct.Flags & nExclFlags) != 0) continue;

                AcctStmt aStmt = aAcct.Stmt;
                if (aStmt == null) continue;

                foreach (AcctStmtEntry aEntry in aStmt) {

                    SwiftDate tEntryDate = aEntry.EntryDate;
                    // Only credit entries flagged as salary, dated from the first of this month up
                    // to but not including the first of next month, count.
                    if ((tEntryDate >= tMbMonthStart) && (tEntryDate < tMbMonthEnd) && !aEntry.Debit && aEntry.IsSalary && (aEntry.Amount > dMaxAmount)) {
                        dMaxAmount = aEntry.Amount;
                        tSelectedDate = tEntryDate;
                    }
                }
            }

            if (!tSelectedDate.IsNull) {
                return tSelectedDate.ToDateTime();
            }

            // With no salary found, the reference date itself becomes the period start, so the
            // period start moves along with whatever date is passed in.
            return tRefDate;
        }

        /// <summary>
        /// Compute a valid monthly start date close to a reference date,
        /// considering the reference date's month.
        /// </summary>
        /// <param name="tDate">Reference date.</param>
        /// <returns>Day of the month containing the reference date given by
        /// the settings' start day, limited so that it is valid for this month.</returns>
        private DateTime _AdjustMonthStartDay(DateTime tDate)
        {
            int nDaysInMonth = DateTime.DaysInMonth(tDate.Year,tDate.Month);
            // The start day is clamped to the month length. For example, day 31 in February 2021
            // gives the 28th. A value of 0 or below makes the constructor throw.
            tDate = new DateTime(tDate.Year,tDate.Month,Math.Min(nDaysInMonth,m_aSettings.StartDay));
            return tDate;
        }

        private Model m_aModel;
        private CategoryTotalsSettings m_aSettings;
    }
}
