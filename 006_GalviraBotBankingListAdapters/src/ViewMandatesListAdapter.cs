/*
 * Lists mandates with the shared model object row layout and adds to each row the name of the
 * account last used with that mandate.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Galvira.BankingViews;
using Galvira.FinModel;
using Galvira.BankingForms;

namespace Galvira.BotBanking.ListAdapters
{
	public class ViewMandatesListAdapter : ModelObjectListAdapter
	{
		public ViewMandatesListAdapter()
			: base(Resource.Layout.viewmandates_listitem)
		{
		}

		protected override void FillViewExtras(View aView, ModelObject aMob)
		{
			Mandate aMandate = (Mandate) aMob;

			// Show the name of the last acct used with this mandate.
			TextView aAcctTextView = aView.FindViewById<TextView>(Resource.Id.viewmandate_acct);
			if (aAcctTextView != null)
				aAcctTextView.Text = aMandate?.LastAcct?.AcctName;
		}
	}
}
