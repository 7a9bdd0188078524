/*
 * Instant payment order whose execution result records the bank's order ID, cancellation code and
 * order status. OnExecuteComplete reads them from the single ResponseSegment, which may be either
 * an HIIPZ or an HIIPS segment, each with its own element layout.
 */
using System;

namespace Galvira.FinTS
{
    /// <summary>
    /// German instant payment order (HKIPZ).
    /// </summary>
    public class FinSepaInstPaymt : FinOrder
    {
        #region Properties

        public FinSepaCancellationCode CancellationCode
        {
            get { return m_nCancellationCode; }
        }

        public FinSepaOrderStatus OrderStatus
        {
            get { return m_nOrderStatus; }
        }
        #endregion
        #region Data members

        private FinSepaCancellationCode m_nCancellationCode;
        private FinSepaOrderStatus m_nOrderStatus;
        #endregion
        #region Constructor

        public FinSepaInstPaymt(FinSegment aOrderSegment)
            : base(aOrderSegment, "FinSepaInstPaymt")
        {
        }
        #endregion
        #region Base class overrides

        protected override void OnExecuteComplete()
        {
            FinSegment seg = ResponseSegment;
            // With no response segment, or one of another type, nothing is set: CancellationCode
            // and OrderStatus keep their zero default and SetOrderID is not called.
            if (seg != null)
            {
                string sType = seg.Type;
                if (sType == FinSegName.HIIPZ)
                {
                    SetOrderID(seg.GetStringElement((int)FinSepaInstPaymtConfirmSegment.InternalOrderID, 1));
                    // The integer elements are cast straight to the enums, so a code the enum does
                    // not name is kept as its raw number.
                    m_nCancellationCode = (FinSepaCancellationCode)seg.GetIntegerElement(
                        (int)FinSepaInstPaymtConfirmSegment.MD02CANCELLATIONCODE, 1);
                    m_nOrderStatus = (FinSepaOrderStatus)seg.GetIntegerElement(
                        (int)FinSepaInstPaymtConfirmSegment.MD04ORDERSTATUS, 1);
                }
                else if (sType == FinSegName.HIIPS)
                {
                    // HIIPS carries the same three values as HIIPZ, but at positions taken from
                    // FinSepaInstPaymtResponseSegment.
                    SetOrderID(seg.GetStringElement((int)FinSepaInstPaymtResponseSegment.InternalOrderID, 1));
                    m_nCancellationCode = (FinSepaCancellationCode)seg.GetIntegerElement(
                        (int)FinSepaInstPaymtResponseSegment.MD02CANCELLATIONCODE, 1);
                    m_nOrderStatus = (FinSepaOrderStatus)seg.GetIntegerElement(
                        (int)FinSepaInstPaymtResponseSegment.MD04ORDERSTATUS, 1);
                }
            }
        }
        #endregion
    }
}
