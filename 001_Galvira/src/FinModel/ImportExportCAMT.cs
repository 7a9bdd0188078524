using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;

using Galvira.AppBase;
using Galvira.Swift;
using Galvira.Sepa;
using Galvira.Util;

namespace Galvira.FinModel
{
	/// <summary>
	///  Import-Export a ISO20022 CAMT 052/053 "Bank to Customer <c>SepaDocument</c>" message.
	/// </summary>
	public class ImportExportCAMT : ImportExport
	{
		#region Construction and destruction

		public ImportExportCAMT()
		{
			// Supports streams and files.
			//
			Supports = ImportExportSupports.ImportStmt
			         | ImportExportSupports.ExportStmt
			         | ImportExportSupports.ImportStmtFile
			         ;

			FilterName = "CAMT 052/053 XML";
			FilterSuffix = "xml";
			FilterWildcards = "*.xml;*.c52;*.c53";
		}

		/// <summary>
		///  How the bank delivers the statements the exported file stands for: each booking day's
		///  entries in a closing statement, or all entries in one message.
		/// </summary>
		public enum FilterProvision
		{
			Getrennte_Buchungsposten_Abschlussnachricht,
			Saemtliche_Buchungsposten_Einzelnachricht
		}

		/// <summary>
		///  A format for the statement export, named after its provision; both write a camt.053
		///  statement of the entries.
		/// </summary>
		public ImportExportCAMT(FilterProvision nProvision) : this()
		{
			FilterName += " (" + Txt.Get("ImportExportCAMT_" + nProvision.ToString()) + ")";
		}

		#endregion

		#region Import

		/// <summary>
		///  Import from stream.
		/// </summary>
		protected override ImportExportResult OnImportStmt(TextReader aReader, Acct aAcct, IList vStmtEntries, out SwiftBalance aStmtBalance)
		{
			aStmtBalance = null;

			try
			{
				SepaDocument aSepaDoc = SepaDocument.NewDocument(aReader);

				// Only CAMT 052 and 053 carry bank-to-customer statements; any other SEPA message
				// is rejected before the cast below.
				if (aSepaDoc.MessageType != SepaMessageType.Camt052 && aSepaDoc.MessageType != SepaMessageType.Camt053)
				{
					SetErrorText(Txt.Get("ImportExportCAMT_WrongSepaMessageType"));
					return ImportExportResult.BadFile;
				}

				SepaBankToCustomerMessage aMessage = (SepaBankToCustomerMessage)aSepaDoc.Message;

				// Every statement's entries go into the same list, and only the balance of the
				// last statement is returned.
				foreach (var aStmt in aMessage.Statements)
				{
					aStmtBalance = Model.ConvertCamtStmt(aAcct, aStmt, vStmtEntries);
				}

				return ImportExportResult.Success;
			}
			catch (SepaException e)
			{
				App.Singleton.Logging.Exception(e, "OnImportStmt()");

				switch (e.ExceptionCode)
				{
				case SepaExceptionCode.InvalidBic:
					SetErrorText(Txt.Format("ImportExportCAMT_SepaExceptionInvalidBIC", e.Message));
					break;
				case SepaExceptionCode.InvalidIban:
					SetErrorText(Txt.Format("ImportExportCAMT_SepaExceptionInvalidIBAN", e.Message));
					break;
				default:
					SetErrorText(Txt.Get("ImportExportCAMT_SepaException"));
					break;
				}

				return ImportExportResult.BadFile;
			}
		}

		#endregion

		#region Export

