/*
 * Edits how one statement entry is split into parts. The master entry's payee, purpose and amount
 * are shown read-only, and a list box shows the parts of an AcctStmtEntrySplitSlaves collection.
 * Selecting or adding a part opens it in another form through Payments.ShowSplitSlave. Each
 * Changed event from the collection rebuilds the list, marks the panel as changed and revalidates,
 * so OnFormAcceptable follows the collection's Acceptable. Read-out applies the collection to the
 * statement with Split. For an existing split, two extra buttons either remove the split or leave
 * for the master entry's own form.
 */
using System;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
	public class SplitPanel: BankingPanelImpl
		{
		private FormTextComponent m_aPayeeNameTextBox;
		private FormTextComponent m_aPurposeTextBox;
		private FormCalcPadComponent m_aAmountCalcPad;
		private FormListBoxComponent m_aListBox;
		private FormButtonComponent m_aUnsplitButton;
		private FormButtonComponent m_aMasterButton;
		private Payments m_aCreatorPayments;

		private AcctStmtEntrySplitSlaves m_vSplits;
		/// <summary>
		/// True when a new split is being created; in that case the unsplit and master buttons are
		/// not added.
		/// </summary>
		private bool m_fCreateSplit;
		private bool m_fChanged;

		public SplitPanel(global::Galvira.FinModel.Model aModel, Payments aCreatorPayments, bool fCreateSplit): base(aModel)
			{
			FormTitle = Txt.Get("SplitPanel_FormTitle");
			m_aCreatorPayments = aCreatorPayments;
			m_fCreateSplit = fCreateSplit;
			}

		protected override void OnFormCreate()
			{
			m_aPayeeNameTextBox = AddTextComponent(Txt.Get("SplitPanel_PayeeNameLabel"));
			m_aPayeeNameTextBox.Enabled = false;
			m_aPurposeTextBox = AddMultilineTextComponent(Txt.Get("SplitPanel_PurposeLabel"));
			m_aPurposeTextBox.Enabled = false;
			m_aAmountCalcPad = AddDebitCreditCalcPadComponent(Txt.Get("SplitPanel_AmountLabel"));
			m_aAmountCalcPad.Enabled = false;
			m_aAmountCalcPad.Big = true;

			AddDivider();
			AddHeader(Txt.Get("SplitPanel_SplitListBoxLabel"));

			m_aListBox = AddListBoxComponent();
			m_aListBox.CreateItemText = Txt.Get("SplitPanel_AddItem");
			m_aListBox.RemoveItemText = Txt.Get("SplitPanel_RemoveItem");
			m_aListBox.Flags = FormSelectorComponentFlags.CanSelect | FormSelectorComponentFlags.CanCreate | FormSelectorComponentFlags.CanRemove;
			m_aListBox.ItemSelected += ListBox_ItemSelected;
			m_aListBox.ItemRemoved += ListBox_ItemRemoved;
			m_aListBox.CreateNewItem += ListBox_CreateNewItem;

			if (!m_fCreateSplit)
				{
				AddDivider();
				m_aUnsplitButton = AddButtonComponent(string.Empty, Txt.Get("SplitPanel_UnSplitButton"));
				m_aUnsplitButton.Click += UnsplitButton_Click;
				m_aMasterButton = AddButtonComponent(string.Empty, Txt.Get("SplitPanel_MasterButton"));
				m_aMasterButton.Click += MasterButton_Click;
				}
			}

		protected override void OnFormFillIn(object aObject)
			{
			m_vSplits = (AcctStmtEntrySplitSlaves)aObject;

			AcctStmtEntry aStmt = m_vSplits.MasterEntry;
			m_aPayeeNameTextBox.Text = aStmt.PayeePayerName;
			m_aPurposeTextBox.Text = aStmt.PaymtPurposeDisplayString;

			m_aAmountCalcPad.Amount = aStmt.Amount;
			m_aAmountCalcPad.Debit = aStmt.Debit;
			m_aAmountCalcPad.CurrencySymbol = ModelRegionInfo.GetCurrencySymbol(aStmt.CurrencyCode);

			_UpdateItems();
			// m_fChanged is reset here and set only by Splits_Changed, so it records only edits
			// made after the form was filled in.
			m_fChanged = false;
			m_vSplits.Changed += Splits_Changed;
			}

		protected override bool OnFormAcceptable()
			{
			return m_vSplits.Acceptable;
			}

		protected override void OnFormReadOut(object aObject)
			{
			m_vSplits.Stmt.Split(m_vSplits);
			}

		protected override void OnFormDestroy()
			{
			if (m_vSplits != null)
				{
				m_vSplits.Changed -= Splits_Changed;
				m_vSplits = null;
				}
			base.OnFormDestroy();
			}

		private void ListBox_ItemSelected(object sender, FormSelectorIndexEventArgs e)
			{
			int nIndex = e.Index;
			int nCount = m_vSplits.Count;
			// Indices outside 0 to Count-1 are ignored.
			if (nIndex >= 0 && nIndex < nCount)
				{
				Payments.ShowSplitSlave(m_vSplits[nIndex], FormMode.Change);
				}
			}

		private void ListBox_CreateNewItem(object sender, EventArgs e)
			{
			// NewSplit creates the part, and the Add-mode form adds it to its parent through
			// SplitSlavePanel.OnFormAddObject.
			AcctStmtEntrySplitSlave aSlave = m_vSplits.NewSplit();
			Payments.ShowSplitSlave(aSlave, FormMode.Add);
			}

		private void ListBox_ItemRemoved(object sender, FormSelectorIndexEventArgs e)
			{
			int nIndex = e.Index;
			int nCount = m_vSplits.Count;
			if (nIndex >= 0 && nIndex < nCount)
				{
				m_vSplits.Remove(m_vSplits[nIndex]);
				}
			}

		private void UnsplitButton_Click(object sender, EventArgs e)
			{
			ShowConfirm(null, Txt.Get("SplitPanel_UnSplitButtonConfirm"), () =>
				{
				// Runs only after the user confirms. It deletes the split on the statement and
				// then closes the form with FormCancel.
				m_vSplits.Stmt.SplitDelete(m_vSplits.MasterEntry);
				FormCancel();
				});
			}

		private void MasterButton_Click(object sender, EventArgs e)
			{
			// A confirmation is asked only if the parts changed since fill-in; otherwise the
			// master entry opens at once.
			if (m_fChanged)
				{
				ShowConfirm(null, Txt.Get("SplitPanel_MasterButtonConfirm"), () =>
					{
					AcctStmtEntry aStmt = m_vSplits.MasterEntry;
					FormCancel();
					m_aCreatorPayments.ShowPaymt(aStmt);
					});
				}
			else
				{
				// The master entry is read from m_vSplits before FormCancel, since OnFormDestroy
				// sets that field to null.
				AcctStmtEntry aStmt = m_vSplits.MasterEntry;
				FormCancel();
				m_aCreatorPayments.ShowPaymt(aStmt);
				}
			}

		private void Splits_Changed(object sender, EventArgs e)
			{
			_UpdateItems();
			m_fChanged = true;
			FormRevalidateComponents();
			}

		private void _UpdateItems()
			{
			int nCount = m_vSplits.Count;
			FormSelectorItem[] vItems = new FormSelectorItem[nCount];
			for (int i = 0; i < nCount; i++)
				{
				var aSlave = m_vSplits[i];
				// One item per part, showing its category (empty when null), purpose and display
				// amount. Each item can be selected and removed.
				FormSelectorItem aItem = new FormSelectorItem(
					aSlave,
					aSlave.UserCategory ?? string.Empty, aSlave.Purpose, null, aSlave.AmountDisplayString,
                    FormSelectorItemFlags.Selectable | FormSelectorItemFlags.Removable);
				vItems[i] = aItem;
				}
			m_aListBox.Items = vItems;
			}
		}
	}
