using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Sepa;
using Galvira.AppBase;
using Galvira.Swift;
using static Galvira.FinModel.ModelCollection;

namespace Galvira.BankingForms
{
	// Panel for entering the scheduled payment date on multiple payments at once
	public class ScheduleDatePanel : BankingPanelImpl
	{
		// Constructor
		public ScheduleDatePanel(Model aModel) :
			base(aModel)
		{
		}

		// Called by framework when panel is created
		protected override void OnFormCreate()
		{
			FormTitle = Txt.Get("ScheduleDatePanel_FormTitle");

			AddHeader(Txt.Get("ScheduleDatePanel_Header"));
			AddSmallText(Txt.Get("ScheduleDatePanel_Info"));

			m_aDateComp = AddDatePickerComponent(null);
			m_aDateComp.SetDateRange(DateTime.Today, DateTime.MaxValue);
		}

		// Called by framework when panel shall show the selected objects
		protected override void OnFormFillIn(object aObject)
		{
			// The framework passes the selection as a sequence; every element must be an AcctPaymt
			// or the foreach cast throws.
			IEnumerable vObjects = (IEnumerable) aObject;
			// MinValue stays when no selected payment has a scheduled date, so the picker then
			// shows no usable date.
			DateTime aDate = DateTime.MinValue;

			// Only the first payment that has a date is shown; differing dates on the other
			// payments are not reflected.
			foreach (AcctPaymt aPaymt in vObjects)
			{
				if (aPaymt.ScheduledDate.IsNull == false)
				{
					aDate = aPaymt.ScheduledDate.ToDateTime();
					break;
				}
			}

			m_aDateComp.Date = aDate;
		}

		// Called by framework when panel is submitted and shall read values from the panel components
		protected override void OnFormReadOut(object aObject)
		{
			IEnumerable vObjects = (IEnumerable) aObject;
			// One SwiftDate is built and assigned to every selected payment, so all end up with
			// the same date.
			SwiftDate aSchedDate = new SwiftDate(m_aDateComp.Date);

			foreach (AcctPaymt aPaymt in vObjects)
			{
				// Parents are opened per payment but closed only after every payment is written,
				// so a parent shared by several payments stays inside one update until the whole
				// loop is done.
				aPaymt.Parent.BeginUpdate();
				aPaymt.BeginUpdate();

				aPaymt.ScheduledDate = aSchedDate;

				// Update all payments in the batch
				if (aPaymt.State.HasFlag(AcctPaymtState.BatchMaster))
					aPaymt.UpdateBatchSlaves();

				aPaymt.EndUpdate();
			}

			// Runs once per payment, matching the BeginUpdate calls above one for one, even when
			// several payments share a parent.
			foreach (AcctPaymt aPaymt in vObjects)
				aPaymt.Parent.EndUpdate();
		}

		// The scheduled date text box control
		private FormDateComponent m_aDateComp;
	}

	// Panel selecting options for SEPA .xml export
	// The panel handles both bank transfers (pain.001) and direct debits (pain.008)
	public sealed class SepaExportPanel : BankingPanelImpl
	{
		// Constructor
		internal SepaExportPanel(Model aModel, bool fDirDeb) :
			base(aModel)
		{
			m_fDirDeb = fDirDeb;
			// Limits depend on the payment type chosen here, so the date range in OnFormFillIn
			// differs between transfers and direct debits.
			m_aLimits = new PaymtLimits(fDirDeb ? PaymtType.Income : PaymtType.Expense, PaymtClass.SEPA);
		}

