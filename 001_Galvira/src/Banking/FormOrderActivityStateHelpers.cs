/*
 * Decides whether an order form starts out editable: only the new-order and edit-order modes
 * enable it.
 */
using Android.Content;
using Android.Widget;

using Galvira.AppBase;
using Galvira.FinModel;

namespace Galvira.Banking
{
    public static class FormOrderActivityStateHelpers
    {
        public static bool IsFormEnabledOnStartUp(OrderFormMode nMode)
        {
            return (OrderFormMode.NewOrder == nMode || OrderFormMode.EditOrder == nMode);
        }
    }
}
