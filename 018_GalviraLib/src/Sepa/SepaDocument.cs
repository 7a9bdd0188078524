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
			XElement xmlMessage;
			if (m_aMessage is SepaPaymentInitiation) {
				xmlMessage = _WritePain((SepaPaymentInitiation)m_aMessage);
			} else {
				xmlMessage = _WriteCamt((SepaBankToCustomerMessage)m_aMessage);
			}
			return new XElement(m_ns + "Document", xmlMessage);
		}

	// pain ------------------------------------------------------------

		private XElement _WritePain(SepaPaymentInitiation aPain)
		{
			bool fOld = m_aMessageInfo.IsOldPain;
			XElement xmlGrpHdr = _CreateElement("GrpHdr",
				_Text("MsgId", aPain.MessageIdentification ?? SepaUtil.GenerateIdentification("M")),
				_Text("CreDtTm", _FormatDateTime(DateTime.Now)),
				_Text("NbOfTxs", aPain.NumberOfTransactions.ToString(CultureInfo.InvariantCulture)),
				_Text("CtrlSum", _FormatAmount(aPain.ControlSum)),
				fOld ? _Text("Grpg", "MIXD") : null,
				_Group("InitgPty", _Text("Nm", aPain.InitiatingParty.Name)));
			XElement xmlMessage = _CreateElement(fOld ? m_aMessageInfo.PainIdentifier : aPain.TagName, xmlGrpHdr);
			foreach (SepaPaymentInformation aPmtInf in aPain.PaymentInformations) {
				xmlMessage.Add(_WritePaymentInformation(aPmtInf));
			}
			return xmlMessage;
		}

		private XElement _WritePaymentInformation(SepaPaymentInformation aPmtInf)
		{
			SepaCreditTransferPaymentInformation aCT = aPmtInf as SepaCreditTransferPaymentInformation;
			SepaDirectDebitPaymentInformation aDD = aPmtInf as SepaDirectDebitPaymentInformation;
			XElement xmlPmtInf = _CreateElement("PmtInf",
				_Text("PmtInfId", aPmtInf.PaymentInformationIdentification ?? SepaUtil.GenerateIdentification("P")),
				_Text("PmtMtd", aCT != null ? "TRF" : "DD"),
				aPmtInf.BatchBooking == SepaTriState.Default ? null
					: _Text("BtchBookg", aPmtInf.BatchBooking == SepaTriState.True ? "true" : "false"),
				// the old formats count the transactions in the group header only
				m_aMessageInfo.IsOldPain ? null
					: _Text("NbOfTxs", aPmtInf.NumberOfTransactions.ToString(CultureInfo.InvariantCulture)),
				m_aMessageInfo.IsOldPain ? null : _Text("CtrlSum", _FormatAmount(aPmtInf.ControlSum)));
			if (aCT != null) {
				xmlPmtInf.Add(
					_CreateElement("PmtTpInf", _CreateElement("SvcLvl", _Text("Cd", "SEPA"))),
					_Text("ReqdExctnDt", _FormatDate(_OrNoDate(aCT.RequestedExecutionDate))),
					_CreateElement("Dbtr", _Text("Nm", aCT.Debtor.Name)),
					_WriteAccount("DbtrAcct", aCT.DebtorAccountIBAN, aCT.DebtorAccountCurrency),
					_WriteAgent("DbtrAgt", aCT.DebtorAgentBIC, true),
					_Text("ChrgBr", "SLEV"));
				foreach (SepaCreditTransferTransactionInformation aTx in aPmtInf.TransactionInformations) {
					xmlPmtInf.Add(_CreateElement("CdtTrfTxInf",
						_CreateElement("PmtId", _Text("EndToEndId", aTx.EndToEndId ?? NOTPROVIDED)),
						_CreateElement("Amt", _WriteAmount("InstdAmt", aTx.Amount, aTx.AmountCurrency)),
						_WriteAgent("CdtrAgt", aTx.CreditorAgentBIC, false),
						_CreateElement("Cdtr", _Text("Nm", aTx.Creditor.Name)),
						_WriteAccount("CdtrAcct", aTx.CreditorAccountIBAN, null),
						_Group("Purp", _Text("Cd", aTx.PurposeCode)),
						_Group("RmtInf", _Text("Ustrd", aTx.RemittanceInformation))));
				}
			} else {
				xmlPmtInf.Add(
					_CreateElement("PmtTpInf",
						_CreateElement("SvcLvl", _Text("Cd", "SEPA")),
						_Group("LclInstrm", _Text("Cd", aDD.LocalInstrumentCode)),
						_Text("SeqTp", aDD.SequenceType)),
					_Text("ReqdColltnDt", _FormatDate(_OrNoDate(aDD.RequestedCollectionDate))),
					_CreateElement("Cdtr", _Text("Nm", aDD.Creditor.Name)),
					_WriteAccount("CdtrAcct", aDD.CreditorAccountIBAN, aDD.CreditorAccountCurrency),
					_WriteAgent("CdtrAgt", aDD.CreditorAgentBIC, true),
					_Text("ChrgBr", "SLEV"),
					_WriteCreditorSchemeId(aDD.CreditorSchemeIdentification));
				foreach (SepaDirectDebitTransactionInformation aTx in aPmtInf.TransactionInformations) {
					xmlPmtInf.Add(_CreateElement("DrctDbtTxInf",
						_CreateElement("PmtId", _Text("EndToEndId", aTx.EndToEndId ?? NOTPROVIDED)),
						_WriteAmount("InstdAmt", aTx.Amount, aTx.AmountCurrency),
						_CreateElement("DrctDbtTx",
							_CreateElement("MndtRltdInf",
								_Text("MndtId", aTx.MandateIdentification),
								_Text("DtOfSgntr", aTx.MandateDateOfSignature == DateTime.MinValue ? null
																: _FormatDate(aTx.MandateDateOfSignature))),
							_WriteCreditorSchemeId(aTx.CreditorSchemeIdentification)),
						_WriteAgent("DbtrAgt", aTx.DebtorAgentBIC, true),
						_CreateElement("Dbtr", _Text("Nm", aTx.Debtor.Name)),
						_WriteAccount("DbtrAcct", aTx.DebtorAccountIBAN, null),
						_Group("Purp", _Text("Cd", aTx.PurposeCode)),
						_Group("RmtInf", _Text("Ustrd", aTx.RemittanceInformation))));
				}
			}
			return xmlPmtInf;
		}

		private XElement _WriteAccount(string sName, SepaIBAN aIBAN, string sCurrency)
		{
			return _CreateElement(sName, _CreateElement("Id", _Text("IBAN", aIBAN.IBAN)), _Text("Ccy", sCurrency));
		}

		/// <summary>An agent by BIC; without BIC "NOTPROVIDED" where the agent is required.</summary>
		private XElement _WriteAgent(string sName, SepaBIC aBIC, bool fRequired)
		{
			if (aBIC.IsNull) {
				return fRequired ? _CreateElement(sName, _CreateElement("FinInstnId", _CreateElement("Othr", _Text("Id", NOTPROVIDED)))) : null;
			}
			return _CreateElement(sName, _CreateElement("FinInstnId", _Text(m_aMessageInfo.BicTagName, aBIC.BIC)));
		}

		private XElement _WriteCreditorSchemeId(string sCreditorID)
		{
			if (sCreditorID == null) return null;
			return _CreateElement("CdtrSchmeId", _CreateElement("Id", _CreateElement("PrvtId", _CreateElement("Othr",
						_Text("Id", sCreditorID), _CreateElement("SchmeNm", _Text("Prtry", "SEPA"))))));
		}

		private XElement _WriteAmount(string sName, decimal dAmount, string sCurrency)
		{
			return new XElement(m_ns + sName, new XAttribute("Ccy", sCurrency ?? "EUR"), _FormatAmount(dAmount));
		}

		private static SepaPaymentInitiation _ReadPain(XElement xmlMessage, SepaMessageInfo aInfo)
		{
			SepaPaymentInitiation aPain = (SepaPaymentInitiation)aInfo.NewMessage();
			aPain.MessageIdentification = _Value(xmlMessage, "GrpHdr", "MsgId");
			aPain.InitiatingParty.Name = _Value(xmlMessage, "GrpHdr", "InitgPty", "Nm");
			foreach (XElement xmlPmtInf in _Children(xmlMessage, "PmtInf")) {
				SepaPaymentInformation aPmtInf = aPain.NewPaymentInformation();
				aPmtInf.PaymentInformationIdentification = _Value(xmlPmtInf, "PmtInfId");
				string sBatch = _Value(xmlPmtInf, "BtchBookg");
				aPmtInf.BatchBooking = (sBatch == null) ? SepaTriState.Default
						: (sBatch == "true" || sBatch == "1") ? SepaTriState.True : SepaTriState.False;
				SepaCreditTransferPaymentInformation aCT = aPmtInf as SepaCreditTransferPaymentInformation;
				if (aCT != null) {
					aCT.RequestedExecutionDate = _ReadExecutionDate(_Value(xmlPmtInf, "ReqdExctnDt"));
					aCT.Debtor.Name = _Value(xmlPmtInf, "Dbtr", "Nm");
					aCT.DebtorAccountIBAN = new SepaIBAN(_Value(xmlPmtInf, "DbtrAcct", "Id", "IBAN"));
					aCT.DebtorAccountCurrency = _Value(xmlPmtInf, "DbtrAcct", "Ccy");
					aCT.DebtorAgentBIC = _ReadBIC(_Child(xmlPmtInf, "DbtrAgt", "FinInstnId"));
					foreach (XElement xmlTx in _Children(xmlPmtInf, "CdtTrfTxInf")) {
						SepaCreditTransferTransactionInformation aTx = (SepaCreditTransferTransactionInformation)aCT.NewTransactionInformation();
						_ReadTransaction(aTx, xmlTx, _Child(xmlTx, "Amt", "InstdAmt"));
						aTx.Creditor.Name = _Value(xmlTx, "Cdtr", "Nm");
						aTx.CreditorAccountIBAN = new SepaIBAN(_Value(xmlTx, "CdtrAcct", "Id", "IBAN"));
						aTx.CreditorAgentBIC = _ReadBIC(_Child(xmlTx, "CdtrAgt", "FinInstnId"));
						aCT.TransactionInformations.Add(aTx);
					}
				} else {
					SepaDirectDebitPaymentInformation aDD = (SepaDirectDebitPaymentInformation)aPmtInf;
					aDD.RequestedCollectionDate = _ReadExecutionDate(_Value(xmlPmtInf, "ReqdColltnDt"));
					aDD.LocalInstrumentCode = _Value(xmlPmtInf, "PmtTpInf", "LclInstrm", "Cd");
					aDD.SequenceType = _Value(xmlPmtInf, "PmtTpInf", "SeqTp");
					aDD.Creditor.Name = _Value(xmlPmtInf, "Cdtr", "Nm");
					aDD.CreditorAccountIBAN = new SepaIBAN(_Value(xmlPmtInf, "CdtrAcct", "Id", "IBAN"));
					aDD.CreditorAccountCurrency = _Value(xmlPmtInf, "CdtrAcct", "Ccy");
					aDD.CreditorAgentBIC = _ReadBIC(_Child(xmlPmtInf, "CdtrAgt", "FinInstnId"));
					aDD.CreditorSchemeIdentification = _ReadCreditorSchemeId(_Child(xmlPmtInf, "CdtrSchmeId"));
					foreach (XElement xmlTx in _Children(xmlPmtInf, "DrctDbtTxInf")) {
						SepaDirectDebitTransactionInformation aTx = (SepaDirectDebitTransactionInformation)aDD.NewTransactionInformation();
						_ReadTransaction(aTx, xmlTx, _Child(xmlTx, "InstdAmt"));
						aTx.MandateIdentification = _Value(xmlTx, "DrctDbtTx", "MndtRltdInf", "MndtId");
						aTx.MandateDateOfSignature = _ReadDate(_Value(xmlTx, "DrctDbtTx", "MndtRltdInf", "DtOfSgntr"));
						aTx.CreditorSchemeIdentification = _ReadCreditorSchemeId(_Child(xmlTx, "DrctDbtTx", "CdtrSchmeId"));
						aTx.Debtor.Name = _Value(xmlTx, "Dbtr", "Nm");
						aTx.DebtorAccountIBAN = new SepaIBAN(_Value(xmlTx, "DbtrAcct", "Id", "IBAN"));
						aTx.DebtorAgentBIC = _ReadBIC(_Child(xmlTx, "DbtrAgt", "FinInstnId"));
						aDD.TransactionInformations.Add(aTx);
					}
				}
				aPain.PaymentInformations.Add(aPmtInf);
			}
			return aPain;
		}

		private static void _ReadTransaction(SepaTransactionInformation aTx, XElement xmlTx, XElement xmlAmount)
		{
			if (xmlAmount != null) {
				aTx.Amount = _ParseDecimal(xmlAmount.Value);
				aTx.AmountCurrency = (string)xmlAmount.Attribute("Ccy");
			}
			// NOTPROVIDED, which the writer puts for a missing reference, reads back as none
			string sEndToEndId = _Value(xmlTx, "PmtId", "EndToEndId");
			aTx.EndToEndId = (sEndToEndId == NOTPROVIDED) ? null : sEndToEndId;
			aTx.PurposeCode = _Value(xmlTx, "Purp", "Cd");
			aTx.RemittanceInformation = _Value(xmlTx, "RmtInf", "Ustrd");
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
			XElement xmlMessage = _CreateElement(aMessage.TagName, _CreateElement("GrpHdr",
				_Text("MsgId", aMessage.MessageIdentification ?? SepaUtil.GenerateIdentification("M")),
				_Text("CreDtTm", _FormatDateTime(DateTime.Now))));
			foreach (SepaStatement aStmt in aMessage.Statements) {
				xmlMessage.Add(_WriteStatement(aStmt));
			}
			return xmlMessage;
		}

		private XElement _WriteStatement(SepaStatement aStmt)
		{
			XElement xmlStmt = _CreateElement(aStmt.TagName,
				_Text("Id", aStmt.Identification ?? SepaUtil.GenerateIdentification("S")),
				_Text("ElctrncSeqNb", aStmt.ElectronicSequenceNumber),
				_Text("CreDtTm", _FormatDateTime(aStmt.CreationDateTime == DateTime.MinValue ? DateTime.Now : aStmt.CreationDateTime)),
				(aStmt.FromDateTime == DateTime.MinValue && aStmt.ToDateTime == DateTime.MinValue) ? null
					: _CreateElement("FrToDt", _Text("FrDtTm", _FormatDateTime(aStmt.FromDateTime)),
									_Text("ToDtTm", _FormatDateTime(aStmt.ToDateTime == DateTime.MinValue
													? aStmt.FromDateTime : aStmt.ToDateTime))),
				_WriteCamtAccount("Acct", aStmt.Account, true));
			foreach (SepaBalance aBalance in aStmt.Balances) {
				xmlStmt.Add(_CreateElement("Bal",
					_CreateElement("Tp", _CreateElement("CdOrPrtry", _Text("Cd", aBalance.TypeCode))),
					(!aBalance.CreditLineIncluded && !aBalance.CreditLineAmount.IsSet) ? null
						: _CreateElement("CdtLine", _Text("Incl", aBalance.CreditLineIncluded ? "true" : "false"),
									aBalance.CreditLineAmount.IsSet ? _WriteSepaAmount("Amt", aBalance.CreditLineAmount) : null),
					_WriteSepaAmount("Amt", aBalance.Amount),
					_Text("CdtDbtInd", _FormatIndicator(aBalance.Amount)),
					_CreateElement("Dt", _Text("Dt", _FormatDate(aBalance.Date)))));
			}
			foreach (SepaStatementEntry aEntry in aStmt.Entries) {
				xmlStmt.Add(_WriteEntry(aEntry));
			}
			return xmlStmt;
		}

		private XElement _WriteEntry(SepaStatementEntry aEntry)
		{
			XElement xmlDetails = _CreateElement("NtryDtls",
				(aEntry.BatchPaymentInformationIdentification == null && aEntry.BatchNumberOfTransactions == 0) ? null
					: _CreateElement("Btch", _Text("PmtInfId", aEntry.BatchPaymentInformationIdentification),
								aEntry.BatchNumberOfTransactions == 0 ? null
									: _Text("NbOfTxs", aEntry.BatchNumberOfTransactions.ToString(CultureInfo.InvariantCulture))));
			foreach (SepaTransactionDetails aTx in aEntry.TransactionDetails) {
				xmlDetails.Add(_WriteTransactionDetails(aTx));
			}
			return _CreateElement("Ntry",
				_WriteSepaAmount("Amt", aEntry.Amount),
				_Text("CdtDbtInd", _FormatIndicator(aEntry.Amount)),
				aEntry.ReversalIndicator ? _Text("RvslInd", "true") : null,
				_Text("Sts", aEntry.Status ?? "BOOK"),
				aEntry.BookingDate == DateTime.MinValue ? null : _CreateElement("BookgDt", _Text("Dt", _FormatDate(aEntry.BookingDate))),
				aEntry.ValueDate == DateTime.MinValue ? null : _CreateElement("ValDt", _Text("Dt", _FormatDate(aEntry.ValueDate))),
				_Text("AcctSvcrRef", aEntry.AccountServicerReference),
				_WriteBankTransactionCode(aEntry.BankTransactionCode, null),
				xmlDetails.HasElements ? xmlDetails : null,
				_Text("AddtlNtryInf", aEntry.AdditionalEntryInformation));
		}

		private XElement _WriteTransactionDetails(SepaTransactionDetails aTx)
		{
			XElement xmlRmtInf = _CreateElement("RmtInf");
			if (aTx.RemittanceInformation != null) {
				foreach (string sLine in aTx.RemittanceInformation.Replace("\r\n", "\n").Split('\n')) {
					xmlRmtInf.Add(_Text("Ustrd", sLine));
				}
			}
			if (aTx.CreditorReferenceInformation != null) {
				xmlRmtInf.Add(_CreateElement("Strd", _CreateElement("CdtrRefInf", _Text("Ref", aTx.CreditorReferenceInformation))));
			}
			return _CreateElement("TxDtls",
				_Group("Refs",
					_Text("AcctSvcrRef", aTx.AccountServicerReference),
					_Text("PmtInfId", aTx.PaymentInformationIdentification),
					_Text("EndToEndId", aTx.EndToEndId),
					_Text("TxId", aTx.TransactionIdentification),
					_Text("MndtId", aTx.MandateIdentification)),
				_Group("AmtDtls",
					aTx.InstructedAmount.IsSet ? _CreateElement("InstdAmt", _WriteSepaAmount("Amt", aTx.InstructedAmount)) : null,
					aTx.TransactionAmount.IsSet ? _CreateElement("TxAmt", _WriteSepaAmount("Amt", aTx.TransactionAmount)) : null),
				_WriteBankTransactionCode(aTx.BankTransactionCode, aTx.BankTransactionCodeIssuer),
				aTx.Charges.TotalChargesAndTaxAmount.IsSet
					? _CreateElement("Chrgs", _WriteSepaAmount("TtlChrgsAndTaxAmt", aTx.Charges.TotalChargesAndTaxAmount)) : null,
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
				xmlRmtInf.HasElements ? xmlRmtInf : null,
				aTx.TransactionDateTime == DateTime.MinValue ? null
					: _CreateElement("RltdDts", _Text("AccptncDtTm", _FormatDateTime(aTx.TransactionDateTime))),
				_Group("RtrInf", _Group("Rsn", _Text("Cd", aTx.ReturnInformationReasonCode))),
				_Text("AddtlTxInf", aTx.AdditionalTransactionInformation));
		}

		private XElement _WriteBankTransactionCode(string sCode, string sIssuer)
		{
			if (sCode == null) return null;
			return _CreateElement("BkTxCd", _CreateElement("Prtry", _Text("Cd", sCode), _Text("Issr", sIssuer)));
		}

		private XElement _WriteCamtAccount(string sName, SepaAccount aAccount, bool fRequired)
		{
			XElement xmlId = null;
			if (!aAccount.IBAN.IsNull) {
				xmlId = _CreateElement("Id", _Text("IBAN", aAccount.IBAN.IBAN));
			} else if (aAccount.OtherId != null || fRequired) {
				xmlId = _CreateElement("Id", _CreateElement("Othr", _Text("Id", aAccount.OtherId ?? NOTPROVIDED),
							_Group("SchmeNm", _Text("Cd", aAccount.OtherSchemeNameCode))));
			}
			if (xmlId == null) return null;
			return _CreateElement(sName, xmlId,
				_Group("Tp", _Text("Cd", aAccount.TypeCode)),
				_Text("Ccy", aAccount.Currency),
				_Text("Nm", aAccount.Name),
				_WriteParty("Ownr", aAccount.Owner),
				_WriteInstitution("Svcr", aAccount.Servicer));
		}

		private XElement _WriteParty(string sName, SepaPartyIdentification aParty)
		{
			SepaPostalAddress aAddress = aParty.PostalAddress;
			XElement xmlAddress = _Group("PstlAdr", _Text("Ctry", aAddress.Country));
			if (aAddress.AddressLines != null) {
				if (xmlAddress == null) xmlAddress = _CreateElement("PstlAdr");
				foreach (string sLine in aAddress.AddressLines) xmlAddress.Add(_Text("AdrLine", sLine));
			}
			return _Group(sName,
				_Text("Nm", aParty.Name),
				xmlAddress,
				_WritePartyId(aParty.CreditorSchemeIdentification));
		}

		private XElement _WritePartyId(string sCreditorID)
		{
			if (sCreditorID == null) return null;
			return _CreateElement("Id", _CreateElement("PrvtId", _CreateElement("Othr", _Text("Id", sCreditorID), _CreateElement("SchmeNm", _Text("Prtry", "SEPA")))));
		}

		private XElement _WriteInstitution(string sName, SepaFinancialInstitutionIdentification aAgent)
		{
			return _Group(sName, _Group("FinInstnId",
				_Text(m_aMessageInfo.BicTagName, aAgent.BIC.BIC),
				aAgent.ClearingSystemMemberIdentification == null ? null
					: _CreateElement("ClrSysMmbId", _Group("ClrSysId", _Text("Cd", aAgent.ClearingSystemCode)),
								_Text("MmbId", aAgent.ClearingSystemMemberIdentification)),
				_Text("Nm", aAgent.Name),
				_Group("Othr", _Text("Id", aAgent.OtherId))));
		}

		private XElement _WriteSepaAmount(string sName, SepaAmount aAmount)
		{
			return _WriteAmount(sName, aAmount.Amount, aAmount.Currency);
		}

		private static SepaBankToCustomerMessage _ReadCamt(XElement xmlMessage, SepaMessageInfo aInfo)
		{
			SepaBankToCustomerMessage aMessage = (SepaBankToCustomerMessage)aInfo.NewMessage();
			aMessage.MessageIdentification = _Value(xmlMessage, "GrpHdr", "MsgId");
			foreach (XElement xmlStmt in xmlMessage.Elements()) {
				string sTag = xmlStmt.Name.LocalName;
				if (sTag != "Rpt" && sTag != "Stmt" && sTag != "Ntfctn") continue;
				SepaStatement aStmt = new SepaStatement(sTag);
				aStmt.Identification = _Value(xmlStmt, "Id");
				aStmt.ElectronicSequenceNumber = _Value(xmlStmt, "ElctrncSeqNb");
				aStmt.CreationDateTime = _ReadDate(_Value(xmlStmt, "CreDtTm"));
				aStmt.FromDateTime = _ReadDate(_Value(xmlStmt, "FrToDt", "FrDtTm"));
				aStmt.ToDateTime = _ReadDate(_Value(xmlStmt, "FrToDt", "ToDtTm"));
				_ReadCamtAccount(_Child(xmlStmt, "Acct"), aStmt.Account);
				foreach (XElement xmlBal in _Children(xmlStmt, "Bal")) {
					SepaBalance aBalance = new SepaBalance();
					aBalance.TypeCode = _Value(xmlBal, "Tp", "CdOrPrtry", "Cd") ?? _Value(xmlBal, "Tp", "CdOrPrtry", "Prtry");
					aBalance.CreditLineIncluded = _Value(xmlBal, "CdtLine", "Incl") == "true";
					_ReadSepaAmount(aBalance.CreditLineAmount, _Child(xmlBal, "CdtLine", "Amt"), null);
					_ReadSepaAmount(aBalance.Amount, _Child(xmlBal, "Amt"), _Value(xmlBal, "CdtDbtInd"));
					aBalance.Date = _ReadDate(_Value(xmlBal, "Dt", "Dt") ?? _Value(xmlBal, "Dt", "DtTm"));
					aStmt.Balances.Add(aBalance);
				}
				foreach (XElement xmlEntry in _Children(xmlStmt, "Ntry")) {
					aStmt.Entries.Add(_ReadEntry(xmlEntry));
				}
				aMessage.Statements.Add(aStmt);
			}
			return aMessage;
		}

		private static SepaStatementEntry _ReadEntry(XElement xmlEntry)
		{
			SepaStatementEntry aEntry = new SepaStatementEntry();
			string sIndicator = _Value(xmlEntry, "CdtDbtInd");
			_ReadSepaAmount(aEntry.Amount, _Child(xmlEntry, "Amt"), sIndicator);
			aEntry.ReversalIndicator = _Value(xmlEntry, "RvslInd") == "true";
			aEntry.Status = _Value(xmlEntry, "Sts") ?? _Value(xmlEntry, "Sts", "Cd");
			aEntry.BookingDate = _ReadDate(_Value(xmlEntry, "BookgDt", "Dt") ?? _Value(xmlEntry, "BookgDt", "DtTm"));
			aEntry.ValueDate = _ReadDate(_Value(xmlEntry, "ValDt", "Dt") ?? _Value(xmlEntry, "ValDt", "DtTm"));
			aEntry.AccountServicerReference = _Value(xmlEntry, "AcctSvcrRef");
			aEntry.BankTransactionCode = _Value(xmlEntry, "BkTxCd", "Prtry", "Cd");
			aEntry.AdditionalEntryInformation = _Value(xmlEntry, "AddtlNtryInf");
			List<XElement> vTxDtls = new List<XElement>();
			foreach (XElement xmlDetails in _Children(xmlEntry, "NtryDtls")) {
				aEntry.BatchPaymentInformationIdentification = aEntry.BatchPaymentInformationIdentification
																?? _Value(xmlDetails, "Btch", "PmtInfId");
				string sCount = _Value(xmlDetails, "Btch", "NbOfTxs");
				if (sCount != null) aEntry.BatchNumberOfTransactions = Int32.Parse(sCount, CultureInfo.InvariantCulture);
				vTxDtls.AddRange(_Children(xmlDetails, "TxDtls"));
			}
			foreach (XElement xmlTx in vTxDtls) {
				SepaTransactionDetails aTx = _ReadTransactionDetails(xmlTx, sIndicator);
				// a single transaction without own amount has the amount of the entry
				if (!aTx.TransactionAmount.IsSet && vTxDtls.Count == 1) {
					aTx.TransactionAmount.Amount = aEntry.Amount.Amount;
					aTx.TransactionAmount.Currency = aEntry.Amount.Currency;
				}
				aEntry.TransactionDetails.Add(aTx);
			}
			if (aEntry.TransactionDetails.Count == 0) {
				SepaTransactionDetails aTx = new SepaTransactionDetails();
				_ReadSepaAmount(aTx.TransactionAmount, _Child(xmlEntry, "Amt"), sIndicator);
				aEntry.TransactionDetails.Add(aTx);
			}
			return aEntry;
		}

		private static SepaTransactionDetails _ReadTransactionDetails(XElement xmlTx, string sEntryIndicator)
		{
			SepaTransactionDetails aTx = new SepaTransactionDetails();
			aTx.AccountServicerReference = _Value(xmlTx, "Refs", "AcctSvcrRef");
			aTx.PaymentInformationIdentification = _Value(xmlTx, "Refs", "PmtInfId");
			aTx.EndToEndId = _Value(xmlTx, "Refs", "EndToEndId");
			aTx.TransactionIdentification = _Value(xmlTx, "Refs", "TxId");
			aTx.MandateIdentification = _Value(xmlTx, "Refs", "MndtId");
			string sIndicator = _Value(xmlTx, "CdtDbtInd") ?? sEntryIndicator;
			_ReadSepaAmount(aTx.InstructedAmount, _Child(xmlTx, "AmtDtls", "InstdAmt", "Amt"), sIndicator);
			_ReadSepaAmount(aTx.TransactionAmount, _Child(xmlTx, "AmtDtls", "TxAmt", "Amt") ?? _Child(xmlTx, "Amt"), sIndicator);
			aTx.BankTransactionCode = _Value(xmlTx, "BkTxCd", "Prtry", "Cd");
			aTx.BankTransactionCodeIssuer = _Value(xmlTx, "BkTxCd", "Prtry", "Issr");
			_ReadSepaAmount(aTx.Charges.TotalChargesAndTaxAmount,
							_Child(xmlTx, "Chrgs", "TtlChrgsAndTaxAmt") ?? _Child(xmlTx, "Chrgs", "Amt"), null);
			XElement xmlParties = _Child(xmlTx, "RltdPties");
			_ReadParty(_Child(xmlParties, "Dbtr"), aTx.Debtor);
			_ReadCamtAccount(_Child(xmlParties, "DbtrAcct"), aTx.DebtorAccount);
			_ReadParty(_Child(xmlParties, "UltmtDbtr"), aTx.UltimateDebtor);
			_ReadParty(_Child(xmlParties, "Cdtr"), aTx.Creditor);
			_ReadCamtAccount(_Child(xmlParties, "CdtrAcct"), aTx.CreditorAccount);
			_ReadParty(_Child(xmlParties, "UltmtCdtr"), aTx.UltimateCreditor);
			_ReadInstitution(_Child(xmlTx, "RltdAgts", "DbtrAgt", "FinInstnId"), aTx.DebtorAgent);
			_ReadInstitution(_Child(xmlTx, "RltdAgts", "CdtrAgt", "FinInstnId"), aTx.CreditorAgent);
			aTx.PurposeCode = _Value(xmlTx, "Purp", "Cd");
			XElement xmlRmtInf = _Child(xmlTx, "RmtInf");
			if (xmlRmtInf != null) {
				List<string> vsLines = _Children(xmlRmtInf, "Ustrd").Select(xmlLine => xmlLine.Value.Trim()).ToList();
				if (vsLines.Count > 0) aTx.RemittanceInformation = String.Join(Environment.NewLine, vsLines);
				aTx.CreditorReferenceInformation = _Value(xmlRmtInf, "Strd", "CdtrRefInf", "Ref");
			}
			aTx.TransactionDateTime = _ReadDate(_Value(xmlTx, "RltdDts", "AccptncDtTm") ?? _Value(xmlTx, "RltdDts", "TxDtTm"));
			aTx.ReturnInformationReasonCode = _Value(xmlTx, "RtrInf", "Rsn", "Cd");
			aTx.AdditionalTransactionInformation = _Value(xmlTx, "AddtlTxInf");
			return aTx;
		}

		private static void _ReadCamtAccount(XElement xmlAccount, SepaAccount aAccount)
		{
			if (xmlAccount == null) return;
			aAccount.IBAN = new SepaIBAN(_Value(xmlAccount, "Id", "IBAN"));
			aAccount.OtherId = _Value(xmlAccount, "Id", "Othr", "Id");
			aAccount.OtherSchemeNameCode = _Value(xmlAccount, "Id", "Othr", "SchmeNm", "Cd");
			aAccount.TypeCode = _Value(xmlAccount, "Tp", "Cd");
			aAccount.Currency = _Value(xmlAccount, "Ccy");
			aAccount.Name = _Value(xmlAccount, "Nm");
			_ReadParty(_Child(xmlAccount, "Ownr"), aAccount.Owner);
			_ReadInstitution(_Child(xmlAccount, "Svcr", "FinInstnId"), aAccount.Servicer);
		}

		private static void _ReadParty(XElement xmlParty, SepaPartyIdentification aParty)
		{
			if (xmlParty == null) return;
			// from camt.05x.001.08 on, the party is wrapped in a Pty element
			xmlParty = _Child(xmlParty, "Pty") ?? xmlParty;
			aParty.Name = _Value(xmlParty, "Nm");
			aParty.PostalAddress.Country = _Value(xmlParty, "PstlAdr", "Ctry");
			List<string> vsLines = _Children(_Child(xmlParty, "PstlAdr"), "AdrLine").Select(xmlLine => xmlLine.Value.Trim()).ToList();
			if (vsLines.Count > 0) aParty.PostalAddress.AddressLines = vsLines.ToArray();
			aParty.CreditorSchemeIdentification = _Value(xmlParty, "Id", "PrvtId", "Othr", "Id");
		}

		private static void _ReadInstitution(XElement xmlInstitution, SepaFinancialInstitutionIdentification aAgent)
		{
			if (xmlInstitution == null) return;
			aAgent.BIC = _ReadBIC(xmlInstitution);
			aAgent.ClearingSystemMemberIdentification = _Value(xmlInstitution, "ClrSysMmbId", "MmbId");
			aAgent.ClearingSystemCode = _Value(xmlInstitution, "ClrSysMmbId", "ClrSysId", "Cd");
			aAgent.Name = _Value(xmlInstitution, "Nm");
			aAgent.OtherId = _Value(xmlInstitution, "Othr", "Id");
		}

		private static SepaBIC _ReadBIC(XElement xmlInstitution)
		{
			return new SepaBIC(_Value(xmlInstitution, "BIC") ?? _Value(xmlInstitution, "BICFI"));
		}

		private static string _ReadCreditorSchemeId(XElement xmlSchemeId)
		{
			return _Value(xmlSchemeId, "Id", "PrvtId", "Othr", "Id");
		}

		private static void _ReadSepaAmount(SepaAmount aAmount, XElement xmlAmount, string sIndicator)
		{
			if (xmlAmount == null) return;
			aAmount.Amount = _ParseDecimal(xmlAmount.Value);
			aAmount.Currency = (string)xmlAmount.Attribute("Ccy");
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
				XElement xmlDocument = fnReadRoot();
				SepaMessageInfo aInfo = SepaMessageInfo.FindOrCreate(xmlDocument.Name.NamespaceName);
				XElement xmlMessage = xmlDocument.Elements().FirstOrDefault();
				if (xmlMessage == null) {
					throw new SepaException(SepaExceptionCode.InvalidDocument, "Empty SEPA document");
				}
				SepaMessage aMessage;
				if (aInfo.MessageType == SepaMessageType.CreditTransfer || aInfo.MessageType == SepaMessageType.DirectDebit) {
					aMessage = _ReadPain(xmlMessage, aInfo);
				} else {
					aMessage = _ReadCamt(xmlMessage, aInfo);
				}
				return new SepaDocument(aInfo, aMessage);
			} catch (XmlException e) {
				throw new SepaException(SepaExceptionCode.InvalidDocument, e.Message);
			} catch (FormatException e) {
				throw new SepaException(SepaExceptionCode.InvalidDocument, e.Message);
			}
		}

		/// <summary>The element at the path of local names below the element, or null.</summary>
		private static XElement _Child(XElement xmlElement, params string[] vsPath)
		{
			foreach (string sName in vsPath) {
				if (xmlElement == null) return null;
				xmlElement = xmlElement.Elements().FirstOrDefault(c => c.Name.LocalName == sName);
			}
			return xmlElement;
		}

		private static IEnumerable<XElement> _Children(XElement xmlElement, string sName)
		{
			if (xmlElement == null) return Enumerable.Empty<XElement>();
			return xmlElement.Elements().Where(c => c.Name.LocalName == sName);
		}

		/// <summary>The trimmed text at the path, or null when missing or empty.</summary>
		private static string _Value(XElement xmlElement, params string[] vsPath)
		{
			xmlElement = _Child(xmlElement, vsPath);
			if (xmlElement == null || xmlElement.HasElements) return null;
			string s = xmlElement.Value.Trim();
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

		private XElement _CreateElement(string sName, params object[] vContent)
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
			XElement xmlElement = new XElement(m_ns + sName, vContent);
			return xmlElement.HasElements ? xmlElement : null;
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