		// Called by framework when panel is initially created
		protected override void OnFormCreate()
		{
			FormTitle = Txt.Get("SepaExportPanel_FormTitle");

			AddHeader(Txt.Get("SepaExportPanel_Heading"));
			AddSmallText(Txt.Get("SepaExportPanel_BodyText"));

			m_aMessageInfoSelector = AddSelectorComponent(Txt.Get("SepaExportPanel_MessageInfoLabel"));
			m_aMessageInfoSelector.Mandatory = true;

			if (m_fDirDeb)
				m_aMessageInfoSelector.SetObjects(SepaPainInfo.AllDebitPainInfos);
			else
				m_aMessageInfoSelector.SetObjects(SepaPainInfo.AllCreditPainInfos);

			// .xml file information		
			m_aMessageInfoSelector.ItemSelected += MessageInfoComboBox_SelectedIndexChanged;

			// Empty until a message format is selected; the ItemSelected handler fills it.
			m_aMessageInfoDescLabel = AddStaticComponent(string.Empty, string.Empty);

			AddHeader(Txt.Get("SepaExportPanel_OrderHeader"));

			// Initiator name
			m_aInitiatorNameTextBox = AddTextComponent(Txt.Get("SepaExportPanel_InitiatorNameLabel"));

			// Batch booking
			m_aBatchBookingSelector = AddSelectorComponent(Txt.Get("SepaExportPanel_BatchBookingLabel"));
			m_aBatchBookingSelector.Mandatory = true;
			// The selected index is cast straight to SepaTriState on read-out and fill-in, so the
			// description order must match the enum values.
			m_aBatchBookingSelector.SetStrings(SepaBatchBookingConverter.GetAllDescriptions());

			// Id of the payment information - up to 35 characters long
			m_aPmtInfIdTextBox = AddTextComponent(Txt.Get("SepaExportPanel_ReferenceLabel"));

			m_aScheduleDatePicker = AddDatePickerComponent(Txt.Get("SepaExportPanel_ScheduleDateLabel"));
			m_aScheduleDatePicker.Mandatory = true;
			m_aScheduleDatePicker.DateChanged += ScheduleDatePicker_DateChanged;

			if (m_fDirDeb)
			{
				AddHeader(Txt.Get("SepaExportPanel_DirDebHeader"));

				// Creditor ID (aka "Self ID" aka "SEPA direct debit Id")
				m_aCreditorIdTextBox = AddTextComponent(Txt.Get("SepaExportPanel_CreditorIdLabel"));
				m_aCreditorIdTextBox.Mandatory = true;

				// Local Instrument
				m_aLocalInstrSelector = AddSelectorComponent(Txt.Get("SepaExportPanel_LocalInstrLabel"));
				m_aLocalInstrSelector.Mandatory = true;

				string[] aCodes = SepaLocalInstrumentCodeConverter.GetAllCodes();
				string[] aNames = SepaLocalInstrumentCodeConverter.GetAllDescriptions();

				// Display names and codes are paired by position; SelectedObject later yields the
				// code string.
				m_aLocalInstrSelector.SetItems(aNames, aCodes);

				// Sequence type
				m_aSequenceTypeSelector = AddSelectorComponent(Txt.Get("SepaExportPanel_SequenceTypeLabel"));
				m_aSequenceTypeSelector.Mandatory = true;

				string[] aCodes2 = SepaSequenceTypeConverter.GetAllCodes(); 
				string[] aNames2 = SepaSequenceTypeConverter.GetAllDescriptions();

				m_aSequenceTypeSelector.SetItems(aNames2, aCodes2);

				// Hook up events
				m_aCreditorIdTextBox.LostFocus += CreditorIdTextBox_LostFocus;
			}

			AddDivider();

			// Output .xml file name
			m_aFileSaveComp = AddFileSaveComponent(Txt.Get("SepaExportPanel_FileNameLabel"));
			m_aFileSaveComp.DefaultFileNameExtension = ".xml"; 

			m_aFileSaveComp.Mandatory = true;

			// Should exported transactions be marked as sent?
			m_aMarkAsSentCheckBox = AddCheckBoxComponent(string.Empty, Txt.Get("SepaExportPanel_MarkAsSentCheckBox"));
		}

