using System;

using Android.App;

using Galvira.BotUtil;
using Galvira.Cloud;
using Galvira.Crypto;
using Galvira.Forms;
using Galvira.SubFileSystem;
using Galvira.Util;

namespace Galvira
{
	/// <summary>
	/// The base form panel that other form panels derive from.
	/// </summary>

	internal abstract class StartBasePanel : FormPanelImpl
	{
		WalletManager m_aWalletManager;
		
		/// <summary>
		/// Each component stays null unless the derived panel added it; the callbacks below test
		/// for null to know which fields exist.
		/// </summary>
		FormTextComponent m_aNameTextComp = null;
		FormStaticComponent m_aPasswordStaticComp = null;
		FormPasswordComponent m_aPasswordComp = null;
		FormPasswordComponent m_aRepeatPasswordComp = null;
		FormComponent m_aPasswordHelpComp = null;
		
		/// <summary>
		/// Constructor.
		/// </summary>
		
		public StartBasePanel(WalletManager aWalletManager)
		{
			this.m_aWalletManager = aWalletManager;
		}
		
		/// <summary>
		/// The wallet manager associated with this form.
		/// </summary>
		
		protected WalletManager WalletManager
		{
			get { return this.m_aWalletManager; }
		}

		/// <summary>
		/// Creates the form components necessary for the wallet name input for new wallet creation.
		/// </summary>

		protected void AddNameFormComponents()
		{
			this.AddHeader(this.GetString(Resource.String.WalletsFilename));
			this.AddSmallText(this.GetString(Resource.String.WalletsFilename_Hint));
			this.m_aNameTextComp = this.AddTextComponent(null, FormTextInputMode.Text, FormAccessory.None);
			this.m_aNameTextComp.Mandatory = true;
		}
		
		/// <summary>
		/// Creates the form components necessary for the password input for new wallet creation or password change.
		/// </summary>
		
		protected void AddPasswordFormComponents(string sHeader)
		{
			this.AddHeader(sHeader);
			
			// Starts with the fail icon; _UpdatePasswordRating replaces the label and icon right
			// away.
			this.m_aPasswordStaticComp = this.AddStaticComponent("status_fail", "");
			
			this.m_aPasswordComp = this.AddPasswordComponent(null);
			this.m_aPasswordComp.Hint = this.GetString(Resource.String.Password);
			this.m_aPasswordComp.TextChanged += new System.EventHandler(this.PasswordComp_TextChanged);
			
			this.m_aRepeatPasswordComp = this.AddPasswordComponent(null);
			this.m_aRepeatPasswordComp.Hint = this.GetString(Resource.String.Password_Repeat);
			
			this.m_aPasswordHelpComp = this.AddSmallText(this.GetString(Resource.String.Password_Hint));
			
			// Null rates as an empty password, so the form opens showing the lowest rating.
			this._UpdatePasswordRating(null);
		}
		
		/// <summary>
		/// Returns the edited wallet name.
		/// </summary>
		
		protected string GetWalletName()
		{
			return this.m_aNameTextComp.Text;
		}
		
		/// <summary>
		/// Returns the edited password.
		/// </summary>
		
		protected string GetPassword()
		{
			return this.m_aPasswordComp.Text;
		}
		
		#region Callbacks from FormPanelBaseImpl

		/// <summary>
		/// Called when all components of the form should fill in their propagated data from the aObject parameter.
		/// </summary>
		
		protected override void OnFormFillIn(object aObject)
		{
			// The object is either a WalletInfo (rename) or StartSetupPanelParams (setup); any
			// other type leaves the name empty.
			if (this.m_aNameTextComp != null)
			{
				{
					WalletInfo aWalletInfo = aObject as WalletInfo;
					if (aWalletInfo != null)
					{
						this.m_aNameTextComp.Text = aWalletInfo.WalletName;
					}
				}
				{
					StartSetupPanelParams aPanelParams = aObject as StartSetupPanelParams;
					if (aPanelParams != null)
					{
						this.m_aNameTextComp.Text = aPanelParams.DefaultWalletName;
					}
				}
			}
		}
		
		/// <summary>
		/// Called to determine if the form is acceptable in terms of all mandatory fields.
		/// </summary>

		protected override bool OnFormAcceptable()
		{
			bool fRet = true;
			if (this.m_aPasswordComp != null && this.m_aRepeatPasswordComp != null)
			{
				// Only the lengths are compared here to enable submission cheaply; the actual text
				// match is checked in OnFormValidate.
				fRet = this.m_aPasswordComp.TextLength == this.m_aRepeatPasswordComp.TextLength;
			}
			return fRet && base.OnFormAcceptable();
		}
		
