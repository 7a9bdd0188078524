/*
 * Abstract form for one split part of an account statement entry, editing its category, signed
 * amount and purpose. The category field shows the user's category, or the omit-category name when
 * that is empty. Its hint shows the suggested category or the auto-category name, and the hint is
 * recomputed from the purpose text on every edit. New split parts are appended to the split
 * collection given to the constructor. Subclasses supply the category picker through
 * ShowCategoryHelper.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;

using Galvira.Util;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.Banking
{
	internal abstract class SplitSlavePanel : FormPanelImpl
	{
		private Model m_aModel;
		/// <summary>
		/// Collection that OnFormAddObject appends new split parts to.
		/// </summary>
		private AcctStmtEntrySplitSlaves m_aSplitSlaves;

		private FormTextComponent m_aCategoryTextComp;
		private FormCalcPadComponent m_aAmountCalcPadComp;
		private FormTextComponent m_aPurposeTextComp;
		
		//-------------------------------------------------------------------
		internal SplitSlavePanel(Model aModel, AcctStmtEntrySplitSlaves aSplitSlaves)
		{
			m_aModel = aModel;
			m_aSplitSlaves = aSplitSlaves;
		}

		//-------------------------------------------------------------------
		protected override void OnFormCreate()
		{
			// The drop-down accessory opens the category picker through Category_AccessoryClick.
			m_aCategoryTextComp = AddTextComponent(Txt.Get("SplitSlavePanel_CategoryLabel"), FormTextInputMode.Text, FormAccessory.DropDown);
			m_aCategoryTextComp.AccessoryClick += Category_AccessoryClick;
			
			m_aAmountCalcPadComp = AddDebitCreditCalcPadComponent(Txt.Get("SplitSlavePanel_AmountLabel"));
			m_aAmountCalcPadComp.Mandatory = true;

			m_aPurposeTextComp = AddMultilineTextComponent(Txt.Get("SplitSlavePanel_PurposeLabel"));
			m_aPurposeTextComp.TextChanged += new EventHandler(PurposeTextComp_TextChanged);
		}

		//-------------------------------------------------------------------
		protected override void OnFormAddObject(object aObject)
		{
			AcctStmtEntrySplitSlave aSplitSlave = (AcctStmtEntrySplitSlave)aObject;
			m_aSplitSlaves.Add(aSplitSlave);
		}

		//-------------------------------------------------------------------
		protected override void OnFormFillIn(object aObject)
		{
			AcctStmtEntrySplitSlave aSplitSlave = (AcctStmtEntrySplitSlave)aObject;

			string sCategory;
			sCategory = aSplitSlave.UserCategory;
			// An empty user category is shown as the omit-category name rather than as a blank
			// field; for example, "" displays OmitCategoryFullName.
			m_aCategoryTextComp.Text = (sCategory == "" ? Categories.OmitCategoryFullName : sCategory);
			m_aCategoryTextComp.Hint = (aSplitSlave.SuggestedCategory != null ? aSplitSlave.SuggestedCategory : Categories.AutoCategoryFullName);

			m_aAmountCalcPadComp.Debit = aSplitSlave.Debit;
			m_aAmountCalcPadComp.Amount = aSplitSlave.Amount;
			m_aPurposeTextComp.Text = aSplitSlave.Purpose;
		}

		//-------------------------------------------------------------------
		protected override void OnFormReadOut(object aObject)
		{
			AcctStmtEntrySplitSlave aSplitSlave = (AcctStmtEntrySplitSlave)aObject;

			aSplitSlave.UserCategory = Model.Trim(m_aCategoryTextComp.Text);
			
			// The debit flag and the amount come back separately from the calc pad, mirroring how
			// OnFormFillIn set them.
			aSplitSlave.Debit = m_aAmountCalcPadComp.Debit;
			aSplitSlave.Amount = m_aAmountCalcPadComp.Amount;
			aSplitSlave.Purpose = m_aPurposeTextComp.Text;
		}

		//-------------------------------------------------------------------
		private void Category_AccessoryClick(object sender, EventArgs e)
		{
			// The picker works on the split part currently bound to the form, which is read from
			// FormObject at click time.
			AcctStmtEntrySplitSlave aSplitSlave = (AcctStmtEntrySplitSlave)FormObject;
			ShowCategoryHelper(m_aCategoryTextComp, m_aModel, aSplitSlave);
		}
		
		//-------------------------------------------------------------------
		private void PurposeTextComp_TextChanged(object sender, EventArgs e)
		{
			// The purpose text is the only input to the suggestion; when nothing matches, the hint
			// falls back to the auto-category name.
			Category aCategory = m_aModel.Categories.SuggestCategory(new string[] { m_aPurposeTextComp.Text });
			if (aCategory != null)
			{
				m_aCategoryTextComp.Hint = aCategory.FullName;
			}
			else
			{
				m_aCategoryTextComp.Hint = Categories.AutoCategoryFullName;
			}
		}

		/// <summary>
		/// Subclasses decide how the category picker is shown and how a choice reaches
		/// aCategoryTextComp.
		/// </summary>
		protected abstract void ShowCategoryHelper(FormTextComponent aCategoryTextComp, Model aModel, AcctStmtEntrySplitSlave aSplitSlave);
	}
}
