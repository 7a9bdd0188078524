/*
 * Builds and drives the form for editing a payee. OnFormCreate adds the input components and wires
 * their events, OnFormFillIn copies a Payee into them, OnFormValidate checks the IBAN, BIC and
 * address text, and OnFormReadOut writes the values back inside a BeginUpdate/EndUpdate pair.
 * Typing an IBAN or choosing an IBAN helper entry fills country, bank name, BIC, account number
 * and bank code, and choosing an existing payee in the name field copies some of its fields over.
 * The avatar, mandate button and new-order toolbar are created only under certain conditions, so
 * their fields may stay null and their users check for that.
 */
using System;

using Galvira.FinModel;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.Sepa;

namespace Galvira.BankingForms
{
    /// <summary>
    /// The form for editing a new or existing Payee instance.
    /// </summary>
    public sealed class PayeePanel : BankingPanelImpl
    {
        // Private fields
        Payments m_aCreatorPayments;
        /// <summary>
        /// Avatar bytes as loaded in OnFormFillIn; OnFormReadOut compares the component's current
        /// array with this one by reference to decide whether to save.
        /// </summary>
        byte[] m_vbAvatarImageData;
        /// <summary>
        /// Null when ModelOEM.NoAvatar is set, and every use checks for null.
        /// </summary>
        FormAvatarComponent m_aAvatar;
        PayeeComponent m_aPayeeNameComp;
        IbanComponent m_aIbanComp;
        FormTextComponent m_aPayeeNotesTextComp;
        FormTextComponent m_aCustomerNumberTextComp;
        FormTextComponent m_aPayeeEMailTextComp;
        FormTextComponent m_aAddressTextComp;
        FormSelectorComponent m_aCountrySelectorComp;
        FormTextComponent m_aPurposeTextComp;
        FormCalcPadComponent m_aAmountCalcPadComp;
        FormTextComponent m_aBicTextComp;
        FormTextComponent m_aAcctNoTextComp;
        FormTextComponent m_aBankCodeTextComp;
        FormTextComponent m_aBankNameTextComp;
        FormTextComponent m_aBankAddressTextComp;
        CategoryComponent m_aCategoryComp;
        /// <summary>
        /// Null when ModelOEM.NoPayers is set, just as the toolbar below stays null when no context
        /// new menu exists.
        /// </summary>
        FormButtonComponent m_aAddMandateButton;
        FormToolbarComponent m_aPaymtMenuToolbarComponent;

        #region Initialization

        /// <summary>
        /// The Payments object is kept for building the new-order menu and for opening the payer
        /// form from the mandate button.
        /// </summary>
        internal PayeePanel(Model aModel, Payments aCreatorPayments)
            : base(aModel)
        {
            m_aCreatorPayments = aCreatorPayments;

            FormTitle = Txt.Get("PayeePanel_Caption");
        }

