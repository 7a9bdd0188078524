/*
 * Builds the edit form for a standing order and copies its schedule between the AcctSto object and
 * the form's controls. OnFormCreate adds the frequency, next date, execution day and last date
 * controls, plus toolbar buttons that start hidden when the panel edits a stored standing order
 * rather than an outbox order. OnFormFillIn fills these controls from the object and decides which
 * buttons to show. OnFormReadOut writes the enabled controls back between BeginUpdate and
 * EndUpdate. The execution day selector and the read-out both derive their days from
 * Limits.MonthDays, so the selector index and the day stay aligned.
 */
using System;
using System.Collections.Generic;

using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Swift;

namespace Galvira.BankingForms {

	/// <summary>
	/// Edit panel for the standing order data model object.
	/// </summary>
	internal sealed class StandingOrderPanel : PaymtSchemaPanelBase {
		//==============================================================================
		/* Public methods */

		public StandingOrderPanel(AcctSto aSto, Payments aCreatorPayments) : base(aSto) {
			// Only this constructor stores the creating Payments; with the model-based constructor
			// the field stays null, and the click handlers and the context menu check use it as it
			// is.
			m_aCreatorPayments = aCreatorPayments;
		}

		/// <summary>
		/// Takes an outbox order type, which OnFormCreate and OnFormFillIn compare against None and
		/// SepaModifyStandingOrder to decide which controls are editable and which toolbar buttons
		/// exist.
		/// </summary>
		public StandingOrderPanel(Model aModel, OutboxOrderType nOrderType) : base(aModel, nOrderType) {
		}

		//==============================================================================
		/* Protected methods */

