/*
 * Provides Android list adapters for account data: upcoming payments, search results, a home
 * summary of totals, per-category totals with gauge bars, and online traces. Each GetView inflates
 * a layout only when no recycled view is passed in, then rewrites the row's fields, so every field
 * that can differ between rows has to be set on each call. The totals adapters build their rows
 * from values fixed at construction and report item view types, which lets the list keep separate
 * recycled views per layout. ViewTotalsListAdapter also exposes static SetGauge helpers that turn
 * a ratio into a layout weight from 0 to 100.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Galvira.BotUtil;
using Galvira.FinModel;

using Android.Support.V4.App; // NotificationCompat
using Android.Support.V4.Content; 	// ContextCompat
using AndroidX = Android.Support.V4;

namespace Galvira.BankingForms
  {
	public class ViewOutlookListAdapter : PaymtListAdapter
	  {
		private AcctOutlookView		m_aModelView;

		public ViewOutlookListAdapter(AcctOutlookView aModelView) : base(aModelView, 0, true, false)
		  {
			m_aModelView = aModelView;
		  }

		/// <summary>
		/// The separator value is the total balance at the payment's date in the given currency; a
		/// null payment gives decimal.MinValue.
		/// </summary>
		protected override decimal GetSeparatorValue(Paymt aPaymt, String sCurrencyCode)
		  {
			if (aPaymt == null)
				return decimal.MinValue;

			return m_aModelView.GetTotalEntryBalance(aPaymt.Date.ToDateTime(), sCurrencyCode);
		  }

		protected override View GetPaymtView(int nPosition, Paymt aPaymt, View aView, ViewGroup aParentView)
		  {
			bool			fNewView = false;
			ImageView		aAlertIcon = null;
			Android.Support.V7.Widget.AppCompatImageView		aInnerIcon = null;
			TextView		aExtraText = null;
			TextView		aDetailText = null;

			// A recycled row is reused as it is; only a freshly inflated row is flagged, so that
			// the one-time setup below runs for it.
			if (aView == null)
			  {
				aView = Bot.Inflate(aParentView, Resource.Layout.viewacct_outlooklistitem);
				fNewView = true;
			  }

			aAlertIcon = aView.FindViewById<ImageView>(Resource.Id.viewoutlook_alerticon);
			aInnerIcon = aView.FindViewById<Android.Support.V7.Widget.AppCompatImageView>(Resource.Id.icon);
			TextView aPrimaryText = aView.FindViewById<TextView>(Resource.Id.viewacct_primarytext);
			aExtraText = aView.FindViewById<TextView>(Resource.Id.viewacct_secondarytext);
			aDetailText = aView.FindViewById<TextView>(Resource.Id.viewacct_valuetext);

			if (aInnerIcon != null)
			  {
				UpdateIconDrawable(aInnerIcon, aPaymt);
				aInnerIcon.Alpha = 1f;
			  }

			aPrimaryText.Text = aPaymt.ListPrimaryText;

			// The tinted alert drawable is set only on new rows because a recycled row keeps it;
			// its visibility is still updated for every payment below.
			if (fNewView)
			  {
				Drawable dLeftAlertIcon = Galvira.BotUtil.BotDrawable.CreateTintedDrawable(aAlertIcon.Context, Resource.Drawable.ic_alert_18dp, BotTheme.GetColor(aAlertIcon.Context, Resource.Attribute.shinyColorIconWarn, false));
				aAlertIcon.SetImageDrawable(dLeftAlertIcon);
			  }

			AcctAlarm aPaymtAlarm = aPaymt.Acct.Alarms.FindAlarm(aPaymt);
			aAlertIcon.Visibility = (aPaymtAlarm != null) ? ViewStates.Visible : ViewStates.Gone;

			String sCaption = aPaymt.Caption;

			// Payments that are AcctSto instances get their FreqShortString appended in
			// parentheses after the caption.
			AcctSto aPaymtSto = aPaymt as AcctSto;

			if (aPaymtSto != null)
			  {
				sCaption += " (" + aPaymtSto.FreqShortString + ")";
			  }

			aExtraText.Text = sCaption;

			decimal		nDecValue = aPaymt.DecValue;
			String		sDisplayText;

			// The currency is shown only when the payment's currency differs from the account's or
			// from the view's StatusCurrency; otherwise a bare amount is used.
			if (aPaymt.CurrencyCode != aPaymt.Acct.CurrencyCode || aPaymt.CurrencyCode != m_aModelView.StatusCurrency)
			  {
				sDisplayText = aPaymt.Model.FormatCurrency(nDecValue, aPaymt.CurrencyCode);
			  }
			else
			  {
				sDisplayText = Model.FormatAmount(nDecValue, aPaymt.CurrencyDecimals);
			  }

			Color		cAmount;

			// Zero counts as non-negative, so it is shown with a "+" and the plus colour.
			if (nDecValue < decimal.Zero)
				cAmount = ColorMinusAmount;
			else
			  {
				sDisplayText = "+" + sDisplayText;
				cAmount = ColorPlusAmount;
			  }

			aDetailText.Text = sDisplayText;
			aDetailText.SetTextColor(cAmount);

			return aView;
		  }
	  }

	public class ViewSearchListAdapter : StmtListAdapter
	  {
		public ViewSearchListAdapter(Galvira.FinModel.SearchView aModelView, CategoryIconSource aCategoryIconSource, int nItemResID) : base(aModelView, aCategoryIconSource, nItemResID, true, false)
		  {
		  }
	  }

	public class ViewTotalsHomeListAdapter : BaseAdapter
	  {
		public const int								ViewType_Budget = 0;
		public const int								ViewType_Income = 1;
		public const int								ViewType_Expense = 2;
		public const int								ViewType_Profit = 3;
		private const int								ViewType__Count = 4;
		private int[]									m_vnItemViewTypes;
		private CategoryTotalsView						m_aModelView;
		private DateTime								m_tStartDate;
		private string									m_sCurrency;
		private decimal									m_nTotalBudget;
		private decimal									m_nTotalIncome;
		private decimal									m_nTotalExpense;
		private decimal									m_nReferenceTotal;

		public ViewTotalsHomeListAdapter(CategoryTotalsView aTotalsView, CategoryTotalsSelection aTotalsSelection)
		  {
			// The totals are copied here, so later changes to the selection do not reach this
			// adapter.
			m_aModelView = aTotalsView;
			m_sCurrency = aTotalsView.Currency;
			m_tStartDate = aTotalsSelection.StartDate;

			m_nTotalBudget = aTotalsSelection.BudgetTotal;
			m_nTotalIncome = aTotalsSelection.IncomeTotal;
			// Negated so the expense is held as a positive amount (an ExpenseTotal of -900 is
			// stored as 900), which lets the profit row subtract it from income directly.
			m_nTotalExpense = -aTotalsSelection.ExpenseTotal;

			// The reference total ends up as the largest of budget, income and expense.
			m_nReferenceTotal = m_nTotalBudget;

			if (m_nTotalIncome > m_nReferenceTotal)
				m_nReferenceTotal = m_nTotalIncome;

			if (m_nTotalExpense > m_nReferenceTotal)
				m_nReferenceTotal = m_nTotalExpense;

			// The budget row exists only for a positive budget, so positions shift: with a budget
			// of 0, Count is 3 and position 0 is Income; otherwise Count is 4 and position 0 is
			// Budget.
			if (m_nTotalBudget > decimal.Zero)
			  {
				m_vnItemViewTypes = new int[] { ViewType_Budget, ViewType_Income, ViewType_Expense, ViewType_Profit };
			  }
			else
			  {
				m_vnItemViewTypes = new int[] { ViewType_Income, ViewType_Expense, ViewType_Profit };
			  }
		  }

		public override Java.Lang.Object GetItem(int nPosition)
		  {
			return null;
		  }

		public override long GetItemId(int nPosition)
		  {
			return 0L;
		  }

		public override bool HasStableIds
		  {
			get
			  {
				return false;
			  }
		  }

		public override bool AreAllItemsEnabled()
		  {
			return false;
		  }

		/// <summary>
		/// The profit row is disabled; the budget, income and expense rows are enabled.
		/// </summary>
		public override bool IsEnabled(int nPosition)
		  {
			int nItemViewType = GetItemViewType(nPosition);

			return (nItemViewType == ViewType_Budget || nItemViewType == ViewType_Income || nItemViewType == ViewType_Expense);
		  }

		public override int ViewTypeCount
		  {
			get
			  {
				// All four types are reported even when the budget row is absent, so each row type
				// keeps its own pool of recycled views.
				return ViewType__Count;
			  }
		  }

		public override int Count
		  {
			get
			  {
				return m_vnItemViewTypes.Length;
			  }
		  }

		public override int GetItemViewType(int nPosition)
		  {
			if (nPosition >= 0 && nPosition < m_vnItemViewTypes.Length)
			  {
				return m_vnItemViewTypes[nPosition];
			  }

			// Positions outside the row list give -1; _GetItemView then matches no case and fills
			// the row with a null label and a zero amount.
			return -1;
		  }

		public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
		  {
			int nItemViewType = GetItemViewType(nPosition);
			return _GetItemView(aConvertView, aParentView, nItemViewType);
		  }

		private View _GetItemView(View aConvertView, ViewGroup aParentView, int nItemViewType)
		  {
			if (aConvertView == null)
			  {
				aConvertView = Bot.Inflate(aParentView, Resource.Layout.viewtotals_listitem);
			  }

			TextView aLabelView = aConvertView.FindViewById<TextView>(Resource.Id.viewtotals_label);
			TextView aAmountView = aConvertView.FindViewById<TextView>(Resource.Id.viewtotals_amount);
			ImageView aDetailIndicatorView = aConvertView.FindViewById<ImageView>(Resource.Id.viewtotals_listdetailindicator);

			String sLabel = null;
			decimal nAmount = decimal.Zero;
			bool fShowIndicator = false;
			bool fEmphasis = false;
			Color cAmountColor = BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextPrimary, false);

			switch (nItemViewType)
			  {
				case ViewType_Budget:
					{
						sLabel = aParentView.Resources.GetString(Resource.String.viewtotalslistadapter_budget);
						nAmount = m_nTotalBudget;

						fShowIndicator = true;

						break;
					  }

				case ViewType_Income:
					{
						sLabel = aParentView.Resources.GetString(Resource.String.viewtotalslistadapter_income);
						nAmount = m_nTotalIncome;

						fShowIndicator = true;

						break;
					  }

				case ViewType_Expense:
					{
						sLabel = aParentView.Resources.GetString(Resource.String.viewtotalslistadapter_expense);
						nAmount = m_nTotalExpense;

						fShowIndicator = true;

						break;
					  }

				case ViewType_Profit:
					{
						sLabel = aParentView.Resources.GetString(Resource.String.viewtotalslistadapter_profit);
						// Example: income 1200 and stored expense 900 give 300 in the plus colour;
						// income 500 and expense 800 give -300 in the minus colour.
						nAmount = m_nTotalIncome - m_nTotalExpense;
						cAmountColor = BotTheme.GetColor(aParentView.Context, (nAmount < decimal.Zero) ? Resource.Attribute.shinyColorTextMinusAmount : Resource.Attribute.shinyColorTextPlusAmount, false);

						fEmphasis = true;

						break;
					  }
			  }

			aLabelView.Text = sLabel;
			// The typeface is set on every call because a recycled row may have come from the bold
			// profit row.
			aLabelView.SetTypeface(Typeface.Default, fEmphasis ? TypefaceStyle.Bold : TypefaceStyle.Normal);
			aAmountView.Text = ModelSession.Singleton.Model.FormatCurrency(nAmount, m_sCurrency);
			aAmountView.SetTextColor(cAmountColor);
			aAmountView.SetTypeface(Typeface.Default, fEmphasis ? TypefaceStyle.Bold : TypefaceStyle.Normal);
			// Invisible rather than Gone keeps the indicator's space in the layout on the profit
			// row.
			aDetailIndicatorView.Visibility = fShowIndicator ? ViewStates.Visible : ViewStates.Invisible;

			return aConvertView;
		  }
	  }

	public class ViewTotalsListAdapter : BaseAdapter
	  {
		private Model										m_aModel;
		private string										m_sCurrency;
		private CategoryIconSource							m_aIconSource;
		/// <summary>
		/// The rows to show; each row's ItemType decides its layout, its view type and whether it
		/// is enabled.
		/// </summary>
		private CategoryTotalsItem[]						m_vItems;
		private ViewTotalsMode								m_nMode;

		public ViewTotalsListAdapter(CategoryTotalsView aTotalsView, CategoryTotalsItem[] vItems, CategoryIconSource aIconSource, ViewTotalsMode nMode)
		  {
			m_aModel = aTotalsView.Model;
			m_sCurrency = aTotalsView.Currency;
			m_vItems = vItems;
			m_aIconSource = aIconSource;
			m_nMode = nMode;
		  }

		public override int Count
		  {
			get
			  {
				return m_vItems.Length;
			  }
		  }

		public override Java.Lang.Object GetItem(int nPosition)
		  {
			return null;
		  }

		public override long GetItemId(int nPosition)
		  {
			return 0L;
		  }

		public override bool HasStableIds
		  {
			get
			  {
				return false;
			  }
		  }

		public override bool AreAllItemsEnabled()
		  {
			return false;
		  }

		public override bool IsEnabled(int nPosition)
		  {
			CategoryTotalsItem aItem = m_vItems[nPosition];

			// Subheading rows, and any type not listed here, are disabled.
			return (aItem.ItemType == CategoryTotalsItemType.Heading || aItem.ItemType == CategoryTotalsItemType.Top || aItem.ItemType == CategoryTotalsItemType.Item || aItem.ItemType == CategoryTotalsItemType.Total);
		  }

		public override int ViewTypeCount
		  {
			get
			  {
				// GetItemViewType uses the ItemType cast to int directly, so every item type shown
				// here must map to a value from 0 to 7.
				return 8;
			  }
		  }

		public override int GetItemViewType(int nPosition)
		  {
			return (int)m_vItems[nPosition].ItemType;
		  }
        
		public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
		  {
			CategoryTotalsItem			aItem = m_vItems[nPosition];

			switch (aItem.ItemType)
			  {
				case CategoryTotalsItemType.Heading:
					{
						return _GetItemView(aConvertView, aParentView, Resource.Layout.viewtotals_listheading, aItem);
					  }

				case CategoryTotalsItemType.Subheading:
					{
						return _GetSubheadingView(aConvertView, aParentView, aItem.Label);
					  }

				case CategoryTotalsItemType.Top:
				case CategoryTotalsItemType.Total:
				case CategoryTotalsItemType.Item:
					{
						return _GetItemView(aConvertView, aParentView, Resource.Layout.viewtotals_listgaugeitem, aItem);
					  }

				// Item types without a layout yield null.
				default:
					{
						return null;
					  }
			  }
		  }

		/// <summary>
		/// Positions outside the item array return null instead of throwing; GetPaymt below follows
		/// the same rule.
		/// </summary>
		public Category GetCategory(int nPosition)
		  {
			if (nPosition >= 0 && nPosition < m_vItems.Length)
			  {
				return m_vItems[nPosition].Category;
			  }

			return null;
		  }

		public Paymt GetPaymt(int nPosition)
		  {
			if (nPosition >= 0 && nPosition < m_vItems.Length)
			  {
				return m_vItems[nPosition].Paymt;
			  }

			return null;
		  }

		private View _GetSubheadingView(View aConvertView, ViewGroup aParentView, String sText)
		  {
			if (aConvertView == null)
			  {
				aConvertView = Bot.Inflate(aParentView, Resource.Layout.viewtotals_listsubheading);
			  }

			aConvertView.FindViewById<TextView>(Android.Resource.Id.Text1).Text = sText;

			return aConvertView;
		  }

		private View _GetItemView(View aConvertView, ViewGroup aParentView, int nResID, CategoryTotalsItem aItem)
		  {
			if (aConvertView == null)
			  {
				aConvertView = Bot.Inflate(aParentView, nResID);
			  }

			ImageView aIconView = aConvertView.FindViewById<ImageView>(Android.Resource.Id.Icon);
			TextView aLabelView = aConvertView.FindViewById<TextView>(Resource.Id.viewtotals_label);
			TextView aAmountView = aConvertView.FindViewById<TextView>(Resource.Id.viewtotals_amount);
			View aGaugeView = aConvertView.FindViewById(Resource.Id.viewtotals_gauge);

			// The icon is set only when the row layout has an icon view and the item names an
			// icon.
			if (aIconView != null && aItem.IconName != null)
			  {
				aIconView.SetImageDrawable(m_aIconSource.GetIcon(aItem.IconName));
			  }

			aLabelView.Text = aItem.Label;

			String sAmount;

			// In budget mode with a positive budget, the text is the value as a plain amount, then
			// "/", then the budget with currency; otherwise only the value with currency is shown.
			if (m_nMode == ViewTotalsMode.Budget && aItem.Budget > decimal.Zero)
			  {
				sAmount = m_aModel.FormatAmount(aItem.DecValue, m_sCurrency) + "/" + m_aModel.FormatCurrency(aItem.Budget, m_sCurrency);
			  }
			else
			  {
				sAmount = m_aModel.FormatCurrency(aItem.DecValue, m_sCurrency);
			  }

			aAmountView.Text = sAmount;

			if (aGaugeView != null)
			  {
				SetGauge(aGaugeView, aItem.Gauge);

				// The info colour is the default and stays in place outside budget mode.
				int nGaugeBackColorAttrResID = Resource.Attribute.shinyColorIconInfo;

				if (m_nMode == ViewTotalsMode.Budget)
				  {
					switch (aItem.BudgetRating)
					  {
						case CategoryTotalsBudgetRating.Unplanned:
							{
								nGaugeBackColorAttrResID = Resource.Attribute.shinyColorIconInfo;
								break;
							  }

						case CategoryTotalsBudgetRating.Keep:
							{
								nGaugeBackColorAttrResID = Resource.Attribute.shinyColorIconSuccess;
								break;
							  }

						case CategoryTotalsBudgetRating.Caution:
							{
								nGaugeBackColorAttrResID = Resource.Attribute.shinyColorIconWarn;
								break;
							  }

						case CategoryTotalsBudgetRating.Exceeded:
							{
								nGaugeBackColorAttrResID = Resource.Attribute.shinyColorIconError;
								break;
							  }
					  }
				  }

				aGaugeView.SetBackgroundColor(BotTheme.GetColor(aParentView.Context, nGaugeBackColorAttrResID, false));
			  }

			return aConvertView;
		  }

		public static void SetGauge(View aGaugeView, decimal nValue, decimal nReference)
		  {
			if (aGaugeView == null)
				return;

			// A negative reference flips both signs, so a value of -30 against a reference of -60
			// gives a ratio of 0.5, the same as 30 against 60.
			if (nReference < decimal.Zero)
			  {
				nReference = -nReference;
				nValue = -nValue;
			  }

			// A reference of zero gives 0 rather than dividing by zero; for example, 50 against
			// 200 gives 0.25.
			decimal		nGauge = (nReference > decimal.Zero) ? (nValue / nReference) : decimal.Zero;

			SetGauge(aGaugeView, nGauge);
		  }

		public static void SetGauge(View aGaugeView, decimal nGauge)
		  {
			// The ratio is scaled to a percentage and clamped to 0..100, so 0.25 becomes weight
			// 25, 1.4 becomes 100, and -0.2 becomes 0.
			nGauge *= new decimal(100);

			if (nGauge > new decimal(100))
				nGauge = new decimal(100);
			else if (nGauge < decimal.Zero)
				nGauge = decimal.Zero;

			// The cast requires the gauge to sit in a LinearLayout, otherwise it throws
			// InvalidCastException; assigning the params back makes the view apply the new weight.
			LinearLayout.LayoutParams lp = (LinearLayout.LayoutParams)aGaugeView.LayoutParameters;
			lp.Weight = (float)nGauge;
			aGaugeView.LayoutParameters = lp;
		  }
	  }

	public class ViewTracesListAdapter : ModelObjectListAdapter
    {
        private StatusIconSource            m_aIconSource;

        public ViewTracesListAdapter() : base(0, 0)
          {
          }

        public OnlineTrace GetTraceAt(int nPosition)
          {
            return (OnlineTrace)GetObjectAt(nPosition);
            }

        protected override Drawable GetIconDrawable(Context aContext, ModelObject aMob)
          {
            // The icon source is created on first use with the context of that call, then reused
            // for all later rows.
            if (m_aIconSource == null)
              {
                m_aIconSource = new StatusIconSource(aContext);
                }

            OnlineTrace aTrace = (OnlineTrace)aMob;

            // The row icon is the WorstIcon over the trace's docket items.
            return m_aIconSource.GetDocketIcon(aTrace.DocketItems.WorstIcon);
            }
      }
  }
