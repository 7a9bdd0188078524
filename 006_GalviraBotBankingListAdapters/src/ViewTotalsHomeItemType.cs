namespace Galvira.BotBanking.ListAdapters
{
    /// <summary>
    /// The rows of the totals home list that open a section, as ViewTotalsHomeListAdapter reports
    /// them in GetItemViewType.
    /// </summary>
    public enum ViewTotalsHomeItemType : int
    {
        BudgetButton  = ViewTotalsHomeListAdapter.ViewType_Budget,
        IncomeButton  = ViewTotalsHomeListAdapter.ViewType_Income,
        ExpenseButton = ViewTotalsHomeListAdapter.ViewType_Expense,
    }
}