		protected override void OnFormCreate() {
			AddPaymtSchemaFields();

			AddHeader(Txt.Get("StandingOrderPanel_Heading"));

			// The order of these five strings is the index contract shared with OnFormFillIn and
			// OnFormReadOut: 0=1, 1=2, 2=3, 3=6 and 4=12 months.
			m_aFreqSelectorComp = AddSelectorComponent(Txt.Get("StandingOrderPanel_FreqLabel"));
			m_aFreqSelectorComp.SetStrings(new string[] {
				Txt.Get("StandingOrderPanel_Monthly"),
				Txt.Get("StandingOrderPanel_BiMonthly"),
				Txt.Get("StandingOrderPanel_Quarterly"),
				Txt.Get("StandingOrderPanel_SemiAnnually"),
				Txt.Get("StandingOrderPanel_Annually")
			});
			m_aFreqSelectorComp.Mandatory = true;

			m_aNextDateDateComp = AddDatePickerComponent(Txt.Get("StandingOrderPanel_NextDateLabel"));
			m_aNextDateDateComp.Mandatory = true;

			m_aExecDaySelectorComp = AddSelectorComponent(Txt.Get("StandingOrderPanel_ExecDayLabel"));
			// The strings are built from Limits.MonthDays in its own order, so selector index i
			// corresponds to entry i of that array when OnFormReadOut converts it back.
			m_aExecDaySelectorComp.SetStrings(_BuildExecDaysStrings(Limits.MonthDays));
			m_aExecDaySelectorComp.Mandatory = true;

			m_aLastDateDateComp = AddDatePickerComponent(Txt.Get("StandingOrderPanel_LastDateLabel"));
			m_aLastDateDateComp.Mandatory = false;

			// A modify order may not change the schedule, so all four schedule controls are
			// disabled; OnFormReadOut skips disabled controls, and the stored values stay as
			// filled in.
			if (OrderType == OutboxOrderType.SepaModifyStandingOrder) {
				m_aFreqSelectorComp.Enabled = false;
				m_aNextDateDateComp.Enabled = false;
				m_aExecDaySelectorComp.Enabled = false;
				m_aLastDateDateComp.Enabled = false;
			} else {
				// The date handler is attached only when the next date can be edited, so picking a
				// date can pre-select the matching execution day.
				m_aNextDateDateComp.DateChanged += NextDateDateComp_DateChanged;
			}

			AddPaymtExtraFields();

			// Toolbar buttons are created only when the panel edits a stored standing order rather
			// than an outbox order.
			if (OrderType == OutboxOrderType.None) {
				AddCategoryToolbar();
				if (!ModelOEM.NoAcctAlarms) {
					m_aAlarmToolbarComponent = AddToolbarComponent(FormButtonKind.RoundPlain);
					m_aAlarmToolbarComponent.ImageName = ICONNAME_TOOLALARM;
					m_aAlarmToolbarComponent.Caption = Txt.Get("StandingOrderPanel_ToolAlarm");
					m_aAlarmToolbarComponent.HelpText = Txt.Get("StandingOrderPanel_ToolAlarmHelpText");
					m_aAlarmToolbarComponent.Click += AlarmToolbarComponent_Click;
				}

				// adding several order buttons always end in too many, so depending on the capabilities of the bank, only the supported ones should be shown
				if (!ModelOEM.NoOrders && !ModelOEM.PayCheck) {
					if (Payments.SupportsRemitt()) {
						m_aRemittToolbarComponent = AddToolbarComponent(FormButtonKind.RoundPlain);
						m_aRemittToolbarComponent.ImageName = "Remitt";
						m_aRemittToolbarComponent.Caption = OutboxOrder.GetOrderTypeText(OutboxOrderType.SepaSingRemitt);
						m_aRemittToolbarComponent.HelpText = Txt.Get("StandingOrderPanel_ToolRemittHelpText");
						// Each order button is created hidden; OnFormFillIn makes it visible only
						// when the filled-in standing order and its account qualify.
						m_aRemittToolbarComponent.Visible = false;
						m_aRemittToolbarComponent.Click += RemittToolbarComponent_Click;
					}

					if (Payments.SupportsOrder(OutboxOrderType.SepaSetupStandingOrder)) {
						m_aRemittStoToolbarComponent = AddToolbarComponent(FormButtonKind.RoundPlain);
						m_aRemittStoToolbarComponent.ImageName = "RemittSto";
						m_aRemittStoToolbarComponent.Caption = OutboxOrder.GetOrderTypeText(OutboxOrderType.SepaSetupStandingOrder);
						m_aRemittStoToolbarComponent.HelpText = Txt.Get("StandingOrderPanel_ToolRemittStoHelpText");
						m_aRemittStoToolbarComponent.Visible = false;
						m_aRemittStoToolbarComponent.Click += RemittStoToolbarComponent_Click;
					}

					if (Payments.SupportsOrder(OutboxOrderType.SepaSetupStandingDirDeb)) {
						m_aDirDebToolbarComponent = AddToolbarComponent(FormButtonKind.RoundPlain);
						m_aDirDebToolbarComponent.ImageName = "DirDeb";
						m_aDirDebToolbarComponent.Caption = OutboxOrder.GetOrderTypeText(OutboxOrderType.SepaSetupStandingDirDeb);
						m_aDirDebToolbarComponent.HelpText = Txt.Get("StandingOrderPanel_ToolDirDebHelpText");
						m_aDirDebToolbarComponent.Visible = false;
						m_aDirDebToolbarComponent.Click += DirDebToolbarComponent_Click;
					}

					if (Payments.SupportsOrder(OutboxOrderType.SepaSetupStandingDirDeb)) {
						m_aDirDebStoToolbarComponent = AddToolbarComponent(FormButtonKind.RoundPlain);
						m_aDirDebStoToolbarComponent.ImageName = "DirDebSto";
						m_aDirDebStoToolbarComponent.Caption = OutboxOrder.GetOrderTypeText(OutboxOrderType.SepaSetupStandingDirDeb);
						m_aDirDebStoToolbarComponent.HelpText = Txt.Get("StandingOrderPanel_ToolDirDebStoHelpText");
						m_aDirDebStoToolbarComponent.Visible = false;
						m_aDirDebStoToolbarComponent.Click += DirDebStoToolbarComponent_Click;
					}

					// One button serves both standing orders and standing direct debits;
					// OnFormFillIn picks the concrete order type per object through
					// GetModifyStandingOrderType.
					if (Payments.SupportsOrder(OutboxOrderType.SepaModifyStandingOrder) ||
						Payments.SupportsOrder(OutboxOrderType.SepaModifyStandingDirDeb)) {
						m_aModifyStoToolbarComponent = AddToolbarComponent(FormButtonKind.SquarePlain);
						m_aModifyStoToolbarComponent.Caption = Txt.Get("StandingOrderPanel_ToolOrderModifySto");
						m_aModifyStoToolbarComponent.HelpText = Txt.Get("StandingOrderPanel_ToolOrderModifyStoHelpText");
						m_aModifyStoToolbarComponent.Visible = false;
						m_aModifyStoToolbarComponent.Click += ModifyStoToolbarComponent_Click;
					}

					if (Payments.SupportsOrder(OutboxOrderType.SepaCancelStandingOrder) ||
						Payments.SupportsOrder(OutboxOrderType.SepaCancelStandingDirDeb)) {
						m_aCancelStoToolbarComponent = AddToolbarComponent(FormButtonKind.SquarePlain);
						m_aCancelStoToolbarComponent.Caption = Txt.Get("StandingOrderPanel_ToolOrderCancelSto");
						m_aCancelStoToolbarComponent.HelpText = Txt.Get("StandingOrderPanel_ToolOrderCancelStoHelpText");
						m_aCancelStoToolbarComponent.Visible = false;
						m_aCancelStoToolbarComponent.Click += CancelStoToolbarComponent_Click;
					}
				}

				if (PaymtMenu.HaveContextNewMenu(m_aCreatorPayments)) {
					m_aPaymtMenuToolbarComponent = AddToolbarComponent(FormButtonKind.RoundPlain);
					m_aPaymtMenuToolbarComponent.ImageName = ICONNAME_TOOLNEWORDER;
					m_aPaymtMenuToolbarComponent.HelpText = Txt.Get("StandingOrderPanel_ToolPaymtMenuHelpText");
					m_aPaymtMenuToolbarComponent.Click += PaymtMenuToolbarComponent_Click;
				}
			}
		}

