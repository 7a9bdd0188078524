namespace Galvira.FinTS
{
	/// <summary>
	/// One TAN medium of the user (HITAB): TAN generator card, mobile phone or TAN list.
	/// </summary>
	public class FinTanMedia
	{
		public FinTanMedia()
		{
		}

		/// <summary>
		/// Reads the medium from one group of a HITAB segment (version 4 or 5).
		/// </summary>
		internal FinTanMedia(FinSegment aHITAB, int nDEG)
		{
			int g = 1;
			m_sTanMediaClass = aHITAB.GetStringElement(nDEG, g++);
			m_nTanMediaStatus = (FinTanMediaStatus)aHITAB.GetIntegerElement(nDEG, g++);
			if (aHITAB.Version >= 5)
				g++;						// security function
			m_sCardNumber = aHITAB.GetStringElement(nDEG, g++);
			m_sCardSequenceNumber = aHITAB.GetStringElement(nDEG, g++);
			g += 1 + 4 + 2 + 1;				// card type, account, valid from/until, TAN list number
			m_sTanMediaName = aHITAB.GetStringElement(nDEG, g++);
			m_sMobilePhoneNumberMasked = aHITAB.GetStringElement(nDEG, g++);
			m_sMobilePhoneNumber = aHITAB.GetStringElement(nDEG, g++);
		}

		public string TanMediaName
		{
			get { return m_sTanMediaName; }
			set { m_sTanMediaName = value; }
		}

		/// <summary>
		/// "G": TAN generator, "M": mobile phone, "L": TAN list, "S": secoder.
		/// </summary>
		public string TanMediaClass
		{
			get { return m_sTanMediaClass; }
			set { m_sTanMediaClass = value; }
		}

		public FinTanMediaStatus TanMediaStatus
		{
			get { return m_nTanMediaStatus; }
			set { m_nTanMediaStatus = value; }
		}

		public bool IsActive
		{
			get { return m_nTanMediaStatus == FinTanMediaStatus.Active || m_nTanMediaStatus == FinTanMediaStatus.ActiveFollowupCard; }
		}

		public string CardNumber
		{
			get { return m_sCardNumber; }
		}

		public string CardSequenceNumber
		{
			get { return m_sCardSequenceNumber; }
		}

		public string MobilePhoneNumber
		{
			get { return m_sMobilePhoneNumber; }
			set { m_sMobilePhoneNumber = value; }
		}

		public string MobilePhoneNumberMasked
		{
			get { return m_sMobilePhoneNumberMasked; }
			set { m_sMobilePhoneNumberMasked = value; }
		}

		/// <summary>
		/// The name, with the phone number when there is one, as offered for selection.
		/// </summary>
		public override string ToString()
		{
			string sNumber = (m_sMobilePhoneNumber != null) ? m_sMobilePhoneNumber : m_sMobilePhoneNumberMasked;
			return (sNumber != null) ? m_sTanMediaName + " (" + sNumber + ")" : m_sTanMediaName;
		}

		private string m_sTanMediaName;
		private string m_sTanMediaClass;
		private FinTanMediaStatus m_nTanMediaStatus;
		private string m_sCardNumber;
		private string m_sCardSequenceNumber;
		private string m_sMobilePhoneNumber;
		private string m_sMobilePhoneNumberMasked;
	}
}
