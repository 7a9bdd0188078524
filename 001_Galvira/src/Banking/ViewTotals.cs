using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Telephony;

using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Forms;
using Thread = System.Threading.Thread;

namespace Galvira.Banking {
   /// <summary>
   /// The VIEWTOTALS view displays the totals for a range of dates (week, month, etc.),
   /// with a date picker to choose the period being shown, and left and
   /// right arrows to navigate backwards and forwards through the periods of the range.
   /// 
   /// The view has several modes:
   ///   - The HOME mode shows summary totals for categories and subcategories.
   ///   - The BUDGET mode shows the BudgetTotals for the selected category.
   ///   - The INCOME mode shows the IncomeTotals for the selected category.
   ///   - The EXPENSE mode shows the ExpenseTotals for the selected category.
   ///   - The subcategory modes show payment detail (PaymtListAdapter).
   /// </summary>
   #pragma warning disable 0414
   
   internal sealed class ViewTotals : ViewBase {
      private enum Mode {
         Home,           // The HOME mode shows summary totals for categories and subcategories.
         Budget,         // The BudgetTotals mode shows the totals for the selected category.
         Income,         // The INCOME mode shows the IncomeTotals for the selected category.
         Expense,        // The EXPENSE mode shows the ExpenseTotals for the selected category.
         BudgetPaymts,   // The subcategory modes use the paymt detail list adapter.
         IncomePaymts,
         ExpensePaymts,
      }

      private Model m_aModel;                         // Parent data model Model.
      private Category m_aParentCategory;             // The parent expense or income category, or null for none.
      private CategoryTotals m_aTotals;               // Current category totals being displayed.
      private ViewTotalsHomeListAdapter m_aHomeAdapter; // Note three variations on category totals list item view types.
      private ViewTotalsBudgetListAdapter m_aBudgetAdapter;
      private ViewTotalsIncomeListAdapter m_aIncomeAdapter;
      private ViewTotalsExpenseListAdapter m_aExpenseAdapter;
      private PaymtListAdapter m_aPaymtAdapter;
      private ImageButton m_aLeftButton, m_aRightButton, m_aUpButton,
                          m_aRangeButton, m_aDateButton, m_aAcctsButton,
                          m_aSettingsButton;
      private TextView m_aRangeTextView;              // This lists the current range.
      private bool m_fPaymtChanged;                   // When true, category totals must be recomputed when going back.
      private ProgressDialog m_aProgressDialog;       // Alert used while calculating totals, or null for none.
      private DatePickerDialog m_aDatePicker;         // Date picking dialog.
      private bool m_fDatePickerShow;                 // When true, show the date picker dialog once.
      private Mode m_nMode;                           // Current input mode.
      private Dictionary<DateTime, CategoryTotals> m_aCache; // Cache of computed totals.
               
      /// <summary>
      /// Create a new ViewTotals view.
      /// </summary>
      internal ViewTotals(MainActivity aMainActivity) : base(aMainActivity, ViewID.Totals, Resource.Layout.totals) {
         m_aModel = aMainActivity.Model;
         m_nMode = Mode.Home;
         m_fDatePickerShow = false;
      }

      /// <summary>
      /// Called when the view should be setup after it has been enabled, but
      /// before it is being displayed.
      /// </summary>
      protected override void OnSetup(Acct aAcct, ViewGroup aViewLayout) {
         // Find controls.
         m_aLeftButton = aViewLayout.FindViewById<ImageButton>(Resource.Id.totals_left);
         m_aRangeTextView = aViewLayout.FindViewById<TextView>(Resource.Id.totals_range);
         m_aRightButton = aViewLayout.FindViewById<ImageButton>(Resource.Id.totals_right);
         m_aUpButton = aViewLayout.FindViewById<ImageButton>(Resource.Id.totals_up);
         m_aRangeButton = aViewLayout.FindViewById<ImageButton>(Resource.Id.totals_range_button);
         m_aDateButton = aViewLayout.FindViewById<ImageButton>(Resource.Id.totals_date_button);
         m_aAcctsButton = aViewLayout.FindViewById<ImageButton>(Resource.Id.totals_accts_button);
         m_aSettingsButton = aViewLayout.FindViewById<ImageButton>(Resource.Id.totals_settings_button);

         // Assign event handlers.
         m_aLeftButton.Click += LeftButton_Click;
         m_aRightButton.Click += RightButton_Click;
         m_aUpButton.Click += UpButton_Click;
         m_aRangeButton.Click += RangeButton_Click;
         m_aDateButton.Click += DateButton_Click;
         m_aAcctsButton.Click += AcctsButton_Click;
         m_aSettingsButton.Click += SettingsButton_Click;

         // Initialize the current totals object.
         m_aTotals = CategoryTotals.CreateInitialCategoryTotals(m_aModel);

         // Compute the totals.
         RecomputeTotals();
      }