		protected override void OnFormFillIn(object aObject) {
			base.OnFormFillIn(aObject);

			AcctSto aSto = (AcctSto)aObject;

			// The selector is set only for month-based schedules, using the inverse of the
			// read-out mapping; for example, a PeriodLen of 6 selects index 3, and any length
			// outside 1, 2, 3, 6 and 12 sets the index to -1.
			if (aSto.TimeUnit == AcctStoTimeUnit.Month) {
				int nSelectedIndex = -1;
				switch (aSto.PeriodLen) {
					case 1:
						nSelectedIndex = 0;
						break;
					case 2:
						nSelectedIndex = 1;
						break;
					case 3:
						nSelectedIndex = 2;
						break;
					case 6:
						nSelectedIndex = 3;
						break;
					case 12:
						nSelectedIndex = 4;
						break;
				}
				m_aFreqSelectorComp.SelectedIndex = nSelectedIndex;
			}

			m_aNextDateDateComp.Date = aSto.NextScheduledDate.ToDateTime();

			// The day list is rebuilt before Text is set, so the stored day string can be matched
			// against the current entries.
			m_aExecDaySelectorComp.SetStrings(_BuildExecDaysStrings(Limits.MonthDays));
			m_aExecDaySelectorComp.Text = aSto.ExecDayString;

			m_aLastDateDateComp.Date = aSto.LastScheduledDate.ToDateTime();

			if (!ModelOEM.NoOrders && !ModelOEM.PayCheck) {
				Acct aAcct = aSto.Acct;
				// Buttons are reconsidered only for stored SEPA standing orders on an online
				// account; otherwise they keep the hidden state from OnFormCreate. Each button
				// field is null-checked because OnFormCreate creates it only when the bank
				// supports the order.
				if (OrderType == OutboxOrderType.None && aAcct != null && aAcct.IsOnlineAccount && aSto.Class == PaymtClass.SEPA) {
					bool bDebit = aSto.Debit;
					bool bLocal = aSto.IsLocal;
					bool bBank = aSto.IsBank;

					OutboxOrderType eCancelStoType = Payments.GetCancelStandingOrderType(aSto);
					OutboxOrderType eModifyStoType = Payments.GetModifyStandingOrderType(aSto);

					if (m_aRemittToolbarComponent != null) {
						m_aRemittToolbarComponent.Visible = (bLocal && bDebit);
					}
					if (m_aRemittStoToolbarComponent != null) {
						m_aRemittStoToolbarComponent.Visible = (bLocal && bDebit && aAcct.SupportsOrder(OutboxOrderType.SepaSetupStandingOrder));
					}

					if (m_aDirDebToolbarComponent != null) {
						m_aDirDebToolbarComponent.Visible = (bLocal && !bDebit);
					}
					if (m_aDirDebStoToolbarComponent != null) {
						m_aDirDebStoToolbarComponent.Visible = (bLocal && !bDebit && aAcct.SupportsOrder(OutboxOrderType.SepaSetupStandingDirDeb));
					}

					if (m_aModifyStoToolbarComponent != null) {
						// Modify and cancel apply only to standing orders held at the bank, and
						// only when Payments returns a concrete order type that the account
						// supports.
						m_aModifyStoToolbarComponent.Visible = (bBank && eModifyStoType != OutboxOrderType.None && aAcct.SupportsOrder(eModifyStoType));
					}

					if (m_aCancelStoToolbarComponent != null) {
						m_aCancelStoToolbarComponent.Visible = (bBank && eCancelStoType != OutboxOrderType.None && aAcct.SupportsOrder(eCancelStoType));
					}
				}
			}
		}

