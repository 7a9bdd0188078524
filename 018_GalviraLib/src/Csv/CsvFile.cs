using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Galvira.Csv
{
	/// <summary>
	/// Reads or writes a CSV file line by line: values split by the separator (Comma), values
	/// that hold a separator, quote or line break set in quotes, a quote inside doubled. A header
	/// line names the columns for IndexOf and the CsvValues name indexer.
	/// </summary>
	public class CsvFile
	{
		private char m_cComma;
		private char m_cQuote;
		private bool m_fAlwaysUseQuotes;
		private Encoding m_aEncoding;
		private TextReader m_aReader;
		private TextWriter m_aWriter;
		private List<string> m_vHeader = new List<string>();

		static CsvFile()
		{
			// Windows-1252, the default encoding, comes from the code page provider.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}

		/// <summary>
		/// Separator ';' and quote '"', in Windows-1252.
		/// </summary>
		public CsvFile()
			: this(';', '"')
		{
		}

		/// <summary>
		/// A quote of '\0' means values are never quoted.
		/// </summary>
		public CsvFile(char cComma, char cQuote)
		{
			m_cComma = cComma;
			m_cQuote = cQuote;
			m_aEncoding = Encoding.GetEncoding(1252);
		}

		public char Comma
		{
			get { return m_cComma; }
			set { m_cComma = value; }
		}

		/// <summary>
		/// Quote every value on writing, not only those that need it.
		/// </summary>
		public bool AlwaysUseQuotes
		{
			get { return m_fAlwaysUseQuotes; }
			set { m_fAlwaysUseQuotes = value; }
		}

		/// <summary>
		/// Encoding of the file that Create writes.
		/// </summary>
		public Encoding Encoding
		{
			get { return m_aEncoding; }
			set { m_aEncoding = value; }
		}

		/// <summary>
		/// Starts reading aStream in aEncoding; a byte order mark in the data wins.
		/// </summary>
		public void Open(Stream aStream, Encoding aEncoding)
		{
			m_aReader = new StreamReader(aStream, aEncoding, true);
		}

		/// <summary>
		/// Creates the file sFileName for writing.
		/// </summary>
		public void Create(string sFileName)
		{
			m_aWriter = new StreamWriter(sFileName, false, m_aEncoding);
		}

		public void Close()
		{
			if (m_aReader != null)
				m_aReader.Dispose();
			if (m_aWriter != null)
				m_aWriter.Dispose();
			m_aReader = null;
			m_aWriter = null;
		}

		/// <summary>
		/// Index of the header column sName, -1 if there is none.
		/// </summary>
		public int IndexOf(string sName)
		{
			return m_vHeader.IndexOf(sName);
		}

		public CsvValues CreateValues(int nCount)
		{
			return new CsvValues(this, nCount);
		}

		/// <summary>
		/// Takes aValues as the column names.
		/// </summary>
		public void SetHeader(CsvValues aValues)
		{
			m_vHeader = new List<string>(aValues.Values);
		}

		/// <summary>
		/// Reads the next line as the column names.
		/// </summary>
		public void ReadHeader()
		{
			CsvValues aValues = ReadLine();
			if (aValues != null)
				SetHeader(aValues);
		}

		public void WriteHeader(CsvValues aValues)
		{
			SetHeader(aValues);
			WriteLine(aValues);
		}

		public void WriteLine(CsvValues aValues)
		{
			m_aWriter.Write(Format(aValues));
			m_aWriter.Write("\r\n");
		}

		/// <summary>
		/// The values of the next line; null at the end of the file. A quoted value may span
		/// lines.
		/// </summary>
		public CsvValues ReadLine()
		{
			int c = m_aReader.Read();
			if (c < 0)
				return null;

			List<string> vValues = new List<string>();
			StringBuilder sb = new StringBuilder();
			bool fQuoted = false;
			while (c >= 0)
			{
				if (fQuoted)
				{
					if (c == m_cQuote)
					{
						// A doubled quote stands for one quote, a single one ends the quoted part.
						if (m_aReader.Peek() == m_cQuote)
						{
							m_aReader.Read();
							sb.Append(m_cQuote);
						}
						else
							fQuoted = false;
					}
					else
						sb.Append((char)c);
				}
				else if (c == m_cQuote && m_cQuote != '\0')
					fQuoted = true;
				else if (c == m_cComma)
				{
					vValues.Add(sb.ToString());
					sb.Clear();
				}
				else if (c == '\n')
					break;
				else if (c == '\r')
				{
					if (m_aReader.Peek() == '\n')
						m_aReader.Read();
					break;
				}
				else
					sb.Append((char)c);
				c = m_aReader.Read();
			}
			vValues.Add(sb.ToString());

			CsvValues aValues = new CsvValues(this, 0);
			aValues.Values.AddRange(vValues);
			return aValues;
		}

		/// <summary>
		/// The values as one line of this file, without the line break.
		/// </summary>
		internal string Format(CsvValues aValues)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < aValues.Values.Count; i++)
			{
				if (i > 0)
					sb.Append(m_cComma);
				string sValue = aValues.Values[i] ?? "";
				bool fQuote = m_cQuote != '\0' && (m_fAlwaysUseQuotes || sValue.IndexOf(m_cComma) >= 0
					|| sValue.IndexOf(m_cQuote) >= 0 || sValue.IndexOf('\n') >= 0 || sValue.IndexOf('\r') >= 0);
				if (fQuote)
				{
					string sQuote = m_cQuote.ToString();
					sb.Append(m_cQuote).Append(sValue.Replace(sQuote, sQuote + sQuote)).Append(m_cQuote);
				}
				else
					sb.Append(sValue);
			}
			return sb.ToString();
		}
	}
}
