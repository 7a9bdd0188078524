/*
 * Builds a request for reclassification accounts on a giro account through the segment pair
 * HKCUB/HICUBS. Build fills DE3 with an entry limit when it is positive and DE4 with a scroll
 * reference when it is not null. The request is wrapped in a FinSepaReclassAcctList, which parses
 * the reply.
 */
using Galvira.Swift;

namespace Galvira.FinTS {
  /// <summary>
  /// Builds order for WithdrawalAccountInformationRequests.
  /// </summary>
	public class FinSepaReclassAcctListBuilder : FinOrderBuilder {
    //------------------------------------------------------------------------
    public FinSepaReclassAcctListBuilder(FinContact aContact)
      : base(aContact, FinAcctTypeClass.Giro) {

      FinOrderSegmentInfo[] oInfos = new FinOrderSegmentInfo[] {
        new FinOrderSegmentInfo("HKCUB", "HICUBS", 1, 300, true),
      };
      Init(oInfos);
    }

    public bool MaxEntriesAllowed {
      // Boolean bank parameter 1 of this segment.
      get { return GetBoolParameter(1); }
    }

    public FinSepaReclassAcctList Build(FinAcct aOrderAcct, int nMaxNoEntries, string sScrollRef) {
      FinSegment oSegment = BuildOrderSegment(aOrderAcct);

      // Zero or a negative limit leaves DE3 empty.
      if(nMaxNoEntries > 0)
        oSegment.SetIntegerElement(3, 1, nMaxNoEntries);

      // No length check is made here.
      if(sScrollRef != null)
        oSegment.SetStringElement(4, 1, sScrollRef);

      return new FinSepaReclassAcctList(oSegment);
    }
    //------------------------------------------------------------------------
  }
}
