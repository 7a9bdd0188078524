using System;
using Galvira.Swift;

namespace Galvira.FinTS
{
    /// <summary>
    /// Builder for the list of direct debit indications (HKDSB).
    /// </summary>
    public class FinSepaDirectDebitIndicationListBuilder : FinOrderBuilder
    {
        #region Constructor

        public FinSepaDirectDebitIndicationListBuilder(FinContact aContact)
            : base(aContact, FinAcctTypeClass.Giro)
        {
            FinOrderSegmentInfo[] vaInfos = new FinOrderSegmentInfo[] {
				new FinOrderSegmentInfo(FinSegName.HKDSB, FinSegName.HIDSBS, 1, 300, true) };

            Init(vaInfos);
        }
        #endregion
        #region New Order methods

        /// <summary>
        /// Build a direct debit indication list.
        /// </summary>
        public FinSepaDirectDebitIndicationList Build(FinAcct aOrderAcct, 
            SwiftDate tFromDate, SwiftDate tToDate, int nMaxNoEntries, string sScrollRef)
        {
            if (aOrderAcct == null)
                throw new ArgumentNullException();

            // The range is checked only when both dates are set; an open end on either side is
            // allowed.
            if (!tFromDate.IsNull && !tToDate.IsNull && tFromDate > tToDate)
                throw new ArgumentException();

            FinSegment aSegment = BuildOrderSegment();
            aSegment.SetIntlAccount((int)FinSepaDirectDebitIndicationListSegment.CustomerAcct, 1, aOrderAcct, SepaDomesticAcctAllowed);

            // Null dates are left out of the segment entirely, so the bank applies its own default
            // range.
            if (!tFromDate.IsNull)
                aSegment.SetDateElement((int)FinSepaDirectDebitIndicationListSegment.FromDate, 1, tFromDate);

            if (!tToDate.IsNull)
                aSegment.SetDateElement((int)FinSepaDirectDebitIndicationListSegment.ToDate, 1, tToDate);

            // Zero or a negative value leaves the maximum-entries element unset.
            if (nMaxNoEntries > 0)
                aSegment.SetIntegerElement((int)FinSepaDirectDebitIndicationListSegment.MaximumNumberOfEntries,
                    1, nMaxNoEntries);

            if (sScrollRef != null)
                aSegment.SetStringElement((int)FinSepaDirectDebitIndicationListSegment.SupportBreakPoint, 1,
                    sScrollRef);
            return new FinSepaDirectDebitIndicationList(aSegment);
        }
        #endregion
        #region Builder specific properties

        /// <summary>
        /// Specifies whether the bank supports maximum number of entries.
        /// </summary>
        public bool MaxEntriesAllowed
        {
            get { return GetBoolParameter(1); }
        }

        /// <summary>
        /// Specifies whether the time period is possible.
        /// </summary>
        public bool TimePeriodPossible
        {
            get { return GetBoolParameter(2); }
        }   

        /// <summary>
        /// Returns the storage period in number of days (minimum required) for the indications.
        /// </summary>
        public int StoragePeriod
        {
            // This is the minimum storage period in days, as given by parameter 3.
            get { return GetIntegerParameter(3); }
        }
        #endregion
    }
}
