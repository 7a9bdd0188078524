using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// Information class to be filled by clients which implement the
	/// <see cref="IFinSecurityManager"/> interface in order to set the
	/// information for a challenge step.
	/// </summary>
	public class FinChallengeInfo
	{
		/// <summary>
		/// Challenge string.
		/// </summary>
		public string Challenge;
		/// Challenge expiry date.
		public SwiftDate ChallengeExpiryDate;
		/// Challenge expiry time.
		public SwiftTime ChallengeExpiryTime;
		/// Data for optical challenge as HHD code.
		public string ChallengeHHDUC;
		/// Data for optical challenge as HTML code.
		public string ChallengeHTML;
		/// Data for optical challenge as an image in binary format.
		public FinByteBuffer ChallengeBinary;
    /// Matrix code
    public byte[] ChallengeMatrixCode;
	}
}
