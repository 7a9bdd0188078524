/*
 * Totals view modes: home, budget, income or expense, numbered zero to three.
 */
using Galvira.FinModel; 

namespace Galvira.BankingForms
{
	public enum ViewTotalsMode
	{
		Home			= 0,
		Budget			= 1,
		Income			= 2,
		Expense			= 3,
	}
}
