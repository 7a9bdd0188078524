using System;
using System.IO;
using System.Text;

using Galvira.Swift;

namespace Galvira.FinTS
{
	//  Represents a DTAUS or DTAZV file.
	public class FinDtaBuilder : FinDtaBase
	{
		//  Constructs an empty FinDtaBuilder.
		public FinDtaBuilder(int nCapacity, int nHandbookVersion, bool fWithUmlaut)
			: base(nHandbookVersion)
		{
			if (nCapacity < 0)
			{
				throw new ArgumentOutOfRangeException();
			}

			// The capacity is only a starting size; the builder grows past it as records are
			// appended.
			m_sbDta = new StringBuilder(nCapacity);
			m_fWithUmlaut = fWithUmlaut;
		}

		//  Appends an A record.
		public void AppendRecordA(FinAcct aOrderingCustAcct,
			FinDtaBase.DtausType nDtausType, DateTime tBuildDate,
			string sReferenceNo, DateTime tScheduleDate)
		{
			if (aOrderingCustAcct == null)
			{
				throw new ArgumentNullException();
			}

			//  Check the reference number.
			if (sReferenceNo != null && sReferenceNo.Length > 10)
			{
				throw new ArgumentException("ReferenceNo");
			}

			//  Initiator name.
			string sInitiator = InitiatorName;

			// The initiator falls back first to the account holder and then to UNKNOWN, so the
			// 27-character name field is never blank.
			if (sInitiator == null || sInitiator == "")
			{
				sInitiator = aOrderingCustAcct.HolderName;
			}

			if (sInitiator == null || sInitiator == "")
			{
				sInitiator = UNKNOWN;
			}

			//  Transaction code.
			string sTransBranch = null;

			switch (nDtausType)
			{
				case FinDtaBase.DtausType.CustomerCredit:
					sTransBranch = "GK";
					break;

				case FinDtaBase.DtausType.CustomerDebit:
					sTransBranch = "LK";
					break;

				case FinDtaBase.DtausType.BankCredit:
					sTransBranch = "GB";
					break;

				case FinDtaBase.DtausType.BankDebit:
					sTransBranch = "LB";
					break;

				default:
					throw new ArgumentException("DtausType");
			}

			//  Append the records.
			_AppendAlpha("0128A"); // Feldabtrennsatz.
			_AppendAlpha(sTransBranch); // Transaktionsschlüssel.
			_AppendNum(aOrderingCustAcct.BankCode, 8); // Bankleitzahl des Auftraggebers.
			// Null fills the whole field with zeros, because _AppendNum pads on the left with '0'.
			_AppendNum((string)null, 8); // Bankleitzahl des Empfängers.
			_AppendAlpha(sInitiator, 27); // Name des Absenders (Auftraggeber).
			_AppendDate(tBuildDate, FinDtaBase.DateFormat.DDMMYY); // Erstellungsdatum.
			_AppendAlpha((string)null, 4); // Manuelle rückgabe der Auftragsnummer (ausgefüllt vom KI).
			_AppendNum(aOrderingCustAcct.AcctNo, 10); // Kontonummer des Auftraggebers.
			_AppendNum(sReferenceNo, 10); // ReferenzNr. des Auftraggebers.
			_AppendAlpha((string)null, 15); // frei.
			// A schedule date on or before the build date leaves the execution date as eight
			// spaces.
			if (tScheduleDate > tBuildDate) // Ausführungsdatum.
			{
				_AppendDate(tScheduleDate, FinDtaBase.DateFormat.DDMMYYYY);
			}
			else
			{
				_AppendAlpha((string)null, 8);
			}
			_AppendAlpha((string)null, 24); // frei.
			_AppendChar('1'); // Währungskennzeichen.

			//  Reset the counters.
			ResetCount();
		}

