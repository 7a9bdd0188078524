/*
 * A welcome screen with no list data: the base class loads its layout, every position yields no
 * model object, and setup and teardown do nothing.
 */
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Galvira.AndroidControls;
using Galvira.BankingForms;
using Galvira.FinModel;

namespace Galvira.Banking
{
	public sealed class ViewWelcome : ViewBase
	{
		public ViewWelcome(IMainActivityLegacy aMainActivity)
			: base(aMainActivity, ViewID.WELCOME, Resource.Layout.viewwelcome) { }

        protected override ModelObject OnGetObject(int nPosition)
        {
			return (null);
        }

		protected override void OnSetup(ViewGroup aViewLayout)
		{
		}

		protected override void OnTeardown()
		{
		}
	}
}
