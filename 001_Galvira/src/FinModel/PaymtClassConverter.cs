using System;
using System.Collections.Generic;
using Galvira.Util;

namespace Galvira.FinModel
{
	/// <summary>
	/// Converts payment classes to and from the names used in PaymtSchemas.xml ("ANY", "SEPA",
	/// "DTAZV", "DTAUS") and to display texts.
	/// </summary>
	public static class PaymtClassConverter
	{
		/// <summary>
		/// An unknown name gives PaymtClass.Unknown.
		/// </summary>
		public static PaymtClass PaymtClassFromString(string sPaymtClass)
		{
			switch (sPaymtClass) {
			case "ANY":		return PaymtClass.ANY;
			case "SEPA":	return PaymtClass.SEPA;
			case "DTAZV":	return PaymtClass.DTAZV;
			case "DTAUS":	return PaymtClass.DTAUS;
			default:		return PaymtClass.Unknown;
			}
		}

		public static string PaymtClassToString(PaymtClass nPaymtClass)
		{
			return (nPaymtClass == PaymtClass.Unknown) ? null : nPaymtClass.ToString();
		}

		public static string PaymtClassToDisplayString(PaymtClass nPaymtClass)
		{
			string sPaymtClass = PaymtClassToString(nPaymtClass);
			return (sPaymtClass == null) ? null : Txt.Get("PaymtClass_" + sPaymtClass);
		}
	}


	/// <summary>
	/// The codes of SEPA direct debits: local instruments and sequence types.
	/// </summary>
	public static class PaymtSepaDebit
	{
		public const string LOCALINSTRM_CORE = "CORE";
		public const string LOCALINSTRM_COR1 = "COR1";
		public const string LOCALINSTRM_B2B = "B2B";
		public const string SEQTYPE_OOFF = "OOFF";
		public const string SEQTYPE_FRST = "FRST";
		public const string SEQTYPE_RCUR = "RCUR";
		public const string SEQTYPE_FNAL = "FNAL";
	}


	/// <summary>
	/// Orders payments by their date, then by OID.
	/// </summary>
	public class PaymtDateComparer<T> : IComparer<T>, System.Collections.IComparer where T : Paymt
	{
		private bool m_fDescending;

		public PaymtDateComparer(bool fDescending)
		{
			m_fDescending = fDescending;
		}

		public int Compare(T x, T y)
		{
			int nRet = _Compare(x, y);
			return m_fDescending ? -nRet : nRet;
		}

		int System.Collections.IComparer.Compare(object x, object y)
		{
			return Compare((T)x, (T)y);
		}

		private static int _Compare(T x, T y)
		{
			if (Object.ReferenceEquals(x, y))
				return 0;
			if (x == null)
				return -1;
			if (y == null)
				return 1;
			int nRet = x.Date.CompareTo(y.Date);
			if (nRet == 0)
				nRet = x.OID.CompareTo(y.OID);
			return nRet;
		}
	}
}
