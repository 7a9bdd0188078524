using System;
using System.IO;

using Galvira.FinTS;

namespace Galvira.FinModel
{
	/// <summary>
	///  Import-Export a DTAZV file.
	/// </summary>
	public class ImportExportDTAZV : ImportExport
	{
		#region Construction and destruction

		public ImportExportDTAZV()
		{
			// Supports files, not streams.
			//
			Supports = ImportExportSupports.ImportPaymtsFile;

			FilterName = "DTAZV";
			FilterSuffix = "dta";
			FilterWildcards = "*.dta;*.txt";
		}

		#endregion

		#region ImportFile

		/// <summary>
		///  Import from a DTAZV specification file.
		/// </summary>
		protected override ImportExportResult OnImportPaymtsFile(string sFilename, Model aModel)
		{
			// Parse DTAZV formatted file.
			//
			FinIntRemitt[] avLS = FinDtaParser.ReadDTAZV(sFilename);

			// Remittances whose ordering German account matches no account are skipped without an
			// error.
			foreach (FinIntRemitt aRemitt in avLS)
			{
				// Find account.
				//
				Acct aAcct = aModel.Accts.FindAcct("DE", aRemitt.OrderingCustAcct.AcctNo, aRemitt.OrderingCustAcct.BankCode, aRemitt.OrderingCustAcct.Currency, null, AcctTypes.AllFinTS);

				// Import payment into account.
				//
				if (aAcct != null)
				{
					// Each import is wrapped in its own update bracket of the account's payments.
					aAcct.Paymts.BeginUpdate();
					aAcct.Paymts.ImportFinIntRemitt(aRemitt);
					aAcct.Paymts.EndUpdate();
				}
			}

			return ImportExportResult.Success;
		}

		#endregion ImportFile

		#region Export

		/// <summary>
		///  Create a DTAZV packet from an array of local instruction payments.
		/// </summary>
		public static byte[] CreateDtazv(ModelObjectList vPaymts, DateTime tScheduleDate)
		{
			// Create a remitter array.
			//
			FinIntRemitt[] avLS = new FinIntRemitt[vPaymts.Count];

			for (int i = 0; i < vPaymts.Count; i++)
			{
				// Create a new FINTS PM remittance instruction payment.
				//
				Paymt aPaymt = (Paymt)vPaymts[i];
				FinIntRemitt aRemitt = aPaymt.CreateFinIntRemitt();
				// One payment that cannot be turned into a remittance fails the whole packet with
				// null.
				if (aRemitt == null)
					return null;

				avLS[i] = aRemitt;
			}

			// Create DTAZV binary file object.
			//
			FinDtaBuilder aDtaBuilder = FinDtaBuilder.GenerateDTAZV(avLS, tScheduleDate, 2007);

			// Get byte array of DTAZV data.
			//
			return aDtaBuilder.ToBytes();
		}

		/// <summary>
		///  Export a DTAZV file of one and only one FINTS PM local instruction master payment.
		/// </summary>
		public static bool ExportDtazvFile(AcctPaymt aMasterPaymt, string sFileName)
		{
			// Select payment or batch of payments.
			//
			ModelObjectList vPaymts;
			// A batch master exports its whole batch; any other payment is exported alone.
			if ((aMasterPaymt.State & AcctPaymtState.BatchMaster) != 0)
			{
				vPaymts = aMasterPaymt.Paymts.GetBatch(aMasterPaymt);
			}
			else
			{
				vPaymts = new ModelObjectList();
				vPaymts.Add(aMasterPaymt);
			}

			// Create DTAZV file.
			//
			byte[] vDTAZV = CreateDtazv(vPaymts, aMasterPaymt.ScheduledDate.ToDateTime());

			// Nothing is written when the packet could not be built.
			if (vDTAZV == null)
				return false;

			// Write onto disc.
			//
			using (FileStream fStrm = File.Create(sFileName))
			{
				// Store content to file.
				//
				fStrm.Write(vDTAZV, 0, vDTAZV.Length);
			}

			return true;
		}

		#endregion Export.
	}
}
