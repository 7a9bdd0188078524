/*
 * Edits a FinTS online contact in a form whose visible fields depend on the security media type
 * fixed when the panel is constructed. OnFormCreate builds the components, many of them hidden.
 * OnFormFillIn shows the ones that match the media type, copies the contact's values into them and
 * applies the bank-specific advice and labels. OnFormReadOut writes the values back.
 * OnFormValidate checks the bank code and the communication address. Typing a valid German bank
 * code reruns _AdjustToBankCode, so the labels and the distribution-order checkbox follow the code
 * as it is typed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Galvira.FinModel;
using Galvira.FinTS;
using Galvira.Forms;
using Galvira.Sepa;

namespace Galvira.BankingForms
{
    sealed class ContactFinTSPanel : ContactPanel
    {
        /// <summary>
        /// Fixed for the panel's lifetime. It decides which tools OnFormCreate adds, which fields
        /// OnFormFillIn shows, and which fields OnFormReadOut writes back.
        /// </summary>
        readonly OnlineContactSecurityMediaType m_nSecMediaType;

        /// <summary>
        /// Small advice text that _AdjustToBankCode replaces with bank-supplied advice when there
        /// is some, and resets to the default otherwise.
        /// </summary>
        FormComponent m_aAdviceComp;
        FormTextComponent m_aBankCodeTextComp = null;
        FormTextComponent m_aUserIDTextComp = null;
        FormTextComponent m_aCustIDTextComp = null;
        /// <summary>
        /// Section header whose label OnFormFillIn swaps per media type; the default case keeps the
        /// label set at creation.
        /// </summary>
        FormComponent m_aBankHeaderComp = null;
        FormSelectorComponent m_aTanProcSelectorComp = null;
        FormComponent m_aMobileTanWarningComp = null;
        FormSelectorComponent m_aTanMediaNameSelectorComp = null;
        FormCheckBoxComponent m_aAlphaTanCheckBoxComp = null;
        FormFilePickerComponent m_aKeyFileSelectorComp = null;
        FormSelectorComponent m_aKeyProfileSelectorComp = null;
        FormTextComponent m_aCommAddressTextComp = null;
        FormCheckBoxComponent m_aPreferSwiftCheckBoxComp = null;
        FormCheckBoxComponent m_aPreferHKEKACheckBoxComp = null;
        FormCheckBoxComponent m_aHvbDistOrderCheckBox = null;
        /// <summary>
        /// Created only for PinTan and left null for the other media types, which is why
        /// OnFormFillIn checks it before use.
        /// </summary>
        FormButtonComponent m_aSyncTanGeneratorTool = null;

        public ContactFinTSPanel(Model aModel, OnlineContactSecurityMediaType nSecMediaType, OnlineBanking aParentBanking) : base(aModel, aParentBanking)
        {
            m_nSecMediaType = nSecMediaType;
        }

        protected override void OnFormCreate()
        {
            AddContactNameComponent();

            // The TextChanged handler wired below makes bank-specific labels and options react
            // while the code is typed.
            m_aBankCodeTextComp = AddTextComponent(Txt.Get("ContactFinTSPanel_BankCodeLabel"), FormTextInputMode.Decimal);
            m_aBankCodeTextComp.Squeeze = true;
            m_aBankCodeTextComp.Mandatory = true;
            m_aBankCodeTextComp.MaxLength = 30;
            m_aBankCodeTextComp.TextChanged += BankCodeTextComp_TextChanged;

            AddHeader(Txt.Get("ContactFinTSPanel_UserSubtitle"));

            m_aAdviceComp = AddSmallText(Txt.Get("ContactFinTSPanel_Advice"));

            m_aUserIDTextComp = AddTextComponent(Txt.Get("ContactFinTSPanel_UserIDLabel"));
            m_aUserIDTextComp.Mandatory = true;
            m_aUserIDTextComp.MaxLength = 30;

            m_aCustIDTextComp = AddTextComponent(Txt.Get("ContactFinTSPanel_CustIDLabel"));
            m_aCustIDTextComp.MaxLength = 30;

            AddContactPasswordComponent();

            m_aBankHeaderComp = AddHeader(Txt.Get("ContactFinTSPanel_BankSubtitle"));

            m_aTanProcSelectorComp = AddSelectorComponent(Txt.Get("ContactFinTSPanel_TanProcLabel"));
            m_aTanProcSelectorComp.Mandatory = true;
            // Starts hidden because the media type only takes effect in OnFormFillIn, which shows
            // this selector for PinTan.
            m_aTanProcSelectorComp.Visible = false;
            m_aTanProcSelectorComp.ItemSelected += TanProcSelector_ItemSelected;

            m_aMobileTanWarningComp = AddSmallText(Txt.Get("ContactFinTSPanel_MobileTanWarning"));
            m_aMobileTanWarningComp.Visible = false;

            m_aTanMediaNameSelectorComp = AddSelectorComponent(Txt.Get("ContactFinTSPanel_TanMediaLabel"));
            m_aTanMediaNameSelectorComp.Visible = false;

            m_aAlphaTanCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("ContactFinTSPanel_AlphaTanLabel"));
            m_aAlphaTanCheckBoxComp.Visible = false;

            m_aKeyFileSelectorComp = AddFilePickerComponent(Txt.Get("ContactFinTSPanel_KeyFileLabel"));
            m_aKeyFileSelectorComp.AllowedFileTypes = KeyFiles.KeyFileSuffixes;
            m_aKeyFileSelectorComp.Visible = false;

            m_aKeyProfileSelectorComp = AddSelectorComponent(Txt.Get("ContactFinTSPanel_KeyProfileLabel"));
            m_aKeyProfileSelectorComp.Mandatory = true;
            m_aKeyProfileSelectorComp.Visible = false;
            // Starts disabled. OnFormReadOut writes the chosen profile back only when the selector
            // is enabled, and only the KeyFile, SmartCard and IniLetter cases enable it. PinTan
            // contacts therefore never change their security procedure here.
            m_aKeyProfileSelectorComp.Enabled = false;

            m_aCommAddressTextComp = AddTextComponent(Txt.Get("ContactFinTSPanel_CommAddressLabel"), FormTextInputMode.Url);

            AddHeader(Txt.Get("ContactFinTSPanel_OptionsSubtitle"));

            m_aPreferSwiftCheckBoxComp = AddCheckBoxComponent(string.Empty, Txt.Get("ContactFinTSPanel_PreferSwiftLabel"));
            m_aPreferHKEKACheckBoxComp = AddCheckBoxComponent(string.Empty, Txt.Get("ContactFinTSPanel_PreferHKEKALabel"));
            m_aHvbDistOrderCheckBox = AddCheckBoxComponent(string.Empty, Txt.Get("ContactFinTSPanel_HvbDistOrderLabel"));
            AddSyncTool();

            // Tools depend on the media type. PinTan gets TAN generator sync. KeyFile and
            // IniLetter get change-password, init, INI letter and export-keys. SmartCard gets only
            // init and INI letter.
            if (m_nSecMediaType == OnlineContactSecurityMediaType.PinTan)
            {
                _AddSyncTanGeneratorTool();
            }

            if (m_nSecMediaType == OnlineContactSecurityMediaType.IniLetter || m_nSecMediaType == OnlineContactSecurityMediaType.KeyFile)
            {
                AddChangePasswordTool();
            }

            if (m_nSecMediaType == OnlineContactSecurityMediaType.IniLetter || m_nSecMediaType == OnlineContactSecurityMediaType.KeyFile || m_nSecMediaType == OnlineContactSecurityMediaType.SmartCard)
            {
                AddInitTool();
                AddIniLetterTool();
            }

            if (m_nSecMediaType == OnlineContactSecurityMediaType.IniLetter || m_nSecMediaType == OnlineContactSecurityMediaType.KeyFile)
            {
                AddExportKeysTool();
            }
        }

        /// <summary>
        /// Adjusts only once the text is a valid German bank code, so a partly typed code leaves
        /// the previous labels in place. Revalidation runs on every change either way.
        /// </summary>
        void BankCodeTextComp_TextChanged(object aSender, EventArgs e)
        {
            if (Model.IsValidGermanBankCode(m_aBankCodeTextComp.Text))
            {
                _AdjustToBankCode();
            }

            FormRevalidateComponents();
        }

        void TanProcSelector_ItemSelected(object sender, EventArgs e)
        {
            // The selected object is the procedure ID that _PopulateTanProcs paired with the
            // label; it is null for the classic-TAN fallback entry.
            string sSelectedTanProcID = (string)m_aTanProcSelectorComp.SelectedObject;
            OnlineContactTanProcType nTanProcType = OnlineContact.GetTanProcType(sSelectedTanProcID, null);
            // The warning is visible only while a ChipTan procedure is selected; any other type
            // hides it again.
            m_aMobileTanWarningComp.Visible = (nTanProcType == OnlineContactTanProcType.ChipTan);
        }

        protected override void OnFormFillIn(object aObject)
        {
            base.OnFormFillIn(aObject);

            OnlineContactFinTS aContact = (OnlineContactFinTS)aObject;
            FinContact aContext = aContact.FinContact;

            // The returned array always includes the contact's current profile, so the text set
            // just below matches one of the entries.
            FinSecurityProfile[] aProfiles = _DetermineAvailableProfiles(aContact);

            m_aKeyProfileSelectorComp.SetObjects(aProfiles);

            // Selects the current profile by its ToString text rather than by object.
            m_aKeyProfileSelectorComp.Text = aContext.SecurityProfile.ToString();

            // Each media type shows its own field set. The default case hides every media-specific
            // field and keeps the header label from creation.
            switch (m_nSecMediaType)
            {
                case OnlineContactSecurityMediaType.PinTan:
                    m_aBankHeaderComp.Label = Txt.Get("ContactFinTSPanel_PinTanSubHeader");
                    m_aTanProcSelectorComp.Visible = true;
                    m_aTanMediaNameSelectorComp.Visible = true;
                    m_aAlphaTanCheckBoxComp.Visible = true;
                    m_aKeyFileSelectorComp.Visible = false;
                    m_aKeyProfileSelectorComp.Visible = false;
                    break;
                case OnlineContactSecurityMediaType.KeyFile:
                    m_aBankHeaderComp.Label = Txt.Get("ContactFinTSPanel_KeyFileSubHeader");
                    m_aTanProcSelectorComp.Visible = false;
                    m_aTanMediaNameSelectorComp.Visible = false;
                    m_aAlphaTanCheckBoxComp.Visible = false;
                    m_aKeyFileSelectorComp.Visible = true;
                    m_aKeyProfileSelectorComp.Visible = true;
                    m_aKeyProfileSelectorComp.Enabled = true;
                    break;
                case OnlineContactSecurityMediaType.SmartCard:
                    m_aBankHeaderComp.Label = Txt.Get("ContactFinTSPanel_SmartCardSubHeader");
                    m_aTanProcSelectorComp.Visible = false;
                    m_aTanMediaNameSelectorComp.Visible = false;
                    m_aAlphaTanCheckBoxComp.Visible = false;
                    m_aKeyFileSelectorComp.Visible = false;
                    m_aKeyProfileSelectorComp.Visible = true;
                    m_aKeyProfileSelectorComp.Enabled = true;
                    break;
                case OnlineContactSecurityMediaType.IniLetter:
                    m_aBankHeaderComp.Label = Txt.Get("ContactFinTSPanel_VoidSubHeader");
                    m_aTanProcSelectorComp.Visible = false;
                    m_aTanMediaNameSelectorComp.Visible = false;
                    m_aAlphaTanCheckBoxComp.Visible = false;
                    m_aKeyFileSelectorComp.Visible = false;
                    m_aKeyProfileSelectorComp.Visible = true;
                    m_aKeyProfileSelectorComp.Enabled = true;
                    break;
                default:
                    m_aTanProcSelectorComp.Visible = false;
                    m_aTanMediaNameSelectorComp.Visible = false;
                    m_aAlphaTanCheckBoxComp.Visible = false;
                    m_aKeyFileSelectorComp.Visible = false;
                    m_aKeyProfileSelectorComp.Visible = false;
                    break;
            }

            m_aBankCodeTextComp.Text = aContact.BankCode;
            m_aUserIDTextComp.Text = aContact.UserID;
            m_aCustIDTextComp.Text = aContact.CustomerID;

            m_aCommAddressTextComp.Text = aContact.Internet;

            // The address stays editable only when the contact's "_NoContactUpdate" entry is
            // exactly the string "True"; any other value, including a missing one, locks the
            // field.
            if (aContact.FinContact["_NoContactUpdate"] != "True")
                m_aCommAddressTextComp.Enabled = false;

            if (m_nSecMediaType == OnlineContactSecurityMediaType.PinTan)
            {
                string sTanProcedure = aContact.TanProcedure;
                // The items must exist before SelectedObject is set below, otherwise the stored ID
                // would have no matching entry to select.
                _PopulateTanProcs(aContact, sTanProcedure);

                m_aTanProcSelectorComp.SelectedObject = sTanProcedure;
                m_aTanMediaNameSelectorComp.SetObjects(aContact.FinContact.TanMedias);
                m_aTanMediaNameSelectorComp.Text = aContact.SecurityMediaID;
                m_aAlphaTanCheckBoxComp.Checked = aContact.ForceAlphaTAN;
            }

            if (m_nSecMediaType == OnlineContactSecurityMediaType.KeyFile)
            {
                m_aKeyFileSelectorComp.FilePath = aContact.SecurityMediaID;
            }

            m_aPreferSwiftCheckBoxComp.Checked = aContact.PreferMT940;
            m_aPreferHKEKACheckBoxComp.Checked = aContact.PreferHKEKA;
            m_aHvbDistOrderCheckBox.Checked = aContact.HvbDistOrder;

            if (m_aSyncTanGeneratorTool != null)
                m_aSyncTanGeneratorTool.Enabled = aContact.SupportsTanGeneratorSync;

            // Runs last so the labels match the bank code just loaded. Unlike the TextChanged
            // path, it runs even when that code is invalid.
            _AdjustToBankCode();
        }

        /// <summary>
        /// Copies the field values back into the contact, then lets the base panel read out the
        /// shared fields.
        /// </summary>
        protected override void OnFormReadOut(object aObject)
        {
            OnlineContactFinTS aContact = (OnlineContactFinTS)aObject;
            FinContact aContext = aContact.FinContact;

            aContact.BankCode = m_aBankCodeTextComp.Text;
            aContact.UserID = m_aUserIDTextComp.Text;
            aContact.CustomerID = m_aCustIDTextComp.Text;

            // The version is set to 300 on every save, whatever value the contact held before.
            aContact.Version = 300;
            aContact.Internet = Model.Trim(m_aCommAddressTextComp.Text);

            if (m_nSecMediaType == OnlineContactSecurityMediaType.PinTan)
            {
                aContact.TanProcedure = (string)m_aTanProcSelectorComp.SelectedObject;
                aContact.SecurityMediaID = Model.Trim(m_aTanMediaNameSelectorComp.Text);
                aContact.ForceAlphaTAN = m_aAlphaTanCheckBoxComp.Checked;
            }

            if (m_nSecMediaType == OnlineContactSecurityMediaType.KeyFile)
            {
                // For key files the security media ID holds the chosen file path; for PinTan it
                // holds the TAN media name.
                aContact.SecurityMediaID = m_aKeyFileSelectorComp.FilePath;
            }

            if (m_aKeyProfileSelectorComp.Enabled)
            {
                FinSecurityProfile aProfile = m_aKeyProfileSelectorComp.SelectedObject as FinSecurityProfile;

                if (aProfile != null)
                {
                    aContext.SecurityProcCode = aProfile.SecurityProcCode;
                    aContext.SecurityProcVersion = aProfile.SecurityProcVersion;
                }
            }

            aContact.PreferMT940 = m_aPreferSwiftCheckBoxComp.Checked;
            aContact.PreferHKEKA = m_aPreferHKEKACheckBoxComp.Checked;
            // A hidden checkbox yields false even if it was checked. Moving to a bank code that
            // hides the option therefore clears the flag on save.
            aContact.HvbDistOrder = m_aHvbDistOrderCheckBox.Visible && m_aHvbDistOrderCheckBox.Checked;

            base.OnFormReadOut(aObject);
        }

        /// <summary>
        /// Runs its own checks only when the base validation returns no error, and reports only the
        /// first error found. A null result means the form is valid.
        /// </summary>
        protected override string OnFormValidate(object aObject)
        {
            string sResult = base.OnFormValidate(aObject);

            if (sResult == null)
            {
                string sBankCode = m_aBankCodeTextComp.Text;

                if (!Model.IsValidGermanBankCode(sBankCode))
                {
                    sResult = Txt.Get("ContactFinTSPanel_ErrorBankCode");
                }
                else
                {
                    string sAddress = Model.Trim(m_aCommAddressTextComp.Text);

                    if (m_nSecMediaType == OnlineContactSecurityMediaType.PinTan)
                    {
                        Uri aUri = null;

                        try
                        {
                            aUri = new Uri(sAddress);
                        }
                        catch
                        {
                        }

                        string sScheme = aUri?.Scheme;

                        if (!(sScheme == Uri.UriSchemeHttps || (sScheme == Uri.UriSchemeHttp && (aUri?.Host == "localhost" || aUri?.Host == "127.0.0.1"))))
                        {
                            sResult = Txt.Get("ContactFinTSPanel_ErrorHTTPAddress");
                        }
                    }
                    else
                    {
                        // Non-PinTan media only need a recognizable host name or IP address; an
                        // empty or malformed address yields Unknown and fails.
                        UriHostNameType nHostNameType = Uri.CheckHostName(sAddress);

                        if (nHostNameType == UriHostNameType.Unknown)
                        {
                            sResult = Txt.Get("ContactFinTSPanel_ErrorTCPAddress");
                        }
                    }
                }
            }

            return sResult;
        }

        /// <summary>
        /// Adds the TAN generator sync button. It is enabled only for objects that are not new, and
        /// OnFormFillIn further ties it to the contact's SupportsTanGeneratorSync.
        /// </summary>
        void _AddSyncTanGeneratorTool()
        {
            AddInlineToolsHeader();

            m_aSyncTanGeneratorTool = AddButtonComponent(null, Txt.Get("ContactFinTSPanel_SyncTanGeneratorTool"));
            m_aSyncTanGeneratorTool.EnabledWhen = FormComponentEnable.IsNotNew;
            m_aSyncTanGeneratorTool.Click += (a, e) =>
            {
                OnlineContactFinTS aContact = FormObject as OnlineContactFinTS;

                // Checks support again at click time on the form's current object before starting
                // the sync.
                if (aContact.SupportsTanGeneratorSync)
                {
                    Banking.TanGeneratorSync(aContact);
                }
            };
        }

        /// <summary>
        /// Fills the TAN procedure selector from two parallel lists, where the label at index i
        /// belongs to the ID at index i.
        /// </summary>
        void _PopulateTanProcs(OnlineContactFinTS aContact, string sTanProcID)
        {
            List<string> aTanProcIDs = new List<string>();
            List<string> aTanProcLabels = new List<string>();

            int nTanProcsCount = aContact.GetSupportedTanProcedures(aTanProcIDs, aTanProcLabels);

            // No supported TAN procedure for contact
            if (nTanProcsCount == 0)
            {
                // With no supported procedure, a single classic-TAN entry with a null ID is
                // offered, so the selector is never empty.
                aTanProcIDs.Add(null);
                aTanProcLabels.Add(Txt.Get("ContactFinTSPanel_ClassicTAN"));
            }

            // A stored ID that the bank no longer lists is appended with the ID itself as its
            // label, so it can still be selected. For example, supported IDs A and B with stored
            // ID C give the items A, B, C.
            if (sTanProcID != null && !aTanProcIDs.Contains(sTanProcID))
            {
                aTanProcIDs.Add(sTanProcID);
                aTanProcLabels.Add(sTanProcID);
            }

            m_aTanProcSelectorComp.SetItems(aTanProcLabels.ToArray(), aTanProcIDs.ToArray());
        }

        /// <summary>
        /// Resets the advice and labels to their defaults first, so switching banks never keeps the
        /// previous bank's texts. For PinTan it then overrides each text that the bank info
        /// supplies for this code.
        /// </summary>
        void _AdjustToBankCode()
        {
            #region OEM

            string sBankCode = m_aBankCodeTextComp.Text;

            // The distribution-order checkbox is shown only in the business edition and only for
            // the exact bank code in this comparison.
            m_aHvbDistOrderCheckBox.Visible = (ModelOEM.Business && sBankCode == "70020270");

            #endregion OEM

            m_aAdviceComp.Text = Txt.Get("ContactFinTSPanel_Advice");
            m_aUserIDTextComp.Label = Txt.Get("ContactFinTSPanel_UserIDLabel");
            m_aCustIDTextComp.Label = Txt.Get("ContactFinTSPanel_CustIDLabel");

            if (m_nSecMediaType == OnlineContactSecurityMediaType.PinTan)
            {
                // Looks up the bank by country "DE" and the typed code; an unknown bank leaves the
                // defaults set above.
                SepaBankInfo aBankInfo = Model.BankInfoService.FindBankInfo("DE", sBankCode);

                if (aBankInfo != null)
                {
                    string sAdvice = aBankInfo.GetAttribute("FinAdvice");

                    if (sAdvice != null)
                    {
                        m_aAdviceComp.Text = sAdvice;
                    }
                    else
                    {
                        m_aAdviceComp.Text = Txt.Get("ContactFinTSPanel_Advice");
                    }

                    string sUserLabel = aBankInfo.GetAttribute("FinUserLabel");

                    if (sUserLabel != null)
                    {
                        m_aUserIDTextComp.Label = sUserLabel;
                    }

                    string sCustLabel = aBankInfo.GetAttribute("FinCustLabel");

                    if (sCustLabel != null)
                    {
                        m_aCustIDTextComp.Label = sCustLabel;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the list of security profiles offered in the selector, based on what the bank and
        /// the security media each support.
        /// </summary>
        FinSecurityProfile[] _DetermineAvailableProfiles(OnlineContactFinTS aContact)
        {
            FinContact aContext = aContact.FinContact;

            List<FinSecurityProfile> aProfiles;

            // The null-conditional chains yield null when the bank parameters or the security
            // media are missing, so a missing side just drops out of the choice below.
            FinSecurityProfile[] aBankProfiles = aContext.BPD?.SecurityMethodParam?.SecurityProfiles;
            FinSecurityProfile[] aMediaProfiles = aContext.SecurityMedia?.SecurityProfiles;

            // With both sides present only their common profiles remain, as judged by the profile
            // type's equality. For example, bank {P1, P2} and media {P2, P3} give [P2]. With one
            // side present, that side's profiles are used; with neither, the list starts empty.
            if (aBankProfiles != null && aMediaProfiles != null)
            {
                aProfiles = new List<FinSecurityProfile>(aBankProfiles.Intersect<FinSecurityProfile>(aMediaProfiles));
            }
            else if (aBankProfiles != null)
            {
                aProfiles = new List<FinSecurityProfile>(aBankProfiles);
            }
            else if (aMediaProfiles != null)
            {
                aProfiles = new List<FinSecurityProfile>(aMediaProfiles);
            }
            else
            {
                aProfiles = new List<FinSecurityProfile>();
            }

            // The current profile is always appended if absent. Continuing the example, a current
            // P1 gives [P2, P1].
            if (!aProfiles.Contains(aContext.SecurityProfile))
            {
                aProfiles.Add(aContext.SecurityProfile);
            }

            return aProfiles.ToArray();
        }
    }
}
