/*
 * Binds the outstanding-postdated order builder to single direct debit messages and the segment
 * pair HKDBS/HIDBSS; everything else is inherited.
 */
using Galvira.Sepa;

namespace Galvira.FinTS {
  public class FinSepaOutstandingPostdatedSingDirDebBuilder : FinSepaOutstandingPostdatedOrderBuilder {
    //------------------------------------------------------------------------
    public FinSepaOutstandingPostdatedSingDirDebBuilder(FinContact aContact)
      : base(aContact, SepaMessageType.SingleDirectDebit) {

      FinOrderSegmentInfo[] oInfos = new FinOrderSegmentInfo[] {
        new FinOrderSegmentInfo("HKDBS", "HIDBSS", 1, 300, true),
      };
      Init(oInfos);
    }
		//------------------------------------------------------------------------
	}
}
