using System.Collections.Generic;

namespace Galvira.FinTS
{
	/// <summary>
	/// A TAN procedure the user may choose: its security function, technical identification
	/// and name.
	/// </summary>
	public class FinTanProcInfo
	{
		internal FinTanProcInfo(FinTanProcessParameters aTanProc)
		{
			m_nSecurityFunction = aTanProc.SecurityFunction;
			m_sTechnicalIdentification = aTanProc.TechnicalIdentification;
			m_sName = aTanProc.Name;
		}

		public int SecurityFunction
		{
			get { return m_nSecurityFunction; }
		}

		public string TechnicalIdentification
		{
			get { return m_sTechnicalIdentification; }
		}

		public override string ToString()
		{
			return (m_sName != null) ? m_sName : m_sTechnicalIdentification;
		}

		/// <summary>
		/// The TAN procedures of the bank (HITANS) that the last answer of the bank (status
		/// 3920) allows for the user; empty when the contact has no BPD yet.
		/// </summary>
		public static FinTanProcInfo[] GetAllowedTanProcs(FinContact aContact)
		{
			List<FinTanProcInfo> vTanProcs = new List<FinTanProcInfo>();
			FinTanBuilder aTanBuilder = aContact.TanBuilder;
			if (aTanBuilder != null && aTanBuilder.IsSupported)
			{
				foreach (FinTanProcessParameters aTanProc in aTanBuilder.TanProcessParameters)
				{
					if (aContact.IsAllowedSecurityFunction(aTanProc.SecurityFunction))
						vTanProcs.Add(new FinTanProcInfo(aTanProc));
				}
			}
			return vTanProcs.ToArray();
		}

		/// <summary>
		/// Display name of a TAN procedure known only by its technical identification; null
		/// stands for the bank's default procedure.
		/// </summary>
		public static string GetTanProcName(string sTanProcID, string sBankCode)
		{
			return (sTanProcID != null) ? sTanProcID : "PIN/TAN";
		}

		private int m_nSecurityFunction;
		private string m_sTechnicalIdentification;
		private string m_sName;
	}
}
