using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Galvira.Swift;

namespace Galvira.FinTS
{
	//  Reads DTAZV files (international remittances): the Q record of the ordering party, one
	//  T record per remittance and the Z record with the control totals, in the layout that
	//  FinDtaBuilder writes.
	public class FinDtaParser : FinDtaBase
	{
		private FinDtaParser()
			: base(0)
		{
		}

		//  Reads the remittances of a DTAZV file.
		public static FinIntRemitt[] ReadDTAZV(string sFilename)
		{
			string sData = Encoding.Latin1.GetString(File.ReadAllBytes(sFilename)).Replace("\r", "").Replace("\n", "");
			FinDtaParser aParser = new FinDtaParser();
			List<FinIntRemitt> vRemitts = new List<FinIntRemitt>();
			FinAcct aOrderingCustAcct = null;
			SwiftTextLines aOrderingCustName = null;
			int nOffset = 0;

			while (nOffset < sData.Length)
			{
				//  Each record starts with its length (4 digits) and its type.
				if (nOffset + 5 > sData.Length)
				{
					throw new FinDtaException(FinDtaExceptionCode.Truncated);
				}
				int nLength = (int)_Num(sData, nOffset, 4);
				char cType = sData[nOffset + 4];
				if (nOffset + nLength > sData.Length)
				{
					throw new FinDtaException(FinDtaExceptionCode.Truncated);
				}
				string sRecord = sData.Substring(nOffset, nLength);
				nOffset += nLength;

				switch (cType)
				{
					case 'Q':
						if (nLength != 256)
						{
							throw new FinDtaException(FinDtaExceptionCode.BadRecordLength);
						}
						aOrderingCustAcct = new FinAcct(_Alpha(sRecord, 13, 10).TrimStart('0'), _Alpha(sRecord, 5, 8));
						aOrderingCustName = _Lines(sRecord, 23, 4);
						aParser.ResetCount();
						break;

					case 'T':
						if (nLength != 768)
						{
							throw new FinDtaException(FinDtaExceptionCode.BadRecordLength);
						}
						if (aOrderingCustAcct == null)
						{
							throw new FinDtaException(FinDtaExceptionCode.WrongRecord);
						}
						FinIntRemitt aRemitt = _ReadRecordT(sRecord, aOrderingCustAcct, aOrderingCustName);
						aParser.AddCount(decimal.Floor(aRemitt.Amount.Value), 0, 0);
						vRemitts.Add(aRemitt);
						break;

					case 'Z':
						//  The control totals must match the T records read.
						if (_Num(sRecord, 5, 15) != (long)aParser.TotalValue || _Num(sRecord, 20, 15) != aParser.TotalCount)
						{
							throw new FinDtaException(FinDtaExceptionCode.BadChecksum);
						}
						return vRemitts.ToArray();

					default:
						throw new FinDtaException(FinDtaExceptionCode.WrongRecord);
				}
			}

			//  A file without Z record is incomplete.
			throw new FinDtaException(FinDtaExceptionCode.Truncated);
		}

