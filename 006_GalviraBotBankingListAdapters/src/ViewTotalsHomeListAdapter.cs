/*
 * Supplies a short, fixed list of totals rows for an Android list: an optional budget row, then
 * income, expense and profit. The constructor copies the totals out of the selection once and
 * picks the row order. GetItemViewType maps a position to its row kind through that order. GetView
 * reuses or inflates a single shared layout and fills in the label, formatted amount, text color,
 * weight and detail indicator for that kind. Rows have no backing objects, so a row's meaning
 * comes only from its view type.
 */
using System;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Galvira.BankingViews;
using Galvira.BankingForms;
using Galvira.FinModel;
using Galvira.BotUtil;

namespace Galvira.BotBanking.ListAdapters
{   
    public class ViewTotalsHomeListAdapter : BaseAdapter
    {   
        public const int ViewType_Budget = 0;
        public const int ViewType_Income = 1;
        public const int ViewType_Expense = 2;
        public const int ViewType_Profit = 3;

        private const int ViewType__Count = 4;

        private int[] m_vnItemViewTypes;
        private CategoryTotalsView m_aModelView;
        private DateTime m_tStartDate;
        private String m_sCurrency;
        private decimal m_nTotalBudget;
        private decimal m_nTotalIncome;
        private decimal m_nTotalExpense;
        private decimal m_nReferenceTotal;

        public ViewTotalsHomeListAdapter(CategoryTotalsView aTotalsView, CategoryTotalsSelection aTotalsSelection)
        {
            m_aModelView = aTotalsView;
            m_sCurrency = aTotalsView.Currency;
            m_tStartDate = aTotalsSelection.StartDate;
            m_nTotalBudget = aTotalsSelection.BudgetTotal;
            m_nTotalIncome = aTotalsSelection.IncomeTotal;
            // The expense total is negated and kept positive, so an ExpenseTotal of -250 is stored
            // as 250 and the profit row can subtract it from income.
            m_nTotalExpense = -aTotalsSelection.ExpenseTotal;
            m_nReferenceTotal = m_nTotalBudget;

            if (m_nTotalIncome > m_nReferenceTotal)
                m_nReferenceTotal = m_nTotalIncome;
            
            if (m_nTotalExpense > m_nReferenceTotal)
                m_nReferenceTotal = m_nTotalExpense;

            // The budget row appears only when the budget is above zero. With a zero or negative
            // budget there are three rows, and position 0 is Income instead of Budget.
            if (m_nTotalBudget > 0)
                m_vnItemViewTypes = new int[] { ViewType_Budget, ViewType_Income, ViewType_Expense, ViewType_Profit };
            else
                m_vnItemViewTypes = new int[] { ViewType_Income, ViewType_Expense, ViewType_Profit };
        }

        /// <summary>
        /// There is no object behind a row; a row is identified only by the view type at its
        /// position.
        /// </summary>
        public override Java.Lang.Object GetItem(int nPosition)
        {
            return null;
        }

        public override long GetItemId(int nPosition)
        {
            return 0;
        }

        public override bool HasStableIds
        {
            get { return false; }
        }

        public override bool AreAllItemsEnabled()
        {
            return false;
        }

        /// <summary>
        /// Only the budget, income and expense rows are clickable. The profit row and out-of-range
        /// positions, which have view type -1, are disabled.
        /// </summary>
        public override bool IsEnabled(int nPosition)
        {
            int nViewType = GetItemViewType(nPosition);
            return (nViewType == ViewType_Budget || nViewType == ViewType_Income || nViewType == ViewType_Expense);
        }

        /// <summary>
        /// All four types are reported even when the budget row is missing, because the type
        /// constants are fixed values and each must be below this count.
        /// </summary>
        public override int ViewTypeCount
        {   
            get { return ViewType__Count; }
        }

        public override int Count
        {
            get { return m_vnItemViewTypes.Length; }
        }