      /// <summary>
      /// Respond to a click on the Left button.
      /// </summary>
      private void LeftButton_Click(object sender, EventArgs e) {
         CategoryTotals aTotals = m_aTotals.GetPreviousTotals();
         if (aTotals != null) {
            _ComputeTotals(aTotals);
         }
      }

      /// <summary>
      /// Respond to a click on the Right button.
      /// </summary>
      private void RightButton_Click(object sender, EventArgs e) {
         CategoryTotals aTotals = m_aTotals.GetNextTotals();
         if (aTotals != null) {
            _ComputeTotals(aTotals);
         }
      }

      /// <summary>
      /// Respond to a click on the Up button.
      /// </summary>
      private void UpButton_Click(object sender, EventArgs e) {
         _NavigateUp();
      }

      /// <summary>
      /// Called to change the current category totals range.
      /// </summary>
      private void RangeButton_Click(object sender, EventArgs e) {
         BotDialogs.Choose(MainActivity, Resource.String.totals_choose_range,
                           Resource.Array.totals_ranges, (object aSender, DialogClickEventArgs aClick) => {
            // The range list offers its items starting at range value 2, so the tapped index is
            // shifted by two. For example, the first item (Which 0) becomes (CategoryTotalsRange)2
            // and the third becomes 4.
            CategoryTotals aTotals = CategoryTotals.CreateRangeCategoryTotals(m_aModel, (CategoryTotalsRange)(aClick.Which + 2));
            // The cache is keyed only by start date. Totals of a different range that begin on the
            // same date would otherwise be returned from the cache.
            m_aCache = null;   // Discard cached category totals.
            _ComputeTotals(aTotals);
         });
      }

      /// <summary>
      /// Handle a click on the Date button.
      /// </summary>
      private void DateButton_Click(object sender, EventArgs e) {
         DateTime aDate = m_aTotals.StartDate;
         if (m_aDatePicker == null) {
            // The dialog is created once and reused. DatePickerDialog counts months from zero, so
            // March (Month 3) is passed as 2.
            m_aDatePicker = new DatePickerDialog(MainActivity, DatePickerDialog_DateSet,
                                                aDate.Year, aDate.Month - 1, aDate.Day);
         } else {
            m_aDatePicker.UpdateDate(aDate.Year, aDate.Month - 1, aDate.Day);
         }

         // The DateSet handler acts only while this flag is set and then clears it, so one Show
         // leads to at most one recomputation.
         m_fDatePickerShow = true;
         m_aDatePicker.Show();
      }

      /// <summary>
      /// Handle an event when a date is chosen by the date picker.
      /// </summary>
      private void DatePickerDialog_DateSet(object sender, DatePickerDialog.DateSetEventArgs e) {
         if (m_fDatePickerShow) {
            // The picked date anchors a new totals object for the range already shown. The cache
            // is kept, so a period already computed for this range is reused.
            CategoryTotals aTotals = new CategoryTotals(m_aModel, m_aTotals.Range, e.Date, 0);
            _ComputeTotals(aTotals);
            m_fDatePickerShow = false;
         }
      }