		// Called by framework when panel shall show the selected objects
		protected override void OnFormFillIn(object aObject)
		{
			AcctPaymt aMasterPaymt = (AcctPaymt) aObject;

			// Index 0 must exist, so the pain info lists must not be empty.
			m_aMessageInfoSelector.SelectedIndex = 0;
			// Falls back from the payment's own name to the account originator name, then to the
			// holder name, taking the first non-null.
			m_aInitiatorNameTextBox.Text = aMasterPaymt.InitiatorName ?? aMasterPaymt.Acct.AcctOriginatorName ?? aMasterPaymt.Acct.AcctHolderName;
			m_aBatchBookingSelector.SelectedIndex = (int) aMasterPaymt.BatchBooking;
			m_aPmtInfIdTextBox.Text = aMasterPaymt.PmtInfId;

			// The range is set before the date so the clamping below compares against the current
			// limits.
			m_aScheduleDatePicker.SetDateRange(m_aLimits.MinScheduleDate, m_aLimits.MaxScheduleDate);
			DateTime aSchedDate = aMasterPaymt.ScheduledDate.ToDateTime();
			// A stored date outside the allowed range, including a null date, is clamped to the
			// nearest limit.
			if (aSchedDate < m_aScheduleDatePicker.MinDate)
				aSchedDate = m_aScheduleDatePicker.MinDate;			
			if (aSchedDate > m_aScheduleDatePicker.MaxDate)
				aSchedDate = m_aScheduleDatePicker.MaxDate;			
			m_aScheduleDatePicker.Date = aSchedDate;

			if (m_fDirDeb)
			{
				m_aCreditorIdTextBox.Text = aMasterPaymt.CreditorId ?? aMasterPaymt.Acct.CreditorID;
				m_aLocalInstrSelector.SelectedObject = aMasterPaymt.LocalInstrumentCode;
				m_aSequenceTypeSelector.SelectedObject = aMasterPaymt.SequenceType;
			}

			// The file name is built from the date just set, so this must come after the picker is
			// filled.
			_UpdateFileName();
		}

		// Called by framework when user attempts to submit the panel
		// null can be returned if the submit attempt should not be cancelled (which is usually the case)
		protected override string OnFormValidate(object aObject)
		{
			// Validate Payment Information Id (optional)
			string sPmtInfId = m_aPmtInfIdTextBox.Text;
			// Empty text passes the charset check only if CheckCharset accepts it; null skips
			// validation because the reference is optional.
			if (sPmtInfId != null)
			{
				// The limit of 35 characters matches the SEPA maximum for this identifier.
				if (sPmtInfId.Length > 35 || !SepaUtil.CheckCharset(sPmtInfId))
				{
					m_aPmtInfIdTextBox.Select();
					return Txt.Get("SepaExportPanel_ReferenceError");
				}
			}

			// Validate Creditor ID (required for direct debits)
			if (m_fDirDeb)
			{
				// Validation runs on the captured form of the input, the same form OnFormReadOut
				// stores.
				string sCrid = SepaCreditorID.Capture(m_aCreditorIdTextBox.Text);

				if (SepaCreditorID.IsValid(sCrid) == false)
				{
					m_aCreditorIdTextBox.Select();
					return Txt.Get("SepaExportPanel_BadCreditorID");
				}
			}

			return null;
		}

		// Called by framework when panel shall write values to the selected sequence
		protected override void OnFormReadOut(object aObject)
		{
			AcctPaymt aMasterPaymt = (AcctPaymt) aObject;

			aMasterPaymt.BeginUpdate();

			aMasterPaymt.InitiatorName = m_aInitiatorNameTextBox.Text;
			aMasterPaymt.BatchBooking = (SepaTriState) m_aBatchBookingSelector.SelectedIndex;
			aMasterPaymt.PmtInfId = m_aPmtInfIdTextBox.Text;
			aMasterPaymt.ScheduledDate = new SwiftDate(m_aScheduleDatePicker.Date);

			if (m_fDirDeb)
			{
				aMasterPaymt.CreditorId = SepaCreditorID.Capture(m_aCreditorIdTextBox.Text);
				aMasterPaymt.LocalInstrumentCode = (string) m_aLocalInstrSelector.SelectedObject;
				aMasterPaymt.SequenceType = (string) m_aSequenceTypeSelector.SelectedObject;

				// The creditor ID is also saved on the account, so it becomes the default for the
				// next export from that account.
				aMasterPaymt.Acct.CreditorID = aMasterPaymt.CreditorId;
			}

			// Update the payment purpose on all payments in the batch
			if (aMasterPaymt.State.HasFlag(AcctPaymtState.BatchMaster))
			{
				// Slaves are updated first; the index it returns feeds the purpose update on the
				// next line.
				int iIndex = aMasterPaymt.UpdateBatchSlaves();
				aMasterPaymt.UpdateBatchPaymtPurpose(iIndex);
			}

			aMasterPaymt.EndUpdate();
		}


