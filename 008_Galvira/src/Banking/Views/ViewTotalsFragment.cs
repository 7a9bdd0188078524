using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Runtime;
using SkiaSharp;

//
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.BankingForms;
using Galvira.Forms;
using Galvira.Charting;

namespace Galvira.Banking.Views
{
	/// <summary>
	/// The Totals/Reports view.
	/// </summary>
	public class ViewTotalsFragment : ViewBaseFragment
	{
		/// <summary>
		/// This ID is matched in OnBankingMenuItemClick to open the account selection dialog.
		/// </summary>
		private const int MENUID_ACCTS = 101;

		private CategoryTotalsView m_aTotalsView;
		private Category m_aParentCategory;
		private HorizontalScrollView m_aChartScrollView;
		private CategoryTotalsChart m_aChart;
		private ChartView m_aChartView;
		private float m_nTouchX;
		private BaseAdapter m_aListAdapter;
		private ImageButton m_aLeftButton;
		private Button m_aRangeButton;
		private ImageButton m_aRightButton;
		private bool m_fPaymtChanged;
		private BotProgressDialog m_aProgressDialog;
		private DatePickerDialog m_aDatePicker;
		private bool m_fDatePickerShow;
		private ViewTotalsMode m_nMode;

		/// <summary>
		/// Initializes a new view.
		/// </summary>
		public ViewTotalsFragment()
			: base(Resource.Layout.viewtotals_fragment)
		{
		}

		//
		// The model-view.
		//
		protected override IModelObjectView OnBankingCreateView(View aFragmentView, Bundle aSavedInstanceState)
		{
			m_aTotalsView = new CategoryTotalsView(ModelSession.Singleton.Model);
			m_aTotalsView.Changed += new EventHandler(TotalsView_Changed);

			//
			// Add a menu item to select accounts.
			//
			AddMenuItem(GetString(Resource.String.viewtotals_acctsmenuitem), MENUID_ACCTS, 0);

			//
			// Find other UI resources.
			//
			m_aLeftButton = aFragmentView.FindViewById<ImageButton>(Resource.Id.viewtotals_leftbutton);
			m_aRangeButton = aFragmentView.FindViewById<Button>(Resource.Id.viewtotals_rangebutton);
			m_aRightButton = aFragmentView.FindViewById<ImageButton>(Resource.Id.viewtotals_rightbutton);
			m_aLeftButton.Click += LeftButton_Click;
			m_aRangeButton.Click += RangeButton_Click;
			m_aRightButton.Click += RightButton_Click;

			m_aChartScrollView = aFragmentView.FindViewById<HorizontalScrollView>(Resource.Id.viewtotals_chartscrollview);

			//
			// Create the chart.
			//
			m_aChartView = aFragmentView.FindViewById<ChartView>(Resource.Id.viewtotals_chart);
			m_aChartView.Touch += ChartView_Touch;
			m_aChartView.Click += ChartView_Click;

			// Every new view starts on the home page, and the totals are computed on a worker
			// thread before the first refresh.
			m_nMode = ViewTotalsMode.Home;
			_ComputeTotals();

			return m_aTotalsView;
		}

		//
		// Clean up.
		//
		protected override void OnBankingDestroyView()
		{
			if (m_aTotalsView != null)
			{
				m_aTotalsView.Changed -= new EventHandler(TotalsView_Changed);
				m_aTotalsView.Dispose();
				m_aTotalsView = null;
			}

			if (m_aProgressDialog != null)
			{
				m_aProgressDialog.Dismiss();
				m_aProgressDialog = null;
			}

			// The flag tells whether the picker is open; the dialog itself is kept between shows
			// and reused by _SelectDate.
			if (m_fDatePickerShow)
			{
				m_aDatePicker.Hide();
				m_aDatePicker = null;
				m_fDatePickerShow = false;
			}

			//
			// Remove the event handler for touches on the chart.
			//
			if (m_aChartView != null)
			{
				m_aChartView.Touch -= ChartView_Touch;
				m_aChartView.Click -= ChartView_Click;
				m_aChartView = null;
			}

			//
			// Dispose other UI resources.
			//
			m_aLeftButton.Click -= LeftButton_Click;
			m_aRangeButton.Click -= RangeButton_Click;
			m_aRightButton.Click -= RightButton_Click;

			m_aParentCategory = null;
			m_aListAdapter = null;
		}

