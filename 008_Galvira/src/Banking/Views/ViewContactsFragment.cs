/*
 * Lists the visible online banking contacts and opens a contact on tap. Menu items start adding an
 * HBCI contact and, unless EBICS is switched off, an EBICS contact. The contact collection's
 * Changed event rebuilds the list adapter from scratch. No model view is returned, so the base
 * print and object lookup paths do nothing; deletion is overridden and works from the adapter
 * directly.
 */
using System;

using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Galvira.BankingForms;
using Galvira.FinModel;

namespace Galvira.Banking.Views
{
    public class ViewContactsFragment :
        ViewBaseFragment
    {
        #region Constants

        /// <summary>
        /// Ids above the base class's VIEWBASE value so they do not clash with the base menu ids.
        /// </summary>
        private const int MENUID_ADDHBCI = 101;
        private const int MENUID_ADDEBICS = 102;

        #endregion
        #region Members

        private OnlineContacts m_vContacts;
        private ViewContactsListAdapter m_aAdapter;

        #endregion
        #region Constructors

        public ViewContactsFragment()
            : base(Resource.Layout.viewcontacts_fragment)
        {
        }

        #endregion
        #region Methods - Overrides

        protected override IModelObjectView OnBankingCreateView(View aFragmentView, Bundle aSavedInstanceState)
        {
            // The collection comes from the shared model session; its Changed handler is removed
            // in OnBankingDestroyView.
            m_vContacts = ModelSession.Singleton.Model.Contacts;
            m_vContacts.Changed += Contacts_Changed;

            EnableActionMode(false);
            this.SetEmptyText(this.GetString(Resource.String.viewcontacts_empty));

            this.AddMenuItem(GetString(Resource.String.viewcontacts_addhbcimenuitem), MENUID_ADDHBCI, 0);
            // The EBICS item is added only when ModelOEM.NoEBICS is false.
            if (!ModelOEM.NoEBICS) // optional support
            {
                this.AddMenuItem(GetString(Resource.String.viewcontacts_addebicsmenuitem), MENUID_ADDEBICS, 0);
            }

            // fill the adapter with initial values
            _RefreshListView();

            // we don't have a IModelObjectView
            return null;
        }

        protected override void OnBankingDestroyView()
        {
            if (m_vContacts != null)
            {
                m_vContacts.Changed -= Contacts_Changed;
                m_vContacts = null;
            }
            m_aAdapter = null;
        }

        protected override void OnBankingListViewItemClick(int nPosition)
        {
            // see which contact element was selected
            OnlineContact aSelectedContact = m_aAdapter.GetContactAt(nPosition);
            if (aSelectedContact != null)
            {
                Payments?.ShowContact(aSelectedContact, this.Banking, FormMode.View);
            }
        }

        protected override bool OnBankingMenuItemClick(int nItemID)
        {
            switch (nItemID)
            {
                case MENUID_ADDHBCI:
                    MainActivity.ShowAddHbci();
                    return true;
                case MENUID_ADDEBICS:
                    MainActivity.ShowAddEbics();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns no object; with no model view, GetObjects returns null before calling this.
        /// </summary>
        protected override ModelObject OnBankingGetObjectAt(int nPosition)
        {
            return null;
        }

        /// <summary>
        /// Reads the contacts straight from the adapter, so deletion works without a model view;
        /// the action mode is finished from the callback given to DeleteContacts.
        /// </summary>
        public override bool OnDeleteItems(ActionMode aActionMode, int[] vnItemPositions)
        {
            int nCount = vnItemPositions.Length;
            OnlineContact[] vSelectedContacts = new OnlineContact[nCount];

            for (int i = 0; i < nCount; i++)
            {
                vSelectedContacts[i] = m_aAdapter.GetContactAt(vnItemPositions[i]);
            }

            Payments?.DeleteContacts(vSelectedContacts, () =>
            {
                aActionMode.Finish();
            });

            return true;
        }

        #endregion
        #region Methods - Helpers

        void Contacts_Changed(object sender, EventArgs e)
        {
            _RefreshListView();
        }

        /// <summary>
        /// Builds a new adapter from the visible contacts on every call and swaps it into the list;
        /// it runs once at view creation and again on each Changed event.
        /// </summary>
        private void _RefreshListView()
        {
            // get contents of Contacts as array
            OnlineContact[] aVisibleContacts = m_vContacts.GetVisibleContacts();

            // create list adapter
            m_aAdapter = new ViewContactsListAdapter(aVisibleContacts);

            // set contacts adapter for list view
            this.ListView.Adapter = m_aAdapter;
        }

        #endregion
    }
}
