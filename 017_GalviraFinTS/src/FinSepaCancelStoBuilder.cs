/*
 * Standing-order cancel builder that reuses FinSepaStoBuilder but registers HKCDL version 1 with
 * HICDLS parameters and exposes that segment's parameters 1 to 4 as lead times and flags.
 */
using Galvira.Sepa;

namespace Galvira.FinTS
{
	/// <summary>
	/// Standing order cancel builder registered with HKCDL
	/// </summary>
	public class FinSepaCancelStoBuilder : FinSepaStoBuilder
	{
		#region Constructor

		public FinSepaCancelStoBuilder(FinContact aContact)
			: base(aContact)
		{
            FinOrderSegmentInfo[] vaInfos = new FinOrderSegmentInfo[] {
				new FinOrderSegmentInfo(FinSegName.HKCDL, FinSegName.HICDLS, 1, 300, true) };

            Init(vaInfos);
		}
		#endregion
        #region Builder specific properties

        /// <summary>
        /// Specifies whether scheduled date supported is allowed.
        /// </summary>
        protected override bool ScheduledDateSupported
        {
            // Whether a scheduled date is supported comes from BPD parameter 3 via
            // PostdatedCancelPossible, so the base builder follows the bank's postdated-cancel
            // flag.
            get { return PostdatedCancelPossible; }
        }

        public int MinLeadTime
        {
            get { return GetIntegerParameter(1); }
        }

        public int MaxLeadTime
        {
            get { return GetIntegerParameter(2); }
        }

        public bool PostdatedCancelPossible
        {
            get { return GetBoolParameter(3); }
        }

        public bool OrderDataRequired
        {
            get { return GetBoolParameter(4); }
        }
        #endregion
	}
}
