/*
 * Shows account statement entries as payment rows, adding a category icon, a flag icon and a third
 * text line. The base payment adapter builds each row; GetPaymtView then fills the flag and
 * tertiary text views when the item layout has them. The two icon overrides pick the row icon from
 * the injected category icon source and tint it by the entry's category colour. With no category
 * source, GetItemDrawable gives null and the base icon is left untinted.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.Widget;
using AndroidX.Core.Widget;
using AndroidX.Core.Graphics.Drawable;

using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.Crypto;
using Galvira.FinModel;
using Galvira.BotUtil;

using Math = System.Math;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;

namespace Galvira.BotBanking.ListAdapters
{
	public class StmtListAdapter : PaymtListAdapter
    {
        // view constructors
        // -----------------------------------------------------------

        public StmtListAdapter(IModelObjectView aModelView, CategoryIconSource aCategoryIconSource,
            int nItemResID, bool fWithStatusItem, bool fIconClickable) : 
            base(aModelView, nItemResID, fWithStatusItem, fIconClickable)
        {
            // May be null; both icon overrides check it and then add no category icon or tint.
            this.m_aCategoryIconSource = aCategoryIconSource;
        }

        // protected methods
        // -----------------------------------------------------------

        /// <summary>
        /// Update the list item icon view icon.
        /// </summary>
        protected override void UpdateIconDrawable(AppCompatImageView aIconView, Paymt aPaymt)
        {
            // The base runs first so that the tint and background set below replace whatever it
            // applied.
            base.UpdateIconDrawable(aIconView, aPaymt);

            // tint icon form entry category
            
            if (ModelOEM.Shiny && m_aCategoryIconSource != null)
            {
                // The Shiny branch applies only with a category source, because the tint colour
                // comes from it.
                Color aTintColor = m_aCategoryIconSource.GetTintColor(aPaymt.UserCategoryIconColor);
                ColorStateList aTintList = ColorStateList.ValueOf(aTintColor);
                // The background keeps the tint's RGB at a tenth of its alpha: an opaque tint with
                // A=255 gives 25.5, which Math.Round makes 26.
                Color aBackColor = new Color(aTintColor.R, aTintColor.G, aTintColor.B, (byte)Math.Round(aTintColor.A * 0.10));

                ImageViewCompat.SetImageTintList(aIconView, aTintList);
                aIconView.SetBackgroundColor(aBackColor);
            }
        }

        /// <summary>
        /// Get the Drawable to use for the icon for the given model object.
        /// </summary>
        protected override Drawable GetItemDrawable(Context aContext, Paymt aPaymt)
        {
            // Stays null when there is no category source, so the row gets no category drawable.
            Drawable aDrawable = null;

            if (m_aCategoryIconSource != null)
            {
                string sIconName = aPaymt.UserCategoryIconName;
                aDrawable = m_aCategoryIconSource.GetIcon(sIconName);
            }

            return aDrawable;
        }

        protected override View GetPaymtView(int nPosition, Paymt aPaymt, View aView, ViewGroup aParentView)
        {
            View aListItemView = base.GetPaymtView(nPosition, aPaymt, aView, aParentView);
            // The cast requires every Paymt in this adapter to be an AcctStmtEntry; any other type
            // throws InvalidCastException.
            AcctStmtEntry aStmtEntry = (AcctStmtEntry)aPaymt;

            // flag icon

            ImageView aFlagIconView = aListItemView.FindViewById<ImageView>(Resource.Id.viewacct_flagicon);

            // The flag and tertiary views exist only in some item layouts, so each is filled only
            // when found.
            if (aFlagIconView != null)
            {
                aFlagIconView.SetImageDrawable(GetFlagDrawable(aParentView.Context, aStmtEntry.Flag));
            }

            // tertiary text line

            TextView aTertiaryTextView = aListItemView.FindViewById<TextView>(Resource.Id.viewacct_tertiarytext);

            if (aTertiaryTextView != null)
            {
                aTertiaryTextView.Text = aStmtEntry.ListTertiaryText;
                // Ghost entries use the ghost secondary colour; others use the normal secondary
                // foreground.
                aTertiaryTextView.SetTextColor(aPaymt.IsGhost ? ColorListSecondaryGhost : ColorListSecondaryFore);
            }

            return aListItemView;
        }

        // fields
        // -----------------------------------------------------------

        CategoryIconSource m_aCategoryIconSource;
    }
}
