using System;
using Galvira.Swift;
using Galvira.Sepa;

namespace Galvira.FinTS
{
    /// <summary>
    /// Represents the FIN 'HKDAB' standing order
    /// request.
    /// </summary>
    public class FinAllSto : FinOrder
    {
        #region Public Properties

        /// <summary>
        /// Gets the list of all of the customer's standing orders on
        /// the account.
        /// </summary>
        public FinSto[] AllStos { get { return m_vaAllStos; } }

        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// This method is invoked when the order execution is complete.
        /// </summary>
        protected override void OnExecuteComplete()
        {
			// One response segment is expected per standing order, so the array length equals the
			// segment count; with no segments the result is an empty array, not null.
			int nStoCnt = this.ResponseSegments.Count;
			m_vaAllStos = new FinSto[nStoCnt];
			for (int nStoNo = 0; nStoNo < nStoCnt; nStoNo++)
			{
				FinSegment aTxDataSegment = this.ResponseSegments[nStoNo];
				// Only segment versions 3 and later carry a scheduled date, so FromSegment is told
				// whether to read it.
				bool fHasSchedDate = aTxDataSegment.Version >= 3;
				FinSto aSto = new FinSto();
				aSto.FromSegment(aTxDataSegment, fHasSchedDate);

				//
				// Extract data elements specific to STO request...
				//

				FinStoDetails aStoDetails = new FinStoDetails();
				// Details is always assigned, even when group 12 is empty, so callers can read it
				// without a null check.
				aSto.Details = aStoDetails;
				aStoDetails.ExecuteFirstTimeOn = aTxDataSegment.GetDateElement(12, 1); 
				string sTimeUnit = aTxDataSegment.GetStringElement(12, 2);
				// The time unit is stored as a single character and cast straight to the enum; any
				// other length leaves the default value in place.
				if (sTimeUnit != null && sTimeUnit.Length == 1)
					aStoDetails.TimeUnit = (FinStoTimeUnit)sTimeUnit[0];
				aStoDetails.PeriodLen = aTxDataSegment.GetIntegerElement(12, 3); 
				aStoDetails.ExecDay = aTxDataSegment.GetIntegerElement(12, 4); 
				aStoDetails.LastScheduledDate = aTxDataSegment.GetDateElement(12, 5);
				
				//
				// Extract TX params data elements from second data group...
				//
				if (aTxDataSegment.MaxDEG >= 13)
				{
					// Interruption stays null when the bank sends fewer than 13 data element
					// groups.
					FinStoInterruption aStoIntrp = new FinStoInterruption();
					aSto.Interruption = aStoIntrp;
					aStoIntrp.AnnualInterruption = aTxDataSegment.GetBoolElement(13, 1);
					aStoIntrp.InterruptionFrom = aTxDataSegment.GetDateElement(13, 2);
					aStoIntrp.InterruptionTo = aTxDataSegment.GetDateElement(13, 3);
					aStoIntrp.PaymtSkippedNo = aTxDataSegment.GetIntegerElement(13, 4);
					aStoIntrp.DifferingAmt = aTxDataSegment.GetAmount(13, 5);
				}
				
				m_vaAllStos[nStoNo] = aSto;
			}
		}

		/// <summary>
		/// Sets the <code>ScrollRef</code> data element of the
		/// order segment.
		/// </summary>
		/// <param name="sScrollRef">Reference ID for scrollable results.</param>
		/// <returns><b>true</b> if the data element exists in the segment, <b>false</b> otherwise.</returns>
		protected override bool InsertScrollRef(string sScrollRef)
		{
			if (sScrollRef == null)
				throw new ArgumentNullException();
			// The scroll reference must be 1 to 35 characters; anything else is rejected before
			// the segment is touched.
			if (sScrollRef.Length == 0 || sScrollRef.Length > 35)
				throw new ArgumentOutOfRangeException();

			// For this order the scroll reference sits in group 5, not group 6 as in the postdated
			// remittance listing.
			this.OrderSegment.SetStringElement(5, 1, sScrollRef);
			return true;
		}

        #endregion Overrides
        
        #region Private Fields

        private FinSto[] m_vaAllStos;

        #endregion Private Fields
        
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the class using the specified order segment
        /// <paramref name="aOrderSegment"/>.
        /// </summary>
        /// <param name="aOrderSegment">Encapsulated FIN order segment.</param>
        public FinAllSto(FinSegment aOrderSegment)
            : base(aOrderSegment, "FinAllSto")
        {

        }
        #endregion Constructor
    }
}
