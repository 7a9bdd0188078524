/*
 * Callback a host implements to learn an account group was chosen for editing.
 */
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    #region IEditGroupsHost

    public interface IEditGroupsHost
    {
        void OnEditGroupClicked(AcctGroup aGroup);
    }

    #endregion // IEditGroupsHost
}
