/*
 * Lets the user enter a German bank code, looks the bank up, shows its name and whether online
 * access is possible, and offers the security media types that fit that bank. Each edit of the
 * code field starts a lookup. A synchronous search through the model's bank info service refreshes
 * the display at once. Unless the OEM setting turns it off, an online BankInfoRequest may later
 * replace that result; its completion goes through InvokeUI and is accepted only while the field
 * still shows the same code. The wizard's BankInfo field is the shared state that the display,
 * validation and the wizard's next step all read.
 */
using System;
using System.Collections.Generic;

using Galvira.AppBase;
using Galvira.Forms;
using Galvira.Sepa;
using Galvira.FinModel;
using Galvira.FinBanks;
using Galvira.FinTS;

using FormStaticComponent = Galvira.Forms.FormStaticComponent;

namespace Galvira.BankingForms
{
	internal sealed class NewFinStartPanel : BankingPanelImpl
	{
		/// <summary>
		/// The online lookup in progress, or null. Only one exists at a time, because each new
		/// lookup and the read-out dispose the previous one first.
		/// </summary>
		private BankInfoRequest m_aFinBanksRequest;
		/// <summary>
		/// Read once at construction. When it is false, the smart card entry appears only in expert
		/// mode.
		/// </summary>
		private bool m_fSupportsSmartCards;
		private FormTextComponent m_aBankCodeTextComp;
		private FormStaticComponent m_aBankNameStaticComp;
		private FormComponent m_aOnlineInfoComp;
		private FormSelectorComponent m_aSecMediaTypeSelector;
		private FormCheckBoxComponent m_aExpertModeCheckBox;

		public NewFinStartPanel(Model aModel) : base(aModel)
		{
			m_fSupportsSmartCards = NewWizard.SupportsSmartCards();
		}

		public override Galvira.Forms.FormWizardButton FormWizardRightButton
		{
			get { return Galvira.Forms.FormWizardButton.Next; }
		}

		protected override void OnFormCreate()
		{
			AddHeader(Txt.Get("NewFinStartPanel_Heading"));
			AddSmallText(Txt.Get("NewFinStartPanel_BodyText"));

			m_aBankCodeTextComp = AddTextComponent(Txt.Get("NewFinStartPanel_BankCodeLabel"), FormTextInputMode.Numeric, FormAccessory.None);
			m_aBankCodeTextComp.Mandatory = true;
			m_aBankCodeTextComp.Squeeze = true;
			// Every edit either re-runs the lookup or clears the bank info, so the display and the
			// selector follow the typed code.
			m_aBankCodeTextComp.TextChanged += BankCodeTextComp_TextChanged;

			m_aBankNameStaticComp = AddStaticComponent(String.Empty, null);

			m_aOnlineInfoComp = AddSmallText(String.Empty);

			m_aSecMediaTypeSelector = AddSelectorComponent(Txt.Get("NewFinStartPanel_SecMediaTypeSelectorLabel"));
			m_aSecMediaTypeSelector.Mandatory = true;

			AddHeader(String.Empty);
			AddSmallText(Txt.Get("NewFinStartPanel_ExpertModeInfo"));
			m_aExpertModeCheckBox = AddCheckBoxComponent(String.Empty, Txt.Get("NewFinStartPanel_ExpertModeCheckBox"));
			// Toggling expert mode rebuilds the selector list from the current bank info without
			// starting a new lookup.
			m_aExpertModeCheckBox.CheckedChanged += ExpertModeCheckBox_CheckedChanged;
		}

		protected override void OnFormFillIn(object aObject)
		{
			NewWizard aWizard = (NewWizard)aObject;
			m_aBankCodeTextComp.Text = aWizard.BankCode;

			// The selector's items are filled first, so the stored media type can then be selected
			// among them.
			_UpdateBanksInfo(aWizard.BankCode, aWizard.BankInfo);
			m_aSecMediaTypeSelector.SelectedObject = aWizard.FinSecMediaType;

			if (aWizard.OEMBankCodeLocked)
			{
				m_aBankCodeTextComp.Enabled = false;
			}

			// A preset code that has no bank info yet, such as an OEM code, is looked up as soon
			// as the panel opens.
			if (!string.IsNullOrEmpty(aWizard.BankCode) && (aWizard.BankInfo == null))
			{
				_StartBanksRequest(aWizard, aWizard.BankCode);
			}
		}

