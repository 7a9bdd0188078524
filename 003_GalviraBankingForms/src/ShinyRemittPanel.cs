/*
 * Builds the entry form for a single remittance order (OrderShinyRemitt): the ordering account,
 * payee name and IBAN, a euro amount, and a purpose text. OnFormFillIn copies an order into the
 * components, OnFormValidate checks them in a fixed order against a PaymtLimits object, and
 * OnFormReadOut writes them back. _UpdatePaymtLimits rebuilds m_aLimits when the account or IBAN
 * changes or a payee is picked, and both validation and purpose formatting do nothing while it is
 * null. Picking a saved payee fills the fields between FormBeginFillingIn and FormEndFillingIn.
 * For internal payees it also reuses the amount of the latest transfer between the two accounts.
 */
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Sepa;
using Galvira.Swift;
using System;
using System.Linq;

namespace Galvira.BankingForms
{
    //========================================================================================
    /// <summary>
    /// Panel auf der ShinyRemitts eingegeben werden.
    /// </summary>
    public class ShinyRemittPanel : BankingPanelImpl
    {
        //----------------------------------------------------------------------------
        public ShinyRemittPanel(Model aModel, Payee aInitialPayee = null)
            : base(aModel)
        {
            // Used once by OnFormFillIn and then cleared, so a later fill-in does not select it
            // again.
            m_aInitialPayee = aInitialPayee;

            // The accounts offered for selection are fixed when the panel is constructed.
            m_vOrderAccts = OrderShinyRemitt.GetOrderAccts(aModel.Accts);
        }


        #region Overrides

        //----------------------------------------------------------------------------
        protected override void OnFormCreate()
        {
            FormTitle = Txt.Get("ShinyRemittPanel_Title");

            AddHeader(Txt.Get("ShinyRemittPanel_PayerHeader"));
            {
                m_aAcctSelectorComp = AddAcctSelectorComponent(null);
                m_aAcctSelectorComp.Accts = m_vOrderAccts;
                m_aAcctSelectorComp.Mandatory = true;
                m_aAcctSelectorComp.SelectedAcctChanged += AcctSelectorComp_SelectedAcctChanged;
                m_aAcctSelectorComp.Name = Txt.Get("ShinyRemittPanel_PayerAccount");
            }

            AddHeader(Txt.Get("ShinyRemittPanel_PayeeHeader"));
            {
                m_aPayeeComp = AddPayeeComponent(null);
                m_aPayeeComp.Payees = Model.Payees;
                m_aPayeeComp.PayeeTypes = PayeeTypes.All;
                m_aPayeeComp.Mandatory = true;
                m_aPayeeComp.MaxLength = 70;
                m_aPayeeComp.PayeeSelected += PayeeComp_PayeeSelected;

                m_aIbanComp = AddIbanComponent(Txt.Get("ShinyRemittPanel_IbanLabel"));
                m_aIbanComp.Mandatory = true;
                m_aIbanComp.OnlySEPA = true;
                // Every IBAN edit rebuilds the limits, because the destination account can change
                // which order type's limits apply.
                m_aIbanComp.TextChanged += IbanComp_TextChanged;
            }

            AddHeader(Txt.Get("ShinyRemittPanel_AmountHeader"));
            {
                m_aCalcPadComp = AddCalcPadComponent(Txt.Get("ShinyRemittPanel_OrderAmount"));
                m_aCalcPadComp.Mandatory = true;
                m_aCalcPadComp.NonZero = true;
                m_aCalcPadComp.Big = true;
                // Two decimals here match the 2 passed to ValidateAmount in OnFormValidate, so the
                // two must change together.
                m_aCalcPadComp.Decimals = 2;
                m_aCalcPadComp.CurrencySymbol = "€";
            }


            AddHeader(Txt.Get("ShinyRemittPanel_PaymtPurposeSubHeader"));
            {
                m_aPurposeTextComp = AddTextComponent(Txt.Get("ShinyRemittPanel_PurposeLabel"), FormTextInputMode.Alphabet);
                m_aPurposeTextComp.MaxLength = 140;
                // The purpose is reformatted when the field loses focus, not on each keystroke.
                m_aPurposeTextComp.LostFocus += Purpose_LostFocus;
            }

            SetDefaultComponent(m_aPayeeComp);
        }

