using System;

namespace Galvira.Swift
{
	/// <summary>
	/// What <see cref="SwiftStatementReader.ReadField"/> has read.
	/// </summary>
	public enum SwiftStatementReaderState
	{
		EndOfStatement = 0,		// no more data
		Grouping,				// end of one message ("-")
		AcctID,					// :25:
		StmtNo,					// :28C:
		InitialBalance,			// :60F: or :60M:
		StatementLine,			// :61: with its :86:
		ClosingBalance,			// :62F: or :62M:
		OtherField				// any other field, e.g. :20:, :64:, :13D:, :90D:
	}

	/// <summary>
	/// Reads MT940 and MT942 messages field by field.
	/// </summary>
	public class SwiftStatementReader
	{
		/// <param name="aReader">the fields</param>
		/// <param name="nMsgType">940, 942, or 0 for statements of either kind; both are read alike</param>
		public SwiftStatementReader(SwiftReader aReader, int nMsgType)
		{
			m_aReader = aReader;
		}

		/// <summary>The field last read.</summary>
		public SwiftField Field
		{
			get { return m_aField; }
		}

		/// <summary>The booking last read, when the state was StatementLine.</summary>
		public SwiftStatementLine StatementLine
		{
			get { return m_aStatementLine; }
		}

		public SwiftStatementReaderState ReadField()
		{
			m_aStatementLine = null;
			m_aField = m_aReader.ReadField();
			if (m_aField == null) {
				return SwiftStatementReaderState.EndOfStatement;
			}
			if (m_aField.IsEndOfMessage) {
				return SwiftStatementReaderState.Grouping;
			}
			switch (m_aField.Tag) {
				case "25":
					return SwiftStatementReaderState.AcctID;
				case "28":
				case "28C":
					return SwiftStatementReaderState.StmtNo;
				case "60F":
				case "60M":
					return SwiftStatementReaderState.InitialBalance;
				case "62F":
				case "62M":
					return SwiftStatementReaderState.ClosingBalance;
				case "61":
					m_aStatementLine = new SwiftStatementLine();
					m_aStatementLine.Parse61(m_aField.Content);
					SwiftField aNext = m_aReader.ReadField();
					if (aNext != null && aNext.Tag == "86") {
						m_aStatementLine.Parse86(aNext.Content);
					} else if (aNext != null) {
						m_aReader.PushBack(aNext);
					}
					return SwiftStatementReaderState.StatementLine;
				default:
					return SwiftStatementReaderState.OtherField;
			}
		}

		private readonly SwiftReader m_aReader;
		private SwiftField m_aField;
		private SwiftStatementLine m_aStatementLine;
	}
}
