/*
 * Collects a euro transfer order (source account, amount, payee name, IBAN and purpose) on a form
 * panel and moves it to and from an OrderShinyRemitt object. OnFormCreate builds and wires the
 * components, OnFormFillIn copies the order in, OnFormValidate checks the entries and
 * OnFormReadOut writes them back. The PaymtLimits held in m_aLimits is shared state: it is rebuilt
 * after fill-in and whenever the account, the IBAN text or the chosen payee changes, and both
 * validation and purpose formatting use it. The account-changed handler skips work while the form
 * is filling in, so fill-in and payee selection refresh the balance and limits themselves.
 */
using System;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.AppBase;

namespace Galvira.BankingForms {
    //=======================================================================
    public class BRIRODORShinyRemittPanel : BankingPanelImpl {
        //===================================================================
        private Payee m_aInitialPayee;
        /// <summary>
        /// Rules used for validation and purpose formatting. It stays null until _UpdatePaymtLimits
        /// runs with an account selected. While it is null, OnFormValidate reports no error and
        /// Purpose_LostFocus leaves the text as typed.
        /// </summary>
        private PaymtLimits m_aLimits;
        /// <summary>
        /// Accounts offered in the selector, taken once from the model in the constructor and not
        /// refreshed later.
        /// </summary>
        private Acct[] m_vOrderAccts;
        private AcctSelectorComponent m_aAcctSelectorComp;
        private PayeeComponent m_aPayeeComp;
        private IbanComponent m_aIbanComp;
        private FormCalcPadComponent m_aCalcPadComp;
        private FormTextComponent m_aPurposeTextComp;
        private FormButtonComponent m_aSubmitButton;

        //===================================================================
        public BRIRODORShinyRemittPanel( Model aModel, Payee aInitialPayee = null ) : base( aModel ) {
            // Applied by the first OnFormFillIn only and then cleared there.
            m_aInitialPayee = aInitialPayee;
            m_vOrderAccts = OrderShinyRemitt.GetOrderAccts( aModel.Accts );
        }
        
        //===================================================================
        protected override void OnFormCreate() {
            FormTitle = Txt.Get( "BRIRODORShinyRemittPanel_Title" );
            m_aAcctSelectorComp = AddAcctSelectorComponent(null);
            m_aAcctSelectorComp.Accts = m_vOrderAccts;
            m_aAcctSelectorComp.Mandatory = true;
            m_aAcctSelectorComp.SelectedAcctChanged += AcctSelectorComp_SelectedAcctChanged;
            m_aCalcPadComp = AddCalcPadComponent( Txt.Get( "BRIRODORShinyRemittPanel_Amount" ) );
            m_aCalcPadComp.Mandatory = true;
            m_aCalcPadComp.NonZero = true;
            m_aCalcPadComp.Big = true;
            m_aCalcPadComp.Decimals = 2;
            // The pad always shows a euro symbol, while the balance line uses the selected
            // account's own currency code.
            m_aCalcPadComp.CurrencySymbol = "€";
            m_aPayeeComp = AddPayeeComponent(Txt.Get("BRIRODORShinyRemittPanel_Payee"));
            m_aPayeeComp.Payees = Model.Payees;
            m_aPayeeComp.PayeeTypes = PayeeTypes.Payee;
            m_aPayeeComp.Mandatory = true;
            m_aPayeeComp.MaxLength = 70;
            m_aPayeeComp.PayeeSelected += PayeeComp_PayeeSelected;
            m_aPayeeComp.Hint = Txt.Get( "BRIRODORShinyRemittPanel_PayeeLabel" );
            m_aPayeeComp.NoPayeeAvatar = true;
            m_aIbanComp = AddIbanComponent(null);
            m_aIbanComp.Mandatory = true;
            // With OnlySEPA set, the IBAN component also rejects country codes that have no SEPA
            // spec and IBANs whose length differs from that spec.
            m_aIbanComp.OnlySEPA = true;
            // Every IBAN edit rebuilds the limits because the recipient lookup in
            // _UpdatePaymtLimits depends on this text.
            m_aIbanComp.TextChanged += IbanComp_TextChanged;
            m_aIbanComp.Hint = Txt.Get("BRIRODORShinyRemittPanel_IbanLabel");
            m_aPurposeTextComp = AddTextComponent( Txt.Get( "BRIRODORShinyRemittPanel_DetailsLabel" ), 
                FormTextInputMode.MultiLineText, FormAccessory.None );
            m_aPurposeTextComp.MaxLength = 140;
            m_aPurposeTextComp.LostFocus += Purpose_LostFocus;
            m_aPurposeTextComp.Hint = Txt.Get( "BRIRODORShinyRemittPanel_PurposeLabel" );
            m_aSubmitButton = AddButtonComponent(String.Empty, Txt.Get("BRIRODORShinyRemittPanel_Submit"));
            m_aSubmitButton.Kind = FormButtonKind.DefaultButton;
            // The button starts in step with FormAcceptable, and OnFormAcceptableChanged keeps it
            // that way afterwards.
            m_aSubmitButton.Enabled = FormAcceptable;
            m_aSubmitButton.Click += SubmitButton_Click;
            SetDefaultComponent( m_aPayeeComp );
        }

