/*
 * Lists the model's accounts in a RecyclerView driven by EditAcctsListAdapter, grouped when groups
 * are enabled. The user can check entries to delete them or toggle three per-account flags from
 * the fragment's own toolbar. Account or group changes in the model rebuild the choice list
 * through _GetChoices. Any adapter data change, checking included, goes through an observer that
 * refreshes both the activity's action bar and this toolbar. _UpdateToolbar derives icons and
 * titles from the checked accounts, and the m_fSelection values it leaves behind decide whether
 * the next toolbar click sets or clears a flag. Model subscriptions made in OnCreateView are
 * undone in OnDestroyView.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;

using AndroidX.RecyclerView.Widget;

using Galvira.Forms;
using Galvira.FinModel;
using Galvira.BotUtil;

using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Galvira.BankingForms
{
    public class EditAcctsFragment : Fragment, IEditAcctsFragment, IEditAcctsHost
    {
        #region Private Data

        /// <summary>
        /// Taken from the session model in OnCreate; m_vGroups stays null when ModelOEM.NoGroups is
        /// set, and that null is what switches _GetChoices to a flat list and skips the groups
        /// subscription.
        /// </summary>
        private Accts m_vAccts;
        private AcctGroups m_vGroups;

        private RecyclerView m_aRecyclerView;
        private EditAcctsListAdapter m_aAdapter;
        private EditAcctsAdapterObserver m_aAdapterObserver;

        /// <summary>
        /// Ids for this fragment's own toolbar, kept apart from the activity's ids 1 to 3.
        /// </summary>
        private const int MENUID_VISIBILITY = 1000;
        private const int MENUID_REFRESH = 1001;
        private const int MENUID_BALANCE = 1002;

        private Toolbar m_aToolbar;
        private IMenuItem m_aVisibilityMenuItem;
        private IMenuItem m_aRefreshMenuItem;
        private IMenuItem m_aBalanceMenuItem;

        /// <summary>
        /// True when at least one checked account shows the matching state, as computed in
        /// _UpdateToolbar; the toolbar click passes the negation to _SetAcctFlags, so a flag is
        /// cleared if any checked account has it and set otherwise.
        /// </summary>
        private bool m_fSelectionVisibility;
        private bool m_fSelectionRefresh;
        private bool m_fSelectionBalance;

        /// <summary>
        /// Each pair holds the on and off icon for one toolbar item, built once per view in
        /// OnCreateView.
        /// </summary>
        private Drawable m_aSelectionVisibilityDrawable;
        private Drawable m_aSelectionVisibilityOffDrawable;
        private Drawable m_aSelectionRefreshDrawable;
        private Drawable m_aSelectionRefreshOffDrawable;
        private Drawable m_aSelectionBalanceDrawable;
        private Drawable m_aSelectionBalanceOffDrawable;

        #endregion

        #region Fragment Overrides

        public override void OnCreate(Bundle aSavedInstanceState)
        {
            var aModel = ModelSession.Singleton.Model;
            m_vAccts = aModel.Accts;
            if (!ModelOEM.NoGroups)
            {
                m_vGroups = aModel.Groups;
            }

            base.OnCreate(aSavedInstanceState);
        }

        public override View OnCreateView(LayoutInflater aLayoutInflater, ViewGroup aViewGroup, Bundle aSavedInstanceState)
        {
            View aView = aLayoutInflater.Inflate(Resource.Layout.editaccts_fragment, aViewGroup, false);

            m_aRecyclerView = aView.FindViewById<RecyclerView>(Resource.Id.editaccts_recyclerview);
            var aLayoutManager = new LinearLayoutManager(aViewGroup.Context);
            if (ModelOEM.OEMProduct == "GLSLIGHT")
            {
                // Last on top
                aLayoutManager.ReverseLayout = true;
            }
            m_aRecyclerView.SetLayoutManager(aLayoutManager);
            // The adapter gets this fragment as IEditAcctsHost for account clicks, plus the
            // initial choice list; later rebuilds go through UpdateAcctChoices.
            m_aAdapter = new EditAcctsListAdapter(this, _GetChoices());
            m_aRecyclerView.SetAdapter(m_aAdapter);

            ItemTouchHelper aItemTouchHelper = m_aAdapter.GetItemTouchHelper();
            aItemTouchHelper.AttachToRecyclerView(m_aRecyclerView);

            // Fires on any adapter data notification, so checking or unchecking an item updates
            // the activity title and delete state as well as this toolbar's icons.
            m_aAdapterObserver = new EditAcctsAdapterObserver(() =>
                {
                    _UpdateActionBar();
                    _UpdateToolbar();
                });
            m_aAdapter.RegisterAdapterDataObserver(m_aAdapterObserver);

            m_aToolbar = aView.FindViewById<Toolbar>(Resource.Id.editaccts_toolbar);
            // All three items share order 1 and are always shown as actions.
            m_aVisibilityMenuItem = m_aToolbar.Menu.Add(0, MENUID_VISIBILITY, 1, Resource.String.editaccts_selectionvisibility);
            m_aVisibilityMenuItem.SetShowAsAction(ShowAsAction.Always);
            m_aRefreshMenuItem = m_aToolbar.Menu.Add(0, MENUID_REFRESH, 1, Resource.String.editaccts_selectionrefresh);
            m_aRefreshMenuItem.SetShowAsAction(ShowAsAction.Always);
            m_aBalanceMenuItem = m_aToolbar.Menu.Add(0, MENUID_BALANCE, 1, Resource.String.editaccts_selectionbalance);
            m_aBalanceMenuItem.SetShowAsAction(ShowAsAction.Always);

            m_aToolbar.MenuItemClick += new EventHandler<Toolbar.MenuItemClickEventArgs>(Toolbar_MenuItemClick);

            Context aContext = m_aToolbar.Context;
            Color aColorAccent = BotTheme.GetColor(aContext, Resource.Attribute.shinyColorTextAccent, false);
            // Both theme colours are passed to each of the six state drawables below.
            Color aColorSecondary = BotTheme.GetColor(aContext, Resource.Attribute.shinyColorTextSecondary, true);

            m_aSelectionVisibilityDrawable = BotDrawable.CreateStateDrawable(aContext, Resource.Drawable.ic_menu_visibility, aColorAccent, aColorSecondary);
            m_aSelectionVisibilityOffDrawable = BotDrawable.CreateStateDrawable(aContext, Resource.Drawable.ic_menu_visibility_off, aColorAccent, aColorSecondary);
            m_aSelectionRefreshDrawable = BotDrawable.CreateStateDrawable(aContext, Resource.Drawable.ic_menu_refresh, aColorAccent, aColorSecondary);
            m_aSelectionRefreshOffDrawable = BotDrawable.CreateStateDrawable(aContext, Resource.Drawable.ic_menu_refresh_off, aColorAccent, aColorSecondary);
            m_aSelectionBalanceDrawable = BotDrawable.CreateStateDrawable(aContext, Resource.Drawable.ic_menu_balance, aColorAccent, aColorSecondary);
            m_aSelectionBalanceOffDrawable = BotDrawable.CreateStateDrawable(aContext, Resource.Drawable.ic_menu_balance_off, aColorAccent, aColorSecondary);

            // Must run after the menu items and drawables above exist, since it sets icons and
            // enabled state on them.
            _UpdateToolbar();

            m_vAccts.Changed += new EventHandler(Accts_Changed);
            if (m_vGroups != null)
            {
                m_vGroups.Changed += new EventHandler(Groups_Changed);
            }

            return aView;
        }

        public override void OnDestroyView()
        {
            // A new delegate over the same method and target compares equal, so this removes the
            // handler added in OnCreateView.
            m_vAccts.Changed -= new EventHandler(Accts_Changed);
            if (m_vGroups != null)
            {
                m_vGroups.Changed -= new EventHandler(Groups_Changed);
            }

            if (m_aToolbar != null)
            {
                m_aToolbar.MenuItemClick -= new EventHandler<Toolbar.MenuItemClickEventArgs>(Toolbar_MenuItemClick);
                m_aToolbar = null;
            }

            if (m_aAdapter != null)
            {
                // Unregistering stops the observer from calling back into the activity once the
                // view is gone; with m_aAdapter null, CheckedItemCount reports 0.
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
                // The adapter exists only between OnCreateView and OnDestroyView, so the activity
                // sees zero checked items outside that window.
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
                        // A null result is treated like an empty one, and with nothing checked the
                        // delete id does nothing.
                        Acct[] aAccts = m_aAdapter.GetCheckedAccts();
                        int nAcctsCount = aAccts == null ? 0 : aAccts.Length;
                        if (nAcctsCount > 0)
                        {
                            // Turn off the CAB so the user doesn't take any other actions involving
                            // the selected accts when we are in half-closed situation.
                            m_aAdapter.CheckAll(false);

                            // Ask for deletion, the list is updated when the Acct(s) is/are deleted from the model.
                            Payments aPayments = new PaymentsImpl(ModelSession.Singleton.Model, aActivity);
                            aPayments.DeleteAccts(aAccts, null);
                        }
                        break;
                    }

                case EditAcctsActivity.MENUID_HELP:
                    {
                        // Help shows a dialog built from the help layout with a single OK button
                        // that only dismisses it.
                        var aDialogBuilder = new AndroidX.AppCompat.App.AlertDialog.Builder(aActivity);
                        aDialogBuilder.SetTitle(Resource.String.editaccts_helpview_title);
                        aDialogBuilder.SetPositiveButton(Android.Resource.String.Ok, delegate { /*nothing*/ });
                        aDialogBuilder.SetView(Resource.Layout.editaccts_helpview);
                        aDialogBuilder.Create().Show();
                        break;
                    }
            }
        }

        #endregion

        #region IEditAcctsHost

        /// <summary>
        /// Opens the clicked account's details in default form mode, using the account's own model
        /// and this fragment's host activity.
        /// </summary>
        public void OnEditAcctClicked(Acct aAcct)
        {
            Payments aPayments = new PaymentsImpl(aAcct.Model, Activity);
            aPayments.ShowAcctDetails(aAcct, FormMode.Default);
        }

        #endregion

        #region Private Methods

        private void Accts_Changed(object sender, EventArgs e)
        {
            // The whole choice list is rebuilt rather than patched, then the toolbar is re-derived
            // because the checked accounts may have changed flags.
            m_aAdapter.UpdateAcctChoices(_GetChoices());
            _UpdateToolbar();
        }

        private void Groups_Changed(object sender, EventArgs e)
        {
            m_aAdapter.UpdateAcctChoices(_GetChoices());   // re-generarate the whole list from accts and groups
            _UpdateToolbar();

            // GetFirstEmptyGroupPosition returns a negative value when no group is empty, which
            // skips scrolling.
            int nPosition = m_aAdapter.GetFirstEmptyGroupPosition();
            if (nPosition >= 0)
            {
                // Set Position will scroll the list so the new item is visible
                m_aRecyclerView.ScrollToPosition(nPosition);
            }
        }

        /// <summary>
        /// Each item toggles one flag on all checked accounts, in the direction given by the
        /// m_fSelection value left by the last _UpdateToolbar. For example, with two checked
        /// accounts of which one is hidden, m_fSelectionVisibility is true, so Hide is cleared on
        /// both.
        /// </summary>
        void Toolbar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            int nItemID = e.Item.ItemId;
            switch (nItemID)
            {
                case MENUID_VISIBILITY:
                    _SetAcctFlags(AcctFlags.Hide, !m_fSelectionVisibility);
                    break;

                case MENUID_REFRESH:
                    _SetAcctFlags(AcctFlags.ExcludeFromGeneralSendRecv, !m_fSelectionRefresh);
                    break;

                case MENUID_BALANCE:
                    _SetAcctFlags(AcctFlags.ExcludeFromTotals, !m_fSelectionBalance);
                    break;
            }
        }

        private void _UpdateActionBar()
        {
            // Activity is null or of another type when the fragment is not hosted by
            // EditAcctsActivity, and then nothing is updated.
            EditAcctsActivity aParentActivity = Activity as EditAcctsActivity;
            if (aParentActivity != null)
            {
                aParentActivity.UpdateActionBar();
            }
        }

        private Acct[] _GetCheckedAccts()
        {
            Acct[] aCheckedAccts = m_aAdapter.GetCheckedAccts();
            return aCheckedAccts;
        }

        /// <summary>
        /// Sets the bits with OR or clears them with AND NOT on each checked account, so other flag
        /// bits are untouched; Flags = Hide | ExcludeFromTotals with Hide cleared leaves
        /// ExcludeFromTotals. The loop sits between BeginUpdate and EndUpdate on the account
        /// collection, and nothing happens when no account is checked.
        /// </summary>
        private void _SetAcctFlags(AcctFlags nFlags, bool fSet)
        {
            Acct[] aCheckedAccts = _GetCheckedAccts();
            if (aCheckedAccts.Length == 0)
            {
                return;
            }

            m_vAccts.BeginUpdate();
            foreach (Acct aAcct in aCheckedAccts)
            {
                if (fSet)
                {
                    aAcct.Flags |= nFlags;
                }
                else
                {
                    aAcct.Flags &= ~nFlags;
                }
            }
            m_vAccts.EndUpdate();
        }

        /// <summary>
        /// With nothing checked, all three items are disabled and show their default icon and
        /// title, and the m_fSelection values keep whatever they held before.
        /// </summary>
        private void _UpdateToolbar()
        {
            Acct[] aCheckedAccts = _GetCheckedAccts();

            if (aCheckedAccts.Length == 0)
            {
                m_aVisibilityMenuItem.SetIcon(m_aSelectionVisibilityDrawable);
                m_aVisibilityMenuItem.SetTitle(Resource.String.editaccts_selectionvisibility);
                m_aVisibilityMenuItem.SetEnabled(false);

                m_aRefreshMenuItem.SetIcon(m_aSelectionRefreshDrawable);
                m_aRefreshMenuItem.SetTitle(Resource.String.editaccts_selectionrefresh);
                m_aRefreshMenuItem.SetEnabled(false);

                m_aBalanceMenuItem.SetIcon(m_aSelectionBalanceDrawable);
                m_aBalanceMenuItem.SetTitle(Resource.String.editaccts_selectionbalance);
                m_aBalanceMenuItem.SetEnabled(false);
            }
            else
            {
                // Each value starts false and turns true as soon as one checked account matches,
                // so one match among many is enough.
                m_fSelectionVisibility = false;
                m_fSelectionRefresh = false;
                m_fSelectionBalance = false;

                bool fRefreshEnabled = true;

                foreach (Acct aAcct in aCheckedAccts)
                {
                    if ((aAcct.Flags & AcctFlags.Hide) != 0)
                    {
                        m_fSelectionVisibility = true;
                    }
                    // Accounts for which IsRundrufAcct holds play no part here. Among the others,
                    // any that CouldRundrufAcct sets the refresh state, while any that cannot
                    // disables the refresh item for the whole selection.
                    if (!aAcct.IsRundrufAcct)
                    {
                        if (aAcct.CouldRundrufAcct)
                        {
                            m_fSelectionRefresh = true;
                        }
                        else
                        {
                            fRefreshEnabled = false;
                        }
                    }
                    if ((aAcct.Flags & AcctFlags.ExcludeFromTotals) != 0)
                    {
                        m_fSelectionBalance = true;
                    }
                }

                m_aVisibilityMenuItem.SetEnabled(true);
                m_aRefreshMenuItem.SetEnabled(fRefreshEnabled);
                m_aBalanceMenuItem.SetEnabled(true);

                // A true state shows the plain icon and title, a false one the off variant; three
                // checked accounts with none hidden, for example, get the visibility-off icon and
                // title.
                m_aVisibilityMenuItem.SetIcon(m_fSelectionVisibility ? m_aSelectionVisibilityDrawable : m_aSelectionVisibilityOffDrawable);
                m_aVisibilityMenuItem.SetTitle(m_fSelectionVisibility ? Resource.String.editaccts_selectionvisibility : Resource.String.editaccts_selectionvisibilityoff);

                m_aRefreshMenuItem.SetIcon(m_fSelectionRefresh ? m_aSelectionRefreshDrawable : m_aSelectionRefreshOffDrawable);
                m_aRefreshMenuItem.SetTitle(m_fSelectionRefresh ? Resource.String.editaccts_selectionrefresh : Resource.String.editaccts_selectionrefreshoff);

                m_aBalanceMenuItem.SetIcon(m_fSelectionBalance ? m_aSelectionBalanceDrawable : m_aSelectionBalanceOffDrawable);
                m_aBalanceMenuItem.SetTitle(m_fSelectionBalance ? Resource.String.editaccts_selectionbalance : Resource.String.editaccts_selectionbalanceoff);
            }
        }

        /// <summary>
        /// With groups, AddGroupedAcctChoices fills a list that is copied to an array; without them
        /// the GetAllAccts result is returned as is.
        /// </summary>
        AcctChoice[] _GetChoices()
        {
            AcctChoice[] aChoices;

            if (m_vGroups != null)
            {
                var aList = new List<AcctChoice>();
                m_vGroups.AddGroupedAcctChoices(aList, true, true, true);
                aChoices = aList.ToArray();
            }
            else
            {
                AcctChoice[] aUnboundChoices = m_vAccts.GetAllAccts();
                aChoices = aUnboundChoices;
            }

            return aChoices;
        }
        #endregion
    }
}
