/*
 * Provides the editing form for a payer: a Payee record with contact data and a SEPA direct-debit
 * mandate (local instrument, IBAN, BIC, mandate ID and dates). OnFormCreate builds the components
 * and keeps them in fields, OnFormFillIn copies a Payee into them, OnFormValidate checks the
 * entered bank and mandate data, and OnFormReadOut writes the fields back to the Payee.
 * OnFormAddObject adds a payee without a Parent to Model.Payees. While the user edits, the IBAN
 * event handlers keep the BIC field in step with the IBAN.
 */
using System;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.BankingForms
{
    //==================================================================================================================

    public sealed class PayerPanel : BankingPanelImpl
    {
        /// <summary>
        /// Payments context given by the creator, used both to decide whether the new-payment
        /// toolbar button exists and to build its menu.
        /// </summary>
        Payments m_aCreatorPayments;

        FormTextComponent     m_aNameTextComp;
        FormTextComponent     m_aNotesTextComp;
        FormTextComponent     m_aCustomerNumberTextComp;
        FormTextComponent     m_aEMailTextComp;
        FormTextComponent     m_aAddressTextComp;
        FormComponent         m_aMandateHelp;
        FormSelectorComponent m_aLocalInstrumentSelector;
        IbanComponent         m_aIbanComp;
        FormTextComponent     m_aBicTextComp;
        FormTextComponent     m_aMandateIdTextComp;
        FormDateComponent     m_aMandateDatePickerComp;
        FormDateComponent     m_aMandateRevocationDate;
        CategoryComponent     m_aCategoryComp;

		/// <summary>
		/// Stays null when PaymtMenu.HaveContextNewMenu returns false; it is only read by the click
		/// handler, which is attached only when the button is created.
		/// </summary>
		FormToolbarComponent  m_aPaymtMenuToolbarComponent;

        //--------------------------------------------------------------------------------------------------------------
        // public methods

        internal PayerPanel(Model aModel, Payments aCreatorPayments) : base(aModel)
        {
            // Only stores the arguments and the caption; the components are built later in
            // OnFormCreate.
            m_aCreatorPayments = aCreatorPayments;
            FormTitle = Txt.Get("PayerPanel_Caption");
            }

        //--------------------------------------------------------------------------------------------------------------
        // overrides

        protected override void OnFormCreate()
        {
            // The name is required and limited to 70 characters.
            m_aNameTextComp           = AddTextComponent(Txt.Get("PayerPanel_NameLabel"), FormTextInputMode.Text, FormAccessory.None);
            m_aNameTextComp.Mandatory = true;
            m_aNameTextComp.MaxLength = 70;

            m_aNotesTextComp = AddTextComponent(Txt.Get("PayerPanel_NotesLabel"),         FormTextInputMode.Multiline, FormAccessory.None);
            // Uses a numeric input mode, but the value is stored as text of up to 35 characters.
            m_aCustomerNumberTextComp = AddTextComponent(Txt.Get("PayerPanel_CustomerNumberLabel"), FormTextInputMode.DecimalNumber, FormAccessory.None);
            m_aCustomerNumberTextComp.MaxLength = 35;

            AddHeader(Txt.Get("PayerPanel_CustomerHeading"));

            m_aEMailTextComp = AddTextComponent(Txt.Get("PayerPanel_EMailLabel"), FormTextInputMode.EMail, FormAccessory.None);

            m_aAddressTextComp = AddMultilineTextComponent(Txt.Get("PayerPanel_AddressLabel"));
            m_aAddressTextComp.MinMultipleLines = 2;

            AddHeader(Txt.Get("PayerPanel_MandateHeading"));
            m_aMandateHelp = AddSmallText(Txt.Get("PayerPanel_MandateHelp"));

            m_aLocalInstrumentSelector           = AddSelectorComponent(Txt.Get("PayerPanel_LocalInstrumentLabel"));
            m_aLocalInstrumentSelector.Mandatory = true;
            // Display texts and codes are parallel arrays, so the selected object is the code
            // string "CORE" or "B2B", which OnFormReadOut casts back to string.
            m_aLocalInstrumentSelector.SetItems(new string[] { SepaLocalInstrumentCodeConverter.GetDescription("CORE"), SepaLocalInstrumentCodeConverter.GetDescription("B2B") },
                new string[] { "CORE", "B2B" });

            m_aIbanComp = AddIbanComponent(Txt.Get("PayerPanel_IBANLabel"));
            m_aIbanComp.Mandatory = true;
            // A typed IBAN looks up the bank and overwrites the BIC, and a pick from the IBAN
            // helper copies that entry's BIC.
            m_aIbanComp.TextChanged += IbanComp_TextChanged;
            m_aIbanComp.IbanHelperSelection += IbanComp_IbanHelperSelection;

            m_aBicTextComp = AddTextComponent(Txt.Get("PayerPanel_BICLabel"), FormTextInputMode.BIC, FormAccessory.None);
            // Normalizes the BIC with SepaBIC.Capture when the field loses focus, the same
            // normalization used in validation and read-out.
            m_aBicTextComp.LostFocus += (object a, EventArgs e) => m_aBicTextComp.Text = SepaBIC.Capture(m_aBicTextComp.Text);

            m_aMandateIdTextComp           = AddTextComponent(Txt.Get("PayerPanel_MandateIdLabel"), FormTextInputMode.Text, FormAccessory.None);
            m_aMandateIdTextComp.Mandatory = true;
            // Squeeze is set on the component, and Model.Squeeze is also applied to the text in
            // OnFormValidate and OnFormReadOut.
            m_aMandateIdTextComp.Squeeze   = true;
            m_aMandateIdTextComp.MaxLength = 35;

            m_aMandateDatePickerComp = AddDatePickerComponent(Txt.Get("PayerPanel_MandateDateLabel"));
            // The mandate signature date cannot be later than today.
            m_aMandateDatePickerComp.SetDateRange(DateTime.MinValue, DateTime.Today);
            m_aMandateDatePickerComp.Mandatory = true;

            // Whether this field is visible is decided per payee in OnFormFillIn.
            m_aMandateRevocationDate = AddDatePickerComponent(Txt.Get("PayerPanel_MandateRevocationDateLabel"));

            // Later code checks this for null before each use.
            m_aCategoryComp = AddCategorySection();

            // toolbar

            if (PaymtMenu.HaveContextNewMenu(m_aCreatorPayments) == true)
                {
                m_aPaymtMenuToolbarComponent           = AddToolbarComponent(FormButtonKind.Menu);
                m_aPaymtMenuToolbarComponent.ImageName = ICONNAME_TOOLNEWORDER;
                m_aPaymtMenuToolbarComponent.HelpText  = Txt.Get("PayerPanel_OpenNewMenu");
                m_aPaymtMenuToolbarComponent.Click    += PaymtMenuToolbarComponent_Click;
                }

            SetDefaultComponent(m_aNameTextComp);
            }

        protected override void OnFormFillIn(Object aObject)
        {
            Payee aPayee = (Payee)aObject;

            m_aNameTextComp.Text           = aPayee.Name;
            m_aNotesTextComp.Text          = aPayee.NameSupplemental;
            m_aCustomerNumberTextComp.Text = aPayee.CustomerNumber;
            m_aEMailTextComp.Text          = aPayee.EMail;
            m_aAddressTextComp.Text        = aPayee.Address;

            // A payee without a code is shown as CORE, so the mandatory selector starts with a
            // value.
            m_aLocalInstrumentSelector.SelectedObject = aPayee.LocalInstrumentCode ?? "CORE";

            m_aIbanComp.Text = aPayee.IBAN;
            m_aBicTextComp.Text = aPayee.BIC;
            m_aMandateIdTextComp.Text = aPayee.MandateId;

            m_aMandateDatePickerComp.Date = aPayee.MandateDateOfSignature.ToDateTime();

            // A payee without a Parent (the same case in which OnFormAddObject adds it to
            // Model.Payees) shows the mandate help and hides the revocation date. Otherwise the
            // revocation date is shown and cannot be earlier than the signature date.
            if (aPayee.Parent == null)
                {
                m_aMandateHelp.Visible           = true;
                m_aMandateRevocationDate.Visible = false;
                }
            else
                {
                m_aMandateHelp.Visible = false;
                m_aMandateRevocationDate.Visible = true;
                m_aMandateRevocationDate.SetDateRange(aPayee.MandateDateOfSignature.ToDateTime(), DateTime.MaxValue);
                m_aMandateRevocationDate.Date = aPayee.MandateDateOfRevocation.ToDateTime();
                }

            if (m_aCategoryComp != null)
                m_aCategoryComp.Text = aPayee.UserCategory;
            }

        protected override void OnFormReadOut(Object aObject)
        {
            Payee aPayee = ((Payee)aObject);
            // All assignments are made between BeginUpdate and EndUpdate.
            aPayee.BeginUpdate();

            // The type is set to Payer whatever it was before.
            aPayee.PayeeType   = PayeeTypes.Payer;
            aPayee.Name        = m_aNameTextComp.Text;
            aPayee.CustomerNumber = m_aCustomerNumberTextComp.Text;
            aPayee.NameSupplemental = m_aNotesTextComp.Text;
            aPayee.EMail       = m_aEMailTextComp.Text;
            aPayee.Address     = Model.Trim(m_aAddressTextComp.Text);

            aPayee.LocalInstrumentCode = (string)m_aLocalInstrumentSelector.SelectedObject;
            // Uses the same Capture normalization as OnFormValidate, so the stored IBAN and BIC
            // are the values that were checked.
            aPayee.IBAN                = SepaIBAN.Capture(m_aIbanComp.Text);
            aPayee.BIC                 = SepaBIC.Capture(m_aBicTextComp.Text);
            aPayee.MandateId           = Model.Squeeze(m_aMandateIdTextComp.Text);
            aPayee.MandateDateOfSignature = new SwiftDate(m_aMandateDatePickerComp.Date);
            // The revocation date is written only while its field is visible, so a payee without a
            // Parent keeps its existing revocation value.
            if (m_aMandateRevocationDate.Visible)
                {
                aPayee.MandateDateOfRevocation = new SwiftDate(m_aMandateRevocationDate.Date);
                }

            if (m_aCategoryComp != null)
                aPayee.UserCategory = m_aCategoryComp.Text;

            aPayee.EndUpdate();
            }

        protected override string OnFormValidate(object aObject)
        {
            // The checks are nested, so only the first failure is reported: IBAN, then BIC, then
            // mandate ID charset, then mandate ID uniqueness. A null return means the input
            // passed.
            string aErrorMessage = null;

            string aIban = SepaIBAN.Capture(m_aIbanComp.Text);
            if (SepaIBAN.IsValid(aIban) == false)
                {
                aErrorMessage = Txt.Get("PayerPanel_InvalidIBAN");
                }
            else
                {
                string aBic = SepaBIC.Capture(m_aBicTextComp.Text);
                // An empty BIC is allowed when Capture yields null; only a non-null BIC must pass
                // SepaBIC.IsValid.
                if ((aBic != null) && (SepaBIC.IsValid(aBic) == false))
                    {
                    aErrorMessage = Txt.Get("PayerPanel_InvalidBIC");
                    }
                else
                    {
                    string aMandateId = Model.Squeeze(m_aMandateIdTextComp.Text);

                    if ((aMandateId != null) && (SepaUtil.CheckCharset(aMandateId) == false))
                        {
                        aErrorMessage = Txt.Get("PayerPanel_InvalidMandateID");
                        }
                    else
                        {
                        // Another payer that already has this mandate ID is an error; the edited
                        // object itself is excluded by the reference comparison.
                        Payee aPayee = Model.Payees.SearchPayer(aMandateId, true);
                        if ((aPayee != null) && (aPayee != aObject))
                            aErrorMessage = Txt.Get("PayerPanel_DuplicateMandateID");
                        }
                    }
                }

            return aErrorMessage;
            }

        protected override void OnFormAddObject(Object aObject)
        {
            // Anything that is not a Payee is ignored.
            Payee aPayee = aObject as Payee;
            if (aPayee == null)
                return;

            // Only a payee without a Parent is added to the model's payee list.
            if (aPayee.Parent == null)
                Model.Payees.Add(aPayee);
            }

        //--------------------------------------------------------------------------------------------------------------
        // events

        void IbanComp_TextChanged(object sender, EventArgs e)
        {
            // Skips the bank lookup while the form is being filled in, so loading a payee's IBAN
            // does not start a lookup before its stored BIC is set.
            if (FormFillingIn == true)
                return;

            // If no bank info is found for the IBAN, the ?. makes the BIC field null, so typing an
            // unknown IBAN clears a previously entered BIC.
            SepaBankInfo aSepaBankInfo = GetBankInfo(m_aIbanComp.Text);
            if (m_aBicTextComp != null)
                m_aBicTextComp.Text = aSepaBankInfo?.BIC.BIC;
            }

        void IbanComp_IbanHelperSelection(object sender, IbanHelperEventArgs e)
        {
            IbanHelperObject aIbanHelperObject = e.IbanHelperObject;
            if (aIbanHelperObject != null)
                {
                if (m_aBicTextComp != null)
                    m_aBicTextComp.Text = aIbanHelperObject.BIC;
                }
            }

        //--------------------------------------------------------------------------------------------------------------
        // menu

        void PaymtMenuToolbarComponent_Click(object sender, EventArgs e)
        {
            // The form object must implement IPaymtTemplate, because this cast has no check. The
            // menu is built from the creator's payments and this payee, then shown at the toolbar
            // button.
            IPaymtTemplate aPaymtTemplate = (IPaymtTemplate)FormObject;

            PaymtMenu aPaymtMenu = PaymtMenu.CreateContextNewMenu(m_aCreatorPayments, aPaymtTemplate);
            ShowPaymtMenu(m_aPaymtMenuToolbarComponent, aPaymtMenu);
        }
    }

    //==================================================================================================================
    }
