/*
 * Lists outbox orders, sends the checked pending orders, and runs the send/receive command from
 * the floating action button. OnSetup builds an OutboxView on the session model, takes its
 * send-orders command, fills a ViewOutboxListAdapter and wires up the send button. Model changes
 * rebuild the list items, and the command's EnabledChanged event re-runs FAB setup, which shows
 * the FAB only while the command is enabled. The send button is enabled only when at least one
 * order is checked and every checked order is Pending. OnTeardown unhooks and disposes the model
 * view and the command, and unhooks the button.
 */
using System;

using Google.Android.Material.Button;
using Google.Android.Material.FloatingActionButton;

using Galvira.BankingViews;
using Galvira.BotUtil;
using Galvira.BotBanking.ListAdapters;
using Galvira.FinModel;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;
using OutboxView = Galvira.BankingViews.OutboxView;

namespace Galvira.BotBanking.Shared
    {
    //
    // Outbox View
    //
    public sealed class ViewOutbox : ViewBase
        {
        //==================================================================================================
        #region Construction
        public ViewOutbox(IMainActivityLegacy aMainActivity) : base(aMainActivity, ViewID.Outbox, Resource.Layout.viewoutbox)
            {
            }
        #endregion
        //==================================================================================================
        #region ViewBase overrides
        //
        // Setup
        //
        protected override void OnSetup(global::Android.Views.ViewGroup aViewLayout)
            {
            // The command and the first adapter fill both come from this model view, so it is
            // created first.
            m_aModelView = new OutboxView(ModelSession.Singleton.Model);
            m_aModelView.Changed += ModelView_Changed;
            //
            m_aSendReceiveCommand = m_aModelView.GetSendOrdersCommand(this.MainActivity.Banking);
            // Each change to the command's Enabled flag re-runs FAB setup.
            m_aSendReceiveCommand.EnabledChanged += SendReceiveCommand_EnabledChanged;
            //
            EnablePrint(true);
            //
            m_aOutboxListAdapter = new ViewOutboxListAdapter();
            SetListAdapter(m_aOutboxListAdapter, false);
            // This is the first fill; later fills come from ModelView_Changed.
            _UpdateAdapter();
            // Bottom buttons
            m_aSendButton = aViewLayout.FindViewById<MaterialButton>(Resource.Id.viewoutbox_sendbutton);
            m_aSendButton.Click += SendButton_Click;
            }
        //
        // ModelView
        //
        public override IModelObjectView ModelView
            {
            get
                {
                return m_aModelView;
                }
            }
        //
        // Teardown
        //
        protected override void OnTeardown()
            {
            // Destroy order view
            if (m_aModelView != null)
                {
                m_aModelView.Changed -= ModelView_Changed;
                m_aModelView.Dispose();
                m_aModelView = null;
                }
            if (m_aSendReceiveCommand != null)
                {
                m_aSendReceiveCommand.EnabledChanged -= SendReceiveCommand_EnabledChanged;
                // The command came from the model view but has its own Dispose, called here after
                // unsubscribing.
                m_aSendReceiveCommand.Dispose();
                m_aSendReceiveCommand = null;
                }
            // Destroy controls
            m_aOutboxListAdapter = null;
            // Bottom buttons
            if (m_aSendButton != null)
                {
                m_aSendButton.Click -= SendButton_Click;
                m_aSendButton = null;
                }
            }
        //
        protected override ModelObject OnGetObject(int nPosition)
            {
            // The adapter is null after teardown, so this holds only between setup and teardown.
            return m_aOutboxListAdapter.GetOrder(nPosition);
            }
        //
        protected override void OnSetupFAB(FloatingActionButton aFAB)
            {
            // Show in Send receive state
            aFAB.Visibility = m_aSendReceiveCommand.Enabled ? global::Android.Views.ViewStates.Visible : global::Android.Views.ViewStates.Gone;
            }
        //
        protected override void OnFABClick()
            {
            // This runs the same command whose Enabled flag decides whether the FAB is visible.
            m_aSendReceiveCommand.Execute();
            }
        //
        protected override void OnListItemClick(int nPosition)
            {
            // A position with no order gives null and the click does nothing.
            OutboxOrder aOrder = m_aOutboxListAdapter.GetOrder(nPosition);
            if (aOrder != null)
                {
                MainActivity.Payments.ShowOutboxOrder(aOrder, MainActivity.Banking);
                }
            }
        //
        protected override void OnUpdateSelectionContext()
            {
            // The checked set is read fresh each time the selection changes.
            ModelObjectList aCheckedOrders = GetCheckedObjects();
            // With nothing checked the send button is disabled.
            if (aCheckedOrders == null || aCheckedOrders.Count == 0)
                {
                EnableToolbarButton(m_aSendButton, false, true);
                }
            else
                {
                // Check only orders pending
                for (int i = 0; i < aCheckedOrders.Count; i++)
                    {
                    // The first null or non-Pending order disables the button and ends the check.
                    // For example, with Pending, Pending and a sent order checked, the loop stops
                    // at the third. The cast throws if a checked object is not an OutboxOrder.
                    OutboxOrder aOrder = (OutboxOrder)aCheckedOrders[i];
                    if (aOrder == null || aOrder.State != OutboxOrderState.Pending)
                        {
                        EnableToolbarButton(m_aSendButton, false, true);
                        return;
                        }
                    }
                // Reached only when every checked order is Pending.
                EnableToolbarButton(m_aSendButton, true, true);
                }
            }
        #endregion
        //===========================================================================================
        #region Model observer
        private void ModelView_Changed(object sender, System.EventArgs e)
            {
            _UpdateAdapter();
            }
        #endregion
        #region Command observer
        private void SendReceiveCommand_EnabledChanged(object sender, System.EventArgs e)
            {
            // Re-applies FAB setup whenever the command's Enabled flag changes.
            SetupFAB();
            }
        #endregion
        #region Implementation
        private void _UpdateAdapter()
            {
            // The raw orders are wrapped into list items before the adapter receives them.
            ViewOutboxListItem[] aItems = ViewOutboxListItem.BuildListItems(m_aModelView.GetObjects());
            m_aOutboxListAdapter.SetItems(aItems);
            SetEmptyText(m_aModelView.EmptyText);
            }
        #endregion
        #region Command handler
        //
        // OnSendButton
        //
        private void SendButton_Click(object sender, System.EventArgs e)
            {
            _SendOutboxOrder();
            }
        #endregion
        //=====================================================

        //=====================================================
        #region Private members
        private OutboxView m_aModelView;
        /// <summary>
        /// Comes from the model view at setup and is disposed at teardown.
        /// </summary>
        private ICommand m_aSendReceiveCommand;
        private ViewOutboxListAdapter m_aOutboxListAdapter;
        private MaterialButton m_aSendButton;
        #endregion
        #region Implementation
        //
        // _SendOutboxOrder
        //
        private void _SendOutboxOrder()
            {
            // The checked set is read again at click time. If nothing is checked, nothing is sent.
            ModelObjectList aOutboxOrders = GetCheckedObjects();
            if (aOutboxOrders == null || aOutboxOrders.Count == 0)
                {
                return;
                }
            //
            MainActivity.Banking.SendOrders(aOutboxOrders.ToTypedArray<OutboxOrder>());
            }
        #endregion
        }
    }
