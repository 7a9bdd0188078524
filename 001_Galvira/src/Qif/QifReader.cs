/*
 * Reads QIF text one record per call. Each Read skips blank lines, then consumes either a header
 * line starting with '!' or a data record that ends at a '^' line, and returns the new State. The
 * last "!Type" header sets DataType, which decides whether later records become QifTransaction or
 * QifCategory objects or are skipped. Each field of a record goes to QifDataItem.SetField, which
 * can call back into ParseDate and ParseAmount. Callers loop on Read until it returns EndOfText
 * and, after each call, read DataItem, Account or the header properties.
 */
using System;
using System.IO;
using System.Text;

namespace Galvira.Qif
{
	public sealed class QifReader : IDisposable
	{
		public QifReader(string sFilename)
		{
			// The file is decoded as code page 1252. This reader owns the stream, so Dispose
			// closes it.
			StreamReader aStreamReader = new StreamReader(sFilename, Encoding.GetEncoding(1252));
			m_aTextReader = aStreamReader;
			m_fOwnTextReader = true;
			m_nState = QifReaderState.Start;
			m_nDataType = QifDataType.Unknown;
			m_nFlags = QifReaderFlags.None;
		}

		public QifReader(TextReader aTextReader)
		{
			if (aTextReader == null)
				throw new ArgumentNullException();

			// The caller keeps ownership of aTextReader, and Dispose leaves it open.
			m_aTextReader = aTextReader;
			m_fOwnTextReader = false;
			m_nState = QifReaderState.Start;
			m_nDataType = QifDataType.Unknown;
		}

		public void Dispose()
		{
			if (m_aTextReader != null && m_fOwnTextReader)
			{
				m_aTextReader.Close();
				m_fOwnTextReader = false;
			}
		}

		public void Close()
		{
			this.Dispose();
		}

		public QifReaderState State
		{
			get { return m_nState; }
		}

		public QifDataType DataType
		{
			get { return m_nDataType; }
		}

		public QifReaderFlags Flags
		{
			get { return m_nFlags; }
			set { m_nFlags = value; }
		}

		public QifAccount Account
		{
			get { return m_aAccount; }
		}

		public string HeaderType
		{
			get { return m_sHeaderType; }
		}

		public string HeaderValue
		{
			get { return m_sHeaderValue; }
		}

		public QifDataItem DataItem
		{
			get { return m_aDataItem; }
		}

		public QifReaderState Read()
		{
			// Calling Read again after EndOfText throws, so a read loop must stop there.
			if (m_nState == QifReaderState.EndOfText)
				throw new InvalidOperationException();

			int nPeek = m_aTextReader.Peek();
			// A CR or LF at the peek position means an empty line. ReadLine consumes it, so the
			// next Peek sees the first character of the following line.
			while (nPeek == '\r' || nPeek == '\n')
			{
				m_aTextReader.ReadLine();
				++m_nLine;
				nPeek = m_aTextReader.Peek();
			}
			if (nPeek < 0)
			{
				m_nState = QifReaderState.EndOfText;
			}
			else if (nPeek == '!')
			{
				_ReadHeader();
			}
			else
			{
				_ReadDataItem();
			}

			return m_nState;
		}

		internal QifDate ParseDate(string sDate)
		{
			if (sDate == null)
				throw new ArgumentNullException();

			if (sDate.Length == 0)
				throw new ArgumentOutOfRangeException();

			return new QifDate(sDate);
		}

		internal decimal ParseAmount(string sAmount)
		{
			if (sAmount == null)
				throw new ArgumentNullException();

			if (sAmount.Length == 0)
				throw new ArgumentOutOfRangeException();

			decimal dAmount = decimal.Zero;
			int nCount = sAmount.Length;
			// Every non-digit is ignored, so "-1,234.56" collects 123456.
			for (int i = 0; i < nCount; i++)
			{
				char ch = sAmount[i];
				if (ch >= '0' && ch <= '9')
				{
					dAmount *= 10;
					dAmount += ch - '0';
				}
			}
			// The sign comes only from the first character.
			if (sAmount[0] == '-')
				dAmount = -dAmount;
			// The scale comes from the position of the separator. One at the second-to-last
			// character divides by 10 ("12,5" gives 12.5). One at the third-to-last divides by 100
			// ("-1,234.56" gives -1234.56). Anywhere else the value stays whole, so "1.234" gives
			// 1234.
			if (nCount >= 2)
			{
				char chSep = sAmount[nCount - 2];
				if (chSep == ',' || chSep == '.')
				{
					dAmount /= 10;
				}
				else if (nCount >= 3)
				{
					chSep = sAmount[nCount - 3];
					if (chSep == ',' || chSep == '.')
					{
						dAmount /= 100;
					}
				}
			}

			return dAmount;
		}

		private string _ReadLine()
		{
			string sLine;
			// Lines that are empty or hold only spaces are skipped. Null comes back only at end of
			// input, and m_nLine counts every line consumed.
			do
			{
				sLine = m_aTextReader.ReadLine();
				if (sLine == null)
					return null;
				++m_nLine;
				sLine = sLine.TrimEnd(' ');
			} while (sLine.Length <= 0);

			return sLine;
		}

