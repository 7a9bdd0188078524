using System.Collections.Generic;

namespace Galvira.FinTS
{
	/// <summary>
	/// Builds the TAN order HKTAN for the two-step TAN procedures the bank offers in HITANS.
	/// </summary>
	public class FinTanBuilder : FinOrderBuilder
	{
		public FinTanBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.Giro)
		{
			Init(new FinOrderSegmentInfo[] {
				new FinOrderSegmentInfo("HKTAN", "HITANS", 7, 300),
				new FinOrderSegmentInfo("HKTAN", "HITANS", 6, 300),
				new FinOrderSegmentInfo("HKTAN", "HITANS", 5, 300),
				new FinOrderSegmentInfo("HKTAN", "HITANS", 4, 300),
				new FinOrderSegmentInfo("HKTAN", "HITANS", 3, 220),
				new FinOrderSegmentInfo("HKTAN", "HITANS", 2, 220),
				new FinOrderSegmentInfo("HKTAN", "HITANS", 1, 220) });

			if (IsSupported)
			{
				// The parameters start with: one-step procedure allowed, more than one TAN order
				// per message allowed, order hash procedure, and up to version 2 the security
				// profile of the bank signature. The procedures follow one after the other.
				int nParam = (SegmentVersion <= 2) ? 5 : 4;
				while (GetStringParameter(nParam) != null)
				{
					FinTanProcessParameters aTanProc = new FinTanProcessParameters(this, nParam);
					m_vTanProcs.Add(aTanProc);
					nParam += aTanProc.Length;
				}
			}
		}

		/// <summary>
		/// All TAN procedures the bank offers.
		/// </summary>
		internal IList<FinTanProcessParameters> TanProcessParameters
		{
			get { return m_vTanProcs; }
		}

		/// <summary>
		/// Returns the procedure with the given security function, or null.
		/// </summary>
		public FinTanProcessParameters FindTanProcessParameters(int nSecurityFunction)
		{
			foreach (FinTanProcessParameters aTanProc in m_vTanProcs)
			{
				if (aTanProc.SecurityFunction == nSecurityFunction)
					return aTanProc;
			}
			return null;
		}

		/// <summary>
		/// Builds a TAN order.
		/// </summary>
		/// <param name="aTanProc">The TAN procedure used.</param>
		/// <param name="aOrder">The order the TAN is for; may be null for TAN process 4.</param>
		/// <param name="nTanProcess">1: challenge for the order hash; 4: announces the order sent in the
		/// same message; 2: sends the TAN for the order reference of the earlier step.</param>
		/// <param name="aTanInfo">TAN media name for process 1 and 4, order reference for process 2.</param>
		/// <param name="fFurtherTanFollows">Process 2: another TAN follows for the same order.</param>
		public FinTan Build(FinTanProcessParameters aTanProc, FinOrder aOrder, int nTanProcess, FinTanInfo aTanInfo, bool fFurtherTanFollows)
		{
			FinSegment aHKTAN = BuildOrderSegment();
			int nVersion = SegmentVersion;

			// positions of the elements, which move with the version
			int nSegTypeDEG = 3, nAcctDEG = 4, nHashDEG = 5, nRefDEG = 6, nFurtherDEG = 8, nClassDEG = 0, nParamDEG = 0, nMediaDEG = 0;
			switch (nVersion)
			{
				case 1:  nSegTypeDEG = 0; nAcctDEG = 0; nHashDEG = 3; nRefDEG = 4; nFurtherDEG = 6; break;
				case 2:  nClassDEG = 9;  nParamDEG = 10; break;
				case 3:  nClassDEG = 10; nParamDEG = 11; break;
				case 4:  nClassDEG = 10; nParamDEG = 11; nMediaDEG = 12; break;
				case 5:  nClassDEG = 11; nParamDEG = 12; nMediaDEG = 13; break;
				default: nFurtherDEG = 7; nClassDEG = 10; nParamDEG = 11; nMediaDEG = 12; break;
			}

			aHKTAN.SetIntegerElement(2, 1, nTanProcess);
			if (nTanProcess == 2)
			{
				aHKTAN.SetStringElement(nRefDEG, 1, (aTanInfo != null) ? aTanInfo.OrderRef : null);
				aHKTAN.SetBoolElement(nFurtherDEG, 1, fFurtherTanFollows);
			}
			else
			{
				if (aOrder != null)
				{
					if (nSegTypeDEG > 0)
						aHKTAN.SetStringElement(nSegTypeDEG, 1, aOrder.OrderType);
					if (nAcctDEG > 0 && aTanProc != null && aTanProc.PrincipalAcctReqd)
					{
						if (nVersion >= 5)
							aHKTAN.SetIntlAccount(nAcctDEG, 1, aOrder.OrderAcct, SepaDomesticAcctAllowed);
						else
							aHKTAN.SetAccount(nAcctDEG, true, aOrder.OrderAcct);
					}
					if (nTanProcess == 1)
						aHKTAN.SetBinaryElement(nHashDEG, 1, _HashOrder(aOrder));
					if (nClassDEG > 0 && aTanProc != null && aTanProc.ChallengeClassReqd && aOrder.OrderVisualizationClass != 0)
					{
						aHKTAN.SetIntegerElement(nClassDEG, 1, aOrder.OrderVisualizationClass);
						int nGD = 1;
						foreach (FinDataElement aParameter in aOrder.OrderVisualizationParameters)
						{
							if (aParameter != null)
								aHKTAN.SetStringElement(nParamDEG, nGD, aParameter.Text);
							nGD++;
						}
					}
				}
				if (nMediaDEG > 0 && aTanInfo != null)
					aHKTAN.SetStringElement(nMediaDEG, 1, aTanInfo.TanMediaName);
			}

			return new FinTan(aHKTAN, aTanInfo);
		}

		/// <summary>
		/// The order hash with the procedure the bank names in its parameters (1: RIPEMD-160,
		/// 2: SHA-1), null for none.
		/// </summary>
		private byte[] _HashOrder(FinOrder aOrder)
		{
			int nHashProc = GetIntegerParameter(3);
			IFinHashAlgorithm aHash = FinHashAlgorithmFactory.CreateHashAlgorithm(
				(nHashProc == 1) ? FinHash.RipeMD160 : (nHashProc == 2) ? FinHash.Sha1 : FinHash.None);
			if (aHash == null)
				return null;
			aHash.Initialise();
			aHash.Hash(aOrder.OrderSegment.GenerateBytes());
			return aHash.Finalise();
		}

		private List<FinTanProcessParameters> m_vTanProcs = new List<FinTanProcessParameters>();
	}
}
