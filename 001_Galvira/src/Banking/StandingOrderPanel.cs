/*
 * Edits a standing order on top of the shared payment-schema form, adding frequency, next date,
 * execution day and last date fields. One constructor builds the form from the order's own payment
 * type. The other builds it from an outbox order type, which also decides whether the save-payee
 * check box appears and, for a modify order, disables all schedule fields. OnFormFillIn and
 * OnFormReadOut translate between the frequency selector's five entries and a month-based period
 * length. OnFormValidate checks the next date only while that field is enabled.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Util;

using Galvira.Util;
using Galvira.Swift;
using Galvira.FinModel;
using Galvira.Sepa;
using Galvira.Forms;
using Galvira.BotUtil;

namespace Galvira.Banking
{
	internal class StandingOrderPanel : PaymtSchemaPanelImpl
	{
		private bool m_fAddSavePayeeCheckBox;
		/// <summary>
		/// Set only by the order-type constructor; the other constructor leaves it at the enum's
		/// default value.
		/// </summary>
		private OutboxOrderType m_nOrderType;
		private FormSelectorComponent m_aFreqSelectorComp;
		private FormDateComponent m_aNextDateDateComp;
		private FormSelectorComponent m_aExecDaySelectorComp;
		private FormDateComponent m_aLastDateDateComp;
		
		//-------------------------------------------------------------------
		public StandingOrderPanel(AcctSto aSto)
			: base(aSto.Model, aSto.Model.PaymtSchemas.GetPaymtSchema(aSto.Class, aSto.Debit), aSto.Parent == null ? aSto.Model.Accts.GetPaymtAccts(aSto.Type) : null, aSto.Type)
		{
			m_fAddSavePayeeCheckBox = (aSto.Parent == null);
		}
		
		//-------------------------------------------------------------------
		public StandingOrderPanel(AcctSto aSto, OutboxOrderType nOrderType)
			: base(aSto.Model, aSto.Model.PaymtSchemas.GetOrderSchema(nOrderType), aSto.Parent == null ? aSto.Model.Accts.GetAccts(AcctTypes.Bank, true, false, nOrderType) : null, nOrderType)
		{
			// Only the two setup order types get the check box; a modify order does not, whatever
			// the order's parent is.
			m_fAddSavePayeeCheckBox = (nOrderType == OutboxOrderType.SepaSetupStandingOrder || nOrderType == OutboxOrderType.SepaSetupStandingDirDeb);
			m_nOrderType = nOrderType;
		}

		//-------------------------------------------------------------------
		protected override void OnFormCreate()
		{
			base.OnFormCreate();

			AddHeader(Txt.Get("StandingOrderPanel_Heading"));

			m_aFreqSelectorComp = AddSelectorComponent(Txt.Get("StandingOrderPanel_FreqLabel"));
			// The position of these five entries is the index that OnFormFillIn and OnFormReadOut
			// map to 1, 2, 3, 6 and 12 months.
			m_aFreqSelectorComp.SetItems(new string[]{Txt.Get("AcctSto_Monthly"), Txt.Get("AcctSto_BiMonthly"), Txt.Get("AcctSto_Quarterly"), Txt.Get("AcctSto_SemiAnnually"), Txt.Get("AcctSto_Annually")});
			m_aFreqSelectorComp.Mandatory = true;

			m_aNextDateDateComp = AddDatePickerComponent(Txt.Get("StandingOrderPanel_NextDateLabel"));
			m_aNextDateDateComp.Mandatory = true;

			m_aExecDaySelectorComp = AddSelectorComponent(Txt.Get("StandingOrderPanel_ExecDayLabel"));
			m_aExecDaySelectorComp.SetItems(Limits.MonthDays);
			m_aExecDaySelectorComp.Mandatory = true;

			m_aLastDateDateComp = AddDatePickerComponent(Txt.Get("StandingOrderPanel_LastDateLabel"));
			m_aLastDateDateComp.Mandatory = false;
			
			if (m_fAddSavePayeeCheckBox)
			{
				AddSavePayeeCheckBox();
			}
			
			// For a modify order every schedule field is disabled, which also makes OnFormValidate
			// skip the next-date check.
			if (m_nOrderType == OutboxOrderType.SepaModifyStandingOrder)
			{
				m_aFreqSelectorComp.Enabled = false;
				m_aNextDateDateComp.Enabled = false;
				m_aExecDaySelectorComp.Enabled = false;
				m_aLastDateDateComp.Enabled = false;
			}
		}

		//-------------------------------------------------------------------
		protected override void OnFormFillIn(object aObject)
		{
			base.OnFormFillIn(aObject);
			
			AcctSto aSto = (AcctSto)aObject;

			// Only month-based orders set the selector; a period length other than 1, 2, 3, 6 or
			// 12 gives index -1, and for example 3 selects index 2, the quarterly entry.
			if (aSto.TimeUnit == AcctStoTimeUnit.Month)
			{
				int nFreqSelectorIndex = -1;
				switch (aSto.PeriodLen)
				{
					case 1: nFreqSelectorIndex = 0; break;
					case 2: nFreqSelectorIndex = 1; break;
					case 3: nFreqSelectorIndex = 2; break;
					case 6: nFreqSelectorIndex = 3; break;
					case 12: nFreqSelectorIndex = 4; break;
				}
				m_aFreqSelectorComp.SelectedIndex = nFreqSelectorIndex;
			}
			
			m_aNextDateDateComp.Date = aSto.NextScheduledDate.ToDateTime();
			
			string sExecDay = aSto.GetExecDayString();
			if (sExecDay != null && sExecDay.Length == 2) sExecDay = "0" + sExecDay;
			m_aExecDaySelectorComp.Text = sExecDay;
			
			m_aLastDateDateComp.Date = aSto.LastScheduledDate.ToDateTime();
		}
		
		//-------------------------------------------------------------------
		protected override void OnFormReadOut(object aObject)
		{
			AcctSto aSto = (AcctSto)aObject;
			aSto.BeginUpdate();
			
			base.OnFormReadOut(aSto);

			int nFreqSelectorIndex = m_aFreqSelectorComp.SelectedIndex;
			// Index 0 to 4 becomes 1, 2, 3, 6 or 12 months; for example, index 3 sets Month with
			// PeriodLen 6. Any other index leaves TimeUnit and PeriodLen as they were.
			switch (nFreqSelectorIndex)
			{
				case 0: aSto.TimeUnit = AcctStoTimeUnit.Month; aSto.PeriodLen = 1; break;
				case 1: aSto.TimeUnit = AcctStoTimeUnit.Month; aSto.PeriodLen = 2; break;
				case 2: aSto.TimeUnit = AcctStoTimeUnit.Month; aSto.PeriodLen = 3; break;
				case 3: aSto.TimeUnit = AcctStoTimeUnit.Month; aSto.PeriodLen = 6; break;
				case 4: aSto.TimeUnit = AcctStoTimeUnit.Month; aSto.PeriodLen = 12; break;
			}

			aSto.ExecuteFirstTimeOn = new SwiftDate(m_aNextDateDateComp.Date);

			string sExecDayString = m_aExecDaySelectorComp.Text;
			// The execution day is read from the first two characters as decimal digits, so "07"
			// gives 0*10+7 = 7 and "28" gives 28; the text needs at least two characters.
			aSto.ExecDay = (sExecDayString[0] - '0') * 10 + (sExecDayString[1] - '0');
			
			aSto.LastScheduledDate = new SwiftDate(m_aLastDateDateComp.Date);

			aSto.EndUpdate();
		}
		
		//-----------------------------------------------------------------------
		protected override string OnFormValidate(object aObject)
		{
			// The date check runs before the base validation, and its error text is returned
			// instead of the base result.
			if (m_aNextDateDateComp.Enabled && !Limits.ValidateScheduleDate(m_aNextDateDateComp.Date, false)) return Limits.ErrorText;
			return base.OnFormValidate(aObject);
		}
		
		//-------------------------------------------------------------------
		protected override void OnFormAddObject(object aObject)
		{
			AcctSto aSto = (AcctSto)aObject;
			if (aSto.Parent == null)
			{
				aSto.Acct.Stos.Add(aSto);
			}
		}
	}
}
