/*
 * Builds HKKAU orders: the constructor registers segment versions 2 and 1, and Build fills one
 * account's order segment and wraps it in a FinAcctStmtOrder, which decodes the replies.
 */
namespace Galvira.FinTS
{
    /// <summary>
    /// Provides classes and methods to build an HKKAU order that is supported by the FinTS API.
    /// </summary>

    public class FinAcctStmtListBuilder : FinOrderBuilder
    {
        public FinAcctStmtListBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.Giro)
        {
            FinOrderSegmentInfo[] tOrderTypes = new FinOrderSegmentInfo[]
			{
				new FinOrderSegmentInfo("HKKAU", "HIKAUS", 2, 300, true),
				new FinOrderSegmentInfo("HKKAU", "HIKAUS", 1, 300)
			};

            Init(tOrderTypes);
        }


        public FinAcctStmtOrder Build(FinAcct aOrderAcct, int nMaxNoEntries, string sScrollRef)
        {
            FinSegment tOrder = BuildOrderSegment(aOrderAcct);
            
            // Zero and null mean omitted; iDEG still advances, so the scroll reference stays in
            // group 4, where InsertScrollRef also writes it.
            int iDEG = 3;
            if (nMaxNoEntries != 0)
            {
                tOrder.SetIntegerElement(iDEG, 1, nMaxNoEntries);
            }
            iDEG++;
            if (sScrollRef != null)
            {
                tOrder.SetStringElement(iDEG, 1, sScrollRef);
            }
            iDEG++;

            return new FinAcctStmtOrder(tOrder);
        }
    }
}