		//  Appends a C data record.
		public void AppendRecordC(FinRemitt aRemitt, string sCustNumber)
		{
			if (aRemitt == null)
			{
				throw new ArgumentNullException();
			}

			//  Check the customer number.
			if (sCustNumber != null && sCustNumber.Length > 13)
			{
				throw new ArgumentException("CustNumber");
			}

			//  Get the account numbers.
			long nAcctNo = Int64.Parse(aRemitt.PayeePayerAcct.AcctNo);
			long nBankCode = Int64.Parse(aRemitt.PayeePayerAcct.BankCode);

			//  Get the amount.
			decimal dValue = aRemitt.Amount.Value;
			// The amount is in cents, for example 12.34 becomes 1234; it is truncated later by the
			// int cast.
			decimal dAmount = dValue * (decimal)100;

			string sHolderName = aRemitt.OrderingCustAcct.HolderName;

			if (sHolderName == null || sHolderName == "")
			{
				sHolderName = UNKNOWN;
			}

			//  Get the payment purpose.
			string[] vPurpose = aRemitt.PaymtPurpose;
			int nPurposeIndex = 0;
			int nPurposeLength = vPurpose == null ? 0 : vPurpose.Length;

			//  Calculate the extended length.
			int nExtLength = 0;

			// Each extension adds one 29-character part: "01" or "02" followed by 27 characters.
			// The second name takes one, and each purpose line after the first takes one more.
			if (aRemitt.PayeePayerName2 != null &&
				aRemitt.PayeePayerName2 != "")
			{
				nExtLength++;
			}

			if (nPurposeLength > 1)
			{
				nExtLength += (nPurposeLength - 1);
			}

			//  Record length.
			_AppendNum(187 + (29 * nExtLength), 4);

			//  Record type.
			_AppendChar('C');

			//  Ordering party bank code.
			_AppendNum(aRemitt.OrderingCustAcct.BankCode, 8);

			//  Payee, payer bank code.
			_AppendNum(aRemitt.PayeePayerAcct.BankCode, 8);

			//  Payee, payer account number.
			_AppendNum(aRemitt.PayeePayerAcct.AcctNo, 10);

			//  Internal customer number.
			if (sCustNumber != null)
			{
				_AppendNum(sCustNumber, 13);
			}
			else
			{
				_AppendChar('0');
				_AppendNum(aRemitt.DtausCustNumber, 11);
				_AppendChar('0');
			}

			//  Text key.
			_AppendNum(aRemitt.TextKey, 2);

			//  Text key extension.
			_AppendNum(aRemitt.TextKeyExt, 3);

			//  Not taken.
			_AppendAlpha((string)null, 1);

			//  No longer taken care of.
			_AppendNum((string)null, 11);

			//  Ordering party bank code.
			_AppendNum(aRemitt.OrderingCustAcct.BankCode, 8);

			//  Ordering party account number.
			_AppendNum(aRemitt.OrderingCustAcct.AcctNo, 10);

			//  Amount.
			_AppendNum((int)dAmount, 11);

			//  Addition.
			_AppendAlpha((string)null, 3);

			//  Payee, payer's name 1.
			_AppendAlpha(aRemitt.PayeePayerName1, 27);

			//  Addition.
			_AppendAlpha((string)null, 8);

			//  Ordering Party's name.
			_AppendAlpha(sHolderName, 27);

			//  Payment Purpose 1.
			if (nPurposeIndex < nPurposeLength)
			{
				_AppendAlpha(vPurpose[nPurposeIndex++], 27);
			}
			else
			{
				_AppendAlpha((string)null, 27);
			}

			//  Record compilation flag: 1.
			_AppendChar('1');

			//  Addition.
			_AppendAlpha((string)null, 2);

			//  Extended indicator.
			_AppendNum(nExtLength, 2);

			//  First additional record limiter: 01.
			if (aRemitt.PayeePayerName2 != null &&
				aRemitt.PayeePayerName2 != "")
			{
				_AppendAlpha("01");

				//  Payee, payer's name 2.
				_AppendAlpha(aRemitt.PayeePayerName2, 27);
			}

			//  Create 29-byte blocks for the payment purpose extension.
			while (nPurposeIndex < nPurposeLength)
			{
				//  Get the space left in the current block.
				int nSpace = 128 - (m_sbDta.Length & 127);

				// An extension part never crosses a 128-character block boundary; if fewer than 29
				// characters are left, the rest of the block is filled with spaces.
				if (nSpace < 29)
				{
					//  Complete the current block.
					_AppendAlpha((string)null, nSpace);
				}

				//  Next additional record limiter: 02
				_AppendAlpha("02");

				//  Payment Purpose 2-14.
				_AppendAlpha(vPurpose[nPurposeIndex++], 27);
			}

			// The record is padded to the next multiple of 128. If the length is already a
			// multiple, the count is 128, so a full block of spaces is added.
			_AppendAlpha((string)null, 128 - (m_sbDta.Length & 127));

			//  Update the counters.
			AddCount(dValue, nAcctNo, nBankCode);
		}