		//
		// Back button support.
		//
		protected override bool OnBankingBackPressed()
		{
			// Back first climbs one category level or returns to home; only on home with no parent
			// category does the base handling run.
			return _NavigateUp() || base.OnBankingBackPressed();
		}

		//
		// Menu item.
		//
		protected override bool OnBankingMenuItemClick(int nItemID)
		{
			//
			// The account menu item?
			//
			if (nItemID == MENUID_ACCTS)
			{
				_SelectAccts();
				return true;
			}

			return false;
		}

		//
		// A list item was selected.
		//
		protected override void OnBankingListViewItemClick(int nPosition)
		{
			//
			// Are we showing the home view, then we switch to the
			// mode of the selected section.
			//
			if (m_nMode == ViewTotalsMode.Home)
			{
				// On the home page the item view type names the section. A type matching no case
				// leaves the mode unchanged but still refreshes.
				switch ((ViewTotalsHomeListItemType)m_aListAdapter.GetItemViewType(nPosition))
				{
				case ViewTotalsHomeListItemType.Budget:
					m_nMode = ViewTotalsMode.Budget;
					break;

				case ViewTotalsHomeListItemType.Income:
					m_nMode = ViewTotalsMode.Income;
					break;

				case ViewTotalsHomeListItemType.Expense:
					m_nMode = ViewTotalsMode.Expense;
					break;
				}

				_Refresh();
				return;
			}

			//
			// Find out what type of item is selected and perform the appropriate command.
			//
			ViewTotalsListAdapter aAdapter = (ViewTotalsListAdapter)m_aListAdapter;
			// Outside home mode _Refresh always builds a ViewTotalsListAdapter, so this cast
			// holds.
			CategoryTotalsItemType theType = (CategoryTotalsItemType)m_aListAdapter.GetItemViewType(nPosition);

			switch (theType)
			{
			case CategoryTotalsItemType.Category:
			case CategoryTotalsItemType.Budget:
				{
					//
					// Drill down.  Get the category.
					//
					Category aCategory = aAdapter.GetCategory(nPosition);
					if (aCategory != null)
					{
						//
						// Set the category and refresh the data.
						//
						m_aParentCategory = aCategory;
						_Refresh();
					}
					break;
				}

			case CategoryTotalsItemType.Up:
				{
					//
					// Navigate up.
					//
					_NavigateUp();
					break;
				}

			case CategoryTotalsItemType.Paymt:
				{
					//
					// Show the selected paymt.
					//
					Paymt aPaymt = aAdapter.GetPaymt(nPosition);

					if (aPaymt != null)
					{
						//
						// Switch to the paymt form for drill-down.
						//
						Payments.ShowPaymt(aPaymt);
					}
					break;
				}
			}
		}

		//
		// Return the item at nPosition.  Used for action mode.
		//
		protected override ModelObject OnBankingGetObjectAt(int nPosition)
		{
			// Totals rows are not model objects, so action mode gets nothing to select.
			return null;
		}

		//
		// The Changed event when an action in the model view changes the model.
		//
		private void TotalsView_Changed(object sender, EventArgs e)
		{
			//
			// Update the display.
			//
			_Refresh();
		}

		//
		// Previous date range.
		//
		private void LeftButton_Click(object sender, EventArgs e)
		{
			//
			// Move to the previous date range.
			//
			m_aTotalsView.Prev();
		}

		//
		// Select from the menu.
		//
		private void RangeButton_Click(object sender, EventArgs e)
		{
			//
			// Select a date.
			//
			_SelectDate();
		}

		//
		// Next date range.
		//
		private void RightButton_Click(object sender, EventArgs e)
		{
			m_aTotalsView.Next();
		}

		//
		// User selected a new date.
		//
		void DatePickerDialog_DateSet(object sender, DatePickerDialog.DateSetEventArgs e)
		{
			// The flag ensures a date-set callback only acts while the picker is shown by this
			// view, and only once per show.
			if (m_fDatePickerShow)
			{
				//
				// Go to the specified date.
				//
				m_aTotalsView.GoToDate(e.Date);
				m_fDatePickerShow = false;
			}
		}

		//
		// Touch event happened on the chart.
		//
		private void ChartView_Touch(object sender, View.TouchEventArgs e)
		{
			//
			// Save the touch point.
			//
			m_nTouchX = e.Event.GetX();
			// Handled stays false so the touch still produces a Click; ChartView_Click then uses
			// the saved X to find the column.
			e.Handled = false;
		}

