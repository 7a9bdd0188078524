/*
 * Lists the four totals modes; ViewTotalsListAdapter treats Budget specially for amounts and gauge
 * colors.
 */
namespace Galvira.BotBanking.ListAdapters
{
    public enum ViewTotalsMode : int
    {
        Home    = 0,
        Budget  = 1,
        Income  = 2,
        Expense = 3,
    }
}