		protected override string OnFormValidate(object aObject)
		{
			string sError = null;

			// In expert mode the bank code is not checked at all, so the user can go on with an
			// unknown or invalid code.
			if (!m_aExpertModeCheckBox.Checked)
			{
				string sBankCode = m_aBankCodeTextComp.Text;

				if (!Model.IsValidGermanBankCode(sBankCode))
				{
					sError = Txt.Get("NewFinStartPanel_BankCodeInvalid");
				}
				else
				{
					NewWizard aWizard = (NewWizard)aObject;

					if (aWizard.BankInfo == null)
					{
						sError = Txt.Get("NewFinStartPanel_BankCodeUnknown");
					}
				}
			}

			return sError;
		}

		protected override void OnFormReadOut(object aObject)
		{
			// Cancelling here keeps a late online result from changing the wizard's BankInfo after
			// the panel has been left.
			_DisposeBanksRequest();

			NewWizard aWizard = (NewWizard)aObject;
			aWizard.CountryCode = "DE";
			aWizard.BankCode = m_aBankCodeTextComp.Text;
			aWizard.ExpertMode = m_aExpertModeCheckBox.Checked;

			FinSecurityMediaType nSecMediaType = (FinSecurityMediaType)m_aSecMediaTypeSelector.SelectedObject;
			aWizard.FinSecMediaType = nSecMediaType;
		}

		private void BankCodeTextComp_TextChanged(object sender, EventArgs e)
		{
			NewWizard aWizard = (NewWizard)FormObject;
			string sBankCode = m_aBankCodeTextComp.Text;

			if (Model.IsValidGermanBankCode(sBankCode))
			{
				_StartBanksRequest(aWizard, sBankCode);
			}
			else
			{
				// An incomplete or invalid code drops any earlier bank info, so validation then
				// reports the bank as unknown or invalid.
				aWizard.BankInfo = null;
				_UpdateBanksInfo(sBankCode, null);
			}
		}

		private void ExpertModeCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			NewWizard aWizard = (NewWizard)FormObject;
			string sBankCode = m_aBankCodeTextComp.Text;
			SepaBankInfo aBankInfo = aWizard.BankInfo;
			_UpdateBanksInfo(sBankCode, aBankInfo);
		}

		private void BanksRequest_RequestCompleted(object aSender, BankInfoRequestEventArgs e)
		{
			// The form components are only touched inside the InvokeUI callback, not directly in
			// the request's event.
			InvokeUI(() => { _BanksRequestCompleted(e); });
		}

