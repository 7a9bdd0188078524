using System;

using Galvira.BotUtil;
using Galvira.Cloud;
using Galvira.Crypto;
using Galvira.Forms;
using Galvira.SubFileSystem;
using Galvira.Util;

namespace Galvira
{
	/// <summary>
	/// The form panel to change the password of a wallet.
	/// </summary>

	internal class StartChangePasswordPanel : StartBasePanel
	{
		FormTextComponent m_aWalletNameTextComp = null;
		FormPasswordComponent m_aOldPasswordComp = null;
		
		/// <summary>
		/// Constructor.
		/// </summary>
		
		public StartChangePasswordPanel(WalletManager aWalletManager)
			:base(aWalletManager)
		{
		}
		
		/// <summary>
		/// Creates the complete content of the form to change the password of a wallet.
		/// </summary>
		
		#region Callbacks from FormPanelBaseImpl

		protected override void OnFormCreate()
		{
			// The name field is shown for reference only and cannot be edited.
			this.AddHeader(GetString(Resource.String.WalletsChangePassword));
			this.m_aWalletNameTextComp = this.AddTextComponent(null, FormTextInputMode.Text, FormAccessory.None);
			this.m_aWalletNameTextComp.Enabled = false;
			
			this.m_aOldPasswordComp = this.AddPasswordComponent(null);
			this.m_aOldPasswordComp.Hint = GetString(Resource.String.Password_Old);
			
			this.AddPasswordFormComponents(GetString(Resource.String.Password_New));
			
		}

		/// <summary>
		/// Called when all components of the form should fill in their propagated data from the aObject parameter.
		/// </summary>

		protected override void OnFormFillIn(object aObject)
		{
			// This panel requires a WalletInfo; any other object throws here.
			WalletInfo aWalletInfo = (WalletInfo)aObject;
			this.m_aWalletNameTextComp.Text = aWalletInfo.WalletName;
			// The base sees no name component on this panel, so it only fills nothing extra, but
			// is kept in the chain.
			base.OnFormFillIn(aObject);
		}
		
		/// <summary>
		/// Called after the user has entered the old and the new password.
		/// </summary>
		
		protected override void SubmitPassword(object aObject, Action fnSubmit)
		{
			WalletInfo aWalletInfo = (WalletInfo)aObject;
			
			string sOldPassword = this.m_aOldPasswordComp.Text;
			string sNewPassword = this.GetPassword();
			
			// Open wallet
			SubFileResult nResult = aWalletInfo.Open(sOldPassword);
			if (nResult != SubFileResult.NoError)
			{
				// Alert on error
				this.m_aOldPasswordComp.Select();
				string sError = WalletManager.GetErrorMessage(nResult);
				BotDialogs.Alert(this.Activity, sError, aWalletInfo.WalletName, null);
				return;
			}
			
			// Change password
			bool fSucceeded = aWalletInfo.ChangePassword(sNewPassword);
			// The wallet is closed before reporting, whatever ChangePassword returned.
			aWalletInfo.Close(true);
			
			// Alert success or failure
			if (fSucceeded)
			{
				// Success
				BotDialogs.Info(this.Activity, Resource.String.Password_Wallet_Success, aWalletInfo.WalletName, delegate(object sender, Android.Content.DialogClickEventArgs e)
				{
					// The form closes after the dialog in both outcomes; failure does not return
					// to editing.
					fnSubmit();
				});
			}
			else
			{
				// Failure
				BotDialogs.Alert(this.Activity, Resource.String.Password_Wallet_Failure, aWalletInfo.WalletName, delegate(object sender, Android.Content.DialogClickEventArgs e)
				{
					fnSubmit();
				});
			}
		}
		
		#endregion
	}
}
