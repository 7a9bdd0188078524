using System;
using System.Collections.Generic;

namespace Galvira.Sepa
{
	/// <summary>
	/// An entry of a bank directory: country, bank code, BIC, name and further attributes such as
	/// "FinCommAddressHTTP", "EbicsHostID" or "IconName".
	/// </summary>
	public class SepaBankInfo
	{
		public SepaBankInfo(string sCountryCode, string sBankCode, string sBIC, string sBankName,
							IDictionary<string, string> vAttributes)
		{
			m_sCountryCode = sCountryCode;
			m_sBankCode = sBankCode;
			m_aBIC = SepaBIC.TryCapture(sBIC);
			m_sBankName = sBankName;
			if (vAttributes != null) {
				m_vAttributes = new Dictionary<string, string>(vAttributes);
			}
		}

		public string CountryCode
		{
			get { return m_sCountryCode; }
		}

		public string BankCode
		{
			get { return m_sBankCode; }
		}

		public string BankName
		{
			get { return m_sBankName; }
		}

		public SepaBIC BIC
		{
			get { return m_aBIC; }
			set { m_aBIC = value ?? SepaBIC.NullBIC; }
		}

		/// <summary>The value of the attribute, or null.</summary>
		public string GetAttribute(string sName)
		{
			string sValue;
			m_vAttributes.TryGetValue(sName, out sValue);
			return sValue;
		}

		/// <summary>Takes over all data of another entry of the same bank.</summary>
		public void Adopt(SepaBankInfo aOther)
		{
			if (aOther == null) return;
			m_sCountryCode = aOther.m_sCountryCode;
			m_sBankCode = aOther.m_sBankCode;
			m_aBIC = aOther.m_aBIC;
			m_sBankName = aOther.m_sBankName;
			m_vAttributes = new Dictionary<string, string>(aOther.m_vAttributes);
		}

		private string m_sCountryCode;
		private string m_sBankCode;
		private SepaBIC m_aBIC;
		private string m_sBankName;
		private Dictionary<string, string> m_vAttributes = new Dictionary<string, string>();
	}
}
