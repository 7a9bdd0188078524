using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// Instantiates 'HKDAL' (Cancel Standing Order) requests for
	/// a supported FIN contact.
	/// </summary>
	public class FinCancelStoBuilder : FinStoBuilder
	{
		#region Protected Properties
		
        /// <summary>
        /// Indicates whether the schedule date is supported.
        /// </summary>
        protected override bool ScheduledDateSupported
        {
            get
            {
                // The bank parameter decides whether a cancellation may carry a scheduled date.
                return this.PostdatedCancelPossible;
            }
        }
        #endregion Protected
        
		#region Public Properties

		/// <summary>
		/// Gets the minimum lead time (in days) of any 'HKDAL' message sent
		/// during the current dialog.
		/// </summary>
		public int MinLeadTime { get { return this.GetIntegerParameter(1); } }

		/// <summary>
		/// Gets the maximum lead time (in days) of any 'HKDAL' message sent
		/// during the current dialog.
		/// </summary>
		public int MaxLeadTime { get { return this.GetIntegerParameter(2); } }

		/// <summary>
		/// Gets a value indicating whether the cancellation may specify schedule dates.
		/// </summary>
		public bool PostdatedCancelPossible { get { return this.GetBoolParameter(3); } }

		#endregion Public Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the class usingthe specified
        /// <see cref="FinContact"/>
        /// <paramref name="aContact"/>.
        /// </summary>
        /// <param name="aContact">Contact associated with the order.</param>
        public FinCancelStoBuilder(FinContact aContact)
            : base(aContact)
        {
			// Newest segment version is listed first; each entry pairs a version with a number
			// passed to Init.
			FinOrderSegmentInfo[] vaSegmentInfo =
            {
                new FinOrderSegmentInfo("HKDAL", "HIDALS", 4, 300),
                new FinOrderSegmentInfo("HKDAL", "HIDALS", 3, 220),
                new FinOrderSegmentInfo("HKDAL", "HIDALS", 2, 210),
                new FinOrderSegmentInfo("HKDAL", "HIDALS", 1, 201)
            };
            
            this.Init(vaSegmentInfo);
        }
        #endregion Constructor
	}
}
