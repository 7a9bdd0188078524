/*
 * Order that collects accounts from its responses. On completion, every group from DEG 3 to MaxDEG
 * of each response segment that yields an account is added to one list. A scroll reference for
 * continuation goes into DE4 of the order segment.
 */
using Galvira.Crypto;
using Galvira.Sepa;
using Galvira.Swift;
using System.Collections.Generic;
using System.Linq;

namespace Galvira.FinTS {
  /// <summary>
  /// Response to WithdrawalAccountInformationRequests.
  /// </summary>
	public class FinSepaReclassAcctList : FinOrder {
    //------------------------------------------------------------------------
    private List<FinAcct> m_vAcctList;

    public FinSepaReclassAcctList(FinSegment aHKCUB)
      : base(aHKCUB, "FinSepaReclassAcctList") {
      m_vAcctList = new List<FinAcct>();
    }

    public FinAcct[] AcctList {
      // Returns a new array on each call, so callers cannot change the internal list.
      get { return m_vAcctList.ToArray(); }
    }

    protected override void OnExecuteComplete() {
      // The list is never cleared, so accounts from every completion accumulate.
      foreach(var oResponseSegment in ResponseSegments) {
        for(int i = 3;i <= oResponseSegment.MaxDEG;i++) {
          var oAcct = oResponseSegment.GetIntlAccount(i, 1);
          if(oAcct != null) {
            // C# concatenation treats a null part as empty, so "A" + null gives "A".
            oAcct.HolderName = oResponseSegment.GetStringElement(i, 7) + oResponseSegment.GetStringElement(i, 8);
            m_vAcctList.Add(oAcct);
          }
        }
      }
    }

    protected override bool InsertScrollRef(string sScrollRef) {
      OrderSegment.SetStringElement(4, 1, sScrollRef);
      return true;
    }

    //------------------------------------------------------------------------
  }
}
