/*
 * Wraps a FinDtaExceptionCode and turns it into a fixed message text, falling back to the bare
 * class name for any code the switch does not list.
 */
using System;

namespace Galvira.FinTS
{
	//  Represents an DTAUS exception.
	public class FinDtaException : Exception
	{
		internal FinDtaException(FinDtaExceptionCode nCode)
		{
			m_nCode = nCode;
		}

		//  Gets the exception code.
		public FinDtaExceptionCode Code
		{
			get { return m_nCode; }
		}

		/// <summary>
		/// The text is rebuilt from the stored code on every read, because the constructor passes
		/// no message to the base class.
		/// </summary>
		public override string Message
		{
			get
			{
				switch (m_nCode)
				{
					case FinDtaExceptionCode.BadFormat:
						return "FinDtaException: Bad DTAUS data format!";

					case FinDtaExceptionCode.BadChecksum:
						return "FinDtaException: DTAUS checksum mismatch!";

					case FinDtaExceptionCode.BadRecordLength:
						return "FinDtaException: Bad DTAUS record length!";

					case FinDtaExceptionCode.WrongRecord:
						return "FinDtaException: Unexpected DTAUS record type!";

					case FinDtaExceptionCode.Truncated:
						return
							"FinDtaException: Unexpected end of DTAUS data!";

					default:
						return "FinDtaException";
				}
			}
		}

		private FinDtaExceptionCode m_nCode;
	}
}
