/*
 * Holds the standing orders returned for an HKCDB query. After execution, OnExecuteComplete
 * converts every response segment into a FinSepaSto with its ordering account, SEPA format and
 * payload, bank order ID, schedule details and, when present, interruption data; AllSepaStos stays
 * null until then. InsertScrollRef writes a scroll reference into the order segment's break-point
 * element.
 */
using System;

namespace Galvira.FinTS
{
	/// <summary>
	/// German standing order query using SEPA (HKCDB)
	/// </summary>
	public class FinSepaAllSto : FinOrder
	{
        #region Properties

        public FinSepaSto[] AllSepaStos
        {
            get { return m_vaAllSepaStos; }
        }
		#endregion
		#region Data members

        FinSepaSto[] m_vaAllSepaStos;
        #endregion
        #region Constructor

		public FinSepaAllSto(FinSegment aOrderSegment)
			: base(aOrderSegment, "FinSepaAllSto")
		{
		}
		#endregion
        #region Base class overrides

        protected override void OnExecuteComplete()
        {
            int nSegments = ResponseSegments.Count;
            // The array is sized to the response segment count and each segment fills the slot at
            // its own index, with no filtering by segment type.
            m_vaAllSepaStos = new FinSepaSto[nSegments];

            for (int i = 0; i < nSegments; i++)
            {
                FinSegment aSeg = ResponseSegments[i];
                FinSepaSto aSto = new FinSepaSto();

                // remember our order account
                aSto.OrderingCustAcct = aSeg.GetIntlAccount((int)FinSepaAllStoSegment.OrderingCustomerAcct, 1);

                // remember our SEPA buffer (SEPA format and data):
                aSto.SepaFormat = aSeg.GetStringElement((int)FinSepaAllStoSegment.SepaFormat, 1);
                aSto.SepaBuffer = aSeg.GetBinaryElement((int)FinSepaAllStoSegment.SepaBuffer, 1);
                aSto.OrderID = aSeg.GetStringElement((int)FinSepaAllStoSegment.InternalOrderID, 1);

                m_vaAllSepaStos[i] = aSto;

                FinStoDetails aDetails = new FinStoDetails();
                aSto.Details = aDetails;

                aDetails.ExecuteFirstTimeOn = aSeg.GetDateElement((int)FinSepaAllStoSegment.Details, (int)FinSepaStandingOrderDetails.ExecuteFirstTimeOn);
                // The time unit arrives as a string; only a value of exactly one character is
                // converted, by casting that character to FinStoTimeUnit, so a missing or longer
                // value leaves TimeUnit unset.
                string sTimeUnit = aSeg.GetStringElement((int)FinSepaAllStoSegment.Details, (int)FinSepaStandingOrderDetails.TimeUnit);
                if (sTimeUnit != null && sTimeUnit.Length == 1)
                    aDetails.TimeUnit = (FinStoTimeUnit)sTimeUnit[0];

                aDetails.PeriodLen = aSeg.GetIntegerElement((int)FinSepaAllStoSegment.Details, (int)FinSepaStandingOrderDetails.TimeUnitMultiplier);
                aDetails.ExecDay = aSeg.GetIntegerElement((int)FinSepaAllStoSegment.Details, (int)FinSepaStandingOrderDetails.ExecutionDay);

                aDetails.LastScheduledDate = aSeg.GetDateElement((int)FinSepaAllStoSegment.Details, (int)FinSepaStandingOrderDetails.LastTimeScheduled);

                // The interruption group is optional: when the segment's highest DEG is below
                // OptionalTimeline, Interruption is never assigned, so callers must check it
                // before use.
                if (aSeg.MaxDEG >= (int)FinSepaAllStoSegment.OptionalTimeline)
                {
                    // remember our order interruption info (if available):
                    FinStoInterruption aInterruption = new FinStoInterruption();
                    aSto.Interruption = aInterruption;

                    aInterruption.AnnualInterruption = aSeg.GetBoolElement((int)FinSepaAllStoSegment.OptionalTimeline, (int)FinStoFields.AnnualInterruption);
                    aInterruption.InterruptionFrom = aSeg.GetDateElement((int)FinSepaAllStoSegment.OptionalTimeline, (int)FinStoFields.StoInterruptedFrom);
                    aInterruption.InterruptionTo = aSeg.GetDateElement((int)FinSepaAllStoSegment.OptionalTimeline, (int)FinStoFields.StoInterruptedTo);
                    aInterruption.PaymtSkippedNo = aSeg.GetIntegerElement((int)FinSepaAllStoSegment.OptionalTimeline, (int)FinStoFields.NoPaymtsSkipped);
                    aInterruption.DifferingAmt = aSeg.GetAmount((int)FinSepaAllStoSegment.OptionalTimeline, (int)FinStoFields.Amt);
                }

                m_vaAllSepaStos[i] = aSto;
            }
        }

        protected override bool InsertScrollRef(string sScrollRef)
        {
            if (sScrollRef == null)
                throw new ArgumentNullException();

            // A scroll reference must hold 1 to FinMaxLen.ScrollRef characters; an empty or
            // overlong value raises ArgumentOutOfRangeException before the segment is touched.
            if (sScrollRef.Length == 0 || sScrollRef.Length > (int)FinMaxLen.ScrollRef)
                throw new ArgumentOutOfRangeException();

            // The reference goes into the first element of the SupportBreakPoint DEG, and true
            // reports that it was inserted.
            OrderSegment.SetStringElement((int)FinSepaAllStoSegment.SupportBreakPoint, 1, sScrollRef);
            return true;
        }
        #endregion
	}
}