		//
		// On Click event happened on the chart.
		//
		private void ChartView_Click(object sender, EventArgs e)
		{
			//
			// Get the renderer.  We know what it is, we always use a
			// renderer for charts in this view.
			//
			ChartBarRenderer aCharter = (ChartBarRenderer)m_aChartView.Renderer;

			//
			// Get the chart rect and compute the column under the touch point.
			//
			SKRect rcChart = m_aChartView.GetChartRect();
			// The column comes from the last touch X, since the Click event carries no position.
			int iColumn = aCharter.ComputeColumnIndex(rcChart, m_nTouchX);

			//
			// Get the column and drill down (show the totals for that month).
			//
			CategoryTotals aTotals = m_aChart.GetMonthTotals(iColumn);
			// A null result means the touch hit no month column, and the date stays unchanged.
			if (aTotals != null)
			{
				m_aTotalsView.GoToDate(aTotals.StartDate);
			}
		}

		//
		// Select a date.
		//
		private void _SelectDate()
		{
			//
			// Pre-load the date with the selection.
			//
			CategoryTotalsSelection aSelection = m_aTotalsView.CurrentSelection;
			DateTime dtStart = aSelection != null ? aSelection.StartDate : DateTime.Today;

			//
			// Initialize the DatePickerDialog.  Note that the
			// date we setup has one-based month, and DatePickerDialog
			// works with zero-based months!
			//
			if (m_aDatePicker == null)
			{
				// DatePickerDialog months are zero-based and DateTime months one-based, so March
				// (Month 3) is passed as 2.
				m_aDatePicker = new DatePickerDialog(Activity, 
					DatePickerDialog_DateSet,
					dtStart.Year,
					dtStart.Month - 1,
					dtStart.Day);
			}
			else
			{
				// A reused dialog is reset to the current selection each time it opens.
				m_aDatePicker.UpdateDate(dtStart.Year, dtStart.Month - 1, dtStart.Day);
			}

			//
			// Kick off the dialog.
			//
			m_fDatePickerShow = true;
			m_aDatePicker.Show();
		}

		//
		// Navigate up.
		//
		private bool _NavigateUp()
		{
			//
			// If at the top of the list, nothing to navigate.
			//
			if (m_aParentCategory == null)
			{
				//
				// If not on the Home page, back to home.
				//
				if (m_nMode != ViewTotalsMode.Home)
				{
					//
					// Go home.
					//
					m_nMode = ViewTotalsMode.Home;
					_Refresh();
					return true;
				}

				//
				// Let the caller finish normally.
				//
				return false;
			}

			//
			// Move up one level to the parent and refresh.
			//
			m_aParentCategory = m_aParentCategory.GetParentCategory();

			//
			// If any paymts have been changed then we compute the totals data again.
			//
			if (m_fPaymtChanged)
			{
				//
				// We need to compute the data again.
				//
				m_fPaymtChanged = false;
				// When payments changed, climbing up recomputes all totals on the worker thread
				// instead of only rebuilding the list.
				_ComputeTotals();
			}
			else
			{
				//
				// Just refresh...
				//
				_Refresh();
			}

			return true;
		}

		//
		// Compute the totals.
		//
		private void _ComputeTotals()
		{
			//
			// Show a progress dialog while we compute.
			//
			m_aProgressDialog = BotProgressDialog.NewInstance(string.Empty, Resource.String.viewtotals_pleasewait, false);
			// ShowAllowingStateLoss lets the dialog appear even after the fragment state has been
			// saved.
			m_aProgressDialog.ShowAllowingStateLoss(FragmentManager);

			//
			// Call in on a thread.
			//
			CategoryTotalsView aTotalsView = m_aTotalsView;
			Activity aActivity = Activity;
			ThreadPool.QueueUserWorkItem((object state) =>
			{
				//
				// Compute the totals.
				//
				aTotalsView.Calculate();

				//
				// Move back to the UI and refresh the screen.
				//
				aActivity.RunOnUiThread(() =>
				{
					// The view may have been destroyed while computing.
					if (m_aTotalsView != aTotalsView || m_aChartView == null)
					{
						return;
					}

					//
					// Dismiss the progress dialog.
					//
					if (m_aProgressDialog != null)
					{
						// OnBankingDestroyView may already have dismissed and cleared the dialog,
						// hence the null check.
						m_aProgressDialog.Dismiss();
						m_aProgressDialog = null;
					}

					//
					// Refresh the screen.
					//
					_Refresh();

					//
					// If we are at the top level (home), scroll to the
					// chart columns that contained the paymts.
					//
					if (m_nMode == ViewTotalsMode.Home)
					{
						// Scrolling is posted 10 ms later so the chart is laid out with its new
						// renderer before column rects are measured.
						m_aChartScrollView.PostDelayed(new Action(_ScrollToCurrentSelection), 10);
					}
				});
			});
		}

