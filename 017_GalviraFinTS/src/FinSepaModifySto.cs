/*
 * Order whose completion reads the response segment. The current order ID comes from DE2 and the
 * previous order ID from DE3. Without a response segment both stay unset, and OldOrderID stays
 * null.
 */
using Galvira.Swift;

namespace Galvira.FinTS {
  public class FinSepaModifySto : FinOrder {
    private string m_sOldOrderID;
    //------------------------------------------------------------------------
    public FinSepaModifySto(FinSegment aOrderSegment)
      : base(aOrderSegment, "FinSepaModifySto") {
    }

    public string OldOrderID {
      get { return m_sOldOrderID; }
    }

    protected override void OnExecuteComplete() {
      FinSegment oSegment = ResponseSegment;
      if(oSegment != null) {
        SetOrderID(oSegment.GetStringElement(2, 1));
        m_sOldOrderID = oSegment.GetStringElement(3, 1);
      }
    }

    //------------------------------------------------------------------------
  }
}
