using System;

using Android.App;

using Galvira.BotUtil;
using Galvira.Cloud;
using Galvira.Forms;


namespace Galvira
{
	/// <summary>
	/// Parameters of the form panel to create a new wallet.
	/// </summary>

	internal class StartSetupPanelParams
	{
		public string DefaultWalletName;
		public WalletInfo NewWalletInfo;
	}
	
	/// <summary>
	/// The form panel to create a new wallet.
	/// </summary>

	internal class StartSetupPanel : StartBasePanel
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		
		public StartSetupPanel(WalletManager aWalletManager)
			:base(aWalletManager)
		{
		}
		
		/// <summary>
		/// Creates the complete content of the form to create a new wallet.
		/// </summary>
		
		#region Callbacks from FormPanelBaseImpl

		protected override void OnFormCreate()
		{
			this.AddNameFormComponents();
			this.AddPasswordFormComponents(GetString(Resource.String.WalletsSetup));
		}
		
		/// <summary>
		/// Called after the user has entered a wallet name and a password.
		/// </summary>
		
		protected override void SubmitPassword(object aObject, Action fnSubmit)
		{
			// The created wallet is passed back to the caller through these parameters.
			StartSetupPanelParams aPanelParams = (StartSetupPanelParams)aObject;
			
			// Create wallet file first
			string sWalletName = this.GetWalletName();
			string sPassword =  this.GetPassword();
			aPanelParams.NewWalletInfo = this.WalletManager.CreateWallet(sWalletName + ".sub", sPassword);

			// On failure the form stays open so the user can change name or password.
			if (aPanelParams.NewWalletInfo == null)
			{
				// Wallet creation failed 
				BotDialogs.Alert(this.Activity, Resource.String.WalletsSetup_Failure, Android.Resource.String.DialogAlertTitle, null);
				return;
			}
			
			fnSubmit();
		}
		
		#endregion
	}
}
