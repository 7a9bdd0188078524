using System;
using System.Collections.Generic;

namespace Galvira.Csv
{
	/// <summary>
	/// The values of one CSV line, by index or by the column name of the file's header.
	/// </summary>
	public class CsvValues
	{
		private CsvFile m_aFile;
		private List<string> m_vValues;

		/// <summary>
		/// nCount empty values for a line of aFile.
		/// </summary>
		public CsvValues(CsvFile aFile, int nCount)
		{
			m_aFile = aFile;
			m_vValues = new List<string>(nCount);
			for (int i = 0; i < nCount; i++)
				m_vValues.Add("");
		}

		public CsvFile File
		{
			get { return m_aFile; }
		}

		internal List<string> Values
		{
			get { return m_vValues; }
		}

		/// <summary>
		/// Number of values the line holds.
		/// </summary>
		public int ActualValues
		{
			get { return m_vValues.Count; }
		}

		/// <summary>
		/// True if every value is empty, as on a blank line.
		/// </summary>
		public bool IsEmpty
		{
			get { return m_vValues.TrueForAll(String.IsNullOrEmpty); }
		}

		/// <summary>
		/// The value at nIndex; null past the end of the line or for a negative index. Setting past
		/// the end adds empty values up to it.
		/// </summary>
		public string this[int nIndex]
		{
			get { return nIndex >= 0 && nIndex < m_vValues.Count ? m_vValues[nIndex] : null; }
			set
			{
				if (nIndex < 0)
					return;
				while (m_vValues.Count <= nIndex)
					m_vValues.Add("");
				m_vValues[nIndex] = value;
			}
		}

		/// <summary>
		/// The value in the header column sName; null (or nothing set) if there is no such column.
		/// </summary>
		public string this[string sName]
		{
			get { return this[m_aFile.IndexOf(sName)]; }
			set { this[m_aFile.IndexOf(sName)] = value; }
		}

		/// <summary>
		/// Index of the first value equal to sValue, -1 if there is none.
		/// </summary>
		public int FindValue(string sValue)
		{
			return m_vValues.IndexOf(sValue);
		}

		/// <summary>
		/// The line as the file writes it.
		/// </summary>
		public override string ToString()
		{
			return m_aFile.Format(this);
		}
	}
}
