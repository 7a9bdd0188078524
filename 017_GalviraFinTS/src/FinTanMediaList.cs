using System.Collections.Generic;

namespace Galvira.FinTS
{
	/// <summary>
	/// The order HKTAB: lists the user's TAN media.
	/// </summary>
	public class FinTanMediaList : FinOrder
	{
		internal FinTanMediaList(FinContact aContact, FinSegment aOrderSegment)
			: base(aOrderSegment, "FinTanMediaList")
		{
			m_aContact = aContact;
		}

		public FinTanMedia[] TanMedias
		{
			get { return m_vaTanMedias; }
		}

		protected override void OnExecuteComplete()
		{
			List<FinTanMedia> vTanMedias = new List<FinTanMedia>();
			foreach (FinSegment aHITAB in ResponseSegments)
			{
				if (aHITAB.Type != "HITAB")
					continue;
				// element 2 is the TAN usage option, each medium fills one group from 3 on
				for (int nDEG = 3; nDEG <= aHITAB.MaxDEG; nDEG++)
					vTanMedias.Add(new FinTanMedia(aHITAB, nDEG));
			}
			m_vaTanMedias = vTanMedias.ToArray();
			m_aContact.TanMedias = m_vaTanMedias;
		}

		private FinContact m_aContact;
		private FinTanMedia[] m_vaTanMedias;
	}

	/// <summary>
	/// Builds the order HKTAB.
	/// </summary>
	public class FinTanMediaListBuilder : FinOrderBuilder
	{
		public FinTanMediaListBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.Giro)
		{
			Init(new FinOrderSegmentInfo[] {
				new FinOrderSegmentInfo("HKTAB", "HITABS", 5, 300),
				new FinOrderSegmentInfo("HKTAB", "HITABS", 4, 300) });
		}

		/// <param name="nTanMediaType">All, active or available media.</param>
		/// <param name="sTanMediaClass">TAN media class, e.g. "A" (all), "G" or "M".</param>
		public FinTanMediaList Build(FinTanMediaType nTanMediaType, string sTanMediaClass)
		{
			FinSegment aSegment = BuildOrderSegment();
			aSegment.SetIntegerElement(2, 1, (int)nTanMediaType);
			aSegment.SetStringElement(3, 1, (sTanMediaClass != null) ? sTanMediaClass : "A");
			return new FinTanMediaList(Contact, aSegment);
		}
	}
}
