/*
 * Shows category totals for a selected period as a scrollable monthly bar chart over a drill-down
 * list of budget, income and expense items. A CategoryTotalsView holds the current selection and
 * raises Changed whenever the period moves through the arrow buttons, the date picker, the range
 * dialog or a chart tap, and every such change goes through _Refresh, which rebuilds the chart and
 * the list. Account changes and the recompute action go through _UpdateTotals instead, which
 * recalculates before refreshing. The mode and parent-category fields together decide which list
 * is shown and how back navigation unwinds it.
 */
using System;
using System.Diagnostics;

using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.SwipeRefreshLayout.Widget;
using Google.Android.Material.DatePicker;
using Java.Lang;
using SkiaSharp;

using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.BotBanking.ListAdapters;
using Galvira.BotUtil;
using Galvira.Charting;
using Galvira.FinModel;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;
using ViewTotalsMode = Galvira.BotBanking.ListAdapters.ViewTotalsMode;
using AndroidColor = Android.Graphics.Color;
using Path = System.IO.Path;

namespace Galvira.BotBanking.Shared
{
	public sealed class ViewTotals : ViewBase
	{
		#region Fields

		/// <summary>
		/// Menu item ids handed to AddMenuItem and matched again in OnMenuItemClick.
		/// </summary>
		private const int MENUID_REPORT = 200;
		private const int MENUID_RANGE = 201;
		private const int MENUID_ACCTS = 202;

		private Model m_aModel;
		private Accts m_vAccts;
		private CategoryTotalsView m_aTotalsView;
		/// <summary>
		/// Category the current list is drilled into; null means the top level of the current
		/// mode's list.
		/// </summary>
		private Category m_aParentCategory;

		private HorizontalScrollView m_aChartScrollView;
		private CategoryTotalsChart m_aChart;
		private ChartView m_aChartView;
		/// <summary>
		/// X position of the last touch on the chart, recorded by ChartView_Touch so
		/// ChartView_Click can tell which column was tapped.
		/// </summary>
		private float m_nTouchX;

		private BaseAdapter m_aListAdapter;

		private ImageButton m_aLeftButton;
		private Button m_aRangeButton;
		private ImageButton m_aRightButton;

		/// <summary>
		/// Which list the view shows; Home also shows the chart, and the other modes hide it.
		/// </summary>
		private ViewTotalsMode m_nMode;

		#endregion


		#region Construction

		public ViewTotals(IMainActivityLegacy aMainActivity)
			: base(aMainActivity, ViewID.Totals, Resource.Layout.viewtotals)
		{
		}


		/// <summary>
		/// Every control is looked up before the closing _UpdateTotals call, because _Refresh reads
		/// the buttons, the chart view and the scroll view.
		/// </summary>
		protected override void OnSetup(ViewGroup aViewLayout)
		{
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

			m_aLeftButton.Click += this.LeftButton_Click;
			m_aRangeButton.Click += this.RangeButton_Click;
			m_aRightButton.Click += this.RightButton_Click;

			EnableEdit(false);
			// The send/receive action is relabelled as recompute and is routed through
			// OnSendReceive to _UpdateTotals.
			EnableSendReceive(GetString(Resource.String.viewtotals_recompute), true);

			m_aChartScrollView = aViewLayout.FindViewById<HorizontalScrollView>(Resource.Id.viewtotals_chartscrollview);

			m_aChartView = aViewLayout.FindViewById<ChartView>(Resource.Id.viewtotals_chart);
			m_aChartView.Touch += this.ChartView_Touch;
			m_aChartView.Click += this.ChartView_Click;

			m_nMode = ViewTotalsMode.Home;

			_UpdateTotals();
		}

		public override IModelObjectView ModelView => m_aTotalsView;

		/// <summary>
		/// Reverses OnSetup by unsubscribing every handler and disposing the totals view so it
		/// stops raising Changed into this view.
		/// </summary>
		protected override void OnTeardown()
		{
			if (m_vAccts != null) {
				m_vAccts.Changed -= this.Accts_Changed;
				m_vAccts = null;
			}

			if (m_aTotalsView != null) {
				m_aTotalsView.Changed -= this.TotalsView_Changed;
				m_aTotalsView.Dispose();
				m_aTotalsView = null;
			}

			if (m_aChartView != null) {
				m_aChartView.Touch -= this.ChartView_Touch;
				m_aChartView.Click -= this.ChartView_Click;
				m_aChartView = null;
			}

			m_aLeftButton.Click -= this.LeftButton_Click;
			m_aRangeButton.Click -= this.RangeButton_Click;
			m_aRightButton.Click -= this.RightButton_Click;

			m_aParentCategory = null;

			m_aListAdapter = null;
		}

		#endregion


