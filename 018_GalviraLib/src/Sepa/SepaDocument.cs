using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Galvira.Sepa
{
	/// <summary>
	/// An ISO 20022 XML document: a pain.001/pain.008 payment initiation or a camt.052/camt.053
	/// bank to customer message, read from and written to XML.
	/// </summary>
	public class SepaDocument
	{
	// construction ----------------------------------------------------

		public SepaDocument(SepaMessageInfo aMessageInfo, SepaMessage aMessage)
		{
			m_aMessageInfo = aMessageInfo;
			m_aMessage = aMessage;
			m_ns = aMessageInfo.Namespace;
		}

		public static SepaDocument NewDocument(TextReader aReader)
		{
			return _Load(() => XDocument.Load(aReader).Root);
		}

		public static SepaDocument NewDocument(Stream aStream)
		{
			return _Load(() => XDocument.Load(aStream).Root);
		}

		public static SepaDocument NewDocument(string sFileName)
		{
			return _Load(() => XDocument.Load(sFileName).Root);
		}

		/// <summary>Reads the Document element at the reader and moves the reader past it.</summary>
		public static SepaDocument NewDocumentXml(XmlReader aReader)
		{
			return _Load(() => {
				aReader.MoveToContent();
				return (XElement)XNode.ReadFrom(aReader);
			});
		}

	// properties ------------------------------------------------------

		public SepaMessage Message
		{
			get { return m_aMessage; }
		}

		public SepaMessageInfo MessageInfo
		{
			get { return m_aMessageInfo; }
		}

		public SepaMessageType MessageType
		{
			get { return m_aMessageInfo.MessageType; }
		}

	// writing ---------------------------------------------------------

		public void WriteDocument(TextWriter aWriter)
		{
			using (XmlWriter aXmlWriter = XmlWriter.Create(aWriter, _GetWriterSettings())) {
				_ToXml().WriteTo(aXmlWriter);
			}
		}

		public void WriteDocument(Stream aStream)
		{
			using (XmlWriter aXmlWriter = XmlWriter.Create(aStream, _GetWriterSettings())) {
				_ToXml().WriteTo(aXmlWriter);
			}
		}

		/// <summary>Writes the Document element into a writer that may hold more.</summary>
		public void WriteXml(XmlWriter aXmlWriter)
		{
			_ToRoot().WriteTo(aXmlWriter);
		}

		private static XmlWriterSettings _GetWriterSettings()
		{
			XmlWriterSettings aSettings = new XmlWriterSettings();
			aSettings.Encoding = new UTF8Encoding(false);
			aSettings.Indent = true;
			return aSettings;
		}

		private XDocument _ToXml()
		{
			return new XDocument(new XDeclaration("1.0", "UTF-8", null), _ToRoot());
		}

		private XElement _ToRoot()
		{
			XElement eMessage;
			if (m_aMessage is SepaPaymentInitiation) {
				eMessage = _WritePain((SepaPaymentInitiation)m_aMessage);
			} else {
				eMessage = _WriteCamt((SepaBankToCustomerMessage)m_aMessage);
			}
			return new XElement(m_ns + "Document", eMessage);
		}

	// pain ------------------------------------------------------------

		private XElement _WritePain(SepaPaymentInitiation aPain)
		{
			bool fOld = m_aMessageInfo.IsOldPain;
			XElement eGrpHdr = _E("GrpHdr",
				_Text("MsgId", aPain.MessageIdentification ?? SepaUtil.GenerateIdentification("M")),
				_Text("CreDtTm", _FormatDateTime(DateTime.Now)),
				_Text("NbOfTxs", aPain.NumberOfTransactions.ToString(CultureInfo.InvariantCulture)),
				_Text("CtrlSum", _FormatAmount(aPain.ControlSum)),
				fOld ? _Text("Grpg", "MIXD") : null,
				_Group("InitgPty", _Text("Nm", aPain.InitiatingParty.Name)));
			XElement eMessage = _E(fOld ? m_aMessageInfo.PainIdentifier : aPain.TagName, eGrpHdr);
			foreach (SepaPaymentInformation aPmtInf in aPain.PaymentInformations) {
				eMessage.Add(_WritePaymentInformation(aPmtInf));
			}
			return eMessage;
		}

		private XElement _WritePaymentInformation(SepaPaymentInformation aPmtInf)
		{
			SepaCreditTransferPaymentInformation aCT = aPmtInf as SepaCreditTransferPaymentInformation;
			SepaDirectDebitPaymentInformation aDD = aPmtInf as SepaDirectDebitPaymentInformation;
			XElement ePmtInf = _E("PmtInf",
				_Text("PmtInfId", aPmtInf.PaymentInformationIdentification ?? SepaUtil.GenerateIdentification("P")),
				_Text("PmtMtd", aCT != null ? "TRF" : "DD"),
				aPmtInf.BatchBooking == SepaTriState.Default ? null
					: _Text("BtchBookg", aPmtInf.BatchBooking == SepaTriState.True ? "true" : "false"),
				// the old formats count the transactions in the group header only
				m_aMessageInfo.IsOldPain ? null
					: _Text("NbOfTxs", aPmtInf.NumberOfTransactions.ToString(CultureInfo.InvariantCulture)),
				m_aMessageInfo.IsOldPain ? null : _Text("CtrlSum", _FormatAmount(aPmtInf.ControlSum)));
			if (aCT != null) {
				ePmtInf.Add(
					_E("PmtTpInf", _E("SvcLvl", _Text("Cd", "SEPA"))),
					_Text("ReqdExctnDt", _FormatDate(_OrNoDate(aCT.RequestedExecutionDate))),
					_E("Dbtr", _Text("Nm", aCT.Debtor.Name)),
					_WriteAccount("DbtrAcct", aCT.DebtorAccountIBAN, aCT.DebtorAccountCurrency),
					_WriteAgent("DbtrAgt", aCT.DebtorAgentBIC, true),
					_Text("ChrgBr", "SLEV"));
				foreach (SepaCreditTransferTransactionInformation aTx in aPmtInf.TransactionInformations) {
					ePmtInf.Add(_E("CdtTrfTxInf",
						_E("PmtId", _Text("EndToEndId", aTx.EndToEndId ?? NOTPROVIDED)),
						_E("Amt", _WriteAmount("InstdAmt", aTx.Amount, aTx.AmountCurrency)),
						_WriteAgent("CdtrAgt", aTx.CreditorAgentBIC, false),
						_E("Cdtr", _Text("Nm", aTx.Creditor.Name)),
						_WriteAccount("CdtrAcct", aTx.CreditorAccountIBAN, null),
						_Group("Purp", _Text("Cd", aTx.PurposeCode)),
						_Group("RmtInf", _Text("Ustrd", aTx.RemittanceInformation))));
				}
			} else {
				ePmtInf.Add(
					_E("PmtTpInf",
						_E("SvcLvl", _Text("Cd", "SEPA")),
						_Group("LclInstrm", _Text("Cd", aDD.LocalInstrumentCode)),
						_Text("SeqTp", aDD.SequenceType)),
					_Text("ReqdColltnDt", _FormatDate(_OrNoDate(aDD.RequestedCollectionDate))),
					_E("Cdtr", _Text("Nm", aDD.Creditor.Name)),
					_WriteAccount("CdtrAcct", aDD.CreditorAccountIBAN, aDD.CreditorAccountCurrency),
					_WriteAgent("CdtrAgt", aDD.CreditorAgentBIC, true),
					_Text("ChrgBr", "SLEV"),
					_WriteCreditorSchemeId(aDD.CreditorSchemeIdentification));
				foreach (SepaDirectDebitTransactionInformation aTx in aPmtInf.TransactionInformations) {
					ePmtInf.Add(_E("DrctDbtTxInf",
						_E("PmtId", _Text("EndToEndId", aTx.EndToEndId ?? NOTPROVIDED)),
						_WriteAmount("InstdAmt", aTx.Amount, aTx.AmountCurrency),
						_E("DrctDbtTx",
							_E("MndtRltdInf",
								_Text("MndtId", aTx.MandateIdentification),
								_Text("DtOfSgntr", aTx.MandateDateOfSignature == DateTime.MinValue ? null
																: _FormatDate(aTx.MandateDateOfSignature))),
							_WriteCreditorSchemeId(aTx.CreditorSchemeIdentification)),
						_WriteAgent("DbtrAgt", aTx.DebtorAgentBIC, true),
						_E("Dbtr", _Text("Nm", aTx.Debtor.Name)),
						_WriteAccount("DbtrAcct", aTx.DebtorAccountIBAN, null),
						_Group("Purp", _Text("Cd", aTx.PurposeCode)),
						_Group("RmtInf", _Text("Ustrd", aTx.RemittanceInformation))));
				}
			}
			return ePmtInf;
		}

		private XElement _WriteAccount(string sName, SepaIBAN aIBAN, string sCurrency)
		{
			return _E(sName, _E("Id", _Text("IBAN", aIBAN.IBAN)), _Text("Ccy", sCurrency));
		}

		/// <summary>An agent by BIC; without BIC "NOTPROVIDED" where the agent is required.</summary>
		private XElement _WriteAgent(string sName, SepaBIC aBIC, bool fRequired)
		{
			if (aBIC.IsNull) {
				return fRequired ? _E(sName, _E("FinInstnId", _E("Othr", _Text("Id", NOTPROVIDED)))) : null;
			}
			return _E(sName, _E("FinInstnId", _Text(m_aMessageInfo.BicTagName, aBIC.BIC)));
		}

		private XElement _WriteCreditorSchemeId(string sCreditorID)
		{
			if (sCreditorID == null) return null;
			return _E("CdtrSchmeId", _E("Id", _E("PrvtId", _E("Othr",
						_Text("Id", sCreditorID), _E("SchmeNm", _Text("Prtry", "SEPA"))))));
		}

		private XElement _WriteAmount(string sName, decimal dAmount, string sCurrency)
		{
			return new XElement(m_ns + sName, new XAttribute("Ccy", sCurrency ?? "EUR"), _FormatAmount(dAmount));
		}

		private static SepaPaymentInitiation _ReadPain(XElement eMessage, SepaMessageInfo aInfo)
		{
			SepaPaymentInitiation aPain = (SepaPaymentInitiation)aInfo.NewMessage();
			aPain.MessageIdentification = _Value(eMessage, "GrpHdr", "MsgId");
			aPain.InitiatingParty.Name = _Value(eMessage, "GrpHdr", "InitgPty", "Nm");
			foreach (XElement ePmtInf in _Children(eMessage, "PmtInf")) {
				SepaPaymentInformation aPmtInf = aPain.NewPaymentInformation();
				aPmtInf.PaymentInformationIdentification = _Value(ePmtInf, "PmtInfId");
				string sBatch = _Value(ePmtInf, "BtchBookg");
				aPmtInf.BatchBooking = (sBatch == null) ? SepaTriState.Default
						: (sBatch == "true" || sBatch == "1") ? SepaTriState.True : SepaTriState.False;
				SepaCreditTransferPaymentInformation aCT = aPmtInf as SepaCreditTransferPaymentInformation;
				if (aCT != null) {
					aCT.RequestedExecutionDate = _ReadExecutionDate(_Value(ePmtInf, "ReqdExctnDt"));
					aCT.Debtor.Name = _Value(ePmtInf, "Dbtr", "Nm");
					aCT.DebtorAccountIBAN = new SepaIBAN(_Value(ePmtInf, "DbtrAcct", "Id", "IBAN"));
					aCT.DebtorAccountCurrency = _Value(ePmtInf, "DbtrAcct", "Ccy");
					aCT.DebtorAgentBIC = _ReadBIC(_Child(ePmtInf, "DbtrAgt", "FinInstnId"));
					foreach (XElement eTx in _Children(ePmtInf, "CdtTrfTxInf")) {
						SepaCreditTransferTransactionInformation aTx = (SepaCreditTransferTransactionInformation)aCT.NewTransactionInformation();
						_ReadTransaction(aTx, eTx, _Child(eTx, "Amt", "InstdAmt"));
						aTx.Creditor.Name = _Value(eTx, "Cdtr", "Nm");
						aTx.CreditorAccountIBAN = new SepaIBAN(_Value(eTx, "CdtrAcct", "Id", "IBAN"));
						aTx.CreditorAgentBIC = _ReadBIC(_Child(eTx, "CdtrAgt", "FinInstnId"));
						aCT.TransactionInformations.Add(aTx);
					}
				} else {
					SepaDirectDebitPaymentInformation aDD = (SepaDirectDebitPaymentInformation)aPmtInf;
					aDD.RequestedCollectionDate = _ReadExecutionDate(_Value(ePmtInf, "ReqdColltnDt"));
					aDD.LocalInstrumentCode = _Value(ePmtInf, "PmtTpInf", "LclInstrm", "Cd");
					aDD.SequenceType = _Value(ePmtInf, "PmtTpInf", "SeqTp");
					aDD.Creditor.Name = _Value(ePmtInf, "Cdtr", "Nm");
					aDD.CreditorAccountIBAN = new SepaIBAN(_Value(ePmtInf, "CdtrAcct", "Id", "IBAN"));
					aDD.CreditorAccountCurrency = _Value(ePmtInf, "CdtrAcct", "Ccy");
					aDD.CreditorAgentBIC = _ReadBIC(_Child(ePmtInf, "CdtrAgt", "FinInstnId"));
					aDD.CreditorSchemeIdentification = _ReadCreditorSchemeId(_Child(ePmtInf, "CdtrSchmeId"));
					foreach (XElement eTx in _Children(ePmtInf, "DrctDbtTxInf")) {
						SepaDirectDebitTransactionInformation aTx = (SepaDirectDebitTransactionInformation)aDD.NewTransactionInformation();
						_ReadTransaction(aTx, eTx, _Child(eTx, "InstdAmt"));
						aTx.MandateIdentification = _Value(eTx, "DrctDbtTx", "MndtRltdInf", "MndtId");
						aTx.MandateDateOfSignature = _ReadDate(_Value(eTx, "DrctDbtTx", "MndtRltdInf", "DtOfSgntr"));
						aTx.CreditorSchemeIdentification = _ReadCreditorSchemeId(_Child(eTx, "DrctDbtTx", "CdtrSchmeId"));
						aTx.Debtor.Name = _Value(eTx, "Dbtr", "Nm");
						aTx.DebtorAccountIBAN = new SepaIBAN(_Value(eTx, "DbtrAcct", "Id", "IBAN"));
						aTx.DebtorAgentBIC = _ReadBIC(_Child(eTx, "DbtrAgt", "FinInstnId"));
						aDD.TransactionInformations.Add(aTx);
					}
				}
				aPain.PaymentInformations.Add(aPmtInf);
			}
			return aPain;
		}

		private static void _ReadTransaction(SepaTransactionInformation aTx, XElement eTx, XElement eAmount)
		{
			if (eAmount != null) {
				aTx.Amount = _ParseDecimal(eAmount.Value);
				aTx.AmountCurrency = (string)eAmount.Attribute("Ccy");
			}
			// NOTPROVIDED, which the writer puts for a missing reference, reads back as none
			string sEndToEndId = _Value(eTx, "PmtId", "EndToEndId");
			aTx.EndToEndId = (sEndToEndId == NOTPROVIDED) ? null : sEndToEndId;
			aTx.PurposeCode = _Value(eTx, "Purp", "Cd");
			aTx.RemittanceInformation = _Value(eTx, "RmtInf", "Ustrd");
		}

		/// <summary>"1999-01-01" is the date of payments to be executed as soon as possible.</summary>
		private static DateTime _ReadExecutionDate(string sDate)
		{
			DateTime tDate = _ReadDate(sDate);
			return (tDate == NODATE) ? DateTime.MinValue : tDate;
		}

		private static DateTime _OrNoDate(DateTime tDate)
		{
			return (tDate == DateTime.MinValue) ? NODATE : tDate;
		}

	// camt ------------------------------------------------------------

		private XElement _WriteCamt(SepaBankToCustomerMessage aMessage)
		{
			XElement eMessage = _E(aMessage.TagName, _E("GrpHdr",
				_Text("MsgId", aMessage.MessageIdentification ?? SepaUtil.GenerateIdentification("M")),
				_Text("CreDtTm", _FormatDateTime(DateTime.Now))));
			foreach (SepaStatement aStmt in aMessage.Statements) {
				eMessage.Add(_WriteStatement(aStmt));
			}
			return eMessage;
		}

		private XElement _WriteStatement(SepaStatement aStmt)
		{
			XElement eStmt = _E(aStmt.TagName,
				_Text("Id", aStmt.Identification ?? SepaUtil.GenerateIdentification("S")),
				_Text("ElctrncSeqNb", aStmt.ElectronicSequenceNumber),
				_Text("CreDtTm", _FormatDateTime(aStmt.CreationDateTime == DateTime.MinValue ? DateTime.Now : aStmt.CreationDateTime)),
				(aStmt.FromDateTime == DateTime.MinValue && aStmt.ToDateTime == DateTime.MinValue) ? null
					: _E("FrToDt", _Text("FrDtTm", _FormatDateTime(aStmt.FromDateTime)),
									_Text("ToDtTm", _FormatDateTime(aStmt.ToDateTime == DateTime.MinValue
													? aStmt.FromDateTime : aStmt.ToDateTime))),
				_WriteCamtAccount("Acct", aStmt.Account, true));
			foreach (SepaBalance aBalance in aStmt.Balances) {
				eStmt.Add(_E("Bal",
					_E("Tp", _E("CdOrPrtry", _Text("Cd", aBalance.TypeCode))),
					(!aBalance.CreditLineIncluded && !aBalance.CreditLineAmount.IsSet) ? null
						: _E("CdtLine", _Text("Incl", aBalance.CreditLineIncluded ? "true" : "false"),
									aBalance.CreditLineAmount.IsSet ? _WriteSepaAmount("Amt", aBalance.CreditLineAmount) : null),
					_WriteSepaAmount("Amt", aBalance.Amount),
					_Text("CdtDbtInd", _FormatIndicator(aBalance.Amount)),
					_E("Dt", _Text("Dt", _FormatDate(aBalance.Date)))));
			}
			foreach (SepaStatementEntry aEntry in aStmt.Entries) {
				eStmt.Add(_WriteEntry(aEntry));
			}
			return eStmt;
		}

		private XElement _WriteEntry(SepaStatementEntry aEntry)
		{
			XElement eDetails = _E("NtryDtls",
				(aEntry.BatchPaymentInformationIdentification == null && aEntry.BatchNumberOfTransactions == 0) ? null
					: _E("Btch", _Text("PmtInfId", aEntry.BatchPaymentInformationIdentification),
								aEntry.BatchNumberOfTransactions == 0 ? null
									: _Text("NbOfTxs", aEntry.BatchNumberOfTransactions.ToString(CultureInfo.InvariantCulture))));
			foreach (SepaTransactionDetails aTx in aEntry.TransactionDetails) {
				eDetails.Add(_WriteTransactionDetails(aTx));
			}
			return _E("Ntry",
				_WriteSepaAmount("Amt", aEntry.Amount),
				_Text("CdtDbtInd", _FormatIndicator(aEntry.Amount)),
				aEntry.ReversalIndicator ? _Text("RvslInd", "true") : null,
				_Text("Sts", aEntry.Status ?? "BOOK"),
				aEntry.BookingDate == DateTime.MinValue ? null : _E("BookgDt", _Text("Dt", _FormatDate(aEntry.BookingDate))),
				aEntry.ValueDate == DateTime.MinValue ? null : _E("ValDt", _Text("Dt", _FormatDate(aEntry.ValueDate))),
				_Text("AcctSvcrRef", aEntry.AccountServicerReference),
				_WriteBankTransactionCode(aEntry.BankTransactionCode, null),
				eDetails.HasElements ? eDetails : null,
				_Text("AddtlNtryInf", aEntry.AdditionalEntryInformation));
		}

		private XElement _WriteTransactionDetails(SepaTransactionDetails aTx)
		{
			XElement eRmtInf = _E("RmtInf");
			if (aTx.RemittanceInformation != null) {
				foreach (string sLine in aTx.RemittanceInformation.Replace("\r\n", "\n").Split('\n')) {
					eRmtInf.Add(_Text("Ustrd", sLine));
				}
			}
			if (aTx.CreditorReferenceInformation != null) {
				eRmtInf.Add(_E("Strd", _E("CdtrRefInf", _Text("Ref", aTx.CreditorReferenceInformation))));
			}
			return _E("TxDtls",
				_Group("Refs",
					_Text("AcctSvcrRef", aTx.AccountServicerReference),
					_Text("PmtInfId", aTx.PaymentInformationIdentification),
					_Text("EndToEndId", aTx.EndToEndId),
					_Text("TxId", aTx.TransactionIdentification),
					_Text("MndtId", aTx.MandateIdentification)),
				_Group("AmtDtls",
					aTx.InstructedAmount.IsSet ? _E("InstdAmt", _WriteSepaAmount("Amt", aTx.InstructedAmount)) : null,
					aTx.TransactionAmount.IsSet ? _E("TxAmt", _WriteSepaAmount("Amt", aTx.TransactionAmount)) : null),
				_WriteBankTransactionCode(aTx.BankTransactionCode, aTx.BankTransactionCodeIssuer),
				aTx.Charges.TotalChargesAndTaxAmount.IsSet
					? _E("Chrgs", _WriteSepaAmount("TtlChrgsAndTaxAmt", aTx.Charges.TotalChargesAndTaxAmount)) : null,
				_Group("RltdPties",
					_WriteParty("Dbtr", aTx.Debtor),
					_WriteCamtAccount("DbtrAcct", aTx.DebtorAccount, false),
					_WriteParty("UltmtDbtr", aTx.UltimateDebtor),
					_WriteParty("Cdtr", aTx.Creditor),
					_WriteCamtAccount("CdtrAcct", aTx.CreditorAccount, false),
					_WriteParty("UltmtCdtr", aTx.UltimateCreditor)),
				_Group("RltdAgts",
					_WriteInstitution("DbtrAgt", aTx.DebtorAgent),
					_WriteInstitution("CdtrAgt", aTx.CreditorAgent)),
				_Group("Purp", _Text("Cd", aTx.PurposeCode)),
				eRmtInf.HasElements ? eRmtInf : null,
				aTx.TransactionDateTime == DateTime.MinValue ? null
					: _E("RltdDts", _Text("AccptncDtTm", _FormatDateTime(aTx.TransactionDateTime))),
				_Group("RtrInf", _Group("Rsn", _Text("Cd", aTx.ReturnInformationReasonCode))),
				_Text("AddtlTxInf", aTx.AdditionalTransactionInformation));
		}

		private XElement _WriteBankTransactionCode(string sCode, string sIssuer)
		{
			if (sCode == null) return null;
			return _E("BkTxCd", _E("Prtry", _Text("Cd", sCode), _Text("Issr", sIssuer)));
		}

		private XElement _WriteCamtAccount(string sName, SepaAccount aAccount, bool fRequired)
		{
			XElement eId = null;
			if (!aAccount.IBAN.IsNull) {
				eId = _E("Id", _Text("IBAN", aAccount.IBAN.IBAN));
			} else if (aAccount.OtherId != null || fRequired) {
				eId = _E("Id", _E("Othr", _Text("Id", aAccount.OtherId ?? NOTPROVIDED),
							_Group("SchmeNm", _Text("Cd", aAccount.OtherSchemeNameCode))));
			}
			if (eId == null) return null;
			return _E(sName, eId,
				_Group("Tp", _Text("Cd", aAccount.TypeCode)),
				_Text("Ccy", aAccount.Currency),
				_Text("Nm", aAccount.Name),
				_WriteParty("Ownr", aAccount.Owner),
				_WriteInstitution("Svcr", aAccount.Servicer));
		}

		private XElement _WriteParty(string sName, SepaPartyIdentification aParty)
		{
			SepaPostalAddress aAddress = aParty.PostalAddress;
			XElement eAddress = _Group("PstlAdr", _Text("Ctry", aAddress.Country));
			if (aAddress.AddressLines != null) {
				if (eAddress == null) eAddress = _E("PstlAdr");
				foreach (string sLine in aAddress.AddressLines) eAddress.Add(_Text("AdrLine", sLine));
			}
			return _Group(sName,
				_Text("Nm", aParty.Name),
				eAddress,
				_WritePartyId(aParty.CreditorSchemeIdentification));
		}

		private XElement _WritePartyId(string sCreditorID)
		{
			if (sCreditorID == null) return null;
			return _E("Id", _E("PrvtId", _E("Othr", _Text("Id", sCreditorID), _E("SchmeNm", _Text("Prtry", "SEPA")))));
		}

		private XElement _WriteInstitution(string sName, SepaFinancialInstitutionIdentification aAgent)
		{
			return _Group(sName, _Group("FinInstnId",
				_Text(m_aMessageInfo.BicTagName, aAgent.BIC.BIC),
				aAgent.ClearingSystemMemberIdentification == null ? null
					: _E("ClrSysMmbId", _Group("ClrSysId", _Text("Cd", aAgent.ClearingSystemCode)),
								_Text("MmbId", aAgent.ClearingSystemMemberIdentification)),
				_Text("Nm", aAgent.Name),
				_Group("Othr", _Text("Id", aAgent.OtherId))));
		}

		private XElement _WriteSepaAmount(string sName, SepaAmount aAmount)
		{
			return _WriteAmount(sName, aAmount.Amount, aAmount.Currency);
		}

		private static SepaBankToCustomerMessage _ReadCamt(XElement eMessage, SepaMessageInfo aInfo)
		{
			SepaBankToCustomerMessage aMessage = (SepaBankToCustomerMessage)aInfo.NewMessage();
			aMessage.MessageIdentification = _Value(eMessage, "GrpHdr", "MsgId");
			foreach (XElement eStmt in eMessage.Elements()) {
				string sTag = eStmt.Name.LocalName;
				if (sTag != "Rpt" && sTag != "Stmt" && sTag != "Ntfctn") continue;
				SepaStatement aStmt = new SepaStatement(sTag);
				aStmt.Identification = _Value(eStmt, "Id");
				aStmt.ElectronicSequenceNumber = _Value(eStmt, "ElctrncSeqNb");
				aStmt.CreationDateTime = _ReadDate(_Value(eStmt, "CreDtTm"));
				aStmt.FromDateTime = _ReadDate(_Value(eStmt, "FrToDt", "FrDtTm"));
				aStmt.ToDateTime = _ReadDate(_Value(eStmt, "FrToDt", "ToDtTm"));
				_ReadCamtAccount(_Child(eStmt, "Acct"), aStmt.Account);
				foreach (XElement eBal in _Children(eStmt, "Bal")) {
					SepaBalance aBalance = new SepaBalance();
					aBalance.TypeCode = _Value(eBal, "Tp", "CdOrPrtry", "Cd") ?? _Value(eBal, "Tp", "CdOrPrtry", "Prtry");
					aBalance.CreditLineIncluded = _Value(eBal, "CdtLine", "Incl") == "true";
					_ReadSepaAmount(aBalance.CreditLineAmount, _Child(eBal, "CdtLine", "Amt"), null);
					_ReadSepaAmount(aBalance.Amount, _Child(eBal, "Amt"), _Value(eBal, "CdtDbtInd"));
					aBalance.Date = _ReadDate(_Value(eBal, "Dt", "Dt") ?? _Value(eBal, "Dt", "DtTm"));
					aStmt.Balances.Add(aBalance);
				}
				foreach (XElement eEntry in _Children(eStmt, "Ntry")) {
					aStmt.Entries.Add(_ReadEntry(eEntry));
				}
				aMessage.Statements.Add(aStmt);
			}
			return aMessage;
		}

		private static SepaStatementEntry _ReadEntry(XElement eEntry)
		{
			SepaStatementEntry aEntry = new SepaStatementEntry();
			string sIndicator = _Value(eEntry, "CdtDbtInd");
			_ReadSepaAmount(aEntry.Amount, _Child(eEntry, "Amt"), sIndicator);
			aEntry.ReversalIndicator = _Value(eEntry, "RvslInd") == "true";
			aEntry.Status = _Value(eEntry, "Sts") ?? _Value(eEntry, "Sts", "Cd");
			aEntry.BookingDate = _ReadDate(_Value(eEntry, "BookgDt", "Dt") ?? _Value(eEntry, "BookgDt", "DtTm"));
			aEntry.ValueDate = _ReadDate(_Value(eEntry, "ValDt", "Dt") ?? _Value(eEntry, "ValDt", "DtTm"));
			aEntry.AccountServicerReference = _Value(eEntry, "AcctSvcrRef");
			aEntry.BankTransactionCode = _Value(eEntry, "BkTxCd", "Prtry", "Cd");
			aEntry.AdditionalEntryInformation = _Value(eEntry, "AddtlNtryInf");
			List<XElement> vTxDtls = new List<XElement>();
			foreach (XElement eDetails in _Children(eEntry, "NtryDtls")) {
				aEntry.BatchPaymentInformationIdentification = aEntry.BatchPaymentInformationIdentification
																?? _Value(eDetails, "Btch", "PmtInfId");
				string sCount = _Value(eDetails, "Btch", "NbOfTxs");
				if (sCount != null) aEntry.BatchNumberOfTransactions = Int32.Parse(sCount, CultureInfo.InvariantCulture);
				vTxDtls.AddRange(_Children(eDetails, "TxDtls"));
			}
			foreach (XElement eTx in vTxDtls) {
				SepaTransactionDetails aTx = _ReadTransactionDetails(eTx, sIndicator);
				// a single transaction without own amount has the amount of the entry
				if (!aTx.TransactionAmount.IsSet && vTxDtls.Count == 1) {
					aTx.TransactionAmount.Amount = aEntry.Amount.Amount;
					aTx.TransactionAmount.Currency = aEntry.Amount.Currency;
				}
				aEntry.TransactionDetails.Add(aTx);
			}
			if (aEntry.TransactionDetails.Count == 0) {
				SepaTransactionDetails aTx = new SepaTransactionDetails();
				_ReadSepaAmount(aTx.TransactionAmount, _Child(eEntry, "Amt"), sIndicator);
				aEntry.TransactionDetails.Add(aTx);
			}
			return aEntry;
		}

		private static SepaTransactionDetails _ReadTransactionDetails(XElement eTx, string sEntryIndicator)
		{
			SepaTransactionDetails aTx = new SepaTransactionDetails();
			aTx.AccountServicerReference = _Value(eTx, "Refs", "AcctSvcrRef");
			aTx.PaymentInformationIdentification = _Value(eTx, "Refs", "PmtInfId");
			aTx.EndToEndId = _Value(eTx, "Refs", "EndToEndId");
			aTx.TransactionIdentification = _Value(eTx, "Refs", "TxId");
			aTx.MandateIdentification = _Value(eTx, "Refs", "MndtId");
			string sIndicator = _Value(eTx, "CdtDbtInd") ?? sEntryIndicator;
			_ReadSepaAmount(aTx.InstructedAmount, _Child(eTx, "AmtDtls", "InstdAmt", "Amt"), sIndicator);
			_ReadSepaAmount(aTx.TransactionAmount, _Child(eTx, "AmtDtls", "TxAmt", "Amt") ?? _Child(eTx, "Amt"), sIndicator);
			aTx.BankTransactionCode = _Value(eTx, "BkTxCd", "Prtry", "Cd");
			aTx.BankTransactionCodeIssuer = _Value(eTx, "BkTxCd", "Prtry", "Issr");
			_ReadSepaAmount(aTx.Charges.TotalChargesAndTaxAmount,
							_Child(eTx, "Chrgs", "TtlChrgsAndTaxAmt") ?? _Child(eTx, "Chrgs", "Amt"), null);
			XElement eParties = _Child(eTx, "RltdPties");
			_ReadParty(_Child(eParties, "Dbtr"), aTx.Debtor);
			_ReadCamtAccount(_Child(eParties, "DbtrAcct"), aTx.DebtorAccount);
			_ReadParty(_Child(eParties, "UltmtDbtr"), aTx.UltimateDebtor);
			_ReadParty(_Child(eParties, "Cdtr"), aTx.Creditor);
			_ReadCamtAccount(_Child(eParties, "CdtrAcct"), aTx.CreditorAccount);
			_ReadParty(_Child(eParties, "UltmtCdtr"), aTx.UltimateCreditor);
			_ReadInstitution(_Child(eTx, "RltdAgts", "DbtrAgt", "FinInstnId"), aTx.DebtorAgent);
			_ReadInstitution(_Child(eTx, "RltdAgts", "CdtrAgt", "FinInstnId"), aTx.CreditorAgent);
			aTx.PurposeCode = _Value(eTx, "Purp", "Cd");
			XElement eRmtInf = _Child(eTx, "RmtInf");
			if (eRmtInf != null) {
				List<string> vsLines = _Children(eRmtInf, "Ustrd").Select(e => e.Value.Trim()).ToList();
				if (vsLines.Count > 0) aTx.RemittanceInformation = String.Join(Environment.NewLine, vsLines);
				aTx.CreditorReferenceInformation = _Value(eRmtInf, "Strd", "CdtrRefInf", "Ref");
			}
			aTx.TransactionDateTime = _ReadDate(_Value(eTx, "RltdDts", "AccptncDtTm") ?? _Value(eTx, "RltdDts", "TxDtTm"));
			aTx.ReturnInformationReasonCode = _Value(eTx, "RtrInf", "Rsn", "Cd");
			aTx.AdditionalTransactionInformation = _Value(eTx, "AddtlTxInf");
			return aTx;
		}

		private static void _ReadCamtAccount(XElement eAccount, SepaAccount aAccount)
		{
			if (eAccount == null) return;
			aAccount.IBAN = new SepaIBAN(_Value(eAccount, "Id", "IBAN"));
			aAccount.OtherId = _Value(eAccount, "Id", "Othr", "Id");
			aAccount.OtherSchemeNameCode = _Value(eAccount, "Id", "Othr", "SchmeNm", "Cd");
			aAccount.TypeCode = _Value(eAccount, "Tp", "Cd");
			aAccount.Currency = _Value(eAccount, "Ccy");
			aAccount.Name = _Value(eAccount, "Nm");
			_ReadParty(_Child(eAccount, "Ownr"), aAccount.Owner);
			_ReadInstitution(_Child(eAccount, "Svcr", "FinInstnId"), aAccount.Servicer);
		}

		private static void _ReadParty(XElement eParty, SepaPartyIdentification aParty)
		{
			if (eParty == null) return;
			// from camt.05x.001.08 on, the party is wrapped in a Pty element
			eParty = _Child(eParty, "Pty") ?? eParty;
			aParty.Name = _Value(eParty, "Nm");
			aParty.PostalAddress.Country = _Value(eParty, "PstlAdr", "Ctry");
			List<string> vsLines = _Children(_Child(eParty, "PstlAdr"), "AdrLine").Select(e => e.Value.Trim()).ToList();
			if (vsLines.Count > 0) aParty.PostalAddress.AddressLines = vsLines.ToArray();
			aParty.CreditorSchemeIdentification = _Value(eParty, "Id", "PrvtId", "Othr", "Id");
		}

		private static void _ReadInstitution(XElement eInstitution, SepaFinancialInstitutionIdentification aAgent)
		{
			if (eInstitution == null) return;
			aAgent.BIC = _ReadBIC(eInstitution);
			aAgent.ClearingSystemMemberIdentification = _Value(eInstitution, "ClrSysMmbId", "MmbId");
			aAgent.ClearingSystemCode = _Value(eInstitution, "ClrSysMmbId", "ClrSysId", "Cd");
			aAgent.Name = _Value(eInstitution, "Nm");
			aAgent.OtherId = _Value(eInstitution, "Othr", "Id");
		}

		private static SepaBIC _ReadBIC(XElement eInstitution)
		{
			return new SepaBIC(_Value(eInstitution, "BIC") ?? _Value(eInstitution, "BICFI"));
		}

		private static string _ReadCreditorSchemeId(XElement eSchemeId)
		{
			return _Value(eSchemeId, "Id", "PrvtId", "Othr", "Id");
		}

		private static void _ReadSepaAmount(SepaAmount aAmount, XElement eAmount, string sIndicator)
		{
			if (eAmount == null) return;
			aAmount.Amount = _ParseDecimal(eAmount.Value);
			aAmount.Currency = (string)eAmount.Attribute("Ccy");
			aAmount.CreditDebitIndicator = (sIndicator == "DBIT") ? SepaCreditDebitIndicator.DBIT : SepaCreditDebitIndicator.CRDT;
		}

		private static string _FormatIndicator(SepaAmount aAmount)
		{
			return aAmount.IsDebit ? "DBIT" : "CRDT";
		}

	// reading ---------------------------------------------------------

		private static SepaDocument _Load(Func<XElement> fnReadRoot)
		{
			try {
				XElement eDocument = fnReadRoot();
				SepaMessageInfo aInfo = SepaMessageInfo.FindOrCreate(eDocument.Name.NamespaceName);
				XElement eMessage = eDocument.Elements().FirstOrDefault();
				if (eMessage == null) {
					throw new SepaException(SepaExceptionCode.InvalidDocument, "Empty SEPA document");
				}
				SepaMessage aMessage;
				if (aInfo.MessageType == SepaMessageType.CreditTransfer || aInfo.MessageType == SepaMessageType.DirectDebit) {
					aMessage = _ReadPain(eMessage, aInfo);
				} else {
					aMessage = _ReadCamt(eMessage, aInfo);
				}
				return new SepaDocument(aInfo, aMessage);
			} catch (XmlException e) {
				throw new SepaException(SepaExceptionCode.InvalidDocument, e.Message);
			} catch (FormatException e) {
				throw new SepaException(SepaExceptionCode.InvalidDocument, e.Message);
			}
		}

		/// <summary>The element at the path of local names below the element, or null.</summary>
		private static XElement _Child(XElement e, params string[] vsPath)
		{
			foreach (string sName in vsPath) {
				if (e == null) return null;
				e = e.Elements().FirstOrDefault(c => c.Name.LocalName == sName);
			}
			return e;
		}

		private static IEnumerable<XElement> _Children(XElement e, string sName)
		{
			if (e == null) return Enumerable.Empty<XElement>();
			return e.Elements().Where(c => c.Name.LocalName == sName);
		}

		/// <summary>The trimmed text at the path, or null when missing or empty.</summary>
		private static string _Value(XElement e, params string[] vsPath)
		{
			e = _Child(e, vsPath);
			if (e == null || e.HasElements) return null;
			string s = e.Value.Trim();
			return (s.Length == 0) ? null : s;
		}

		private static decimal _ParseDecimal(string s)
		{
			return Decimal.Parse(s.Trim(), NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
		}

		private static DateTime _ReadDate(string s)
		{
			if (s == null) return DateTime.MinValue;
			return DateTimeOffset.Parse(s, CultureInfo.InvariantCulture).DateTime;
		}

	// writing helpers -------------------------------------------------

		private XElement _E(string sName, params object[] vContent)
		{
			return new XElement(m_ns + sName, vContent);
		}

		/// <summary>An element with text; null (left out) when the text is null.</summary>
		private XElement _Text(string sName, string sValue)
		{
			return (sValue == null) ? null : new XElement(m_ns + sName, sValue);
		}

		/// <summary>An element with children; null (left out) when it would have none.</summary>
		private XElement _Group(string sName, params object[] vContent)
		{
			XElement e = new XElement(m_ns + sName, vContent);
			return e.HasElements ? e : null;
		}

		private static string _FormatDate(DateTime t)
		{
			return t.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		}

		private static string _FormatDateTime(DateTime t)
		{
			return t.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
		}

		private static string _FormatAmount(decimal d)
		{
			return d.ToString("0.00", CultureInfo.InvariantCulture);
		}

		private const string NOTPROVIDED = "NOTPROVIDED";
		private static readonly DateTime NODATE = new DateTime(1999, 1, 1);

		private readonly SepaMessageInfo m_aMessageInfo;
		private readonly SepaMessage m_aMessage;
		private readonly XNamespace m_ns;
	}
}