		//
		// Refresh the display.
		//
		private void _Refresh()
		{
			//
			// Get the current selection.
			//
			CategoryTotalsSelection aSelection = m_aTotalsView.CurrentSelection;

			//
			// No selection we clear the details and set the title.
			//
			if (aSelection == null)
			{
				//
				// No selection, do not show the paging buttons or the chart.
				//
				m_aLeftButton.Visibility = ViewStates.Invisible;
				m_aRightButton.Visibility = ViewStates.Invisible;
				// Clearing the text leaves the range button blank while there is no selection.
				m_aRangeButton.Text = null;

				//
				// Set the default title.
				//
				SetTitle(ViewName.GetViewDisplayName(ViewID.Totals));
				return;
			}

			//
			// Show as appropriate.
			//
			m_aLeftButton.Visibility = m_aTotalsView.HasPrev ? ViewStates.Visible : ViewStates.Invisible;
			m_aRightButton.Visibility = m_aTotalsView.HasNext ? ViewStates.Visible : ViewStates.Invisible;

			// A new chart and renderer are built on every refresh, so the chart always reflects
			// the current selection and totals.
			BankingCharts theCharts = new BankingChartsImpl(Activity);

			//
			// Column selection is updated when we get new data. 
			//
			m_aChart = theCharts.CreateCategoryTotalsChart(m_aTotalsView);

			//
			// Create the chart renderer.
			//
			m_aChartView.Renderer = new ChartBarRenderer(m_aChart);
			m_aRangeButton.Text = aSelection.Title;

			//
			// Create the adapter.  Get the parent full name.
			//
			string szParentFullName = m_aParentCategory != null ? m_aParentCategory.FullName : null;

			//
			// Create the listview based on what mode we are in.
			//
			switch (m_nMode)
			{
			case ViewTotalsMode.Home:
				//
				// Get overall finances.  We only show the comparison chart
				// in Home mode.  Otherwise just text.
				//
				m_aChartScrollView.Visibility = ViewStates.Visible;
				_ScrollToCurrentSelection();

				//
				// Use the home view adapter for the list view and the title.
				//
				m_aListAdapter = new ViewTotalsHomeListAdapter(m_aTotalsView, aSelection);
				SetTitle(ViewName.GetViewDisplayName(ViewID.Totals));
				break;

			case ViewTotalsMode.Budget:
				//
				// Get budgets.
				//
				m_aChartScrollView.Visibility = ViewStates.Gone;
				// A null parent name asks for the top-level categories.
				m_aListAdapter = new ViewTotalsListAdapter(m_aTotalsView, aSelection.GetBudgetListItems(szParentFullName), CategoryIconSource, m_nMode);
				SetTitle(GetString(Resource.String.viewtotals_titlebudget));
				break;

			case ViewTotalsMode.Income:
				//
				// Get income.
				//
				m_aChartScrollView.Visibility = ViewStates.Gone;
				m_aListAdapter = new ViewTotalsListAdapter(m_aTotalsView, aSelection.GetIncomeListItems(szParentFullName), CategoryIconSource, m_nMode);
				SetTitle(GetString(Resource.String.viewtotals_titleincome));
				break;

			case ViewTotalsMode.Expense:
				//
				// Get expenses.
				//
				m_aChartScrollView.Visibility = ViewStates.Gone;
				m_aListAdapter = new ViewTotalsListAdapter(m_aTotalsView, aSelection.GetExpenseListItems(szParentFullName), CategoryIconSource, m_nMode);
				SetTitle(GetString(Resource.String.viewtotals_titleexpense));
				break;
			}

			//
			// Create the adapter.
			//
			ListView.Adapter = m_aListAdapter;
		}

