/*
 * Result of an HKDSB query for direct debit indications. OnExecuteComplete keeps only HIDSB
 * response segments and fills one FinSepaDirectDebitIndication per segment through
 * SetSegmentHIDSB. DirectDebitIndications is null before execution and an empty array when no
 * HIDSB segment came back.
 */
using System;
using System.Collections.Generic;
using Galvira.Swift;

namespace Galvira.FinTS
{
    /// <summary>
    /// German direct debit indications using SEPA (HKDSB)
    /// </summary>
    public class FinSepaDirectDebitIndicationList : FinOrder
    {
        /// <summary>
        /// Returns the array of FinSepaDirectDebitIndication objects.
        /// </summary>
        public FinSepaDirectDebitIndication[] DirectDebitIndications
        {
            get { return m_vIndications; }
        }

        public FinSepaDirectDebitIndicationList(FinSegment aOrderSegment)
            : base(aOrderSegment, "FinSepaDirectDebitIndicationList")
        {
        }

        protected override void OnExecuteComplete()
        {
            int nSegments = ResponseSegments.Count;
            List<FinSepaDirectDebitIndication> vs = new List<FinSepaDirectDebitIndication>();

            for (int i = 0; i < nSegments; i++)
            {
                FinSegment aSeg = ResponseSegments[i];

                // Other segment types in the response are skipped, so the result may be shorter
                // than ResponseSegments while keeping the response order.
                if (aSeg.Type == FinSegName.HIDSB)
                {
                    FinSepaDirectDebitIndication aInd = new FinSepaDirectDebitIndication();
                    aInd.SetSegmentHIDSB(aSeg);

                    vs.Add(aInd);
                }
            }

            m_vIndications = vs.ToArray();
        }

        protected override bool InsertScrollRef(string sScrollRef)
        {
            if (sScrollRef == null)
                throw new ArgumentNullException();

            // Scroll references must be 1 to FinMaxLen.ScrollRef characters; a valid one goes into
            // the first SupportBreakPoint element of the order segment.
            if (sScrollRef.Length == 0 || sScrollRef.Length > (int)FinMaxLen.ScrollRef)
                throw new ArgumentOutOfRangeException();

            OrderSegment.SetStringElement((int)FinSepaDirectDebitIndicationListSegment.SupportBreakPoint, 1,
                sScrollRef);
            return true;
        }

        #region Data members

        FinSepaDirectDebitIndication[] m_vIndications;
        #endregion
    }
}
