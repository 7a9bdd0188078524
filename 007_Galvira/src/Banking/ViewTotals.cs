/*
 * Shows category totals for the model's accounts as a horizontally scrollable bar chart plus a
 * list, where a HOME list leads into budget, income and expense lists that drill down by category.
 * _UpdateTotals computes the totals on a worker thread at setup, on account changes and on
 * recompute, then _Refresh rebuilds the chart, arrows, title and list adapter from the current
 * selection. Period navigation (arrow buttons, date picker, range menu, chart taps) is handed to
 * the CategoryTotalsView, whose Changed event leads to _Refresh. The list mode and the drill-down
 * category are kept in fields, and back navigation unwinds them.
 */
using System;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

using SkiaSharp;

using Galvira.AndroidControls;
using Galvira.BankingForms;
using Galvira.Charting;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.Banking
{
	public sealed class ViewTotals : ViewBase
	{
		/// <summary>
		/// Menu item IDs passed to AddMenuItem in OnSetup and matched in OnMenuItemClick; they must
		/// stay distinct.
		/// </summary>
		private const int MENUID_REPORT = 200;
		private const int MENUID_RANGE = 201;
		private const int MENUID_ACCTS = 202;

		public ViewTotals(IMainActivityLegacy aMainActivity) : base(aMainActivity, ViewID.TOTALS, Resource.Layout.viewtotals) { }

		protected override void OnSetup(ViewGroup aViewLayout)
		{
			// The totals view and the account hook must exist before the _UpdateTotals call at the
			// end, which calculates on m_aTotalsView.
			m_aModel = ModelSession.Singleton.Model;
			m_vAccts = m_aModel.Accts;
			m_vAccts.Changed += Accts_Changed;
			m_aTotalsView = new CategoryTotalsView(m_aModel);
			m_aTotalsView.Changed += TotalsView_Changed;

			AddMenuItem(GetString(Resource.String.viewtotals_reportmenuitem), MENUID_REPORT, Resource.Drawable.ic_print);
			AddMenuItem(GetString(Resource.String.viewtotals_rangemenuitem), MENUID_RANGE);
			AddMenuItem(GetString(Resource.String.viewtotals_acctsmenuitem), MENUID_ACCTS);
			m_aLeftButton = aViewLayout.FindViewById<ImageButton>(Resource.Id.viewtotals_leftbutton);
			m_aRangeButton = aViewLayout.FindViewById<Button>(Resource.Id.viewtotals_rangebutton);
			m_aRightButton = aViewLayout.FindViewById<ImageButton>(Resource.Id.viewtotals_rightbutton);
			m_aLeftButton.Click += LeftButton_Click;
			m_aRangeButton.Click += RangeButton_Click;
			m_aRightButton.Click += RightButton_Click;
			EnableEdit(false);
			// The send/receive action is relabelled as recompute; OnSendReceive reruns
			// _UpdateTotals.
			EnableSendReceive(GetString(Resource.String.viewtotals_recompute));

			m_aChartScrollView = aViewLayout.FindViewById<HorizontalScrollView>(Resource.Id.viewtotals_chartscrollview);
			m_aChartView = aViewLayout.FindViewById<ChartView>(Resource.Id.viewtotals_chart);
			m_aChartView.Touch += ChartView_Touch;
			m_aChartView.Click += ChartView_Click;

			// Starts on the HOME list with no drill-down category; _UpdateTotals shows a progress
			// dialog and fills the screen asynchronously.
			m_nMode = ViewTotalsMode.HOME;
			_UpdateTotals();
		}

		public override IModelObjectView ModelView
		{
			get { return (m_aTotalsView); }
		}

		protected override void OnTeardown()
		{
			// Unhooks the handlers added in OnSetup so model and chart events no longer reach this
			// view; nulling m_aTotalsView also makes a pending _UpdateTotals callback return
			// without touching the UI.
			if (m_vAccts != null) { m_vAccts.Changed -= Accts_Changed; m_vAccts = null; }
			if (m_aTotalsView != null)
			{
				m_aTotalsView.Changed -= TotalsView_Changed;
				m_aTotalsView.Dispose();
				m_aTotalsView = null;
			}
			if (m_aProgressDialog != null) { m_aProgressDialog.Dismiss(); m_aProgressDialog = null; }
			// Clearing the flag makes DatePickerDialog_DateSet ignore any date that still arrives.
			if (m_fDatePickerShow) { m_aDatePicker.Hide(); m_aDatePicker = null; m_fDatePickerShow = false; }
			if (m_aChartView != null)
			{
				m_aChartView.Touch -= ChartView_Touch;
				m_aChartView.Click -= ChartView_Click;
				m_aChartView = null;
			}
			m_aLeftButton.Click -= LeftButton_Click;
			m_aRangeButton.Click -= RangeButton_Click;
			m_aRightButton.Click -= RightButton_Click;
			m_aParentCategory = null;
			m_aListAdapter = null;
		}

		private void Accts_Changed(object sender, EventArgs e)
		{
			_UpdateTotals();
		}

		private void TotalsView_Changed(object sender, EventArgs e)
		{
			_Refresh();
		}

		private void LeftButton_Click(object sender, EventArgs e)
		{
			m_aTotalsView.Prev();
		}

		private void RangeButton_Click(object sender, EventArgs e)
		{
			_SelectDate();
		}

		private void RightButton_Click(object sender, EventArgs e)
		{
			m_aTotalsView.Next();
		}

		private void DatePickerDialog_DateSet(object sender, DatePickerDialog.DateSetEventArgs e)
		{
			// The flag is set by _SelectDate and cleared here and in OnTeardown, so only a date
			// picked after this view opened the dialog moves the selection.
			if (m_fDatePickerShow)
			{
				m_aTotalsView.GoToDate(e.Date);
				m_fDatePickerShow = false;
			}
		}

		protected override ModelObject OnGetObject(int nPosition)
		{
			// Rows of these lists map to no model object, so every position yields null.
			return (null);
		}

		protected override void OnListItemClick(int nPosition)
		{
			// The HOME list's row view types 0, 1 and 2 open the budget, income and expense lists;
			// any other type keeps the mode but still refreshes.
			if (m_nMode == ViewTotalsMode.HOME)
			{
				switch (m_aListAdapter.GetItemViewType(nPosition))
				{
					case 0: m_nMode = ViewTotalsMode.BUDGET; break;
					case 1: m_nMode = ViewTotalsMode.INCOME; break;
					case 2: m_nMode = ViewTotalsMode.EXPENSE; break;
				}
				_Refresh();
			}
			else
			{
				ViewTotalsListAdapter aAdapter = (ViewTotalsListAdapter)m_aListAdapter;

				// Outside HOME the row view type is a CategoryTotalsItemType: a category or
				// placeholder row drills into its category, UP goes back one level and a payment
				// row opens that payment.
				switch ((CategoryTotalsItemType)m_aListAdapter.GetItemViewType(nPosition))
				{
					case CategoryTotalsItemType.PLACEHOLDER:
					case CategoryTotalsItemType.CATEGORY:
						var aCategory = aAdapter.GetCategory(nPosition);
						if (aCategory != null)
						{
							m_aParentCategory = aCategory;
							_Refresh();
						}
						break;

					case CategoryTotalsItemType.UP: _NavigateUp(); break;

					case CategoryTotalsItemType.PAYMT:
						var aPaymt = aAdapter.GetPaymt(nPosition);
						if (aPaymt != null) { MainActivity.Payments.ShowPaymt(aPaymt); }
						break;
				}
			}
		}

		protected override bool OnNavigateBack()
		{
			// Returning false lets the base class handle back, which happens only on the HOME list
			// with no drill-down category.
			if (_NavigateUp()) { return (true); }
			return (false);
		}

		protected override void OnMenuItemClick(int nItemId)
		{
			switch (nItemId)
			{
				case MENUID_REPORT:
					_CreateReport();
					break;

				case MENUID_RANGE:
					_SelectDateRange();
					break;

				case MENUID_ACCTS:
					_SelectAccts();
					break;
			}
		}

		protected override void OnSendReceive()
		{
			_UpdateTotals();
		}

		private void _CreateReport()
		{
			this.PrintPDF();
		}

		private void _SelectDate()
		{
			CategoryTotalsSelection aSelection = m_aTotalsView.CurrentSelection;
			DateTime aDate = (aSelection != null) ? aSelection.StartDate : DateTime.Today;
			if (m_aDatePicker == null)
			{
				// DatePickerDialog counts months from zero, so March (Month 3) is passed as 2. The
				// dialog is created once and reused, with its date updated on later calls.
				m_aDatePicker = new DatePickerDialog(Activity, DatePickerDialog_DateSet, aDate.Year, aDate.Month - 1, aDate.Day);
			}
			else
			{
				m_aDatePicker.UpdateDate(aDate.Year, aDate.Month - 1, aDate.Day);
			}
			// Marks the picker as opened by this view so DatePickerDialog_DateSet accepts the
			// result.
			m_fDatePickerShow = true;
			m_aDatePicker.Show();
		}

		private void _SelectDateRange()
		{
			Galvira.BotUtil.BotDialogs.Choose(Activity, Resource.String.viewtotals_rangedialogtitle, Resource.Array.viewtotals_ranges, (object aSender, DialogClickEventArgs aClick) =>
			{
				CategoryTotalsSelection aSelection = m_aTotalsView.CurrentSelection;
				// The new range starts from the current selection's start date, or today when
				// nothing is selected.
				DateTime aDate = (aSelection != null) ? aSelection.StartDate : DateTime.Today;
				// Choice indexes map onto CategoryTotalsRange values counted from LONG2YEARS:
				// Which 0 selects LONG2YEARS, Which 1 the next value, so the string array order
				// must follow the enum order.
				CategoryTotalsRange nRange = (CategoryTotalsRange)(aClick.Which + (byte)CategoryTotalsRange.LONG2YEARS);
				m_aTotalsView.SelectRange(nRange, aDate);
			});
		}

		private void _SelectAccts()
		{
			CategoryAcctSelectionPanel aPanel = new CategoryAcctSelectionPanel(m_aModel);
			MainActivity.Payments.ShowForm(aPanel);
		}

		private bool _NavigateUp()
		{
			// Without a drill-down category, back leaves BUDGET, INCOME or EXPENSE for HOME, and
			// is declined on HOME itself.
			if (m_aParentCategory == null)
			{
				if (m_nMode == ViewTotalsMode.HOME) { return (false); }
				else
				{
					m_nMode = ViewTotalsMode.HOME;
					_Refresh();
					return (true);
				}
			}
			else
			{
				// Steps one level up; once m_aParentCategory becomes null, the next call returns
				// to HOME.
				m_aParentCategory = m_aParentCategory.GetParentCategory();
				if (m_fPaymtChanged)
				{
					m_fPaymtChanged = false;
					_UpdateTotals();
				}
				else { _Refresh(); }
				return (true);
			}
		}

		private void _UpdateTotals()
		{
			// A non-null progress dialog means a calculation is already running, so a second
			// request is dropped, not queued.
			if (m_aProgressDialog != null) { return; }
			m_aProgressDialog = ProgressDialog.Show(Activity, "", GetString(Resource.String.viewtotals_pleasewait), true, false);
			// Captures the totals view so the UI callback can tell whether OnTeardown cleared the
			// field while Calculate ran on the thread pool.
			CategoryTotalsView aTotalsView = m_aTotalsView;
			ThreadPool.QueueUserWorkItem((object e) =>
			{
				aTotalsView.Calculate();
				// Calculate runs off the UI thread; every view update is posted back with
				// RunOnUiThread.
				Activity.RunOnUiThread(() =>
				{
					if (m_aTotalsView != aTotalsView) { return; }
					_Refresh();
					if (m_aProgressDialog != null) { m_aProgressDialog.Dismiss(); m_aProgressDialog = null; }
					if (m_nMode == ViewTotalsMode.HOME)
					{
						// Queues another scroll 10 ms later through the scroll view, in addition
						// to the one _Refresh makes in HOME mode.
						m_aChartScrollView.PostDelayed(_ScrollToCurrentSelection, 10);
					}
				});
			});
		}

		private void _Refresh()
		{
			CategoryTotalsSelection aSelection = m_aTotalsView.CurrentSelection;
			// With no selection the arrows are hidden and the range text cleared; the chart and
			// list are left as they were.
			if (aSelection == null)
			{
				m_aLeftButton.Visibility = ViewStates.Invisible;
				m_aRightButton.Visibility = ViewStates.Invisible;
				m_aRangeButton.Text = null;
				SetTitle(ViewName.GetViewDisplayName(ViewID.TOTALS));
			}
			else
			{
				m_aLeftButton.Visibility = m_aTotalsView.HasPrev ? ViewStates.Visible : ViewStates.Invisible;
				m_aRightButton.Visibility = m_aTotalsView.HasNext ? ViewStates.Visible : ViewStates.Invisible;

				// A new chart is built on every refresh; m_aChart is also what chart taps and
				// scrolling read their columns from.
				BankingCharts aCharts = new BankingChartsImpl(Activity);
				m_aChart = aCharts.CreateCategoryTotalsChart(m_aTotalsView);
				m_aChartView.Renderer = new ChartBarRenderer(m_aChart);

				m_aRangeButton.Text = aSelection.Title;

				// The drill-down category's full name, or null at the top level, is passed to the
				// budget, income and expense item queries.
				String strParentFullName = (m_aParentCategory != null) ? m_aParentCategory.FullName : null;

				switch (m_nMode)
				{
					case ViewTotalsMode.HOME:
						m_aChartScrollView.Visibility = ViewStates.Visible;
					_ScrollToCurrentSelection();
						m_aListAdapter = new ViewTotalsHomeListAdapter(m_aTotalsView, aSelection);
						SetTitle(ViewName.GetViewDisplayName(ViewID.TOTALS));
						break;

					case ViewTotalsMode.BUDGET:
						m_aChartScrollView.Visibility = ViewStates.Gone;
						m_aListAdapter = new ViewTotalsListAdapter(m_aTotalsView, aSelection.GetBudgetListItems(strParentFullName), CategoryIconSource, m_nMode);
						SetTitle(GetString(Resource.String.viewtotals_titlebudget));
						break;

					case ViewTotalsMode.INCOME:
						m_aChartScrollView.Visibility = ViewStates.Gone;
						m_aListAdapter = new ViewTotalsListAdapter(m_aTotalsView, aSelection.GetIncomeListItems(strParentFullName), CategoryIconSource, m_nMode);
						SetTitle(GetString(Resource.String.viewtotals_titleincome));
						break;

					case ViewTotalsMode.EXPENSE:
						m_aChartScrollView.Visibility = ViewStates.Gone;
						m_aListAdapter = new ViewTotalsListAdapter(m_aTotalsView, aSelection.GetExpenseListItems(strParentFullName), CategoryIconSource, m_nMode);
						SetTitle(GetString(Resource.String.viewtotals_titleexpense));
						break;
				}
				// The adapter is kept in m_aListAdapter because OnListItemClick reads row view
				// types from it.
				SetListAdapter(m_aListAdapter);
			}
		}

		private void ChartView_Touch(object sender, View.TouchEventArgs e)
		{
			m_nTouchX = e.Event.GetX();
			// Leaves the touch unhandled so the view still raises Click; the click carries no
			// position, so ChartView_Click uses this stored X.
			e.Handled = false;
		}

		private void ChartView_Click(object sender, EventArgs e)
		{
			ChartBarRenderer aRenderer = (ChartBarRenderer)m_aChartView.Renderer;
			SKRect aRect = m_aChartView.GetChartRect();

			// Maps the last touch X to a chart column; a column without month totals yields null
			// and the tap is ignored.
			int nColumnClicked = aRenderer.ComputeColumnIndex(aRect, m_nTouchX);
			CategoryTotals aClickedTotals = m_aChart.GetMonthTotals(nColumnClicked);
			if (aClickedTotals != null)
			{
				m_aTotalsView.GoToDate(aClickedTotals.StartDate);
			}
		}

		private void _ScrollToCurrentSelection()
		{
			// Skips scrolling when there is no chart or FirstColumnSelected is negative.
			if ((m_aChartScrollView != null) && (m_aChart != null) && (m_aChart.FirstColumnSelected >= 0) && (m_aChartView != null))
			{
				ChartBarRenderer aRenderer = (ChartBarRenderer)m_aChartView.Renderer;
				SKRect aRect = m_aChartView.GetChartRect();

				SKRect selectRect = aRenderer.ComputeColumnRect(aRect, m_aChart.FirstColumnSelected);
				SKRect selectLastRect = aRenderer.ComputeColumnRect(aRect, m_aChart.LastColumnSelected);

				// Scrolls only when the selected columns are not fully visible, aligning the first
				// one to the left edge minus padding. Example: ScrollX 0, width 500 and selected
				// columns spanning 520 to 560 give ScrollTo(520 - PaddingLeft, 0).
				if ((selectRect.Left < m_aChartScrollView.ScrollX) || (selectLastRect.Right > m_aChartScrollView.ScrollX + m_aChartScrollView.Width))
				{
					m_aChartScrollView.ScrollTo((int)selectRect.Left - m_aChartView.PaddingLeft, 0);
				}
			}
		}



		// Private members
		private Model m_aModel;
		private Accts m_vAccts;
		private CategoryTotalsView m_aTotalsView;
		/// <summary>
		/// Category the budget, income or expense list is drilled into; null means the top level of
		/// that list.
		/// </summary>
		private Category m_aParentCategory;
		private HorizontalScrollView m_aChartScrollView;
		private CategoryTotalsChart m_aChart;
		private ChartView m_aChartView;
		/// <summary>
		/// X of the last touch on the chart, read by ChartView_Click to find the tapped column.
		/// </summary>
		private float m_nTouchX;
		private BaseAdapter m_aListAdapter;
		private ImageButton m_aLeftButton;
		private Button m_aRangeButton;
		private ImageButton m_aRightButton;
		private bool m_fPaymtChanged;
		private ProgressDialog m_aProgressDialog;
		private DatePickerDialog m_aDatePicker;
		/// <summary>
		/// True while a date picker opened by _SelectDate awaits a result.
		/// </summary>
		private bool m_fDatePickerShow;
		/// <summary>
		/// HOME shows the chart and the three summary rows; BUDGET, INCOME and EXPENSE hide the
		/// chart and list category totals.
		/// </summary>
		private ViewTotalsMode m_nMode;
	}
}