		//  Appends an E record.
		public void AppendRecordE()
		{
			//  Trailer record.
			_AppendAlpha("0128E");

			//  Addition.
			_AppendAlpha((string)null, 5);

			//  Number of data records.
			_AppendNum(TotalCount, 7);

			//  Addition.
			_AppendNum((string)null, 13);

			//  Checksum on account numbers.
			_AppendNum(AcctNoSum, 17);

			//  Checksum on bank codes.
			_AppendNum(BankCodeSum, 17);

			//  Total amount.
			_AppendNum((long)(TotalValue * 100), 13);

			//  Addition.
			_AppendAlpha((string)null, 51);
		}

		//  Appends a Q record.
		public void AppendRecordQ(FinAcct aOrderingCustAcct,
			SwiftTextLines aOrderingCustName, DateTime tBuildDate,
			int nDailySeqNo, DateTime tScheduleDate)
		{
			if (aOrderingCustAcct == null || aOrderingCustName == null)
			{
				throw new ArgumentNullException();
			}

			//  Daily sequence number in tBuildDate.
			if (nDailySeqNo < 0 || nDailySeqNo > 99)
			{
				throw new ArgumentOutOfRangeException();
			}

			//  Check the ordering party.
			if (
				aOrderingCustName.Count == 0
				||
				aOrderingCustAcct.BankCode == null ||
				aOrderingCustAcct.BankCode == ""
				||
				aOrderingCustAcct.AcctNo == null ||
				aOrderingCustAcct.AcctNo == ""
				)
			{
				throw new ArgumentException();
			}

			//  Append the record.
			_AppendAlpha("0256Q"); // Header record; 256 bytes.
			_AppendNum(aOrderingCustAcct.BankCode, 8); // Instructing
													   // proceeding
													   // party's
													   // bank code.
			_AppendNum(aOrderingCustAcct.AcctNo, 10); // Instructing
													  // proceeding
													  // party's
													  // account
													  // number.
			_AppendAlpha(aOrderingCustName[0], 35); // Instructing
													// proceeding
													// party's line 1.
			_AppendAlpha(aOrderingCustName[1], 35); // Instructing
													// proceeding
													// party's line 2.
			_AppendAlpha(aOrderingCustName[2], 35); // Instructing
													// proceeding
													// party's line 3.
			_AppendAlpha(aOrderingCustName[3], 35); // Instructing
													// proceeding
													// party's line 4.
			_AppendDate(tBuildDate, FinDtaBase.DateFormat.YYMMDD); // Document
																   // complete.
			_AppendNum(nDailySeqNo, 2); // Daily sequence number in the
										// document complete.
			_AppendDate(tScheduleDate, FinDtaBase.DateFormat.YYMMDD); // Transaction
																	  // date.
			_AppendAlpha("N"); // Recording information; always N.
			_AppendNum((string)null, 2); // Orderer key; empty.
			_AppendNum((string)null, 8); // BIC of customer; empty.
			_AppendAlpha((string)null, 68); // filler; empty.

			//  Reset the counters.
			ResetCount();
		}

