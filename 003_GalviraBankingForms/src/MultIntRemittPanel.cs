/*
 * Shows a batch of internal transfers held by a master AcctPaymt, with its account, the number of
 * batch entries and the total amount. Only the schedule date can be changed, within a range from
 * today to fifteen days ahead. Read-out stores the date and then has the master update its batch
 * slaves. The discard count from that update is passed on to the purpose update.
 */
using System;

using Galvira.Forms;

using Galvira.FinModel;

using Galvira.Swift;

namespace Galvira.BankingForms {
	public sealed class MultIntRemittPanel : BankingPanelImpl {

		public MultIntRemittPanel(Model aModel) : base(aModel) {
		}
		
		// ------------------- INITIALIZATION -------------------

		protected override void OnFormCreate() {

			FormTitle = OutboxOrder.GetOrderTypeText(OutboxOrderType.MultIntRemitt);

			m_aAcctSelector = AddAcctSelectorComponent(null);
			m_aAcctSelector.Mandatory = true;
			// The account is shown but cannot be changed.
			m_aAcctSelector.Enabled = false;

			AddHeader(Txt.Get("MultIntRemittPanel_SummarySectionTitle"));

			m_aCountText = AddTextComponent(
				Txt.Get("MultIntRemittPanel_CountLabel"), FormTextInputMode.String);
			m_aCountText.Enabled = false;

			m_aTotalAmountText = AddTextComponent(
				Txt.Get("MultIntRemittPanel_AmountLabel"), FormTextInputMode.String);
			m_aTotalAmountText.Enabled = false;

			AddHeader(Txt.Get("MultIntRemittPanel_OrderSectionTitle"));

			m_aScheduleDatePicker = AddDatePickerComponent(Txt.Get("MultIntRemittPanel_ScheduleLabel"));
		}

		protected override void OnFormFillIn(object aObject) {
			var aMultIntRemitt = (AcctPaymt) aObject;

			m_aAcctSelector.SelectedAcct = aMultIntRemitt.Acct;

			// The batch list belongs to the master's payment list; only its count is shown here.
			m_vBatchSlaves = aMultIntRemitt.Paymts.GetBatch(aMultIntRemitt);

			// Summary section
			//
			int nCount = m_vBatchSlaves.Count;
			m_aCountText.Text = nCount.ToString();
			// Always formatted with two decimal places and without a currency symbol.
			m_aTotalAmountText.Text = ModelAmount.FormatAmount(aMultIntRemitt.Amount, 2);

			// Order section
			//
			var dToday = DateTime.Today;
			// The range runs from today to 15 days later; opened on day 10 of a month, the last
			// selectable day is day 25.
			m_aScheduleDatePicker.SetDateRange(dToday, dToday.AddDays(15));
			m_aScheduleDatePicker.SetSafeDate(aMultIntRemitt.ScheduledDate.ToDateTime());
		}

		// ------------------- FORM READ-OUT -------------------

		protected override void OnFormReadOut(object aObject) {
			var aMultIntRemitt = (AcctPaymt) aObject;

			// Order section
			//
			var dScheduleDate = m_aScheduleDatePicker.Date;
			// An empty picker yields MinValue, which is replaced by today so that a real date is
			// always stored.
			if (dScheduleDate == DateTime.MinValue) {
				dScheduleDate = DateTime.Today;
			}

			aMultIntRemitt.BeginUpdate();

			aMultIntRemitt.ScheduledDate = new SwiftDate(dScheduleDate);

			// Take over information about slave batch orders which have been monkeyed with.
			//
			int nBatchDiscard = aMultIntRemitt.UpdateBatchSlaves();

			// It takes the count returned by UpdateBatchSlaves, so the slaves must be updated
			// first.
			aMultIntRemitt.UpdateBatchPaymtPurpose(nBatchDiscard);

			aMultIntRemitt.EndUpdate();
		}

		// ------------------- DATA -------------------

		private ModelObjectList m_vBatchSlaves;

		private AcctSelectorComponent m_aAcctSelector;

		private FormTextComponent m_aCountText;
		private FormTextComponent m_aTotalAmountText;

		private FormDateComponent m_aScheduleDatePicker;
	}
}