        //===================================================================
        protected override void OnFormFillIn( Object aObject ) {
            OrderShinyRemitt aOrder = (OrderShinyRemitt)aObject;
            // The model chooses the shown account for the SepaSingRemitt order type, using the
            // order's own account as input, so it need not equal aOrder.OrderingCustAcct.
            Acct aAcct = Model.Accts.ChooseDefaultOrderAcct( OutboxOrderType.SepaSingRemitt, aOrder.OrderingCustAcct );
            m_aAcctSelectorComp.SelectedAcct = aAcct;
            m_aPayeeComp.Text = aOrder.PayeeName;
            m_aIbanComp.Text = aOrder.PayeeIBAN.IBAN;
            m_aCalcPadComp.Amount = aOrder.Amount;
            m_aPurposeTextComp.Text = aOrder.Purpose;
            // The initial payee is applied after the order's fields so that its name, IBAN and
            // purpose replace them. It is then cleared so that a later fill-in keeps the order's
            // values.
            if( m_aInitialPayee != null ) {
                m_aPayeeComp.SelectPayee( m_aInitialPayee );
                m_aInitialPayee = null;
            }
            // The account-changed handler does nothing while filling in, so balance and limits are
            // refreshed here explicitly.
            _SetBalanceText();
            _UpdatePaymtLimits();
        }

        //===================================================================
        protected override String OnFormValidate( Object aObject ) {
            // Null means the form is acceptable. Checks run in the order name, IBAN, amount,
            // purpose and stop at the first failure, so an invalid IBAN together with a zero
            // amount yields only the IBAN error text.
            String sErrorText = null;
            if( m_aLimits != null ) {
                bool fValid = m_aLimits.ValidatePayeeName( m_aPayeeComp.Text, m_aPayeeComp.Mandatory );
                if( !fValid ) {
                    sErrorText = m_aLimits.ErrorText;
                } else {
                    fValid = m_aLimits.ValidateIBAN( m_aIbanComp.Text, m_aIbanComp.Mandatory );
                    if( !fValid ) {
                        sErrorText = m_aLimits.ErrorText;
                    } else {
                        decimal nAmount = m_aCalcPadComp.Amount;
                        fValid = m_aLimits.ValidateAmount( nAmount, 2 );
                        if( !fValid ) {
                            sErrorText = m_aLimits.ErrorText;
                        } else {
                            fValid = m_aLimits.ValidatePurpose( m_aPurposeTextComp.Text );
                            if( !fValid ) {
                                sErrorText = m_aLimits.ErrorText;
                            }
                        }
                    }
                }
            }
            return sErrorText;
        }
        
        //===================================================================
        protected override void OnFormAcceptableChanged( EventArgs e ) {
            m_aSubmitButton.Enabled = FormAcceptable;
            base.OnFormAcceptableChanged( e );
        }

        //===================================================================
        protected override void OnFormReadOut( Object aObject ) {
            OrderShinyRemitt aOrder = (OrderShinyRemitt)aObject;
            aOrder.OrderingCustAcct = m_aAcctSelectorComp.SelectedAcct;
            aOrder.Amount = m_aCalcPadComp.Amount;
            aOrder.PayeeName = m_aPayeeComp.Text;
            // The IBAN text is wrapped in a new SepaIBAN rather than stored as a plain string.
            aOrder.PayeeIBAN = new Sepa.SepaIBAN( m_aIbanComp.Text );
            aOrder.Purpose = m_aPurposeTextComp.Text;
        }
        
        //===================================================================
        private void SubmitButton_Click( object sender, EventArgs e ) {
            FormSubmit();
        }

