/*
 * Binds the outstanding-postdated order builder to single direct debit messages and the segment
 * pair HKBBS/HIBBSS. Building and parameter access are inherited from
 * FinSepaOutstandingPostdatedOrderBuilder.
 */
using Galvira.Sepa;

namespace Galvira.FinTS {
  /// <summary>FinOrderBuilder for HIBBSS segment.</summary>
	public class FinSepaOutstandingPostdatedBusinessSingDirDebBuilder : FinSepaOutstandingPostdatedOrderBuilder {
    //------------------------------------------------------------------------
    public FinSepaOutstandingPostdatedBusinessSingDirDebBuilder(FinContact aContact)
      : base(aContact, SepaMessageType.SingleDirectDebit) {

      FinOrderSegmentInfo[] oInfos = new FinOrderSegmentInfo[] {
        new FinOrderSegmentInfo("HKBBS", "HIBBSS", 1, 300, true),
      };
      Init(oInfos);
    }
    //------------------------------------------------------------------------
	}
}
