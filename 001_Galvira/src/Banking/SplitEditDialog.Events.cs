/*
 * Makes the split panel's category help open a category picker, built on first use and kept for
 * later requests; a chosen category's full name is written into the text component.
 */
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.Banking
{
	internal class SplitSlavePanelImpl : SplitSlavePanel
	{
		/// <summary>
		/// Stays null until the first category help request, then is reused.
		/// </summary>
		private CategoryPickerDialog m_aCategoryPickerDialog;

		// ================================================================================================================
		// constructors
		// ================================================================================================================

		public SplitSlavePanelImpl(Model aModel, AcctStmtEntrySplitSlaves aSplitSlaves) : base(aModel, aSplitSlaves)
		{
		}

		// ================================================================================================================
		// protected overrides: helpers
		// ================================================================================================================

		protected override void ShowCategoryHelper(FormTextComponent aCategoryTextComp, Model aModel, AcctStmtEntrySplitSlave aSplitSlave)
		{
			if (m_aCategoryPickerDialog == null)
			{
				// Offers the model's categories plus the Auto and Omit pseudo-categories, combined
				// as flags.
				m_aCategoryPickerDialog = new CategoryPickerDialog(this.Activity, aModel.Categories, null, PseudoCategories.Auto | PseudoCategories.Omit);
				m_aCategoryPickerDialog.CategorySelected += (sender2, e2) =>
				{
					aCategoryTextComp.Text = e2.CategoryFullName;
				};
			}
			// Passes the field's current text to the picker on every call.
			m_aCategoryPickerDialog.ShowPicker(aCategoryTextComp.Text);
		}
	}
}
