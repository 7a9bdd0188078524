/*
 * Callback a host implements to learn an account was chosen for editing.
 */
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    #region IEditAcctsHost

    public interface IEditAcctsHost
    {
        void OnEditAcctClicked(Acct aAcct);
    }

    #endregion // IEditAcctsHost
}
