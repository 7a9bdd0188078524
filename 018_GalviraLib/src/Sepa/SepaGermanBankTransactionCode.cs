using System;

namespace Galvira.Sepa
{
	/// <summary>
	/// A German (DK) bank transaction code as in camt BkTxCd/Prtry/Cd and FinTS: parts joined by
	/// '+', e.g. "NDDT+105+931" (transaction type, GVC, primanota or extension).
	/// </summary>
	public class SepaGermanBankTransactionCode
	{
		private SepaGermanBankTransactionCode(string[] vsParts)
		{
			m_vsParts = vsParts;
		}

		/// <summary>Reads the code; null or blank text gives an empty code.</summary>
		public static SepaGermanBankTransactionCode Parse(string sCode)
		{
			sCode = SepaUtil.Trim(sCode);
			return new SepaGermanBankTransactionCode((sCode == null) ? new string[0] : sCode.Split('+'));
		}

		public bool IsEmpty()
		{
			return m_vsParts.Length == 0;
		}

		public override string ToString()
		{
			return String.Join("+", m_vsParts);
		}

		private readonly string[] m_vsParts;
	}
}
