/*
 * Callbacks a list adapter queries for highlighting, an Acct context menu, and promo views by
 * count and position.
 */
using Galvira.FinModel; 
using Android.Views; 

namespace Galvira.BankingForms
{
	public interface IViewHomeListAdapterCallback
	{
		bool HighlightSelectedAcctChoice { get; }
		void OpenAccountContextMenu( Acct aAcct ); 
		int PromoCount { get; }
		View GetPromoView( ViewGroup aParentView, int nPosition );
	}
}