        protected override void OnFormCreate()
        {
            // Avatar

            if (!ModelOEM.NoAvatar)
            {
                m_aAvatar = AddAvatarComponent();

                // Edit text on the same line as the avatar doesn't work well on phones.
                // Only do that on tablets.
                if (App.Singleton.DeviceType == AppDeviceType.Tablet)
                {
                    m_aPayeeNameComp = AddPayeeComponent(Txt.Get("PayeePanel_NameLabel"));
                }
                else
                {
                    // On phones the name field gets no label, and the label text becomes its hint
                    // instead.
                    m_aPayeeNameComp = AddPayeeComponent(null);
                    m_aPayeeNameComp.Hint = Txt.Get("PayeePanel_NameLabel");
                }
            }
            else
            {
                m_aPayeeNameComp = AddPayeeComponent(Txt.Get("PayeePanel_NameLabel"));
            }

            // Suggestions come from all model payees of either type; choosing one raises
            // PayeeSelected, which is handled further down.
            m_aPayeeNameComp.Payees = Model.Payees;
            m_aPayeeNameComp.PayeeTypes = PayeeTypes.Both;
            m_aPayeeNameComp.NoPayeeAvatar = true;
            m_aPayeeNameComp.Mandatory = true;
            m_aPayeeNameComp.MaxLength = 70;

            m_aPayeeNameComp.TextChanged += PayeeNameTextComp_TextChanged;
            m_aPayeeNameComp.PayeeSelected += PayeeNameTextComp_PayeeSelected;

            m_aIbanComp = AddIbanComponent(Txt.Get("PayeePanel_IBANLabel"));
            m_aIbanComp.TextChanged += IbanComp_TextChanged;
            m_aIbanComp.IbanHelperSelection += IbanComp_IbanHelperSelection;

            m_aPayeeNotesTextComp = AddTextComponent(Txt.Get("PayeePanel_NotesLabel"), FormTextInputMode.Lines);
            m_aPayeeNotesTextComp.MaxLength = 70;

            m_aCustomerNumberTextComp = AddTextComponent(Txt.Get("PayeePanel_CustomerNumberLabel"), FormTextInputMode.Text);
            m_aCustomerNumberTextComp.MaxLength = 35;

            AddHeader(Txt.Get("PayeePanel_AddressHeading"));

            m_aPayeeEMailTextComp = AddTextComponent(Txt.Get("PayeePanel_EMailLabel"), FormTextInputMode.EMail);

            m_aAddressTextComp = AddMultilineTextComponent(Txt.Get("PayeePanel_AddressLabel"));
            // Both address fields show at least two lines, matching the two-line limit that
            // OnFormValidate enforces.
            m_aAddressTextComp.MinMultipleLines = 2;

            m_aCountrySelectorComp = AddSelectorComponent(Txt.Get("PayeePanel_CountryLabel"));
            m_aCountrySelectorComp.SetItems(GetCountryItems());

            // Booking details

            AddHeader(Txt.Get("PayeePanel_OrderHeading"));

            m_aPurposeTextComp = AddTextComponent(Txt.Get("PayeePanel_PurposeLabel"), FormTextInputMode.Text);
            m_aPurposeTextComp.MaxLength = 140;

            m_aAmountCalcPadComp = AddCalcPadComponent(Txt.Get("PayeePanel_AmountLabel"));
            m_aAmountCalcPadComp.NonZero = true;
            // Currency codes of the active account currencies are offered as amount prefixes;
            // OnFormFillIn selects the payee's code or the region default.
            m_aAmountCalcPadComp.PrefixChoices = ModelRegionInfo.GetCurrencyCodes(AcctCurrencyTypes.Active);

            // Bank details

            AddHeader(Txt.Get("PayeePanel_BankDetailsHeading"));

            m_aBicTextComp = AddTextComponent(Txt.Get("PayeePanel_BICLabel"), FormTextInputMode.Codes);

            // When the BIC field loses focus, its text is replaced by the SepaBIC.Capture result,
            // the same form used on save and in validation.
            m_aBicTextComp.LostFocus += (a, e) =>
            {
                m_aBicTextComp.Text = SepaBIC.Capture(m_aBicTextComp.Text);
            };

            m_aAcctNoTextComp = AddTextComponent(Txt.Get("PayeePanel_AcctNoLabel"), FormTextInputMode.Codes);
            m_aAcctNoTextComp.MaxLength = 34;
            m_aAcctNoTextComp.Squeeze = true;

            m_aBankCodeTextComp = AddTextComponent(Txt.Get("PayeePanel_BankCodeLabel"), FormTextInputMode.Codes);
            m_aBankCodeTextComp.MaxLength = 30;
            m_aBankCodeTextComp.Squeeze = true;

            m_aBankNameTextComp = AddTextComponent(Txt.Get("PayeePanel_BankNameLabel"), FormTextInputMode.Text);
            m_aBankNameTextComp.MaxLength = 70;

            m_aBankAddressTextComp = AddMultilineTextComponent(Txt.Get("PayeePanel_BankAddressLabel"));
            m_aBankAddressTextComp.MinMultipleLines = 2;

            // Budget Category
            m_aCategoryComp = AddCategorySection();

            // Mandate for SEPA Direct Debit

            if (!ModelOEM.NoPayers)
            {
                AddDivider();
                m_aAddMandateButton = AddButtonComponent(null, Txt.Get("PayeePanel_AddMandate"));
                // Enabled only while online, and OnFormFillIn also disables it once the payee has
                // a mandate id.
                m_aAddMandateButton.EnabledWhen = FormComponentEnable.Online;
                m_aAddMandateButton.Click += AddMandateButton_Click;
            }

            // New Menu
            if (PaymtMenu.HaveContextNewMenu(m_aCreatorPayments))
            {
                // Its click builds the context new menu from the current form object.
                m_aPaymtMenuToolbarComponent = AddToolbarComponent(FormButtonKind.Normal);
                m_aPaymtMenuToolbarComponent.ImageName = ICONNAME_TOOLNEWORDER;
                m_aPaymtMenuToolbarComponent.HelpText = Txt.Get("PayeePanel_OpenNewMenu");
                m_aPaymtMenuToolbarComponent.Click += PaymtMenuToolbarComponent_Click;
            }
        }

