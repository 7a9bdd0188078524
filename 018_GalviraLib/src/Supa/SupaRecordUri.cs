using System;
using System.Globalization;
using Galvira.Util;

namespace Galvira.Supa
{
	/// <summary>
	/// Kind of record a SUPA link carries.
	/// </summary>
	public enum SupaRecordType
	{
		Payee,
		StmtEntry,
		Remitt,
		InvoiceSale,
	}

	/// <summary>
	/// What a SUPA link asks for: to request a payment of the record, or to import it.
	/// </summary>
	public enum SupaRecordUriAction
	{
		Request,
		Import,
	}

	/// <summary>
	/// A supa: link whose query holds the fields of a record, e.g.
	/// "supa:Remitt?RmtdNm=Max%20Muster&amp;RmtdAcctIBAN=DE02...&amp;Amt=12.50".
	/// </summary>
	public class SupaRecordUri
	{
		private UrlQueryParams m_aFields;

		public SupaRecordUri(Uri aUri)
		{
			string sUri = aUri.OriginalString;
			int nQuery = sUri.IndexOf('?');
			m_aFields = new UrlQueryParams(nQuery >= 0 ? sUri.Substring(nQuery + 1) : null);
		}

		/// <summary>
		/// The field, or null if the link has none of that name.
		/// </summary>
		public string GetValue(string sName)
		{
			return m_aFields.GetValue(sName);
		}

		/// <summary>
		/// The field as an amount with '.' as decimal point; 0 if the link has none.
		/// </summary>
		public decimal GetDecimal(string sName)
		{
			string sValue = GetValue(sName);
			return String.IsNullOrEmpty(sValue) ? 0m : Decimal.Parse(sValue, NumberStyles.Number, CultureInfo.InvariantCulture);
		}
	}
}
