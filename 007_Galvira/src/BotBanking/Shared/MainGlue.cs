using Android.App;
using Android.OS;
using Android.Content;
using Android.Views;

using Galvira.Cloud;
using Galvira.FinModel;

namespace Galvira.BotBanking.Shared
{
	public class MainGlue : CloudGlue
	{
		public MainGlue() : base(typeof(MainActivity)) {
		}

		protected override object OnCreateModel(WalletInfo aWalletInfo) {
			// The model is built from the wallet file and its biometric key name.
			return new Model(aWalletInfo.WalletFile, aWalletInfo.TouchKeyName);
		}

		protected override void OnPrepareModel(object aContext) {
			// The cast assumes aContext is the Model built by OnCreateModel; any other object
			// throws InvalidCastException. A new wallet gets the standard categories.
			Model aModel = (Model)aContext;
			if (IsNewWallet)
				Main.CreateModel(aModel);
			else
				Main.OpenModel(aModel);
			ModelSession.Create(aModel);
		}
	}
}
