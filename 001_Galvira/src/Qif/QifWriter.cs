/*
 * Writes QIF text. WriteType emits a "!Type:" header, and WriteDataItem lets the item write its
 * own fields through WriteField and then closes the record with a '^' line. Lines end in CR LF for
 * a file or a given writer. File output is encoded as code page 1252 and replaces any existing
 * file.
 */
using System;
using System.IO;
using System.Text;

namespace Galvira.Qif
{
	public sealed class QifWriter : IDisposable
	{
		public QifWriter(string sFilename)
		{
			StreamWriter aStreamWriter = new StreamWriter(sFilename, false, Encoding.GetEncoding(1252));
			m_aTextWriter = aStreamWriter;
			m_aTextWriter.NewLine = "\r\n";
			// This writer owns the stream, so Dispose closes it. A writer passed in stays open.
			m_fOwnTextWriter = true;
		}

		public QifWriter(TextWriter aTextWriter)
		{
			if (aTextWriter == null)
				throw new ArgumentNullException();

			m_aTextWriter = aTextWriter;
			m_aTextWriter.NewLine = "\r\n";
			m_fOwnTextWriter = false;
		}

		public void Dispose()
		{
			if (m_aTextWriter != null && m_fOwnTextWriter)
			{
				m_aTextWriter.Close();
				m_fOwnTextWriter = false;
			}
		}

		public void Close()
		{
			this.Dispose();
		}

		public void WriteType(QifDataType aDataType)
		{
			m_aTextWriter.WriteLine("!Type:" + _GetDataTypeString(aDataType));
		}

		internal void WriteField(char chFieldLetter, string sFieldValue)
		{
			// A null or empty value writes no line, so optional fields are left out.
			if (sFieldValue != null && sFieldValue.Length > 0)
			{
				m_aTextWriter.WriteLine(chFieldLetter.ToString() + sFieldValue);
			}
		}

		internal void WriteField(char chFieldLetter)
		{
			// Writes a line that holds only the field letter.
			m_aTextWriter.WriteLine(chFieldLetter.ToString());
		}

		public void WriteDataItem(QifDataItem aDataItem)
		{
			aDataItem.WriteFields(this);
			m_aTextWriter.WriteLine("^");
		}

		internal string FormatDate(QifDate tDate)
		{
			return tDate.ToString();
		}

		internal string FormatAmount(decimal dAmount)
		{
			// "N2" with invariant formatting turns 1234.5 into "1,234.50". QifReader.ParseAmount
			// reads that back as 1234.50, because it ignores the comma and divides by 100 for the
			// '.' three characters from the end.
			return dAmount.ToString("N2", System.Globalization.NumberFormatInfo.InvariantInfo);
		}

		/// <summary>
		/// Gives the header texts that QifReader._GetDataType recognises. A value without a case,
		/// such as Unknown, throws ArgumentOutOfRangeException.
		/// </summary>
		private static string _GetDataTypeString(QifDataType aDataType)
		{
			switch (aDataType)
			{
				case QifDataType.Bank:
					return "Bank";
				case QifDataType.Cash:
					return "Cash";
				case QifDataType.CCard:
					return "CCard";
				case QifDataType.Invst:
					return "Invst";
				case QifDataType.OthA:
					return "Oth A";
				case QifDataType.OthD:
					return "Oth D";
				case QifDataType.OthL:
					return "Oth L";
				case QifDataType.Cat:
					return "Cat";
				case QifDataType.Class:
					return "Class";
				case QifDataType.Memorized:
					return "Memorized";
			}

			throw new ArgumentOutOfRangeException();
		}


		private TextWriter m_aTextWriter;
		private bool m_fOwnTextWriter;
	}
}
