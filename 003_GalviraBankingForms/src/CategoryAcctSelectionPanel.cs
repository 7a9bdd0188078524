/*
 * Panel listing the model's accounts of the queried types as check boxes, each checked when its
 * account is visible. Create builds the boxes and stores each account in its box's Tag. Fill-in
 * reads the Hidden flag, read-out writes it back, and destroy drops the tags and references.
 * Fill-in and read-out rely on OnFormCreate having run first.
 */
using System;
using System.Collections.Generic;

using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	public class CategoryAcctSelectionPanel : BankingPanelImpl
	{
		#region Private Fields

		private Model								m_aModel;

		private List<FormCheckBoxComponent>			m_vAcctCheckBoxes;

		#endregion

		#region CategoryAcctSelectionPanel implementation

		public CategoryAcctSelectionPanel(Model aModel)
			: base(aModel)
		{
			m_aModel = aModel;
		}

		protected override void OnFormCreate()
		{
			AddHeader(Txt.Get("CategoryAcctSelectionPanel_Header"));

			AddSmallText(Txt.Get("CategoryAcctSelectionPanel_Description"));

			m_vAcctCheckBoxes = new List<FormCheckBoxComponent>();

			Acct[]						vAccts = m_aModel.Accts.GetAccts(
													AcctTypes.AccountBalance |
													AcctTypes.BankingAccess |
													AcctTypes.Brokerage,
													true,
													true,
													0);

			foreach (Acct aAcct in vAccts)
			{
				FormCheckBoxComponent		aCheckBox = AddCheckBoxComponent(null, aAcct.AcctDisplayName);

				aCheckBox.Tag = aAcct;

				m_vAcctCheckBoxes.Add(aCheckBox);
			}
		}

		protected override void OnFormDestroy()
		{
			if (m_vAcctCheckBoxes != null)
			{
				foreach (FormCheckBoxComponent aCheckBox in m_vAcctCheckBoxes)
				{
					// Clearing the tags releases the account references held by the boxes before
					// the list is dropped.
					aCheckBox.Tag = null;
				}

				m_vAcctCheckBoxes.Clear();
				m_vAcctCheckBoxes = null;
			}

			m_aModel = null;

			base.OnFormDestroy();
		}

		protected override void OnFormFillIn(object aObject)
		{
			foreach (FormCheckBoxComponent aCheckBox in m_vAcctCheckBoxes)
			{
				Acct						aAcct = (Acct)aCheckBox.Tag;

				// Checked means the Hidden flag is clear.
				aCheckBox.Checked = (aAcct.Flags & AcctFlags.Hidden) == 0;
			}
		}

		protected override void OnFormReadOut(object aObject)
		{
			// Flag changes on every account are grouped between BeginUpdate and EndUpdate.
			m_aModel.Accts.BeginUpdate();

			foreach (FormCheckBoxComponent aCheckBox in m_vAcctCheckBoxes)
			{
				Acct						aAcct = (Acct)aCheckBox.Tag;

				// Only the Hidden bit is changed; the account's other flags are kept.
				if (aCheckBox.Checked)
				{
					aAcct.Flags &= ~AcctFlags.Hidden;
				}
				else
				{
					aAcct.Flags |= AcctFlags.Hidden;
				}
			}

			m_aModel.Accts.EndUpdate();
		}

		#endregion
	}
}
