using System;

namespace Galvira.Sepa
{
	/// <summary>
	/// Reasons of a <see cref="SepaException"/>.
	/// </summary>
	public enum SepaExceptionCode
	{
		InvalidDocument = 0,
		InvalidIban,
		InvalidBic
	}

	/// <summary>
	/// Thrown on an invalid IBAN or BIC and on SEPA documents that cannot be read.
	/// </summary>
	public class SepaException : Exception
	{
		public SepaException(SepaExceptionCode nCode, string sMessage)
			: base(sMessage)
		{
			m_nCode = nCode;
		}

		public SepaExceptionCode ExceptionCode
		{
			get { return m_nCode; }
		}

		private readonly SepaExceptionCode m_nCode;
	}
}
