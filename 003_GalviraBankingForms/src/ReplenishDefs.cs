/*
 * Holds the entry point for the notification settings dialog and two panels used by setup wizards.
 * ShowNotificationSettings always offers the replenish settings panel. It adds the account notify
 * panel only when a Giro account exists, then passes the panels to Payments.ShowSettingsForm.
 * NewAcctBitcoinAcctPanel proposes the account type's name as the account name; on read-out it
 * stores a new Bitcoin account and a banking method in the wizard. NewEbicsStartPanel lets the
 * user pick an EBICS security medium from a list that is built once in its constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Galvira.FinModel;
using Galvira.BotUtil;
using Galvira.Forms;

namespace Galvira.BankingForms
  {
	public static class MonitorDefs
	  {
		public static string NotificationSettingsTitle
		  {
			get
			  {
				return Txt.Get("MonitorDefs_NotificationSettingsTitle");
			  }
		  }

		public static void ShowNotificationSettings(Payments aPayments)
		  {
			Model				aModel = aPayments.Model;
			List<BankingPanel>	vPanels = new List<BankingPanel>();

			vPanels.Add(new SettingsReplenishPanel(aModel));

			Acct[]				vAccts = aModel.Accts.GetAccts(AcctTypes.Giro, true, false);
			Acct				aPreferredGiroAcct = null;

			// With no Giro account the preferred account stays null and the form gets only the
			// replenish panel; otherwise the first returned account is preferred.
			if (vAccts != null && vAccts.Length != 0)
			  {
				aPreferredGiroAcct = vAccts[0];
				vPanels.Add(new AcctSettingsNotifyPanel(aModel, true));
				}

			aPayments.ShowSettingsForm(vPanels.ToArray(), MonitorDefs.NotificationSettingsTitle, aPreferredGiroAcct);
		  }
	  }

	internal sealed class NewAcctBitcoinAcctPanel : BankingPanelImpl
	  {
		private FormTextComponent		m_aAcctNameTextComp;

		public NewAcctBitcoinAcctPanel(Model aModel)
			: base(aModel)
		  {
		  }

		protected override void OnFormCreate()
		  {
			this.AddHeader(NewAcctWizard.GetAcctTypeName(AcctTypes.Bitcoin));

			m_aAcctNameTextComp = AddTextComponent(Txt.Get("NewAcctAcctPanel_AcctNameLabel"), FormTextInputMode.Name, FormAccessory.None);
			m_aAcctNameTextComp.Mandatory = true;
		  }

		protected override void OnFormFillIn(Object aObject)
		  {
			m_aAcctNameTextComp.Text = AcctType.GetName(AcctTypes.Bitcoin);
		  }

		protected override void OnFormReadOut(Object aObject)
		  {
			NewAcctWizard				aWizard = (NewAcctWizard)aObject;
			// A new account is created on every read-out, so reading the form twice replaces the
			// wizard's NewAcct rather than editing the earlier one.
			Acct						aNewAcct = new Acct(Model, AcctTypes.Bitcoin);

			aNewAcct.AcctName = m_aAcctNameTextComp.Text;

			aWizard.NewAcct = aNewAcct;
			aWizard.BankingMethod = BankingMethods.Ebics;
		  }
	  }

	internal sealed class NewEbicsStartPanel : BankingPanelImpl
	  {
		private bool								m_fSupportsSmartCards;
		/// <summary>
		/// Parallel to m_vsSecMediaTypeStrings: the label at index i belongs to the value at index
		/// i, which SetItems relies on. Void and File are always present; SmartCard is added third
		/// only when NewWizard reports support.
		/// </summary>
		private List<string>						m_vsSecMediaTypeStrings;
		private List<object>						m_vnSecMediaTypeValues;
		private FormSelectorComponent				m_aSecMediaTypeSelectorComp;

		public NewEbicsStartPanel(Model aModel)
			: base(aModel)
		  {
			m_fSupportsSmartCards = NewWizard.SupportsSmartCards();

			m_vsSecMediaTypeStrings = new List<string>();
			m_vnSecMediaTypeValues = new List<object>();

			m_vsSecMediaTypeStrings.Add(Txt.Get("NewEbicsStartPanel_SecMediaTypeVoid"));
			m_vnSecMediaTypeValues.Add(EBICS.EbicsSecurityMediumType.Void);

			m_vsSecMediaTypeStrings.Add(Txt.Get("NewEbicsStartPanel_SecMediaTypeFile"));
			m_vnSecMediaTypeValues.Add(EBICS.EbicsSecurityMediumType.File);

			if (m_fSupportsSmartCards)
			  {
				m_vsSecMediaTypeStrings.Add(Txt.Get("NewEbicsStartPanel_SecMediaTypeSmartCard"));
				m_vnSecMediaTypeValues.Add(EBICS.EbicsSecurityMediumType.SmartCard);
				}
		  }

		public override FormWizardButton FormWizardRightButton
		  {
			get
			  {
				return FormWizardButton.Weiter;
				}
		  }

		protected override void OnFormCreate()
		  {
			FormTitle = Txt.Get("NewEbicsStartPanel_Title");

			this.AddHeader(Txt.Get("NewEbicsStartPanel_Heading"));

			this.AddSmallText(Txt.Get("NewEbicsStartPanel_BodyText"));

			m_aSecMediaTypeSelectorComp = this.AddSelectorComponent(Txt.Get("NewEbicsStartPanel_SecMediaTypeSelectorLabel"));
			m_aSecMediaTypeSelectorComp.SetItems(m_vsSecMediaTypeStrings.ToArray(), m_vnSecMediaTypeValues.ToArray());
			m_aSecMediaTypeSelectorComp.Mandatory = true;
		  }

		protected override void OnFormFillIn(Object aObject)
		  {
			NewWizard			aWizard = (NewWizard)aObject;
			// The wizard's current medium preselects the entry with the matching value object, not
			// the matching label.
			m_aSecMediaTypeSelectorComp.SelectedObject = aWizard.EbicsSecMediaType;
		  }

		protected override void OnFormReadOut(Object aObject)
		  {
			NewWizard			aWizard = (NewWizard)aObject;

			// The cast expects the selected object to be one of the enum values added in the
			// constructor.
			aWizard.EbicsSecMediaType = (EBICS.EbicsSecurityMediumType)m_aSecMediaTypeSelectorComp.SelectedObject;
		  }
	  }
  }