		private void _ReadHeader()
		{
			string sLine = _ReadLine();
			m_sHeaderType = null;
			m_sHeaderValue = null;
			// The line is split at the first colon, so "!Type:Bank" gives type "Type" and value
			// "Bank". A line without a colon gives a null value.
			int nColon = sLine.IndexOf(':');
			if (nColon < 0)
			{
				m_sHeaderType = sLine.Substring(1);
				m_sHeaderValue = null;
			}
			else
			{
				m_sHeaderType = sLine.Substring(1, nColon - 1);
				m_sHeaderValue = sLine.Substring(nColon + 1);
			}
			switch (m_sHeaderType)
			{
				case "Type":
					m_nState = QifReaderState.Type;
					// DataType governs every record until the next Type header. An unrecognised
					// value gives Unknown, which makes the next data record throw.
					m_nDataType = _GetDataType(m_sHeaderValue);
					break;
				case "Account":
					m_nState = QifReaderState.Account;
					m_aAccount = new QifAccount();
					// The account record is read at once, so when State is Account, the Account
					// property already holds its fields.
					_ReadDataItem(m_aAccount);
					break;
				case "Option":
					m_nState = QifReaderState.Option;
					break;
				case "Clear":
					m_nState = QifReaderState.Clear;
					break;
				default:
					m_nState = QifReaderState.UnknownHeader;
					break;
			}
		}

		private void _ReadDataItem()
		{
			switch (m_nDataType)
			{
				case QifDataType.Bank:
				case QifDataType.Cash:
				case QifDataType.CCard:
				case QifDataType.OthA:
				case QifDataType.OthD:
				case QifDataType.OthL:
				case QifDataType.OthT:
					m_aDataItem = new QifTransaction();
					m_nState = QifReaderState.TransactionItem;
					break;
				case QifDataType.Cat:
					m_aDataItem = new QifCategory();
					m_nState = QifReaderState.CategoryItem;
					break;
				// A data record with no recognised Type before it sets Error and throws.
				case QifDataType.Unknown:
					m_aDataItem = null;
					m_nState = QifReaderState.Error;
					throw new QifException();
				// Records of the remaining types, such as Invst, Class and Memorized, are read
				// past up to their '^' line and give no DataItem.
				default:
					m_aDataItem = null;
					m_nState = QifReaderState.UnknownItem;
					_SkipDataItem();
					return;
			}

			_ReadDataItem(m_aDataItem);
		}

		private void _ReadDataItem(QifDataItem aDataItem)
		{
			for (; ; )
			{
				string sLine = _ReadLine();
				if (sLine == null)
				{
					m_nState = QifReaderState.EndOfText;
					break;
				}
				// A line starting with '^' ends the record and is not passed on as a field.
				if (sLine[0] == '^')
					break;

				string sFieldValue = null;
				// A line that holds only a field letter passes a null value.
				if (sLine.Length > 1)
					sFieldValue = sLine.Substring(1).Trim();

				if ((m_nFlags & QifReaderFlags.WisoMeinGeld) != 0)
				{
					// With this flag set, the placeholder texts "Keine" and "Keine Angabe" become
					// null, and QifTransaction.SetField ignores null values.
					if (sFieldValue == "Keine" || sFieldValue == "Keine Angabe")
						sFieldValue = null;
				}

				// The first character of the line is the field letter.
				aDataItem.SetField(this, sLine[0], sFieldValue);
			}
		}

		private void _SkipDataItem()
		{
			for (; ; )
			{
				string sLine = _ReadLine();
				if (sLine == null)
				{
					m_nState = QifReaderState.EndOfText;
					break;
				}
				if (sLine[0] == '^')
					break;
			}
		}

		private static QifDataType _GetDataType(string sHeaderValue)
		{
			// The match is exact and case-sensitive, and any other text gives Unknown.
			switch (sHeaderValue)
			{
				case "Bank":
					return QifDataType.Bank;
				case "Cash":
					return QifDataType.Cash;
				case "CCard":
					return QifDataType.CCard;
				case "Invst":
					return QifDataType.Invst;
				case "Oth A":
					return QifDataType.OthA;
				case "Oth D":
					return QifDataType.OthD;
				case "Oth L":
					return QifDataType.OthL;
				case "Oth T":
					return QifDataType.OthT;
				case "Cat":
					return QifDataType.Cat;
				case "Class":
					return QifDataType.Class;
				case "Memorized":
					return QifDataType.Memorized;
				default:
					return QifDataType.Unknown;
			}
		}


		private TextReader m_aTextReader;
		/// <summary>
		/// When true, Dispose closes m_aTextReader; it is true only for readers opened by the
		/// filename constructor.
		/// </summary>
		private bool m_fOwnTextReader;
		private QifReaderState m_nState;
		private QifDataType m_nDataType;
		private QifReaderFlags m_nFlags;
		private QifAccount m_aAccount;
		private string m_sHeaderType;
		private string m_sHeaderValue;
		private QifDataItem m_aDataItem;
		private int m_nLine;
	}
}