		//  Reads a T record; the positions are those written by FinDtaBuilder.AppendRecordT.
		private static FinIntRemitt _ReadRecordT(string sRecord, FinAcct aOrderingCustAcct, SwiftTextLines aOrderingCustName)
		{
			FinIntRemitt aRemitt = new FinIntRemitt();
			FinAcct aOrderingAcct = aOrderingCustAcct.Clone();
			aOrderingAcct.Currency = _Alpha(sRecord, 13, 3);
			aRemitt.OrderingCustAcct = aOrderingAcct;
			aRemitt.OrderingCustName = aOrderingCustName;

			string sCostBankCode = _Alpha(sRecord, 32, 8).Trim('0');
			if (sCostBankCode.Length > 0)
			{
				FinAcct aCostAcct = new FinAcct(_Alpha(sRecord, 43, 10).TrimStart('0'), _Alpha(sRecord, 32, 8));
				aCostAcct.Currency = _Alpha(sRecord, 40, 3);
				aRemitt.CostBearerAcct = aCostAcct;
			}

			FinAcct aPayeeAcct = new FinAcct();
			string sBank = _Alpha(sRecord, 53, 11);
			if (sBank.StartsWith("///"))
			{
				aPayeeAcct.BankCode = sBank.Substring(3);
			}
			else if (sBank.Length > 0)
			{
				aPayeeAcct.BIC = sBank;
			}
			string sPayeeAcct = _Alpha(sRecord, 420, 35).TrimStart('/');
			if (sPayeeAcct.Length > 2 && char.IsLetter(sPayeeAcct[0]) && char.IsLetter(sPayeeAcct[1]))
			{
				aPayeeAcct.IBAN = sPayeeAcct;
			}
			else
			{
				aPayeeAcct.AcctNo = sPayeeAcct;
			}
			aRemitt.PayeeAcct = aPayeeAcct;

			aRemitt.PayeeInstCountry = _NullIfEmpty(_Alpha(sRecord, 64, 3));
			aRemitt.PayeeInstName = _Lines(sRecord, 67, 4);
			aRemitt.PayeeCountry = _NullIfEmpty(_Alpha(sRecord, 207, 3));
			aRemitt.PayeeName = _Lines(sRecord, 210, 4);
			aRemitt.Amount = new SwiftAmt(_Num(sRecord, 458, 17) / 1000m, _Alpha(sRecord, 455, 3));
			aRemitt.PaymtPurpose = _Lines(sRecord, 475, 4);
			aRemitt.InstructionCode1 = _Code(sRecord, 615);
			aRemitt.InstructionCode2 = _Code(sRecord, 617);
			aRemitt.InstructionCode3 = _Code(sRecord, 619);
			aRemitt.InstructionCode4 = _Code(sRecord, 621);
			aRemitt.InstructionAdditionalInfo = _NullIfEmpty(_Alpha(sRecord, 623, 25));
			switch (_Alpha(sRecord, 648, 2))
			{
				case "01":
					aRemitt.CostBearer = FinIntRemittCostBearer.OUR;
					break;
				case "02":
					aRemitt.CostBearer = FinIntRemittCostBearer.BEN;
					break;
				default:
					aRemitt.CostBearer = FinIntRemittCostBearer.SHA;
					break;
			}
			aRemitt.PaymtType = _Code(sRecord, 650);
			aRemitt.NameAndPhoneForInquiries = _NullIfEmpty(_Alpha(sRecord, 679, 35));
			return aRemitt;
		}

		private static string _Alpha(string sRecord, int nOffset, int nLength)
		{
			return FinConvert.FromDta(sRecord.Substring(nOffset, nLength)).Trim();
		}

		private static string _NullIfEmpty(string s)
		{
			return (s.Length == 0) ? null : s;
		}

		//  A two-digit code; "00" and blanks stand for none.
		private static string _Code(string sRecord, int nOffset)
		{
			string sCode = _Alpha(sRecord, nOffset, 2);
			return (sCode.Length == 0 || sCode == "00") ? null : sCode;
		}

		private static long _Num(string sRecord, int nOffset, int nLength)
		{
			long n;
			if (!long.TryParse(sRecord.Substring(nOffset, nLength).Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out n))
			{
				throw new FinDtaException(FinDtaExceptionCode.BadFormat);
			}
			return n;
		}

		//  Lines of 35 characters; empty lines are left out.
		private static SwiftTextLines _Lines(string sRecord, int nOffset, int nCount)
		{
			SwiftTextLines aLines = new SwiftTextLines();
			for (int i = 0; i < nCount; i++)
			{
				string sLine = _Alpha(sRecord, nOffset + 35 * i, 35);
				if (sLine.Length > 0)
				{
					aLines.AddLine(sLine);
				}
			}
			return aLines;
		}
	}
}
