using Galvira.Swift;
using Galvira.Sepa;

namespace Galvira.FinTS
{
	/// <summary>
    /// Instantiates 'HKTUB' (Outstanding Postdated Remittances)
    /// for a supported FIN contact.
    /// </summary>
	public class FinOutstandingPostdatedSingRemittBuilder : FinOrderBuilder
	{
		#region Public Properties

		/// <summary>
		/// Indicates whether OtstndgPstdtdSnglRemitt Requests with a 
		/// time period are possible.
		/// </summary>
		public bool TimePeriodPossible
		{
			get { return this.GetBoolParameter(1); }
		}
		#endregion Public Properties
		#region Public Methods

		/// <summary>
		/// Builds the outstanding remittance order.
		/// </summary>
		/// <param name="aOrderAcct">Customer's account.</param>
		/// <param name="aStartDate">Date specifying the date from which the orders are selected (optional).</param>
		/// <param name="aEndDate">Date specifying the date up to which orders are selected (optional).</param>
		/// <param name="nMaxNoEntries">A number greater than 0, which restricts the maximum number of entries to be returned in the response message.</param>
		/// <param name="sScrollRef">Must be stated in case the account servicing institution has previously confirmed receipt. </param>
		/// <returns>Encapsulated message to send to account servicing institution.</returns>
		public FinOutstandingPostdatedSingRemitt Build(FinAcct aOrderAcct, SwiftDate aStartDate, SwiftDate aEndDate, int nMaxNoEntries, string sScrollRef)
		{
			//
			// Build the order segment...
			//
			FinSegment aOrderSegment = this.BuildOrderSegment(aOrderAcct);
			// Null dates and a non-positive entry count are left out, so the bank applies no
			// limit.
			if (!aStartDate.IsNull)
				aOrderSegment.SetDateElement(3, 1, aStartDate); // YYYYMMDD Start
			if (!aEndDate.IsNull)
				aOrderSegment.SetDateElement(4, 1, aEndDate); // YYYYMMDD End
			if (nMaxNoEntries > 0)
				aOrderSegment.SetIntegerElement(5, 1, nMaxNoEntries); // Max No of Entries
			// The scroll reference is written without the 1 to 35 character check that
			// InsertScrollRef applies.
			if (sScrollRef != null)
				aOrderSegment.SetStringElement(6, 1, sScrollRef); // ScrollRef

			return new FinOutstandingPostdatedSingRemitt(aOrderSegment);
		}

		#endregion Public Methods
        
        #region Constructor

		/// <summary>
		/// Initializes a new instance of the class using the specified
		/// <see cref="FinContact"/>
		/// <paramref name="aContact"/>.
		/// </summary>
		/// <param name="aContact">Contact associated with the order.</param>
		public FinOutstandingPostdatedSingRemittBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.Giro)
		{
			// Version 1 appears for both 210 and 201, so both map to the same segment version.
			FinOrderSegmentInfo[] vaSegmentInfos =
			{
				new FinOrderSegmentInfo("HKTUB", "HITUBS", 3, 300),
				new FinOrderSegmentInfo("HKTUB", "HITUBS", 2, 220),
				new FinOrderSegmentInfo("HKTUB", "HITUBS", 1, 210),
				new FinOrderSegmentInfo("HKTUB", "HITUBS", 1, 201)
			};

			this.Init(vaSegmentInfos);
		}
        #endregion Constructor
	}
}