		protected override void OnFormReadOut(object aObject) {
			base.OnFormReadOut(aObject);

			AcctSto aSto = (AcctSto)aObject;

			aSto.BeginUpdate();

			// Each field is written back only when its control is enabled, so the schedule stays
			// untouched for modify orders. An index outside 0 to 4 leaves TimeUnit and PeriodLen
			// unchanged.
			if (m_aFreqSelectorComp.Enabled) {
				switch (m_aFreqSelectorComp.SelectedIndex) {
					case 0:
						aSto.TimeUnit = AcctStoTimeUnit.Month;
						aSto.PeriodLen = 1;
						break;
					case 1:
						aSto.TimeUnit = AcctStoTimeUnit.Month;
						aSto.PeriodLen = 2;
						break;
					case 2:
						aSto.TimeUnit = AcctStoTimeUnit.Month;
						aSto.PeriodLen = 3;
						break;
					case 3:
						aSto.TimeUnit = AcctStoTimeUnit.Month;
						aSto.PeriodLen = 6;
						break;
					case 4:
						aSto.TimeUnit = AcctStoTimeUnit.Month;
						aSto.PeriodLen = 12;
						break;
				}
			}

			if (m_aNextDateDateComp.Enabled) {
				aSto.ExecuteFirstTimeOn = new SwiftDate(m_aNextDateDateComp.Date);
			}

			if (m_aExecDaySelectorComp.Enabled) {
				// Limits.MonthDays holds the days as "DD.", so selector index i maps to the day of
				// entry i. This only holds while the selector strings are built from the same
				// Limits.MonthDays.
				string sExecDay = Limits.MonthDays[m_aExecDaySelectorComp.SelectedIndex];
				// Uses the same two-digit character arithmetic as _BuildExecDaysStrings, so "15."
				// becomes 15 and "99." becomes 99.
				aSto.ExecDay = ((sExecDay[0] - '0') * 10) + (sExecDay[1] - '0');
			}
			if (m_aLastDateDateComp.Enabled) {
				aSto.LastScheduledDate = new SwiftDate(m_aLastDateDateComp.Date);
			}

			// reset error state on every save attempt, to give the database a chance to recover from the error state
			// this way the customer can save affected sto again and they will be sent to the bank at the next appropriate time
			if ((aSto.State & AcctStoState.Warning) != 0) {
				// State is replaced as a whole, so any other flags set with Warning are cleared as
				// well.
				aSto.State = AcctStoState.Local;
			}

			// Ends the update bracket opened by BeginUpdate, after every field and the state have
			// been written.
			aSto.EndUpdate();
		}