		//  Appends a T data record.
		public void AppendRecordT(FinIntRemitt aRemitt,
			DateTime tScheduleDate)
		{
			if (aRemitt == null)
			{
				throw new ArgumentNullException();
			}

			if (!aRemitt.IsValid)
			{
				throw new ArgumentException();
			}

			//  Get the amount.
			decimal dTotAmount = aRemitt.Amount.Value;
			// T amounts are written with three decimal places, for example 12.345 becomes 12345.
			long nAmount = (long)(dTotAmount * 1000);

			//  Append the record.
			_AppendAlpha("0768T");
			_AppendNum(aRemitt.OrderingCustAcct.BankCode, 8);

			// Only a null currency falls back to "EUR". Any other value is padded or cut to three
			// characters.
			if (aRemitt.OrderingCustAcct.Currency == null)
			{
				_AppendAlpha("EUR");
			}
			else
			{
				_AppendAlpha(aRemitt.OrderingCustAcct.Currency, 3);
			}

			_AppendNum(aRemitt.OrderingCustAcct.AcctNo, 10);
			_AppendDate(tScheduleDate, FinDtaBase.DateFormat.YYMMDD);

			if (aRemitt.CostBearerAcct != null)
			{
				_AppendNum(aRemitt.CostBearerAcct.BankCode, 8);
				_AppendAlpha(aRemitt.CostBearerAcct.Currency, 3);
				_AppendNum(aRemitt.CostBearerAcct.AcctNo, 10);
			}
			else
			{
				_AppendNum((string)null, 8);
				_AppendAlpha((string)null, 3);
				_AppendNum((string)null, 10);
			}

			if (aRemitt.PayeeAcct.BIC != null)
			{
				_AppendAlpha(aRemitt.PayeeAcct.BIC, 11);
			}
			else
			{
				string sBankCode = aRemitt.PayeeAcct.BankCode;

				// A German eight-digit bank code with no BIC is written with a "///" prefix inside
				// the 11-character field.
				if (aRemitt.PayeeInstCountry == "DE" && sBankCode != null &&
					FinUtil.IsDigits(sBankCode) && sBankCode.Length == 8)
				{
					sBankCode = "///" + sBankCode;
				}

				// For the US, a bank name line starting with "//FW" blanks the bank code field.
				if (aRemitt.PayeeInstCountry == "US" &&
					aRemitt.PayeeInstName.ToString().StartsWith("//FW"))
				{
					sBankCode = null;
				}

				_AppendAlpha(sBankCode, 11);
			}
			_AppendAlpha(aRemitt.PayeeInstCountry, 3);

			if (aRemitt.PayeeInstName.Count > 0)
			{
				_AppendAlpha(aRemitt.PayeeInstName[0], 35);
				_AppendAlpha(aRemitt.PayeeInstName[1], 35);
				_AppendAlpha(aRemitt.PayeeInstName[2], 35);
				_AppendAlpha(aRemitt.PayeeInstName[3], 35);
			}
			else
			{
				// With no bank name lines, the first line is UNKNOWN and the other three lines
				// (105 characters) are blank.
				_AppendAlpha(UNKNOWN, 35);
				_AppendAlpha((string)null, 105);
			}
			_AppendAlpha(aRemitt.PayeeCountry, 3);
			_AppendAlpha(aRemitt.PayeeName[0], 35);
			_AppendAlpha(aRemitt.PayeeName[1], 35);
			_AppendAlpha(aRemitt.PayeeName[2], 35);
			_AppendAlpha(aRemitt.PayeeName[3], 35);
			_AppendAlpha((string)null, 70);

			if (aRemitt.PayeeAcct.IBAN != null)
			{
				_AppendAlpha("/" + aRemitt.PayeeAcct.IBAN, 35);
			}
			else
			{
				_AppendAlpha("/" + aRemitt.PayeeAcct.AcctNo, 35);
			}

			_AppendAlpha(aRemitt.Amount.Currency);
			_AppendNum(nAmount, 17);

			_AppendAlpha(aRemitt.PaymtPurpose[0], 35);
			_AppendAlpha(aRemitt.PaymtPurpose[1], 35);
			_AppendAlpha(aRemitt.PaymtPurpose[2], 35);
			_AppendAlpha(aRemitt.PaymtPurpose[3], 35);

			_AppendNum(aRemitt.InstructionCode1, 2);
			_AppendNum(aRemitt.InstructionCode2, 2);
			_AppendNum(aRemitt.InstructionCode3, 2);
			_AppendNum(aRemitt.InstructionCode4, 2);
			_AppendAlpha(aRemitt.InstructionAdditionalInfo, 25);

			switch (aRemitt.CostBearer)
			{
				case FinIntRemittCostBearer.OUR:
					_AppendAlpha("01");
					break;

				case FinIntRemittCostBearer.BEN:
					_AppendAlpha("02");
					break;

				case FinIntRemittCostBearer.SHA:
				default:
					_AppendAlpha("00");
					break;
			}

			_AppendNum(aRemitt.PaymtType, 2);

			_AppendAlpha((string)null, 27);
			_AppendAlpha(aRemitt.NameAndPhoneForInquiries, 35);
			_AppendNum((string)null, 1);
			_AppendAlpha((string)null, 51);
			_AppendAlpha("00");

			//  Update the counters.
			AddCount(decimal.Floor(dTotAmount), 0, 0);
		}

