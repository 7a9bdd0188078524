namespace Galvira.FinModel
{
    using System;
    using Galvira.Util;

    /// <summary>
    /// Commands that put the accounts into groups (AcctGroups.GroupBy): by contact, by account
    /// type, by holder, or the PayPal accounts into one group. They can run while there are
    /// accounts.
    /// </summary>
    public abstract class CommandGroupBy : Command
    {
        protected CommandGroupBy(Model aModel, string sName)
             : base(fnAction => fnAction(), Txt.Get(sName + "_Name"), Txt.Get(sName + "_Description"), sName)
        {
            m_aModel = aModel;
            Enabled = !aModel.Accts.IsEmpty;
        }

        protected override void Dispose(bool fDisposing)
        {
        }

        protected Model Model
        {
            get { return m_aModel; }
        }

        private Model m_aModel;
    }

    public sealed class CommandGroupByContact : CommandGroupBy
    {
        public CommandGroupByContact(Model aModel) : base(aModel, "CommandGroupByContact")
        {
        }

        protected override bool OnExecute()
        {
            Model.Groups.GroupByContact();
            return true;
        }
    }

    public sealed class CommandGroupByAcctType : CommandGroupBy
    {
        public CommandGroupByAcctType(Model aModel) : base(aModel, "CommandGroupByAcctType")
        {
        }

        protected override bool OnExecute()
        {
            Model.Groups.GroupBy(aAcct => AcctType.GetName(aAcct.AcctType), false);
            return true;
        }
    }

    public sealed class CommandGroupByHolderName : CommandGroupBy
    {
        public CommandGroupByHolderName(Model aModel) : base(aModel, "CommandGroupByHolderName")
        {
        }

        protected override bool OnExecute()
        {
            Model.Groups.GroupBy(aAcct => aAcct.AcctHolderName, false);
            return true;
        }
    }

    public sealed class CommandGroupPayPal : CommandGroupBy
    {
        public CommandGroupPayPal(Model aModel) : base(aModel, "CommandGroupPayPal")
        {
        }

        protected override bool OnExecute()
        {
            Model.Groups.GroupBy(aAcct => (aAcct.AcctType == AcctTypes.PayPal) ? AcctType.GetName(AcctTypes.PayPal) : null, true);
            return true;
        }
    }
}
