/*
 * Builds the payment form for advised direct debits: the payment schema fields and category
 * toolbar, plus an alarm toolbar button when the model configuration allows account alarms. The
 * button looks up the payment's alarm through its OutlookOID. If none is found, it creates one and
 * links it by storing the new alarm's OID there, then opens AlarmPanel on the alarm.
 */
using System;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    sealed class AdvisedDirDebPanel : PaymtSchemaPanelBase
    {
        FormToolbarComponent m_aAlarmToolbarComponent;

        public AdvisedDirDebPanel(Model aModel) :
            base(aModel, aModel.PaymtSchemas.GetObjectSchema("AdvisedDirDeb")
            , null, PaymtType.Expense)
        { }

        protected override void OnFormCreate()
        {
            this.AddPaymtSchemaFields();
            this.AddCategoryToolbar();

            // Create the alarm toolbar
            if (!ModelOEM.NoAcctAlarms)
            {
                m_aAlarmToolbarComponent = this.AddToolbarComponent(FormButtonKind.Section);
                m_aAlarmToolbarComponent.ImageName = ICONNAME_TOOLALARM;
                m_aAlarmToolbarComponent.Caption = BankingForms.Txt.Get("AdvisedDirDebPanel_ToolAlarm");
                m_aAlarmToolbarComponent.HelpText = BankingForms.Txt.Get("AdvisedDirDebPanel_ToolAlarmHelpText");
                m_aAlarmToolbarComponent.Click += new EventHandler(this.AlarmToolbarComponent_Click);
            }
        }

        void AlarmToolbarComponent_Click(object sender, EventArgs e)
        {
            AcctPaymt aPaymt = (AcctPaymt)this.FormObject;

            // Get the alarm with this paymt, if there is one
            AcctAlarm aAcctAlarm = aPaymt.Acct.Alarms.FindAlarm(aPaymt.OutlookOID);

            if (aAcctAlarm == null)
            {
                // If we don't have one, prepare one
                aAcctAlarm = new AcctAlarm(aPaymt);
                // Linking now lets FindAlarm find this alarm on the next click; AlarmPanel adds
                // the alarm to the account's list only when it reads it out with the alarm
                // enabled.
                aPaymt.OutlookOID = aAcctAlarm.OID;
            }

            this.ShowForm(new AlarmPanel(Model), aAcctAlarm, FormMode.Normal);
        }
    }
}
