using System;
using Galvira.Swift;
using Galvira.Sepa;

namespace Galvira.FinTS
{
    /// <summary>
    /// Represents the FIN 'HKTUB' 
    /// request and associated operations.
    /// </summary>
    public class FinOutstandingPostdatedSingRemitt : FinOrder
    {
        #region Public Properties

        /// <summary>
        /// Gets the received postdated single remittances.
        /// </summary>
        public FinRemitt[] Remitts { get { return m_vaRemitts; } }

		#endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// Extracts the postdated remittances from the response segments.
        /// </summary>
        protected override void OnExecuteComplete()
        {
			int nResponseSegmentCnt = this.ResponseSegments.Count;
			m_vaRemitts = new FinRemitt[nResponseSegmentCnt];
			for (int nRemittNo = 0; nRemittNo < nResponseSegmentCnt; nRemittNo++)
			{
				FinSegment aTxDataSegment = this.ResponseSegments[nRemittNo];

				// Only segment versions 2 and later carry a scheduled date.
				bool fHasScheduledDate = aTxDataSegment.Version >= 2;
				FinRemitt aRemitt = new FinRemitt();
				aRemitt.FromSegment(aTxDataSegment, fHasScheduledDate);

				m_vaRemitts[nRemittNo] = aRemitt;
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
			if (sScrollRef.Length == 0 || sScrollRef.Length > 35)
				throw new ArgumentOutOfRangeException();

			// For this order the scroll reference sits in group 6.
			this.OrderSegment.SetStringElement(6, 1, sScrollRef);
			return true;
		}

		#endregion Overrides
        
        #region Private Fields

		private FinRemitt[] m_vaRemitts;

        #endregion
        
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the class using the specified order segment
        /// <paramref name="aOrderSegment"/>.
        /// </summary>
        /// <param name="aOrderSegment">Encapsulated FIN order segment.</param>
        public FinOutstandingPostdatedSingRemitt(FinSegment aOrderSegment)
			: base(aOrderSegment, "FinOutstandingPostdatedSingRemitt")
        {

		}
        #endregion Constructor
	}
}
