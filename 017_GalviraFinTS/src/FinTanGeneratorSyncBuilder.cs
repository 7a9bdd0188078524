namespace Galvira.FinTS
{
	/// <summary>Synchronises the user's TAN generator (HKTSY) with the ATC and a TAN.</summary>
	public class FinTanGeneratorSyncBuilder : FinOrderBuilder
	{
		public FinTanGeneratorSyncBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.Giro)
		{
			Init(new FinOrderSegmentInfo[] {
				new FinOrderSegmentInfo("HKTSY", "HITSYS", 1, 300) });
		}

		/// <summary>The bank wants the number of the generator card.</summary>
		public bool CardNumberReqd
		{
			get { return GetBoolParameter(1); }
		}

		/// <summary>The bank wants the sequence number of the generator card.</summary>
		public bool CardSequenceNumberReqd
		{
			get { return GetBoolParameter(2); }
		}

		/// <param name="nAtc">Application transaction counter shown by the generator.</param>
		/// <param name="sAtcTan">TAN shown with the ATC.</param>
		/// <param name="sCardNumber">Card number, or null.</param>
		/// <param name="sCardSequenceNumber">Card sequence number, or null.</param>
		public FinOrder Build(int nAtc, string sAtcTan, string sCardNumber, string sCardSequenceNumber)
		{
			FinSegment aOrderSegment = BuildOrderSegment();
			aOrderSegment.SetIntegerElement(2, 1, nAtc);
			aOrderSegment.SetStringElement(3, 1, sAtcTan);
			aOrderSegment.SetStringElement(4, 1, sCardNumber);
			aOrderSegment.SetStringElement(5, 1, sCardSequenceNumber);
			return new FinOrder(aOrderSegment, "FinOrder");
		}
	}
}