		protected override string OnFormValidate(object aObject) {
			// The next date is checked only when it can be edited; on failure the message from
			// Limits is returned, and the base checks do not run.
			if (m_aNextDateDateComp.Enabled && !Limits.ValidateScheduleDate(m_aNextDateDateComp.Date, false)) {
				return Limits.ErrorText;
			}
			return base.OnFormValidate(aObject);
		}

		protected override void OnFormAddObject(object aObject) {
			AcctSto aSto = (AcctSto)aObject;
			// Only an object without a parent is added to its account's standing orders, so saving
			// an object that is already in that collection does not add it a second time.
			if (aSto.Parent == null) {
				aSto.Acct.Stos.Add(aSto);
			}
		}

		protected override void OnSelectedAcctChanged() {
			// The current text is read before the list is rebuilt and written back afterwards, so
			// the displayed day is carried across the rebuild.
			String sExecDays = m_aExecDaySelectorComp.Text;
			m_aExecDaySelectorComp.SetStrings(_BuildExecDaysStrings(Limits.MonthDays));
			m_aExecDaySelectorComp.Text = sExecDays;
		}

		private void NextDateDateComp_DateChanged(object sender, EventArgs e) {
			// FormFillingIn keeps the handler out of OnFormFillIn, where the stored execution day
			// is set separately. DateTime.MinValue is treated as no date.
			if (m_aNextDateDateComp.Enabled && !FormFillingIn) {
				DateTime dateTime = m_aNextDateDateComp.Date;
				if (dateTime != DateTime.MinValue) {
					int day = dateTime.Day;
					// For example, 30 April is the month's last day, so day becomes 99 when "99"
					// is offered; 15 April gives 15.
					if (day == DateTime.DaysInMonth(dateTime.Year, dateTime.Month) && Limits.MonthDays.Contains("99")) {
						// next scheduled date is the last day in its month, and the month contains special "99" value for last day of month
						// that means "execute on last day of each month" instead of "execute on specific monthly due date"
						day = 99;
					}
					String sExecDayString = AcctSto.GetExecDayString(AcctStoTimeUnit.Month, day);
					m_aExecDaySelectorComp.Text = sExecDayString;
				}
			}
		}

		private void AlarmToolbarComponent_Click(object sender, EventArgs e) {
			AcctSto aSto = (AcctSto)FormObject;
			// The alarm is looked up through the OID stored on the standing order; a new alarm's
			// OID is written back, so the next click finds that alarm.
			AcctAlarm aAlarm = aSto.Acct.Alarms.FindAlarm(aSto.OutlookOID);
			if (aAlarm == null) {
				aAlarm = new AcctAlarm(aSto);
				aSto.OutlookOID = aAlarm.OID;
			}
			ShowForm(new AlarmPanel(Model), aAlarm, FormMode.Editing);
		}

		private void RemittToolbarComponent_Click(object sender, EventArgs e) {
			AcctSto aSto = (AcctSto)FormObject;
			AcctPaymt aPaymt = aSto.CreatePaymt(PaymtClass.SEPA, aSto.Debit);

			if (aPaymt.Debit) {
				Payments.NewSepaRemitt(aPaymt, OrderFormMode.ConfirmOrder);
			}
		}