        //----------------------------------------------------------------------------
        protected override void OnFormFillIn(object aObject)
        {
            OrderShinyRemitt aShinyRemitt = (OrderShinyRemitt)aObject;

            // The account stored in the order is passed as a preference; ChooseDefaultOrderAcct
            // decides the account actually selected.
            Acct aAcct = Model.Accts.ChooseDefaultOrderAcct(OutboxOrderType.SepaSingRemitt, aShinyRemitt.OrderingCustAcct);
            m_aAcctSelectorComp.SelectedAcct = aAcct;

            m_aPayeeComp.Text = aShinyRemitt.PayeeName;
            m_aIbanComp.Text = aShinyRemitt.PayeeIBAN.IBAN;
            m_aCalcPadComp.Amount = aShinyRemitt.Amount;
            m_aPurposeTextComp.Text = aShinyRemitt.Purpose;

            if (m_aInitialPayee != null)
            {
                // A payee handed to the constructor overrides the payee, IBAN, amount and purpose
                // just loaded from the order.
                m_aPayeeComp.SelectPayee(m_aInitialPayee);
                m_aInitialPayee = null;
            }

            // Called here because AcctSelectorComp_SelectedAcctChanged skips its updates while
            // FormFillingIn, so balance and limits would otherwise stay unset after loading.
            _SetBalanceText();

            _UpdatePaymtLimits();
        }

        //----------------------------------------------------------------------------
        protected override string OnFormValidate(object aObject)
        {
            string sErrorText = null;

            // While m_aLimits is null no check runs and null, meaning no error, is returned.
            if (m_aLimits != null)
            {
                // Zahlungsempfänger
                bool bValid = m_aLimits.ValidatePayeeName(m_aPayeeComp.Text, m_aPayeeComp.Mandatory);
                // The checks run in the order payee, IBAN, amount, purpose. Each runs only if all
                // earlier ones passed, so only the first failure's ErrorText is returned.
                if (!bValid)
                {
                    sErrorText = m_aLimits.ErrorText;
                }

                // IBAN des Zahlungsempfängers.
                if (bValid)
                {
                    bValid = m_aLimits.ValidateIBAN(m_aIbanComp.Text, m_aIbanComp.Mandatory);
                    if (!bValid)
                    {
                        sErrorText = m_aLimits.ErrorText;
                    }
                }

                // Betrag
                if (bValid)
                {
                    decimal nAmount = m_aCalcPadComp.Amount;
                    bValid = m_aLimits.ValidateAmount(nAmount, 2);
                    if (!bValid)
                    {
                        sErrorText = m_aLimits.ErrorText;
                    }
                }

                // Verwendungszweck
                if (bValid)
                {
                    bValid = m_aLimits.ValidatePurpose(m_aPurposeTextComp.Text);
                    if (!bValid)
                    {
                        sErrorText = m_aLimits.ErrorText;
                    }
                }
            }

            return sErrorText;
        }

        //----------------------------------------------------------------------------
        protected override void OnFormReadOut(object aObject)
        {
            OrderShinyRemitt aShinyRemitt = (OrderShinyRemitt)aObject;

            aShinyRemitt.OrderingCustAcct = m_aAcctSelectorComp.SelectedAcct;
            aShinyRemitt.Amount = m_aCalcPadComp.Amount;
            aShinyRemitt.PayeeName = m_aPayeeComp.Text;
            // A new SepaIBAN is built from the raw field text on each read-out.
            aShinyRemitt.PayeeIBAN = new SepaIBAN(m_aIbanComp.Text);
            aShinyRemitt.Purpose = m_aPurposeTextComp.Text;
        }
        #endregion


