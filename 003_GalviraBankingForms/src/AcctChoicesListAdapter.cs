using Galvira.FinModel;

#if __ANDROID__
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Util;

namespace Galvira.BankingForms
{
    /// <summary>
    /// An <see cref="IAcctChoicesListAdapter"/> to be used by Android ListViews.
    /// It's a <see cref="ModelObjectListAdapter"/> that provides ListView 
    /// choice-related functionality.  It is a <see cref="IModelObjectListAdapter"/>
    /// that is specialized for Android.
    /// </summary>
    public class AcctChoicesListAdapter : ModelObjectListAdapter, IAcctChoicesListAdapter
    {
        #region ************************** Instance Data ********************************

        bool m_fOnlyAcctsSelectable;

        #endregion ************************* Instance Data ********************************


        #region ********************* Constructors *********************************

        public AcctChoicesListAdapter(
            int nListItemLayout,
            bool fOnlyAcctsSelectable = false
            ) : base(nListItemLayout, nListItemLayout)
        {
            m_fOnlyAcctsSelectable = fOnlyAcctsSelectable;
        }

        public AcctChoicesListAdapter(
            bool fOnlyAcctsSelectable = false
            ) : this(Resource.Layout.acctchoicelistitem, fOnlyAcctsSelectable)
        {
        }

        #endregion ******************* Constructors *********************************


        /// <summary>
        /// Returns the <see cref="Acct"/> at the given position, or null if
        /// the item at that position is not an <see cref="Acct"/>.
        /// </summary>
        public Acct GetAcct(int nPosition)
        {
            return GetObjectAt(nPosition) as Acct;
        }

        /// <summary>
        /// Returns the <see cref="AcctChoice"/> at the given position.
        /// </summary>
        public AcctChoice GetAcctChoice(int nPosition)
        {
            return (AcctChoice)GetObjectAt(nPosition);
        }

        /// <summary>
        /// Set the list items in this ListAdapter.  If the passed object
        /// is null, the ListAdapter will be set to be empty.
        /// </summary>
        public void SetAcctChoices(AcctChoice[] vChoices)
        {
            ModelObject[] items = vChoices == null ? new AcctChoice[] { } : vChoices;
            SetItems(items);
        }

        protected override Drawable GetIconDrawable(Context aContext, ModelObject aMob)
        {
            var aChoice = (AcctChoice)aMob;
            var iconDrawable = AcctLogoSource.LoadIconDrawable(aContext, aChoice.AcctIconName);
            return iconDrawable;
        }
        /// <summary>
        /// Present the icon and text in a special style for each type of choice
        /// </summary>
        /// <param name="aView">View shown in UI</param>
        /// <param name="aMob">Model object matching <paramref name="aView">View</paramref></param>
        protected override void FillViewExtras(View aView, ModelObject aMob)
        {
            var aImageView = aView.FindViewById<Android.Widget.ImageView>(Android.Resource.Id.Icon);
            var aTextView = aView.FindViewById<Android.Widget.TextView>(Android.Resource.Id.Text1);
            AcctChoice aChoice = (AcctChoice)aMob;

            switch (aChoice.ChoiceType)
            {
                case AcctChoiceType.Account:
                    if (aImageView != null) aImageView.Visibility = ViewStates.Visible;
                    if (aTextView != null) aTextView.SetTextSize(ComplexUnitType.Sp, 14);
                    break;
                case AcctChoiceType.Unsafe:
                case AcctChoiceType.NewAccount:
                    if (aImageView != null) aImageView.Visibility = ViewStates.Gone;
                    if (aTextView != null) aTextView.SetTextSize(ComplexUnitType.Sp, 20);
                    break;
                default:
                    break;
            }
        }

        #region *************** Overridden ListAdapter Methods ****************

        // Tell the ListView if it can expect all the items to be enabled.
        // Headers and Separators are not enabled.
        public override bool AreAllItemsEnabled()
        {
            return false;
        }

        // Tell the ListView if this is item position is clickable.
        public override bool IsEnabled(int nPosition)
        {
            bool bEnabled = true;

            if (m_fOnlyAcctsSelectable)
            {
                // If we can only touch Accts, then don't be enabled for
                // account choices that aren't Accts in the ListView.
                AcctChoice choice = GetAcctChoice(nPosition);
                bEnabled =
                    (choice.ChoiceType == AcctChoiceType.Account);
            }

            return bEnabled;
        }

        #endregion ************** Overridden ListAdapter Methods ****************
    }
}
#endif //#if __ANDROID__
