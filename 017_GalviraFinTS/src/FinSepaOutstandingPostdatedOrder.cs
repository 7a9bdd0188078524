/*
 * Order for a listing request. After execution, each response segment becomes one FinSepaRemitt in
 * Remitts, holding the account (DE2), format (DE3), buffer (DE4) and order ID (DE5). A scroll
 * reference for a continuation request is written to DE7 of the order segment.
 */
using Galvira.Sepa;
using Galvira.Swift;
using System;

namespace Galvira.FinTS {
  public class FinSepaOutstandingPostdatedOrder : FinOrder {
    //------------------------------------------------------------------------
    private FinSepaRemitt[] m_vaRemitts;

    //------------------------------------------------------------------------
    public FinSepaOutstandingPostdatedOrder(FinSegment aOrderSegment)
      : base(aOrderSegment, "FinSepaOutstandingPostdatedOrder") {
    }

    /// <summary>
    /// Null until execution completes.
    /// </summary>
    public FinSepaRemitt[] Remitts { get { return m_vaRemitts; } }

    protected override void OnExecuteComplete() {
       var nResponseSegments = ResponseSegments.Count;
      // Each completion replaces the array, so its length always equals the number of response
      // segments; with none, it is empty.
      m_vaRemitts = new FinSepaRemitt[nResponseSegments];
      for(var i = 0;i < nResponseSegments;i++) {
        var oSegment = ResponseSegments[i];
        var oRemitt = new FinSepaRemitt();
        oRemitt.OrderingCustAcct = oSegment.GetIntlAccount(2, 1);
        oRemitt.SepaFormat = oSegment.GetStringElement(3, 1);
        oRemitt.SepaBuffer = oSegment.GetBinaryElement(4, 1);
        oRemitt.OrderID = oSegment.GetStringElement(5, 1);
        m_vaRemitts[i] = oRemitt;
      }
    }

    protected override bool InsertScrollRef(string sScrollRef) {
      if(sScrollRef == null)
        throw new ArgumentNullException();
      // The reference must be 1 to 35 characters long; an empty or longer one throws
      // ArgumentOutOfRangeException.
      if(sScrollRef.Length == 0 || sScrollRef.Length > 35)
        throw new ArgumentOutOfRangeException();

      OrderSegment.SetStringElement(7, 1, sScrollRef);
      return true;
    }
    //------------------------------------------------------------------------
  }
}
