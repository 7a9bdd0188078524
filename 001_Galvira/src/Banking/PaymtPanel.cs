/*
 * Edits one account payment on top of the shared payment-schema form. It adds an optional
 * scheduled date and, for payments without a parent, a save-payee check box. The constructor looks
 * at the payment's parent to decide whether the form gets an ordering-account list and the check
 * box. The form lifecycle methods each call the base first and then handle the scheduled date, and
 * OnFormAddObject files new top-level payments under their account.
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
	internal class PaymtPanel : PaymtSchemaPanelImpl
	{
		private bool m_fAddSavePayeeCheckBox;
		private FormDateComponent m_aScheduledDate;

		//-------------------------------------------------------------------
		public PaymtPanel(AcctPaymt aPaymt)
			: base(aPaymt.Model, aPaymt.Model.PaymtSchemas.GetPaymtSchema(aPaymt.Class, aPaymt.Debit), aPaymt.Parent == null ? aPaymt.Model.Accts.GetPaymtAccts(aPaymt.Type) : null, aPaymt.Type)
		{
			// Only a payment without a parent gets the check box, the same rule that decides
			// whether the base receives an account list or null.
			m_fAddSavePayeeCheckBox = (aPaymt.Parent == null);
		}
		
		//-------------------------------------------------------------------
		protected override void OnFormCreate()
		{
			base.OnFormCreate();

			AddHeader(Txt.Get("PaymtPanel_ScheduleDateHeading"));
			m_aScheduledDate = AddDatePickerComponent(Txt.Get("PaymtPanel_ScheduleDateLabel"));
			m_aScheduledDate.Mandatory = false;
			
			if (m_fAddSavePayeeCheckBox)
			{
				AddSavePayeeCheckBox();
			}
		}

		//-------------------------------------------------------------------
		protected override void OnFormFillIn(object aObject)
		{
			base.OnFormFillIn(aObject);
			
			AcctPaymt aAcctPaymt = (AcctPaymt)aObject;
			m_aScheduledDate.Date = aAcctPaymt.ScheduledDate.ToDateTime();
		}
		
		//-------------------------------------------------------------------
		protected override void OnFormReadOut(object aObject)
		{
			AcctPaymt aAcctPaymt = (AcctPaymt)aObject;
			// The base fields and the scheduled date are all written between one BeginUpdate and
			// EndUpdate pair on the payment.
			aAcctPaymt.BeginUpdate();
			
			base.OnFormReadOut(aObject);
			
			aAcctPaymt.ScheduledDate = new SwiftDate(m_aScheduledDate.Date);

			aAcctPaymt.EndUpdate();
		}
	
		//-------------------------------------------------------------------
		protected override void OnFormAddObject(object aObject)
		{
			AcctPaymt aAcctPaymt = (AcctPaymt)aObject;
			// Child payments are not added here; only a payment with no parent joins its account's
			// Paymts collection.
			if (aAcctPaymt.Parent == null)
			{
				aAcctPaymt.Acct.Paymts.Add(aAcctPaymt);
			}
		}
	}
}