      /// <summary>
      /// Respond to a click on the Accounts button.
      /// </summary>
      private void AcctsButton_Click(object aSender, EventArgs aEventArgs) {
         AlertDialog.Builder aBuilder = BotDialogs.CreateAlert(MainActivity, Resource.String.totals_accts);

         // Create multi-choice list of accounts.
         List<Acct> vListAccts = new List<Acct>(CategoryTotalsSettings.GetAccts(m_aModel));
         int nCount = vListAccts.Count;

         string[] vsNames = new string[nCount];
         bool[] vfAccts = new bool[nCount];
         for (int iAcct = 0; iAcct < nCount; ++iAcct) {
            Acct aAcct = vListAccts[iAcct];

            vsNames[iAcct] = aAcct.AcctDisplayName;
            vfAccts[iAcct] = (aAcct.Flags & AcctFlags.ExcludeFromCategoryTotals) == 0;
         }

         // The lambda writes into the captured vfAccts array. Nothing reaches the model until the
         // dialog is dismissed.
         aBuilder.SetMultiChoiceItems(vsNames, vfAccts, (object sender, DialogMultiChoiceClickEventArgs e) => {
            // Update checked accounts as user taps items.
            vfAccts[e.Which] = e.IsChecked;
         });

         AlertDialog aDialog = aBuilder.Create();
         aDialog.SetCanceledOnTouchOutside(true);
         aDialog.SetButton(GetString(Resource.String.OK),
                  (sender, args) => aDialog.Dismiss());
         // Changes are applied on any dismissal, whether by OK, Back or a touch outside, so there
         // is no way to cancel the edits.
         aDialog.DismissEvent += (sender, args) => {
            // Flag changes are grouped in one update of the account list.
            m_aModel.Accts.BeginUpdate();
            
            for (int iAcct = 0; iAcct < nCount; ++iAcct) {
               Acct aAcct = vListAccts[iAcct];
               if (vfAccts[iAcct]) {
                  aAcct.Flags &= ~AcctFlags.ExcludeFromCategoryTotals;
               } else {
                  aAcct.Flags |= AcctFlags.ExcludeFromCategoryTotals;
               }
            }
            
            // IsDirty is read before EndUpdate so the check reflects changes made in this batch.
            // Totals are recomputed only when some flag changed.
            bool fDirty = m_aModel.Accts.IsDirty;
            m_aModel.Accts.EndUpdate();

            if (fDirty) {
               RecomputeTotals();
            }
         };
         aDialog.Show();
      }
      
      /// <summary>
      /// Respond to a click on the Settings button.
      /// </summary>
      private void SettingsButton_Click(object sender, EventArgs e) {
         // Settings are edited in a separate form. This view is passed in so that form can reach
         // back to it.
         TotalsSettingsFragment aFragment = new TotalsSettingsFragment(this, m_aModel.TotalsSettings);
         MainActivity.ShowForm(FormID.TotalsSettings, aFragment, null, GetString(Resource.String.totals_title_settings),
                               FormMode.OkCancel, Resource.Layout.controls_cancel_ok);
      }

      /// <summary>
      /// Tear down the view before it is being disabled.
      /// </summary>
      protected override void OnTeardown() {
         // An open progress dialog is dismissed before teardown so it does not outlive the view.
         // It is cleared so the worker's UI callback skips it.
         if (m_aProgressDialog != null) {
            m_aProgressDialog.Dismiss();
            m_aProgressDialog = null;
         }

         // Handlers are detached so that the next OnSetup, which attaches them again, does not
         // fire them twice.
         m_aLeftButton.Click -= LeftButton_Click;
         m_aRightButton.Click -= RightButton_Click;
         m_aUpButton.Click -= UpButton_Click;
         m_aRangeButton.Click -= RangeButton_Click;
         m_aDateButton.Click -= DateButton_Click;
         m_aAcctsButton.Click -= AcctsButton_Click;
         m_aSettingsButton.Click -= SettingsButton_Click;
         
         m_aParentCategory = null;
         m_aTotals = null;
         m_aHomeAdapter = null;
         m_aBudgetAdapter = null;
         m_aIncomeAdapter = null;
         m_aExpenseAdapter = null;
         m_aPaymtAdapter = null;
         m_aDatePicker = null;
         m_aCache = null;
      }

