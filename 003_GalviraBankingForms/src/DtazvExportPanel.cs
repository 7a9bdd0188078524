/*
 * Shows a summary of a batch payment (entry count and total), lets the user pick an execution date
 * within the next 15 days and a target file, and writes the payment as a DTAZV file. On submit,
 * OnFormReadOut first stores the chosen date on the payment, and for a batch master also refreshes
 * the slaves and the combined purpose. The file-save component then asks for a path and calls
 * _ExportToPath. A successful export can optionally set the payment's state to sent while keeping
 * its type bits.
 */
using System;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Swift;

namespace Galvira.BankingForms
{
	/// <summary>
	/// DTAZV export panel
	/// </summary>

	public sealed class DtazvExportPanel : BankingPanelImpl
	{
		#region Constructor

		internal DtazvExportPanel(Model aModel) : base(aModel)
		{
		}

		#endregion

		#region BankingPanelImpl overrrides

		protected override void OnFormCreate()
		{
			FormTitle = Txt.Get("DtazvExportPanel_FormTitle");

			AddHeader(Txt.Get("DtazvExportPanel_Heading"));
			AddSmallText(Txt.Get("DtazvExportPanel_BodyText"));

			AddHeader(Txt.Get("DtazvExportPanel_SummarySectionTitle"));
			m_aCountText = AddTextComponent(Txt.Get("DtazvExportPanel_CountLabel"));
			// Count and amount are display-only; OnFormFillIn fills them and nothing reads them
			// back.
			m_aCountText.Enabled = false;

			m_aTotalAmountText = AddTextComponent(Txt.Get("DtazvExportPanel_AmountLabel"));
			m_aTotalAmountText.Enabled = false;

			AddHeader(Txt.Get("DtazvExportPanel_OrderHeader"));

			m_aScheduleDatePicker = AddDatePickerComponent(Txt.Get("DtazvExportPanel_ScheduleDateLabel"));

			AddDivider();

			m_aFileSaveComp = AddFileSaveComponent(Txt.Get("DtazvExportPanel_FileNameLabel"));
			m_aFileSaveComp.Mandatory = true;

			m_aMarkAsSentCheckBox = AddCheckBoxComponent(String.Empty, Txt.Get("DtazvExportPanel_MarkAsSentCheckBox"));
		}

		protected override void OnFormFillIn(object aObject)
		{
			AcctPaymt vMasterPaymt = (AcctPaymt)aObject;

			m_aCountText.Text = vMasterPaymt.BatchSlaveCount.ToString();
			// The total is formatted with two decimals.
			m_aTotalAmountText.Text = ModelAmount.FormatAmount(vMasterPaymt.Amount, 2);

			// set date picker range, from today on, 15 days range
			DateTime vToday = DateTime.Today;
			m_aScheduleDatePicker.SetDateRange(vToday, vToday.AddDays(15.0)); // set date range
			// ScheduledDate is a SwiftDate, so it is converted to DateTime for the picker.
			m_aScheduleDatePicker.SetSafeDate(vMasterPaymt.ScheduledDate.ToDateTime());

			// Default file name proposed to the save dialog.
			m_aFileSaveComp.Text = "DTAZV";
		}

		protected override void OnFormReadOut(object aObject)
		{
			AcctPaymt vMasterPaymt = (AcctPaymt)aObject;

			DateTime vDate = m_aScheduleDatePicker.Date;
			// An unset picker yields DateTime.MinValue; falling back to today keeps a real date on
			// the payment.
			if (vDate == DateTime.MinValue)
				vDate = DateTime.Today;

			// The date and the batch updates are applied between BeginUpdate and EndUpdate as one
			// change set.
			vMasterPaymt.BeginUpdate();

			vMasterPaymt.ScheduledDate = new SwiftDate(vDate);

			if ((vMasterPaymt.State & AcctPaymtState.STTypeBatchMaster) != 0)
			{
				// The slaves are updated first; their number goes into the master's combined
				// purpose.
				vMasterPaymt.UpdateBatchSlaves();
				vMasterPaymt.UpdateBatchPaymtPurpose(vMasterPaymt.BatchSlaveCount);
			}

			vMasterPaymt.EndUpdate();
		}

		protected override void OnFormSubmit(object aObject, bool fAddObject, Action fnCloseForm)
		{
			// Reading out first puts the chosen date and the refreshed batch data on the payment
			// before it is exported.
			FormReadOut(fAddObject);

			AcctPaymt vMasterPaymt = (AcctPaymt)aObject;

			// SaveFile gets the export delegate and the close action; the lambda captures the
			// payment so _ExportToPath receives it together with the chosen path.
			m_aFileSaveComp.SaveFile(sFilePath => _ExportToPath(vMasterPaymt, sFilePath), fnCloseForm);
		}

		public override string FormSubmitButtonText => Txt.Get("DtazvExportPanel_ExportButton");
		#endregion

		#region Private methods

		/// <summary>
		/// Returns true only when ExportDtazvFile reported success; an exception from the exporter
		/// is logged and handled like a false result.
		/// </summary>
		private bool _ExportToPath(AcctPaymt vMasterPaymt, string sFilePath)
		{
			bool bSuccess = false;
			try
			{
				bSuccess = ImportExportDTAZV.ExportDtazvFile(vMasterPaymt, sFilePath);
			}
			catch (Exception e)
			{
				App.Singleton.Logging.Exception(e, "ExportDtazvFile");
			}
			if (bSuccess)
			{
				if (m_aMarkAsSentCheckBox.Checked)
				{
					// Keeps only the type bits (STTypeMask) of the old state and replaces all
					// other state bits with STSentWriteDown.
					vMasterPaymt.State = (vMasterPaymt.State & AcctPaymtState.STTypeMask) | AcctPaymtState.STSentWriteDown;
				}
			}
			else
			{
				// A false result and an exception both end in this same alert.
				ShowAlert(null, Txt.Get("DtazvExportPanel_ExportFailed"));
			}
			return bSuccess;
		}
		#endregion


		#region Fields

		#region Form components
		private FormTextComponent m_aCountText;
		private FormTextComponent m_aTotalAmountText;
		private FormDateComponent m_aScheduleDatePicker;
		private FormFileSaveComponent m_aFileSaveComp;
		private FormCheckBoxComponent m_aMarkAsSentCheckBox;
		#endregion

		#endregion
	}
}
