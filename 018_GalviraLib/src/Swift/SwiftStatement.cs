using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Galvira.Swift
{
	/// <summary>
	/// An MT940 account statement: account identification (:25:), opening balance (:60F:), the
	/// bookings (:61:/:86:) and the closing balance (:62F:).
	/// </summary>
	public class SwiftStatement : IEnumerable<SwiftStatementLine>
	{
	// construction ----------------------------------------------------

		private SwiftStatement()
		{
		}

		/// <summary>A new statement to be written with <see cref="WriteMT940"/>.</summary>
		public SwiftStatement(string sAccountIdentification, SwiftBalance aOpeningBalance)
		{
			m_sAccountIdentification = sAccountIdentification;
			m_aOpeningBalance = aOpeningBalance;
		}

		/// <summary>
		/// Reads the next statement, or all remaining statements as one when fAll is set
		/// (bookings of all, first opening and last closing balance). Returns null when there is
		/// no more statement.
		/// </summary>
		public static SwiftStatement ReadMT940(SwiftStatementReader aReader, bool fAll)
		{
			SwiftStatement aStmt = null;
			while (true) {
				SwiftStatementReaderState nState = aReader.ReadField();
				if (nState == SwiftStatementReaderState.EndOfStatement) break;
				if (nState == SwiftStatementReaderState.Grouping) {
					if (aStmt != null && !fAll) break;
					continue;
				}
				if (aStmt == null) aStmt = new SwiftStatement();
				aStmt._Read(nState, aReader);
			}
			if (aStmt != null) aStmt._FillCurrencies();
			return aStmt;
		}

		/// <summary>Reads all statements of an MT940 text as one statement.</summary>
		public static SwiftStatement Load(TextReader aReader)
		{
			SwiftReader aSwiftReader = new SwiftReader(aReader.ReadToEnd(), SwiftOptions.All);
			return ReadMT940(new SwiftStatementReader(aSwiftReader, 940), true);
		}

	// properties ------------------------------------------------------

		public string AccountIdentification
		{
			get { return m_sAccountIdentification; }
		}

		internal SwiftBalance OpeningBalance
		{
			get { return m_aOpeningBalance; }
		}

		public SwiftBalance ClosingBalance
		{
			get { return m_aClosingBalance; }
		}

		public IList StatementLines
		{
			get { return m_vLines; }
		}

		public void AddStatementLine(SwiftStatementLine aLine)
		{
			m_vLines.Add(aLine);
		}

		public IEnumerator<SwiftStatementLine> GetEnumerator()
		{
			return m_vLines.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_vLines.GetEnumerator();
		}

	// writing ---------------------------------------------------------

		/// <summary>
		/// Writes the statement as one MT940 message. The closing balance is the opening balance
		/// plus all bookings, dated with the last entry date.
		/// </summary>
		public void WriteMT940(SwiftWriter aWriter)
		{
			SwiftBalance aOpening = (m_aOpeningBalance ?? new SwiftBalance()).Clone();
			if (aOpening.Date.IsNull) {
				// a balance field needs a date: that of the first booking, else today
				aOpening.Date = (m_vLines.Count > 0 && !m_vLines[0].EntryDate.IsNull) ? m_vLines[0].EntryDate : SwiftDate.Now;
			}
			SwiftBalance aClosing = aOpening.Clone();
			foreach (SwiftStatementLine aLine in m_vLines) {
				aClosing.Add(aLine.DecValue);
				if (!aLine.EntryDate.IsNull) aClosing.Date = aLine.EntryDate;
			}
			m_aClosingBalance = aClosing;

			aWriter.WriteField("20", "STARTUMS");
			aWriter.WriteField("25", m_sAccountIdentification);
			aWriter.WriteField("28C", m_sStatementNumber ?? "0");
			aWriter.WriteField("60F", aOpening.Format());
			foreach (SwiftStatementLine aLine in m_vLines) {
				aLine.WriteMT940(aWriter);
			}
			aWriter.WriteField("62F", aClosing.Format());
			aWriter.WriteEndOfMessage();
		}

	// implementation --------------------------------------------------

		private void _Read(SwiftStatementReaderState nState, SwiftStatementReader aReader)
		{
			SwiftField aField = aReader.Field;
			switch (nState) {
				case SwiftStatementReaderState.AcctID:
					if (m_sAccountIdentification == null) m_sAccountIdentification = aField.Content.Trim();
					break;
				case SwiftStatementReaderState.StmtNo:
					m_sStatementNumber = aField.Content.Trim();
					break;
				case SwiftStatementReaderState.InitialBalance:
					if (m_aOpeningBalance == null) m_aOpeningBalance = aField.ParseBalance();
					m_sCurrency = m_aOpeningBalance.Currency;
					break;
				case SwiftStatementReaderState.ClosingBalance:
					m_aClosingBalance = aField.ParseBalance();
					break;
				case SwiftStatementReaderState.StatementLine:
					aReader.StatementLine.Currency = m_sCurrency;
					m_vLines.Add(aReader.StatementLine);
					break;
			}
		}

		private void _FillCurrencies()
		{
			string sCurrency = m_sCurrency ?? m_aClosingBalance?.Currency;
			foreach (SwiftStatementLine aLine in m_vLines) {
				if (aLine.Currency == null) aLine.Currency = sCurrency;
			}
		}

		private string m_sAccountIdentification;
		private string m_sStatementNumber;
		private string m_sCurrency;
		private SwiftBalance m_aOpeningBalance;
		private SwiftBalance m_aClosingBalance;
		private readonly List<SwiftStatementLine> m_vLines = new List<SwiftStatementLine>();
	}

	/// <summary>
	/// An MT942 interim transaction report: the bookings not yet on a statement.
	/// </summary>
	public class SwiftInterimTransRept
	{
		/// <summary>
		/// Reads the next report, or all remaining reports as one when fAll is set. Returns null
		/// when there is no more report.
		/// </summary>
		public static SwiftInterimTransRept ReadMT942(SwiftStatementReader aReader, bool fAll)
		{
			SwiftInterimTransRept aRept = null;
			while (true) {
				SwiftStatementReaderState nState = aReader.ReadField();
				if (nState == SwiftStatementReaderState.EndOfStatement) break;
				if (nState == SwiftStatementReaderState.Grouping) {
					if (aRept != null && !fAll) break;
					continue;
				}
				if (aRept == null) aRept = new SwiftInterimTransRept();
				if (nState == SwiftStatementReaderState.OtherField && aReader.Field.Tag == "34F") {
					// floor limit "EURD0," gives the currency of the report
					string sLimit = aReader.Field.Content.Trim();
					if (sLimit.Length >= 3) aRept.m_sCurrency = sLimit.Substring(0, 3);
				} else if (nState == SwiftStatementReaderState.StatementLine) {
					aRept.m_vLines.Add(aReader.StatementLine);
				}
			}
			if (aRept != null) {
				foreach (SwiftStatementLine aLine in aRept.m_vLines) {
					aLine.Currency = aRept.m_sCurrency;
				}
			}
			return aRept;
		}

		public IEnumerable<SwiftStatementLine> StatementLines
		{
			get { return m_vLines; }
		}

		private string m_sCurrency;
		private readonly List<SwiftStatementLine> m_vLines = new List<SwiftStatementLine>();
	}
}
