/*
 * Derives a German IBAN, BIC and bank name from a bank code and account number typed by the user.
 * OnFormFillIn copies the two inputs from an IbanHelperObject, and outside fill-in each edit of
 * either input reruns _UpdateIban. OnFormReadOut writes the inputs and the derived values back
 * into the object. The IBAN and BIC fields are disabled and the bank name is a static line; within
 * this class only _UpdateIban sets them. A bank search opened from the bank code's arrow accessory
 * fills in the bank code, which triggers the same update.
 */
using System;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Sepa;

namespace Galvira.BankingForms {
    //=======================================================================
    public class IbanHelperPanel : BankingPanelImpl {
        private FormTextComponent m_aBankCodeTextComp;
        private FormTextComponent m_aAcctNoTextComp;
        private FormTextComponent m_aIbanTextComp;
        private FormTextComponent m_aBicTextComp;
        private FormStaticComponent m_aBankNameStaticComp;
        //===================================================================
        public IbanHelperPanel( Model aModel ) :
            base( aModel ) {
        }

        //===================================================================
        protected override void OnFormCreate() {
            //------------------------------------
            // Header and footer
            //------------------------------------
            FormTitle = Txt.Get( "IbanHelperPanel_FormTitle" );
            //------------------------------------
            // Bank Code text
            //------------------------------------
            m_aBankCodeTextComp = AddTextComponent( Txt.Get( "IbanHelperPanel_BankCodeLabel" ), FormTextInputMode.NumberText, FormAccessory.Arrow );
            m_aBankCodeTextComp.TextChanged += BankCodeTextCtrl_TextChanged;
            m_aBankCodeTextComp.AccessoryClick += BankCodeTextComp_AccessoryClick;
            //------------------------------------
            // AcctNo text
            //------------------------------------
            m_aAcctNoTextComp = AddTextComponent( Txt.Get( "IbanHelperPanel_AcctNoLabel" ), FormTextInputMode.NumberText, FormAccessory.None );
            m_aAcctNoTextComp.TextChanged += AcctNoTextCtrl_TextChanged;
            //------------------------------------
            // IBAN text
            //------------------------------------
            m_aIbanTextComp = AddTextComponent( Txt.Get( "IbanHelperPanel_IbanLabel" ), FormTextInputMode.DefaultText, FormAccessory.None );
            // Disabled because the IBAN is computed from bank code and account number; the BIC
            // field below is handled the same way.
            m_aIbanTextComp.Enabled = false;
            //------------------------------------
            // BIC text
            //------------------------------------
            m_aBicTextComp = AddTextComponent( Txt.Get( "IbanHelperPanel_BicLabel" ), FormTextInputMode.DefaultText, FormAccessory.None );
            m_aBicTextComp.Enabled = false;
            //------------------------------------
            // Bank Name static
            //------------------------------------
            m_aBankNameStaticComp = AddStaticComponent( String.Empty, null );
        }

        //===================================================================
        protected override void OnFormFillIn( Object aObject ) {
            IbanHelperObject aIbanHelperObject = (IbanHelperObject)aObject;
            // A null object is accepted and simply clears both inputs.
            m_aBankCodeTextComp.Text = (aIbanHelperObject != null) ? aIbanHelperObject.BankCode : null;
            m_aAcctNoTextComp.Text = (aIbanHelperObject != null) ? aIbanHelperObject.AcctNo : null;
            // The text-changed handlers skip work while the form is filling in, so the derived
            // fields are computed here after both inputs are set.
            _UpdateIban();
        }

        //===================================================================
        protected override void OnFormReadOut( Object aObject ) {
            IbanHelperObject aIbanHelperObject = (IbanHelperObject)aObject;
            aIbanHelperObject.AcctNo = Model.Squeeze( m_aAcctNoTextComp.Text );
            aIbanHelperObject.BankCode = Model.Squeeze( m_aBankCodeTextComp.Text );
            // Derived values are read back from the display fields, so the object gets the shown
            // IBAN and BIC run through their Capture methods and the bank name as displayed.
            aIbanHelperObject.IBAN = SepaIBAN.Capture( m_aIbanTextComp.Text );
            aIbanHelperObject.BIC = SepaBIC.Capture( m_aBicTextComp.Text );
            aIbanHelperObject.BankName = m_aBankNameStaticComp.Text;
        }

        //===================================================================
        private void AcctNoTextCtrl_TextChanged( object sender, EventArgs e ) {
            if( !FormFillingIn ) {
                _UpdateIban();
            }
        }

        //===================================================================
        private void BankCodeTextCtrl_TextChanged( object sender, EventArgs e ) {
            if( !FormFillingIn ) {
                _UpdateIban();
            }
        }

        //===================================================================
        private void BankCodeTextComp_AccessoryClick( object sender, System.EventArgs e ) {
            BankSearchObject aBankSearchObject = new BankSearchObject();
            // Only a non-null bank info changes the bank code. Setting the text fires
            // BankCodeTextCtrl_TextChanged, which recomputes the IBAN.
            aBankSearchObject.BankInfoChanged += (a,h) => {
                if( aBankSearchObject.BankInfo != null ) {
                    m_aBankCodeTextComp.Text = aBankSearchObject.BankInfo.BankCode;
                }
            };
            // The search panel is opened in BankSearchMode.BLZ and shown modally with
            // aBankSearchObject as its data.
            BankSearchPanel aBankSearchPanel = new BankSearchPanel( this.Model, BankSearchMode.BLZ );
            base.ShowForm( aBankSearchPanel, aBankSearchObject, FormMode.Modal );
        }
        //===================================================================
        private void _UpdateIban() {
            // Both inputs go through Model.Squeeze before validation, and the same squeezed values
            // feed the IBAN lookup.
            String sBankCode = Model.Squeeze( m_aBankCodeTextComp.Text );
            String sAcctNo = Model.Squeeze( m_aAcctNoTextComp.Text );
            // Results appear only for a valid German account number together with a valid German
            // bank code. Anything else, including a half-typed entry, clears IBAN, BIC, icon and
            // bank name so no stale values remain.
            if( Model.IsValidGermanAcctNo( sAcctNo ) && Model.IsValidGermanBankCode( sBankCode ) ) {
                String sIBAN;
                String sBIC;
                Model.DetermineIBAN( "DE", sBankCode, sAcctNo, out sIBAN, out sBIC );
                // An empty IBAN from DetermineIBAN is shown as is; a non-empty one is reformatted
                // through SepaIBAN before display.
                if( !String.IsNullOrEmpty( sIBAN ) ) {
                    SepaIBAN aIBAN = new SepaIBAN( sIBAN );
                    sIBAN = aIBAN.Format();
                }
                m_aIbanTextComp.Text = sIBAN;
                m_aBicTextComp.Text = sBIC;
                // A bank-specific icon is used when one exists for the code; otherwise the generic
                // bank account icon is used.
                String sIconName = AcctIcon.GetBankIconName( "DE", sBankCode ) ?? AcctIcon.GetAcctTypeIconName( AcctTypes.Bank );
                m_aBankNameStaticComp.IconName = ICONNAME_ACCTICONPREFIX + sIconName;
                m_aBankNameStaticComp.Text = Model.BankInfoService.FindBankName( "DE", sBankCode );
            } else {
                m_aIbanTextComp.Text = null;
                m_aBicTextComp.Text = null;
                m_aBankNameStaticComp.IconName = null;
                m_aBankNameStaticComp.Text = null;
            }
        }
    }
}
