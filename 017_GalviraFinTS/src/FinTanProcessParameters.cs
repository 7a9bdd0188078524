namespace Galvira.FinTS
{
	/// <summary>
	/// One two-step TAN procedure as the bank describes it in its HITANS parameter segment.
	/// </summary>
	public class FinTanProcessParameters
	{
		/// <summary>
		/// Reads the procedure that starts at order parameter nParam of the HITANS segment the
		/// builder chose; the positions of the fields depend on the segment version.
		/// </summary>
		internal FinTanProcessParameters(FinOrderBuilder aBuilder, int nParam)
		{
			int nVersion = aBuilder.SegmentVersion;
			int g = nParam;
			m_nSecurityFunction = aBuilder.GetIntegerParameter(g++);
			m_nTanProcess = aBuilder.GetIntegerParameter(g++);
			m_sTechnicalIdentification = aBuilder.GetStringParameter(g++);
			if (nVersion >= 4)
			{
				m_sZkaTanProc = aBuilder.GetStringParameter(g++);
				m_sZkaTanProcVersion = aBuilder.GetStringParameter(g++);
			}
			m_sName = aBuilder.GetStringParameter(g++);
			m_nMaxTanLength = aBuilder.GetIntegerParameter(g++);
			m_nTanFormat = aBuilder.GetIntegerParameter(g++);
			m_sChallengeLabel = aBuilder.GetStringParameter(g++);
			g++;							// maximum length of the return value text
			if (nVersion <= 5)
				g++;						// number of supported TAN lists
			g += 2;							// multiple TANs allowed, TAN time and dialog reference
			if (nVersion >= 2 && nVersion <= 5)
				g++;						// TAN list number required
			if (nVersion >= 2)
				g++;						// order cancellation allowed
			if (nVersion >= 4)
				g++;						// SMS charge account required
			if (nVersion >= 5)
				m_fPrincipalAcctReqd = aBuilder.GetIntegerParameter(g++) == 2;
			if (nVersion >= 2)
			{
				m_fChallengeClassReqd = aBuilder.GetBoolParameter(g++);
				g += 1;						// challenge value required / structured
			}
			if (nVersion >= 3)
			{
				g++;						// initialisation mode
				m_fTanMediaNameReqd = aBuilder.GetIntegerParameter(g++) == 2;
				if (nVersion >= 6)
					g++;					// HHD_UC response required
				m_nActiveTanMediaCount = aBuilder.GetIntegerParameter(g++);
			}
			if (nVersion >= 7)
				g += 5;						// decoupled procedure: polling counts and delays, confirmation
			m_nLength = g - nParam;
		}

		/// <summary>
		/// Security function code (900 to 997) that selects this procedure.
		/// </summary>
		public int SecurityFunction
		{
			get { return m_nSecurityFunction; }
		}

		/// <summary>
		/// TAN process: 1 (challenge for the order hash) or 2 (order and HKTAN in one message).
		/// </summary>
		public int TanProcess
		{
			get { return m_nTanProcess; }
		}

		public string TechnicalIdentification
		{
			get { return m_sTechnicalIdentification; }
		}

		public string ZkaTanProc
		{
			get { return m_sZkaTanProc; }
		}

		public string ZkaTanProcVersion
		{
			get { return m_sZkaTanProcVersion; }
		}

		public string Name
		{
			get { return m_sName; }
		}

		public int MaxTanLength
		{
			get { return m_nMaxTanLength; }
		}

		/// <summary>
		/// 1: numeric, 2: alphanumeric.
		/// </summary>
		public int TanFormat
		{
			get { return m_nTanFormat; }
		}

		/// <summary>
		/// Text to show beside the challenge.
		/// </summary>
		public string ChallengeLabel
		{
			get { return m_sChallengeLabel; }
		}

		public bool TanMediaNameReqd
		{
			get { return m_fTanMediaNameReqd; }
		}

		public int ActiveTanMediaCount
		{
			get { return m_nActiveTanMediaCount; }
		}

		internal bool ChallengeClassReqd
		{
			get { return m_fChallengeClassReqd; }
		}

		internal bool PrincipalAcctReqd
		{
			get { return m_fPrincipalAcctReqd; }
		}

		/// <summary>
		/// Number of group elements the procedure takes in HITANS.
		/// </summary>
		internal int Length
		{
			get { return m_nLength; }
		}

		/// <summary>
		/// The TAN media class (HKTAB) that serves this procedure: "G" for TAN generators
		/// (chipTAN), "M" for mobile phones (mobileTAN), "L" for TAN lists, else "A" (all).
		/// </summary>
		public string GetTanMediaClass()
		{
			string sZka = (m_sZkaTanProc != null) ? m_sZkaTanProc.ToUpperInvariant() : "";
			if (sZka.StartsWith("HHD"))
				return "G";
			if (sZka == "MOBILETAN")
				return "M";
			if (sZka == "ITAN")
				return "L";
			return "A";
		}

		private int m_nSecurityFunction;
		private int m_nTanProcess;
		private string m_sTechnicalIdentification;
		private string m_sZkaTanProc;
		private string m_sZkaTanProcVersion;
		private string m_sName;
		private int m_nMaxTanLength;
		private int m_nTanFormat;
		private string m_sChallengeLabel;
		private bool m_fTanMediaNameReqd;
		private int m_nActiveTanMediaCount;
		private bool m_fChallengeClassReqd;
		private bool m_fPrincipalAcctReqd;
		private int m_nLength;
	}
}
