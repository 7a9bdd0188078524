/*
 * IbanHelperObject carries an account number and bank code plus the IBAN, BIC and bank name
 * derived from them; its constructors take either an IBAN or an account number with a bank code.
 * IbanHelperPanel lets the user edit the account number and bank code and recomputes the read-only
 * IBAN, BIC and bank name on every text change through the model, using country code "DE".
 * Read-out copies all five fields back into the helper object.
 */
using System;

using Galvira.AppBase;
using Galvira.Forms;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.FinModel;
using Galvira.Util;
using Galvira.Crypto;

namespace Galvira.Banking
{
    public class IbanHelperObject
    {
        public string AcctNo;
        public string BankCode;

        // Extra fields easy to provide and quite useful.
        public string IBAN;
        public string BIC;
        public string BankName;

        public IbanHelperObject()
        { }

        public IbanHelperObject(string sIBAN)
        {
            // The captured IBAN is stored whether or not it turns out valid.
            sIBAN = SepaIBAN.Capture(sIBAN);
            this.IBAN = sIBAN;

            // Only a valid IBAN with country code "DE" is split into account number and bank code;
            // any other IBAN leaves both null.
            if (SepaIBAN.IsValid(sIBAN) && (SepaIBAN.GetCountryCode(sIBAN) == "DE"))
            {
                this.AcctNo = SepaGermanIBAN.GetAcctNo(sIBAN);
                this.BankCode = SepaGermanIBAN.GetBankCode(sIBAN);
            }
        }

        public IbanHelperObject(string sAcctNo, string sBankCode)
        {
            this.AcctNo = sAcctNo;
            this.BankCode = sBankCode;
        }

    }


    public class IbanHelperPanel : FormPanelImpl
    {
        private Model m_aModel;
        
        private FormTextComponent m_aAcctNoTextComp;
        private FormTextComponent m_aBankCodeTextComp;
        private FormTextComponent m_aIbanTextComp;
        private FormTextComponent m_aBicTextComp;
        private FormTextComponent m_aBankNameTextComp;

        public IbanHelperPanel(Model aModel)
        {
            m_aModel = aModel;
        }

        protected override void OnFormCreate()
        {
            // Both editable fields recompute the derived fields through their TextChanged
            // handlers.
            m_aAcctNoTextComp = AddTextComponent(Txt.Get("IbanHelperPanel_AcctNoLabel"), FormTextInputMode.Digits,
                FormAccessory.None);
            m_aAcctNoTextComp.TextChanged += AcctNoTextCtrl_TextChanged;

            m_aBankCodeTextComp = AddTextComponent(Txt.Get("IbanHelperPanel_BankCodeLabel"), FormTextInputMode.Digits,
                FormAccessory.None);
            m_aBankCodeTextComp.TextChanged += BankCodeTextCtrl_TextChanged;

            m_aIbanTextComp = AddTextComponent(Txt.Get("IbanHelperPanel_IbanLabel"), FormTextInputMode.Text,
                FormAccessory.None);
            // IBAN, BIC and bank name are outputs only, so their components are disabled.
            m_aIbanTextComp.Enabled = false;

            m_aBicTextComp = AddTextComponent(Txt.Get("IbanHelperPanel_BicLabel"), FormTextInputMode.Text,
                FormAccessory.None);
            m_aBicTextComp.Enabled = false;

            // Has no label; it shows the bank name found for the bank code.
            m_aBankNameTextComp = AddTextComponent(null, FormTextInputMode.Text,
                FormAccessory.None);
            m_aBankNameTextComp.Enabled = false;
        }




        protected override void OnFormFillIn(object aObject)
        {
            IbanHelperObject aHelper = (IbanHelperObject)aObject;

            m_aAcctNoTextComp.Text = aHelper.AcctNo;
            m_aBankCodeTextComp.Text = aHelper.BankCode;

            // Derived fields are computed right after filling, so they match the loaded numbers at
            // once.
            _UpdateIban();
        }

        protected override void OnFormReadOut(object aObject)
        {
            IbanHelperObject aHelper = (IbanHelperObject)aObject;

            aHelper.AcctNo = m_aAcctNoTextComp.Text;
            aHelper.BankCode = m_aBankCodeTextComp.Text;
            // Copies the computed outputs as currently displayed, along with the two inputs.
            aHelper.IBAN = m_aIbanTextComp.Text;
            aHelper.BIC = m_aBicTextComp.Text;
            aHelper.BankName = m_aBankNameTextComp.Text;
        }



       
        private void AcctNoTextCtrl_TextChanged(object sender, EventArgs e)
        {
            _UpdateIban();
        }

        private void BankCodeTextCtrl_TextChanged(object sender, EventArgs e)
        {
            _UpdateIban();
        }

        private void _UpdateIban()
        {
            // Both inputs pass through Model.Squeeze before the lookup.
            string sAcctNo = Model.Squeeze(m_aAcctNoTextComp.Text);
            string sBankCode = Model.Squeeze(m_aBankCodeTextComp.Text);

            string sIBAN;
            string sBIC;
            // The country is fixed to "DE"; the model returns the IBAN and BIC through the out
            // parameters.
            m_aModel.DetermineIBAN("DE", sBankCode, sAcctNo, out sIBAN, out sBIC);

            m_aIbanTextComp.Text = sIBAN;
            m_aBicTextComp.Text = sBIC;
            // The bank name is looked up by the squeezed bank code.
            m_aBankNameTextComp.Text = m_aModel.FindBankName(sBankCode, false);
        }
    }
}
