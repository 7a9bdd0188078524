using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// An interruption of a standing order: a period (once or every year), a number of
	/// payments to skip, or a differing amount.
	/// </summary>
	public class FinStoInterruption
	{
		public FinStoInterruption()
		{
			m_tInterruptionFrom = SwiftDate.NullDate;
			m_tInterruptionTo = SwiftDate.NullDate;
			m_aDifferingAmt = SwiftAmt.NullAmt;
		}

		public bool AnnualInterruption
		{
			get { return m_fAnnualInterruption; }
			set { m_fAnnualInterruption = value; }
		}

		public SwiftDate InterruptionFrom
		{
			get { return m_tInterruptionFrom; }
			set { m_tInterruptionFrom = value; }
		}

		public SwiftDate InterruptionTo
		{
			get { return m_tInterruptionTo; }
			set { m_tInterruptionTo = value; }
		}

		public int PaymtSkippedNo
		{
			get { return m_nPaymtSkippedNo; }
			set { m_nPaymtSkippedNo = value; }
		}

		public SwiftAmt DifferingAmt
		{
			get { return m_aDifferingAmt; }
			set { m_aDifferingAmt = (value != null) ? value : SwiftAmt.NullAmt; }
		}

		/// <summary>
		/// An interruption needs a start date, an end not before it, and no negative number
		/// of skipped payments.
		/// </summary>
		public bool Validate()
		{
			if (m_tInterruptionFrom.IsNull || m_nPaymtSkippedNo < 0)
				return false;
			if (!m_tInterruptionTo.IsNull && m_tInterruptionTo < m_tInterruptionFrom)
				return false;
			return true;
		}

		private bool m_fAnnualInterruption;
		private SwiftDate m_tInterruptionFrom;
		private SwiftDate m_tInterruptionTo;
		private int m_nPaymtSkippedNo;
		private SwiftAmt m_aDifferingAmt;
	}
}
