/*
 * Builds an account settings form whose sections depend on the account type bitmask, loads an Acct
 * into it and writes the edited values back. OnFormCreate must run first: it creates only the
 * controls the type needs and leaves the rest null. OnFormFillIn, OnFormReadOut and
 * _EnableSendRecv null-check each optional control before use. Fill-in decodes Acct.Flags and
 * SendRecvFlags into checkboxes, the storage slider and the file schedule selector; read-out
 * rebuilds both flag sets from the controls and stores them between BeginUpdate and EndUpdate. How
 * a contact is shown is left to subclasses through ShowContact.
 */
using System;
using System.Linq;

using Galvira.Util;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.Banking
{
    public abstract class AcctSettingsPanel : FormPanelImpl
    {
        // Generic implementation of settings panel for a bank account.

        public AcctSettingsPanel(Model aModel, AcctTypes nAcctType)
        {
            // Both values are only stored here; the controls are built later in OnFormCreate from
            // m_nAcctType.
            m_aModel = aModel;
            m_nAcctType = nAcctType;
        }

        protected override void OnFormCreate()
        {
            // The storage section is offered to bank, asset, PayPal and credit card accounts but
            // not to portfolios. The slider's top value, 3660, stands for unlimited storage, as
            // handled in _UpdateStorageDays and OnFormReadOut.
            if ((m_nAcctType & (AcctTypes.Bank | AcctTypes.Asset | AcctTypes.PayPal | AcctTypes.CreditCard)) != 0)
            {
                AddHeader(Txt.Get("AcctSettingsPanel_Storage"));
                AddSmallText(Txt.Get("AcctSettingsPanel_StorageInfo"));
                m_aStorageSeekBarComp = AddSeekBarComponent(null);
                m_aStorageSeekBarComp.SetRange(STORAGEPERIOD_MINIMUM, STORAGEPERIOD_MAXIMUM);
                m_aStorageSeekBarComp.Name = Txt.Get("AcctSettingsPanel_Storage");
                // The label follows the slider while it moves; the account itself is only changed
                // in OnFormReadOut.
                m_aStorageSeekBarComp.ValueChanged += ((param0, param1) =>
                {
                    _UpdateStorageDays(m_aStorageSeekBarComp.Value);
                });
                // Starts empty; _UpdateStorageDays fills it with the day count or the unlimited
                // label.
                m_aStorageTextView = AddStaticComponent(null, string.Empty);
            }

            // The contact section covers all five account types listed in this mask, portfolios
            // included.
            if ((m_nAcctType & (AcctTypes.Bank | AcctTypes.PayPal | AcctTypes.Portfolio | AcctTypes.CreditCard | AcctTypes.Asset)) != 0)
            {
                AddHeader(Txt.Get("AcctSettingsPanel_Contact"));
                AddSmallText(Txt.Get("AcctSettingsPanel_ContactInfo"));
                m_aContactSelectorComp = AddSelectorComponent(null);
                m_aContactSelectorComp.SetItems(m_aModel.Contacts.GetAllContactNames());
                m_aContactSelectorComp.Mandatory = false;
                // The edit button is enabled only while a contact is selected, because
                // _EditOnlineContact calls ToString on SelectedItem.
                m_aContactSelectorComp.ItemSelected += ((param0, param1) =>
                {
                    m_aContactButtonComp.Enabled =
                        !(m_aContactSelectorComp.SelectedItem == null);
                });
                m_aContactButtonComp = AddButtonComponent(null, Txt.Get("AcctSettingsPanel_ContactButton"));
                m_aContactButtonComp.Click += ((param0, param1) =>
                {
                    _EditOnlineContact();
                });
            }

            if ((m_nAcctType & (AcctTypes.Bank | AcctTypes.PayPal | AcctTypes.Portfolio | AcctTypes.CreditCard | AcctTypes.Asset)) != 0)
            {
                AddHeader(Txt.Get("AcctSettingsPanel_SendRecv"));
                m_aSendRecvCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("AcctSettingsPanel_SendRecvCheckBox"));
                // Unchecking the master checkbox only disables the per-item controls and keeps
                // their checked state, so read-out still stores their flags.
                m_aSendRecvCheckBoxComp.CheckedChanged += ((param0, param1) =>
                {
                    _EnableSendRecv(m_aSendRecvCheckBoxComp.Checked);
                });

                // This switch matches exact values. The per-item controls are created only when
                // m_nAcctType equals one of these types; any other value leaves them all null, so
                // only the master checkbox appears.
                switch (m_nAcctType)
                {
                    case AcctTypes.Bank:
                        m_aSendRecvBalCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("AcctSettingsPanel_SendRecvBalance"));
                        m_aSendRecvStmtCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("AcctSettingsPanel_SendRecvStmt"));
                        m_aSendRecvStosCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("AcctSettingsPanel_SendRecvStos"));
                        m_aSendRecvPaymtsCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("AcctSettingsPanel_SendRecvPaymts"));
                        m_aSendRecvFilesSelectorComp = AddSelectorComponent(null);
                        // The index order of g_vsFileSchedules (off, weekly, monthly, always) is
                        // what OnFormFillIn and OnFormReadOut translate to and from schedule
                        // flags.
                        m_aSendRecvFilesSelectorComp.SetItems(g_vsFileSchedules);
                        m_aSendRecvFilesSelectorComp.Mandatory = true;

                        AddHeader(Txt.Get("AcctSettingsPanel_AfterOrder"));
                        AddSmallText(Txt.Get("AcctSettingsPanel_AfterOrderInfo"));
                        // Only bank accounts get the after-order checkbox; for every other type,
                        // read-out clears AcctFlags.StatementAfterOrder.
                        m_aStmtAfterOrderCtrl = AddCheckBoxComponent(null, Txt.Get("AcctSettingsPanel_AfterOrderCheckBox"));
                        break;

                    case AcctTypes.CreditCard:
                        m_aSendRecvBalCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("AcctSettingsPanel_SendRecvBalance"));
                        m_aSendRecvStmtCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("AcctSettingsPanel_SendRecvCreditCardStmt"));
                        m_aSendRecvFilesSelectorComp = AddSelectorComponent(null);
                        m_aSendRecvFilesSelectorComp.SetItems(g_vsFileSchedules);
                        m_aSendRecvFilesSelectorComp.Mandatory = true;
                        break;

                    case AcctTypes.PayPal:
                        m_aSendRecvBalCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("AcctSettingsPanel_SendRecvBalance"));
                        m_aSendRecvStmtCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("AcctSettingsPanel_SendRecvPayPalStmt"));
                        break;

                    case AcctTypes.Portfolio:
                        m_aSendRecvBalCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("AcctSettingsPanel_SendRecvBalance"));
                        m_aSendRecvStmtCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("AcctSettingsPanel_SendRecvPortf"));
                        break;

                    case AcctTypes.Asset:
                        // Asset accounts reuse the balance checkbox under their own label, and
                        // read-out maps it to OnlineSendReceiveFlags.Assets instead of Balances.
                        m_aSendRecvBalCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("AcctSettingsPanel_SendRecvAssets"));
                        break;
                }
            }

            // The summary section is built for every account type, so these two checkboxes are
            // never null and are used below without checks.
            AddHeader(Txt.Get("AcctSettingsPanel_Summary"));
            m_aSummaryHideAcctCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("AcctSettingsPanel_SummaryHideAcctCheckBox"));
            m_aSummaryIncludeBalCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("AcctSettingsPanel_SummaryIncludeBalanceCheckBox"));
            if ((m_nAcctType & (AcctTypes.PayPal | AcctTypes.CreditCard)) != 0)
            {
                // This checkbox is created only for PayPal and credit card types; for other types,
                // read-out clears AcctFlags.ShowSummaryItems.
                m_aSummaryContentCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("AcctSettingsPanel_SummaryContentCheckBox"));
            }
        }

        protected override void OnFormFillIn(object aObject)
        {
            // Expects an Acct, and the cast throws on any other object. Each block below runs only
            // if OnFormCreate created its controls.
            Acct aAcct = (Acct)aObject;

            if (m_aStorageSeekBarComp != null)
            {
                m_aStorageSeekBarComp.Value = aAcct.StoragePeriod;
                // The label is set directly from the stored period. A stored Int32.MaxValue, as
                // written by read-out for unlimited storage, falls into the maximum branch and
                // shows the unlimited text.
                _UpdateStorageDays(aAcct.StoragePeriod);
            }
            if (m_aContactSelectorComp != null)
            {
                m_aContactSelectorComp.SelectedItem = aAcct.ContactName;
            }
            if (m_aSendRecvCheckBoxComp != null)
            {
                // The flag is stored inverted: a set ExcludeFromGeneralSendRecv means the master
                // checkbox is unchecked.
                bool fEnable = ((aAcct.Flags & AcctFlags.ExcludeFromGeneralSendRecv) == 0);
                m_aSendRecvCheckBoxComp.Checked = fEnable;
                OnlineSendReceiveFlags nSendRecvFlags = aAcct.SendRecvFlags;
                if (m_aSendRecvBalCheckBoxComp != null)
                {
                    // Either flag checks the box, which covers both the Balances meaning and the
                    // Assets meaning used for asset accounts; in the same way, Statements or
                    // Portfolio checks the statement box.
                    m_aSendRecvBalCheckBoxComp.Checked = ((nSendRecvFlags & (OnlineSendReceiveFlags.Balances | OnlineSendReceiveFlags.Assets)) != 0);
                }
                if (m_aSendRecvStmtCheckBoxComp != null)
                {
                    m_aSendRecvStmtCheckBoxComp.Checked = ((nSendRecvFlags & (OnlineSendReceiveFlags.Statements | OnlineSendReceiveFlags.Portfolio)) != 0);
                }
                if (m_aSendRecvStosCheckBoxComp != null)
                {
                    m_aSendRecvStosCheckBoxComp.Checked = ((nSendRecvFlags & OnlineSendReceiveFlags.StandingOrders) != 0);
                }
                if (m_aSendRecvPaymtsCheckBoxComp != null)
                {
                    m_aSendRecvPaymtsCheckBoxComp.Checked = ((nSendRecvFlags & OnlineSendReceiveFlags.PostdatedRemitts) != 0);
                }
                if (m_aSendRecvFilesSelectorComp != null)
                {
                    // Without the Files flag the selector shows off (index 0); with it, the
                    // schedule bits pick index 1 to 3. A schedule value that matches none of the
                    // three cases leaves the current selection unchanged.
                    if ((nSendRecvFlags & OnlineSendReceiveFlags.Files) == 0)
                    {
                        m_aSendRecvFilesSelectorComp.SelectedIndex = 0;
                    }
                    else
                    {
                        switch (aAcct.Flags & AcctFlags.StatementScheduleMask)
                        {
                            case AcctFlags.StatementScheduleWeekly:
                                m_aSendRecvFilesSelectorComp.SelectedIndex = 1;
                                break;

                            case AcctFlags.StatementScheduleMonthly:
                                m_aSendRecvFilesSelectorComp.SelectedIndex = 2;
                                break;

                            case AcctFlags.StatementScheduleAlways:
                                m_aSendRecvFilesSelectorComp.SelectedIndex = 3;
                                break;
                        }
                    }
                }
                // This call comes after all values are set, so the per-item controls end up
                // disabled when the account is excluded from general send/receive.
                _EnableSendRecv(fEnable);
                if (m_aStmtAfterOrderCtrl != null)
                {
                    m_aStmtAfterOrderCtrl.Checked = ((aAcct.Flags & AcctFlags.StatementAfterOrder) != 0);
                }
            }

            m_aSummaryHideAcctCheckBoxComp.Checked = ((aAcct.Flags & AcctFlags.Hide) != 0);
            // Inverted like the send/receive flag: the include checkbox is checked when
            // ExcludeFromTotals is clear.
            m_aSummaryIncludeBalCheckBoxComp.Checked = ((aAcct.Flags & AcctFlags.ExcludeFromTotals) == 0);

            if (m_aSummaryContentCheckBoxComp != null)
            {
                m_aSummaryContentCheckBoxComp.Checked = ((aAcct.Flags & AcctFlags.ShowSummaryItems) != 0);
            }
        }

        protected override void OnFormReadOut(object aObject)
        {
            Acct aAcct = (Acct)aObject;
            // Flags are copied into a local, edited and written back once before EndUpdate, so
            // bits this panel does not handle keep their values.
            aAcct.BeginUpdate();
            AcctFlags nFlags = aAcct.Flags;

            if (m_aStorageSeekBarComp != null)
            {
                int nStoragePeriod = m_aStorageSeekBarComp.Value;
                // Clamps the slider value: anything below 15 becomes 15, and 3660 or more is
                // stored as Int32.MaxValue to mean unlimited. For example, 3660 is stored as
                // 2147483647, while 400 is stored unchanged.
                if (nStoragePeriod < STORAGEPERIOD_MINIMUM)
                {
                    nStoragePeriod = STORAGEPERIOD_MINIMUM;
                }
                else if (nStoragePeriod >= STORAGEPERIOD_MAXIMUM)
                {
                    nStoragePeriod = Int32.MaxValue;
                }
                aAcct.StoragePeriod = nStoragePeriod;
            }
            if (m_aContactSelectorComp != null)
            {
                // Takes the selector's Text rather than its SelectedItem.
                aAcct.ContactName = m_aContactSelectorComp.Text;
            }

            if (m_aSendRecvCheckBoxComp != null)
            {
                if (m_aSendRecvCheckBoxComp.Checked)
                {
                    nFlags &= ~AcctFlags.ExcludeFromGeneralSendRecv;
                }
                else
                {
                    nFlags |= AcctFlags.ExcludeFromGeneralSendRecv;
                }

                // Starts from None, so any send/receive flag without a control for this account
                // type ends up cleared.
                OnlineSendReceiveFlags nSendRecvFlags = OnlineSendReceiveFlags.None;
                if (m_aSendRecvBalCheckBoxComp != null && m_aSendRecvBalCheckBoxComp.Checked)
                {
                    if (m_nAcctType == AcctTypes.Asset)
                    {
                        nSendRecvFlags |= OnlineSendReceiveFlags.Assets;
                    }
                    else
                    {
                        nSendRecvFlags |= OnlineSendReceiveFlags.Balances;
                    }
                }
                if (m_aSendRecvStmtCheckBoxComp != null && m_aSendRecvStmtCheckBoxComp.Checked)
                {
                    if (m_nAcctType == AcctTypes.Portfolio)
                    {
                        nSendRecvFlags |= OnlineSendReceiveFlags.Portfolio;
                    }
                    else
                    {
                        nSendRecvFlags |= OnlineSendReceiveFlags.Statements;
                    }
                }
                if (m_aSendRecvStosCheckBoxComp != null && m_aSendRecvStosCheckBoxComp.Checked)
                {
                    nSendRecvFlags |= OnlineSendReceiveFlags.StandingOrders;
                }
                if (m_aSendRecvPaymtsCheckBoxComp != null && m_aSendRecvPaymtsCheckBoxComp.Checked)
                {
                    nSendRecvFlags |= OnlineSendReceiveFlags.PostdatedRemitts;
                }
                if (m_aSendRecvFilesSelectorComp != null)
                {
                    // Index 0 (off) adds no Files flag and leaves the schedule bits in Flags
                    // unchanged. Indexes 1 to 3 add Files and replace the masked schedule bits
                    // with the chosen schedule.
                    switch (m_aSendRecvFilesSelectorComp.SelectedIndex)
                    {
                        case 1:
                            nSendRecvFlags |= OnlineSendReceiveFlags.Files;
                            nFlags &= ~AcctFlags.StatementScheduleMask;
                            nFlags |= AcctFlags.StatementScheduleWeekly;
                            break;

                        case 2:
                            nSendRecvFlags |= OnlineSendReceiveFlags.Files;
                            nFlags &= ~AcctFlags.StatementScheduleMask;
                            nFlags |= AcctFlags.StatementScheduleMonthly;
                            break;

                        case 3:
                            nSendRecvFlags |= OnlineSendReceiveFlags.Files;
                            nFlags &= ~AcctFlags.StatementScheduleMask;
                            nFlags |= AcctFlags.StatementScheduleAlways;
                            break;
                    }
                }
                aAcct.SendRecvFlags = nSendRecvFlags;
                if (m_aStmtAfterOrderCtrl != null && m_aStmtAfterOrderCtrl.Checked)
                {
                    nFlags |= AcctFlags.StatementAfterOrder;
                }
                else
                {
                    nFlags &= ~AcctFlags.StatementAfterOrder;
                }
            }

            if (m_aSummaryHideAcctCheckBoxComp.Checked)
            {
                nFlags |= AcctFlags.Hide;
            }
            else
            {
                nFlags &= ~AcctFlags.Hide;
            }

            if (m_aSummaryIncludeBalCheckBoxComp.Checked)
            {
                nFlags &= ~AcctFlags.ExcludeFromTotals;
            }
            else
            {
                nFlags |= AcctFlags.ExcludeFromTotals;
            }

            if (m_aSummaryContentCheckBoxComp != null && m_aSummaryContentCheckBoxComp.Checked)
            {
                nFlags |= AcctFlags.ShowSummaryItems;
            }
            else
            {
                nFlags &= ~AcctFlags.ShowSummaryItems;
            }

            aAcct.Flags = nFlags;
            aAcct.EndUpdate();
        }

        /// <summary>
        /// Reloads the contact names and restores the earlier selection by index, not by name, so
        /// adding or removing names ahead of it can change which contact is selected. Neither
        /// control is null-checked, so this needs the contact section to exist; afterwards it calls
        /// Select on the contact button.
        /// </summary>
        protected void UpdateContacts()
        {
            int nSelected = m_aContactSelectorComp.SelectedIndex;
            m_aContactSelectorComp.SetItems(m_aModel.Contacts.GetAllContactNames());
            m_aContactSelectorComp.SelectedIndex = nSelected;
            m_aContactButtonComp.Select();
        }

        /// <summary>
        /// The clamp applies only to the display: values below 15 show as 15 days, and values of
        /// 3660 or more, including Int32.MaxValue, show the unlimited text.
        /// </summary>
        private void _UpdateStorageDays(int nDays)
        {
            if (nDays < STORAGEPERIOD_MINIMUM)
            {
                nDays = STORAGEPERIOD_MINIMUM;
            }
            if (nDays >= STORAGEPERIOD_MAXIMUM)
            {
                m_aStorageTextView.Text = Txt.Get("AcctSettingsPanel_StorageUnlimited");
            }
            else
            {
                m_aStorageTextView.Text = Txt.Format("AcctSettingsPanel_StorageDays", nDays);
            }
        }

        /// <summary>
        /// Called by _EditOnlineContact with a contact found by name; the subclass decides how to
        /// present it.
        /// </summary>
        protected abstract void ShowContact(OnlineContact aContact);

        private void _EditOnlineContact()
        {
            // Looks the contact up by the selected name; if no contact matches, nothing happens.
            OnlineContact aContact = m_aModel.Contacts.FindContact(m_aContactSelectorComp.SelectedItem.ToString());
            if (aContact != null)
            {
                ShowContact(aContact);
            }
        }

        /// <summary>
        /// Enables or disables only the per-item send/receive controls; the master checkbox and the
        /// after-order checkbox are left as they are. The null checks are needed because which
        /// controls exist depends on the account type.
        /// </summary>
        private void _EnableSendRecv(bool fEnable)
        {
            if (m_aSendRecvBalCheckBoxComp != null)
            {
                m_aSendRecvBalCheckBoxComp.Enabled = fEnable;
            }
            if (m_aSendRecvStmtCheckBoxComp != null)
            {
                m_aSendRecvStmtCheckBoxComp.Enabled = fEnable;
            }
            if (m_aSendRecvStosCheckBoxComp != null)
            {
                m_aSendRecvStosCheckBoxComp.Enabled = fEnable;
            }
            if (m_aSendRecvPaymtsCheckBoxComp != null)
            {
                m_aSendRecvPaymtsCheckBoxComp.Enabled = fEnable;
            }
            if (m_aSendRecvFilesSelectorComp != null)
            {
                m_aSendRecvFilesSelectorComp.Enabled = fEnable;
            }
        }

        /// <summary>
        /// The slider range is in days; the top value is treated as unlimited both on display and
        /// when saved.
        /// </summary>
        private const int STORAGEPERIOD_MINIMUM = 15;
        private const int STORAGEPERIOD_MAXIMUM = 3660;
        private const int STORAGEPERIOD_INCREMENT = 30;
        private Model m_aModel;
        private AcctTypes m_nAcctType;
        private FormSeekBarComponent m_aStorageSeekBarComp;
        private FormComponent m_aStorageTextView;
        private FormSelectorComponent m_aContactSelectorComp;
        private FormButtonComponent m_aContactButtonComp;
        private FormCheckBoxComponent m_aSendRecvCheckBoxComp;
        private FormCheckBoxComponent m_aSendRecvBalCheckBoxComp;
        private FormCheckBoxComponent m_aSendRecvStmtCheckBoxComp;
        private FormCheckBoxComponent m_aSendRecvStosCheckBoxComp;
        private FormCheckBoxComponent m_aSendRecvPaymtsCheckBoxComp;
        private FormSelectorComponent m_aSendRecvFilesSelectorComp;
        private FormCheckBoxComponent m_aStmtAfterOrderCtrl;
        private FormCheckBoxComponent m_aSummaryHideAcctCheckBoxComp;
        private FormCheckBoxComponent m_aSummaryIncludeBalCheckBoxComp;
        private FormCheckBoxComponent m_aSummaryContentCheckBoxComp;

        /// <summary>
        /// The order must stay off, weekly, monthly, always, because the selector index is
        /// converted to schedule flags by position. The texts are fetched once through Txt.Get when
        /// the type is initialised.
        /// </summary>
        private static readonly string[] g_vsFileSchedules = { Txt.Get("AcctSettingsPanel_FileScheduleOff"),
            Txt.Get("AcctSettingsPanel_FileScheduleWeekly"), Txt.Get("AcctSettingsPanel_FileScheduleMonthly"),
            Txt.Get("AcctSettingsPanel_FileScheduleAlways") };
    }
}
