/*
 * Sends the outbox's active orders as a command whose enabled state follows the outbox's
 * HaveActiveOrders. The constructor subscribes to the outbox's Changed event and reads that flag
 * once. Each event rereads it, and Dispose unsubscribes. No constructor here supplies a default
 * InvokeUI, so callers must pass one.
 */
namespace Galvira.FinModel
{
    using System;
    using Galvira.Util;

    /// <summary>
    /// Command that executes a dialogless send order operation for all orders that are not marked
    /// for exclusion from General Send.
    /// </summary>
    public sealed class CommandSendOrders : Command
    {
        public CommandSendOrders(Model aModel,InvokeUI fnInvokeUI,IOnlineBanking aOnlineBanking)
             : base(fnInvokeUI,Txt.Get("CommandSendOrders_Name"),Txt.Get("CommandSendOrders_Description"),"CommandSendOrders")
        {
            m_aOutbox = aModel.Outbox;
            m_aOnlineBanking = aOnlineBanking;
            m_aOutbox.Changed += Outbox_Changed;
            Enabled = m_aOutbox.HaveActiveOrders;
        }

        protected override void Dispose(bool fDisposing)
        {
            if (fDisposing) {
                m_aOutbox.Changed -= Outbox_Changed;
            }
        }

        protected override bool OnExecute()
        {
            // Orders are fetched again at execution rather than trusting Enabled. An empty array
            // sends nothing and makes OnExecute return false.
            OutboxOrder[] aOrders = m_aOutbox.GetActiveOrders();

            if (aOrders.Length > 0) {
                m_aOnlineBanking.SendOrders(aOrders,Description);
                return true;
            }

            return false;
        }

        private void Outbox_Changed(object sender,EventArgs e)
        {
            Enabled = m_aOutbox.HaveActiveOrders;
        }

        private Outbox m_aOutbox;
        private IOnlineBanking m_aOnlineBanking;
    }
}