		/// <summary>
		///  Export to stream.
		/// </summary>
		/// <remarks>
		///  The ISO 20022 CAMT.052 and CAMT.053 specifications are unclear about a required order of
		///  multiple balances (OPBD, PRCD, CLBD) in a single statement.
		///  
		///  We are following CAMT agreements (CAMT - CDT - Statements) and the Deutsche Kreditwirtschaft
		///  (German Bankers Association) Version 3.51 of Februar 2014, creating a PRCD opening balance
		///  and a CLBD closing balance after deducting all transactions.
		/// </remarks>
		protected override ImportExportResult OnExportStmt(TextWriter aWriter, Acct aAcct, SwiftBalance aOpeningBalance, IList vStmtEntries)
		{
			if (!SepaIBAN.IsValid(aAcct.IBAN))
			{
				SetErrorText(Txt.Get("ImportExportCAMT_AcctInvalidIBAN"));
				return ImportExportResult.BadFile;
			}

			// The first entry supplies the opening balance date and the statement start, so an
			// empty list cannot be exported.
			if (vStmtEntries.Count == 0)
			{
				SetErrorText(Txt.Get("ImportExportCAMT_NoEntriesInExport"));
				return ImportExportResult.BadFile;
			}

			// Setup a new bank to customer message document.
			//
			SepaMessageInfo aMessageInfo = SepaMessageInfo.Create(SepaWellKnownMessageInfos.Camt053d4);
			SepaBankToCustomerMessage aMessage = (SepaBankToCustomerMessage)aMessageInfo.NewMessage();

			// Begin into balance starts with opening balance.
			//
			decimal nBalance = aOpeningBalance.DecValue;

			AcctStmtEntry aFirstEntry = (AcctStmtEntry)vStmtEntries[0];
			SwiftDate dLastDate = aFirstEntry.EntryDate;

			SepaStatement aSStmt = aMessage.Statement;
			// The opening balance is dated with the first entry's booking date, which assumes
			// entries are in booking order.
			aSStmt.Balances.Add(_CreateBalance("PRCD", nBalance, aAcct.Currency, dLastDate));

			aSStmt.FromDateTime = dLastDate.ToDateTime();
			aSStmt.Account.IBAN = new SepaIBAN(aAcct.IBAN);
			aSStmt.Account.Currency = aAcct.Currency;
			
			// Add entries.
			//
			foreach (AcctStmtEntry aStmtEntry in vStmtEntries)
			{
				SepaStatementEntry aSEntry = new SepaStatementEntry();
				aSStmt.Entries.Add(aSEntry);

				SepaTransactionDetails aDetails = new SepaTransactionDetails();
				aSEntry.TransactionDetails.Add(aDetails);

				aSEntry.Status = aStmtEntry.BookingStatusCode;
				aSEntry.Amount.Amount = aStmtEntry.Amount;
				aSEntry.Amount.Currency = aStmtEntry.CurrencyCode ?? aAcct.Currency;

				SepaPartyIdentification aParty;
				SepaAccount aAccount;
				SepaFinancialInstitutionIdentification aInstitution;

				// Transaction credit or debit?
				//
				if (aStmtEntry.Debit)
				{
					// Debit.

					aSEntry.Amount.CreditDebitIndicator = SepaCreditDebitIndicator.Dbit;

					aParty = aDetails.Creditor;
					aAccount = aDetails.CreditorAccount;
					aInstitution = aDetails.CreditorAgent;

					// Entry debit additionals.
					//
					if (aStmtEntry.MandateId != null)
						aDetails.MandateIdentification = SepaUtil.EnforceIdentification(aStmtEntry.MandateId);

					// Creditor identifier (Gläubiger-ID / cre-id).
					//
					if (aStmtEntry.CreditorId != null)
						aParty.CreditorSchemeIdentification = SepaUtil.EnforceIdentification(aStmtEntry.CreditorId);

					aDetails.PurposeCode = aStmtEntry.PurposeCode;
				}
				else
				{
					// Credit.
					//
					// Entry credit only additionals.
					//
					aSEntry.Amount.CreditDebitIndicator = SepaCreditDebitIndicator.Crdt;

					aParty = aDetails.Debtor;
					aAccount = aDetails.DebtorAccount;
					aInstitution = aDetails.DebtorAgent;
				}

				if (aStmtEntry.PayeePayerName != null)
					aParty.Name = SepaUtil.EnforceName(aStmtEntry.PayeePayerName);

				// A valid IBAN goes into the IBAN field; any other account number is kept as a
				// plain identification.
				if (aStmtEntry.PayeePayerAcctNo != null)
				{
					if (SepaIBAN.IsValid(aStmtEntry.PayeePayerAcctNo))
					{
						aAccount.IBAN = new SepaIBAN(aStmtEntry.PayeePayerAcctNo);
					}
					else
					{
						aAccount.OtherId = SepaUtil.EnforceIdentification(aStmtEntry.PayeePayerAcctNo);
					}
				}

				// A bank code is stored as a BIC when valid, else as a German clearing code, else
				// as a plain identification.
				if (aStmtEntry.PayeePayerBankCode != null)
				{
					if (SepaBIC.IsValid(aStmtEntry.PayeePayerBankCode))
					{
						aInstitution.BIC = new SepaBIC(aStmtEntry.PayeePayerBankCode);
					}
					else if (Model.IsValidGermanBankCode(aStmtEntry.PayeePayerBankCode))
					{
						aInstitution.ClearingSystemMemberIdentification = aStmtEntry.PayeePayerBankCode;
					}
					else
					{
						aInstitution.OtherId = SepaUtil.EnforceIdentification(aStmtEntry.PayeePayerBankCode);
					}
				}

				if (!aStmtEntry.PaymtPurpose.IsEmpty())
				{
					List<string> aLines = new List<string>();

					foreach (string sPurpose in aStmtEntry.PaymtPurpose)
					{
						// Each purpose line is cut to 140 characters and characters outside the
						// SEPA set become '.'.
						string sTrimmed = Model.Trim(sPurpose, 140); // width restriction (remittance unstructured is 140)
						sTrimmed = SepaUtil.EnforceCharset(sTrimmed, '.');
						aLines.Add(sTrimmed);
					}

					aDetails.RemittanceInformation = string.Join(Environment.NewLine, aLines.ToArray());
				}

				if (aStmtEntry.EndToEndId != null)
					aDetails.EndToEndId = SepaUtil.EnforceIdentification(aStmtEntry.EndToEndId);

				if (aStmtEntry.PmtInfId != null)
					aSEntry.BatchPaymentInformationIdentification = SepaUtil.EnforceIdentification(aStmtEntry.PmtInfId);


				aSEntry.BookingDate = aStmtEntry.EntryDate.ToDateTime();
				aSEntry.ValueDate = aStmtEntry.ValueDate.ToDateTime();

				// The original entry text is required. Use the translated text when no value present.
				//
				string sEntryText = Model.Trim(aStmtEntry.EntryText, 500);
				sEntryText = SepaUtil.EnforceCharset(sEntryText, '.');

				aSEntry.AdditionalEntryInformation = sEntryText;

				// Customer reference: To be used with CAMT.054 entries.
				//
				if (aStmtEntry.BankRef != null)
					aDetails.TransactionIdentification = SepaUtil.EnforceIdentification(aStmtEntry.BankRef);


				// Transaction code (GVC)
				//
				string sBankTransactionCode = "N" + AcctStmtEntryHelper.FromTranCode(aStmtEntry.TransactionCode) +
					"+" + AcctStmtEntryHelper.TranCodeToGVC(aStmtEntry.TransactionCode, aStmtEntry.Debit);

				// Primanota.
				//
				if (aStmtEntry.Primanota != null)
					sBankTransactionCode += "+" + aStmtEntry.Primanota;

				aDetails.BankTransactionCode = sBankTransactionCode;
				aDetails.BankTransactionCodeIssuer = "ZKA";

				// Balance and last date.
				nBalance += aStmtEntry.DecValue;
				// After the loop this holds the last entry's booking date, used for the closing
				// balance and statement end.
				dLastDate = aStmtEntry.EntryDate;
			}
			
			aSStmt.Balances.Add(_CreateBalance("CLBD", nBalance, aAcct.Currency, dLastDate));
			aSStmt.ToDateTime = dLastDate.ToDateTime();


			// Create SEPA document and write to stream.
			//
			SepaDocument aDocument = new SepaDocument(aMessageInfo, aMessage);
			aDocument.WriteDocument(aWriter);

			return ImportExportResult.Success;
		}

