using System;
using System.Globalization;
using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// One data element of a FinTS segment: its position (DEG, GD) and its value, either text
	/// or binary data. Without a position it serves as a TAN order visualisation parameter.
	/// </summary>
	public sealed class FinDataElement
	{
		/// <summary>
		/// Creates a text data element without a position.
		/// </summary>
		public FinDataElement(string sValue)
		{
			m_sText = sValue;
		}

		/// <summary>
		/// Creates a value data element (FinTS format "wrt", comma as decimal separator).
		/// </summary>
		public FinDataElement(decimal dValue)
		{
			m_sText = FormatDecimal(dValue);
		}

		/// <summary>
		/// Creates a date data element (FinTS format "dat", YYYYMMDD). A null date stays empty.
		/// </summary>
		public FinDataElement(SwiftDate tDate)
		{
			m_sText = tDate.IsNull ? null : tDate.ToString(SwiftDateFormat.YYYYMMDD);
		}

		internal FinDataElement(int nDEG, int nGD, string sText, byte[] vbBinary)
		{
			m_nDEG = nDEG;
			m_nGD = nGD;
			m_sText = sText;
			m_vbBinary = vbBinary;
		}

		/// <summary>
		/// Index of the data element group, 1 being the segment head.
		/// </summary>
		public int DEG
		{
			get { return m_nDEG; }
		}

		/// <summary>
		/// Index of the element inside its group, starting at 1.
		/// </summary>
		public int GD
		{
			get { return m_nGD; }
		}

		internal string Text
		{
			get { return m_sText; }
		}

		internal byte[] Binary
		{
			get { return m_vbBinary; }
		}

		internal bool IsBinary
		{
			get { return m_vbBinary != null; }
		}

		internal bool IsEmpty
		{
			get { return m_vbBinary == null && string.IsNullOrEmpty(m_sText); }
		}

		/// <summary>
		/// Formats a value as FinTS "wrt": no thousands separator, a comma always present, so 12.5
		/// gives "12,5" and 100 gives "100,".
		/// </summary>
		internal static string FormatDecimal(decimal dValue)
		{
			string s = dValue.ToString("0.##########", CultureInfo.InvariantCulture).Replace('.', ',');
			if (s.IndexOf(',') < 0)
				s += ",";
			return s;
		}

		internal static decimal ParseDecimal(string s)
		{
			decimal dValue;
			if (s == null || !decimal.TryParse(s.Replace(',', '.'), NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign,
				CultureInfo.InvariantCulture, out dValue))
				return 0;
			return dValue;
		}

		private int m_nDEG;
		private int m_nGD;
		private string m_sText;
		private byte[] m_vbBinary;
	}
}
