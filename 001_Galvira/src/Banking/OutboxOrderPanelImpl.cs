/*
 * Extends the outbox order view with a Send toolbar action that is enabled only for orders in the
 * Failed or Active state. Sending cancels the form, retries a failed order first, submits the
 * order through OnlineBanking and then tells the main activity that a model object changed.
 */
using System;

using Galvira.Util;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.Banking
{
    class OutboxOrderPanelImpl : OutboxOrderPanel
    {
        //***********************************************************************
        // Constructor
        //***********************************************************************
        public OutboxOrderPanelImpl(MainActivity aMainActivity)
        {
            m_aMainActivity = aMainActivity;
        }

        //***********************************************************************
        // Implemented
        //***********************************************************************
        protected override void OnFormCreate()
        {
            base.OnFormCreate();

            m_aSendToolbarComponent = AddToolbarComponent(GetString(Resource.String.OutboxOrderPanel_Send), null);
            m_aSendToolbarComponent.Click += new EventHandler(SendToolbarComponent_Click);
        }

        protected override void OnFormFillIn(object aObject)
        {
            base.OnFormFillIn(aObject);

            OutboxOrder aOutboxOrder = (OutboxOrder)aObject;
            // In any other state the button is disabled, so Send cannot be pressed.
            bool bAllowSend = (aOutboxOrder.State == OutboxOrderState.Failed || aOutboxOrder.State == OutboxOrderState.Active);
            m_aSendToolbarComponent.Enabled = bAllowSend;
        }

        private void SendToolbarComponent_Click(object sender, EventArgs e)
        {
            FormCancel();
            OutboxOrder aOutboxOrder = (OutboxOrder)FormObject;
            // Failed orders go through RetryOrder before they are sent again; Active orders are
            // sent as they are.
            if (aOutboxOrder.State == OutboxOrderState.Failed) {
                aOutboxOrder.RetryOrder();
            }
            OnlineBanking.SendOrder(m_aMainActivity, aOutboxOrder);
            // The refresh comes after sending, so the main screen is redrawn once the order has
            // been submitted.
            m_aMainActivity.Refresh(MainActivity.RefreshReason.ModelObjectChanged);
        }

        //***********************************************************************
        // Private
        //***********************************************************************
        private MainActivity m_aMainActivity;
        private FormToolbarComponent m_aSendToolbarComponent;
    }
}
