/*
 * States of the order form, from Null through editing to Disposed.
 */
namespace Galvira.BankingForms
{
    public enum OrderFormMode
    {
        Null,
        NewOrder,
        ConfirmOrder,
        ShowOrder,
        EditOrder,
        CancelOrder,
        Disposed,
        QuickOrder
    }
}
