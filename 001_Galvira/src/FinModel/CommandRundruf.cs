/*
 * Runs a send/receive over the online accounts as a command. It is enabled while at least one
 * account is online and lacks the ExcludeFromGeneralSendRecv flag. The constructor stores the
 * accounts and the banking service, subscribes to Changed and computes the enabled state. Each
 * Changed event recomputes it, and Dispose unsubscribes.
 */
namespace Galvira.FinModel
{
    using System;
    using Galvira.Util;

    /// <summary>
    /// Command that executes a dialogless send/receive for all online accounts
    /// that are not excluded from the general send/receive.
    /// </summary>
    public sealed class CommandRundruf : Command
    {
        public CommandRundruf(Model aModel,InvokeUI fnInvokeUI,IOnlineBanking aOnlineBanking)
             : base(fnInvokeUI,Txt.Get("CommandRundruf_Name"),Txt.Get("CommandRundruf_Description"),"CommandRundruf")
        {
            m_aAccts = aModel.Accts;
            m_aOnlineBanking = aOnlineBanking;
            m_aAccts.Changed += Accts_Changed;
            Enabled = _DetermineEnabled();
        }

        public CommandRundruf(Model aModel,IOnlineBanking aOnlineBanking)
             : this(aModel, fnAction => fnAction(), aOnlineBanking)
        {
        }

        protected override void Dispose(bool fDisposing)
        {
            if (fDisposing) {
                m_aAccts.Changed -= Accts_Changed;
            }
        }

        protected override bool OnExecute()
        {
            // Passes the command's Description to the service and returns true without checking
            // any result.
            m_aOnlineBanking.SendReceiveAll(Description);
            return true;
        }

        private void Accts_Changed(object sender,EventArgs e)
        {
            Enabled = _DetermineEnabled();
        }

        private bool _DetermineEnabled()
        {
            // Stops at the first qualifying account. An empty collection, or one with only
            // excluded or offline accounts, yields false.
            foreach (Acct aAcct in m_aAccts) {
                if (aAcct.IsOnlineAccount && ((aAcct.Flags & AcctFlags.ExcludeFromGeneralSendRecv) == 0)) {
                    return true;
                }
            }

            return false;
        }

        private Accts m_aAccts;
        private IOnlineBanking m_aOnlineBanking;
    }
}
