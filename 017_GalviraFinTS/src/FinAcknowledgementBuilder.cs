namespace Galvira.FinTS
{
    /// <summary>
    /// Provides classes and methods to build an HKQTG order that is supported by the FinTS API.
    /// </summary>

    public class FinAcknowledgementBuilder : FinOrderBuilder
    {
        public FinAcknowledgementBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.Giro)
        {
            FinOrderSegmentInfo[] tOrderTypes = new FinOrderSegmentInfo[]
			{
				new FinOrderSegmentInfo("HKQTG", "HIQTGS", 1, 300)
			};

            Init(tOrderTypes);
        }


        /// <summary>
        /// A null code sends the order without the binary element 2.
        /// </summary>
        public FinOrder Build(FinByteBuffer aAcknowledgementCode)
        {
            // No account is passed, because this order does not refer to an account.
            FinSegment tOrder = BuildOrderSegment();

            if (aAcknowledgementCode != null)
            {
                tOrder.SetBinaryElement(2, 1, aAcknowledgementCode);
            }

            return new FinOrder(tOrder, "FinOrder");
        }
    }
}