		#region Event handlers

		private void Accts_Changed(object sender, EventArgs e)
		{
			_UpdateTotals();
		}


		/// <summary>
		/// Fires after Prev, Next, GoToDate or SelectRange change the selection, so only a redraw
		/// is needed and not a recalculation.
		/// </summary>
		private void TotalsView_Changed(object sender, EventArgs e)
		{
			_Refresh();
		}

		#endregion




		#region Control handlers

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

		#endregion




		#region ViewBase methods

		/// <summary>
		/// Returns no model object for any position.
		/// </summary>
		protected override ModelObject OnGetObject(int nPosition)
		{
			return null;
		}


		/// <summary>
		/// In Home mode a tap picks a mode from the row type; a row of any other type leaves the
		/// mode unchanged but still refreshes. In the other modes the adapter is always a
		/// ViewTotalsListAdapter, because that is what _Refresh builds for them, so the cast holds.
		/// </summary>
		protected override void OnListItemClick(int nPosition)
		{
			if (m_nMode == ViewTotalsMode.Home) {
				int nItemType = m_aListAdapter.GetItemViewType(nPosition);
				switch (nItemType) {
					case (int)CategoryTotalsItemType.Budget: m_nMode = ViewTotalsMode.Budget; break;
					case (int)CategoryTotalsItemType.Income: m_nMode = ViewTotalsMode.Income; break;
					case (int)CategoryTotalsItemType.Expense: m_nMode = ViewTotalsMode.Expense; break;
				}
				_Refresh();
			}
			else {
				ViewTotalsListAdapter aListAdapter = (ViewTotalsListAdapter)m_aListAdapter;
				CategoryTotalsItemType nItemType = (CategoryTotalsItemType)m_aListAdapter.GetItemViewType(nPosition);
				switch (nItemType) {
					// The Up row unwinds one level, the same way the back action does.
					case CategoryTotalsItemType.Up: {
							_NavigateUp();
							break;
						}
					case CategoryTotalsItemType.Category:
					case CategoryTotalsItemType.Categories: {
							// Drilling in makes the tapped category the parent, so the next
							// _Refresh lists its children through its FullName path.
							Category aCategory = aListAdapter.GetCategory(nPosition);
							if (aCategory != null) {
								m_aParentCategory = aCategory;
								_Refresh();
							}
							break;
						}
					case CategoryTotalsItemType.Paymt: {
							Paymt aPaymt = aListAdapter.GetPaymt(nPosition);
							if (aPaymt != null) {
								MainActivity.Payments.ShowPaymt(aPaymt);
							}
							break;
						}
				}
			}
		}


		/// <summary>
		/// Returns false only when already at the Home screen with no parent category, letting the
		/// base class handle back from there.
		/// </summary>
		protected override bool OnNavigateBack()
		{
			if (_NavigateUp()) {
				return true;
			}

			return false;
		}


		protected override void OnMenuItemClick(int nItemId)
		{
			switch (nItemId) {
				case MENUID_REPORT: _CreateReport(); break;
				case MENUID_RANGE: _SelectDateRange(); break;
				case MENUID_ACCTS: _SelectAccts(); break;
			}
		}


		protected override void OnSendReceive()
		{
			_UpdateTotals();
		}

		#endregion


		#region ITotalsModel

		private void _CreateReport()
		{
			PrintPDF();
		}


		/// <summary>
		/// Opens the Material date picker on the current selection's start date, or on today when
		/// there is no selection. The date is rebuilt as midnight UTC and converted to epoch
		/// milliseconds, because the picker both opens at and preselects that value.
		/// </summary>
		private void _SelectDate()
		{
			CategoryTotalsSelection aCatRange = m_aTotalsView.CurrentSelection;
			DateTime aDate = aCatRange?.StartDate ?? DateTime.Today;
			DateTime aTodayAtMidnight = new DateTime(aDate.Year, aDate.Month, aDate.Day, 0, 0, 0, DateTimeKind.Utc);
			long timeInMillisUtc = BotUtil.Bot.ToUnixEpoch(aTodayAtMidnight);

			var constraintsBuilder = new CalendarConstraints.Builder();
			constraintsBuilder.SetOpenAt(timeInMillisUtc);

			var datePicker = Google.Android.Material.DatePicker.MaterialDatePicker.Builder.DatePicker();
			datePicker.SetCalendarConstraints(constraintsBuilder.Build());
			datePicker.SetSelection(new Long(timeInMillisUtc));
			Google.Android.Material.DatePicker.MaterialDatePicker aDatePicker = datePicker.Build();

			// The listener receives the chosen day as epoch milliseconds and passes it to
			// GoToDate, which then raises Changed.
			aDatePicker.AddOnPositiveButtonClickListener(new PositiveButtonClickListener(m_aTotalsView));
			aDatePicker.Show(Activity.SupportFragmentManager, "aDatePicker");
		}


