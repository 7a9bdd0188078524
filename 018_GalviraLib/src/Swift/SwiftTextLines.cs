using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Galvira.Swift
{
	/// <summary>
	/// Free text held as lines, as in the purpose, name and address fields of SWIFT and FinTS
	/// messages (lines of 27, 35 or 65 characters).
	/// </summary>
	public class SwiftTextLines : IEnumerable<string>
	{
	// construction ----------------------------------------------------

		public SwiftTextLines()
		{
		}

		/// <summary>One line for each line of the text.</summary>
		public SwiftTextLines(string sText)
			: this(sText, null)
		{
		}

		/// <summary>One line for each line of the text, or the whole text as one line.</summary>
		public SwiftTextLines(string sText, bool fMultiLine)
		{
			if (fMultiLine) {
				_AddSplit(sText, null, int.MaxValue, true);
			} else if (!String.IsNullOrEmpty(sText)) {
				m_vLines.Add(sText);
			}
		}

		public SwiftTextLines(string[] vsLines)
		{
			if (vsLines != null) {
				m_vLines.AddRange(vsLines);
			}
		}

		/// <summary>One line for each part of the text between separators (null: line breaks).</summary>
		public SwiftTextLines(string sText, string sSeparator)
		{
			_AddSplit(sText, sSeparator, int.MaxValue, true);
		}

		/// <summary>
		/// Splits the text at the separators (null: line breaks) and then into lines of at most
		/// nMaxChars characters, wrapped at blanks when fWordWrap is set, else cut.
		/// </summary>
		public SwiftTextLines(string sText, string sSeparator, int nMaxChars, bool fWordWrap)
		{
			_AddSplit(sText, sSeparator, nMaxChars, fWordWrap);
		}

		/// <summary>One line for each line of the text.</summary>
		public static implicit operator SwiftTextLines(string sText)
		{
			return new SwiftTextLines(sText);
		}

	// properties ------------------------------------------------------

		public int Count
		{
			get { return m_vLines.Count; }
		}

		/// <summary>A line past the last one is null (fixed-layout writers read a set number of lines).</summary>
		public string this[int nIndex]
		{
			get { return nIndex < m_vLines.Count ? m_vLines[nIndex] : null; }
			set { m_vLines[nIndex] = value; }
		}

		/// <summary>Length of the longest line.</summary>
		public int MaxChars
		{
			get {
				int nMax = 0;
				foreach (string sLine in m_vLines) {
					if (sLine != null && sLine.Length > nMax) nMax = sLine.Length;
				}
				return nMax;
			}
		}

		public bool IsEmpty()
		{
			foreach (string sLine in m_vLines) {
				if (!String.IsNullOrEmpty(sLine) && sLine.Trim().Length > 0) return false;
			}
			return true;
		}

	// changing --------------------------------------------------------

		public void AddLine(string sLine)
		{
			m_vLines.Add(sLine ?? "");
		}

		/// <summary>Adds the text split at line breaks and into lines of at most nMaxChars.</summary>
		public void AddLine(string sText, int nMaxChars, bool fWordWrap)
		{
			_AddSplit(sText, null, nMaxChars, fWordWrap);
		}

		/// <summary>Adds one line for each part of the text between separators.</summary>
		public void AddText(string sText, string sSeparator)
		{
			if (sText == null) return;
			foreach (string sPart in sText.Split(new string[] { sSeparator }, StringSplitOptions.None)) {
				string s = sPart.Trim();
				if (s.Length > 0) m_vLines.Add(s);
			}
		}

		public void RemoveAt(int nIndex)
		{
			m_vLines.RemoveAt(nIndex);
		}

		/// <summary>Cuts the lines to the given count, or fills them up with empty lines.</summary>
		public void SetLineCount(int nCount)
		{
			if (m_vLines.Count > nCount) {
				m_vLines.RemoveRange(nCount, m_vLines.Count - nCount);
			}
			while (m_vLines.Count < nCount) {
				m_vLines.Add("");
			}
		}

		/// <summary>Trims every line and drops the empty lines at the end.</summary>
		public void TrimLines()
		{
			for (int i = 0; i < m_vLines.Count; i++) {
				m_vLines[i] = (m_vLines[i] ?? "").Trim();
			}
			while (m_vLines.Count > 0 && m_vLines[m_vLines.Count - 1].Length == 0) {
				m_vLines.RemoveAt(m_vLines.Count - 1);
			}
		}

		/// <summary>Rewraps the whole text into lines of at most nMaxChars characters.</summary>
		public void PackLines(int nMaxChars)
		{
			PackLines(nMaxChars, int.MaxValue);
		}

		/// <summary>Rewraps the whole text into at most nMaxLines lines of nMaxChars characters.</summary>
		public void PackLines(int nMaxChars, int nMaxLines)
		{
			string sText = Pack();
			m_vLines.Clear();
			_AddWrapped(sText, nMaxChars, true);
			if (m_vLines.Count > nMaxLines) {
				m_vLines.RemoveRange(nMaxLines, m_vLines.Count - nMaxLines);
			}
		}

	// reading ---------------------------------------------------------

		/// <summary>The non-empty lines, trimmed and joined by one blank.</summary>
		public string Pack()
		{
			StringBuilder aText = new StringBuilder();
			foreach (string sLine in m_vLines) {
				string s = (sLine ?? "").Trim();
				if (s.Length == 0) continue;
				if (aText.Length > 0) aText.Append(' ');
				aText.Append(s);
			}
			return aText.ToString();
		}

		/// <summary>The packed text, cut to at most nMaxChars characters.</summary>
		public string Pack(int nMaxChars)
		{
			string s = Pack();
			return (s.Length > nMaxChars) ? s.Substring(0, nMaxChars).TrimEnd() : s;
		}

		public string Join(string sSeparator)
		{
			return String.Join(sSeparator, m_vLines);
		}

		public string[] ToArray()
		{
			return m_vLines.ToArray();
		}

		public SwiftTextLines Clone()
		{
			return new SwiftTextLines(m_vLines.ToArray());
		}

		/// <summary>The lines joined by line breaks.</summary>
		public override string ToString()
		{
			return Join(Environment.NewLine);
		}

		public IEnumerator<string> GetEnumerator()
		{
			return m_vLines.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_vLines.GetEnumerator();
		}

	// implementation --------------------------------------------------

		private void _AddSplit(string sText, string sSeparator, int nMaxChars, bool fWordWrap)
		{
			if (String.IsNullOrEmpty(sText)) return;
			string[] vsParts = (sSeparator == null)
						? sText.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n')
						: sText.Split(new string[] { sSeparator }, StringSplitOptions.None);
			foreach (string sPart in vsParts) {
				_AddWrapped(sPart, nMaxChars, fWordWrap);
			}
		}

		private void _AddWrapped(string sText, int nMaxChars, bool fWordWrap)
		{
			if (nMaxChars <= 0) nMaxChars = int.MaxValue;
			sText = sText.TrimEnd();
			if (sText.Length == 0) {
				m_vLines.Add("");
				return;
			}
			while (sText.Length > nMaxChars) {
				int nCut = nMaxChars;
				if (fWordWrap) {
					int nBlank = sText.LastIndexOf(' ', nMaxChars);
					if (nBlank > 0) nCut = nBlank;
				}
				m_vLines.Add(sText.Substring(0, nCut).TrimEnd());
				sText = sText.Substring(nCut);
				if (fWordWrap) sText = sText.TrimStart();
			}
			if (sText.Length > 0) m_vLines.Add(sText.TrimEnd());
		}

		private readonly List<string> m_vLines = new List<string>();
	}
}