		//  Appends a Z record.
		public void AppendRecordZ()
		{
			//  Post-amount value record.
			_AppendAlpha("0256Z");

			//  Total control values.
			_AppendNum((long)TotalValue, 15);

			//  Data set number per Z value.
			_AppendNum(TotalCount, 15);

			//  Empty space.
			_AppendAlpha((string)null, 221);
		}

		//  Generates a DTAUS file from a FinRemitt.
		public static FinDtaBuilder GenerateDTAUS(FinRemitt aRemitt,
			FinDtaBase.DtausType nDtausType)
		{
			if (aRemitt == null)
			{
				throw new ArgumentNullException();
			}

			FinDtaBuilder aDta = new FinDtaBuilder(768, 2002, true);
			DateTime tToday = DateTime.Today;
			// With no scheduled date, today is passed, which is not later than the build date, so
			// the execution date stays blank.
			DateTime tReference = aRemitt.ScheduledDate.IsNull ? tToday :
				aRemitt.ScheduledDate.ToDateTime();

			aDta.AppendRecordA(aRemitt.OrderingCustAcct, nDtausType,
				tToday, aRemitt.DtausReferenceNumber, tReference);
			aDta.AppendRecordC(aRemitt, null);
			aDta.AppendRecordE();

			return aDta;
		}

		//  Generates a DTAUS file from an array of FinRemitt objects.
		public static FinDtaBuilder GenerateDTAUS(FinRemitt[] vRemitts,
			FinDtaBase.DtausType nDtausType, DateTime tScheduleDate)
		{
			if (vRemitts == null)
			{
				throw new ArgumentNullException();
			}

			int nLength = vRemitts.Length;

			if (nLength == 0)
			{
				throw new ArgumentException();
			}

			FinDtaBuilder aDta = new FinDtaBuilder(768, 2002, true);
			DateTime tToday = DateTime.Today;

			//  Get the first remittance.
			FinRemitt aRemitt = vRemitts[0];

			// The header takes the ordering account and reference number of the first remittance
			// only. The ordering data of the other remittances is not checked against it.
			aDta.AppendRecordA(aRemitt.OrderingCustAcct, nDtausType, tToday,
				aRemitt.DtausReferenceNumber, tScheduleDate);

			for (int i = 0; i != nLength; i++)
			{
				aDta.AppendRecordC(vRemitts[i], null);
			}

			aDta.AppendRecordE();

			return aDta;
		}