        //===================================================================
        private void AcctSelectorComp_SelectedAcctChanged( object sender, EventArgs e ) {
            // Fill-in and _SelectPayee do their own refresh, so account changes made while filling
            // in are ignored here.
            if( !FormFillingIn ) {
                _SetBalanceText();
                _UpdatePaymtLimits();
            }
        }

        //===================================================================
        private void PayeeComp_PayeeSelected( Object sender, PayeeEventArgs e ) {
            Payee aPayee = e.Payee;
            if( aPayee != null ) {
                _SelectPayee( aPayee );
            }
        }

        //===================================================================
        private void IbanComp_TextChanged( object sender, EventArgs e ) {
            _UpdatePaymtLimits();
        }
        
        //===================================================================
        private void Purpose_LostFocus( Object sender, EventArgs e ) {
            if( m_aLimits != null ) {
                // The purpose is rewritten in the line layout that the current limits produce,
                // replacing what the user typed.
                Swift.SwiftTextLines aLines = m_aLimits.FormatPurpose( m_aPurposeTextComp.Text );
                m_aPurposeTextComp.Text = aLines.ToString();
            }
        }
        
        //===================================================================
        private void _SetBalanceText() {
            Acct aAcct = m_aAcctSelectorComp.SelectedAcct;
            if( aAcct != null ) {
                m_aCalcPadComp.Balance = Txt.Get( "BRIRODORShinyRemittPanel_Balance" ) + " " + 
                    ModelAmount.FormatCurrency( aAcct.AvailableBalance(), aAcct.CurrencyCode );
            } else {
                m_aCalcPadComp.Balance = null;
            }
        }

        //===================================================================
        private void _UpdatePaymtLimits() {
            Acct aAcct = m_aAcctSelectorComp.SelectedAcct;
            // Without a selected account the previous limits, possibly null, stay in place.
            if( aAcct == null ) {
                return;
            }
            Acct aRecipientAcct = null;
            // A recipient is searched only when an IBAN is entered, and only among the model's
            // bank accounts.
            if( !String.IsNullOrEmpty( m_aIbanComp.Text ) ) {
                aRecipientAcct = Model.Accts.FindAcct( m_aIbanComp.Text, null, null, AcctTypes.Bank );
            }
            // Picks the order type for the limits. If the source account supports SepaSingRemitt,
            // that type is used. Otherwise, if the IBAN belongs to a model account, OrderReclass
            // derives the type from source and recipient, falling back to SepaSingRemitt when it
            // returns None. Otherwise the limits use SepaSingRemitt without an account. For
            // example, a source lacking SepaSingRemitt combined with an IBAN not found in the
            // model lands in the last branch.
            if( aAcct.SupportsOrder( OutboxOrderType.SepaSingRemitt ) ) {
                m_aLimits = new PaymtLimits( aAcct, OutboxOrderType.SepaSingRemitt );
            } else if( aRecipientAcct != null ) {
                OutboxOrderType nOrderType = OrderReclass.GetRealOrderType( m_aAcctSelectorComp.SelectedAcct, aRecipientAcct );
                if( nOrderType == OutboxOrderType.None ) {
                    m_aLimits = new PaymtLimits( aAcct, OutboxOrderType.SepaSingRemitt );
                } else {
                    m_aLimits = new PaymtLimits( aAcct, nOrderType );
                }
            } else {
                m_aLimits = new PaymtLimits( null, OutboxOrderType.SepaSingRemitt );
            }
        }
        
        //===================================================================
        private void _SelectPayee( Payee aPayee ) {
            // The changes are wrapped in FormBeginFillingIn and FormEndFillingIn so that handlers
            // guarded by FormFillingIn ignore them. The limits are rebuilt afterwards so they
            // reflect the payee's IBAN.
            FormBeginFillingIn();
            m_aPayeeComp.Text = aPayee.Name;
            m_aIbanComp.Text = aPayee.IBAN;
            // Customer number and purpose text are joined by a space, passed through Model.Trim
            // and then through placeholder replacement.
            m_aPurposeTextComp.Text = Util.ReplacePlaceholders( Model.Trim( aPayee.CustomerNumber + " " + aPayee.PurposeText ) );
            // Focus moves to the IBAN when the payee has none, to the purpose when an amount is
            // already entered, and otherwise stays where it is.
            if( String.IsNullOrEmpty( m_aIbanComp.Text ) ) {
                m_aIbanComp.Select();
            } else if( m_aCalcPadComp.Amount != 0 ) {
                m_aPurposeTextComp.Select();
            }
            FormEndFillingIn();
            _UpdatePaymtLimits();
        }
    }
}
