using System;

namespace Galvira.FinTS
{
	//  Represents the base class for FinDtaBuilder and FinDtaParser classes.
	public class FinDtaBase
	{
		/// <summary>
		/// A negative handbook version is rejected; any value from zero up is accepted and only
		/// stored.
		/// </summary>
		protected FinDtaBase(int nHandbookVersion)
		{
			if (nHandbookVersion < 0)
			{
				throw new ArgumentOutOfRangeException();
			}

			m_nHandbookVersion = nHandbookVersion;
		}

		//  Gets the handbook version of the DTAUS implementation.
		public int HandbookVersion
		{
			get { return m_nHandbookVersion; }
		}

		//  Gets the total value of all records.
		public decimal TotalValue
		{
			get { return m_dTotalValue; }
		}

		//  Gets the total amount of all records.
		public int TotalCount
		{
			get { return m_nTotalCount; }
		}

		//  Gets the account number sum of all records.
		public long AcctNoSum
		{
			get { return m_nAcctNoSum; }
		}

		//  Gets the bank code sum of all records.
		public long BankCodeSum
		{
			get { return m_nBankCodeSum; }
		}

		//  Sets or gets the initiator name.
		public string InitiatorName
		{
			get { return m_sInitiatorName; }
			set { m_sInitiatorName = value; }
		}

		//  Specifies the record date format.
		public enum DateFormat
		{
			YYMMDD,		//  Year/Month/Day.
			DDMMYY,		//  Day/Month/Year.
			DDMMYYYY	//  Day/Month/Year with century.
		}

		//  Specifies the DTAUS code.
		public enum DtausType
		{
			Null,
			CustomerCredit,
			CustomerDebit,
			BankCredit,
			BankDebit
		}

		//----------------------
		//  Private attributes.
		//----------------------

		private int m_nHandbookVersion;
		private string m_sInitiatorName;
		private decimal m_dTotalValue;
		private long m_nAcctNoSum;
		private long m_nBankCodeSum;
		private int m_nTotalCount;

		//  Reset the counters.
		protected void ResetCount()
		{
			// Header records call this so that totals cover only the data records that follow
			// them.
			m_dTotalValue = (decimal)0;
			m_nAcctNoSum = 0;
			m_nBankCodeSum = 0;
			m_nTotalCount = 0;
		}

		//  Adds a record to the counters.
		protected void AddCount(decimal dValue, long nAcctNo,
			long nBankCode)
		{
			// The value is kept in currency units, not cents; the trailer records do their own
			// scaling.
			m_dTotalValue += dValue;
			m_nAcctNoSum += nAcctNo;
			m_nBankCodeSum += nBankCode;
			// TotalCount counts data records only, so header and trailer records never change it.
			m_nTotalCount++;
		}
	}
}
