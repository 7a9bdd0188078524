/*
 * Offers a form to reconcile one statement entry with a payment already recorded for its account.
 * Candidates come from AcctPaymts.FindMatches, limited to local, postdated, sent outbox and
 * advised payments. CanReconcile runs the same query, so callers can check before showing the
 * form. Fill-in builds one selector item per candidate and preselects the first. Submit hands the
 * chosen payment to the entry's statement and closes the form.
 */
using System;
using System.Collections.Generic;
using Galvira.Swift;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    public class ReconcilePanel : BankingPanelImpl
    {
        public ReconcilePanel(Model aModel)
            : base(aModel)
        {
            FormTitle = Caption;
        }

        
        // *** Public

        public static string Caption { get { return Txt.Get("ReconcilePanel_Caption"); } }


		/// <summary>
		/// Shared by CanReconcile and OnFormFillIn so that both see exactly the same candidate set.
		/// </summary>
		public static PaymtMatch[] GetReconcileCandidates(AcctStmtEntry aEntry, AcctPaymts vPaymts)
		{
			return AcctPaymts.FindMatches(aEntry, vPaymts, 
				1, 
				AcctPaymtState.Local | AcctPaymtState.PostdatedRemitt | AcctPaymtState.OutboxRemittSent | AcctPaymtState.AdvisedPaymt, 
				default(SwiftDate), 
				default(SwiftDate));
		}

		/// <summary>
		/// Returns false when the account has no payments collection or the entry is split in any
		/// way. Otherwise it returns true only if at least one candidate exists.
		/// </summary>
		public static bool CanReconcile(AcctStmtEntry aEntry)
		{
			AcctPaymts vPaymts = aEntry.Acct.Paymts;

			if (vPaymts == null)
				return false;

			if (aEntry.Split != AcctStmtEntrySplit.None)
				return false;

			PaymtMatch[] vCandidates = GetReconcileCandidates(aEntry, vPaymts);
			return (vCandidates.Length != 0);
		}


		// *** Events

		protected override void OnFormCreate()
		{
			AddSmallText(Txt.Get("ReconcilePanel_InfoText"));

			// The amount and entry text boxes are disabled and only display the entry being
			// reconciled.
			m_aAmountTextBox = AddTextComponent(Txt.Get("ReconcilePanel_AmountLabel"), FormTextInputMode.Text, FormAccessory.None);
			m_aAmountTextBox.Enabled = false;

			m_aStmtEntryTextBox = AddMultilineTextComponent(Txt.Get("ReconcilePanel_StmtEntryLabel"));
			m_aStmtEntryTextBox.Enabled=false;

			m_aPaymtSelector = AddSelectorComponent(Txt.Get("ReconcilePanel_PaymtSelectorLabel"));
			m_aPaymtSelector.Mandatory = true;
			m_aPaymtSelector.Flags = FormSelectorComponentFlags.ShowDetails;
		}

		protected override void OnFormFillIn(object aObject)
		{
			AcctStmtEntry aEntry = (AcctStmtEntry)aObject;

			m_aAmountTextBox.Text = aEntry.AmountDisplayString;
			m_aStmtEntryTextBox.Text = aEntry.ListPrimaryText;

			AcctPaymts vPaymts = aEntry.Acct.Paymts;
			PaymtMatch[] vCandidates = GetReconcileCandidates(aEntry, vPaymts);

			List<FormSelectorItem> vItems = new List<FormSelectorItem>();

			foreach (PaymtMatch aMatch in vCandidates)
			{
				AcctPaymt aPaymt = (AcctPaymt)aMatch.Paymt;

				string sPurpose = aPaymt.PaymtPurposeDisplayString;

				string sCaption = aPaymt.Caption;

				// The caption is extended with the scheduled date in short date format when one is
				// set. For a batch master payment it is also extended with the formatted batch
				// count.
				if (!aPaymt.ScheduledDate.IsNull)
					sCaption += " " + aPaymt.ScheduledDate.ToDateTime().ToShortDateString();

                if ((aPaymt.State & AcctPaymtState.BatchMaster) != 0)
                {
                    int nBatchCount = aPaymt.Paymts.GetBatchCount(aPaymt);
                    sCaption += " " + Txt.Format("ReconcilePanel_Count", nBatchCount);
                }

				vItems.Add(new FormSelectorItem(aPaymt, sPurpose, sCaption));
			}

			m_aPaymtSelector.SetItems(vItems.ToArray());

			// The first candidate is preselected when any exist; with none, the mandatory selector
			// stays empty.
			if (vCandidates.Length > 0)
				m_aPaymtSelector.SelectedIndex = 0;
		}

		protected override void OnFormSubmit(object aObject, bool fAddObject, Action fnCloseForm)
		{
			AcctStmtEntry aEntry = (AcctStmtEntry)aObject;
			AcctPaymt aSelectedPaymt = (AcctPaymt)m_aPaymtSelector.SelectedObject;
			
			// With nothing selected the form stays open and no reconciliation is made.
			if (aSelectedPaymt == null)
				return;

			aEntry.Stmt.ReconcilePaymt(aEntry, aSelectedPaymt);

			fnCloseForm();
		}
		
		#region Private
		
		FormTextComponent m_aAmountTextBox;
		FormTextComponent m_aStmtEntryTextBox;
		FormSelectorComponent m_aPaymtSelector;

		#endregion
	}
}
