/*
 * Builds and binds the editing form for an EBICS online contact (OnlineContactEbics). OnFormCreate
 * adds the components. Several groups appear only when ModelOEM.PayCheck is false or the push
 * service is available. The security medium type fixed at construction decides which password,
 * key-file and smart-card fields and which tools appear. OnFormFillIn copies the contact into the
 * components, OnFormValidate checks the host URL, key file path and service-centre ID, and
 * OnFormReadOut writes the values back inside a BeginUpdate/EndUpdate bracket on the contact's
 * EbicsContact. Optional components may never be created, so later methods null-check them. Two
 * handlers keep the push checkbox and authorisation selector in step with the chosen authorisation
 * level and container type, doing nothing while the form is being filled in.
 */
using System;
using System.Collections.Generic;

using Galvira.FinModel;
using Galvira.FinModelClient;
using Galvira.EBICS;

using Galvira.Forms;
using System.IO;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Relies on ContactPanel for the contact name and password components, the tool buttons and
	/// the FormFillingIn flag tested by the handlers.
	/// </summary>
	internal sealed class ContactEbicsPanel : ContactPanel
	{

		/// <summary>
		/// Set once by the caller; it decides whether a password component is added, whether the
		/// key file or smart card field is shown and read back, and which tools are added.
		/// </summary>
		private readonly EbicsSecurityMediumType m_nSecMediaType;

		private FormTextComponent m_aUserIDTextComp;
		private FormTextComponent m_aPartnerIDTextComp;
		/// <summary>
		/// Stays null when ModelOEM.PayCheck is true; the SEPA order-type selectors, push checkbox
		/// and container components can also stay null, so each use checks first.
		/// </summary>
		private FormSelectorComponent m_aAuthorisationSelector;
		private FormSelectorComponent m_aVersionSelector;
		private FormTextComponent m_aHostIDTextBox;
		private FormTextComponent m_aInternetTextBox;
		private FormSelectorComponent m_aOrderTypeSepaRemittSelector;
		private FormSelectorComponent m_aOrderTypeSepaInstPaymtSelector;
		private FormSelectorComponent m_aOrderTypeStatementSelector;
		private FormSelectorComponent m_aOrderTypeInterimSelector;
		private FormSelectorComponent m_aOrderTypeProtocolSelector;
		private FormCheckBoxComponent m_aPushNotificationCheckBox;
		private FormFilePickerComponent m_aKeyFileComp;
		private FormTextComponent m_aSmartCardTextBox;
		private FormSelectorComponent m_aContainerTypeComboBox;
		private FormTextComponent m_aContainerSrzIDTextBox;

		public ContactEbicsPanel(Model aModel, EbicsSecurityMediumType nSecMediaType, OnlineBanking aParentBanking) : base(aModel, aParentBanking)
		{
			m_nSecMediaType = nSecMediaType;
		}

		protected override void OnFormCreate()
		{
			AddContactNameComponent();

			AddHeader(Txt.Get("ContactEbicsPanel_UserSubHeader"));
			m_aUserIDTextComp = AddTextComponent(Txt.Get("ContactEbicsPanel_UserIDLabel"));
			// 35 characters is the cap used here for user, partner and host IDs, and in
			// OnFormValidate for the service-centre ID.
			m_aUserIDTextComp.MaxLength = 35;
			m_aUserIDTextComp.Mandatory = true;
			m_aPartnerIDTextComp = AddTextComponent(Txt.Get("ContactEbicsPanel_PartnerIDLabel"));
			m_aPartnerIDTextComp.MaxLength = 35;
			m_aPartnerIDTextComp.Mandatory = true;

			if (!ModelOEM.PayCheck)
			{
				m_aAuthorisationSelector = AddSelectorComponent(Txt.Get("ContactEbicsPanel_AuthorisationSelector"));
				m_aAuthorisationSelector.Mandatory = true;
				m_aAuthorisationSelector.SetObjects(EbicsAuthorisationLevelInfo.GetAll());
				m_aAuthorisationSelector.SelectedIndexChanged += AuthorisationSelector_SelectedIndexChanged;
			}

			// A SchlüsselFrei medium gets no contact password field.
			if (m_nSecMediaType != EbicsSecurityMediumType.SchlüsselFrei)
			{
				AddContactPasswordComponent();
			}

			AddHeader(Txt.Get("ContactEbicsPanel_OnlineSubHeader"));
			m_aVersionSelector = AddSelectorComponent(Txt.Get("ContactEbicsPanel_VersionLabel"));
			m_aVersionSelector.Mandatory = true;
			// Must run after m_aVersionSelector is assigned; it fills one item per version, whose
			// object is the version string OnFormFillIn later selects.
			_UpdateVersionSelector();

			m_aHostIDTextBox = AddTextComponent(Txt.Get("ContactEbicsPanel_HostLabel"));
			m_aHostIDTextBox.MaxLength = 35;
			m_aHostIDTextBox.Mandatory = true;
			m_aInternetTextBox = AddTextComponent(Txt.Get("ContactEbicsPanel_InternetLabel"));
			m_aKeyFileComp = AddFilePickerComponent(Txt.Get("ContactEbicsPanel_KeyFileLabel"));
			m_aSmartCardTextBox = AddTextComponent(Txt.Get("ContactEbicsPanel_SmartCardLabel"));
			// The smart card ID is display-only: OnFormFillIn shows it for Chipkarte, but
			// OnFormReadOut never writes it back.
			m_aSmartCardTextBox.Enabled = false;

			AddHeader(Txt.Get("ContactEbicsPanel_OrderTypesHeader"));
			if (!ModelOEM.PayCheck && !ModelOEM.NoOrders)
			{
				m_aOrderTypeSepaRemittSelector = AddSelectorComponent(Txt.Get("ContactEbicsPanel_OrderTypeSepaRemittLabel"));
				m_aOrderTypeSepaRemittSelector.Mandatory = true;
				// Display texts and codes are parallel arrays; the code string (for example "CCT")
				// is the selected object stored on the contact.
				m_aOrderTypeSepaRemittSelector.SetItems(
					new String[] { Txt.Get("ContactEbicsPanel_CCT"), Txt.Get("ContactEbicsPanel_XE2") },
					new String[] { "CCT", "XE2" }
				);
				m_aOrderTypeSepaInstPaymtSelector = AddSelectorComponent(Txt.Get("ContactEbicsPanel_OrderTypeSepaInstPaymtLabel"));
				m_aOrderTypeSepaInstPaymtSelector.Mandatory = true;
				m_aOrderTypeSepaInstPaymtSelector.SetItems(
					new String[] { Txt.Get("ContactEbicsPanel_CIP"), Txt.Get("ContactEbicsPanel_XIP") },
					new String[] { "CIP", "XIP" }
				);
			}

			m_aOrderTypeStatementSelector = AddSelectorComponent(Txt.Get("ContactEbicsPanel_OrderTypeStatementLabel"));
			m_aOrderTypeStatementSelector.Mandatory = true;
			m_aOrderTypeStatementSelector.SetItems(
				new String[] { Txt.Get("ContactEbicsPanel_C53"), Txt.Get("ContactEbicsPanel_STA"), Txt.Get("ContactEbicsPanel_Z53"), Txt.Get("ContactEbicsPanel_ZK3") },
				new String[] { "C53", "STA", "Z53", "ZK3" }
			);
			m_aOrderTypeInterimSelector = AddSelectorComponent(Txt.Get("ContactEbicsPanel_OrderTypeInterimLabel"));
			// Optional with a null choice: leaving it unselected turns InterimTransactionReports
			// off, which OnFormReadOut derives from SelectedIndex.
			m_aOrderTypeInterimSelector.Mandatory = false;
			m_aOrderTypeInterimSelector.NullChoiceText = Txt.Get("ContactEbicsPanel_OrderTypeInterimNullChoice");
			m_aOrderTypeInterimSelector.SetItems(
				new String[] { Txt.Get("ContactEbicsPanel_C52"), Txt.Get("ContactEbicsPanel_VMK"), Txt.Get("ContactEbicsPanel_Z52"), Txt.Get("ContactEbicsPanel_ZK4") },
				new String[] { "C52", "VMK", "Z52", "ZK4" }
			);
			m_aOrderTypeProtocolSelector = AddSelectorComponent(Txt.Get("ContactEbicsPanel_OrderTypeProtocolLabel"));
			m_aOrderTypeProtocolSelector.Mandatory = false;
			m_aOrderTypeProtocolSelector.NullChoiceText = Txt.Get("ContactEbicsPanel_OrderTypeProtocolNullChoice");
			m_aOrderTypeProtocolSelector.SetItems(
				new String[] { Txt.Get("ContactEbicsPanel_HAC"), Txt.Get("ContactEbicsPanel_PTK") },
				new String[] { "HAC", "PTK" }
			);

			if (!ModelOEM.PayCheck)
			{
				if (FimPingAcctsService.IsAvailable)
				{
					AddHeader(Txt.Get("ContactEbicsPanel_PushNotificationHeader"));
					AddSmallText(Txt.Get("ContactEbicsPanel_PushNotificationInfo"));
					// Created only outside PayCheck and when the ping service is available;
					// AuthorisationSelector_SelectedIndexChanged ticks or clears it.
					m_aPushNotificationCheckBox = AddCheckBoxComponent(String.Empty, Txt.Get("ContactEbicsPanel_PushNotificationCheckBox"));
				}
			}

			if (!ModelOEM.PayCheck)
			{
				AddHeader(Txt.Get("ContactEbicsPanel_ContainerSubHeader"));
				m_aContainerTypeComboBox = AddSelectorComponent(Txt.Get("ContactEbicsPanel_ContainerTypeLabel"));
				m_aContainerTypeComboBox.Mandatory = true;
				m_aContainerTypeComboBox.SetItems(OnlineContactEbicsContainerTypeConverter.GetAllDescriptions(), (Object[])OnlineContactEbicsContainerTypeConverter.GetAllObjects());
				// A container type change re-runs _EnableServiceCenter, which can lock and preset
				// the authorisation selector.
				m_aContainerTypeComboBox.ItemSelected += ContainerTypeComboBox_SelectedIndexChanged;
				m_aContainerSrzIDTextBox = AddTextComponent(Txt.Get("ContactEbicsPanel_ContainerSrzIDLabel"));
				m_aContainerSrzIDTextBox.Mandatory = true;
			}

			AddSyncTool();
			// Change-password is offered for Schlüsseldiskette and Tresor; export-keys for
			// SchlüsselFrei and Tresor; sync, init and INI letter always.
			if (m_nSecMediaType == EbicsSecurityMediumType.Schlüsseldiskette || m_nSecMediaType == EbicsSecurityMediumType.Tresor)
			{
				AddChangePasswordTool();
			}
			AddInitTool();
			AddIniLetterTool();
			if (m_nSecMediaType == EbicsSecurityMediumType.SchlüsselFrei || m_nSecMediaType == EbicsSecurityMediumType.Tresor)
			{
				AddExportKeysTool();
			}
		}

		protected override void OnFormFillIn(Object aObject)
		{
			OnlineContactEbics lContact;

			base.OnFormFillIn(aObject);

			lContact = (OnlineContactEbics)aObject;

			m_aUserIDTextComp.Text = lContact.UserID;
			m_aPartnerIDTextComp.Text = lContact.CustomerID;

			if (m_aAuthorisationSelector != null)
			{
				_SelectAuthorisationLevel(lContact.AuthorisationLevel);
			}
			// Version is stored as Int32; it is cast to EbicsVersion and turned into the same
			// string the version items carry as objects, so the selection can match.
			m_aVersionSelector.SelectedObject = EbicsVersionConverter.ToString((EbicsVersion)lContact.Version);
			m_aHostIDTextBox.Text = lContact.HostID;
			m_aInternetTextBox.Text = lContact.Internet;

			// Key disk shows the file picker, Chipkarte shows the smart card ID, any other medium
			// hides both.
			switch (m_nSecMediaType)
			{
				case EbicsSecurityMediumType.Schlüsseldiskette:
					{
						m_aKeyFileComp.FilePath = lContact.SecurityMediaID;
						m_aKeyFileComp.Visible = true;
						m_aSmartCardTextBox.Visible = false;
					}
					break;

				case EbicsSecurityMediumType.Chipkarte:
					{
						m_aKeyFileComp.Visible = false;
						m_aSmartCardTextBox.Text = lContact.SecurityMediaID;
						m_aSmartCardTextBox.Visible = true;
					}
					break;

				default:
					m_aKeyFileComp.Visible = false;
					m_aSmartCardTextBox.Visible = false;
					break;
			}

			if (m_aOrderTypeSepaRemittSelector != null)
			{
				m_aOrderTypeSepaRemittSelector.SelectedObject = lContact.SepaRemittOrderType;
			}
			if (m_aOrderTypeSepaInstPaymtSelector != null)
			{
				m_aOrderTypeSepaInstPaymtSelector.SelectedObject = lContact.SepaInstPaymtOrderType;
			}
			m_aOrderTypeStatementSelector.SelectedObject = lContact.StatementOrderType;
			// With the flag false the selector is cleared to its null choice even if
			// ReportOrderType still holds a code.
			if (lContact.InterimTransactionReports)
			{
				m_aOrderTypeInterimSelector.SelectedObject = lContact.ReportOrderType;
			}
			else
			{
				m_aOrderTypeInterimSelector.SelectedIndex = -1;
			}
			if (lContact.ProtocolDownloads)
			{
				m_aOrderTypeProtocolSelector.SelectedObject = lContact.ProtocolOrderType;
			}
			else
			{
				m_aOrderTypeProtocolSelector.SelectedIndex = -1;
			}
			if (m_aPushNotificationCheckBox != null)
			{
				m_aPushNotificationCheckBox.Checked = lContact.PushNotifications;
			}
			if (m_aContainerTypeComboBox != null)
			{
				m_aContainerTypeComboBox.SelectedObject = lContact.ContainerType;
			}
			if (m_aContainerSrzIDTextBox != null)
			{
				m_aContainerSrzIDTextBox.Text = lContact.ServiceCenterId;
			}

			// With false it only enables or disables the SRZ ID box for the loaded container type;
			// the authorisation level just loaded is left alone.
			_EnableServiceCenter(false);
		}

		protected override void OnFormReadOut(Object aObject)
		{
			OnlineContactEbics lContact;
			EbicsContact lEbicsContact;
			OnlineContactEbicsContainerType lContainerType;

			lContact = (OnlineContactEbics)aObject;
			lEbicsContact = lContact.EbicsContact;

			// Every assignment down to the base read-out runs inside this update bracket, closed
			// at the end of the method.
			lEbicsContact.BeginUpdate();

			lContact.UserID = m_aUserIDTextComp.Text;
			lContact.CustomerID = m_aPartnerIDTextComp.Text;
			if (m_aAuthorisationSelector != null)
			{
				EbicsAuthorisationLevelInfo lAuthorisationLevel;

				lAuthorisationLevel = (EbicsAuthorisationLevelInfo)m_aAuthorisationSelector.SelectedObject;
				if (lAuthorisationLevel != null)
				{
					lContact.AuthorisationLevel = lAuthorisationLevel.AuthorisationLevel;
				}
			}
			// When the selector is disabled, the stored version is kept.
			if (m_aVersionSelector.Enabled)
			{
				lContact.Version = (Int32)EbicsVersionConverter.FromString((String)m_aVersionSelector.SelectedObject);
			}
			lContact.HostID = m_aHostIDTextBox.Text;
			lContact.Internet = m_aInternetTextBox.Text;
			// Only the key disk medium writes SecurityMediaID; other media keep their stored
			// value.
			if (m_nSecMediaType == EbicsSecurityMediumType.Schlüsseldiskette)
			{
				lContact.SecurityMediaID = m_aKeyFileComp.FilePath;
			}
			if (m_aOrderTypeSepaRemittSelector != null)
			{
				lContact.SepaRemittOrderType = (String)m_aOrderTypeSepaRemittSelector.SelectedObject;
			}
			if (m_aOrderTypeSepaInstPaymtSelector != null)
			{
				lContact.SepaInstPaymtOrderType = (String)m_aOrderTypeSepaInstPaymtSelector.SelectedObject;
			}
			lContact.StatementOrderType = (String)m_aOrderTypeStatementSelector.SelectedObject;
			// Index -1 (the null choice) turns the flag off but leaves the previous
			// ReportOrderType on the contact.
			if (m_aOrderTypeInterimSelector.SelectedIndex >= 0)
			{
				lContact.InterimTransactionReports = true;
				lContact.ReportOrderType = (String)m_aOrderTypeInterimSelector.SelectedObject;
			}
			else
			{
				lContact.InterimTransactionReports = false;
			}
			if (m_aOrderTypeProtocolSelector.SelectedIndex >= 0)
			{
				lContact.ProtocolDownloads = true;
				lContact.ProtocolOrderType = (String)m_aOrderTypeProtocolSelector.SelectedObject;
			}
			else
			{
				lContact.ProtocolDownloads = false;
			}

			// Without the checkbox, push notifications are always switched off.
			lContact.PushNotifications = m_aPushNotificationCheckBox != null ? m_aPushNotificationCheckBox.Checked : false;

			lContainerType = _GetContainerType();
			lContact.ContainerType = lContainerType;
			// The SRZ ID is kept only for Srz; any other container type clears it to null. When
			// the combo box is absent, _GetContainerType yields None, so the text box is not read.
			lContact.ServiceCenterId = (lContainerType == OnlineContactEbicsContainerType.Srz) ? m_aContainerSrzIDTextBox?.Text : null;

			// just to be sure for success
			foreach (Acct lAcct in lContact.Accts)
			{
				// Each account gets its stored download date reset to DateTime.MinValue and its
				// token cleared, in its own update bracket.
				lAcct.BeginUpdate();
				lAcct.LastDownloadDate = DateTime.MinValue;
				lAcct.LastDownloadToken = null;
				lAcct.EndUpdate();
			}

			// Runs before EndUpdate so the base class's fields land in the same update.
			base.OnFormReadOut(aObject);

			lEbicsContact.EndUpdate();
		}

		protected override String OnFormValidate(Object aObject)
		{
			String lUrl;

			// The base class's message wins; these checks run only when it reports nothing.
			String sValidateMessage = base.OnFormValidate(aObject);
			if (!String.IsNullOrEmpty(sValidateMessage))
			{
				return sValidateMessage;
			}

			lUrl = m_aInternetTextBox.Text;
			// The internet field is checked as an EBICS host URL even though it is not marked
			// mandatory.
			if (!EbicsUtil.IsValidHostURL(lUrl))
			{
				return Txt.Get("ContactEbicsPanel_InvalidHostURL");
			}
			if (m_nSecMediaType == EbicsSecurityMediumType.Schlüsseldiskette &&
				!_ValidateKeyFileName(m_aKeyFileComp.FilePath))
			{
				return Txt.Get("ContactEbicsPanel_InvalidKeyFileName");
			}

			if (m_aContainerSrzIDTextBox != null)
			{
				String lSrzID;
				OnlineContactEbicsContainerType lContainerType;

				// With Srz selected, a null trim result or an ID over 35 characters fails; for
				// example, a 36-character ID returns InvalidSrzID.
				lSrzID = Model.Trim(m_aContainerSrzIDTextBox.Text);
				lContainerType = _GetContainerType();

				if (lContainerType == OnlineContactEbicsContainerType.Srz)
				{
					if (lSrzID == null || lSrzID.Length > 35)
					{
						return Txt.Get("ContactEbicsPanel_InvalidSrzID");
					}
				}
			}

			// Here this is the base result, already known to be null or empty.
			return sValidateMessage;
		}

		private void AuthorisationSelector_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Skipped during fill-in so loading a contact cannot overwrite its stored push
			// setting.
			if (!this.FormFillingIn)
			{
				EbicsAuthorisationLevelInfo lInfo;

				lInfo = (EbicsAuthorisationLevelInfo)m_aAuthorisationSelector.SelectedObject;
				if (lInfo != null && m_aPushNotificationCheckBox != null)
				{
					// Verfueger, Autorisationsmanager and Einreicher_Verweigert tick the box,
					// Serviceleister clears it, and any other level leaves it as it is.
					switch (lInfo.AuthorisationLevel)
					{
						case EbicsAuthorisationLevel.Verfueger:
						case EbicsAuthorisationLevel.Autorisationsmanager:
						case EbicsAuthorisationLevel.Einreicher_Verweigert:
							m_aPushNotificationCheckBox.Checked = true;
							break;

						case EbicsAuthorisationLevel.Serviceleister:
							m_aPushNotificationCheckBox.Checked = false;
							break;
					}
				}
			}
		}

		private void ContainerTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// During fill-in only the SRZ box state is refreshed; a user's change also locks or
			// resets the authorisation level.
			_EnableServiceCenter(!FormFillingIn);
		}

		private static Boolean _ValidateKeyFileName(String sKeyFileName)
		{
			Char[] lInvalidChars;

			lInvalidChars = Path.GetInvalidPathChars();

			// Rejects the name if any character from Path.GetInvalidPathChars occurs anywhere in
			// it.
			if (sKeyFileName.IndexOfAny(lInvalidChars) >= 0)
			{
				return false;
			}

			return true;
		}

		private OnlineContactEbicsContainerType _GetContainerType()
		{
			if (m_aContainerTypeComboBox == null)
			{
				// Without the container group (PayCheck) the type is treated as None.
				return OnlineContactEbicsContainerType.None;
			}
			else
			{
				return (OnlineContactEbicsContainerType)m_aContainerTypeComboBox.SelectedObject;
			}
		}

		private void _EnableServiceCenter(Boolean fUpdateAuthorisationSelector)
		{
			if (m_aContainerSrzIDTextBox != null)
			{
				OnlineContactEbicsContainerType lContainerType;

				lContainerType = _GetContainerType();

				// Srz enables the ID box and, when updating, locks the authorisation selector at
				// Einreicher_Verweigert; any other type disables the ID box and unlocks the
				// selector, resetting it to Blank.
				if (lContainerType == OnlineContactEbicsContainerType.Srz)
				{
					m_aContainerSrzIDTextBox.Enabled = true;

					if (fUpdateAuthorisationSelector && m_aAuthorisationSelector != null)
					{
						m_aAuthorisationSelector.Enabled = false;

						_SelectAuthorisationLevel(EbicsAuthorisationLevel.Einreicher_Verweigert);
					}
				}
				else
				{
					m_aContainerSrzIDTextBox.Enabled = false;

					if (fUpdateAuthorisationSelector && m_aAuthorisationSelector != null)
					{
						m_aAuthorisationSelector.Enabled = true;

						_SelectAuthorisationLevel(EbicsAuthorisationLevel.Blank);
					}
				}
			}
		}

		private void _SelectAuthorisationLevel(EbicsAuthorisationLevel nAuthorisationLevel)
		{
			// Linear search over the selector items; if no item carries the level, the current
			// selection stays unchanged.
			foreach (IFormSelectorItem lItem in m_aAuthorisationSelector.Items)
			{
				EbicsAuthorisationLevelInfo lInfo = (EbicsAuthorisationLevelInfo)lItem.Object;
				if (lInfo.AuthorisationLevel == nAuthorisationLevel)
				{
					m_aAuthorisationSelector.SelectedItem = lItem;
					break;
				}
			}
		}

		private void _UpdateVersionSelector()
		{
			List<IFormSelectorItem> lItems;

			lItems = new List<IFormSelectorItem>();
			
			foreach (EbicsVersion nVersion in EbicsVersionConverter.GetAllVersions())
			{
				lItems.Add(_CreateVersionItem(nVersion));
			}

			m_aVersionSelector.SetItems(lItems);
		}

		private static IFormSelectorItem _CreateVersionItem(EbicsVersion nVersion)
		{
			String lVersion;
			String lDescription;

			lVersion = EbicsVersionConverter.ToString(nVersion);

			lDescription = EbicsVersionConverter.GetDescription(nVersion);

			// The version string and its description go into the item, which is flagged as a
			// visible, enabled choice.
			return new FormSelectorItem(lVersion, lDescription, null, null, null, FormSelectorItemFlags.VisibleChoice | FormSelectorItemFlags.Enabled);
		}
	}
}