        public override int GetItemViewType(int nPosition)
        {
            if (nPosition >= 0 && nPosition < m_vnItemViewTypes.Length)
                return m_vnItemViewTypes[nPosition];
            // An out-of-range position yields -1. GetView then matches no case and shows a row
            // with a null label and an amount of zero.
            return -1;
        }            

        public override global::Android.Views.View GetView(int nPosition, global::Android.Views.View aConvertView, global::Android.Views.ViewGroup aParentView)
        {
            int nItemViewType = GetItemViewType(nPosition);
            return _GetItemView(aConvertView, aParentView, nItemViewType);
        }

        /// <summary>
        /// Every row kind shares one layout, so a recycled view from any row can be reused. For
        /// that reason each call sets every field again: label, typeface, color and indicator.
        /// </summary>
        private View _GetItemView(View aConvertView, ViewGroup aParentView, int nItemViewType)
        {   
            View aItemView = aConvertView;

            if (aItemView == null)
                aItemView = Bot.Inflate(aParentView, Resource.Layout.viewtotals_listitem);

            TextView aLabelView = aItemView.FindViewById<TextView>(Resource.Id.viewtotals_label);
            TextView aAmountView = aItemView.FindViewById<TextView>(Resource.Id.viewtotals_amount);
            ImageView aIndicatorView = aItemView.FindViewById<ImageView>(Resource.Id.viewtotals_listdetailindicator);

            String sLabel = null;
            decimal nValue = 0;
            bool bDetailIndicator = false;
            bool bBold = false;
            // The default primary color is applied on each call, so a recycled view that last
            // showed the profit row loses its plus or minus color.
            Color nTextColor = BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextPrimary, false);

            switch (nItemViewType)
            {
                case ViewType_Budget:
                    sLabel = aParentView.Resources.GetString(Resource.String.viewtotalslistadapter_budget);
                    nValue = m_nTotalBudget;
                    bDetailIndicator = true;
                    break;
                case ViewType_Income:
                    sLabel = aParentView.Resources.GetString(Resource.String.viewtotalslistadapter_income);
                    nValue = m_nTotalIncome;
                    bDetailIndicator = true;
                    break;
                case ViewType_Expense:
                    sLabel = aParentView.Resources.GetString(Resource.String.viewtotalslistadapter_expense);
                    nValue = m_nTotalExpense;
                    bDetailIndicator = true;
                    break;
                case ViewType_Profit:
                    sLabel = aParentView.Resources.GetString(Resource.String.viewtotalslistadapter_profit);
                    // The profit is income minus the positive expense. For example, 1000 - 250 =
                    // 750 is shown in the plus color, while 200 - 300 = -100 is shown in the minus
                    // color.
                    nValue = m_nTotalIncome - m_nTotalExpense;
                    nTextColor = BotTheme.GetColor(aParentView.Context, nValue < 0 ? Resource.Attribute.shinyColorTextMinusAmount : Resource.Attribute.shinyColorTextPlusAmount, false);
                    bBold = true;
                    break;          
            }
            
            aLabelView.Text = sLabel;
            // Only the profit row is bold; the other rows are reset to normal so that bold does
            // not carry over through recycling.
            aLabelView.SetTypeface(Typeface.Default, (bBold ? TypefaceStyle.Bold : TypefaceStyle.Normal));

            aAmountView.Text = ModelAmount.FormatCurrency(nValue, m_sCurrency);
            aAmountView.SetTextColor(nTextColor);
            aAmountView.SetTypeface(Typeface.Default, (bBold ? TypefaceStyle.Bold : TypefaceStyle.Normal));

            // Invisible, unlike Gone, keeps the indicator's space, so the profit row lines up with
            // the rows that show it.
            aIndicatorView.Visibility =
                bDetailIndicator ? ViewStates.Visible : ViewStates.Invisible;
            
            return aItemView;
        }
    }
}
