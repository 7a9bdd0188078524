/*
 * Builds the edit form for a statement entry and keeps its toolbar in step with the entry's split
 * state and flag. The constructor picks the payment schema from the entry's account type and
 * online status. OnFormCreate adds the schema fields and, for all but one OEM product value, a
 * toolbar. OnFormFillIn and flag changes both call _UpdateToolbar to recompute which buttons are
 * shown or enabled. The flag event subscribed in OnFormCreate is removed again in OnFormDestroy.
 */
using System;

using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms {

	/// <summary>
	/// Edit panel for the statement entry data model object.
	/// </summary>
	internal sealed class StmtEntryPanel : PaymtSchemaPanelBase {
		//==============================================================================
		/* Public methods */

		public StmtEntryPanel(AcctStmtEntry aEntry, Payments aCreatorPayments) :
			base(
				aEntry.Model,
				aEntry.Model.PaymtSchemas.GetStmtEntrySchema(aEntry.Acct.AcctType, aEntry.Acct.IsOnlineAccount),
				aEntry.Model.Accts.GetPaymtAccts(PaymtType.StatementEntry),
				PaymtType.StatementEntry) {

			// The creating Payments opens the follow-up forms: the split master, the split editor
			// and the new order menu.
			m_aCreatorPayments = aCreatorPayments;
		}

		//==============================================================================
		/* Protected methods */

		protected override void OnFormCreate() {
			AddPaymtSchemaFields();

			if (FlagSelectorComponent != null) {
				// Subscribed only when the schema provides a flag selector; OnFormDestroy removes
				// the same handler under the same null check.
				FlagSelectorComponent.SelectedFlagChanged += FlagSelectorComponent_SelectedFlagChanged;
			}

			// For one OEM product value, no toolbar buttons are created, and every button field
			// stays null; _UpdateToolbar checks each field for null.
			bool bShowToolbar = (ModelOEM.OEMProduct != "GLSLIGHT");
			if (bShowToolbar) {
				m_aMasterToolbarComponent = AddToolbarComponent(FormButtonKind.RoundPlain);
				m_aMasterToolbarComponent.ImageName = ICONNAME_TOOLBATCH;
				m_aMasterToolbarComponent.HelpText = Txt.Get("StmtEntryPanel_ToolMaster");
				m_aMasterToolbarComponent.Click += MasterToolbarComponent_Click;

				if (!ModelOEM.NoCategories) {
					m_aSplitToolbarComponent = AddToolbarComponent(FormButtonKind.RoundPlain);
					m_aSplitToolbarComponent.ImageName = ICONNAME_TOOLSPLIT;
					m_aSplitToolbarComponent.HelpText = Txt.Get("StmtEntryPanel_ToolSplit");
					m_aSplitToolbarComponent.Click += SplitToolbarComponent_Click;
				}

				m_aFlagOKToolbarComponent = AddToolbarComponent(FormButtonKind.RoundPlain);
				m_aFlagOKToolbarComponent.ImageName = ICONNAME_TOOLFLAGOK;
				m_aFlagOKToolbarComponent.HelpText = Txt.Get("StmtEntryPanel_ToolFlagOK");
				m_aFlagOKToolbarComponent.Click += CheckToolbarComponent_Click;

				m_aFlagToolbarComponent = AddToolbarComponent(FormButtonKind.RoundPlain);
				m_aFlagToolbarComponent.ImageName = ICONNAME_TOOLFLAG;
				m_aFlagToolbarComponent.HelpText = Txt.Get("StmtEntryPanel_ToolFlag");
				m_aFlagToolbarComponent.Click += FlagToolbarComponent_Click;

				AddCategoryToolbar();

				if (PaymtMenu.HaveContextNewMenu(m_aCreatorPayments)) {
					m_aOrderToolbarComponent = AddToolbarComponent(FormButtonKind.RoundPlain);
					m_aOrderToolbarComponent.ImageName = ICONNAME_TOOLNEWORDER;
					m_aOrderToolbarComponent.HelpText = Txt.Get("StmtEntryPanel_ToolRemitt");
					m_aOrderToolbarComponent.Click += OrderToolbarComponent_Click;
				}
			}
		}

		protected override void OnFormDestroy() {
			if (FlagSelectorComponent != null) {
				FlagSelectorComponent.SelectedFlagChanged -= FlagSelectorComponent_SelectedFlagChanged;
			}
			// The handler is detached before the base teardown runs.
			base.OnFormDestroy();
		}

		protected override void OnFormFillIn(object aObject) {
			AcctStmtEntry aEntry = (AcctStmtEntry)aObject;
			if (aEntry.Acct.IsOnlineAccount) {
				// The payee or payer label is set before base.OnFormFillIn fills the fields; debit
				// entries show the payee, and credits show the payer.
				SetPayeePayerNameLabel(aEntry.Debit ? Txt.Get("StmtEntryPanel_PayeeLabel") : Txt.Get("StmtEntryPanel_PayerLabel"));
			}
			base.OnFormFillIn(aObject);

			_UpdateToolbar(aEntry);
		}

		protected override void OnFormAddObject(object aObject) {
			AcctStmtEntry aEntry = (AcctStmtEntry)aObject;
			if (aEntry.Parent == null) {
				aEntry.Acct.Stmt.Add(aEntry);
			}
		}

		private void FlagSelectorComponent_SelectedFlagChanged(object sender, EventArgs e) {
			// A flag change is written to the entry right away, but only while the form toolbar is
			// visible.
			if (FormToolbarVisible) {
				AcctStmtEntry aEntry = (AcctStmtEntry)FormObject;
				aEntry.Flag = FlagSelectorComponent.SelectedFlag;
				_UpdateToolbar(aEntry);
			}
		}

		private void MasterToolbarComponent_Click(object sender, EventArgs e) {
			AcctStmtEntry aEntry = (AcctStmtEntry)FormObject;
			// If no split master matches the entry's SplitOID, nothing happens and the form stays
			// open.
			AcctStmtEntry aMasterEntry = aEntry.Stmt.FindSplitMaster(aEntry.SplitOID);

			if (aMasterEntry != null) {
				FormCancel();
				m_aCreatorPayments.ShowStmtEntry(aMasterEntry, FormMode.Step, null);
			}
		}

		private void SplitToolbarComponent_Click(object sender, EventArgs e) {
			FormCancel();
			AcctStmtEntry aEntry = (AcctStmtEntry)FormObject;
			m_aCreatorPayments.EditSplit(aEntry);
		}

		private void CheckToolbarComponent_Click(object sender, EventArgs e) {
			// Sets the selector to OK; the toolbar button for this is disabled once the entry's
			// flag is already OK.
			FlagSelectorComponent.SelectedFlag = AcctStmtEntryFlag.OK;
		}

		private void FlagToolbarComponent_Click(object sender, EventArgs e) {
			FlagSelectorComponent.ToolPickFlag(m_aFlagToolbarComponent);
		}

		private void OrderToolbarComponent_Click(object sender, EventArgs e) {
			AcctStmtEntry aEntry = (AcctStmtEntry)FormObject;
			PaymtMenu aMenu = PaymtMenu.CreateContextNewMenu(m_aCreatorPayments, aEntry);
			ShowPaymtMenu(m_aOrderToolbarComponent, aMenu);
		}

		/// <summary>
		/// Recomputes button state from the entry's split and flag values. For example, a split
		/// slave shows the master button and hides the split button, while an unsplit entry does
		/// the reverse.
		/// </summary>
		private void _UpdateToolbar(AcctStmtEntry aEntry) {
			if (m_aMasterToolbarComponent != null) {
				m_aMasterToolbarComponent.Enabled = m_aMasterToolbarComponent.Visible =
					((aEntry.Split & (AcctStmtEntrySplit.SplitMaster | AcctStmtEntrySplit.SplitSlave)) != 0);
			}

			if (m_aSplitToolbarComponent != null) {
				m_aSplitToolbarComponent.Enabled = m_aSplitToolbarComponent.Visible = (aEntry.Split == AcctStmtEntrySplit.None);
			}
			if (m_aFlagOKToolbarComponent != null) {
				m_aFlagOKToolbarComponent.Enabled = (aEntry.Flag != AcctStmtEntryFlag.OK);
			}
		}

		//==============================================================================
		/* Private fields */

		private Payments m_aCreatorPayments;
		private FormToolbarComponent m_aMasterToolbarComponent;
		private FormToolbarComponent m_aSplitToolbarComponent;
		private FormToolbarComponent m_aFlagOKToolbarComponent;
		private FormToolbarComponent m_aFlagToolbarComponent;
		private FormToolbarComponent m_aOrderToolbarComponent;
	}
}
