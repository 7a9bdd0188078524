/*
 * Identifies payment menu and toolbar entries: 0 is a divider, 1 to 15 are payment actions, and
 * values from 100 up are remittance tools.
 */
namespace Galvira.BankingForms
{
    #region PaymtMenuItemType

    public enum PaymtMenuItemType
    {
        DIVIDER = 0,

        PAYEE = 1,
        PAYER = 2,
        STMTENTRY = 3,
        PAYMTEXPENSE = 4,
        PAYMTINCOME = 5,
        STOEXPENSE = 6,
        STOINCOME = 7,
        SEPAREMITT = 8,
        SETUPSTANDINGORDER = 9,
        SEPADIRDEB = 10,
        SETUPSTANDINGDIRDEB = 11,
        INTREMITT = 12,
        BREAKBATCH = 13,
        SENDBATCH = 14,
        BULKSUBMIT = 15,

        /// <summary>
        /// Base offset: ToolbarSettings.GetToolbarTools adds a RemittTool's integer value to
        /// REMITTBASE, so a tool with value 3 becomes 103.
        /// </summary>
        REMITTBASE = 100,
        REMITTSHINY = 101,
        REMITTRECLASS = 102,
        REMITTINSTPAYMT = 103,
        REMITTQR = 104,
        REMITTPHOTO = 105,
        REMITTPREPAIDLOAD = 106,
        REMITTCUSTMSG = 107,
        REMITTCLASSIC = 108,
        REMITTSWISS = 109,
        REMITTWORLD = 110
    }

    #endregion // PaymtMenuItemType
}