        #region Event Handlers

        //----------------------------------------------------------------------------
        private void AcctSelectorComp_SelectedAcctChanged(object sender, EventArgs e)
        {
            // Ignored during fill-in; OnFormFillIn sets balance and limits itself once all fields
            // are loaded.
            if (!FormFillingIn)
            {
                _SetBalanceText();

                _UpdatePaymtLimits();
            }
        }

        //----------------------------------------------------------------------------
        private void PayeeComp_PayeeSelected(object sender, PayeeEventArgs e)
        {
            Payee aPayee = e.Payee;
            // Events without a payee leave the fields unchanged.
            if (aPayee != null)
            {
                _SelectPayee(aPayee);
            }
        }

        //----------------------------------------------------------------------------
        private void IbanComp_TextChanged(object sender, EventArgs e)
        {
            _UpdatePaymtLimits();
        }

        //----------------------------------------------------------------------------
        private void Purpose_LostFocus(object sender, EventArgs e)
        {
            if (m_aLimits != null)
            {
                // The field text is replaced by the formatted SwiftTextLines string; without
                // limits it is left as typed.
                SwiftTextLines aPurpose = m_aLimits.FormatPurpose(m_aPurposeTextComp.Text);
                m_aPurposeTextComp.Text = aPurpose.ToString();
            }
        }
        #endregion


        #region Utility functions

        //----------------------------------------------------------------------------
        private void _SetBalanceText()
        {
            Acct aAcct = m_aAcctSelectorComp.SelectedAcct;
            if (aAcct != null)
            {
                // The balance shows AvailableBalance formatted with the account's own currency
                // code.
                m_aCalcPadComp.Balance = Txt.Get("ShinyRemittPanel_Balance") + " " + ModelAmount.FormatCurrency(aAcct.AvailableBalance(), aAcct.CurrencyCode);
            }
            else
            {
                // With no account selected the balance text is cleared.
                m_aCalcPadComp.Balance = null;
            }
        }

        //----------------------------------------------------------------------------
        private void _UpdatePaymtLimits()
        {
            Acct aAcct = m_aAcctSelectorComp.SelectedAcct;
            if (aAcct == null)
            {
                // Without an account the previous m_aLimits is kept as it was.
                return;
            }

            Acct aDestAcct = null;
            string sDestIBAN = m_aIbanComp.Text;
            // The destination is looked up among bank and cash accounts only when the text is a
            // valid IBAN.
            if (SepaIBAN.IsValid(sDestIBAN))
            {
                aDestAcct = Model.Accts.FindAcct(sDestIBAN, null, null, AcctTypes.Bank | AcctTypes.Cash);
            }

            // Three outcomes. If the account supports single remittances, their limits apply.
            // Otherwise, with a known destination, the limits of the order type GetRealOrderType
            // derives for the pair apply, or single remittance when it returns None. Otherwise
            // limits are built without an account.
            if (aAcct.SupportsOrder(OutboxOrderType.SepaSingRemitt))
            {
                m_aLimits = new PaymtLimits(aAcct, OutboxOrderType.SepaSingRemitt);
            }
            else
            {
                // Handelt es sich beim Zielkonto ggf. um ein Abrechnungskonto einer Wertpapierabrechnung, dann ist nicht 
                // die Limitation einer S-Überweisung anzuwenden, sondern die des jeweiligen Abrechnungsauftragtypen.
                if (aDestAcct != null)
                {
                    OutboxOrderType eReclassOrderType = OrderReclass.GetRealOrderType(m_aAcctSelectorComp.SelectedAcct, aDestAcct);
                    if (eReclassOrderType == OutboxOrderType.None)
                    {
                        m_aLimits = new PaymtLimits(aAcct, OutboxOrderType.SepaSingRemitt);
                    }
                    else
                    {
                        m_aLimits = new PaymtLimits(aAcct, eReclassOrderType);
                    }
                }
                else
                {
                    // No known destination: single-remittance limits with a null account.
                    m_aLimits = new PaymtLimits(null, OutboxOrderType.SepaSingRemitt);
                }
            }
        }