		/// <summary>
		/// Called to validate user input after submission of the dialog.
		/// Returns null if no error has been detected, a human readable error string otherwise.
		/// </summary>

		protected override string OnFormValidate(object aObject)
		{
			string sRet = base.OnFormValidate(aObject);
			if (sRet != null)
			{
				return sRet;
			}
			
			if (this.m_aNameTextComp != null)
			{
				string sWalletName = this.m_aNameTextComp.Text;
				if (!WalletManager.IsValidWalletName(sWalletName))
				{
					this.m_aNameTextComp.Select();
					return this.Activity.GetString(Resource.String.WalletName_Error);
				}
				
				// Names are stored with the ".sub" extension, so the lookup must append it to find
				// an existing file.
				if (this.m_aWalletManager.FindWallet(sWalletName + ".sub") != null)
				{
					this.m_aNameTextComp.Select();
					return this.Activity.GetString(Resource.String.WalletName_Error_AlreadyExists);
				}
			}
			
			if (this.m_aPasswordComp != null && this.m_aRepeatPasswordComp != null)
			{
				string sPassword1 = this.m_aPasswordComp.Text;
				string sPassword2 = this.m_aRepeatPasswordComp.Text;
				if (sPassword1 != sPassword2)
				{
					// Password error
					this.m_aPasswordComp.Text = this.m_aRepeatPasswordComp.Text = null;
					this.m_aPasswordComp.Select();
					return this.Activity.GetString(Resource.String.Password_Error);
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Called to submit the form. Tells the derivate to submit itself and call fnSubmit to close the form when successful.
		/// </summary>
		
		protected override void OnFormSubmit(object aObject, Action fnSubmit)
		{
			if (this.m_aPasswordComp == null)
			{
				// No password, just submit
				fnSubmit();
				return;
			}
			
			// Selecting the field first keeps focus there if the user declines a confirmation.
			string s = this.m_aPasswordComp.Text;
			this.m_aPasswordComp.Select();
			
			// Check password rating
			int nStrength = PasswordGenerator.GetStrength(s, default(CipherAlgorithm));
			PasswordRating nRating = PasswordGenerator.GetRating(nStrength);
			// Empty and weak passwords are still allowed, but only after the user confirms; medium
			// and stronger submit directly.
			if (nRating == PasswordRating.None)
			{
				// Empty password, ask
				BotDialogs.Confirm(this.Activity, Resource.String.AlertTitle, Resource.String.AlertText_EmptyPassword, delegate(object sender, Android.Content.DialogClickEventArgs e)
				{
					this.SubmitPassword(aObject, fnSubmit);
				});
			}
			else if (nRating == PasswordRating.Weak)
			{
				// Weak password, ask
				BotDialogs.Confirm(this.Activity, Resource.String.AlertTitle, Resource.String.AlertText_WeakPassword, delegate(object sender, Android.Content.DialogClickEventArgs e)
				{
					this.SubmitPassword(aObject, fnSubmit);
				});
			}
			else
			{
				// Password ok
				this.SubmitPassword(aObject, fnSubmit);
			}
		}
		
		/// <summary>
		/// To be overridden by derivates that indeed verify a password.
		/// </summary>
		
		protected virtual void SubmitPassword(object aObject, Action fnSubmit)
		{
			// Common form just closes form
			fnSubmit();
		}
		
		/// <summary>
		/// Called to request a password rating text and an appropriate image code for the password entered.
		/// </summary>
		
		void PasswordComp_TextChanged(object sender, EventArgs e)
		{
			_UpdatePasswordRating(this.m_aPasswordComp.Text);
		}
		
		void _UpdatePasswordRating(string sPassword)
		{
			int nStrength = PasswordGenerator.GetStrength(sPassword, default(CipherAlgorithm));
			PasswordRating nRating = PasswordGenerator.GetRating(nStrength);
			this.m_aPasswordStaticComp.Label = WalletManager.GetPasswordRatingText(nRating);
			this.m_aPasswordStaticComp.IconName = _GetPasswordRatingImageName(nRating);
		}

		/// <summary>
		/// Ratings outside the listed ones yield null, meaning no icon.
		/// </summary>
		string _GetPasswordRatingImageName(PasswordRating nRating)
		{
			string sImageName = null;
			switch (nRating)
			{
				case PasswordRating.None:
					sImageName = "status_fail";
					break;
				case PasswordRating.Weak:
				case PasswordRating.Medium:
					sImageName = "status_warn";
					break;
				case PasswordRating.Strong:
				case PasswordRating.VeryStrong:
					sImageName = "status_success";
					break;
			}
			return sImageName;
		}
		
		#endregion
	}
}
