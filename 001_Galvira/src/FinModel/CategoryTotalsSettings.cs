namespace Galvira.FinModel
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Category totals settings, corresponding to the values in section
    /// "CategoryTotals" of ModelSettings.
    /// </summary>
    public class CategoryTotalsSettings
    {
        internal CategoryTotalsSettings(ModelSettings aSettings)
        {
            m_aSettings = aSettings;
            // The stored integer is cast to the enum without a range check. The default, Month,
            // applies only when the key is missing.
            m_nRange = (CategoryTotalsRange)m_aSettings.GetIntValue(RANGEKEY,(int)CategoryTotalsRange.Month);
            m_fExcludeOpenPaymts = m_aSettings.GetBoolValue(EXCLUDENULLKEY,false);
            // The default of 1 makes months start on the first of the month. Salary detection is
            // used only when 0 has been stored explicitly.
            m_nStartDay = m_aSettings.GetIntValue(STARTDAYKEY,1);
            m_nStartMonth = m_aSettings.GetIntValue(STARTMONTHKEY,1);
        }

        /// <summary>
        /// Iterate all accounts that are considered for category totals. Currently,
        /// the exact definition is that statements were downloaded for an account
        /// and the ExcludeFromTotals flag is not set.
        /// </summary>
        /// <param name="aModel">The model whose accounts are iterated.</param>
        /// <returns>The considered accounts.</returns>
        public static IEnumerable<Acct> GetAccts(Model aModel)
        {
            foreach (Acct aAcct in aModel.Accts) {
                if (aAcct.Stmt == null) continue;
                // Only ExcludeFromTotals is tested here, so accounts flagged solely with
                // ExcludeFromCategoryTotals are still yielded.
                if ((aAcct.Flags & AcctFlags.ExcludeFromTotals) == AcctFlags.ExcludeFromTotals) continue;
                yield return aAcct;
            }
        }

        /// <summary>
        /// Get or set the time range for category totals.
        /// </summary>
        public CategoryTotalsRange Range {
            get { return m_nRange; }
            set {
                    // A write happens only on a real change, which avoids rewriting the stored
                    // settings when the same value is assigned. The other setters follow the same
                    // rule.
                    if (m_nRange != value) {
                        m_aSettings.SetIntValue(RANGEKEY,(int)value);
                        m_nRange = value;
                    }
                }
        }

        /// <summary>
        /// Get or set the flag whether open payments (temporaries with unknown target category)
        /// are ignored for category totals.
        /// </summary>
        public bool ExcludeNullCategory {
            get { return m_fExcludeOpenPaymts; }
            set {
                    if (m_fExcludeOpenPaymts != value) {
                        m_aSettings.SetBoolValue(EXCLUDENULLKEY,value);
                        m_fExcludeOpenPaymts = value;
                    }
                }
        }

        /// <summary>
        /// Get or set a start day to use for month start computations.
        /// If this day is not valid for a month, the closest valid date
        /// to the specified range is used. If zero, salary transfers
        /// define the month start. If no salary transfer can be found for
        /// a month, the reference date itself is used.
        /// </summary>
        public int StartDay {
            get { return m_nStartDay; }
            set {
                    if (value != m_nStartDay) {
                        m_aSettings.SetIntValue(STARTDAYKEY,value);
                        m_nStartDay = value;
                    }
                }
        }

        /// <summary>
        /// Get or set the start month for year totals.
        /// </summary>
        public int StartMonth {
            get { return m_nStartMonth; }
            // The value is stored unchecked. The year and quarter computations expect 1 to 12.
            set {
                    if (value != m_nStartMonth) {
                        m_aSettings.SetIntValue(STARTMONTHKEY,value);
                        m_nStartMonth = value;
                    }
                }
        }

        private const string RANGEKEY = "CategoryTotals_Range";
        private const string EXCLUDENULLKEY = "CategoryTotals_ExcludeOpenPaymts";
        private const string STARTDAYKEY = "CategoryTotals_StartDay";
        private const string STARTMONTHKEY = "CategoryTotals_StartMonth";

        private ModelSettings m_aSettings;
        private CategoryTotalsRange m_nRange;
        private bool m_fExcludeOpenPaymts;
        private int m_nStartDay;
        private int m_nStartMonth;
    }
}
