using System;

namespace Galvira.FinTS
{
	/// <summary>
	/// Thrown when signing, verifying, encrypting or decrypting a FinTS message fails, or
	/// when the security media lacks a key.
	/// </summary>
	public class FinSecurityException : Exception
	{
		public FinSecurityException(FinSecurityExceptionCode nCode)
			: this(nCode, nCode.ToString())
		{
		}

		public FinSecurityException(FinSecurityExceptionCode nCode, string sMessage)
			: base(sMessage)
		{
			m_nCode = nCode;
		}

		public FinSecurityExceptionCode Code
		{
			get { return m_nCode; }
		}

		public override string ToString()
		{
			return "FinSecurityException (" + m_nCode.ToString() + "): " + Message;
		}

		private FinSecurityExceptionCode m_nCode;
	}
}