		//  Writes a DTAUS file from an array of FinRemitt objects.
		public static void WriteDTAUS(string sFileName,
			FinRemitt[] vRemitts, FinDtaBase.DtausType nDtausType,
			DateTime tScheduleDate)
		{
			if (sFileName == null)
			{
				throw new ArgumentNullException();
			}

			if (sFileName == "")
			{
				throw new ArgumentException();
			}

			//  Generate a DTAUS file.
			FinDtaBuilder aDta = GenerateDTAUS(vRemitts,
				nDtausType, tScheduleDate);

			//  Create the file.
			byte[] vBytes = aDta.ToBytes();

			using (FileStream aFile = File.Create(sFileName))
			{
				// The file is written as ASCII bytes; File.Create overwrites an existing file.
				aFile.Write(vBytes, 0, vBytes.Length);
			}
		}

		//  Generates a DTAZV file from a FinIntRemitt.
		public static FinDtaBuilder GenerateDTAZV(FinIntRemitt aRemitt,
			int nHandbookVersion)
		{
			return GenerateDTAZV(aRemitt, DateTime.Today, nHandbookVersion);
		}

		public static FinDtaBuilder GenerateDTAZV(FinIntRemitt aRemitt,
			DateTime tScheduleDate, int nHandbookVersion)
		{
			if (aRemitt == null)
			{
				throw new ArgumentNullException();
			}

			return GenerateDTAZV(new FinIntRemitt[] { aRemitt },
				tScheduleDate, nHandbookVersion);
		}

		//  Generates a DTAZV file from an array of FinIntRemitt objects.
		public static FinDtaBuilder GenerateDTAZV(FinIntRemitt[] vRemitts,
			DateTime tScheduleDate, int nHandbookVersion)
		{
			if (vRemitts == null)
			{
				throw new ArgumentNullException();
			}

			int nLength = vRemitts.Length;

			if (nLength == 0)
			{
				throw new ArgumentException();
			}

			//  Header record size + data record sizes + Z record size.
			FinDtaBuilder aDta = new FinDtaBuilder(256 + 768 * nLength + 256,
				nHandbookVersion, false);
			DateTime tToday = DateTime.Today;

			for (int i = 0; i != nLength; i++)
			{
				FinIntRemitt aRemitt = vRemitts[i];

				if (aRemitt == null)
				{
					throw new ArgumentException();
				}

				// The Q header uses the first remittance's ordering party, a sequence number of 1,
				// and today as both dates; tScheduleDate goes only into the T records.
				if (i == 0)
				{
					aDta.AppendRecordQ(aRemitt.OrderingCustAcct,
						aRemitt.OrderingCustName, tToday, 1, tToday);
				}

				aDta.AppendRecordT(aRemitt, tScheduleDate);
			}

			aDta.AppendRecordZ();

			return aDta;
		}

		//  Returns the number of bytes in this FinDtaBuilder.
		public int Size
		{
			get { return m_sbDta.Length; }
		}

		//  Converts the built data into an array of bytes.
		public byte[] ToBytes()
		{
			// ASCII encoding replaces any character above 127 with '?'. The umlaut option of the
			// DTAUS builders therefore only helps if ToDta maps umlauts to ASCII.
			return Encoding.ASCII.GetBytes(m_sbDta.ToString());
		}

		//  Converts the built data into a string.
		public override string ToString()
		{
			return m_sbDta.ToString();
		}

		private void _AppendChar(char ch)
		{
			m_sbDta.Append(ch);
		}