        #endregion

        #region Form actions

        protected override void OnFormFillIn(object aObject)
        {
            Payee vPayee = (Payee)aObject;

            if (m_aAvatar != null)
            {
                // The loaded array is kept so that OnFormReadOut can tell whether the image was
                // replaced.
                m_vbAvatarImageData = Model.Avatars.LoadImageData(vPayee);

                m_aAvatar.ImageData = m_vbAvatarImageData;
                m_aAvatar.PlaceholderText = vPayee.Initials;
            }

            m_aPayeeNameComp.Text = vPayee.Name;
            m_aIbanComp.Text = vPayee.IBAN;
            m_aPayeeNotesTextComp.Text = vPayee.NameSupplemental;
            m_aCustomerNumberTextComp.Text = vPayee.CustomerNumber;

            m_aPayeeEMailTextComp.Text = vPayee.EMail;
            m_aAddressTextComp.Text = vPayee.Address;
            // A payee without a country code shows the region default; the selector always exists
            // here because OnFormCreate creates it unconditionally.
            _SetCountry(vPayee.CountryCode ?? ModelRegionInfo.DefaultCountryCode);
            m_aPurposeTextComp.Text = vPayee.PurposeText;
            m_aAmountCalcPadComp.Amount = vPayee.Amount;
            m_aAmountCalcPadComp.PrefixChoice = vPayee.CurrencyCode ?? ModelRegionInfo.DefaultCurrencyCode;
            m_aBicTextComp.Text = vPayee.BIC;
            m_aAcctNoTextComp.Text = vPayee.AcctNo;
            m_aBankCodeTextComp.Text = vPayee.BankCode;
            m_aBankNameTextComp.Text = vPayee.BankName;
            m_aBankAddressTextComp.Text = vPayee.BankAddress;

            if (m_aCategoryComp != null)
            {
                m_aCategoryComp.Text = vPayee.UserCategory;
            }

            if (m_aAddMandateButton != null)
            {
                // A payee that already has a non-empty MandateId cannot add another mandate from
                // this form.
                m_aAddMandateButton.Enabled = string.IsNullOrEmpty(vPayee.MandateId);
            }
        }

        protected override void OnFormReadOut(object aObject)
        {
            Payee vPayee = (Payee)aObject;

            // Every property assignment below lies between BeginUpdate and EndUpdate.
            vPayee.BeginUpdate();

            // Disallow Both payee & payer after a payee was edited.
            if (vPayee.PayeeType == PayeeTypes.None || vPayee.PayeeType == PayeeTypes.Both)
            {
                // PayeeType None or Both becomes Payee, and any other type is left as it is.
                vPayee.PayeeType = PayeeTypes.Payee;
            }

            if (m_aAvatar != null)
            {
                // This is a reference comparison: the image is saved only when the component holds
                // a different array instance from the one loaded, and that includes a null array.
                if (m_vbAvatarImageData != m_aAvatar.ImageData)
                {
                    Model.Avatars.SaveImageData(vPayee, m_aAvatar.ImageData);
                }
            }
            vPayee.Name = m_aPayeeNameComp.Text;
            vPayee.NameSupplemental = m_aPayeeNotesTextComp.Text;
            // IBAN and BIC are stored in their Capture form, which is the form OnFormValidate
            // checked.
            vPayee.IBAN = SepaIBAN.Capture(m_aIbanComp.Text);
            vPayee.BIC = SepaBIC.Capture(m_aBicTextComp.Text);
            vPayee.EMail = m_aPayeeEMailTextComp.Text;
            vPayee.Address = Model.Trim(m_aAddressTextComp.Text);
            // SelectedObject is cast to AcctCountryInfo, so a selection must be present when this
            // runs; fill-in and the IBAN handlers set it through _SetCountry.
            vPayee.CountryCode = ((AcctCountryInfo)m_aCountrySelectorComp.SelectedObject).Code;
            vPayee.CustomerNumber = m_aCustomerNumberTextComp.Text;
            vPayee.PurposeText = m_aPurposeTextComp.Text;
            vPayee.CurrencyCode = m_aAmountCalcPadComp.PrefixChoice;
            vPayee.Amount = m_aAmountCalcPadComp.Amount;
            vPayee.AcctNo = m_aAcctNoTextComp.Text;
            vPayee.BankCode = m_aBankCodeTextComp.Text;
            vPayee.BankName = m_aBankNameTextComp.Text;
            vPayee.BankAddress = Model.Trim(m_aBankAddressTextComp.Text);

            if (m_aCategoryComp != null)
            {
                vPayee.UserCategory = m_aCategoryComp.Text;
            }

            vPayee.EndUpdate();
        }

