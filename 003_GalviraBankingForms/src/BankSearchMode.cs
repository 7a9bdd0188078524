/*
 * Names the four keys a bank search can be run by.
 */
namespace Galvira.BankingForms
{
    #region BankSearchMode

    public enum BankSearchMode
    {
        BIC,
        EBICS,
        FinTS,
        BLZ
    }

    #endregion // BankSearchMode
}
