/*
 * Lets the user change the settings behind category totals: whether uncategorised entries count,
 * and the day and month a totals period starts. OnFormFillIn loads the shared
 * CategoryTotalsSettings into the controls. OnFormReadOut writes them back and asks ViewTotals to
 * recompute, but only when at least one value changed.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Galvira.Banking {
    class TotalsSettingsFragment : Galvira.Forms.FormPanelImpl {

        //
        // Members
        //

        private ViewTotals m_aViewTotals;
        private Galvira.FinModel.CategoryTotalsSettings m_aTotalsSettings;
        private Galvira.Forms.FormCheckBoxComponent m_aIncludeNullCategoryCheckbox;
        private Galvira.Forms.FormSelectorComponent m_aDayInMonthSpinner;
        private Galvira.Forms.FormSelectorComponent m_aMonthInYearSpinner;

        //
        // Constructor
        //

        public TotalsSettingsFragment(ViewTotals aViewTotals,
                                      Galvira.FinModel.CategoryTotalsSettings aTotalsSettings) {
            m_aViewTotals = aViewTotals;
            m_aTotalsSettings = aTotalsSettings;
        }

        //
        // Overrides
        //

        protected override void OnFormCreate() {
            FormAddText(Resource.String.title_totals_settings, 18, 8);
            FormAddLabel(Resource.String.totals_include_uncategorized_label, 8);
            m_aIncludeNullCategoryCheckbox = FormAddCheckBox(Resource.String.totals_include_uncategorized);
            FormAddText(Resource.String.totals_period, 18, 8);
            FormAddLabel(Resource.String.totals_start_day_in_month_label, 8);
            // Index 0 is the every-day entry and indices 1 to 31 are day numbers, so the spinner
            // index equals StartDay: day 15 is index 15, and 0 selects every day.
            string[] vStrings = new string[32];
            vStrings[0] = GetString(Resource.String.totals_every_day);
            for (int n = 1; n < 32; n++) {
                vStrings[n] = n.ToString();
            }
            m_aDayInMonthSpinner = FormAddSpinner(vStrings);
            m_aDayInMonthSpinner.Mandatory = true;
            FormAddLabel(Resource.String.totals_start_month_in_year_label, 8);
            m_aMonthInYearSpinner = FormAddSpinner(Resource.Array.MonthsOfYear);
            m_aMonthInYearSpinner.Mandatory = true;
        }

        protected override void OnFormFillIn(object aObject) {
            // The checkbox asks whether to include, while the setting stores whether to exclude,
            // so the value is inverted in both directions.
            m_aIncludeNullCategoryCheckbox.Checked = !m_aTotalsSettings.ExcludeNullCategory;
            m_aDayInMonthSpinner.SelectedIndex = m_aTotalsSettings.StartDay;
            // StartMonth counts from 1 and the spinner from 0: month 3 is index 2, and read-out
            // adds the 1 back.
            m_aMonthInYearSpinner.SelectedIndex = m_aTotalsSettings.StartMonth - 1;
        }

        protected override void OnFormReadOut(object aObject) {
            bool fExcludeNullCategory = !m_aIncludeNullCategoryCheckbox.Checked;
            int nStartDay = m_aDayInMonthSpinner.SelectedIndex;
            int nStartMonth = m_aMonthInYearSpinner.SelectedIndex + 1;
            // Nothing is written and no recompute runs when all three values are unchanged.
            if ((m_aTotalsSettings.ExcludeNullCategory != fExcludeNullCategory) ||
                (m_aTotalsSettings.StartDay != nStartDay) ||
                (m_aTotalsSettings.StartMonth != nStartMonth)) {
                m_aTotalsSettings.ExcludeNullCategory = fExcludeNullCategory;
                m_aTotalsSettings.StartDay = nStartDay;
                m_aTotalsSettings.StartMonth = nStartMonth;
                m_aViewTotals.RecomputeTotals();
            }
        }

    }
}
