namespace Galvira.FinTS
{
	/// <summary>
	/// Sends international remittances as a DTAZV file (HKAUB).
	/// </summary>
	public class FinInternationalRemittBuilder : FinOrderBuilder
	{
		public FinInternationalRemittBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.Giro)
		{
			Init(new FinOrderSegmentInfo[] {
				new FinOrderSegmentInfo("HKAUB", "HIAUBS", 2, 300),
				new FinOrderSegmentInfo("HKAUB", "HIAUBS", 1, 220) });
		}

		/// <param name="aOrderAcct">The ordering account.</param>
		/// <param name="aDTAZV">The DTAZV file.</param>
		/// <param name="sPayeeAcctID">Identification of the payee account, or null.</param>
		public FinOrder Build(FinAcct aOrderAcct, FinByteBuffer aDTAZV, string sPayeeAcctID)
		{
			FinSegment aSegment = BuildOrderSegment(aOrderAcct);
			aSegment.SetBinaryElement(3, 1, aDTAZV);
			aSegment.SetStringElement(4, 1, sPayeeAcctID);
			FinOrder aOrder = new FinOrder(aSegment, "FinOrder");
			aOrder.OrderAcct = aOrderAcct;
			return aOrder;
		}
	}
}