		#endregion ExportStmt

		#region ImportFile

		/// <summary>
		///  Import from CAMT 052/053 file.
		/// </summary>
		protected override ImportExportResult OnImportStmtFile(string sFilename, Model aModel)
		{
			try
			{
				SepaDocument aSepaDoc = SepaDocument.NewDocument(sFilename);

				if (aSepaDoc.MessageType != SepaMessageType.Camt052 && aSepaDoc.MessageType != SepaMessageType.Camt053)
				{
					SetErrorText(Txt.Get("ImportExportCAMT_WrongSepaMessageType"));
					return ImportExportResult.BadFile;
				}

				SepaBankToCustomerMessage aMessage = (SepaBankToCustomerMessage)aSepaDoc.Message;

				foreach (var aStmt in aMessage.Statements)
				{
					string sAcctNo = aStmt.Account.IBAN.IBAN;
					string sAcctCurr = aStmt.Account.Currency;

					// Statements whose IBAN and currency match no bank or credit card account are
					// skipped without an error.
					Acct aAcct = aModel.Accts.FindAcct(sAcctNo, sAcctCurr, null, AcctTypes.Bank | AcctTypes.CreditCard);

					if (aAcct != null)
					{
						// Import account statement entries.
						//
						AcctStmt aStmt2 = aAcct.Stmt;
						List<AcctStmtEntry> vStmtEntries = new List<AcctStmtEntry>(aStmt.Entries.Count);
						SwiftBalance aStmtBalance = Model.ConvertCamtStmt(aAcct, aStmt, vStmtEntries);

						aStmt2.ImportDownloadNew(vStmtEntries, aStmtBalance);
					}
				}

				return ImportExportResult.Success;
			}
			catch (SepaException e)
			{
				App.Singleton.Logging.Exception(e, "OnImportStmt()");

				switch (e.ExceptionCode)
				{
				case SepaExceptionCode.InvalidBic:
					SetErrorText(Txt.Format("ImportExportCAMT_SepaExceptionInvalidBIC", e.Message));
					break;
				case SepaExceptionCode.InvalidIban:
					SetErrorText(Txt.Format("ImportExportCAMT_SepaExceptionInvalidIBAN", e.Message));
					break;
				default:
					SetErrorText(Txt.Get("ImportExportCAMT_SepaException"));
					break;
				}

				return ImportExportResult.BadFile;
			}
		}

		#endregion ImportFile.

		/// <summary>
		///  Create a SEPA Balance structure.
		/// </summary>
		private static SepaBalance _CreateBalance(string sTypeCode, decimal nBalance, string sCurrency, SwiftDate tDate)
		{
			SepaBalance aBalance = new SepaBalance();

			aBalance.TypeCode = sTypeCode;

			// CAMT amounts are never negative; a negative balance is written as its absolute value
			// marked as debit.
			if (nBalance < 0)
			{
				aBalance.Amount.Amount = -nBalance;
				aBalance.Amount.CreditDebitIndicator = SepaCreditDebitIndicator.Dbit; // Credit/Debit comes before amount in CAMT!
			}
			else
			{
				aBalance.Amount.Amount = nBalance;
				aBalance.Amount.CreditDebitIndicator = SepaCreditDebitIndicator.Crdt;
			}
			aBalance.Amount.Currency = sCurrency;

			aBalance.Date = tDate.ToDateTime();

			return aBalance;
		}
	}
}
