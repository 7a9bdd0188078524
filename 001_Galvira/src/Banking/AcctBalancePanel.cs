/*
 * Shows and edits an account's statement balance as a date plus an unsigned amount with a
 * debit/credit switch. OnFormCreate builds the components. OnFormFillIn copies the account's
 * balance into them and decides which ones may be edited. OnFormReadOut writes back only the
 * enabled ones. The component fields are set during creation and used by both other methods, so
 * creation must run first.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using Galvira.FinTS;
using Galvira.Swift;
using Galvira.FinModel;
using Galvira.Util;
using Galvira.Forms;

namespace Galvira.Banking
{
	public class AcctBalancePanel : OrderPanelBase
	{
		#region Constructors

		public AcctBalancePanel() : base(null)
		{
		}

		#endregion

		#region FormControl Overrides

		protected override void OnFormCreate()
		{
			base.OnFormCreate();
			AddHeader(Txt.Get("AcctBalancePanel_Header"));
			m_aBalDateComp = AddDatePickerComponent(Txt.Get("AcctBalancePanel_DateLabel"));
			m_aBalDateComp.Mandatory = true;
			m_aBalValueComp = AddDebitCreditCalcPadComponent(Txt.Get("AcctBalancePanel_AmountLabel"));
			m_aBalValueComp.Mandatory = true;
			m_aBalInfoTextComp = AddSmallText(string.Empty);
		}

		protected override void OnFormFillIn(object aObject)
		{
			// The object must be an Acct, because the result of the cast is used without a null
			// check.
			Acct aAcct = aObject as Acct;
			FillInOrderAcct(aAcct);

			// The amount component holds a magnitude plus a debit flag, so a negative balance is
			// split: -250.00 shows as amount 250.00 with Debit set, and OnFormReadOut turns it
			// back into -250.00.
			decimal decBalanceValue = aAcct.StmtBalanceValue;
			SwiftDate aStmtBalanceDate = aAcct.StmtBalanceDate;
			m_aBalDateComp.Date = aStmtBalanceDate.ToDateTime();
			bool fBalDebit = false;
			if (decBalanceValue < 0)
			{
				decBalanceValue = -decBalanceValue;
				fBalDebit = true;
			}
			m_aBalValueComp.Amount = decBalanceValue;
			m_aBalValueComp.Debit = fBalDebit;

			if (aAcct.IsOnlineAccount)
			{
				// its an account that has been fetched online.
				m_aBalDateComp.Enabled = false;
				m_aBalValueComp.Enabled = false;
				m_aBalInfoTextComp.Label = Txt.Get("AcctBalancePanel_OnlineBalanceInfo");
			}
			else
			{
				// It's a self-entered account.
				AcctStmt aAcctStmt = aAcct.Stmt;
				bool fHasStmt = aAcctStmt != null && !aAcctStmt.IsEmpty;
				// A self-entered account that already has statement entries gets a locked balance
				// date and an explanatory line. Without entries the date stays editable and the
				// info line is hidden.
				if (fHasStmt)
				{
					m_aBalDateComp.Enabled = false;
					m_aBalInfoTextComp.Label = Txt.Get("AcctBalancePanel_BalanceInfo");
				}
				else
				{
					m_aBalDateComp.Enabled = true;
					m_aBalInfoTextComp.Visible = false;
				}
			}
		}

		protected override void OnFormReadOut(object aObject)
		{
			Acct aAcct = aObject as Acct;
			// BeginUpdate and EndUpdate wrap the single SetStmtBalance call. A disabled field
			// falls back to the account's current value, so a locked date or amount is written
			// back unchanged instead of taking whatever the control shows.
			aAcct.BeginUpdate();

			// Only take over the fields that are enabled
			decimal decBalanceValue = aAcct.StmtBalanceValue;
			SwiftDate aBalanceDate = aAcct.StmtBalanceDate;
			if (m_aBalValueComp.Enabled)
			{
				decBalanceValue = m_aBalValueComp.Amount;
				if (m_aBalValueComp.Debit)
					decBalanceValue = -decBalanceValue;
			}
			if (m_aBalDateComp.Enabled)
				aBalanceDate = new SwiftDate(m_aBalDateComp.Date);

			aAcct.SetStmtBalance(decBalanceValue, aBalanceDate);
			aAcct.EndUpdate();
		}

		#endregion

		#region Private Fields

		private FormDateComponent m_aBalDateComp;
		private FormCalcPadComponent m_aBalValueComp;
		private FormComponent m_aBalInfoTextComp;

		#endregion
	}
}
