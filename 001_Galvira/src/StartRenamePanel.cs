using System;

using Android.App;

using Galvira.Banking;
using Galvira.Cloud;
using Galvira.Forms;

namespace Galvira
{
	/// <summary>
	/// The form panel to rename a wallet.
	/// </summary>

	internal class StartRenamePanel : StartBasePanel
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		
		public StartRenamePanel(WalletManager aWalletManager)
			:base(aWalletManager)
		{
		}
		
		#region Callbacks from FormPanelBaseImpl

		protected override void OnFormCreate()
		{
			this.AddNameFormComponents();
		}
		
		/// <summary>
		/// Called to submit the form. Tells the derivate to submit itself and call fnSubmit to close the form when successful.
		/// </summary>
		
		protected override void OnFormSubmit(object aObject, Action fnSubmit)
		{
			WalletInfo aWalletInfo = (WalletInfo)aObject;
			
			string sWalletName = this.GetWalletName();
			// Only wallet files carry the ".sub" extension; other entries are compared and renamed
			// by the bare name.
			if (aWalletInfo.IsWallet)
			{
				sWalletName += ".sub";
			}
			// Renaming to the same file name is skipped, and the form closes either way.
			if (sWalletName != aWalletInfo.FileName)
			{
				this.WalletManager.RenameWallet(aWalletInfo, sWalletName);
			}
			fnSubmit();
		}
		
		#endregion
	}
}
