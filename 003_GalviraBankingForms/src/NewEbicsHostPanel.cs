/*
 * Collects and tests the EBICS host for a new contact: host ID, host URL, protocol version and
 * country. Fill-in shows the bank from the wizard's bank info, builds the version list and loads
 * the EbicsContact's values. Read-out writes them back in one BeginUpdate/EndUpdate pair. The test
 * button runs an OnlineEbicsPingScript on an EbicsPing held in m_aPing. When Banking raises
 * DocketClosed, the version list is rebuilt from the versions that ping reported and the button
 * shows its outcome. Any user edit to the host ID or URL discards the ping result, so the status
 * refers to the values on screen.
 */
using System;
using System.Collections.Generic;
using Galvira.Forms;
using Galvira.AppBase;
using Galvira.Scraper;
using Galvira.FinModel;
using Galvira.Sepa;
using Galvira.EBICS;
namespace Galvira.BankingForms
{
    // Wizard panel that enters information about an EBICS host.
    //
    internal  class NewEbicsHostPanel : BankingPanelImpl
    {
        // Constructor
        //
        // The constructor for NewEbicsHostPanel.
        //
        // Parameters:
        // 	aModel						The model associated with the panel.
        //
        public NewEbicsHostPanel(Model aModel) : base (aModel)
        {
            return;
        }
        public override FormWizardButton FormWizardRightButton
        {
            get
            {
                return FormWizardButton.Help;
            }
        }
        protected override void OnFormCreate()
        {
            AddHeader(Txt.Get("NewEbicsHostPanel_HostHeader"));
            m_aBankNameStaticComp = AddStaticComponent(null, null);
            m_aHostIDComp = AddTextComponent(Txt.Get("NewEbicsHostPanel_HostIDLabel"), FormTextInputMode.Text);
            m_aHostIDComp.MaxLength = 35;
            m_aHostIDComp.Mandatory = true;
            m_aHostIDComp.TextChanged += HostIDComp_TextChanged;
            m_aHostURLComp = AddTextComponent(Txt.Get("NewEbicsHostPanel_HostURLLabel"), FormTextInputMode.Email);
            m_aHostURLComp.SubmitOnEnter = true;
            m_aHostURLComp.Mandatory = true;
            m_aHostURLComp.TextChanged += HostURLComp_TextChanged;

            m_aVersionSelector = AddSelectorComponent(Txt.Get("NewEbicsHostPanel_HostVersionLabel"));
            m_aVersionSelector.Mandatory = true;
            m_aCountrySelector = AddSelectorComponent(Txt.Get("NewEbicsHostPanel_CountryLabel"));
            m_aCountrySelector.Mandatory = true;
            // Country choices are built from four fixed codes.
            m_aCountrySelector.SetItems(GetCountryItems("DE", "CH", "AT", "FR"));

            m_aTestButton = AddActionButtonComponent();
            m_aTestButton.Click += TestButton_Click;

            // This subscription is paired with its removal in OnFormDestroy and lets the panel
            // react when the ping script finishes.
            Banking.DocketClosed += Banking_DocketClosed;
            return;
        }
        protected override void OnFormFillIn(object aObject)
        {
            NewWizard aWizard = (NewWizard)aObject;
            // The version list is built before the contact's version is selected, so that
            // selection can find its item.
            _UpdateBankInfo(aWizard.BankInfo);
            _UpdateVersionSelector(aWizard.BankInfo);

            EbicsContact aEbicsContact = aWizard.EbicsContact;
            m_aHostIDComp.Text = aEbicsContact.HostID;
            m_aHostURLComp.Text = aEbicsContact.HostURL;
            m_aVersionSelector.SelectedObject = EbicsVersionConverter.ToString(aEbicsContact.Version);
            _SetCountry(aEbicsContact.CountryCode);

            _UpdatePingInfo();

            // Focus goes to the host ID when it is empty, else to the URL when that is empty. With
            // both filled, no default is set here.
            if (m_aHostIDComp.TextLength == 0) SetDefaultComponent(m_aHostIDComp);
            else if (m_aHostURLComp.TextLength == 0) SetDefaultComponent(m_aHostURLComp);
            return;
        }
        protected override string OnFormValidate(object aObject)
        {
            string sHostID = m_aHostIDComp.Text;
            if (!EbicsUtil.IsValidHostID(sHostID))
            {
                return Txt.Get("NewEbicsHostPanel_InvalidHostID");
            }
            string sHostURL = m_aHostURLComp.Text;
            if (!EbicsUtil.IsValidHostURL(sHostURL))
            {
                return Txt.Get("NewEbicsHostPanel_InvalidHostURL");
            }
            return null;
        }
        protected override void OnFormReadOut(object aObject)
        {
            NewWizard aWizard = (NewWizard)aObject;

            EbicsContact aEbicsContact = aWizard.EbicsContact;
            aEbicsContact.BeginUpdate();
            aEbicsContact.HostID = m_aHostIDComp.Text;
            aEbicsContact.HostURL = m_aHostURLComp.Text;
            aEbicsContact.Version = EbicsVersionConverter.FromString((string)m_aVersionSelector.SelectedObject);
            aEbicsContact.CountryCode = ((AcctCountryInfo)m_aCountrySelector.SelectedObject).Code;
            aEbicsContact.EndUpdate();
            return;
        }
        protected override void OnFormDestroy()
        {
            Banking.DocketClosed -= Banking_DocketClosed;
            base.OnFormDestroy();
        }
        private void HostIDComp_TextChanged(Object sender, EventArgs e)
        {
            // This is skipped while FormFillingIn is set, so loading saved values neither replaces
            // the URL nor drops the ping.
            if (!FormFillingIn)
            {
                string sHostID = m_aHostIDComp.Text;
                string sHostURL = null;
                if (!string.IsNullOrEmpty(sHostID))
                {
                    sHostURL = EbicsUtil.GetKnownHostURL(sHostID);
                }
                // Unlike the contact panel, the URL is always replaced here: with the known URL
                // for the ID, or with null when the ID is empty or unknown.
                m_aHostURLComp.Text = sHostURL;
                // A ping result belongs to the old host, so it is dropped and the button returns
                // to its untested look.
                m_aPing = null;
                _UpdatePingInfo();
            }
            return;
        }
        private void HostURLComp_TextChanged(Object sender, EventArgs e)
        {
            if (!FormFillingIn)
            {
                m_aPing = null;
                _UpdatePingInfo();
            }
        }
        private void _UpdateVersionSelector(SepaBankInfo aBankInfo)
        {
            var aItems = new List<IFormSelectorItem>();
            // The current selection is remembered so it can be restored after the items are
            // replaced.
            string sVersionString = (string)m_aVersionSelector.SelectedObject;

            var aVersionInfo = m_aPing?.Versions;
            // With reported versions, they are sorted and any version newer than H005 is left out.
            // Without a ping, or with an empty list, every known version is offered.
            if ((aVersionInfo != null) && aVersionInfo.Length != 0)
            {
                Array.Sort(aVersionInfo);
                foreach (EbicsVersionInfo aInfoItem in aVersionInfo)
                {
                    EbicsVersion nVersion = aInfoItem.ProtocolVersion;
                    if (nVersion > EbicsVersion.H005) continue;
                    aItems.Add(_CreateVersionItem(nVersion));
                }
            }
            else
            {
                foreach (EbicsVersion nVersion in EbicsVersionConverter.GetAllVersions())
                {
                    aItems.Add(_CreateVersionItem(nVersion));
                }
            }
            m_aVersionSelector.SetItems(aItems);
            // The fallback chain keeps the previous choice if it is still offered, else H004, else
            // the last item. For example, a previous choice the ping did not report falls to H004
            // when the host lists it.
            m_aVersionSelector.SelectedObject = sVersionString;
            if (m_aVersionSelector.SelectedIndex < 0)
            {
                m_aVersionSelector.SelectedObject = EbicsVersionConverter.ToString(EbicsVersion.H004);
            }
            if (m_aVersionSelector.SelectedIndex < 0)
            {
                m_aVersionSelector.SelectedIndex = aItems.Count - 1;
            }
            return;
        }
        private static FormSelectorItem _CreateVersionItem(EbicsVersion nVersion)
        {
            // The version string is the item's value, matching the string that SelectedObject is
            // set to and cast back from in OnFormReadOut.
            return  new FormSelectorItem(EbicsVersionConverter.ToString(nVersion),
                EbicsVersionConverter.GetDescription(nVersion), null, null, null, FormSelectorItemFlags.Key | FormSelectorItemFlags.Data);
        }
        private void _UpdateBankInfo(SepaBankInfo aBankInfo)
        {
            if (aBankInfo != null)
            {
                // The generic account icon is used when the bank has no IconName attribute, and
                // the prefix is added in both cases.
                string sIconName = aBankInfo.GetAttribute("IconName") ?? AcctIcon.GetAcctTypeIconName(AcctTypes.Account);
                sIconName = ICONNAME_ACCTICONPREFIX + sIconName;
                string sBankName = aBankInfo.BankName;
                m_aBankNameStaticComp.IconName = sIconName;
                m_aBankNameStaticComp.Text = sBankName;
                m_aBankNameStaticComp.Visible = true;
            }
            else
            {
                // Without bank info, the bank name row is hidden.
                m_aBankNameStaticComp.Visible = false;
            }
            return;
        }
        private void _SetCountry(string sCountryCode)
        {
            m_aCountrySelector.SelectedObject = ModelRegionInfo.FindCountry(sCountryCode);
            return;
        }
        private void TestButton_Click(Object sender, EventArgs e)
        {
            FormComponent aComponent;
            // The base validation runs first. An invalid form only shows the alert and starts no
            // ping.
            string sMessage = base.FormValidate(out aComponent);
            if (! string.IsNullOrEmpty(sMessage))
            {
                ShowAlert(null, sMessage, null);
                return;
            }

            // A fresh EbicsPing is kept in m_aPing so the DocketClosed handler can later read its
            // versions and return code.
            m_aPing = new EbicsPing();
            m_aPing.HostID = m_aHostIDComp.Text;
            m_aPing.HostURL = m_aHostURLComp.Text;

            var aScript = new OnlineEbicsPingScript(Model, m_aPing);
            Banking.RunScript(aScript);
            return;
        }
        private void Banking_DocketClosed(Object sender, EventArgs e)
        {
            // This refreshes after any closed docket, reading whatever m_aPing holds at that
            // moment.
            NewWizard aWizard = (NewWizard)FormObject;
            _UpdateVersionSelector(aWizard.BankInfo);
            _UpdatePingInfo();
        }
        private EbicsErrorClass _GetPingResult()
        {
            // No ping yet, or a ping without a return code, both map to Undefined, the untested
            // state.
            var aReturnCode = m_aPing?.SystemReturnCode;
            var nErrorClass = aReturnCode != null ? aReturnCode.ErrorClass : EbicsErrorClass.Undefined;
            return  nErrorClass;
        }
        private void _UpdatePingInfo()
        {
            EbicsErrorClass nErrorClass = _GetPingResult();
            switch (nErrorClass)
            {
                case EbicsErrorClass.Undefined:
                    m_aTestButton.Style = AppThemeMessageStyle.Subtle;
                    m_aTestButton.IconName = "ic_bullet";
                    m_aTestButton.PrimaryText = Txt.Get("NewEbicsHostPanel_TestButton");
                    m_aTestButton.SecondaryText = Txt.Get("NewEbicsHostPanel_PingStatusUndefined");
                    break;
                // Info and Success both count as a passed test.
                case EbicsErrorClass.Info:
                case EbicsErrorClass.Success:
                    m_aTestButton.Style = AppThemeMessageStyle.Success;
                    m_aTestButton.IconName = "ic_success";
                    m_aTestButton.PrimaryText = Txt.Get("NewEbicsHostPanel_TestOK");
                    m_aTestButton.SecondaryText = Txt.Get("NewEbicsHostPanel_PingStatusSuccess");
                    break;
                default:
                    m_aTestButton.Style = AppThemeMessageStyle.Notice;
                    m_aTestButton.IconName = "ic_fail";
                    m_aTestButton.PrimaryText = Txt.Get("NewEbicsHostPanel_TestFailed");
                    // Any other error class shows the ping's return code text. m_aPing is non-null
                    // here because Undefined covers the null case.
                    m_aTestButton.SecondaryText = m_aPing.SystemReturnCode.ToString();
                    break;
            }

            string sHostID = m_aHostIDComp.Text;
            string sHostURL = m_aHostURLComp.Text;
            // The test can run only when both host fields pass the same checks as OnFormValidate.
            m_aTestButton.Enabled = EbicsUtil.IsValidHostID(sHostID) && EbicsUtil.IsValidHostURL(sHostURL);
            return;
        }

        private FormStaticComponent m_aBankNameStaticComp;
        private FormTextComponent m_aHostIDComp;
        private FormTextComponent m_aHostURLComp;
        private FormSelectorComponent m_aVersionSelector;
        private FormSelectorComponent m_aCountrySelector;
        private FormActionButtonComponent m_aTestButton;

        /// <summary>
        /// Holds the result of the latest test ping: null until a test runs, and null again after
        /// either host field is edited.
        /// </summary>
        private EbicsPing m_aPing;
    }
}
