/*
 * Host calls to open an Acct's settings and to toggle concealment by flag.
 */
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	public interface IAcctHubHostActivity
	{
		void ShowAcctSettings( Acct aAcct );
		void Conceal( bool fConceal );
	}
}
