/*
 * Shows the model's account groups in a RecyclerView driven by EditGroupsListAdapter. When the
 * list has no items, an empty view appears with a button that groups accounts by contact. Changes
 * to either the accounts or the groups in the model run _UpdateGroups, which refreshes the adapter
 * and toggles the empty view. The adapter observer only refreshes the activity's action bar, and
 * delete and help reach this page from the activity through OnMenuItemClick.
 */
using System;

using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;

using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
    public class EditGroupsFragment : Fragment, IEditAcctsFragment, IEditGroupsHost
    {
        #region Private Data

        private Accts m_vAccts;
        private AcctGroups m_vGroups;

        private RecyclerView m_aRecyclerView;
        private View m_aEmptyView;
        private Button m_aEmptyButton;
        private EditGroupsListAdapter m_aAdapter;
        private EditAcctsAdapterObserver m_aAdapterObserver;

        #endregion

        #region Fragment Overrides

        public override void OnCreate(Bundle aSavedInstanceState)
        {
            var aModel = ModelSession.Singleton.Model;
            m_vAccts = aModel.Accts;
            // Unlike the accounts page, no NoGroups check is made, so m_vGroups is used without a
            // null check; the pager adapter creates this fragment only when groups exist.
            m_vGroups = aModel.Groups;

            base.OnCreate(aSavedInstanceState);
        }

        public override View OnCreateView(LayoutInflater aLayoutInflater, ViewGroup aViewGroup, Bundle aSavedInstanceState)
        {
            View aView = aLayoutInflater.Inflate(Resource.Layout.editgroups_fragment, aViewGroup, false);

            m_aRecyclerView = aView.FindViewById<RecyclerView>(Resource.Id.editgroups_recyclerview);
            m_aRecyclerView.SetLayoutManager(new LinearLayoutManager(aViewGroup.Context));
            // The adapter is given the groups collection itself and is refreshed in place through
            // UpdateGroups rather than fed a rebuilt list.
            m_aAdapter = new EditGroupsListAdapter(this, m_vGroups);
            m_aRecyclerView.SetAdapter(m_aAdapter);

            ItemTouchHelper aItemTouchHelper = m_aAdapter.GetItemTouchHelper();
            aItemTouchHelper.AttachToRecyclerView(m_aRecyclerView);

            // Any adapter notification, including checking a group, updates the activity title and
            // delete state.
            m_aAdapterObserver = new EditAcctsAdapterObserver(() =>
                {
                    _UpdateActionBar();
                }
            );
            m_aAdapter.RegisterAdapterDataObserver(m_aAdapterObserver);

            m_aEmptyView = aView.FindViewById<View>(Android.Resource.Id.Empty);
            m_aEmptyButton = aView.FindViewById<Button>(Resource.Id.editgroups_emptybutton);
            m_aEmptyButton.Click += new EventHandler(EmptyButton_Click);

            // Runs after the empty view is looked up, because _UpdateGroups sets its visibility.
            _UpdateGroups();

            m_vAccts.Changed += new EventHandler(Accts_Changed);
            m_vGroups.Changed += new EventHandler(Groups_Changed);

            return aView;
        }

        public override void OnDestroyView()
        {
            // Same method and target make these new delegates equal to those added in
            // OnCreateView, so the removals take effect.
            m_vAccts.Changed -= new EventHandler(Accts_Changed);
            m_vGroups.Changed -= new EventHandler(Groups_Changed);

            if (m_aEmptyButton != null)
            {
                m_aEmptyButton.Click -= new EventHandler(EmptyButton_Click);
                m_aEmptyButton = null;
            }

            if (m_aAdapter != null)
            {
                m_aAdapter.UnregisterAdapterDataObserver(m_aAdapterObserver);
                m_aAdapterObserver = null;
                m_aAdapter = null;
            }

            base.OnDestroyView();
        }

        #endregion

        #region IEditAcctsFragment

        public int CheckedItemCount
        {
            get
            {
                if (m_aAdapter == null)
                {
                    return 0;
                }

                return m_aAdapter.CheckedCount;
            }
        }

        public void OnPageSelected(EditAcctsActivity aActivity)
        {
        }

        public void OnMenuItemClick(EditAcctsActivity aActivity, int nMenuItemID)
        {
            switch (nMenuItemID)
            {
                case EditAcctsActivity.MENUID_DELETE:
                    {

                        AcctGroup[] aAcctGroups = m_aAdapter.GetCheckedAcctGroups();
                        // A null selection is treated as empty, so the delete id does nothing
                        // then.
                        int nAcctGroupCount = aAcctGroups == null ? 0 : aAcctGroups.Length;
                        if (nAcctGroupCount > 0)
                        {
                            // Turn off the CAB so the user doesn't take any other actions involving
                            // the selected groups when we are in half-closed situation.
                            m_aAdapter.CheckAll(false);

                            // Ask for deletion, the list is updated when the group(s) is/are deleted from the model.
                            Payments aPayments = new PaymentsImpl(ModelSession.Singleton.Model, aActivity);
                            aPayments.DeleteAcctGroups(aAcctGroups, null);
                        }
                        break;
                    }

                case EditAcctsActivity.MENUID_HELP:
                    {
                        var aDialogBuilder = new AndroidX.AppCompat.App.AlertDialog.Builder(aActivity);
                        aDialogBuilder.SetTitle(Resource.String.editgroups_helpview_title);
                        aDialogBuilder.SetPositiveButton(Android.Resource.String.Ok, delegate { /*nothing*/ });
                        aDialogBuilder.SetView(Resource.Layout.editgroups_helpview);
                        aDialogBuilder.Create().Show();
                        break;
                    }
            }
        }

        #endregion

        #region IEditGroupsHost

        /// <summary>
        /// Opens the group in default mode through PaymentsImpl, using the group's own model and
        /// this fragment's host activity.
        /// </summary>
        public void OnEditGroupClicked(AcctGroup aGroup)
        {
            Payments aPayments = new PaymentsImpl(aGroup.Model, Activity);
            aPayments.ShowGroup(aGroup, FormMode.Default);
        }

        #endregion

        #region Private Methods

        private void EmptyButton_Click(object sender, EventArgs e)
        {
            // The list is not refreshed here; only the Accts_Changed and Groups_Changed handlers
            // refresh it.
            m_vGroups.GroupByContact();
        }

        /// <summary>
        /// Account and group changes are handled alike, each by a full _UpdateGroups.
        /// </summary>
        private void Accts_Changed(object sender, System.EventArgs e)
        {
            _UpdateGroups();
        }

        private void Groups_Changed(object sender, System.EventArgs e)
        {
            _UpdateGroups();
        }

        private void _UpdateGroups()
        {
            m_aAdapter.UpdateGroups();

            int nItemCount = m_aAdapter.ItemCount;
            // Zero items shows the empty view with its group-by-contact button, and one or more
            // hides it.
            m_aEmptyView.Visibility = nItemCount > 0 ? ViewStates.Gone : ViewStates.Visible;
        }

        private void _UpdateActionBar()
        {
            EditAcctsActivity aParentActivity = Activity as EditAcctsActivity;
            if (aParentActivity != null)
            {
                aParentActivity.UpdateActionBar();
            }
        }
        #endregion
    }
}