      /// <summary>
      /// Refresh the view with updated contents.
      /// </summary>
      protected override void OnRefresh(bool fFullRefresh) {
         // The arrows are hidden when no adjacent period exists. Invisible rather than Gone keeps
         // the title from shifting.
         m_aLeftButton.Visibility = m_aTotals.GetPreviousTotals() != null ? ViewStates.Visible : ViewStates.Invisible;
         m_aRightButton.Visibility = m_aTotals.GetNextTotals() != null ? ViewStates.Visible : ViewStates.Invisible;
         m_aUpButton.Visibility = (m_nMode != Mode.Home) ? ViewStates.Visible : ViewStates.Invisible;
         m_aRangeTextView.Text = m_aTotals.Title;
         // The All range has no period to pick, so the date button is hidden.
         m_aDateButton.Visibility = (m_aTotals.Range != CategoryTotalsRange.All) ? ViewStates.Visible : ViewStates.Invisible;
         
         switch (m_nMode) {

         // First, show the primary category totals lists...
         case Mode.Home:
            // A full refresh binds a new adapter built on the current totals and parent category.
            // Otherwise the existing adapter only redraws.
            if (fFullRefresh || m_aHomeAdapter == null) {
               m_aHomeAdapter = new ViewTotalsHomeListAdapter(MainActivity, m_aTotals);
               SetListAdapter(m_aHomeAdapter, null);
               // The payment adapter is dropped so that the next payment mode builds a fresh list
               // for the category then chosen.
               m_aPaymtAdapter = null;
            } else {
               m_aHomeAdapter.NotifyDataSetChanged();
            }
            break;
         
         case Mode.Budget:
            if (fFullRefresh || m_aBudgetAdapter == null) {
               m_aBudgetAdapter = new ViewTotalsBudgetListAdapter(MainActivity, m_aTotals, m_aParentCategory);
               SetListAdapter(m_aBudgetAdapter, null);
               m_aPaymtAdapter = null;
            } else {
               m_aBudgetAdapter.NotifyDataSetChanged();
            }
            break;

         case Mode.Income:
            if (fFullRefresh || m_aIncomeAdapter == null) {
               m_aIncomeAdapter = new ViewTotalsIncomeListAdapter(MainActivity, m_aTotals, m_aParentCategory);
               SetListAdapter(m_aIncomeAdapter, null);
               m_aPaymtAdapter = null;
            } else {
               m_aIncomeAdapter.NotifyDataSetChanged();
            }            
            break;
            
         case Mode.Expense:
            if (fFullRefresh || m_aExpenseAdapter == null) {
               m_aExpenseAdapter = new ViewTotalsExpenseListAdapter(MainActivity, m_aTotals, m_aParentCategory);
               SetListAdapter(m_aExpenseAdapter, null);
               m_aPaymtAdapter = null;
            } else {
               m_aExpenseAdapter.NotifyDataSetChanged();
            }
            break;
         
         // Next, show the subcategory payment details...
         case Mode.BudgetPaymts:
         case Mode.IncomePaymts:
         case Mode.ExpensePaymts:
            // A full refresh builds a new payment list from the current totals. A partial refresh
            // keeps the old list.
            if (fFullRefresh || m_aPaymtAdapter == null) {
               m_aPaymtAdapter = _MakePaymtsAdapter();
               SetListAdapter(m_aPaymtAdapter, null);
            } else {
               // A partial refresh here means a payment may have been edited. Going up will then
               // recompute the totals instead of reusing stale ones.
               m_fPaymtChanged = true;
               m_aPaymtAdapter.NotifyDataSetChanged();
            }
            break;
         }
      }

      /// <summary>
      /// Retrieve the specified object from the current list.
      /// </summary>
      protected override ModelObject OnGetObject(int nPosition) {
         // The current category totals view doesn't support the normal "paste" operation.
         return null;
      }
      