        protected override string OnFormValidate(object aObject)
        {
            // The checks run in a fixed order and only the first failure's message is returned;
            // null means the input passed.
            string sErrText = null;

            string sIBAN = SepaIBAN.Capture(m_aIbanComp.Text);
            // A null or empty IBAN is accepted, and the BIC and address checks run only when the
            // IBAN passes. For example, an IBAN that fails IsValid returns the invalid-IBAN text
            // even when the BIC is also wrong.
            if (sIBAN != null && sIBAN != "" && !SepaIBAN.IsValid(sIBAN))
            {
                sErrText = Txt.Get("PayeePanel_InvalidIBAN");
            }
            else
            {
                string sBIC = SepaBIC.Capture(m_aBicTextComp.Text);
                // The captured BIC is checked whenever it is non-null.
                if (sBIC != null && !SepaBIC.IsValid(sBIC))
                {
                    sErrText = Txt.Get("PayeePanel_InvalidBIC");
                }
                else if (Model.IsAddressLineTooLong(m_aAddressTextComp.Text, 70))
                {
                    // Each address line may hold at most 70 characters and the address at most two
                    // lines, and the limit is passed as the format argument. For example, a
                    // three-line address with short lines fails the line-count check, and its
                    // message is formatted with 2.
                    sErrText = string.Format(Txt.Get("PayeePanel_AddressLineTooLong"), 70);
                }
                else if (Model.GetAddressLinesCount(m_aAddressTextComp.Text) > 2)
                {
                    sErrText = string.Format(Txt.Get("PayeePanel_AddressTooManyLines"), 2);
                }
                else if (Model.IsAddressLineTooLong(m_aBankAddressTextComp.Text, 70))
                {
                    // The bank address follows the same 70-character and two-line limits, and is
                    // checked after the payee address.
                    sErrText = string.Format(Txt.Get("PayeePanel_BankAddressLineTooLong"), 70);
                }
                else if (Model.GetAddressLinesCount(m_aBankAddressTextComp.Text) > 2)
                {
                    sErrText = string.Format(Txt.Get("PayeePanel_BankAddressTooManyLines"), 2);
                }
            }

            return sErrText;
        }

        protected override void OnFormAddObject(object aObject)
        {
            Payees vPayees = Model.Payees;
            if (vPayees != null)
            {
                // The form object is passed on as a Payee, and nothing is added when the model has
                // no payee list.
                vPayees.AddPayeeFromForm(aObject as Payee);
            }
        }

        #endregion

        #region IBAN Helper

        private void IbanComp_TextChanged(object sender, EventArgs e)
        {
            // While the form is being filled in, the stored bank fields must not be replaced with
            // values derived from the IBAN.
            if (FormFillingIn)
                return;

            SepaIBAN vIBAN = SepaIBAN.TryCapture(m_aIbanComp.Text);
            // Text that does not capture as an IBAN leaves the other fields untouched.
            if (vIBAN.IsNull)
                return;

            SepaBankInfo vBankInfo = GetBankInfo(m_aIbanComp.Text);

            if (m_aCountrySelectorComp != null)
            {
                // The country of the looked-up BIC wins over the IBAN's own country code, and the
                // IBAN country is used when there is no bank info.
                _SetCountry(vBankInfo?.BIC.CountryCode ?? vIBAN.CountryCode);
            }

            if (m_aBankNameTextComp != null)
            {
                // Without bank info, bank name and BIC are set to null and earlier values are
                // cleared, while account number and bank code still come from the IBAN.
                m_aBankNameTextComp.Text = vBankInfo?.BankName;
            }

            if (m_aBicTextComp != null)
            {
                m_aBicTextComp.Text = vBankInfo?.BIC.BIC;
            }

            if (m_aAcctNoTextComp != null)
            {
                m_aAcctNoTextComp.Text = vIBAN.AcctNo;
            }
            if (m_aBankCodeTextComp != null)
            {
                m_aBankCodeTextComp.Text = vIBAN.BankCode;
            }
        }

