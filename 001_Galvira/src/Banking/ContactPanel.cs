/*
 * Builds the Android form panels that edit an online banking contact, and moves values between an
 * OnlineContact and the form's components. CreatePanel picks a concrete panel from the contact's
 * protocol. ContactPanel handles the contact name, PIN and alpha-PIN option. ContactFinTSPanel
 * adds the FinTS fields, and ContactFinTSPanelImpl routes the sync and INI-letter toolbar actions
 * to the main activity and OnlineBanking. The form base class drives the cycle: OnFormCreate
 * builds the components, OnFormFillIn loads a contact, OnFormValidate checks the input, and
 * OnFormReadOut writes it back. In the FinTS panel, the security media type captured at fill-in
 * controls which fields are shown, validated and read out.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;

using Android.Content;
using Android.OS;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Hardware.Usb;
using Android.Bluetooth;
using Android.Telephony;
using Android.Provider;

using Galvira.Util;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.FinTS;
using Galvira.Forms;

namespace Galvira.Banking
{ 
	//////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Base holder implementation for OnlineContact form panels.
    /// </summary>
    internal abstract class ContactPanel : FormPanelImpl
    {
		/// <summary>
		/// Model passed in by the constructor; used for trimming input, bank lookups and the
		/// duplicate-name check against its contact list.
		/// </summary>
		Model							m_aModel;
		FormTextComponent				m_aContactNameTextComp;
        FormPasswordComponent			m_aPasswordComp;
        FormCheckBoxComponent			m_aAlphaPINCheckBoxComp;

		/// <summary>
		/// Returns null for EBICS and for any protocol without a case, so callers must handle a
		/// missing panel. Only the FinTS panel receives the activity, because its INI-letter action
		/// needs it.
		/// </summary>
		public static ContactPanel CreatePanel(MainActivity aMainActivity, OnlineContact aContact)
		{
			ContactPanel aPanel = null;

			switch (aContact.Protocol)
			{
				case OnlineContactProtocol.FinTS:
					aPanel = new ContactFinTSPanelImpl(aMainActivity, aContact.Model);
					break;

				case OnlineContactProtocol.PayPal:
					aPanel = new ContactPayPalPanel(aContact.Model); 
					break;

				case OnlineContactProtocol.ScreenScraping:
					aPanel = new ContactScraperPanel(aContact.Model);
					break;

				case OnlineContactProtocol.EBICS:
					break;
			}

			return aPanel;
		}

		public ContactPanel(Model aModel)
		{
			m_aModel = aModel;
		}

		protected Model Model
		{
			get { return m_aModel; }
		}

		/// <summary>
		/// Must be called from a subclass's OnFormCreate before fill-in, because OnFormFillIn,
		/// OnFormReadOut and OnFormValidate all dereference the name component unconditionally.
		/// </summary>
		protected void AddContactNameComponent()
		{
			m_aContactNameTextComp = AddTextComponent(Txt.Get("ContactPanel_ContactNameLabel"), FormTextInputMode.Text, FormAccessory.None);
		}

        /// <summary>
        /// Creates the password component on both branches so fill-in and read-out can always use
        /// it. When the model has no password, the field is still added but disabled, and a
        /// different explanatory text is shown.
        /// </summary>
        protected void AddContactPasswordComponent()
        {
            if (m_aModel.HasPassword)
            {
				AddSmallText(Txt.Get("ContactPanel_PasswordBodyText"));
                m_aPasswordComp = AddPasswordComponent(null);
            }
            else
            {
                AddSmallText(Txt.Get("ContactPanel_PasswordRequired"));
                m_aPasswordComp = AddPasswordComponent(null);
                m_aPasswordComp.Enabled = false;
            }
            // The alpha-PIN checkbox is added after the password field in both cases, so the same
            // fill-in and read-out code works whatever HasPassword says.
            m_aAlphaPINCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("ContactPanel_AlphaPinLabel"));
        }
 
        /// <summary>
        /// Copies name, stored PIN, PIN hint and alpha-PIN flag from the contact into the shared
        /// components; the FinTS subclass calls this first and then fills its own fields.
        /// </summary>
        protected override void OnFormFillIn(Object aObject)
        {
            OnlineContact aContact = (OnlineContact)aObject;
            m_aContactNameTextComp.Text = aContact.ContactName;
            m_aPasswordComp.Text = aContact.GetPin();
            m_aPasswordComp.Hint = aContact.PinLabel;
            m_aAlphaPINCheckBoxComp.Checked = aContact.ForceAlphaPIN;
        }

        protected override void OnFormReadOut(Object aObject)
        {
            OnlineContact aContact = (OnlineContact)aObject;
			// The PIN is trimmed before storing, so leading or trailing blanks typed into the
			// field are not saved.
			aContact.StorePin(Model.Trim(m_aPasswordComp.Text));
            aContact.ForceAlphaPIN = m_aAlphaPINCheckBoxComp.Checked;

			string sNewContactName = Model.Trim(m_aContactNameTextComp.Text);
			// The rename goes through the model before the contact's own name is updated.
			// RenameContact therefore still receives the old name as its first argument, and
			// swapping the two lines would pass the new name twice.
			if (aContact.ContactName != sNewContactName)
			{
				aContact.Model.RenameContact(aContact.ContactName, sNewContactName);
				aContact.ContactName = sNewContactName;
			}
        }

        /// <summary>
        /// Returns null when the input is acceptable, otherwise a localized reason text; subclasses
        /// run this first and only add their own checks when it returned null.
        /// </summary>
        protected override string OnFormValidate(Object aObject)
        {
            OnlineContact aContact = (OnlineContact)aObject;

			string sReason = null;

			string sContactName = Model.Trim(m_aContactNameTextComp.Text);
			// CheckContactName supplies the first reason, such as a malformed name. The duplicate
			// lookup runs only when that check passes.
			sReason = OnlineContact.CheckContactName(sContactName);
			if (sReason == null)
			{
				OnlineContact aContactAlreadyExisiting = m_aModel.Contacts.FindContact(sContactName);
				// The lookup compares by reference so that saving a contact under its unchanged
				// name finds itself and is not reported as a duplicate. Only a different contact
				// with the same name yields the error.
				if (aContactAlreadyExisiting != null && aContactAlreadyExisiting != aContact)
				{
					sReason = Txt.Get("ContactPanel_ErrorDupeContact");
				}
			}

            return sReason;
        }
    }

	//////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Presentation for FinTS Contact - form panel.
    /// </summary>
    internal abstract class ContactFinTSPanel : ContactPanel
    {
		//////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Interface for Panel Listener.
        /// </summary>
		protected abstract void OnSyncContact(OnlineContactFinTS aContact);
		/// <summary>
		/// Second hook for the toolbar actions; both receive the form's current object cast to the
		/// FinTS contact type and are implemented by ContactFinTSPanelImpl.
		/// </summary>
		protected abstract void OnIniLetter(OnlineContactFinTS aContact);

        FormComponent					m_aAdviceComp;
        FormTextComponent				m_aBankCodeTextComp;
        FormTextComponent				m_aUserIDTextComp;
        FormTextComponent				m_aCustIDTextComp;
        FormSelectorComponent			m_aVersionSelectorComp;
        FormTextComponent				m_aCommAddressTextComp;
        FormSelectorComponent			m_aTanProcSelectorComp;
        FormComponent					m_aMobileTanWarningComp;
        FormTextComponent				m_aTanMediaNameTextComp;
        FormSelectorComponent			m_aKeyFileSelectorComp;
        FormCheckBoxComponent			m_aAlphaTanCheckBoxComp;
        FormCheckBoxComponent			m_aPreferSwiftCheckBoxComp;
        FormCheckBoxComponent			m_aPreferHKEKACheckBoxComp;
		FormToolbarComponent			m_aSyncTool;
		FormToolbarComponent			m_aIniLetterTool;

        /// <summary>
        /// Captured in OnFormFillIn and then read by read-out, validation and _AdjustToBankCode, so
        /// fill-in must run before any of them for the right fields to be used.
        /// </summary>
        OnlineContactSecurityMediaType	m_nSecMediaType;

        ////////////////////////////////////////////////////////////////////

        public ContactFinTSPanel(Model aModel) : base(aModel)
        {
        }

        /// <summary>
        /// The order of the Add calls sets the visual order of the form. Every component field must
        /// be assigned here, because fill-in, read-out and the event handlers use them without null
        /// checks.
        /// </summary>
        protected override void OnFormCreate()
        {
			AddHeader(Txt.Get("ContactFinTSPanel_Title"));

			AddContactNameComponent();

			m_aBankCodeTextComp = AddTextComponent(Txt.Get("ContactFinTSPanel_BankCodeLabel"), FormTextInputMode.Digits, FormAccessory.None);
			m_aBankCodeTextComp.Mandatory = true;
			m_aBankCodeTextComp.Squeeze = true;
			// Two handlers on the bank code: losing focus reformats the text for display, while
			// each text change may retune the labels and triggers revalidation.
			m_aBankCodeTextComp.LostFocus += BankCodeEditText_LostFocus;
			m_aBankCodeTextComp.TextChanged += BankCodeEditText_TextChanged;

			AddHeader(Txt.Get("ContactFinTSPanel_UserSubtitle"));

			m_aAdviceComp = AddSmallText(Txt.Get("ContactFinTSPanel_Advice"));

			m_aUserIDTextComp = AddTextComponent(Txt.Get("ContactFinTSPanel_UserIDLabel"), FormTextInputMode.Text, FormAccessory.None);
			m_aUserIDTextComp.Mandatory = true;

            m_aCustIDTextComp = AddTextComponent(Txt.Get("ContactFinTSPanel_CustIDLabel"), FormTextInputMode.Text, FormAccessory.None);

			AddHeader(Txt.Get("ContactFinTSPanel_PinSubtitle"));

            AddContactPasswordComponent();

			AddHeader(Txt.Get("ContactFinTSPanel_BankSubtitle"));

			m_aVersionSelectorComp = AddSelectorComponent(Txt.Get("ContactFinTSPanel_FinTSVersionLabel"));
			m_aVersionSelectorComp.Mandatory = true;
			// The order of these four entries is the index scheme that OnFormFillIn and
			// OnFormReadOut map to the versions 201, 210, 220 and 300. Adding or reordering items
			// requires changing both switches.
			m_aVersionSelectorComp.SetItems(Txt.Get("ContactFinTSPanel_Version201"), Txt.Get("ContactFinTSPanel_Version210"), Txt.Get("ContactFinTSPanel_Version220"), Txt.Get("ContactFinTSPanel_Version300"));

			m_aCommAddressTextComp = AddTextComponent(Txt.Get("ContactFinTSPanel_CommAddressLabel"), FormTextInputMode.URL, FormAccessory.None);

			m_aTanProcSelectorComp = AddSelectorComponent(Txt.Get("ContactFinTSPanel_TanProcLabel"));
			m_aTanProcSelectorComp.Mandatory = true;
			// Selecting a TAN procedure toggles the mobile-TAN warning added just below, which
			// therefore starts hidden.
			m_aTanProcSelectorComp.ItemSelected += TanProcSpinner_ItemSelected;
			m_aMobileTanWarningComp = AddSmallText(Txt.Get("ContactFinTSPanel_MobileTanWarning"));
			m_aMobileTanWarningComp.Visible = false;

			m_aTanMediaNameTextComp = AddTextComponent(Txt.Get("ContactFinTSPanel_TanMediaLabel"), FormTextInputMode.Text, FormAccessory.None);

			m_aKeyFileSelectorComp = AddSelectorComponent(Txt.Get("ContactFinTSPanel_KeyFileLabel"));
			m_aAlphaTanCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("ContactFinTSPanel_AlphaTanLabel"));

			AddHeader(Txt.Get("ContactFinTSPanel_OptionsSubtitle"));

			m_aPreferSwiftCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("ContactFinTSPanel_PreferSwiftLabel"));
			m_aPreferHKEKACheckBoxComp = AddCheckBoxComponent(null, Txt.Get("ContactFinTSPanel_PreferHKEKALabel"));

			m_aSyncTool = AddToolbarComponent(Txt.Get("ContactFinTSPanel_SyncTool"), (string)null);
			m_aSyncTool.Click += SyncTool_Click;

			m_aIniLetterTool = AddToolbarComponent(Txt.Get("ContactFinTSPanel_IniLetterTool"), (string)null);
			m_aIniLetterTool.Click += IniLetterTool_Click;
		}


		//////////////////////////////////////////////////////////////////////
        #region Events

        void BankCodeEditText_LostFocus(object aSender, EventArgs e)
        {
			// Fokus verloren auf Bankcode: Prettify.
			m_aBankCodeTextComp.Text = FinModel.Util.FormatBankCode(m_aBankCodeTextComp.Text);
        }

        void BankCodeEditText_TextChanged(object aSender, EventArgs e)
        {
			// The text is squeezed before the check, so display formatting added on focus loss
			// does not stop a code from being recognized as valid.
			string sBankCode = Model.Squeeze(m_aBankCodeTextComp.Text);

			if (Model.IsValidGermanBankCode(sBankCode))
			{
				this._AdjustToBankCode();
			}

			// Revalidation runs on every change, valid or not, so the form's error state follows
			// the bank code while the user types.
			FormRevalidateComponents();
		}

		private void TanProcSpinner_ItemSelected(object sender, EventArgs e)
		{
			string sTanProcDescription = (string)m_aTanProcSelectorComp.SelectedItem;
			// The selected item is classified together with the current bank code, and the warning
			// is shown only when the result is MobileTan.
			OnlineContactTanProcType nType = OnlineContact.GetTanProcType(sTanProcDescription, m_aBankCodeTextComp.GetTrimmedText());
			m_aMobileTanWarningComp.Visible = (nType == OnlineContactTanProcType.MobileTan);
		}

        void SyncTool_Click(object aSender, EventArgs e)
        {
            // FormObject is cast without a check; the panel is only created for FinTS contacts, so
            // the cast holds for objects loaded through CreatePanel.
            OnlineContactFinTS aContact = (OnlineContactFinTS)this.FormObject;
			OnSyncContact(aContact);
        }

        void IniLetterTool_Click(object aSender, EventArgs e)
        {
            OnlineContactFinTS aContact = (OnlineContactFinTS)this.FormObject;
			OnIniLetter(aContact);
        }

        #endregion

        protected override void OnFormFillIn(Object aObject)
        {
            // The base fill-in runs first so name and PIN are loaded before the FinTS-specific
            // fields.
            base.OnFormFillIn(aObject);

			OnlineContactFinTS aContact = (OnlineContactFinTS)aObject;

            // The media type is stored in the field before anything else, because the later steps
            // in this method and _AdjustToBankCode branch on it.
            m_nSecMediaType = aContact.SecurityMediaType;
            switch (m_nSecMediaType)
            {
                case OnlineContactSecurityMediaType.TanList:
                {
                    m_aTanProcSelectorComp.Visible = true;
                    m_aTanProcSelectorComp.Enabled = true;
                    m_aTanMediaNameTextComp.Visible = true;
                    m_aTanMediaNameTextComp.Enabled = true;
                    m_aKeyFileSelectorComp.Visible = false;
                    m_aKeyFileSelectorComp.Enabled = false;
	                m_aAlphaTanCheckBoxComp.Visible = true;
	                m_aAlphaTanCheckBoxComp.Enabled = true;
                    break;
                }
                
                case OnlineContactSecurityMediaType.KeyFile:
                {
                    m_aTanProcSelectorComp.Visible = false;
                    m_aTanProcSelectorComp.Enabled = false;
                    m_aTanMediaNameTextComp.Visible = false;
                    m_aTanMediaNameTextComp.Enabled = false;
                    m_aKeyFileSelectorComp.Visible = true;
                    m_aKeyFileSelectorComp.Enabled = true;
	                m_aAlphaTanCheckBoxComp.Visible = false;
	                m_aAlphaTanCheckBoxComp.Enabled = false;
                    break;
                }
                
                // For any media type other than TanList or KeyFile, all four security fields are
                // hidden and disabled, and neither populate step below runs.
                default:
                {
                    m_aTanProcSelectorComp.Visible = false;
                    m_aTanProcSelectorComp.Enabled = false;
                    m_aTanMediaNameTextComp.Visible = false;
                    m_aTanMediaNameTextComp.Enabled = false;
                    m_aKeyFileSelectorComp.Visible = false;
                    m_aKeyFileSelectorComp.Enabled = false;
	                m_aAlphaTanCheckBoxComp.Visible = false;
	                m_aAlphaTanCheckBoxComp.Enabled = false;
                    break;
                }
            }

			m_aBankCodeTextComp.Text = FinModel.Util.FormatBankCode(aContact.BankCode);
            m_aUserIDTextComp.Text = aContact.UserID;
            m_aCustIDTextComp.Text = aContact.CustomerID;

			// Maps the stored version to a selector index. An unknown value, for example 250,
			// falls to index 2 and so displays as 220; reading the form out then saves 220.
			switch (aContact.Version)
			{
				case 201:
		            m_aVersionSelectorComp.SelectedIndex = 0;
					break;
				case 210:
		            m_aVersionSelectorComp.SelectedIndex = 1;
					break;
				case 220:
		            m_aVersionSelectorComp.SelectedIndex = 2;
		            break;
                case 300:
		            m_aVersionSelectorComp.SelectedIndex = 3;
		            break;
                default:
		            m_aVersionSelectorComp.SelectedIndex = 2;
		            break;
			}

            m_aCommAddressTextComp.Text = aContact.Internet;

            if (m_nSecMediaType == OnlineContactSecurityMediaType.TanList)
            {
				// The procedure list is populated before selecting the stored id, because
				// _PopulateTanProcs appends that id when the bank's list lacks it, so the
				// selection can always be made.
				string sTanProcID = aContact.TanProcedure;
				this._PopulateTanProcs(aContact, sTanProcID);
                m_aTanProcSelectorComp.SelectedItem = sTanProcID;
                m_aTanMediaNameTextComp.Text = aContact.SecurityMediaID;
                m_aAlphaTanCheckBoxComp.Checked = aContact.ForceAlphaTAN;
            }
			
			if (m_nSecMediaType == OnlineContactSecurityMediaType.KeyFile)
            {
                string sKeyFile = aContact.SecurityMediaID;
                // Same pattern for key files: the stored name is added to the list if it is no
                // longer found on disk, so the current setting remains selectable.
                this._PopulateKeyFiles(sKeyFile);
                m_aKeyFileSelectorComp.SelectedItem = sKeyFile;
            }

            m_aPreferSwiftCheckBoxComp.Checked = aContact.PreferMT940;
            m_aPreferHKEKACheckBoxComp.Checked = aContact.PreferHKEKA;

			// Runs last so that both the bank code text and the media type are already set when
			// labels and advice are chosen.
			this._AdjustToBankCode();
        }

        protected override void OnFormReadOut(Object aObject)
        {
            base.OnFormReadOut(aObject);
            
            OnlineContactFinTS aContact = (OnlineContactFinTS)aObject;

            aContact.BankCode = Model.Squeeze(m_aBankCodeTextComp.Text);
            aContact.UserID = Model.Trim(m_aUserIDTextComp.Text);
            aContact.CustomerID = Model.Trim(m_aCustIDTextComp.Text);

			// A selector index outside 0 to 3, such as none selected, matches no case and leaves
			// the contact's Version unchanged.
			switch (m_aVersionSelectorComp.SelectedIndex)
			{
				case 0:
					aContact.Version = 201;
					break;
				case 1:
					aContact.Version = 210;
					break;
				case 2:
					aContact.Version = 220;
					break;
                case 3:
					aContact.Version = 300;
					break;
			}

            aContact.Internet = Model.Trim(m_aCommAddressTextComp.Text);

            // SecurityMediaID holds the TAN media name for TanList and the key file name for
            // KeyFile. Only the branch matching the media type from fill-in writes it, and other
            // media types leave it untouched.
            if (m_nSecMediaType == OnlineContactSecurityMediaType.TanList)
            {
                aContact.TanProcedure = (string)m_aTanProcSelectorComp.SelectedItem;
                aContact.SecurityMediaID = Model.Trim(m_aTanMediaNameTextComp.Text);
                aContact.ForceAlphaTAN = m_aAlphaTanCheckBoxComp.Checked;
            }
					
            if (m_nSecMediaType == OnlineContactSecurityMediaType.KeyFile)
            {
                aContact.SecurityMediaID = (string)m_aKeyFileSelectorComp.SelectedItem;
            }

            aContact.PreferMT940 = m_aPreferSwiftCheckBoxComp.Checked;
            aContact.PreferHKEKA = m_aPreferHKEKACheckBoxComp.Checked;
        }

        protected override string OnFormValidate(Object aObject)
        {
            // The base checks, name syntax and duplicates, come first, and the FinTS checks run
            // only when they pass, so at most one reason is returned.
            string sReason = base.OnFormValidate(aObject);

            if (sReason == null)
            {
				string sBankCode = Model.Squeeze(m_aBankCodeTextComp.Text);
				if (!Model.IsValidGermanBankCode(sBankCode))
                {
					sReason = Txt.Get("ContactFinTSPanel_ErrorBankCode");
                }
                else
				{
					string sAddress = Model.Trim(m_aCommAddressTextComp.Text);
                    // A TAN-list contact needs an absolute https address. Text that cannot be
                    // parsed throws inside the Uri constructor, leaving aUri null, so empty input
                    // and an http scheme are both rejected with the same message.
                    if (m_nSecMediaType == OnlineContactSecurityMediaType.TanList)
                    {
                        Uri aUri = null;
                        try { aUri = new Uri(sAddress); }
                        catch { }
                        if (aUri == null || aUri.Scheme != Uri.UriSchemeHttps)
                        {
							sReason = Txt.Get("ContactFinTSPanel_ErrorHTTPAddress");
                        }
                    }
                    else
                    {
                        // Other media types only need a recognizable host name. CheckHostName
                        // returns Unknown for empty or malformed text, which produces the TCP
                        // address error.
                        UriHostNameType nType = Uri.CheckHostName(sAddress);
                        if (nType == UriHostNameType.Unknown)
                        {
							sReason = Txt.Get("ContactFinTSPanel_ErrorTCPAddress");
                        }
                    }
                }
            }

            return sReason;
        }

		private void _PopulateTanProcs(OnlineContactFinTS aContact, string sTanProcID)
		{
			// The two lists are kept index-aligned, so entry i of the names belongs to id i when
			// both are handed to the selector.
			List<string> aTanProcList = new List<string>();
			List<string> aTanProcNameList = new List<string>();
			int nNumTanProcs = aContact.GetSupportedTanProcedures(aTanProcList, aTanProcNameList);
			// When the contact reports no supported procedures, a single entry with a null id is
			// added, named by GetTanProcName for a null id, so the selector is never empty.
			if (nNumTanProcs == 0)
			{
				aTanProcList.Add(null);
				aTanProcNameList.Add(FinTanProcInfo.GetTanProcName(null, aContact.BankCode));
			}
				
			// A stored procedure id that the bank list does not contain is appended with its own
			// name, so fill-in can still select it and read-out writes it back unchanged.
			if (sTanProcID != null && !aTanProcList.Contains(sTanProcID))
			{
				aTanProcList.Add(sTanProcID);
				aTanProcNameList.Add(FinTanProcInfo.GetTanProcName(sTanProcID, aContact.BankCode));
			}

			m_aTanProcSelectorComp.SetItems(aTanProcNameList.ToArray<string>(), aTanProcList.ToArray<string>());
		}

		private void _PopulateKeyFiles(string sKeyFile)
		{
			List<string> aKeyFileList = new List<string>();
			// Key file names are gathered from the app's documents path; the stored key file is
			// appended below only when it is not among them.
			KeyFiles.GetKeyFileNames(App.Singleton.MyDocumentsPath, aKeyFileList);
			if (sKeyFile != null && !aKeyFileList.Contains(sKeyFile))
			{
				aKeyFileList.Add(sKeyFile);
			}
					
			m_aKeyFileSelectorComp.SetItems(aKeyFileList.ToArray<string>());
		}

		private void _AdjustToBankCode()
		{
			// The advice text and both labels are reset to the defaults first, so labels from a
			// previously matched bank do not remain after the code changes or the media type is
			// not TanList.
			m_aAdviceComp.Text = Txt.Get("ContactFinTSPanel_Advice");
			m_aUserIDTextComp.Label = Txt.Get("ContactFinTSPanel_UserIDLabel");
			m_aCustIDTextComp.Label = Txt.Get("ContactFinTSPanel_CustIDLabel");

			if (m_nSecMediaType == OnlineContactSecurityMediaType.TanList)
			{
				string sBankCode = Model.Squeeze(m_aBankCodeTextComp.Text);
				// The bank server lookup runs only for TAN-list contacts. When it finds a server,
				// each non-null value it supplies replaces the corresponding default, and missing
				// values keep the defaults set above.
				FinBanks.FinBanksServer aFinBanksServer = this.Model.FindBankServer(sBankCode);
				if (aFinBanksServer != null)
				{
					if (aFinBanksServer.Advice != null)
					{
						m_aAdviceComp.Text = aFinBanksServer.Advice;
					}
					else
					{
						m_aAdviceComp.Text = Txt.Get("ContactFinTSPanel_Advice");
					}
					if (aFinBanksServer.UserLabel != null)
					{
						m_aUserIDTextComp.Label = aFinBanksServer.UserLabel;
					}
					if (aFinBanksServer.CustLabel != null)
					{
						m_aCustIDTextComp.Label = aFinBanksServer.CustLabel;
					}
				}
			}
		}
    }

    /// <summary>
    /// Presentation for FinTS Contact within contact list.
    /// </summary>
    internal class ContactFinTSPanelImpl : ContactFinTSPanel
    {
		/// <summary>
		/// The activity supplied by CreatePanel, kept only to open the INI letter.
		/// </summary>
		MainActivity					m_aMainActivity;

		public ContactFinTSPanelImpl(MainActivity aMainActivity, Model aModel) : base(aModel)
        {
			m_aMainActivity = aMainActivity;
        }

        #region Events

		protected override void OnSyncContact(OnlineContactFinTS aContact)
		{
			// Hands the contact to OnlineBanking for synchronization together with the panel's
			// current Activity.
			OnlineBanking.SyncContact(this.Activity, aContact);
		}

		protected override void OnIniLetter(OnlineContactFinTS aContact)
        {
             m_aMainActivity.ShowIniLetter(this.Activity, aContact);
        }

        #endregion
    }
}