      /// <summary>
      /// Respond to a click on an item in the list.
      /// </summary>
      protected override void OnListItemClick(int nPosition) {
         if (m_nMode == Mode.Home) {
            // In the home list, view types 1, 3 and 4 open budget, income and expense totals. Any
            // other row leaves the mode as is but still refreshes.
            int nViewType = m_aHomeAdapter.GetItemViewType(nPosition);
            switch (nViewType) {
            case 1:           // Budget totals.
               m_nMode = Mode.Budget;
               break;
            case 3:           // Income totals.
               m_nMode = Mode.Income;
               break;
            case 4:           // Expense totals.
               m_nMode = Mode.Expense;
               break;
            default:          // Ignore other items.
               break;
            }
            Refresh(true);
         } else if (m_nMode == Mode.Budget) {
            Category aCategory = m_aBudgetAdapter.GetCategory(nPosition);
            if (aCategory != null) {
               m_aParentCategory = aCategory;
               // A category with subcategories keeps the same mode and lists its children. Only a
               // leaf category opens its payments. The budget mode uses the expense subcategory
               // check.
               if (!m_aTotals.HasSubExpenseCategories(m_aParentCategory)) {
                  m_nMode = Mode.BudgetPaymts;
               }
            }
            Refresh(true);
         } else if (m_nMode == Mode.Income) {
            Category aCategory = m_aIncomeAdapter.GetCategory(nPosition);
            if (aCategory != null) {
               m_aParentCategory = aCategory;
               if (!m_aTotals.HasSubIncomeCategories(m_aParentCategory)) {
                  m_nMode = Mode.IncomePaymts;
               }
            }
            Refresh(true);
         } else if (m_nMode == Mode.Expense) {
            Category aCategory = m_aExpenseAdapter.GetCategory(nPosition);
            if (aCategory != null) {
               m_aParentCategory = aCategory;
               if (!m_aTotals.HasSubExpenseCategories(m_aParentCategory)) {
                  m_nMode = Mode.ExpensePaymts;
               }
            }
            Refresh(true);
         } else {
            // Show the clicked paymt.
            Paymt aPaymt = (Paymt)m_aPaymtAdapter.GetObjectAt(nPosition);
            MainActivity.ShowPaymt(aPaymt);
         }
      }
      
      /// <summary>
      /// Respond to a long click on an item in the list.
      /// </summary>
      protected override bool OnListItemLongClick(int nPosition) {
         // A long click opens payments directly, even for a category that has subcategories.
         if (m_nMode == Mode.Budget) {
            Category aCategory = m_aBudgetAdapter.GetCategory(nPosition);
            if (aCategory != null) {
               m_aParentCategory = aCategory;
               m_nMode = Mode.BudgetPaymts;
               Refresh(true);
               return true;
            }
         } else if (m_nMode == Mode.Income) {
            Category aCategory = m_aIncomeAdapter.GetCategory(nPosition);
            if (aCategory != null) {
               m_aParentCategory = aCategory;
               m_nMode = Mode.IncomePaymts;
               Refresh(true);
               return true;
            }
         } else if (m_nMode == Mode.Expense) {
            Category aCategory = m_aExpenseAdapter.GetCategory(nPosition);
            if (aCategory != null) {
               m_aParentCategory = aCategory;
               m_nMode = Mode.ExpensePaymts;
               Refresh(true);
               return true;
            }
         }
         
         // A long click is reported as not handled in home and payment modes, and on rows without
         // a category.
         return false;
      }

      /// <summary>
      /// Handle the Back button.
      /// </summary>
      protected override bool OnNavigateBack() {
         // Go back through view state if possible, otherwise let the default processing navigate back.
         if (_NavigateUp()) {
            return true;
         }
         return base.OnNavigateBack();
      }

      /// <summary>
      /// Rebuilds the totals for the current range and start date, discarding every cached period.
      /// Account or payment changes can affect all of them.
      /// </summary>
      public void RecomputeTotals() {
         CategoryTotals aTotals = new CategoryTotals(m_aModel, m_aTotals.Range, m_aTotals.StartDate, 0);
         m_aCache = null;   // Discard cached category totals.
         _ComputeTotals(aTotals);
      }

