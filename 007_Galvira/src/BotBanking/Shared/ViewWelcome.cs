/*
 * Shows a welcome screen by inflating the branding layout into the content frame; it has no model
 * objects or state to release.
 */
using Android.Views;
using Android.Widget;
using Galvira.BotUtil;
using Galvira.FinModel;

namespace Galvira.BotBanking.Shared
{
	public sealed class ViewWelcome : ViewBase
	{
		#region Construction

		public ViewWelcome(IMainActivityLegacy aMainActivity)
			: base(aMainActivity, ViewID.Welcome, Resource.Layout.viewwelcome)
		{
		}

		#endregion


		#region ViewBase methods

		protected override void OnSetup(ViewGroup aViewLayout)
		{
			FrameLayout aViewContent = aViewLayout.FindViewById<FrameLayout>(Resource.Id.viewwelcome_content);

			// The branding view is inflated against the frame and then added to it explicitly.
			var view = Bot.Inflate(aViewContent, Resource.Layout.viewwelcome_branding);
			aViewContent.AddView(view);
		}


		protected override ModelObject OnGetObject(int nPosition)
		{
			return null;
		}


		protected override void OnTeardown()
		{
			// Nothing to do here
		}

		#endregion
	}
}
