/*
 * Shows category totals for a selected period as a scrollable monthly bar chart above a list. In
 * Home mode the list holds buttons that switch to Budget, Income or Expense mode, and those lists
 * can be drilled into by category down to single payments. Account changes recalculate the totals
 * and then redraw, while changes raised by the totals view only redraw. Each redraw builds a new
 * chart, renderer and list adapter from the current selection. Tapping the chart relies on the
 * touch event firing before the click, so the stored X position picks the column. Back unwinds
 * category levels first, then returns to Home mode.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Service.Voice;
using Android.Views;
using Android.Widget;
using Galvira.BankingViews;
using Galvira.BankingForms;
using Galvira.BotBanking.ListAdapters;
using Galvira.FinModel;
using Galvira.Charting;
using Galvira.Forms;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;
using ViewTotalsHomeListAdapter = Galvira.BotBanking.ListAdapters.ViewTotalsHomeListAdapter;
using ViewTotalsListAdapter = Galvira.BotBanking.ListAdapters.ViewTotalsListAdapter;
using ViewTotalsMode = Galvira.BotBanking.ListAdapters.ViewTotalsMode;

namespace Galvira.BotBanking.Views
{
    public class ViewTotalsFragment : ViewBaseFragment
    {
        /// <summary>
        /// Item id for the accounts menu entry, matched again in OnBankingMenuItemClick.
        /// </summary>
        private const int MENUID_ACCTS = 101;

        /// <summary>
        /// Held so the Changed handler can be removed in OnBankingDestroyView; its changes trigger
        /// a full recalculation.
        /// </summary>
        private Accts m_vAccts;
        /// <summary>
        /// Owns the computed totals and the current period selection; returned as this fragment's
        /// model view and disposed on destroy.
        /// </summary>
        private CategoryTotalsView m_aTotalsView;
        /// <summary>
        /// Category currently drilled into in Budget, Income or Expense mode; null at the top
        /// level. _NavigateUp moves it to its parent.
        /// </summary>
        private Category m_aParentCategory;
        private HorizontalScrollView m_aChartScrollView;
        private CategoryTotalsChart m_aChart;
        private ChartView m_aChartView;
        /// <summary>
        /// X of the last touch on the chart, stored by ChartView_Touch because ChartView_Click gets
        /// no coordinates.
        /// </summary>
        private float m_nTouchX;
        /// <summary>
        /// Replaced on every _Refresh: a ViewTotalsHomeListAdapter in Home mode, otherwise a
        /// ViewTotalsListAdapter, which OnBankingListViewItemClick casts to.
        /// </summary>
        private BaseAdapter m_aListAdapter;
        private ImageButton m_aLeftButton;
        private Button m_aRangeButton;
        private ImageButton m_aRightButton;
        private bool m_fPaymtChanged;
        /// <summary>
        /// Created on the first range-button tap and reused afterwards with an updated date.
        /// </summary>
        private DatePickerDialog m_aDatePicker;
        /// <summary>
        /// True while the picker is open; DatePickerDialog_DateSet acts only when set, and destroy
        /// hides the dialog only then.
        /// </summary>
        private bool m_fDatePickerShow;
        /// <summary>
        /// Selects which list _Refresh builds; reset to Home each time the view is created.
        /// </summary>
        private ViewTotalsMode m_nMode;

        //--------------------------------------------------------------------------
        public ViewTotalsFragment() : base(Resource.Layout.viewtotals_fragment)
        {
        }

        //--------------------------------------------------------------------------
        protected override IModelObjectView OnBankingCreateView(View aFragmentView, Bundle aSavedInstanceState)
        {
            m_vAccts = ModelSession.Singleton.Model.Accts;
            m_vAccts.Changed += Accts_Changed;

            // The totals view must exist before _UpdateTotals below, which calls Calculate on it.
            m_aTotalsView = new CategoryTotalsView(ModelSession.Singleton.Model);
            m_aTotalsView.Changed += TotalsView_Changed;

            AddMenuItem(GetString(Resource.String.viewtotals_acctsmenuitem), MENUID_ACCTS, 0);

            m_aLeftButton = aFragmentView.FindViewById<ImageButton>(Resource.Id.viewtotals_leftbutton);
            m_aRangeButton = aFragmentView.FindViewById<Button>(Resource.Id.viewtotals_rangebutton);
            m_aRightButton = aFragmentView.FindViewById<ImageButton>(Resource.Id.viewtotals_rightbutton);
            m_aLeftButton.Click += LeftButton_Click;
            m_aRangeButton.Click += RangeButton_Click;
            m_aRightButton.Click += RightButton_Click;

            m_aChartScrollView = aFragmentView.FindViewById<HorizontalScrollView>(Resource.Id.viewtotals_chartscrollview);
            m_aChartView = aFragmentView.FindViewById<ChartView>(Resource.Id.viewtotals_chart);
            // A tap raises Touch before Click, so ChartView_Touch has already stored the X that
            // ChartView_Click uses.
            m_aChartView.Touch += ChartView_Touch;
            m_aChartView.Click += ChartView_Click;

            // Runs last because _Refresh reads the buttons, chart view and scroll view found
            // above.
            m_nMode = ViewTotalsMode.Home;
            _UpdateTotals();

            return m_aTotalsView;
        }

        //--------------------------------------------------------------------------
        protected override void OnBankingDestroyView()
        {
            if (m_vAccts != null)
            {
                m_vAccts.Changed -= Accts_Changed;
                m_vAccts = null;
            }

            if (m_aTotalsView != null)
            {
                m_aTotalsView.Changed -= TotalsView_Changed;

                m_aTotalsView.Dispose();
                m_aTotalsView = null;
            }

            // The dialog is dropped, so the next _SelectDate builds a fresh one with the Activity
            // current at that time.
            if (m_fDatePickerShow)
            {
                m_aDatePicker.Hide();
                m_aDatePicker = null;
                m_fDatePickerShow = false;
            }

            if (m_aChartView != null)
            {
                m_aChartView.Touch -= ChartView_Touch;
                m_aChartView.Click -= ChartView_Click;
                m_aChartView = null;
            }

            // No null checks here; these buttons are set unconditionally in OnBankingCreateView.
            m_aLeftButton.Click -= LeftButton_Click;
            m_aRangeButton.Click -= RangeButton_Click;
            m_aRightButton.Click -= RightButton_Click;

            m_aParentCategory = null;
            m_aListAdapter = null;
      }

        //--------------------------------------------------
        protected override bool OnBankingBackPressed()
        {
            // Back first climbs the category tree or leaves a non-Home mode; only at Home with no
            // parent category does the base class handle it.
            return _NavigateUp() || base.OnBankingBackPressed();
        }

        //--------------------------------------------------------------------------
        protected override bool OnBankingMenuItemClick(int nItemID)
        {
            // Any other id returns false, reporting the click as not handled here.
            if (nItemID == MENUID_ACCTS)
            {
                _SelectAccts();
                return true;
            }

            return false;
        }

        //--------------------------------------------------------------------------
        protected override void OnBankingListViewItemClick(int nPosition)
        {
            if (m_nMode == ViewTotalsMode.Home)
            {
                // The row's view type tells which button was tapped; other row types keep the mode
                // but still refresh.
                switch (m_aListAdapter.GetItemViewType(nPosition))
                {
                    case (int)ViewTotalsHomeItemType.BudgetButton: m_nMode = ViewTotalsMode.Budget; break;
                    case (int)ViewTotalsHomeItemType.IncomeButton: m_nMode = ViewTotalsMode.Income; break;
                    case (int)ViewTotalsHomeItemType.ExpenseButton: m_nMode = ViewTotalsMode.Expense; break;
                }

                _Refresh();
                return;
            }

            // Outside Home mode _Refresh always installs a ViewTotalsListAdapter, so this cast
            // matches the adapter.
            ViewTotalsListAdapter aAdapter = (ViewTotalsListAdapter)m_aListAdapter;
            CategoryTotalsItemType nItemType = (CategoryTotalsItemType)m_aListAdapter.GetItemViewType(nPosition);

            switch (nItemType)
            {
                // The list's own home row behaves like the back key.
                case CategoryTotalsItemType.HomeButton:
                {
                    _NavigateUp();
                    break;
                }

                case CategoryTotalsItemType.IncomeCategory:     // the model's ExpenseCategory too
                {
                    // A tapped category becomes the parent, so _Refresh asks for list items under
                    // its full name; a null category leaves the view unchanged.
                    Category aCategory = aAdapter.GetCategory(nPosition);

                    if (aCategory != null)
                    {
                        m_aParentCategory = aCategory;
                        _Refresh();
                    }

                    break;
                }

                case CategoryTotalsItemType.Paymt:
                {
                    Paymt aPaymt = aAdapter.GetPaymt(nPosition);
                    if (aPaymt != null)
                    {
                        // Opens the payment through the payments object of the hosting activity.
                        Payments.ShowPaymt(aPaymt);
                    }

                    break;
                }
            }
        }

        //--------------------------------------------------
        protected override ModelObject OnBankingGetObjectAt(int nPosition)
        {
            // Rows here are buttons, categories or payments built from totals, so no model object
            // is reported for a position.
            return null;
        }

        //--------------------------------------------------
        //  Event Handlers
        //--------------------------------------------------

        //--------------------------------------------------------------------------
        private void Accts_Changed(object sender, EventArgs e)
        {
            // Account changes alter the totals themselves, so they are recalculated rather than
            // only redrawn.
            _UpdateTotals();
        }

        //--------------------------------------------------------------------------
        private void TotalsView_Changed(object sender, EventArgs e)
        {
            // Only redraws from the already computed totals and selection.
            _Refresh();
        }

        //--------------------------------------------------------------------------
        private void LeftButton_Click(object sender, EventArgs e)
        {
            // The button is visible only when HasPrev was true at the last _Refresh.
            m_aTotalsView.Prev();
        }

        //--------------------------------------------------------------------------
        private void RangeButton_Click(object sender, EventArgs e)
        {
            _SelectDate();
        }

        //--------------------------------------------------------------------------
        private void RightButton_Click(object sender, EventArgs e)
        {
            // The button is visible only when HasNext was true at the last _Refresh.
            m_aTotalsView.Next();
        }

        //--------------------------------------------------------------------------
        private void DatePickerDialog_DateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            // A DateSet arriving after the picker was cleared on destroy is ignored.
            if (m_fDatePickerShow)
            {
                m_aTotalsView.GoToDate(e.Date);
                m_fDatePickerShow = false;
            }
        }

        //--------------------------------------------------------------------------
        private void ChartView_Touch(object sender, View.TouchEventArgs e)
        {
            m_nTouchX = e.Event.GetX();
            // Leaving the event unhandled lets the chart view go on to raise its Click.
            e.Handled = false;
        }

        //--------------------------------------------------------------------------
        private void ChartView_Click(object aSender, EventArgs aEvent)
        {
            var aChartBarsRenderer = m_aChartView.Renderer as ChartBarRenderer;
            var aRect = m_aChartView.GetChartRect();

            // Maps the stored touch X to a chart column; when that column yields no month totals,
            // the selection stays as it is.
            int nColumnIndex = aChartBarsRenderer.ComputeColumnIndex(aRect, m_nTouchX);
            var aTotalsByExpense = m_aChart.GetMonthTotals(nColumnIndex);

            if (aTotalsByExpense != null)
            {
                m_aTotalsView.GoToDate(aTotalsByExpense.StartDate);
            }
        }

        //--------------------------------------------------
        //  Private Methods
        //--------------------------------------------------

        //--------------------------------------------------------------------------
        private void _SelectDate()
        {
            CategoryTotalsSelection aSelection = m_aTotalsView.CurrentSelection;
            // Picker starts at the selection's start date, or today when nothing is selected.
            DateTime aDate = (aSelection != null) ? aSelection.StartDate : DateTime.Today;

            if (m_aDatePicker == null)
            {
                // Android's date picker counts months from zero, so month 3 is passed as 2.
                m_aDatePicker = new DatePickerDialog(Activity, DatePickerDialog_DateSet, aDate.Year, aDate.Month - 1, aDate.Day);
            }
            else
            {
                m_aDatePicker.UpdateDate(aDate.Year, aDate.Month - 1, aDate.Day);
            }

            m_fDatePickerShow = true;
            m_aDatePicker.Show();
        }

        //--------------------------------------------------
        private bool _NavigateUp()
        {
            // Unwinding order: category parent first, then mode back to Home, then false so the
            // caller can handle back itself.
            if (m_aParentCategory == null)
            {
                if (m_nMode != ViewTotalsMode.Home)
                {
                    m_nMode = ViewTotalsMode.Home;
                    _Refresh();
                    return true;
                }

                return false;
            }

            m_aParentCategory = m_aParentCategory.GetParentCategory();

            if (m_fPaymtChanged)
            {
                m_fPaymtChanged = false;
                _UpdateTotals();
            }
            else
            {
                _Refresh();
            }

            return true;
        }

        //--------------------------------------------------------------------------
        private void _UpdateTotals()
        {
            // Recalculates before redrawing; in Home mode a second scroll to the selection is
            // posted 10 ms later, on top of the one _Refresh already does.
            m_aTotalsView.Calculate();
            _Refresh();

            if (m_nMode == ViewTotalsMode.Home)
            {
                m_aChartScrollView.PostDelayed(new Action(_ScrollToCurrentSelection), 10);
            }
        }

        //--------------------------------------------------------------------------
        private void _Refresh()
        {
            CategoryTotalsSelection aSelection = m_aTotalsView.CurrentSelection;

            // With no selection the arrows hide, the range text clears and the default title
            // shows, while the chart and list keep their previous contents.
            if (aSelection == null)
            {
                m_aLeftButton.Visibility = ViewStates.Invisible;
                m_aRightButton.Visibility = ViewStates.Invisible;

                m_aRangeButton.Text = null;
                SetTitle(ViewName.GetViewDisplayName(ViewID.TotalsView));
                return;
            }

            m_aLeftButton.Visibility = m_aTotalsView.HasPrev ? ViewStates.Visible : ViewStates.Invisible;
            m_aRightButton.Visibility = m_aTotalsView.HasNext ? ViewStates.Visible : ViewStates.Invisible;

            // The chart and its renderer are rebuilt from all monthly totals on every refresh,
            // even in modes where the scroll view is hidden.
            var aBanking = new BankingChartsImpl(Activity);
            var aBarCharts = m_aTotalsView.GetAllMonthlyTotals();
            var aSelectionByMonth = m_aTotalsView.CurrentSelection;
            m_aChart = aBanking.CreateCategoryTotalsChart(aBarCharts, aSelectionByMonth);
            m_aChartView.Renderer = new ChartBarRenderer(m_aChart);

            m_aRangeButton.Text = aSelection.Title;

            // Parent full name filters the Budget, Income and Expense lists; null when no category
            // is drilled into.
            String sParentFullName = (m_aParentCategory != null) ? m_aParentCategory.FullName : null;

            switch (m_nMode)
            {
                case ViewTotalsMode.Home:
                {
                    m_aChartScrollView.Visibility = ViewStates.Visible;
                    _ScrollToCurrentSelection();

                    m_aListAdapter = new ViewTotalsHomeListAdapter(m_aTotalsView, aSelection);
                    SetTitle(ViewName.GetViewDisplayName(ViewID.TotalsView));
                    break;
                }

                case ViewTotalsMode.Budget:
                {
                    m_aChartScrollView.Visibility = ViewStates.Gone;
                    m_aListAdapter = new ViewTotalsListAdapter(m_aTotalsView, aSelection.GetBudgetListItems(sParentFullName), CategoryIconSource, m_nMode);
                    SetTitle(GetString(Resource.String.viewtotals_titlebudget));
                    break;
                }

                case ViewTotalsMode.Income:
                {
                    m_aChartScrollView.Visibility = ViewStates.Gone;
                    m_aListAdapter = new ViewTotalsListAdapter(m_aTotalsView, aSelection.GetIncomeListItems(sParentFullName), CategoryIconSource, m_nMode);
                    SetTitle(GetString(Resource.String.viewtotals_titleincome));
                    break;
                }

                case ViewTotalsMode.Expense:
                {
                    m_aChartScrollView.Visibility = ViewStates.Gone;
                    m_aListAdapter = new ViewTotalsListAdapter(m_aTotalsView, aSelection.GetExpenseListItems(sParentFullName), CategoryIconSource, m_nMode);
                    SetTitle(GetString(Resource.String.viewtotals_titleexpense));
                    break;
                }
            }

            // Installs the adapter just built for the current mode.
            ListView.Adapter = m_aListAdapter;
        }

        //--------------------------------------------------
        private void _ScrollToCurrentSelection()
        {
            // Does nothing when no chart column is selected (negative index) or the chart view was
            // cleared on destroy before a posted call ran.
            if (m_aChartScrollView != null && m_aChart != null && m_aChart.FirstColumnSelected >= 0 && m_aChartView != null)
            {
                //  Scroll to the current month, if it's not already in view.
                var aChartBarsRenderer = m_aChartView.Renderer as ChartBarRenderer;
                var aRect = m_aChartView.GetChartRect();
                var aFirstRect = aChartBarsRenderer.ComputeColumnRect(aRect, m_aChart.FirstColumnSelected);
                var aLastRect = aChartBarsRenderer.ComputeColumnRect(aRect, m_aChart.LastColumnSelected);

                // Scrolls only when the selected columns extend past the visible window from
                // ScrollX to ScrollX plus Width; with ScrollX 0, Width 500 and a last column
                // ending at 620, it scrolls so the first selected column starts the view, less the
                // chart's left padding.
                if (aFirstRect.Left < m_aChartScrollView.ScrollX || aLastRect.Right > m_aChartScrollView.ScrollX + m_aChartScrollView.Width)
                {
                    m_aChartScrollView.ScrollTo((int)aFirstRect.Left - m_aChartView.PaddingLeft, 0);
                }
            }
        }

        //-------------------------------------------------
        //  Account Selection
        //-------------------------------------------------

        //--------------------------------------------------------------------------
        private void _SelectAccts()
        {
            //  Create the popup UI.
            var aPanel = new CategoryAcctSelectionPanel(m_aTotalsView.Model);
            // Shows the account selection panel for the totals view's model as an OK/Cancel form
            // through the payments object.
            MainActivity.Payments.ShowForm(aPanel, null, FormMode.OkCancel);
        }
    }
}