		private void _SelectDateRange()
		{
			BotDialogs.Choose(Activity, Resource.String.viewtotals_rangedialogtitle,
				Resource.Array.viewtotals_ranges,
				delegate (object aSender, Android.Content.DialogClickEventArgs aClick) {
					CategoryTotalsSelection aCatRange = m_aTotalsView.CurrentSelection;
					DateTime aDate = aCatRange?.StartDate ?? DateTime.Today;
					// The dialog's item index is offset by two before being cast to the range
					// enum, so item 0 maps to range value 2 and item 1 to value 3.
					CategoryTotalsRange nRange = (CategoryTotalsRange)(byte)(aClick.Which + 2);

					m_aTotalsView.SelectRange(nRange, aDate);
				}
			);
		}


		private void _SelectAccts()
		{
			CategoryAcctSelectionPanel aAcctSelectionPanel = new CategoryAcctSelectionPanel(m_aModel);

			MainActivity.Payments.ShowForm(aAcctSelectionPanel, null, Galvira.Forms.FormMode.OkCancel);
		}


		/// <summary>
		/// Moves back one level. With a parent category it climbs to that category's parent, which
		/// becomes null at the top, and stays in the same mode. Without one it returns to Home from
		/// any other mode. It returns whether anything changed.
		/// </summary>
		private bool _NavigateUp()
		{
			// If we are in a non-home screen, navigate to the home screen
			if (m_aParentCategory == null) {
				if (m_nMode == ViewTotalsMode.Home) {
					return false;
				}
				else {
					m_nMode = ViewTotalsMode.Home;
					_Refresh();
					return true;
				}
			}
			else {
				m_aParentCategory = m_aParentCategory.GetParentCategory();
				_Refresh();
				return true;
			}
		}


		/// <summary>
		/// Recalculates the totals and then redraws. In Home mode it also queues a second scroll,
		/// after the one _Refresh makes, that runs 10 ms later once layout has happened.
		/// </summary>
		private void _UpdateTotals()
		{
			m_aTotalsView.Calculate();
			_Refresh();

			if (m_nMode == ViewTotalsMode.Home) {
				// Need to have the scroll view update its scroll size before we scroll
				m_aChartScrollView.PostDelayed(_ScrollToCurrentSelection, 10);
			}
		}


		/// <summary>
		/// With no selection, it hides both arrows, clears the range text, sets the default title
		/// and stops without building a chart or list. Otherwise the chart and its renderer are
		/// rebuilt on every call, and a new list adapter is created for the current mode from the
		/// selection and the parent category path.
		/// </summary>
		private void _Refresh()
		{
			CategoryTotalsSelection aCatRange = m_aTotalsView.CurrentSelection;
			if (aCatRange == null) {
				m_aLeftButton.Visibility = ViewStates.Invisible;
				m_aRightButton.Visibility = ViewStates.Invisible;

				m_aRangeButton.Text = null;

				SetTitle(ViewName.GetViewDisplayName(ViewID.Totals));
				return;
			}
			else {
				// An arrow is shown only when the totals view reports a neighbouring period in
				// that direction.
				m_aLeftButton.Visibility = m_aTotalsView.HasPrev ? ViewStates.Visible : ViewStates.Invisible;
				m_aRightButton.Visibility = m_aTotalsView.HasNext ? ViewStates.Visible : ViewStates.Invisible;
			}

			BankingCharts aBankingCharts = new BankingChartsImpl(Activity);

			// Create the chart
			CategoryTotals[] aAllMonthlyTotals = m_aTotalsView.GetAllMonthlyTotals();
			CategoryTotalsSelection aCurSelection = m_aTotalsView.CurrentSelection;
			m_aChart = aBankingCharts.CreateCategoryTotalsChart(aAllMonthlyTotals, aCurSelection);

			// Create the chart renderer
			m_aChartView.Renderer = new ChartBarRenderer(m_aChart);

			// Update the controls
			m_aRangeButton.Text = aCatRange.Title;

			// Determine the parent category path
			string aParentCategoryPath = m_aParentCategory?.FullName;

			// Only Home shows the chart; the Budget, Income and Expense modes hide the scroll view
			// and list items under the parent category.
			switch (m_nMode) {
				case ViewTotalsMode.Home:
					m_aChartScrollView.Visibility = ViewStates.Visible;
					_ScrollToCurrentSelection();
					m_aListAdapter = new ViewTotalsHomeListAdapter(m_aTotalsView, aCatRange);

					SetTitle(ViewName.GetViewDisplayName(ViewID.Totals));
					break;

				case ViewTotalsMode.Budget:
					m_aChartScrollView.Visibility = ViewStates.Gone;
					m_aListAdapter = new ViewTotalsListAdapter(m_aTotalsView,
						aCatRange.GetBudgetListItems(aParentCategoryPath),
						CategoryIconSource,
						m_nMode);

					SetTitle(GetString(Resource.String.viewtotals_titlebudget));
					break;

				case ViewTotalsMode.Income:
					m_aChartScrollView.Visibility = ViewStates.Gone;
					m_aListAdapter = new ViewTotalsListAdapter(m_aTotalsView,
						aCatRange.GetIncomeListItems(aParentCategoryPath),
						CategoryIconSource,
						m_nMode);

					SetTitle(GetString(Resource.String.viewtotals_titleincome));
					break;

				case ViewTotalsMode.Expense:
					m_aChartScrollView.Visibility = ViewStates.Gone;
					m_aListAdapter = new ViewTotalsListAdapter(m_aTotalsView,
						aCatRange.GetExpenseListItems(aParentCategoryPath),
						CategoryIconSource,
						m_nMode);

					SetTitle(GetString(Resource.String.viewtotals_titleexpense));
					break;
			}

			SetListAdapter(m_aListAdapter, false);
		}

