/*
 * Presents a precomputed array of category totals items as list rows, where each item's type
 * selects both its view type and its layout. GetView dispatches on that type: select items use a
 * heading layout, subheadings a text-only layout, and toggle and summary-bar items a gauge layout.
 * _GetItemView fills in the icon, label and amount, and, when the layout contains a gauge, its
 * width and color, both of which depend on the mode. The public static SetGauge overloads turn a
 * value into a layout weight from 0 to 100. GetCategory and GetPaymt map a position back to the
 * item's model data.
 */
using System;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Galvira.BankingViews;
using Galvira.BankingForms;
using Galvira.FinModel;
using Galvira.BotUtil;

namespace Galvira.BotBanking.ListAdapters
{   
    public class ViewTotalsListAdapter : BaseAdapter
    {   
        private Model m_aModel;
        private String m_sCurrency;
        private CategoryIconSource m_aIconSource;
        private CategoryTotalsItem[] m_vItems;
        private ViewTotalsMode m_nMode;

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
        /// Subheadings and any type outside these four cannot be clicked.
        /// </summary>
        public override bool IsEnabled(int nPosition)
        {
            CategoryTotalsItem aItem = m_vItems[nPosition];
            return (aItem.ItemType == CategoryTotalsItemType.CategorySelectItem ||
                aItem.ItemType == CategoryTotalsItemType.CategoryToggleItem ||
                aItem.ItemType == CategoryTotalsItemType.SummaryBarItem ||
                aItem.ItemType == CategoryTotalsItemType.BudgetBarItem);
        }
        
        public override int ViewTypeCount
        {   
            // GetItemViewType returns the item type's integer value, and Android requires every
            // view type to lie in 0 to ViewTypeCount-1. Every CategoryTotalsItemType value
            // therefore has to fall between 0 and 7.
            get { return 8; }
        }

        public override int GetItemViewType(int nPosition)
        {
            return (int)m_vItems[nPosition].ItemType;
        }
        
        public override global::Android.Views.View GetView(int nPosition, global::Android.Views.View aConvertView, global::Android.Views.ViewGroup aParentView)
        {
            CategoryTotalsItem aItem = m_vItems[nPosition];
            
            switch (aItem.ItemType)
            {
                case CategoryTotalsItemType.CategorySelectItem:
                    return _GetItemView(aConvertView, aParentView, Resource.Layout.viewtotals_listheading, aItem);
                case CategoryTotalsItemType.SubheadingItem:
                    return _GetSubheadingView(aConvertView, aParentView, aItem.Label);
                case CategoryTotalsItemType.CategoryToggleItem:     // the model's BudgetBarItem too
                case CategoryTotalsItemType.SummaryBarItem:
                    return _GetItemView(aConvertView, aParentView, Resource.Layout.viewtotals_listgaugeitem, aItem);
            }

            return null;
        }

        /// <summary>
        /// Returns null for a position outside the array, such as -1.
        /// </summary>
        public Category GetCategory(int nPosition)
        {
            if (nPosition >= 0 && nPosition < m_vItems.Length)
                return m_vItems[nPosition].Category;
            return null;
        }

        public Paymt GetPaymt(int nPosition)
        {
            if (nPosition >= 0 && nPosition < m_vItems.Length)
                return m_vItems[nPosition].Paymt;
            return null;
        }
        
        /// <summary>
        /// The subheading layout is expected to contain a TextView with Android's built-in text1
        /// id.
        /// </summary>
        private View _GetSubheadingView(View aConvertView, ViewGroup aParentView,
            String sText)
        {
            View aSubheadingView = aConvertView;

            if (aSubheadingView == null)
                aSubheadingView = Bot.Inflate(aParentView, Resource.Layout.viewtotals_listsubheading);

            TextView aTextView = aSubheadingView.FindViewById<TextView>(global::Android.Resource.Id.Text1);
            aTextView.Text = sText;

            return aSubheadingView;
        }

