/*
 * Contract for an adapter of account choices: set the array, read by position, notify changes.
 */
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    #region IAcctChoicesListAdapter

    public interface IAcctChoicesListAdapter
    {
        AcctChoice GetAcctChoice(int nPosition);
        void SetAcctChoices(AcctChoice[] vChoices);
        void NotifyDataSetChanged();
    }

    #endregion // IAcctChoicesListAdapter
}