		#endregion




		#region Chart handlers

		/// <summary>
		/// Records the touch position and leaves the event unhandled so the click still fires.
		/// </summary>
		private void ChartView_Touch(object sender, View.TouchEventArgs e)
		{
			m_nTouchX = e.Event.GetX();
			e.Handled = false;    // let the click be handled later
		}


		/// <summary>
		/// Maps the recorded touch X to a chart column through the renderer and jumps to that
		/// column's month. A column with no month totals leaves the selection unchanged.
		/// </summary>
		private void ChartView_Click(object sender, EventArgs e)
		{
			ChartBarRenderer chartRenderer = (ChartBarRenderer)m_aChartView.Renderer;
			SKRect chartRect = m_aChartView.GetChartRect();

			int nColumn = chartRenderer.ComputeColumnIndex(chartRect, m_nTouchX);

			CategoryTotals monthTotals = m_aChart.GetMonthTotals(nColumn);
			if (monthTotals != null) {
				// Going to the date should automatically perform the update and refresh
				m_aTotalsView.GoToDate(monthTotals.StartDate);
			}
		}

		#endregion




		#region General private methods

		/// <summary>
		/// Scrolls only when a chart exists with a selected first column of zero or more, and only
		/// when the selected columns do not fit within the visible window from ScrollX to ScrollX
		/// plus Width. For example, with ScrollX 0, Width 1000 and a first column at left 1200, it
		/// scrolls to 1200 minus the chart view's left padding, so the first selected column sits
		/// at the left edge.
		/// </summary>
		private void _ScrollToCurrentSelection()
		{
			if (m_aChartScrollView != null &&
				  m_aChart != null &&
				  m_aChart.FirstColumnSelected >= 0 &&
				  m_aChartView != null) {
				ChartBarRenderer chartRenderer = (ChartBarRenderer)m_aChartView.Renderer;
				SKRect chartRect = m_aChartView.GetChartRect();
				SKRect firstColumnRect = chartRenderer.ComputeColumnRect(chartRect, m_aChart.FirstColumnSelected);
				SKRect lastColumnRect = chartRenderer.ComputeColumnRect(chartRect, m_aChart.LastColumnSelected);

				if (firstColumnRect.Left < m_aChartScrollView.ScrollX ||
					  lastColumnRect.Right > m_aChartScrollView.ScrollX + m_aChartScrollView.Width) {
					m_aChartScrollView.ScrollTo((int)firstColumnRect.Left - m_aChartView.PaddingLeft, 0);
				}
			}
		}

		#endregion


		#region PositiveButtonClickListener

		/// <summary>
		/// Holds the totals view so the picker's positive button can move the selection after the
		/// dialog closes.
		/// </summary>
		class PositiveButtonClickListener : Java.Lang.Object, Google.Android.Material.DatePicker.IMaterialPickerOnPositiveButtonClickListener
		{
			private CategoryTotalsView m_aTotalsView;

			public PositiveButtonClickListener(CategoryTotalsView aViewTotals)
			{
				m_aTotalsView = aViewTotals;
			}

			public void OnPositiveButtonClick(Java.Lang.Object p0)
			{
				// The picker delivers its selection as a boxed Java Long.
				Long result = (Long)p0;
				long timestamp = result.LongValue();       // timestamp is millis since Unix epoch
				DateTime date = BotUtil.Bot.FromUnixEpoch(timestamp);

				m_aTotalsView.GoToDate(date);
			}
		}

		#endregion
	}
}
