/*
 * Describes a currency by code, symbol, name, decimal count and currency type, all read-only.
 * Instances sort by code and print as the name followed by the code in parentheses.
 */
using System;

namespace Galvira.FinModel
{
	public sealed class AcctCurrencyInfo : IComparable
	{
		// Instance variables
		private string					m_sCode;
		private string					m_sSymbol;
		private string					m_sName;
		private int						m_nDecimals;
		private AcctCurrencyTypes		m_nCurrencyType;


		// Constructor
		public AcctCurrencyInfo( string sCode, string sSymbol, string sName, int nDecimals, AcctCurrencyTypes nCurrencyType )
		{
			m_sCode = sCode;
			m_sSymbol = sSymbol;
			m_sName = sName;
			m_nDecimals = nDecimals;
			m_nCurrencyType = nCurrencyType;
		}

		/// <summary>
		/// Sets only the code, so Symbol falls back to the generic currency sign, SymbolOrCode
		/// falls back to the code, and Decimals is 0.
		/// </summary>
		internal AcctCurrencyInfo( string sCode )
		{
			m_sCode = sCode;
		}


		// Public API
		public string	Code
		{
			get { return m_sCode; }
		}

		public string	Symbol
		{
			get { return (m_sSymbol != null ? m_sSymbol : "¤"); }
		}

		public string	SymbolOrCode
		{
			get { return (m_sSymbol != null ? m_sSymbol : m_sCode); }
		}

		public string	Name
		{
			get { return m_sName; }
		}

		public int		Decimals
		{
			get { return m_nDecimals; }
		}

		public AcctCurrencyTypes	CurrencyType
		{
			get { return m_nCurrencyType; }
		}

		public override string ToString()
		{
			return m_sName + " (" + m_sCode + ")";
		}

		int IComparable.CompareTo( object aObj )
		{
			// Any other object is compared through its ToString text, so a plain code string sorts
			// against this code.
			if ( aObj is AcctCurrencyInfo )
				return m_sCode.CompareTo( ((AcctCurrencyInfo)aObj).m_sCode );
			else
				return m_sCode.CompareTo( aObj.ToString() );
		}
	}
}
