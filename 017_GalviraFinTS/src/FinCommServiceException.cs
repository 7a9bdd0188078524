using System;
using Galvira.Crypto;

namespace Galvira.FinTS
{
	/// <summary>
	/// Class derived from Exception that represents all kinds of errors that
	/// can happen within the Galvira.FinTS API.
	/// </summary>
	public class FinCommServiceException : Exception
	{
		FinCommServiceExceptionCode m_nCode;
    /// <summary>
    /// The error code that this exception represents
    /// </summary>
		public FinCommServiceExceptionCode Code
		{
			get { return m_nCode; }
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="nCode">FinClientExceptionCode for this exception</param>
		public FinCommServiceException(FinCommServiceExceptionCode nCode)
		{
			// Without a message the base Exception supplies its default text, so Code carries the
			// meaning.
			m_nCode = nCode;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="nCode">FinClientExceptionCode for this exception</param>
		/// <param name="sMessage">Message text for this exception</param>
		public FinCommServiceException(FinCommServiceExceptionCode nCode, string sMessage)
			: base(sMessage)
		{
			m_nCode = nCode;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="nCode">FinClientExceptionCode for this exception</param>
		/// <param name="sMessage">Message text for this exception</param>
		/// <param name="aInnerException">Inner exception to this exception</param>
		public FinCommServiceException(FinCommServiceExceptionCode nCode, string sMessage, Exception aInnerException)
			: base(sMessage, aInnerException)
		{
			m_nCode = nCode;
		}
	}
}