        private void IbanComp_IbanHelperSelection(object sender, IbanHelperEventArgs e)
        {
            IbanHelperObject vIbanHelperObject = e.IbanHelperObject;
            // A null helper object changes nothing; otherwise all five fields take the helper's
            // values, nulls included.
            if (vIbanHelperObject != null)
            {
                if (m_aCountrySelectorComp != null)
                {
                    _SetCountry(vIbanHelperObject.CountryCode);
                }

                if (m_aBankNameTextComp != null)
                {
                    m_aBankNameTextComp.Text = vIbanHelperObject.BankName;
                }

                if (m_aBicTextComp != null)
                {
                    m_aBicTextComp.Text = vIbanHelperObject.BIC;
                }

                if (m_aAcctNoTextComp != null)
                {
                    m_aAcctNoTextComp.Text = vIbanHelperObject.AcctNo;
                }

                if (m_aBankCodeTextComp != null)
                {
                    m_aBankCodeTextComp.Text = vIbanHelperObject.BankCode;
                }
            }
        }

        #endregion

        #region Private functions

        void PayeeNameTextComp_TextChanged(object sender, EventArgs e)
        {
            if (!FormFillingIn)
            {
                if (m_aAvatar != null)
                {
                    // The avatar initials follow the typed name, except during fill-in, when
                    // OnFormFillIn sets them from the payee.
                    m_aAvatar.PlaceholderText = Payee.GetInitals(m_aPayeeNameComp.Text);
                }
            }
        }

        void PayeeNameTextComp_PayeeSelected(object sender, PayeeEventArgs e)
        {
            Payee vPayee = e.Payee;
            if (vPayee != null)
            {
                // Only name, IBAN, BIC, customer number, purpose, amount and category are copied.
                // The BIC is assigned after the IBAN, so if setting the IBAN text runs the IBAN
                // change handler, the selected payee's BIC is still what ends up in the field.
                m_aPayeeNameComp.Text = vPayee.Name;
                m_aIbanComp.Text = vPayee.IBAN;
                m_aBicTextComp.Text = vPayee.BIC;
                m_aCustomerNumberTextComp.Text = vPayee.CustomerNumber;
                m_aPurposeTextComp.Text = vPayee.PurposeText;
                m_aAmountCalcPadComp.Amount = vPayee.Amount;

                // Category
                if (m_aCategoryComp != null)
                {
                    m_aCategoryComp.Text = vPayee.UserCategory;
                }
            }
        }

        private void PaymtMenuToolbarComponent_Click(object sender, EventArgs e)
        {
            // The form object is treated as a payment template when the context new menu is built,
            // and the menu is shown at the toolbar button.
            IPaymtTemplate vPaymt = (IPaymtTemplate)FormObject;
            PaymtMenu vMenu = PaymtMenu.CreateContextNewMenu(m_aCreatorPayments, vPaymt);

            ShowPaymtMenu(m_aPaymtMenuToolbarComponent, vMenu);
        }

        void AddMandateButton_Click(object sender, EventArgs e)
        {
            // The current edit is cancelled before the same payee is opened in the payer form in
            // Add mode.
            FormCancel();

            Payee vPayee = (Payee)FormObject;
            m_aCreatorPayments.ShowPayeeAsPayer(vPayee, FormMode.Add);
        }

        private void _SetCountry(string sCountryCode)
        {
            // The selector gets whatever FindCountry returns for the code.
            m_aCountrySelectorComp.SelectedObject = ModelRegionInfo.FindCountry(sCountryCode);
        }

        #endregion
    }
}
