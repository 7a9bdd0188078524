using System;

namespace Galvira.FinTS
{
	/// <summary>
	/// Thrown when received FinTS data breaks the segment or message syntax.
	/// </summary>
	public class FinParseException : Exception
	{
		public FinParseException(FinParseExceptionCode nCode, string sMessage)
			: base(sMessage)
		{
			m_nCode = nCode;
		}

		public FinParseExceptionCode Code
		{
			get { return m_nCode; }
		}

		private FinParseExceptionCode m_nCode;
	}
}