		/// <summary>
		/// Find the current columns that are selected and scroll
		/// the view so they are visible to the user.
		/// </summary>
		private void _ScrollToCurrentSelection()
		{
			// A negative FirstColumnSelected means no column is selected, so nothing scrolls.
			if (m_aChartScrollView != null && m_aChart != null && m_aChart.FirstColumnSelected >= 0)
			{
				if (m_aChartView != null)
				{
					ChartBarRenderer aBarChart = (ChartBarRenderer)m_aChartView.Renderer;
					SKRect rcChart = m_aChartView.GetChartRect();

					//
					// Compute the rects of the first and last selected columns.
					//
					SKRect rcFirst = aBarChart.ComputeColumnRect(rcChart, m_aChart.FirstColumnSelected);
					SKRect rcLast = aBarChart.ComputeColumnRect(rcChart, m_aChart.LastColumnSelected);

					//
					// Check if the columns are visible in the scroll view. We also
					// must account for the padding on the ChartView.
					//
					if (rcFirst.Left < m_aChartScrollView.ScrollX ||
						rcLast.Right > m_aChartScrollView.ScrollX + m_aChartScrollView.Width)
					{
						// Scrolls only when part of the selection lies outside the visible width.
						// The ChartView's left padding is subtracted so the first selected column
						// lines up at the left edge.
						m_aChartScrollView.ScrollTo((int)rcFirst.Left - m_aChartView.PaddingLeft, 0);
					}
				}
			}
		}
		
		/// <summary>
		/// Select accounts to include.
		/// </summary>
		private void _SelectAccts()
		{
			//
			// Create the dialog and get the accounts.
			//
			var aBuilder = BotDialogs.CreateAlert(Activity, Resource.String.viewtotals_acctsdialogtitle);

			// Copying into a list keeps dialog index i mapped to the same account when the choices
			// are applied.
			List<Acct> vListAccts = new List<Acct>(m_aTotalsView.Model.Accts.GetAccts(AcctTypes.Real, true, true, AcctFlags.None));
			int nCount = vListAccts.Count;

			//
			// Copy to arrays for the multi-choice list.
			//
			string[] vszDisplay = new string[nCount];
			bool[] vfAccts = new bool[nCount];

			for (int i = 0; i < nCount; i++)
			{
				//
				// Get the account and add the name to the list, and set the 
				// checked flag based on whether they are exluded from view.
				//
				Acct aAcct = vListAccts[i];
				vszDisplay[i] = aAcct.AcctDisplayName;
				// A checked box means the account is included, that is, its Exclude flag is clear.
				vfAccts[i] = (aAcct.Flags & AcctFlags.Exclude) == 0;
			}

			//
			// Set the list and a change handler.
			//
			aBuilder.SetMultiChoiceItems(vszDisplay, vfAccts, (object sender, DialogMultiChoiceClickEventArgs e) =>
			{
				//
				// Check/uncheck the click item.
				//
				vfAccts[e.Which] = e.IsChecked;
			});

			//
			// Create the dialog.
			//
			var aDialog = aBuilder.Create();
			// Tapping outside closes the dialog and applies the selection through DismissEvent,
			// just as the close button does.
			aDialog.SetCanceledOnTouchOutside(true);

			//
			// Set a handler for the close button.
			//
			aDialog.SetButton(-1, GetString(Resource.String.viewtotals_acctsdialogclose), (object sender, DialogClickEventArgs e) =>
			{
				aDialog.Dismiss();
			});

			//
			// Apply the selection when the dialog is dismissed.
			//
			aDialog.DismissEvent += (object sender, EventArgs e) =>
			{
				bool fDirty;

				// Flag changes are batched between BeginUpdate and EndUpdate. IsDirty is read
				// before EndUpdate, so it still reflects the changes made in this loop.
				m_aTotalsView.Model.Accts.BeginUpdate();

				//
				// Set the exclude status of all accounts.
				//
				for (int i = 0; i < nCount; i++)
				{
					//
					// Get the account and set the exclude flag based on whether
					// the checkbox was checked.
					//
					Acct aAcct = vListAccts[i];
					if (vfAccts[i])
					{
						aAcct.Flags &= ~AcctFlags.Exclude;
					}
					else
					{
						aAcct.Flags |= AcctFlags.Exclude;
					}
				}

				//
				// Mark the accts as dirty (maybe).
				//
				fDirty = m_aTotalsView.Model.Accts.IsDirty;
				m_aTotalsView.Model.Accts.EndUpdate();

				//
				// Recompute the totals if any exclude flags changed to refigure
				// all totals...
				//
				if (fDirty)
				{
					// Totals are recomputed only when a flag changed; closing without changes
					// triggers no work.
					_ComputeTotals();
				}
			};

			//
			// Show.
			//
			aDialog.Show();
		}
	}
}
