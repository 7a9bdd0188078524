using System.Text;

namespace Galvira.FinTS
{
	/// <summary>
	/// A TAN order (HKTAN). After execution it holds the challenge the bank returned in HITAN,
	/// and its TanInfo holds the order reference for the next step.
	/// </summary>
	public class FinTan : FinOrder
	{
		internal FinTan(FinSegment aHKTAN, FinTanInfo aTanInfo)
			: base(aHKTAN, "FinTan")
		{
			m_aTanInfo = (aTanInfo != null) ? aTanInfo : new FinTanInfo();
		}

		public FinTanInfo TanInfo
		{
			get { return m_aTanInfo; }
		}

		/// <summary>
		/// The challenge, or null when the bank sent none.
		/// </summary>
		public FinChallengeInfo ChallengeInfo
		{
			get { return m_aChallengeInfo; }
		}

		protected override void OnExecuteComplete()
		{
			m_aChallengeInfo = null;
			FinSegment aHITAN = ResponseSegments.FindSegment("HITAN", 0);
			if (aHITAN == null)
				return;

			string sOrderRef = aHITAN.GetStringElement(4, 1);
			if (sOrderRef != null)
				m_aTanInfo.OrderRef = sOrderRef;

			int nVersion = aHITAN.Version;
			string sChallenge = aHITAN.GetStringElement(5, 1);
			FinByteBuffer aHHDUC = (nVersion >= 4) ? aHITAN.GetBinaryElement(6, 1) : null;
			if ((sChallenge == null || sChallenge == "nochallenge") && aHHDUC == null)
				return;

			FinChallengeInfo aInfo = new FinChallengeInfo();
			aInfo.Challenge = sChallenge;
			int nValidityDEG = (nVersion >= 4) ? 7 : 6;
			aInfo.ChallengeExpiryDate = aHITAN.GetDateElement(nValidityDEG, 1);
			aInfo.ChallengeExpiryTime = aHITAN.GetTimeElement(nValidityDEG, 2);
			if (aHHDUC != null)
			{
				aInfo.ChallengeBinary = aHHDUC;
				aInfo.ChallengeMatrixCode = _GetMatrixCode(aHHDUC.ToArray());
				if (aInfo.ChallengeMatrixCode == null)
					aInfo.ChallengeHHDUC = aHHDUC.ToString(Encoding.Latin1);
			}
			m_aChallengeInfo = aInfo;
		}

		/// <summary>
		/// A matrix code (photoTAN) comes as: length of the MIME type (2 bytes, high byte
		/// first), the MIME type "image/...", length of the image (2 bytes), the image.
		/// </summary>
		private static byte[] _GetMatrixCode(byte[] vb)
		{
			if (vb.Length < 4)
				return null;
			int nMimeLength = (vb[0] << 8) | vb[1];
			if (2 + nMimeLength + 2 > vb.Length || !Encoding.ASCII.GetString(vb, 2, nMimeLength).StartsWith("image/"))
				return null;
			int nImageOffset = 2 + nMimeLength + 2;
			int nImageLength = (vb[nImageOffset - 2] << 8) | vb[nImageOffset - 1];
			if (nImageOffset + nImageLength > vb.Length)
				return null;
			byte[] vbImage = new byte[nImageLength];
			System.Buffer.BlockCopy(vb, nImageOffset, vbImage, 0, nImageLength);
			return vbImage;
		}

		private FinTanInfo m_aTanInfo;
		private FinChallengeInfo m_aChallengeInfo;
	}
}
