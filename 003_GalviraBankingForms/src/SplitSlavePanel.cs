/*
 * Edit form for one part of a split: category, amount with debit/credit, notes, and a delete
 * button. Fill-in and read-out copy these values between the fields and the
 * AcctStmtEntrySplitSlave. In Add mode, OnFormAddObject appends the part to its Parent collection.
 */
using System;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
	public class SplitSlavePanel: BankingPanelImpl
		{
		private CategoryComponent m_aCategoryComp;
		private FormCalcPadComponent m_aAmountCalcPadComp;
		private FormTextComponent m_aNotesTextComp;
		private FormButtonComponent m_aDeleteButton;

		public SplitSlavePanel(global::Galvira.FinModel.Model aModel): base(aModel)
			{
			FormTitle = Txt.Get("SplitSlavePanel_FormTitle");
			}

		protected override void OnFormCreate()
			{
			m_aCategoryComp = AddCategoryComponent(Txt.Get("SplitSlavePanel_CategoryLabel"));
			m_aAmountCalcPadComp = AddDebitCreditCalcPadComponent(Txt.Get("SplitSlavePanel_AmountLabel"));
			m_aAmountCalcPadComp.Mandatory = true;
			m_aNotesTextComp = AddTextComponent(Txt.Get("SplitSlavePanel_NotesLabel"), FormTextInputMode.MessageLine);

			m_aDeleteButton = AddButtonComponent(string.Empty, Txt.Get("SplitSlavePanel_DeleteButton"));
			m_aDeleteButton.Click += DeleteButton_Click;
			}

		protected override void OnFormAddObject(object aObject)
			{
			AcctStmtEntrySplitSlave aSlave = (AcctStmtEntrySplitSlave)aObject;
			aSlave.Parent.Add(aSlave);
			}

		protected override void OnFormFillIn(object aObject)
			{
			AcctStmtEntrySplitSlave aSlave = (AcctStmtEntrySplitSlave)aObject;
			m_aCategoryComp.Text = aSlave.UserCategory;
			// Offers the model's categories with PseudoCategories.None, or null when
			// Model.Categories is null.
			m_aCategoryComp.Categories = Model.Categories?.GetCategories(PseudoCategories.None, null, false);

			m_aAmountCalcPadComp.Debit = aSlave.Debit;
			m_aAmountCalcPadComp.Amount = aSlave.Amount;
			m_aNotesTextComp.Text = aSlave.Purpose;
			// The delete button is shown only for a part already held by its parent, so a part
			// that has not yet been added gets no delete button.
			m_aDeleteButton.Visible = aSlave.Parent != null && aSlave.Parent.Contains(aSlave);
			}

		protected override void OnFormReadOut(object aObject)
			{
			AcctStmtEntrySplitSlave aSlave = (AcctStmtEntrySplitSlave)aObject;
			// The category text is passed through Model.Trim before it is stored.
			aSlave.UserCategory = Model.Trim(m_aCategoryComp.Text);
			aSlave.Debit = m_aAmountCalcPadComp.Debit;
			aSlave.Amount = m_aAmountCalcPadComp.Amount;
			aSlave.Purpose = m_aNotesTextComp.Text;
			}

		private void DeleteButton_Click(object sender, EventArgs e)
			{
			AcctStmtEntrySplitSlave aSlave = (AcctStmtEntrySplitSlave)FormObject;
			// Removes the part only if its parent still holds it, then closes the form with
			// FormCancel.
			if (aSlave.Parent != null && aSlave.Parent.Contains(aSlave))
				{
				aSlave.Parent.Remove(aSlave);
				}
			FormCancel();
			}
		}
	}