		/// <summary>
		/// Derives three capabilities from the bank's attributes. Online (TAN) needs a non-empty
		/// HTTP address. Key files need a TCP address that the model accepts, unless the OEM
		/// disables RDH. Smart cards need a TCP address plus m_fSupportsSmartCards.
		/// </summary>
		private void _UpdateBanksInfo(string sBankCode, SepaBankInfo aBanksInfo)
		{
			bool fOnlineAvailable = false;
			bool fKeyFileSupported = false;
			bool fSmartCardSupported = false;

			if (aBanksInfo != null)
			{
				string sHTTPS = aBanksInfo.GetAttribute("FinCommAddressHTTP");
				string sTCP = aBanksInfo.GetAttribute("FinCommAddressTCP");

				fOnlineAvailable = !string.IsNullOrEmpty(sHTTPS);

				if (!ModelOEM.NoRDH)
				{
                    fKeyFileSupported = !string.IsNullOrEmpty(sTCP) && !Model.KeyFilesNotSupported(sTCP);
				}

				fSmartCardSupported = !string.IsNullOrEmpty(sTCP) && m_fSupportsSmartCards;

				m_aBankNameStaticComp.IconName = "status_success";
				m_aBankNameStaticComp.Text = aBanksInfo.BankName;

				// The message depends on the capabilities. With none of the three the bank is
				// shown as not available online. With only key file or smart card the message says
				// a key file is required. When online access exists, no message is shown.
				if (!fOnlineAvailable && !fKeyFileSupported && !fSmartCardSupported)
				{
					m_aOnlineInfoComp.Label = Txt.Get("NewFinStartPanel_OnlineNotAvailable");
				}
				else if (!fOnlineAvailable)
				{
					m_aOnlineInfoComp.Label = Txt.Get("NewFinStartPanel_OnlineKeyFileRequired");
				}
				else
				{
					m_aOnlineInfoComp.Label = string.Empty;
				}
			}
			else
			{
				// Without bank info the name line tells three cases apart. A valid code shows
				// 'unknown'. A code like '12345' (numeric, at most 8 characters) is still being
				// typed and gets a prompt with no icon. A code like '1234X' gets the invalid
				// message.
				if (Model.IsValidGermanBankCode(sBankCode))
				{
					m_aBankNameStaticComp.IconName = "status_fail";
					m_aBankNameStaticComp.Text = Txt.Get("NewFinStartPanel_BankCodeUnknown");
				}
				else if (string.IsNullOrEmpty(sBankCode) || (Galvira.Swift.SwiftCharset.IsNumeric(sBankCode) && (sBankCode.Length <= 8)))
				{
					m_aBankNameStaticComp.IconName = null;
					m_aBankNameStaticComp.Text = Txt.Get("NewFinStartPanel_BankCodeRequired");
				}
				else
				{
					m_aBankNameStaticComp.IconName = "status_fail";
					m_aBankNameStaticComp.Text = Txt.Get("NewFinStartPanel_BankCodeInvalid");
				}

				m_aOnlineInfoComp.Label = string.Empty;
			}

			List<object> aSecMediaKeys = new List<object>();
			List<string> aSecMediaLabels = new List<string>();
			bool fShowAll = m_aExpertModeCheckBox.Checked;

			// Items are added in this order: TAN, new key file, existing key file, smart card.
			// Expert mode lists all four. A bank with only an HTTP address yields just the TAN
			// entry.
			if (fOnlineAvailable || fShowAll)
			{
				aSecMediaKeys.Add(FinSecurityMediaType.TanProcedure);
				aSecMediaLabels.Add(Txt.Get("NewFinStartPanel_OnlineSecurityTanProcedure"));
			}

			if (fKeyFileSupported || fShowAll)
			{
				aSecMediaKeys.Add(FinSecurityMediaType.KeyFile);
				aSecMediaLabels.Add(Txt.Get("NewFinStartPanel_OnlineSecurityNewKeyFile"));

				aSecMediaKeys.Add(FinSecurityMediaType.KeyFileInt);
				aSecMediaLabels.Add(Txt.Get("NewFinStartPanel_OnlineSecurityExistingKeyFile"));
			}

			if (fSmartCardSupported || fShowAll)
			{
				aSecMediaKeys.Add(FinSecurityMediaType.SmartCard);
				aSecMediaLabels.Add(Txt.Get("NewFinStartPanel_OnlineSecuritySmartCard"));
			}

			// The previous choice is applied again after SetItems. When nothing ends up selected,
			// the first entry is taken if the list has any.
			object selectedSecMediaKey = m_aSecMediaTypeSelector.SelectedObject;
			m_aSecMediaTypeSelector.SetItems(aSecMediaLabels.ToArray(), aSecMediaKeys.ToArray());

			if (selectedSecMediaKey != null)
			{
				m_aSecMediaTypeSelector.SelectedObject = selectedSecMediaKey;
			}

			if (m_aSecMediaTypeSelector.SelectedIndex < 0)
			{
				if (aSecMediaLabels.Count > 0)
				{
					m_aSecMediaTypeSelector.SelectedIndex = 0;
				}
			}
		}

		private void _StartBanksRequest(NewWizard aWizard, string sBankCode)
		{
			_DisposeBanksRequest();

			// The local result is shown immediately; the online request started below can only
			// replace it later.
			aWizard.BankInfo = Model.BankInfoService.FindBankInfo("DE", sBankCode);
			_UpdateBanksInfo(sBankCode, aWizard.BankInfo);

            if (!ModelOEM.NoFinBanksQuery)
			{
				m_aFinBanksRequest = new BankInfoRequest();
				m_aFinBanksRequest.RequestCompleted += BanksRequest_RequestCompleted;
				m_aFinBanksRequest.BeginRequest(sBankCode, App.Singleton.Manifest.AppProductID);
			}
		}

		private void _CancelBanksRequest(NewWizard aWizard)
		{
			_DisposeBanksRequest();

			aWizard.BankInfo = null;
		}

		private void _BanksRequestCompleted(BankInfoRequestEventArgs e)
		{
			NewWizard aWizard = (NewWizard)FormObject;

			// Empty results, and results for a code the user has since changed, are dropped, so
			// the local lookup's answer stays.
			if ((e.BankInfo != null) && (e.BankCode == m_aBankCodeTextComp.Text))
			{
				aWizard.BankInfo = e.BankInfo;
				_UpdateBanksInfo(e.BankCode, aWizard.BankInfo);
			}

			if (m_aFinBanksRequest != null)
			{
				m_aFinBanksRequest.RequestCompleted -= BanksRequest_RequestCompleted;
				m_aFinBanksRequest = null;
			}
		}

		private void _DisposeBanksRequest()
		{
			// The handler is removed before cancelling, so the panel ignores any completion the
			// cancelled request still raises.
			lock (this)
			{
				if (m_aFinBanksRequest != null)
				{
					m_aFinBanksRequest.RequestCompleted -= BanksRequest_RequestCompleted;
					m_aFinBanksRequest.CancelRequest();
					m_aFinBanksRequest = null;
				}
			}
		}
	}
}