      /// <summary>
      /// Navigate to a previous state, by going "up" to implied selected parent categories.
      /// </summary>
      /// <returns>True unless there is no previous state.</returns>
      bool _NavigateUp() {
         // With no parent category, a non-home mode returns straight to home. Home itself has no
         // state to go back to.
         if (m_aParentCategory == null) {
            // At the top-level totals view, no further back state.
            if (m_nMode == Mode.Home) {
               return false;
            } else {
               m_nMode = Mode.Home;
               Refresh(true);
               return true;
            }
         } else {
            // Moving up one category level may reach null, which is the top of the current mode.
            // Payment modes fall back to their totals mode. Totals modes keep their mode and show
            // the parent's list.
            m_aParentCategory = m_aParentCategory.GetParentCategory();
            switch (m_nMode) {
            // Paymts mode to totals modes.
            case Mode.BudgetPaymts:    m_nMode = Mode.Budget;  break;
            case Mode.ExpensePaymts:   m_nMode = Mode.Expense; break;
            case Mode.IncomePaymts:    m_nMode = Mode.Income;  break;
            }
         }
         
         // If paymts have been changed, recompute the totals.
         if (m_fPaymtChanged) {
            m_fPaymtChanged = false;
            RecomputeTotals();
         } else {
            Refresh(true);
         }
         
         return true;  // Indicate back state.
      }

      /// <summary>
      /// Compute the specified totals object, and refresh once the totals are computed.
      /// </summary>
      private void _ComputeTotals(CategoryTotals aTotals) {
         // A cached period is shown at once, without a progress dialog or worker thread.
         CategoryTotals aCacheTotals = null;
         if (m_aCache != null) {
            if (m_aCache.TryGetValue(aTotals.StartDate, out aCacheTotals) && aCacheTotals != null) {
               m_aTotals = aCacheTotals;
               Refresh(true);
               return;
            }
         }
         
         // The progress dialog is indeterminate and cannot be cancelled. It stays until the
         // worker's callback dismisses it.
         m_aProgressDialog = ProgressDialog.Show(MainActivity, aTotals.Title,
                                                 GetString(Resource.String.Calculating), true, false);

         // Calculate runs on a pool thread. m_aTotals and the cache are assigned there, and the UI
         // only redraws through RunOnUiThread.
         ThreadPool.QueueUserWorkItem(m_aWork => {
            aTotals.Calculate();

            m_aTotals = aTotals;  // Record newly computed totals.

            if (m_aCache == null) {
               m_aCache = new Dictionary<DateTime, CategoryTotals>();
            }
            // The entry is stored under the start date, replacing any earlier entry for that date.
            m_aCache[aTotals.StartDate] = aTotals;

            MainActivity.RunOnUiThread(delegate {
               // Teardown may already have dismissed and cleared the dialog before the worker
               // finishes.
               if (m_aProgressDialog != null) {
                  m_aProgressDialog.Dismiss();
                  m_aProgressDialog = null;
               }
               Refresh(true);
            });
         });
      }
      
      /// <summary>
      /// Create a paymt list adapter for the current subcategory mode and category.
      /// </summary>
      private PaymtListAdapter _MakePaymtsAdapter() {
         // In a payment mode this reads the FullName of m_aParentCategory, which the click
         // handlers always set before entering that mode.
         List<Paymt> vDetailPaymts = null;
         switch (m_nMode) {
         case Mode.IncomePaymts:
            vDetailPaymts = m_aTotals.GetIncomePaymts(m_aParentCategory.FullName);
            break;
         case Mode.BudgetPaymts:
         case Mode.ExpensePaymts:
            vDetailPaymts = m_aTotals.GetExpensePaymts(m_aParentCategory.FullName);
            break;
         }

         if (vDetailPaymts == null) {
            vDetailPaymts = new List<Paymt>();  // Just in case.
         } else {
            // Sorting and then reversing lists payments in the reverse of Paymt's natural order.
            vDetailPaymts.Sort();
            vDetailPaymts.Reverse();
         }
         
         // The payment detail list reuses the account statement adapter.
         return new ViewAcctStmtListAdapter(this, vDetailPaymts, true);
      }

   }
   
   #pragma warning restore 0414
}
