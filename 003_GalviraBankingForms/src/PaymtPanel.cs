/*
 * Builds the edit and add form for a single account payment (AcctPaymt) on top of the shared
 * payment-schema panel. OnFormCreate lays out the fields in a fixed order: schema fields, then an
 * optional scheduled-date picker, then extra fields, and finally toolbar buttons when the form is
 * not for an outbox order. Fill-in and read-out move the scheduled date between the payment and
 * the picker and decide whether the cancel button is visible. The toolbar handlers open the alarm
 * form, cancel a postdated remittance through the creating Payments object, or show a context menu
 * for creating new payments.
 */
using System;
using System.Linq;

using Galvira.Swift;

using Galvira.Forms;

using Galvira.FinModel;


using Galvira.AppBase;

namespace Galvira.BankingForms;


    internal sealed class PaymtPanel : PaymtSchemaPanelBase
    {
        /// <summary>
        /// Set only by the edit constructor; the add constructor leaves it null.
        /// </summary>
        private Payments m_aCreatorPayments;
        /// <summary>
        /// True only for edit forms, so an add form never builds the scheduled-date picker and its
        /// component field stays null.
        /// </summary>
        private bool m_fNeedScheduledDate;
        private FormDateComponent m_aScheduledDateDateComp;

        private FormToolbarComponent m_aAlarmToolbarComponent;
        private FormToolbarComponent m_aCancelToolbarComponent;
        private FormToolbarComponent m_aPaymtMenuToolbarComponent;


        /// <summary>
        /// initializes the object for an edit form
        /// </summary>
        ///
        public PaymtPanel(AcctPaymt aPaymt, Payments aCreatorPayments)
            : base(aPaymt)
        {
            m_aCreatorPayments = aCreatorPayments;
            m_fNeedScheduledDate = true;
        }


        /// <summary>
        /// initializes the object for an add form
        /// </summary>
        ///
        public PaymtPanel(Model aModel, OutboxOrderType nOrderType)
            : base(aModel, nOrderType)
        {
        }


        /// <summary>
        /// Called when this form is created.
        /// </summary>
        ///
        protected override void OnFormCreate()
        {
            AddPaymtSchemaFields();

            // Every later use of m_aScheduledDateDateComp checks it for null, because it exists
            // only when this branch ran.
            if(m_fNeedScheduledDate)
            {
                AddHeader(Txt.Get("PaymtPanel_ScheduleDateHeading"));

                m_aScheduledDateDateComp = AddDatePickerComponent(Txt.Get("PaymtPanel_ScheduleDateLabel"));

                // scheduled date is optional
                m_aScheduledDateDateComp.Mandatory = false;
            }

            AddPaymtExtraFields();

            // Category, alarm, cancel and menu buttons are created only for plain payments
            // (OrderType None); for outbox orders all three toolbar fields stay null.
            if(OrderType == OutboxOrderType.None)
            {
                AddCategoryToolbar();

                if(!ModelOEM.NoAcctAlarms)
                {
                    m_aAlarmToolbarComponent = AddToolbarComponent(FormButtonKind.SecondaryIconText);
                    m_aAlarmToolbarComponent.ImageName = ICONNAME_TOOLALARM;
                    m_aAlarmToolbarComponent.Caption = Txt.Get("PaymtPanel_ToolAlarm");
                    m_aAlarmToolbarComponent.HelpText = Txt.Get("PaymtPanel_ToolAlarmHelpText");
                    m_aAlarmToolbarComponent.Click += AlarmToolbarComponent_Click;
                }

                if(!ModelOEM.NoOrders && !ModelOEM.PayCheck)
                {
                    m_aCancelToolbarComponent = AddToolbarComponent(FormButtonKind.DeleteIconText);
                    m_aCancelToolbarComponent.Caption = Txt.Get("PaymtPanel_CancelButton");
                    m_aCancelToolbarComponent.Click += CancelToolbarComponent_Click;
                    
                    // The menu button is created only when HaveContextNewMenu returns true for the
                    // creating Payments; PaymtMenuToolbarComponent_Click relies on
                    // m_aPaymtMenuToolbarComponent being set.
                    if(PaymtMenu.HaveContextNewMenu(m_aCreatorPayments))
                    {
                        m_aPaymtMenuToolbarComponent = AddToolbarComponent(FormButtonKind.SecondaryIconText);
                        m_aPaymtMenuToolbarComponent.ImageName = ICONNAME_TOOLNEWORDER;
                        m_aPaymtMenuToolbarComponent.HelpText = Txt.Get("PaymtPanel_ToolPaymtMenuHelpText");
                        m_aPaymtMenuToolbarComponent.Click += PaymtMenuToolbarComponent_Click;
                    }
                }
            }
        }


        /// <summary>
        /// Fill in the form from the passed object
        /// </summary>
        ///
        /// <param name="aObject">object to fill in the form from</param>
        ///
        protected override void OnFormFillIn(object aObject)
        {
            // The base fills the shared schema fields first; this override adds only the scheduled
            // date and the cancel button's visibility.
            base.OnFormFillIn(aObject);

            var aPaymt = (AcctPaymt)aObject;

            if(m_aScheduledDateDateComp != null)
                m_aScheduledDateDateComp.Date = aPaymt.ScheduledDate.ToDateTime();

            if(m_aCancelToolbarComponent != null)
            {
                // Cancel is shown only for a payment that is both a postdated remittance and of
                // class SEPA; for any other state or class the button stays hidden.
                m_aCancelToolbarComponent.Visible =
                    ( aPaymt.State == AcctPaymtState.PostdatedRemitt &&
                    aPaymt.Class == PaymtClass.SEPA );
            }
        }


        /// <summary>
        /// Read out the form to the passed object
        /// </summary>
        ///
        /// <param name="aObject">object to read out the form to</param>
        ///
        protected override void OnFormReadOut(object aObject)
        {
            base.OnFormReadOut(aObject);

            // Without the picker the payment's ScheduledDate is left as it was, so an add form
            // never writes one.
            if(m_aScheduledDateDateComp != null)
            {
                var aPaymt = (AcctPaymt)aObject;

                aPaymt.ScheduledDate = new SwiftDate(m_aScheduledDateDateComp.Date);
            }
        }


        /// <summary>
        /// called after the object has been validated,
        /// perform the actual object creation
        /// </summary>
        ///
        protected override void OnFormAddObject(object aObject)
        {
            var aPaymt = (AcctPaymt)aObject;

            // The payment is added to its account's Paymts only when it has no Parent.
            if(aPaymt.Parent == null)
            {
                // add to payments
                aPaymt.Acct.Paymts.Add(aPaymt);
            }
        }


        /// <summary>
        /// Respond to AlarmToolbarComponent click
        /// </summary>
        ///
        private void AlarmToolbarComponent_Click(object sender, EventArgs e)
        {
            var aPaymt = (AcctPaymt)FormObject;

            // OutlookOID ties a payment to at most one alarm; FindAlarm looks up the alarm that
            // this payment points to.
            var aAlarm = aPaymt.Acct.Alarms.FindAlarm(aPaymt.OutlookOID);

            if(aAlarm == null)
            {
                // No alarm is linked yet, so a new one is built from the payment and its OID is
                // stored on the payment to record the link.
                aAlarm = new AcctAlarm(aPaymt);
                aPaymt.OutlookOID = aAlarm.OID;
            }

            // The alarm, whether found or newly built, is opened in edit mode.
            ShowForm(new AlarmPanel(Model), aAlarm, FormMode.Edit);
        }


        /// <summary>
        /// Respond to CancelToolbarComponent click
        /// </summary>
        ///
        private void CancelToolbarComponent_Click(object sender, EventArgs e)
        {
            // The form is cancelled before the payment is passed to CancelPostdatedSingRemitt on
            // the Payments object that created this panel.
            FormCancel();

            var aPaymt = (AcctPaymt)FormObject;

            m_aCreatorPayments.CancelPostdatedSingRemitt(aPaymt);
        }


        /// <summary>
        /// Respond to PaymtMenuToolbarComponent click
        /// </summary>
        ///
        private void PaymtMenuToolbarComponent_Click(object sender, EventArgs e)
        {
            var aPaymt = (AcctPaymt)FormObject;

            // The context menu is built from the creating Payments together with the current form
            // object and shown anchored to the menu toolbar button.
            var aCreateMenu = PaymtMenu.CreateContextNewMenu(m_aCreatorPayments, aPaymt);

            ShowPaymtMenu(m_aPaymtMenuToolbarComponent, aCreateMenu);
        }
    }
