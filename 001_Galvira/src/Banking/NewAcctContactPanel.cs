/*
 * Second panel of the new-account wizard, which collects online-banking login data: user ID,
 * customer ID, protocol version and communication address. OnFormCreate builds the components.
 * OnFormFillIn first restores the default labels and visibility. Then, if no security-media
 * contact is set and the bank info carries a server, it takes the labels from that server and
 * hides the bank section. OnFormReadOut and OnFormValidate only touch fields that are still
 * visible, so the visibility chosen during fill-in decides what is read back and what is checked.
 */
using System;

#region Galvira dependencies

using Galvira.FinModel;
using Galvira.FinBanks;
using Galvira.Forms;
using Galvira.Util;

#endregion

namespace Galvira.Banking
{
	public class NewAcctContactPanel : FormPanelImpl
	{
		public NewAcctContactPanel(Model aModel)
		{
		}


		#region FormPanelImpl

		protected override void OnFormCreate()
		{
			// The advice component is kept in a field so OnFormFillIn can replace its text with
			// advice from the server.
			m_aAdviceComp = this.AddSmallText(Txt.Get("NewAcctContactPanel_DefaultAdvice"));

			m_aUserIDTextComp = this.AddTextComponent(Txt.Get("NewAcctContactPanel_DefaultUserIDLabel"), FormTextInputMode.Text, FormAccessory.None);
			m_aUserIDTextComp.Mandatory = true;
			m_aUserIDTextComp.MaxLength = 30; // FinTS limits UserId to 30 characters

			m_aCustIDTextComp = this.AddTextComponent(Txt.Get("NewAcctContactPanel_DefaultCustIDLabel"), FormTextInputMode.Text, FormAccessory.None);
			m_aCustIDTextComp.MaxLength = 30; // FinTS limits CustomerID to 30 characters

			m_aBankSubTitleComp = this.AddHeader(Txt.Get("NewAcctContactPanel_BankSubTitle"));

			m_aProtocolSelectorComp = this.AddSelectorComponent(Txt.Get("NewAcctContactPanel_ProtocolLabel"));
			m_aProtocolSelectorComp.Mandatory = true;
			m_aProtocolSelectorComp.SetItems(new string[] { Txt.Get("NewAcctContactPanel_Version220"), Txt.Get("NewAcctContactPanel_Version300") });

			m_aCommAddressTextComp = this.AddTextComponent(Txt.Get("NewAcctContactPanel_CommAddressLabel"), FormTextInputMode.Text, FormAccessory.None);
			m_aCommAddressTextComp.Mandatory = true;
		}


		protected override void OnFormFillIn(object aObject)
		{
			NewAcctWizard aWizard = (NewAcctWizard)aObject;

			// Each fill-in starts again from the default labels and full visibility, so labels or
			// hidden fields from an earlier call do not carry over.
			m_aAdviceComp.Label = Txt.Get("NewAcctContactPanel_DefaultAdvice");
			m_aUserIDTextComp.Label = Txt.Get("NewAcctContactPanel_DefaultUserIDLabel");
			m_aCustIDTextComp.Label = Txt.Get("NewAcctContactPanel_DefaultCustIDLabel");
			m_aCustIDTextComp.Visible = true;

			m_aBankSubTitleComp.Visible = true;
			m_aProtocolSelectorComp.Visible = true;
			m_aCommAddressTextComp.Visible = true;

			// When a security-media contact is present, the server data is ignored and every field
			// stays visible.
			if (aWizard.SecurityMediaContact == null)
			{
				// The server is null when either the bank info or its server is missing, and the
				// panel then keeps its defaults.
				Galvira.FinBanks.FinBanksServer aServer = (aWizard.BanksInfo != null) ? aWizard.BanksInfo.Server : null;
				if (aServer != null)
				{
					if (aServer.Advice != null)
					{
						m_aAdviceComp.Label = aServer.Advice;
					}

					if (aServer.UserLabel != null)
					{
						m_aUserIDTextComp.Label = aServer.UserLabel;
					}

					if (aServer.CustLabel != null)
					{
						m_aCustIDTextComp.Label = aServer.CustLabel;
					}
					else
					{
						m_aCustIDTextComp.Visible = false;
					}

					// With server data known, the protocol and address fields are hidden, so
					// read-out leaves the wizard's Protocol and CommAddress unchanged.
					m_aBankSubTitleComp.Visible = false;
					m_aProtocolSelectorComp.Visible = false;
					m_aCommAddressTextComp.Visible = false;
				}
			}

			m_aUserIDTextComp.Text = aWizard.UserID;
			m_aCustIDTextComp.Text = aWizard.CustID;

			// Maps protocol numbers to selector indexes: 220 becomes 0 and 300 becomes 1. Any
			// other value, such as 0, falls back to index 0 (version 2.20).
			switch (aWizard.Protocol)
			{
				case 220: m_aProtocolSelectorComp.SelectedIndex = 0; break;
				case 300: m_aProtocolSelectorComp.SelectedIndex = 1; break;
				default: m_aProtocolSelectorComp.SelectedIndex = 0; break;
			}

			m_aCommAddressTextComp.Text = aWizard.CommAddress;
		}


