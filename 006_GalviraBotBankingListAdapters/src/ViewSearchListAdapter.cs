/*
 * Lists search results through StmtListAdapter, passing the search view, category icon source and
 * item layout with a status item enabled and icons not clickable; all row building is inherited.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Galvira.BankingForms;
using Galvira.FinModel;
using Galvira.BankingViews;
using Galvira.BotUtil;
using Galvira.Swift;
using SearchView = Galvira.BankingViews.SearchView;

namespace Galvira.BotBanking.ListAdapters
{
	public class ViewSearchListAdapter : StmtListAdapter
	{
		public ViewSearchListAdapter(SearchView aModelView, CategoryIconSource aCategoryIconSource, int nItemResID):
			base (aModelView, aCategoryIconSource, nItemResID, fWithStatusItem:true, fIconClickable:false)
		{
		}
	}
}
