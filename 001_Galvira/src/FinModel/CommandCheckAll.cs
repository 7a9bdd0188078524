/*
 * Runs the account collection's check-all operation as a command whose enabled state tracks that
 * collection. The constructor subscribes to both Changed and ContentChanged and reads
 * EnableCheckAll once. Either event rereads it, and Dispose detaches both handlers.
 */
namespace Galvira.FinModel
{
    using System;
    using Galvira.Util;

    /// <summary>
    /// Command that executes the <c>Accts.CheckAll</c> method.
    /// </summary>
    public sealed class CommandCheckAll : Command
    {
        public CommandCheckAll(Model aModel,InvokeUI fnInvokeUI)
             : base(fnInvokeUI,Txt.Get("CommandCheckAll_Name"),Txt.Get("CommandCheckAll_Description"),"CommandCheckAll")
        {
            m_aAccts = aModel.Accts;
            m_aAccts.Changed += Accts_Changed;
            m_aAccts.ContentChanged += Accts_ContentChanged;
            // Sets the initial value so the state is right before any event fires.
            Enabled = m_aAccts.EnableCheckAll;
        }

        /// <summary>
        /// Supplies an InvokeUI that calls each given action directly and synchronously.
        /// </summary>
        public CommandCheckAll(Model aModel)
             : this(aModel, fnAction => fnAction())
        {
        }

        protected override void Dispose(bool fDisposing)
        {
            if (fDisposing) {
                m_aAccts.Changed -= Accts_Changed;
                m_aAccts.ContentChanged -= Accts_ContentChanged;
            }
        }

        protected override bool OnExecute()
        {
            // Reports success unconditionally once CheckAll returns.
            m_aAccts.CheckAll();
            return true;
        }

        private void Accts_Changed(object sender,EventArgs e)
        {
            Enabled = m_aAccts.EnableCheckAll;
        }

        private void Accts_ContentChanged(object sender,EventArgs e)
        {
            Enabled = m_aAccts.EnableCheckAll;
        }

        private Accts m_aAccts;
    }
}