		private void _AppendAlpha(string sAlpha)
		{
			if (sAlpha == null)
			{
				throw new ArgumentNullException();
			}

			// This overload has no width, so the text keeps its converted length; callers pass
			// fixed-length literals.
			m_sbDta.Append(FinConvert.ToDta(sAlpha, m_fWithUmlaut));
		}

		private void _AppendAlpha(string sAlpha, int nWidth)
		{
			if (nWidth <= 0)
			{
				throw new ArgumentOutOfRangeException();
			}

			if (sAlpha == null)
			{
				sAlpha = "";
			}

			sAlpha = FinConvert.ToDta(sAlpha, m_fWithUmlaut);

			// Text longer than the field is cut on the right, and shorter text is padded with
			// spaces on the right.
			if (sAlpha.Length >= nWidth)
			{
				m_sbDta.Append(sAlpha.Substring(0, nWidth));
			}
			else
			{
				m_sbDta.Append(sAlpha);
				m_sbDta.Append(' ', nWidth - sAlpha.Length);
			}
		}

		private void _AppendNum(string sNum, int nWidth)
		{
			if (nWidth <= 0)
			{
				throw new ArgumentOutOfRangeException();
			}

			if (sNum == null)
			{
				sNum = "";
			}

			// Numbers longer than the field keep their rightmost digits, for example "123456" in
			// width 4 gives "3456". Shorter numbers are padded with zeros on the left.
			if (sNum.Length >= nWidth)
			{
				m_sbDta.Append(sNum.Substring(sNum.Length - nWidth, nWidth));
			}
			else
			{
				m_sbDta.Append('0', nWidth - sNum.Length);
				m_sbDta.Append(sNum);
			}
		}

		private void _AppendNum(int nNum, int nWidth)
		{
			if (nNum < 0 || nWidth <= 0)
			{
				throw new ArgumentOutOfRangeException();
			}

			_AppendNum(nNum.ToString(), nWidth);
		}

		private void _AppendNum(long nNum, int nWidth)
		{
			if (nNum < 0 || nWidth <= 0)
			{
				throw new ArgumentOutOfRangeException();
			}

			_AppendNum(nNum.ToString(), nWidth);
		}

		private void _AppendDate(DateTime tDate, FinDtaBase.DateFormat nFormat)
		{
			// The year is split into century and year, for example 2024 gives 20 and 24. The other
			// fields are always written as two digits.
			int nCentury = tDate.Year / 100;
			int nYear = tDate.Year % 100;
			int nMonth = tDate.Month;
			int nDay = tDate.Day;

			switch (nFormat)
			{
				case FinDtaBase.DateFormat.YYMMDD:
					m_sbDta.Append((char)(nYear / 10 + '0'));
					m_sbDta.Append((char)(nYear % 10 + '0'));

					m_sbDta.Append((char)(nMonth / 10 + '0'));
					m_sbDta.Append((char)(nMonth % 10 + '0'));

					m_sbDta.Append((char)(nDay / 10 + '0'));
					m_sbDta.Append((char)(nDay % 10 + '0'));
					break;

				case FinDtaBase.DateFormat.DDMMYYYY:
				case FinDtaBase.DateFormat.DDMMYY:
					m_sbDta.Append((char)(nDay / 10 + '0'));
					m_sbDta.Append((char)(nDay % 10 + '0'));

					m_sbDta.Append((char)(nMonth / 10 + '0'));
					m_sbDta.Append((char)(nMonth % 10 + '0'));

					if (nFormat == FinDtaBase.DateFormat.DDMMYYYY)
					{
						m_sbDta.Append((char)(nCentury / 10 + '0'));
						m_sbDta.Append((char)(nCentury % 10 + '0'));
					}

					m_sbDta.Append((char)(nYear / 10 + '0'));
					m_sbDta.Append((char)(nYear % 10 + '0'));
					break;

				default:
					throw new ArgumentException();
			}
		}

		private StringBuilder m_sbDta;
		private bool m_fWithUmlaut;
		private const string UNKNOWN = "UNBEKANNT";
	}
}