        private View _GetItemView(View aConvertView, ViewGroup aParentView,
            int nResID, CategoryTotalsItem aItem)
        {
            View aItemView = aConvertView;

            if (aItemView == null)
                aItemView = Bot.Inflate(aParentView, nResID);

            // The icon and gauge lookups may return null, because the heading and gauge layouts do
            // not both contain these views.
            ImageView aIconView = aItemView.FindViewById<ImageView>(global::Android.Resource.Id.Icon);
            TextView aLabelView = aItemView.FindViewById<TextView>(Resource.Id.viewtotals_label);
            TextView aAmountView = aItemView.FindViewById<TextView>(Resource.Id.viewtotals_amount);
            View aBudgetGaugeView = aItemView.FindViewById(Resource.Id.viewtotals_gauge);
            
            // An icon is set only when the layout has an icon view and the item names an icon.
            if (aIconView != null && aItem.IconName != null)
            {
                Drawable aIconDrawable = m_aIconSource.GetIcon(aItem.IconName);
                aIconView.SetImageDrawable(aIconDrawable);
            }

            aLabelView.Text = aItem.Label;

            String sAmount;
            // In Budget mode with a positive budget, the item value (formatted by FormatAmount)
            // and the budget (formatted by FormatCurrency) are joined with a slash. In every other
            // case only the value is shown, formatted by FormatCurrency.
            if (m_nMode == ViewTotalsMode.Budget && aItem.Budget > 0)
            {
                sAmount =
                    ModelAmount.FormatAmount(aItem.DecValue, m_sCurrency) + "/" +
                    ModelAmount.FormatCurrency(aItem.Budget, m_sCurrency);
            }
            else
            {
                sAmount =
                    ModelAmount.FormatCurrency(aItem.DecValue, m_sCurrency);
            }

            aAmountView.Text = sAmount;

            if (aBudgetGaugeView != null)
            {
                SetGauge(aBudgetGaugeView, aItem.Gauge);
                
                // Outside Budget mode every gauge uses the info color. In Budget mode the rating
                // selects the color: None gives info, Little success, Mid warn and High error.
                int nColor = Resource.Attribute.shinyColorIconInfo;
                if (m_nMode == ViewTotalsMode.Budget)
                {
                    switch (aItem.BudgetRating)
                    {
                        case CategoryTotalsBudgetRating.None:
                            nColor = Resource.Attribute.shinyColorIconInfo;
                            break;
                        case CategoryTotalsBudgetRating.Little:
                            nColor = Resource.Attribute.shinyColorIconSuccess;
                            break;
                        case CategoryTotalsBudgetRating.Mid:
                            nColor = Resource.Attribute.shinyColorIconWarn;
                            break;
                        case CategoryTotalsBudgetRating.High:
                            nColor = Resource.Attribute.shinyColorIconError;
                            break;
                    }
                }

                // The color is set on every call because a recycled gauge view keeps the color
                // from its previous row.
                aBudgetGaugeView.SetBackgroundColor(BotTheme.GetColor(aParentView.Context, nColor, false));
            }
            
            return aItemView;
        }

        /// <summary>
        /// A negative reference flips the signs of both numbers, so the ratio keeps its meaning.
        /// For example, value -30 with reference -120 gives 30/120 = 0.25, the same as 30 with 120.
        /// A zero reference gives a gauge of 0. This overload ignores a null view; the other
        /// overload does not.
        /// </summary>
        public static void SetGauge(View aGaugeView, decimal nValue, decimal nReference)
        {
            if (aGaugeView == null) { return; }
            
            if (nReference < 0) { nReference = -nReference; nValue = -nValue; }
            decimal nGauge = nReference > 0 ? nValue / nReference : 0;
            SetGauge(aGaugeView, nGauge);
        }
        
        /// <summary>
        /// The fraction is scaled to a percentage and clamped: 0.25 becomes weight 25, 1.3 becomes
        /// 100 and -0.2 becomes 0. The gauge's parent must be a LinearLayout, or the cast fails.
        /// Assigning LayoutParameters back makes Android lay the view out again with the new
        /// weight.
        /// </summary>
        public static void SetGauge(View aGaugeView, decimal nGauge)
        {
            nGauge *= 100;
            if (nGauge > 100) { nGauge = 100; } 
            else if (nGauge < 0) { nGauge = 0; }
            
            LinearLayout.LayoutParams aLayoutParams = (LinearLayout.LayoutParams) aGaugeView.LayoutParameters;
            aLayoutParams.Weight = (float) nGauge;
            aGaugeView.LayoutParameters = aLayoutParams;
        }
    }
}
