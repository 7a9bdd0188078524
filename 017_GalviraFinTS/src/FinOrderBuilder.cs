using System;
using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// Base of the order builders: picks the newest order version that both this library and
	/// the bank (its parameter segment in the BPD) support, reads the bank's order parameters
	/// and creates the order segment.
	/// </summary>
	public class FinOrderBuilder
	{
		protected FinOrderBuilder(FinContact aContact, FinAcctTypeClass nAcctTypeClass)
		{
			m_aContact = aContact;
		}

		public FinContact Contact
		{
			get { return m_aContact; }
		}

		/// <summary>
		/// FinTS version of the contact, e.g. 300.
		/// </summary>
		public int FinTSVersion
		{
			get { return m_aContact.FinTSVersion; }
		}

		/// <summary>
		/// True when the bank offers one of the order versions given to Init.
		/// </summary>
		public bool IsSupported
		{
			get { return m_aSegmentInfo != null; }
		}

		public string OrderSegmentType
		{
			get { return (m_aSegmentInfo != null) ? m_aSegmentInfo.OrderSegmentType : null; }
		}

		/// <summary>
		/// Version of the order segment chosen, 0 if not supported.
		/// </summary>
		public int SegmentVersion
		{
			get { return (m_aSegmentInfo != null) ? m_aSegmentInfo.SegmentVersion : 0; }
		}

		/// <summary>
		/// True when the bank requires a TAN for the order (PIN/TAN).
		/// </summary>
		public bool TanRequired
		{
			get { return m_aSegmentInfo != null && m_aContact.BPD.TanRequired(m_aSegmentInfo.OrderSegmentType) > 0; }
		}

		/// <summary>
		/// True when the bank accepts national account details beside IBAN and BIC in SEPA
		/// orders (HISPAS).
		/// </summary>
		public bool SepaDomesticAcctAllowed
		{
			get
			{
				FinSepaAcctInfoBuilder aBuilder = m_aContact.SepaAcctInfoBuilder;
				return aBuilder != null && aBuilder.IsSupported && aBuilder.DomesticAcctAllowed;
			}
		}

		/// <summary>
		/// Number of order parameters in the bank's parameter segment.
		/// </summary>
		public int ParameterCount
		{
			get { return (m_aParamSegment != null) ? m_aParamSegment.MaxGD(_ParamDEG) : 0; }
		}

		/// <summary>
		/// Returns order parameter nParam (counted from 1), null if missing.
		/// </summary>
		public string GetStringParameter(int nParam)
		{
			return (m_aParamSegment != null) ? m_aParamSegment.GetStringElement(_ParamDEG, nParam) : null;
		}

		public int GetIntegerParameter(int nParam)
		{
			return (m_aParamSegment != null) ? m_aParamSegment.GetIntegerElement(_ParamDEG, nParam) : 0;
		}

		public bool GetBoolParameter(int nParam)
		{
			return m_aParamSegment != null && m_aParamSegment.GetBoolElement(_ParamDEG, nParam);
		}

		/// <summary>
		/// Returns the amount of value parameter nParam and currency parameter nParam + 1.
		/// </summary>
		public SwiftAmt GetAmountParameter(int nParam)
		{
			return (m_aParamSegment != null) ? m_aParamSegment.GetAmount(_ParamDEG, nParam) : SwiftAmt.NullAmt;
		}

		/// <summary>
		/// Chooses the first of the given order versions (newest first) that the contact's FinTS
		/// version allows and whose parameter segment the bank sent in that very version.
		/// </summary>
		protected void Init(FinOrderSegmentInfo[] vaSegmentInfos)
		{
			m_aSegmentInfo = null;
			m_aParamSegment = null;
			FinBankParamData aBPD = m_aContact.BPD;
			if (aBPD == null || aBPD.IsEmpty)
				return;
			foreach (FinOrderSegmentInfo aInfo in vaSegmentInfos)
			{
				if (aInfo.FinTSVersion > m_aContact.FinTSVersion)
					continue;
				FinSegment aParamSegment = aBPD.FindParameterSegment(aInfo.ParamSegmentType, aInfo.SegmentVersion);
				if (aParamSegment != null && aParamSegment.Version == aInfo.SegmentVersion)
				{
					m_aSegmentInfo = aInfo;
					m_aParamSegment = aParamSegment;
					return;
				}
			}
		}

		/// <summary>
		/// Creates the order segment of the chosen type and version.
		/// </summary>
		protected FinSegment BuildOrderSegment()
		{
			if (m_aSegmentInfo == null)
				throw new NotSupportedException("Order is not supported by the bank.");
			return new FinSegment(m_aSegmentInfo.OrderSegmentType, m_aSegmentInfo.SegmentVersion);
		}

		/// <summary>
		/// Creates the order segment with the order account in element 2, international or
		/// national as the order version requires.
		/// </summary>
		protected FinSegment BuildOrderSegment(FinAcct aOrderAcct)
		{
			FinSegment aSegment = BuildOrderSegment();
			if (m_aSegmentInfo.IntlAcct)
				aSegment.SetIntlAccount(2, 1, aOrderAcct, SepaDomesticAcctAllowed);
			else
				aSegment.SetAccount(2, FinTSVersion >= 220, aOrderAcct);
			return aSegment;
		}

		/// <summary>
		/// The parameter group of the parameter segment: after the maximum number of orders,
		/// the minimum number of signatures and, from FinTS 3.0 on, the security class.
		/// </summary>
		private int _ParamDEG
		{
			get { return (FinTSVersion >= 300) ? 5 : 4; }
		}

		private FinContact m_aContact;
		private FinOrderSegmentInfo m_aSegmentInfo;
		private FinSegment m_aParamSegment;
	}
}
