/*
 * Shows one bank statement entry in a form panel and lets the user edit its category and notes.
 * OnFormCreate binds the header views, builds the toolbar, adds the two editable fields, and then
 * adds a read-only label and text pair for each optional entry field that has a value.
 * OnFormFillIn copies the entry into those views and marks it read. OnFormReadOut writes the
 * edited category and notes back into the same entry.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Java.IO;
using Galvira.AppBase;
using Galvira.BotUtil;
using Galvira.Forms;
using Galvira.FinModel;
using System;
using Galvira.Swift;
using Android.Text;
using Environment = System.Environment;

namespace Galvira.Banking
{
	internal class StmtEntryReportFragment : OrderPanelBase
	{
		AcctStmtEntry m_aEntry;
		MainActivity m_aMainActivity;
		View m_aFlagColorView;
		ImageView m_aFlagImageView;
		TextView m_aEntryTextTextView;
		TextView m_aEntryDateTextView;
		TextView m_aValueTextView;
		TextView m_aPayeeNameTextView;
		TextView m_aPurposeTextView;
		FormTextComponent m_aCategoryTextComponent;
		FormTextComponent m_aNotesTextComponent;
		StmtEntryToolbar m_aToolbar;

		/// <summary>
		/// The base receives null. The entry shown comes from m_aEntry, and neither fill-in nor
		/// read-out uses its object argument.
		/// </summary>
		public StmtEntryReportFragment(AcctStmtEntry aEntry, MainActivity aMainActivity) : base(null)
		{
			m_aEntry = aEntry;
			m_aMainActivity = aMainActivity;
		}

		protected override void OnFormCreate()
		{
			m_aFlagColorView = FragmentView.FindViewById(Resource.Id.Report_FlagColorView);
			m_aFlagImageView = (ImageView)FragmentView.FindViewById(Resource.Id.Report_FlagImageView);
			m_aPayeeNameTextView = (TextView)FragmentView.FindViewById(Resource.Id.Report_PayeeNameText);
			m_aEntryDateTextView = (TextView)FragmentView.FindViewById(Resource.Id.Report_EntryDateText);
			m_aValueTextView = (TextView)FragmentView.FindViewById(Resource.Id.Report_ValueText);
			m_aEntryTextTextView = (TextView)FragmentView.FindViewById(Resource.Id.Report_EntryText);
			m_aPurposeTextView = (TextView)FragmentView.FindViewById(Resource.Id.Report_PurposeText);

			m_aToolbar = new StmtEntryToolbar(m_aMainActivity, this);

			FormAddLabel(Resource.String.Stmt_reportCategoryLabel_txt);
			m_aCategoryTextComponent = FormAddEditTextWithAccessory(InputTypes.TextFlagMultiLine, Resource.Drawable.Acct_list_arrow_icon, 48);
			m_aCategoryTextComponent.AccessoryClick += this.CategoryTextComponent_AccessoryClick;

			FormAddLabel(Resource.String.Stmt_reportNotesLabel_txt);
			m_aNotesTextComponent = FormAddEditText(InputTypes.TextFlagMultiLine);

			// Each optional row is added only when its value is present, meaning a non-null
			// SwiftDate or string, so the form's length varies from entry to entry.
			SwiftDate vValueDate = m_aEntry.ValueDate;
			if(!vValueDate.IsNull)
			{
				FormAddLabel(Resource.String.Stmt_reportValueDateLabel_txt);
				FormAddText(m_aEntry.ValueDate.ToDateTime().ToShortDateString(), 18.0f);
			}

			if(m_aEntry.EndToEndId != null)
			{
				FormAddLabel(Resource.String.Stmt_reportEndToEndIdLabel_txt);
				FormAddText(m_aEntry.EndToEndId, 18.0f);
			}

			if(m_aEntry.PayeePayerAcctNo != null)
			{
				FormAddLabel(Resource.String.Stmt_reportPayeeAcctNoLabel_txt);
				FormAddText(m_aEntry.PayeePayerAcctNo, 18.0f);
			}

			if(m_aEntry.PayeePayerBankCode != null)
			{
				FormAddLabel(Resource.String.Stmt_reportPayeeBankCodeLabel_txt);
				FormAddText(m_aEntry.PayeePayerBankCode, 18.0f);
			}

			if(m_aEntry.PmtInfId != null)
			{
				FormAddLabel(Resource.String.Stmt_reportPmtInfIdLabel_txt);
				FormAddText(m_aEntry.PmtInfId, 18.0f);
			}

			if(m_aEntry.BankRef != null)
			{
				FormAddLabel(Resource.String.Stmt_reportBankRefLabel_txt);
				FormAddText(m_aEntry.BankRef, 18.0f);
			}

			if(m_aEntry.MandateId != null)
			{
				FormAddLabel(Resource.String.Stmt_reportMandateIdLabel_txt);
				FormAddText(m_aEntry.MandateId, 18.0f);
			}

			if(m_aEntry.CreditorId != null)
			{
				FormAddLabel(Resource.String.Stmt_reportCreditorIdLabel_txt);
				FormAddText(m_aEntry.CreditorId, 18.0f);
			}

			if(m_aEntry.Primanota != null)
			{
				FormAddLabel(Resource.String.Stmt_reportPrimanotaLabel_txt);
				FormAddText(m_aEntry.Primanota, 18.0f);
			}

			base.OnFormCreate();
		}

		protected override void OnFormFillIn(Object aObject)
		{
			m_aToolbar.UpdateToolbar(m_aEntry);

			FillInOrderAcct(m_aEntry.Acct);

			_RefreshFlag();

			m_aPayeeNameTextView.Text = m_aEntry.Caption;

			// Falls back from entry date to value date and clears the text when both are null. For
			// example, an entry with only a value date shows it both here and in the value date
			// row.
			SwiftDate vDate = m_aEntry.EntryDate;
			if(!vDate.IsNull)
				m_aEntryDateTextView.Text = m_aEntry.EntryDate.ToDateTime().ToShortDateString();
			else
			{
				vDate = m_aEntry.ValueDate;
				if(!vDate.IsNull)
					m_aEntryDateTextView.Text = m_aEntry.ValueDate.ToDateTime().ToShortDateString();
				else
					m_aEntryDateTextView.Text = null;
			}

			m_aValueTextView.Text = m_aEntry.AmountDisplayString;
			// Debit amounts use the debit colour resource; all others use the credit colour.
			int nColorId = (m_aEntry.Debit ? Resource.Color.Acct_stmt_entry_debit_color : Resource.Color.Acct_stmt_entry_credit_color);
			m_aValueTextView.SetTextColor(Activity.Resources.GetColor(nColorId));

			m_aEntryTextTextView.Text = m_aEntry.CaptionText;
			m_aPurposeTextView.Text = m_aEntry.PaymtPurposeDisplayString;

			string sCategory = m_aEntry.UserCategory;
			// An empty category shows the omit pseudo-category name, while a null one is not equal
			// to "" and leaves the field empty. The hint is the suggested category or, when there
			// is none, the auto pseudo-category name.
			m_aCategoryTextComponent.Text = (sCategory != "" ? sCategory : Categories.OmitCategoryFullName);
			m_aCategoryTextComponent.Hint = m_aEntry.SuggestedCategory ?? Categories.AutoCategoryFullName;

			m_aNotesTextComponent.Text = m_aEntry.Notes;

			// Simply opening the report marks the entry read, wrapped in BeginUpdate and EndUpdate
			// as in OnFormReadOut.
			m_aEntry.BeginUpdate();
			m_aEntry.ReadStatus = true;
			m_aEntry.EndUpdate();
		}

		protected override void OnFormReadOut(Object aObject)
		{
			m_aEntry.BeginUpdate();

			// The category is trimmed through Model.Trim before it is stored; notes are stored as
			// typed.
			m_aEntry.UserCategory = Model.Trim(m_aCategoryTextComponent.Text);
			m_aEntry.Notes = m_aNotesTextComponent.Text;

			m_aEntry.EndUpdate();
		}

		void CategoryTextComponent_AccessoryClick(object sender, EventArgs e)
		{
			// The picker lists the model's categories, the suggested one, and the auto and omit
			// pseudo-categories, starting at the field's current text. A pick only replaces that
			// text, which reaches the entry on the next OnFormReadOut.
			CategoryPickerDialog vDlg = new CategoryPickerDialog(
				Activity,
				m_aEntry.Model.Categories,
				m_aEntry.SuggestedCategory,
				PseudoCategories.Auto | PseudoCategories.Omit);

			vDlg.CategorySelected += (sender2, e2) => { m_aCategoryTextComponent.Text = e2.CategoryFullName; };

			vDlg.ShowPicker(m_aCategoryTextComponent.Text);
		}

		private void _RefreshFlag()
		{
			// Every flag sets the colour strip through the flag list adapter. Only OK shows an
			// icon; None and the listed colours clear it, and any other value leaves the previous
			// image in place.
			AcctStmtEntryFlag nFlag = m_aEntry.Flag;
			m_aFlagColorView.SetBackgroundColor(BankingForms.AcctFlagsListAdapter.GetColor(Activity, nFlag));

			switch(nFlag)
			{
			case AcctStmtEntryFlag.OK:
				m_aFlagImageView.SetImageResource(Resource.Drawable.Acct_flag_OK_icon);
				break;

			case AcctStmtEntryFlag.None:
			case AcctStmtEntryFlag.Red:
			case AcctStmtEntryFlag.Blue:
			case AcctStmtEntryFlag.Yellow:
			case AcctStmtEntryFlag.Green:
			case AcctStmtEntryFlag.Gray:
			case AcctStmtEntryFlag.Purple:
				m_aFlagImageView.SetImageDrawable(null);
				break;
			}
		}
	}
}
