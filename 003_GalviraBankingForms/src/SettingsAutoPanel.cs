using System.Collections.Generic;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms {
    /// <summary>
    /// Settings for automatic actions. Some are kept in LocalSettings and others in Model.Settings,
    /// which store most flags inverted (DoNotAutoAdd...).
    /// </summary>
    public class SettingsAutoPanel : BankingPanelImpl {

        /* The following components will be created in OnFormCreate and remain accessible thereafter. */
        FormCheckBoxComponent m_aRundrufOnStartCheckBox;
        FormCheckBoxComponent m_aAutoAddPayeesCheckBox;
        FormCheckBoxComponent m_aAutoAddStosCheckBox;
        FormCheckBoxComponent m_aAutoAddAcctsCheckBox;
        FormCheckBoxComponent m_aDocketCloseCheckBox;
        FormCheckBoxComponent m_aDocketModalCheckBox;


        ///
        /// <summary> Constructor </summary>
        ///
        public SettingsAutoPanel(Model aModel) : base(aModel) {
            FormIconName = ICONNAME_PREFSAUTOS;
            FormTitle = Txt.Get("SettingsAutoPanel_Title");
        }


        ///
        /// <summary> Create the controls </summary>
        ///
        protected override void OnFormCreate() {
            AddHeader(Txt.Get("SettingsAutoPanel_StartHeading"));
            AddSmallText(Txt.Get("SettingsAutoPanel_StartBodyText"));
            m_aRundrufOnStartCheckBox = AddCheckBoxComponent(null, Txt.Get("SettingsAutoPanel_RundrufOnStartCheckbox"));

            // Payee and standing-order options are built only when the OEM configuration allows
            // them; otherwise their fields stay null and are skipped on fill-in and read-out.
            if (!ModelOEM.NoPayees) { 
                AddHeader(Txt.Get("SettingsAutoPanel_AutoAddPayeesHeader"));
                AddSmallText(Txt.Get("SettingsAutoPanel_AutoAddPayeesBodyText"));
                m_aAutoAddPayeesCheckBox = AddCheckBoxComponent(null, Txt.Get("SettingsAutoPanel_AutoAddPayeesCheckBox"));
            }

            if (!ModelOEM.NoAcctStos && !ModelOEM.NoAI) {
                AddHeader(Txt.Get("SettingsAutoPanel_AutoAddStosHeader"));
                AddSmallText(Txt.Get("SettingsAutoPanel_AutoAddStosBodyText"));
                m_aAutoAddStosCheckBox = AddCheckBoxComponent(null, Txt.Get("SettingsAutoPanel_AutoAddStosCheckBox"));
            }

            AddHeader(Txt.Get("SettingsAutoPanel_SendRecvHeading"));
            AddSmallText(Txt.Get("SettingsAutoPanel_SendRecvBodyText"));
            m_aAutoAddAcctsCheckBox = AddCheckBoxComponent(null, Txt.Get("SettingsAutoPanel_AutoAddAcctsCheckbox"));
            
            AddHeader(Txt.Get("SettingsAutoPanel_DocketHeading"));
            AddSmallText(Txt.Get("SettingsAutoPanel_DocketCloseInfo"));
            m_aDocketCloseCheckBox = AddCheckBoxComponent(null, Txt.Get("SettingsAutoPanel_DocketCloseCheckbox"));
            AddSmallText(Txt.Get("SettingsAutoPanel_DocketModalInfo"));
            m_aDocketModalCheckBox = AddCheckBoxComponent(null, Txt.Get("SettingsAutoPanel_DocketModalCheckbox"));
        }


        ///
        /// <summary> Fill in the controls </summary>
        ///
        protected override void OnFormFillIn(object aObject) {
            m_aRundrufOnStartCheckBox.Checked = LocalSettings.RundrufOnStart;

            if (m_aAutoAddPayeesCheckBox != null) m_aAutoAddPayeesCheckBox.Checked = !Model.Settings.DoNotAutoAddPayees;

            if (m_aAutoAddStosCheckBox != null) m_aAutoAddStosCheckBox.Checked = !Model.Settings.DoNotAutoAddStos;

            m_aAutoAddAcctsCheckBox.Checked = !Model.Settings.DoNotAutoAddAccts;

            m_aDocketCloseCheckBox.Checked = LocalSettings.AutoCloseDocket;
            m_aDocketModalCheckBox.Checked = LocalSettings.DocketModal;
        }


        ///
        /// <summary> Update data from the fields before saving changes </summary>
        ///
        protected override void OnFormReadOut(object aObject) {
            LocalSettings.RundrufOnStart = m_aRundrufOnStartCheckBox.Checked;
            LocalSettings.AutoCloseDocket = m_aDocketCloseCheckBox.Checked;
            LocalSettings.DocketModal = m_aDocketModalCheckBox.Checked;

            var aSettings = Model.Settings;

            // Control maintenance of receiving account list.
            if (m_aAutoAddAcctsCheckBox != null) aSettings.DoNotAutoAddAccts = !m_aAutoAddAcctsCheckBox.Checked;

            // Control maintenance of payee list.
            if (m_aAutoAddPayeesCheckBox != null) {
                bool nDoNotAutoAddPayees = !m_aAutoAddPayeesCheckBox.Checked;

                // Work is done only when the setting actually changes, so saving without a change
                // does not rescan the statements.
                if (aSettings.DoNotAutoAddPayees != nDoNotAutoAddPayees) {
                    aSettings.DoNotAutoAddPayees = nDoNotAutoAddPayees;

                    // Only switching from off to on triggers a scan; switching off leaves existing
                    // payees in place.
                    if (!nDoNotAutoAddPayees) {
                        //
                        // Payees just flipped off to on. Iterate over the payment statements of all bank accounts, in order to automatically
                        // add all payees (subject to current payee maintenance setting) for which we have a history of this account.
                        //
                        Model.Payees.BeginUpdate();
                        // Payees are collected from the statement history of every bank account.
                        // BeginUpdate/EndUpdate bracket the loop so payee changes are grouped into
                        // one update.
                        foreach (Acct aAcct in Model.Accts.GetAccts(AcctTypes.BankAcct)) {
                            aAcct.Stmt.AutoAddPayees();
                        }
                        Model.Payees.EndUpdate();
                    }
                }
            }

            // Control maintenance of standing orders.
            if (m_aAutoAddStosCheckBox != null) {
                bool nDoNotAutoAddStos = !m_aAutoAddStosCheckBox.Checked;

                if (aSettings.DoNotAutoAddStos != nDoNotAutoAddStos) {
                    aSettings.DoNotAutoAddStos = nDoNotAutoAddStos;

                    foreach (Acct aAcct in Model.Accts.GetAccts(AcctTypes.BankAcct)) {
                        // Switching off removes standing orders in the Incomplete state from each
                        // account; switching on regenerates them with Ai.ProduceStandingOrders.
                        if (nDoNotAutoAddStos) {
                            //
                            // By de-selecting the autoadd feature, we also remove any standing orders that may have been added previously.
                            //
                            aAcct.Stos.Remove(AcctStoState.Incomplete);
                        }
                        else {
                            //
                            // By selecting the autoadd feature, we (re)build all standing orders that were removed previously.
                            //
                            Ai.ProduceStandingOrders(aAcct);
                        }
                    }
                }
            }
        }


    }
}