		private void RemittStoToolbarComponent_Click(object sender, EventArgs e) {
			// The form is cancelled first, then the standing order is handed to m_aCreatorPayments
			// to set up a bank order; the modify, cancel and direct debit handlers follow the same
			// order.
			FormCancel();
			AcctSto aSto = (AcctSto)FormObject;
			m_aCreatorPayments.SetupStandingOrder(aSto, OrderFormMode.ConfirmOrder);
		}

		private void DirDebToolbarComponent_Click(object sender, EventArgs e) {
			AcctSto aSto = (AcctSto)FormObject;
			AcctPaymt aPaymt = aSto.CreatePaymt(PaymtClass.SEPA, aSto.Debit);

			if (!aPaymt.Debit) {
				Payments.NewSepaDirDeb(aPaymt, OrderFormMode.ConfirmOrder);
			}
		}

		private void DirDebStoToolbarComponent_Click(object sender, EventArgs e) {
			FormCancel();
			AcctSto aSto = (AcctSto)FormObject;
			m_aCreatorPayments.SetupStandingDirDeb(aSto, OrderFormMode.ConfirmOrder);
		}

		private void ModifyStoToolbarComponent_Click(object sender, EventArgs e) {
			FormCancel();
			AcctSto aSto = (AcctSto)FormObject;
			m_aCreatorPayments.ModifyStandingOrder(aSto);
		}

		private void CancelStoToolbarComponent_Click(object sender, EventArgs e) {
			FormCancel();
			AcctSto aSto = (AcctSto)FormObject;
			m_aCreatorPayments.CancelStandingOrder(aSto);
		}

		private void PaymtMenuToolbarComponent_Click(object sender, EventArgs e) {
			AcctSto aSto = (AcctSto)FormObject;
			PaymtMenu aMenu = PaymtMenu.CreateContextNewMenu(m_aCreatorPayments, aSto);
			// The menu opens anchored to the toolbar button that was clicked.
			ShowPaymtMenu(m_aPaymtMenuToolbarComponent, aMenu);
		}

		/// <summary>
		/// Converts each "DD." entry to its day number and formats it through
		/// AcctSto.GetExecDayString, so the result has the same length and order as the input.
		/// </summary>
		private static string[] _BuildExecDaysStrings(string[] vsMonthDays) {
			List<string> aAllExecDays = new List<string>(35);
			foreach (string sMonthDay in vsMonthDays) {
				// Character arithmetic on "DD.": '3' - '0' is 3, so "30." gives 3*10 + 0 = 30.
				int nDay = ((sMonthDay[0] - '0') * 10) + (sMonthDay[1] - '0');
				aAllExecDays.Add(AcctSto.GetExecDayString(AcctStoTimeUnit.Month, nDay));
			}
			return aAllExecDays.ToArray();
		}

		//==============================================================================
		/* Private fields */

		private Payments m_aCreatorPayments;
		/// <summary>
		/// Control fields set once in OnFormCreate; the toolbar button fields below remain null
		/// when their button is not created.
		/// </summary>
		private FormSelectorComponent m_aFreqSelectorComp;
		private FormDateComponent m_aNextDateDateComp;
		private FormSelectorComponent m_aExecDaySelectorComp;
		private FormDateComponent m_aLastDateDateComp;
		private FormToolbarComponent m_aAlarmToolbarComponent;
		private FormToolbarComponent m_aRemittToolbarComponent;
		private FormToolbarComponent m_aRemittStoToolbarComponent;
		private FormToolbarComponent m_aDirDebToolbarComponent;
		private FormToolbarComponent m_aDirDebStoToolbarComponent;
		private FormToolbarComponent m_aModifyStoToolbarComponent;
		private FormToolbarComponent m_aCancelStoToolbarComponent;
		private FormToolbarComponent m_aPaymtMenuToolbarComponent;
	}
}
