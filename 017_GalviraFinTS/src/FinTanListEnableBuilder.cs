namespace Galvira.FinTS
{
	/// <summary>Enables a new TAN list (HKTLF).</summary>
	public class FinTanListEnableBuilder : FinOrderBuilder
	{
		public FinTanListEnableBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.Giro)
		{
			Init(new FinOrderSegmentInfo[] {
				new FinOrderSegmentInfo("HKTLF", "HITLFS", 1, 300) });
		}

		/// <summary>The bank wants the number of the new TAN list.</summary>
		public bool TanListNoReqd
		{
			get { return GetBoolParameter(1); }
		}

		/// <summary>The bank wants a TAN of the new list.</summary>
		public bool TanListTanReqd
		{
			get { return GetBoolParameter(2); }
		}

		/// <param name="sTanListNo">Number of the new TAN list, or null.</param>
		/// <param name="sTanListTan">A TAN of the new list, or null.</param>
		public FinOrder Build(string sTanListNo, string sTanListTan)
		{
			FinSegment aOrderSegment = BuildOrderSegment();
			aOrderSegment.SetStringElement(2, 1, sTanListNo);
			aOrderSegment.SetStringElement(3, 1, sTanListTan);
			return new FinOrder(aOrderSegment, "FinOrder");
		}
	}
}