		// Called by framework when user submits the panel
		// NOTE: We are overriding this so that we can show a "save file" dialog (complicated asynchronous logic)
		protected override void OnFormSubmit(object aObject, bool fAddObject, Action fnCloseForm)
		{
			// Values are written to the payment before the save dialog opens, so they are kept
			// even if the export later fails or is cancelled.
			FormReadOut(fAddObject);

			AcctPaymt aMasterPaymt = (AcctPaymt) aObject;

			// SaveFile runs asynchronously; the export runs with the chosen path, and the form is
			// closed through fnCloseForm.
			m_aFileSaveComp.SaveFile
			(
				sFilePath => _ExportToPath(aMasterPaymt, sFilePath),
				fnCloseForm
			);
		}

		// Text to show in the form's Submit button
		public override string FormSubmitButtonText	=> Txt.Get("SepaExportPanel_ExportButton");


		// MessageInfoComboBox: Shows the description of the selected message format.
		private void MessageInfoComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			SepaPainInfo aItem = (SepaPainInfo) m_aMessageInfoSelector.SelectedObject;

			m_aMessageInfoDescLabel.Text = aItem.ItemDesc;
		}

		private void ScheduleDatePicker_DateChanged(object sender, EventArgs e)
		{
			_UpdateFileName();
		}

		// Fixes up incorrectly entered creditor IDs
		private void CreditorIdTextBox_LostFocus(object sender, EventArgs e)
		{
			string sNewText = SepaCreditorID.Capture(m_aCreditorIdTextBox.Text);

			if (sNewText != null)
				m_aCreditorIdTextBox.Text = sNewText;
		}

		// Updates the output file name from the scheduled date, payment type and account
		private void _UpdateFileName()
		{
			AcctPaymt aMasterPaymt = (AcctPaymt) FormObject;
			DateTime aDate = m_aScheduleDatePicker.Date;
			// A debit payment gives "CCT", otherwise "CDD".
			string sType = aMasterPaymt.Debit ? "CCT" : "CDD"; // NOTE: hardcoded xml string

			// Update file name to: <yyyy-MM-dd>_<type>_<IBAN>
			m_aFileSaveComp.Text = aDate.ToString("yyyy-MM-dd") + "_" + sType + "_" + aMasterPaymt.Acct.IBAN;
		}

		// Called when panel is submitted
		private bool _ExportToPath(AcctPaymt aMasterPaymt, string sFilePath)
		{
			bool fOk = false;

			SepaPainInfo aPainInfo = (SepaPainInfo) m_aMessageInfoSelector.SelectedObject;

			// Generate the .xml file
			try
			{
				// Any exception is logged and treated like a false result, so the user sees the
				// failure alert either way.
				fOk = Model.ExportSepaFile(aMasterPaymt, sFilePath, aPainInfo.MessageInfo);
			}
			catch (Exception e)
			{
				App.Singleton.Logging.Exception(e, "ExportSepaFile"); 
			}

			if (fOk == true)
			{
				// If requested, the successfully exported payment is marked as issued
				if (m_aMarkAsSentCheckBox.Checked == true)
				{
					// Keeps only the Batch and Clear bits of the old state and adds Issued; every
					// other state flag is cleared.
					aMasterPaymt.State = aMasterPaymt.State & (AcctPaymtState.BatchFlags) | AcctPaymtState.OutboxRemittSent;
				}
			}
			else
			{
				ShowAlert(null, Txt.Get("SepaExportPanel_ExportFailed"), null);
			}

			return fOk;
		}


		// Indicates whether the panel shows a direct debit export panel
		private bool m_fDirDeb;

		// Limitations on maximum/minimum scheduled date
		private PaymtLimits m_aLimits;

		// Pain message selector
		private FormSelectorComponent m_aMessageInfoSelector;

		// Description of current SepaPainInfo
		private FormStaticComponent m_aMessageInfoDescLabel;

		// Initiator Name
		private FormTextComponent m_aInitiatorNameTextBox;

		// Batch Booking
		private FormSelectorComponent m_aBatchBookingSelector;

		// Payment Information Id text box
		private FormTextComponent m_aPmtInfIdTextBox;

		// Scheduled date text box
		private FormDateComponent m_aScheduleDatePicker;

		// Creditor ID text box
		private FormTextComponent m_aCreditorIdTextBox;

		// Local Instrument selector
		private FormSelectorComponent m_aLocalInstrSelector;

		// Sequence type selector
		private FormSelectorComponent m_aSequenceTypeSelector;

		// File save component for output file name and folder
		private FormFileSaveComponent m_aFileSaveComp;

		// Mark as sent component
		private FormCheckBoxComponent m_aMarkAsSentCheckBox;
	}
}
