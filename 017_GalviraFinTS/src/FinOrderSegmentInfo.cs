namespace Galvira.FinTS
{
	/// <summary>
	/// One supported version of an order: the order segment type (e.g. "HKSAL"), the type of
	/// its parameter segment in the BPD (e.g. "HISALS"), the segment version, the lowest FinTS
	/// version it is used with (201, 210, 220, 300) and whether the order account is written as
	/// an international account (IBAN, BIC).
	/// </summary>
	public sealed class FinOrderSegmentInfo
	{
		public FinOrderSegmentInfo(string sOrderSegmentType, string sParamSegmentType, int nSegmentVersion, int nFinTSVersion)
			: this(sOrderSegmentType, sParamSegmentType, nSegmentVersion, nFinTSVersion, false)
		{
		}

		public FinOrderSegmentInfo(string sOrderSegmentType, string sParamSegmentType, int nSegmentVersion, int nFinTSVersion,
			bool fIntlAcct)
		{
			m_sOrderSegmentType = sOrderSegmentType;
			m_sParamSegmentType = sParamSegmentType;
			m_nSegmentVersion = nSegmentVersion;
			m_nFinTSVersion = nFinTSVersion;
			m_fIntlAcct = fIntlAcct;
		}

		internal string OrderSegmentType
		{
			get { return m_sOrderSegmentType; }
		}

		internal string ParamSegmentType
		{
			get { return m_sParamSegmentType; }
		}

		internal int SegmentVersion
		{
			get { return m_nSegmentVersion; }
		}

		internal int FinTSVersion
		{
			get { return m_nFinTSVersion; }
		}

		internal bool IntlAcct
		{
			get { return m_fIntlAcct; }
		}

		private string m_sOrderSegmentType;
		private string m_sParamSegmentType;
		private int m_nSegmentVersion;
		private int m_nFinTSVersion;
		private bool m_fIntlAcct;
	}
}
