using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// One FinTS segment: its data elements addressed by data element group (DEG) and group
	/// element (GD), both counted from 1. DEG 1 is the segment head (type, number, version,
	/// reference segment number).
	/// </summary>
	/// <remarks>
	/// Syntax (FinTS 3.0): '+' separates data element groups, ':' separates the elements of a
	/// group, '\'' ends the segment, '?' escapes the next character, and binary data is written
	/// as @length@ followed by the bytes.
	/// </remarks>
	public class FinSegment
	{
		public FinSegment()
		{
		}

		public FinSegment(string sType, int nVersion)
		{
			SetStringElement(1, 1, sType);
			SetIntegerElement(1, 2, 0);
			SetIntegerElement(1, 3, nVersion);
		}

		#region Segment head

		public string Type
		{
			get { return GetStringElement(1, 1); }
		}

		public int SegNo
		{
			get { return GetIntegerElement(1, 2); }
			set { SetIntegerElement(1, 2, value); }
		}

		public int Version
		{
			get { return GetIntegerElement(1, 3); }
		}

		/// <summary>
		/// Number of the request segment a response segment refers to, 0 if none.
		/// </summary>
		public int RefSegNo
		{
			get { return GetIntegerElement(1, 4); }
		}

		/// <summary>
		/// Index of the last data element group present.
		/// </summary>
		public int MaxDEG
		{
			get { return (m_vElements.Count == 0) ? 0 : m_vElements[m_vElements.Count - 1].DEG; }
		}

		/// <summary>
		/// Index of the last element present in the given group, 0 if the group is empty.
		/// </summary>
		public int MaxGD(int nDEG)
		{
			int nMaxGD = 0;
			foreach (FinDataElement aElement in m_vElements)
			{
				if (aElement.DEG == nDEG)
					nMaxGD = aElement.GD;
			}
			return nMaxGD;
		}

		public bool ElementExists(int nDEG, int nGD)
		{
			return _Find(nDEG, nGD) >= 0;
		}

		#endregion
		#region Typed element access

		public string GetStringElement(int nDEG, int nGD)
		{
			int i = _Find(nDEG, nGD);
			if (i < 0)
				return null;
			FinDataElement aElement = m_vElements[i];
			return aElement.IsBinary ? Encoding.Latin1.GetString(aElement.Binary) : aElement.Text;
		}

		/// <summary>
		/// Sets a text element; null or an empty string removes it.
		/// </summary>
		public void SetStringElement(int nDEG, int nGD, string sValue)
		{
			_Set(nDEG, nGD, string.IsNullOrEmpty(sValue) ? null : new FinDataElement(nDEG, nGD, sValue, null));
		}

		/// <summary>
		/// Returns the numeric value of an element, 0 when it is missing or not a number.
		/// </summary>
		public int GetIntegerElement(int nDEG, int nGD)
		{
			int n;
			if (!int.TryParse(GetStringElement(nDEG, nGD), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out n))
				return 0;
			return n;
		}

		public void SetIntegerElement(int nDEG, int nGD, int nValue)
		{
			SetStringElement(nDEG, nGD, nValue.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// True for "J", false for "N" or a missing element.
		/// </summary>
		public bool GetBoolElement(int nDEG, int nGD)
		{
			return GetStringElement(nDEG, nGD) == "J";
		}

		public void SetBoolElement(int nDEG, int nGD, bool fValue)
		{
			SetStringElement(nDEG, nGD, fValue ? "J" : "N");
		}

		/// <summary>
		/// Reads a value of FinTS format "wrt" (comma as decimal separator), 0 if missing.
		/// </summary>
		public decimal GetDecimalElement(int nDEG, int nGD)
		{
			return FinDataElement.ParseDecimal(GetStringElement(nDEG, nGD));
		}

		public void SetDecimalElement(int nDEG, int nGD, decimal dValue)
		{
			SetStringElement(nDEG, nGD, FinDataElement.FormatDecimal(dValue));
		}

		/// <summary>
		/// Reads a date of format YYYYMMDD; a missing or malformed date gives the null date.
		/// </summary>
		public SwiftDate GetDateElement(int nDEG, int nGD)
		{
			string s = GetStringElement(nDEG, nGD);
			int nDate;
			if (s == null || s.Length != 8 || !int.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out nDate))
				return SwiftDate.NullDate;
			try
			{
				return new SwiftDate(nDate / 10000, (nDate / 100) % 100, nDate % 100);
			}
			catch (ArgumentException)
			{
				return SwiftDate.NullDate;
			}
		}

		public void SetDateElement(int nDEG, int nGD, SwiftDate tDate)
		{
			SetStringElement(nDEG, nGD, tDate.IsNull ? null : tDate.ToString(SwiftDateFormat.YYYYMMDD));
		}

		/// <summary>
		/// Reads a time of format HHMMSS; a missing or malformed time gives the null time.
		/// </summary>
		public SwiftTime GetTimeElement(int nDEG, int nGD)
		{
			string s = GetStringElement(nDEG, nGD);
			int nTime;
			if (s == null || s.Length != 6 || !int.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out nTime))
				return SwiftTime.NullTime;
			try
			{
				return new SwiftTime(nTime / 10000, (nTime / 100) % 100, nTime % 100);
			}
			catch (ArgumentException)
			{
				return SwiftTime.NullTime;
			}
		}

		public void SetTimeElement(int nDEG, int nGD, SwiftTime tTime)
		{
			SetStringElement(nDEG, nGD, tTime.IsNull ? null : tTime.ToString(SwiftTimeFormat.HHMMSS));
		}

		/// <summary>
		/// Returns binary data, or the bytes of a text element; null when missing.
		/// </summary>
		public FinByteBuffer GetBinaryElement(int nDEG, int nGD)
		{
			int i = _Find(nDEG, nGD);
			if (i < 0)
				return null;
			FinDataElement aElement = m_vElements[i];
			return new FinByteBuffer(aElement.IsBinary ? aElement.Binary : Encoding.Latin1.GetBytes(aElement.Text));
		}

		public void SetBinaryElement(int nDEG, int nGD, byte[] vbValue)
		{
			_Set(nDEG, nGD, (vbValue == null) ? null : new FinDataElement(nDEG, nGD, null, vbValue));
		}

		public void SetBinaryElement(int nDEG, int nGD, FinByteBuffer aValue)
		{
			SetBinaryElement(nDEG, nGD, (aValue == null) ? null : aValue.ToArray());
		}

		/// <summary>
		/// Reads an amount (value at nGD, currency at nGD + 1); the null amount when missing.
		/// </summary>
		public SwiftAmt GetAmount(int nDEG, int nGD)
		{
			string sValue = GetStringElement(nDEG, nGD);
			if (sValue == null)
				return SwiftAmt.NullAmt;
			return new SwiftAmt(FinDataElement.ParseDecimal(sValue), GetStringElement(nDEG, nGD + 1));
		}

		public void SetAmount(int nDEG, int nGD, SwiftAmt aAmt)
		{
			if (aAmt == null || aAmt.IsNull)
			{
				SetStringElement(nDEG, nGD, null);
				SetStringElement(nDEG, nGD + 1, null);
				return;
			}
			SetDecimalElement(nDEG, nGD, aAmt.Value);
			SetStringElement(nDEG, nGD + 1, aAmt.Currency);
		}

		/// <summary>
		/// Reads a balance: credit/debit mark ("C" or "D") at nGD, then value, currency and
		/// date. A debit gives a negative value; null when the value is missing.
		/// </summary>
		public SwiftBalance GetBalance(int nDEG, int nGD)
		{
			string sValue = GetStringElement(nDEG, nGD + 1);
			if (sValue == null)
				return null;
			decimal dValue = FinDataElement.ParseDecimal(sValue);
			if (GetStringElement(nDEG, nGD) == "D")
				dValue = -dValue;
			return new SwiftBalance(dValue, GetStringElement(nDEG, nGD + 2), GetDateElement(nDEG, nGD + 3));
		}

		/// <summary>
		/// Reads a national account (Kontoverbindung): account number, sub-account
		/// characteristic if fWithSubAcct, country code and bank code; null without an account
		/// number.
		/// </summary>
		public FinAcct GetAccount(int nDEG, bool fWithSubAcct)
		{
			int g = 1;
			string sAcctNo = GetStringElement(nDEG, g++);
			if (sAcctNo == null)
				return null;
			FinAcct aAcct = new FinAcct();
			aAcct.AcctNo = sAcctNo;
			if (fWithSubAcct)
				aAcct.SubAcctCharacteristic = GetStringElement(nDEG, g++);
			aAcct.CountryCode = GetStringElement(nDEG, g++);
			aAcct.BankCode = GetStringElement(nDEG, g);
			return aAcct;
		}

		public void SetAccount(int nDEG, bool fWithSubAcct, FinAcct aAcct)
		{
			if (aAcct == null)
				return;
			int g = 1;
			SetStringElement(nDEG, g++, aAcct.AcctNo);
			if (fWithSubAcct)
				SetStringElement(nDEG, g++, aAcct.SubAcctCharacteristic);
			SetStringElement(nDEG, g++, aAcct.CountryCode);
			SetStringElement(nDEG, g, aAcct.BankCode);
		}

		/// <summary>
		/// Reads an international account (Kontoverbindung international): IBAN, BIC, account
		/// number, sub-account characteristic, country code and bank code from nGD on.
		/// </summary>
		public FinAcct GetIntlAccount(int nDEG, int nGD)
		{
			string sIBAN = GetStringElement(nDEG, nGD);
			string sAcctNo = GetStringElement(nDEG, nGD + 2);
			if (sIBAN == null && sAcctNo == null)
				return null;
			FinAcct aAcct = new FinAcct();
			aAcct.IBAN = sIBAN;
			aAcct.BIC = GetStringElement(nDEG, nGD + 1);
			aAcct.AcctNo = sAcctNo;
			aAcct.SubAcctCharacteristic = GetStringElement(nDEG, nGD + 3);
			aAcct.CountryCode = GetStringElement(nDEG, nGD + 4);
			aAcct.BankCode = GetStringElement(nDEG, nGD + 5);
			return aAcct;
		}

		/// <summary>
		/// Writes an international account. The national part follows IBAN and BIC only when
		/// the bank allows domestic accounts and the account has a number.
		/// </summary>
		public void SetIntlAccount(int nDEG, int nGD, FinAcct aAcct, bool fDomesticAcctAllowed)
		{
			if (aAcct == null)
				return;
			SetStringElement(nDEG, nGD, aAcct.IBAN);
			SetStringElement(nDEG, nGD + 1, aAcct.BIC);
			if (fDomesticAcctAllowed && aAcct.AcctNo != null)
			{
				SetStringElement(nDEG, nGD + 2, aAcct.AcctNo);
				SetStringElement(nDEG, nGD + 3, aAcct.SubAcctCharacteristic);
				SetStringElement(nDEG, nGD + 4, aAcct.CountryCode);
				SetStringElement(nDEG, nGD + 5, aAcct.BankCode);
			}
		}

		#endregion
		#region Generating and parsing

		/// <summary>
		/// Generates the segment bytes, including the closing apostrophe.
		/// </summary>
		public FinSegmentBuffer GenerateBytes()
		{
			MemoryStream aStream = new MemoryStream();
			int nDEG = 1;
			int nGD = 1;
			foreach (FinDataElement aElement in m_vElements)
			{
				for (; nDEG < aElement.DEG; nDEG++, nGD = 1)
					aStream.WriteByte((byte)'+');
				for (; nGD < aElement.GD; nGD++)
					aStream.WriteByte((byte)':');
				if (aElement.IsBinary)
				{
					byte[] vbLength = Encoding.ASCII.GetBytes("@" + aElement.Binary.Length.ToString(CultureInfo.InvariantCulture) + "@");
					aStream.Write(vbLength, 0, vbLength.Length);
					aStream.Write(aElement.Binary, 0, aElement.Binary.Length);
				}
				else
				{
					foreach (byte b in Encoding.Latin1.GetBytes(aElement.Text))
					{
						if (b == '?' || b == '+' || b == ':' || b == '\'' || b == '@')
							aStream.WriteByte((byte)'?');
						aStream.WriteByte(b);
					}
				}
			}
			aStream.WriteByte((byte)'\'');
			byte[] vb = aStream.ToArray();
			return new FinSegmentBuffer(vb, 0, vb.Length);
		}

		public void ParseBytes(FinSegmentBuffer aBuffer)
		{
			ParseBytes(aBuffer.Bytes, aBuffer.Offset, aBuffer.Length);
		}

		/// <summary>
		/// Replaces the contents of this segment with the one segment in the given bytes.
		/// </summary>
		public void ParseBytes(byte[] vbBytes, int nOffset, int nLength)
		{
			m_vElements.Clear();
			int nEnd = Scan(vbBytes, nOffset, nOffset + nLength, this);
			if (nEnd < 0)
				throw new FinParseException(FinParseExceptionCode.IncompleteSegment, "Incomplete segment.");
		}

		public void Write(Stream aStream)
		{
			FinSegmentBuffer aBuffer = GenerateBytes();
			aStream.Write(aBuffer.Bytes, aBuffer.Offset, aBuffer.Length);
		}

		/// <summary>
		/// Reads the next segment from a stream of segments as written by <see cref="Write"/>.
		/// </summary>
		/// <param name="aStream">The stream to read from.</param>
		/// <param name="nMaxLength">Maximum number of bytes of the segment.</param>
		/// <param name="fSkipWhiteSpace">Skips line breaks and blanks before the segment.</param>
		/// <returns>The segment, or null at the end of the stream.</returns>
		public static FinSegment Read(Stream aStream, int nMaxLength, bool fSkipWhiteSpace)
		{
			MemoryStream aBytes = new MemoryStream();
			FinSegmentScannerState nState = FinSegmentScannerState.StartElement;
			int nBinLength = 0;
			for (;;)
			{
				int b = aStream.ReadByte();
				if (b < 0)
				{
					if (aBytes.Length == 0)
						return null;
					throw new FinParseException(FinParseExceptionCode.IncompleteSegment, "Incomplete segment.");
				}
				if (aBytes.Length == 0 && fSkipWhiteSpace && (b == '\r' || b == '\n' || b == ' '))
					continue;
				if (aBytes.Length >= nMaxLength)
					throw new FinParseException(FinParseExceptionCode.TooBig, "Segment too big.");
				aBytes.WriteByte((byte)b);

				switch (nState)
				{
					case FinSegmentScannerState.Quote:
						nState = FinSegmentScannerState.Vanilla;
						break;
					case FinSegmentScannerState.BinLength:
						if (b == '@')
						{
							for (; nBinLength > 0; nBinLength--)
							{
								int c = aStream.ReadByte();
								if (c < 0)
									throw new FinParseException(FinParseExceptionCode.IncompleteSegment, "Incomplete binary data.");
								aBytes.WriteByte((byte)c);
							}
							nState = FinSegmentScannerState.AfterBinLength;
						}
						else
						{
							nBinLength = nBinLength * 10 + (b - '0');
						}
						break;
					default:
						if (b == '?')
							nState = FinSegmentScannerState.Quote;
						else if (b == '@' && nState == FinSegmentScannerState.StartElement)
						{
							nState = FinSegmentScannerState.BinLength;
							nBinLength = 0;
						}
						else if (b == '\'')
						{
							FinSegment aSegment = new FinSegment();
							byte[] vb = aBytes.ToArray();
							aSegment.ParseBytes(vb, 0, vb.Length);
							return aSegment;
						}
						else if (b == '+' || b == ':')
							nState = FinSegmentScannerState.StartElement;
						else
							nState = FinSegmentScannerState.Vanilla;
						break;
				}
			}
		}

		/// <summary>
		/// Scans one segment from nOffset on, up to nEnd. When aSegment is given, the elements
		/// found are stored in it.
		/// </summary>
		/// <returns>The index after the closing apostrophe, or -1 if the segment is incomplete.</returns>
		internal static int Scan(byte[] vb, int nOffset, int nEnd, FinSegment aSegment)
		{
			FinSegmentScannerState nState = FinSegmentScannerState.StartElement;
			int nDEG = 1;
			int nGD = 1;
			MemoryStream aText = new MemoryStream();
			byte[] vbBinary = null;

			for (int i = nOffset; i < nEnd; i++)
			{
				byte b = vb[i];
				switch (nState)
				{
					case FinSegmentScannerState.Quote:
						aText.WriteByte(b);
						nState = FinSegmentScannerState.Vanilla;
						continue;

					case FinSegmentScannerState.BinLength:
					{
						// @n@ : the digits up to the second '@' give the number of bytes that follow
						int nLength = 0;
						for (; i < nEnd && vb[i] >= '0' && vb[i] <= '9'; i++)
							nLength = nLength * 10 + (vb[i] - '0');
						if (i >= nEnd)
							return -1;
						if (vb[i] != '@')
							throw new FinParseException(FinParseExceptionCode.ScannerException, "Bad binary length.");
						if (i + 1 + nLength > nEnd)
							return -1;
						vbBinary = new byte[nLength];
						Buffer.BlockCopy(vb, i + 1, vbBinary, 0, nLength);
						i += nLength;
						nState = FinSegmentScannerState.AfterBinLength;
						continue;
					}

					case FinSegmentScannerState.StartElement:
						if (b == '@')
						{
							nState = FinSegmentScannerState.BinLength;
							continue;
						}
						nState = FinSegmentScannerState.Vanilla;
						break;
				}

				if (b == '+' || b == ':' || b == '\'')
				{
					if (aSegment != null)
						aSegment._Store(nDEG, nGD, aText, vbBinary);
					aText.SetLength(0);
					vbBinary = null;
					if (b == '\'')
						return i + 1;
					if (b == '+')
					{
						nDEG++;
						nGD = 1;
					}
					else
					{
						nGD++;
					}
					nState = FinSegmentScannerState.StartElement;
				}
				else if (nState == FinSegmentScannerState.AfterBinLength)
				{
					throw new FinParseException(FinParseExceptionCode.ScannerException, "Data after binary element.");
				}
				else if (b == '?')
				{
					nState = FinSegmentScannerState.Quote;
				}
				else
				{
					aText.WriteByte(b);
				}
			}
			return -1;
		}

		public override string ToString()
		{
			return GenerateBytes().ToString();
		}

		#endregion
		#region Implementation

		private void _Store(int nDEG, int nGD, MemoryStream aText, byte[] vbBinary)
		{
			if (vbBinary != null)
				_Set(nDEG, nGD, new FinDataElement(nDEG, nGD, null, vbBinary));
			else if (aText.Length > 0)
				_Set(nDEG, nGD, new FinDataElement(nDEG, nGD, Encoding.Latin1.GetString(aText.GetBuffer(), 0, (int)aText.Length), null));
		}

		private int _Find(int nDEG, int nGD)
		{
			return m_vElements.BinarySearch(new FinDataElement(nDEG, nGD, null, null), FinPositionComparer.Singleton);
		}

		private void _Set(int nDEG, int nGD, FinDataElement aElement)
		{
			int i = _Find(nDEG, nGD);
			if (aElement == null)
			{
				if (i >= 0)
					m_vElements.RemoveAt(i);
			}
			else if (i >= 0)
			{
				m_vElements[i] = aElement;
			}
			else
			{
				m_vElements.Insert(~i, aElement);
			}
		}

		/// <summary>
		/// The elements present, sorted by position.
		/// </summary>
		private List<FinDataElement> m_vElements = new List<FinDataElement>();

		#endregion
	}
}
