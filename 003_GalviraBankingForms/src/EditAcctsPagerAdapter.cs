/*
 * Supplies the pages of the account-editing ViewPager: the accounts page at position 0 and, unless
 * ModelOEM.NoGroups is set, the groups page at position 1. Both fragments are created once in the
 * constructor, and GetItem returns those same instances, so callers can use it to reach the live
 * page.
 */
using Android.Content;

using AndroidX.Fragment.App;

using Java.Lang;

using Galvira.FinModel;

namespace Galvira.BankingForms
{
    class EditAcctsPagerAdapter : FragmentPagerAdapter
    {
        #region Private Data

        private Context m_aContext;
        private EditAcctsFragment m_aAcctsFragment;
        private EditGroupsFragment m_aGroupsFragment;

        #endregion

        [System.Obsolete]
        public EditAcctsPagerAdapter(Context aContext, FragmentManager fm) : base(fm)
        {
            m_aContext = aContext;
            m_aAcctsFragment = new EditAcctsFragment();

            if (!ModelOEM.NoGroups)
            {
                m_aGroupsFragment = new EditGroupsFragment();
            }
        }

        #region IPagerAdapter

        public override int Count
        {
            get
            {
                // One page without groups, two with them; this count keeps the pager from asking
                // for position 1, where m_aGroupsFragment is null when groups are disabled.
                return ModelOEM.NoGroups ? 1 : 2;
            }
        }

        public override Fragment GetItem(int nPosition)
        {
            Fragment aFragment = null;

            switch (nPosition)
            {
                case 0:
                    aFragment = m_aAcctsFragment;
                    break;
                case 1:
                    aFragment = m_aGroupsFragment;
                    break;
            }

            return aFragment;
        }

        public override ICharSequence GetPageTitleFormatted(int nPosition)
        {
            switch (nPosition)
            {
                case 0:
                    return (m_aContext.Resources.GetTextFormatted(Resource.String.editacctspageradapter_editacctstab));
                case 1:
                    return (m_aContext.Resources.GetTextFormatted(Resource.String.editacctspageradapter_editgroupstab));
                // Any position other than 0 or 1 has no title.
                default:
                    return (null);
            }
        }
        #endregion
    }
}
