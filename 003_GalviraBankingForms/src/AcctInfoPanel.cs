/*
 * Displays one account read-only and keeps it current. OnFormFillIn moves the PropertyChanged
 * subscription to the new account and calls _RefreshSelection, and that subscription reruns it on
 * every property change of the account. _RefreshSelection fills the selector, a SEPA QR code for
 * Giro accounts, and the card number, holder, IBAN and BIC fields, hiding any field whose value is
 * empty. Each field's accessory copies its raw value to the clipboard and reports success or
 * failure in an info dialog. Action buttons exist only when the OEM product is "VELRONOR"; their
 * handlers act on m_aSelectedAcct, and OnFormDestroy drops the subscription and references.
 */
using System;

using Galvira.AppBase;
using Galvira.FinBanks;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.BankingForms
{
    /// <summary>
    /// Shows the details of one account read-only, with per-field copy-to-clipboard accessories
    /// and, only for the "VELRONOR" product, a block of account action buttons.
    /// </summary>
    public class AcctInfoPanel : BankingPanelImpl
    {
        // ----------------------------------------------------------------
        // Constructor
        public AcctInfoPanel(Model aModel, Payments aParentPayments)
            : base(aModel)
        {
            // Kept for the replenish button, the only handler that calls through this reference.
            m_aParentPayments = aParentPayments;
        }

        // ----------------------------------------------------------------
        // Protected Functions

        protected override void OnFormCreate()
        {
            // Set the Page's Header
            this.FormTitle = Txt.Get("AcctInfoPanel_FormTitle");

            // Create components.
            m_AcctSelectorComponent = AddAcctSelectorComponent(null);
            // The selector only displays the filled-in account and is disabled so the user cannot
            // switch accounts here. Its Accts list is never set, so SelectedAcct accepts any
            // account that _RefreshSelection assigns.
            m_AcctSelectorComponent.Enabled = false;

            m_aQRImageComponent =
                AddQRImageComponent(FormAccessory.RWD);
            m_aQRImageComponent.Enabled = false;
            // "M" is the QR standard's medium error-correction level.
            m_aQRImageComponent.QRCodeErrorCorrectionLevel = "M";
            // Each copy accessory is enabled only while the form has a form object, and each text
            // handler checks the selected account again before copying.
            m_aQRImageComponent.AccessoryButtonEnabledWhen = FormComponentEnable.HaveFormObject;
            m_aQRImageComponent.AccessoryClick += new EventHandler(QRImageComponent_AccessoryClick);

            m_aCreditCardNoTextComponent = AddTextComponent(
                Txt.Get("AcctInfoPanel_CreditCardNoLabel"), FormTextInputMode.NoEdit, FormAccessory.RWD);
            m_aCreditCardNoTextComponent.Enabled = false;
            m_aCreditCardNoTextComponent.AccessoryButtonEnabledWhen = FormComponentEnable.HaveFormObject;
            m_aCreditCardNoTextComponent.AccessoryClick += new EventHandler(CreditCardNoTextComponent_AccessoryClick);

            m_aAcctHolderTextComponent = AddTextComponent(
                Txt.Get("AcctInfoPanel_AcctHolderLabel"), FormTextInputMode.NoEdit, FormAccessory.RWD);
            m_aAcctHolderTextComponent.Enabled = false;
            m_aAcctHolderTextComponent.AccessoryButtonEnabledWhen = FormComponentEnable.HaveFormObject;
            m_aAcctHolderTextComponent.AccessoryClick += new EventHandler(AcctHolderTextComponent_AccessoryClick);

            m_aIbanTextComponent = AddTextComponent(
                Txt.Get("AcctInfoPanel_IbanLabel"), FormTextInputMode.NoEdit, FormAccessory.RWD);
            m_aIbanTextComponent.Enabled = false;
            m_aIbanTextComponent.AccessoryButtonEnabledWhen = FormComponentEnable.HaveFormObject;
            m_aIbanTextComponent.AccessoryClick += new EventHandler(IbanTextComponent_AccessoryClick);

            m_aBicTextComponent = AddTextComponent(
                Txt.Get("AcctInfoPanel_BicLabel"), FormTextInputMode.NoEdit, FormAccessory.RWD);
            m_aBicTextComponent.Enabled = false;
            m_aBicTextComponent.AccessoryButtonEnabledWhen = FormComponentEnable.HaveFormObject;
            m_aBicTextComponent.AccessoryClick += new EventHandler(BicTextComponent_AccessoryClick);


            // Exact, case-sensitive string comparison. For any other product the header and the
            // five buttons are never created, so their fields stay null, and _RefreshSelection
            // checks m_aReplenishButton for null before using it.
            if (ModelOEM.OEMProduct == "VELRONOR")
            {
                AddHeader(Txt.Get("AcctInfoPanel_Actions"));

                m_aReplenishButton = AddButtonComponent(null, Txt.Get("AcctInfoPanel_ReplenishButton"));
                m_aReplenishButton.Click += new EventHandler(ReplenishButton_Click);

                m_aEditButton = AddButtonComponent(null, Txt.Get("AcctInfoPanel_EditButton"));
                m_aEditButton.Click += new EventHandler(EditButton_Click);

                m_aSettingsButton = AddButtonComponent(null, Txt.Get("AcctInfoPanel_SettingsButton"));
                m_aSettingsButton.Click += new EventHandler(SettingsButton_Click);

                m_aBalanceButton = AddButtonComponent(null, Txt.Get("AcctInfoPanel_BalanceButton"));
                m_aBalanceButton.Click += new EventHandler(BalanceButton_Click);

                m_aDeleteButton = AddButtonComponent(null, Txt.Get("AcctInfoPanel_DeleteButton"));
                m_aDeleteButton.Click += new EventHandler(DeleteButton_Click);
            }
        }

        protected override void OnFormFillIn(object aObject)
        {
            // Unsubscribe from the previous account before replacing it, or the old account would
            // keep a reference to this panel through its event and its changes would keep
            // triggering refreshes.
            _UnsubscribeAcctChanged();
            // aObject may be null; the subscribe helper and _RefreshSelection both accept a null
            // account.
            m_aSelectedAcct = (Acct)aObject;
            _SubscribeAcctChanged();

            _RefreshSelection(m_aSelectedAcct);
        }

        protected override void OnFormDestroy()
        {
            _UnsubscribeAcctChanged();
            m_aSelectedAcct = null;
            m_aParentPayments = null;
            base.OnFormDestroy();
        }

        // ----------------------------------------------------------------
        // Private Event Handlers

        private void SelectedAcct_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property change redraws the whole panel from the current account instead of
            // updating only the changed field.
            _RefreshSelection(m_aSelectedAcct);
        }

        private void ReplenishButton_Click(object sender, EventArgs e)
        {
            if (m_aSelectedAcct != null)
            {
                // The form is cancelled before the replenish view is opened for the same account.
                FormCancel();
                m_aParentPayments.ShowAcctReplenish(m_aSelectedAcct);
            }
        }

        private void SettingsButton_Click(object sender, EventArgs e)
        {
            if (m_aSelectedAcct != null)
            {
                Payments.ShowAcctSettings(m_aSelectedAcct);
            }
        }

        private void BalanceButton_Click(object sender, EventArgs e)
        {
            if (m_aSelectedAcct != null)
            {
                Payments.ShowAcctBalance(m_aSelectedAcct, FormMode.Execute);
            }
        }

        private void EditButton_Click(object sender, EventArgs e)
        {
            if (m_aSelectedAcct != null)
            {
                Payments.ShowAcctDetails(m_aSelectedAcct, FormMode.Execute);
            }
        }

        private void DeleteButton_Click(object sender, EventArgs e)
        {
            if (m_aSelectedAcct != null)
            {
                // The click itself leaves the selection alone. Only the callback handed to
                // DeleteAcct drops the subscription, clears the account and cancels the form.
                Payments.DeleteAcct(m_aSelectedAcct,
                    delegate
                    {
                        _UnsubscribeAcctChanged();
                        m_aSelectedAcct = null;
                        FormCancel();
                    }
                    );
            }
        }


        // ----------------------------------------------------------------
        // Private Methods

        private void _SubscribeAcctChanged()
        {
            // Null-guarded so OnFormFillIn may pass in no account.
            if (m_aSelectedAcct != null)
            {
                m_aSelectedAcct.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(SelectedAcct_PropertyChanged);
            }
        }

        private void _UnsubscribeAcctChanged()
        {
            if (m_aSelectedAcct != null)
            {
                // A new delegate for the same method and target compares equal to the one added,
                // so -= removes the earlier subscription; removing one that was never added does
                // nothing.
                m_aSelectedAcct.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(SelectedAcct_PropertyChanged);
            }
        }

        private void _RefreshSelection(Acct aAcct)
        {
            // This selector has no Accts list, so the assignment is not filtered and the account
            // is kept as given.
            m_AcctSelectorComponent.SelectedAcct = aAcct;
            m_AcctSelectorComponent.Refresh();

            // With no account, the four text values are cleared.
            if (aAcct == null)
            {
                // Insert place holders.
                m_aCreditCardNoTextComponent.Text = null;
                m_aAcctHolderTextComponent.Text = null;
                m_aIbanTextComponent.Text = null;
                m_aBicTextComponent.Text = null;
            }
            else
            {   
                // Only Giro accounts get a SEPA payment QR code that names this account as
                // beneficiary; every other type hides the QR image.
                if (aAcct.AcctType == AcctTypes.Giro)
                {
                    SepaQrCode aSepaQrCode = new SepaQrCode();

                    // The holder name is trimmed to 70 characters for the QR payload, and
                    // "UNBEKANNT" is used when the trim yields null.
                    aSepaQrCode.BeneficiaryName = SepaUtil.Trim(aAcct.AcctHolderName, 70) ?? "UNBEKANNT";
                    aSepaQrCode.BeneficiaryBIC = SepaBIC.TryCapture(aAcct.BIC);
                    aSepaQrCode.BeneficiaryIBAN = SepaIBAN.TryCapture(aAcct.IBAN);

                    // The code text is built with the UTF-8 character set, and the component
                    // renders the image.
                    m_aQRImageComponent.QRCode = aSepaQrCode.Create(SepaQrCodeCharacterSet.UTF8);
                    m_aQRImageComponent.Visible = true;
                }
                else
                {
                    m_aQRImageComponent.Visible = false;
                }

                // Credit cards show the number through FormatCreditCardNo(…, false), and the field
                // is hidden when AcctNo is empty. For other types the text is cleared and the
                // field hidden.
                if (aAcct.AcctType == AcctTypes.CreditCard)
                {
                    m_aCreditCardNoTextComponent.Text = Acct.FormatCreditCardNo(aAcct.AcctNo, false);
                    m_aCreditCardNoTextComponent.Visible = (!String.IsNullOrEmpty(aAcct.AcctNo));
                }
                else
                {
                    m_aCreditCardNoTextComponent.Text = null;
                    m_aCreditCardNoTextComponent.Visible = false;
                }

                m_aAcctHolderTextComponent.Text = aAcct.AcctHolderName;
                m_aAcctHolderTextComponent.Visible = !String.IsNullOrEmpty(aAcct.AcctHolderName);

                // The field shows the SepaIBAN.Format form, but visibility tests the raw value,
                // and the copy accessory puts the raw IBAN on the clipboard.
                m_aIbanTextComponent.Text = SepaIBAN.Format(aAcct.IBAN);
                m_aIbanTextComponent.Visible = !String.IsNullOrEmpty(aAcct.IBAN);

                m_aBicTextComponent.Text = aAcct.BIC;
                m_aBicTextComponent.Visible = !String.IsNullOrEmpty(aAcct.BIC);

                if (m_aReplenishButton != null)
                {
                    // Replenishing is offered only for online accounts.
                    m_aReplenishButton.Enabled = aAcct.IsOnlineAccount;
                }
            }
        }

        private void QRImageComponent_AccessoryClick(object sender, System.EventArgs e)
        {
            // The failure text is the default and is replaced only when the copy reports success,
            // so one info dialog follows each click. Unlike the text fields, this handler does not
            // check the account first.
            string aDialog = Txt.Get("AcctInfoPanel_CopyToClipboardFailed");

            if (m_aQRImageComponent.CopyQRImageToClipboard())
            {
                aDialog = Txt.Get("AcctInfoPanel_QRCopiedToClipboard");
            }

            ShowInfo(null, aDialog, null);
        }

        private void CreditCardNoTextComponent_AccessoryClick(object aSender, System.EventArgs aArgs)
        {
            // The ?. turns a missing account into null, so nothing is copied and no dialog appears
            // when there is no account or no number.
            if (!string.IsNullOrEmpty(m_aSelectedAcct?.AcctNo))
            {
                string aDialog = Txt.Get("AcctInfoPanel_CopyToClipboardFailed");

                // The raw AcctNo is copied, while the confirmation message shows
                // FormatCreditCardNo(…, true).
                if (App.Singleton.Clipboard.SetText(m_aSelectedAcct.AcctNo))
                {
                    aDialog = Txt.Format("AcctInfoPanel_CreditCardNoCopiedToClipboard", Acct.FormatCreditCardNo(m_aSelectedAcct.AcctNo, true));
                }

                ShowInfo(null, aDialog, null);
            }
        }

        private void AcctHolderTextComponent_AccessoryClick(object aSender, System.EventArgs aArgs)
        {
            // Same pattern as the card number: no dialog without a holder name; otherwise the name
            // is both copied and echoed in the message.
            if (!string.IsNullOrEmpty(m_aSelectedAcct?.AcctHolderName))
            {
                string aDialog = Txt.Get("AcctInfoPanel_CopyToClipboardFailed");

                if (App.Singleton.Clipboard.SetText(m_aSelectedAcct.AcctHolderName))
                {
                    aDialog = Txt.Format("AcctInfoPanel_AcctHolderCopiedToClipboard", m_aSelectedAcct.AcctHolderName);
                }

                ShowInfo(null, aDialog, null);
            }
        }

        private void IbanTextComponent_AccessoryClick(object aSender, System.EventArgs aArgs)
        {
            if (!string.IsNullOrEmpty(m_aSelectedAcct?.IBAN))
            {
                string aDialog = Txt.Get("AcctInfoPanel_CopyToClipboardFailed");

                // Copies the IBAN as stored, not the formatted text shown in the field.
                if (App.Singleton.Clipboard.SetText(m_aSelectedAcct.IBAN))
                {
                    aDialog = Txt.Format("AcctInfoPanel_IbanCopiedToClipboard", m_aSelectedAcct.IBAN);
                }

                ShowInfo(null, aDialog, null);
            }
        }

        private void BicTextComponent_AccessoryClick(object aSender, System.EventArgs aArgs)
        {
            // Same guard and default-failure message as the other copy accessories, applied to the
            // BIC.
            if (!string.IsNullOrEmpty(m_aSelectedAcct?.BIC))
            {
                string aDialog = Txt.Get("AcctInfoPanel_CopyToClipboardFailed");

                if (App.Singleton.Clipboard.SetText(m_aSelectedAcct.BIC))
                {
                    aDialog = Txt.Format("AcctInfoPanel_BicCopiedToClipboard", m_aSelectedAcct.BIC);
                }

                ShowInfo(null, aDialog, null);
            }
        }

        // ----------------------------------------------------------------
        // Private Fields
        private AcctSelectorComponent m_AcctSelectorComponent;

        private FormQRImageComponent m_aQRImageComponent;

        private FormTextComponent m_aCreditCardNoTextComponent;

        private FormTextComponent m_aAcctHolderTextComponent;

        private FormTextComponent m_aIbanTextComponent;

        private FormTextComponent m_aBicTextComponent;

        /// <summary>
        /// Null unless the OEM product is "VELRONOR", like the other four buttons.
        /// </summary>
        private FormButtonComponent m_aReplenishButton;
        private FormButtonComponent m_aEditButton;

        private FormButtonComponent m_aSettingsButton;
        private FormButtonComponent m_aBalanceButton;
        private FormButtonComponent m_aDeleteButton;

        /// <summary>
        /// The account currently displayed and subscribed to. Every handler reads it, and the
        /// delete callback and OnFormDestroy reset it to null.
        /// </summary>
        private Acct m_aSelectedAcct;

        /// <summary>
        /// Released in OnFormDestroy.
        /// </summary>
        private Payments m_aParentPayments;
    }
}
