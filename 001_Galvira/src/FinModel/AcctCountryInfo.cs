/*
 * Holds a country's code, display name and currency code as read-only values; sorting compares
 * codes, while ToString shows the name.
 */
using System;

namespace Galvira.FinModel
{
	public sealed class AcctCountryInfo : IComparable
	{
		// Instance variables
		private string	m_sCode;
		private string	m_sName;
		private string	m_sCurrencyCode;


		// Constructor
		public AcctCountryInfo( string sCode, string sName, string sCurrencyCode )
		{
			m_sCode = sCode;
			m_sName = sName;
			m_sCurrencyCode = sCurrencyCode;
		}

		/// <summary>
		/// Sets only the code and leaves name and currency code null, so ToString returns null.
		/// </summary>
		internal AcctCountryInfo( string sCode )
		{
			m_sCode = sCode;
		}


		// Public API
		public string	Code
		{
			get { return m_sCode; }
		}

		public string	Name
		{
			get { return m_sName; }
		}

		public string	CurrencyCode
		{
			get { return m_sCurrencyCode; }
		}

		public override string ToString()
		{
			return m_sName;
		}

		int IComparable.CompareTo( object aObj )
		{
			// Objects that are not countries are compared by their ToString text against this
			// code.
			if ( aObj is AcctCountryInfo )
				return m_sCode.CompareTo( ((AcctCountryInfo)aObj).m_sCode );
			else
				return m_sCode.CompareTo( aObj.ToString() );
		}
	}
}
