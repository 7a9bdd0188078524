using System;

namespace Galvira.FinTS
{
    /// <summary>
    /// Represents a business transaction Request Account Balance (FinAcctBal) FinTS order.
    /// </summary>
    public class FinAcctBal : FinOrder
    {
        /// <summary>
        /// Initializes a new <see cref="FinAcctBal"/> order instance with the specified order segment.
        /// </summary>
        /// <param name="aOrderSegment">Payload segment the order takes for creating a FinTS message.</param>
        public FinAcctBal(FinSegment aOrderSegment) : base(aOrderSegment, "FinAcctBal")
        {
        }


        /// <summary>
        /// Gets an array of <see cref="FinAcctBalResp"/> instances representing the response Balance (HISAL) segments to the order. 
        /// </summary>
        public FinAcctBalResp[] AcctBals
        {
            get { return m_vaAcctBals; }
        }


        /// <summary>
        /// The scroll reference sits in a different element position depending on segment version:
        /// element 6 below version 5, element 5 from version 5 on.
        /// </summary>
        protected override bool InsertScrollRef(string sScrollRef)
        {
            OrderSegment.SetStringElement((OrderSegment.Version < 5) ? 6 : 5, 1, sScrollRef);
            return true;
        }


        /// <summary>
        /// Each response segment becomes one FinAcctBalResp, so AcctBals has the same length and
        /// order as ResponseSegments.
        /// </summary>
        protected override void OnExecuteComplete()
        {
            int nCount = this.ResponseSegments.Count;
            m_vaAcctBals = new FinAcctBalResp[nCount];

            for (int i = 0; i < nCount; i++)
            {
                m_vaAcctBals[i] = new FinAcctBalResp(this.ResponseSegments[i]);
            }
        }

        //----------+----------+----------+----------+----------+----------+----------+----------+----------+----------+

        private FinAcctBalResp[] m_vaAcctBals;
    }
}
