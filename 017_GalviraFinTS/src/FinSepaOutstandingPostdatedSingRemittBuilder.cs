/*
 * Binds the outstanding-postdated order builder to single credit transfer messages and the segment
 * pair HKCSB/HICSBS; everything else is inherited.
 */
using Galvira.Sepa;

namespace Galvira.FinTS {
  /// <summary>FinOrderBuilder for HICSBS segment.</summary>
  public class FinSepaOutstandingPostdatedSingRemittBuilder : FinSepaOutstandingPostdatedOrderBuilder {
    //------------------------------------------------------------------------
    public FinSepaOutstandingPostdatedSingRemittBuilder(FinContact aContact)
      : base(aContact, SepaMessageType.SingleCreditTransfer) {

      FinOrderSegmentInfo[] oInfos = new FinOrderSegmentInfo[] {
        new FinOrderSegmentInfo("HKCSB", "HICSBS", 1, 300, true),
      };
      Init(oInfos);
    }
		//------------------------------------------------------------------------
	}
}
