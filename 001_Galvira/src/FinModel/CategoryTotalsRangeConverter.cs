namespace Galvira.FinModel
{
    using System;
    using Galvira.Util;

    /// <summary>
    /// Static class providing methods to convert the <c>CategoryTotalsRange</c> enumeration to
    /// a string code value and vice versa.
    /// </summary>
    public static class CategoryTotalsRangeConverter
    {
        /// <summary>
        /// Convert a <c>CategoryTotalsRange</c> enumeration value to a string value.
        /// </summary>
        /// <param name="nRange">Enumeration value.</param>
        /// <returns>String value.</returns>
        public static string ToCode(CategoryTotalsRange nRange)
        {
            switch (nRange) {
            case CategoryTotalsRange.Day: return "Day";
            case CategoryTotalsRange.Week: return "Week";
            case CategoryTotalsRange.Month: return "Month";
            case CategoryTotalsRange.Quarter: return "Quarter";
            case CategoryTotalsRange.Year: return "Year";
            case CategoryTotalsRange.All: return "All";
            case CategoryTotalsRange.MonthRange: return "MonthRange";
            }
            // Unknown enum values encode as "Month", matching the fallback used by FromCode.
            return "Month";
        }

        /// <summary>
        /// Convert a string code value to the corresponding  <c>CategoryTotalsRange</c> enumeration value.
        /// </summary>
        /// <param name="sRange">String value.</param>
        /// <returns>Enumeration value.</returns>
        public static CategoryTotalsRange FromCode(string sRange)
        {
            // "Month" needs no case of its own, because every unrecognized code, null included,
            // maps to Month.
            switch (sRange) {
            case "Day": return CategoryTotalsRange.Day;
            case "Week": return CategoryTotalsRange.Week;
            case "Quarter": return CategoryTotalsRange.Quarter;
            case "Year": return CategoryTotalsRange.Year;
            case "All": return CategoryTotalsRange.All;
            case "MonthRange": return CategoryTotalsRange.MonthRange;
            }
            return CategoryTotalsRange.Month;
        }

        /// <summary>
        /// Return the description for a budget time <c>CategoryTotalsRange</c> value.
        /// </summary>
        /// <param name="nBudgetTime">Budget time range value.</param>
        /// <returns>Localized description.</returns>
        public static string GetBudgetTimeDescription(CategoryTotalsRange nBudgetTime)
        {
            switch (nBudgetTime) {
            case CategoryTotalsRange.All: return Txt.Get("CategoryTotalsRange_BudgetTimeAll");
            case CategoryTotalsRange.Quarter: return Txt.Get("CategoryTotalsRange_BudgetTimeQuarter");
            case CategoryTotalsRange.Year: return Txt.Get("CategoryTotalsRange_BudgetTimeYear");
            // Day, Week and MonthRange have no budget text of their own and are described as
            // Month.
            default: return Txt.Get("CategoryTotalsRange_BudgetTimeMonth");
            }
        }

        /// <summary>
        /// The order here fixes the order of the parallel code and description arrays built below,
        /// so both arrays line up index for index.
        /// </summary>
        public static CategoryTotalsRange[] GetAllBudgetTimeValues()
        {
            CategoryTotalsRange[] anRanges = new CategoryTotalsRange[] {
                CategoryTotalsRange.Month,
                CategoryTotalsRange.Quarter,
                CategoryTotalsRange.Year,
                CategoryTotalsRange.All,
            };

            return anRanges;
        }

        public static string[] GetAllBudgetTimeCodes()
        {
            CategoryTotalsRange[] anValues = GetAllBudgetTimeValues();
            string[] asCodes = new string[anValues.Length];

            for (int i = 0; i < anValues.Length; i++) {
                asCodes[i] = ToCode(anValues[i]);
            }

            return asCodes;
        }

        public static string[] GetAllBudgetTimeDescriptions()
        {
            CategoryTotalsRange[] anValues = GetAllBudgetTimeValues();
            string[] asDescrs = new string[anValues.Length];

            for (int i = 0; i < anValues.Length; i++) {
                asDescrs[i] = GetBudgetTimeDescription(anValues[i]);
            }

            return asDescrs;
        }
    }
}