		protected override void OnFormReadOut(object aObject)
		{
			NewAcctWizard aWizard = (NewAcctWizard)aObject;

			aWizard.UserID = m_aUserIDTextComp.Text;
			// A hidden customer ID is stored as null rather than read, so a server without a
			// CustLabel yields no customer ID.
			aWizard.CustID = (m_aCustIDTextComp.Visible) ? m_aCustIDTextComp.Text : null;

			if (m_aProtocolSelectorComp.Visible)
			{
				// An index other than 0 or 1, such as -1 when nothing is selected, leaves Protocol
				// as it was.
				switch (m_aProtocolSelectorComp.SelectedIndex)
				{
					case 0: aWizard.Protocol = 220; break;
					case 1: aWizard.Protocol = 300; break;
				}
			}

			if (m_aCommAddressTextComp.Visible)
			{
				aWizard.CommAddress = m_aCommAddressTextComp.Text;
			}
		}


		protected override string OnFormValidate(object aObject)
		{
			NewAcctWizard aWizard = (NewAcctWizard)aObject;
			string sNotification = null;

			if (m_aCommAddressTextComp.Visible)
			{
				string sCommAddress = m_aCommAddressTextComp.Text;
				// With a security-media contact, the address must be a bare host name: a DNS name
				// or an IPv4 or IPv6 address. Null or empty text makes Uri.CheckHostName return
				// Unknown.
				if (aWizard.SecurityMediaContact != null)
				{
					UriHostNameType aHostNameType = Uri.CheckHostName(sCommAddress);
					if (aHostNameType == UriHostNameType.Unknown)
					{
						sNotification = Txt.Get("NewAcctContactPanel_ErrorTCPAddress");
					}
				}
				else
				{
					Uri aUri = null;
					try
					{
						aUri = new Uri(sCommAddress);
					}
					catch
					{
						// Dont care
					}
					if (aUri == null || aUri.Scheme != Uri.UriSchemeHttps)
					{
						sNotification = Txt.Get("NewAcctContactPanel_ErrorHTTPAddress");
					}
				}
			}

			// A null result means the panel is valid; otherwise the message is shown to the user.
			return sNotification;
		}

		public override FormWizardButton FormWizardLeftButton
		{
			get { return FormWizardButton.Back; }
		}

		/// <summary>
		/// This is the last panel, so the right button finishes the wizard.
		/// </summary>
		public override FormWizardButton FormWizardRightButton
		{
			get { return FormWizardButton.Finish; }
		}

		#endregion


		#region Private methods

		private FormComponent m_aAdviceComp;
		private FormTextComponent m_aUserIDTextComp;
		private FormTextComponent m_aCustIDTextComp;
		private FormComponent m_aBankSubTitleComp;
		private FormSelectorComponent m_aProtocolSelectorComp;
		private FormTextComponent m_aCommAddressTextComp;

		#endregion
	}
}
