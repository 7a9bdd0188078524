/*
 * Decides whether an order form starts enabled: only for new or edited orders.
 */
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Sepa;

namespace Galvira.BankingForms
{
  public static class FormOrderActivityStateHelpers
  {
    public static bool IsFormEnabledOnStartUp(OrderFormMode nMode)
    {
      return ((OrderFormMode.NewOrder == nMode) || (OrderFormMode.EditOrder == nMode));
    }
  }
}