         //----------------------------------------------------------------------------
        private void _SelectPayee(Payee aPayee)
        {
            // Marks the updates below as fill-in, so AcctSelectorComp_SelectedAcctChanged skips
            // its work; IbanComp_TextChanged does not check FormFillingIn.
            FormBeginFillingIn();

            m_aPayeeComp.Text = aPayee.Name;
            m_aIbanComp.Text = aPayee.IBAN;

            // Betrag kopieren.
            m_aCalcPadComp.Amount = aPayee.Amount;

            // Verwendungszweck
            m_aPurposeTextComp.Text = Util.ReplacePlaceholders(Model.Trim(aPayee.CustomerNumber + " " + aPayee.PurposeText));

            // For internal payees, the payee's stored amount is replaced by the amount of the
            // latest transfer from the selected account to the account holding the payee's IBAN,
            // if one is found.
            if (aPayee.PayeeType == PayeeTypes.Internal)
            {
                Acct aSrcAcct = m_aAcctSelectorComp.SelectedAcct;
                Acct aDestAcct = null;
                if (!String.IsNullOrEmpty(m_aIbanComp.Text))
                {
                    aDestAcct = Model.Accts.FindAcct(m_aIbanComp.Text, null, null, AcctTypes.Bank | AcctTypes.Cash);
                }

                AcctStmtEntry aLatestEntry = _FindMostRecentReclass(aSrcAcct, aDestAcct);
                if (aLatestEntry != null)
                {
                    m_aCalcPadComp.Amount = aLatestEntry.Amount;
                }
            }

            // Cursor setzen.
            if (String.IsNullOrEmpty(m_aIbanComp.Text))
            {
                // Focus moves to the IBAN field if it is empty, otherwise to the purpose field if
                // an amount is set; otherwise focus is left unchanged.
                m_aIbanComp.Select();
            }
            else if (m_aCalcPadComp.Amount != 0)
            {
                m_aPurposeTextComp.Select();
            }

            FormEndFillingIn();

            // Runs after FormEndFillingIn so the limits reflect the newly set IBAN.
            _UpdatePaymtLimits();
        }

        //----------------------------------------------------------------------------
        private AcctStmtEntry _FindMostRecentReclass(Acct aSourceAcct, Acct aDestAcct)
        {
            AcctStmtEntry aLatestEntry = null;

            AcctStmt aSourceStmt = aSourceAcct?.Stmt;
            AcctStmt aDestStmt = aDestAcct?.Stmt;

            if (aSourceStmt != null && aDestStmt != null)
            {
                // Walks the destination statement from its last entry backwards. It takes the
                // first non-debit cross entry whose counterpart OID is found in the source
                // statement; with entries [A, B, C], C is checked first.
                for (int idx = aDestStmt.Count - 1; idx >= 0; idx--)
                {
                    AcctStmtEntry aCrossEntry = aDestStmt[idx];
                    if (aCrossEntry.CrossEntry && !aCrossEntry.Debit)
                    {
                        aLatestEntry = ((AcctStmtEntry)aSourceStmt.FindObject(aCrossEntry.CrossEntryOID));
                        if (aLatestEntry != null)
                        {
                            break;
                        }
                    }
                }
            }
            // Null when either account or statement is missing or no matching counterpart exists.
            return aLatestEntry;
        }


        #endregion


        #region Private Variables

        Acct[] m_vOrderAccts;
        Payee m_aInitialPayee;
        /// <summary>
        /// Null until _UpdatePaymtLimits first runs with a selected account.
        /// </summary>
        PaymtLimits m_aLimits;

        AcctSelectorComponent m_aAcctSelectorComp;
        PayeeComponent m_aPayeeComp;
        IbanComponent m_aIbanComp;
        FormCalcPadComponent m_aCalcPadComp;
        FormTextComponent m_aPurposeTextComp;
        #endregion
    }
}
