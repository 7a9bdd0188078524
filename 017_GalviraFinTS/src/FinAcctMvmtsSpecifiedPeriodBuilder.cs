using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// Creates instances of the <see cref="FinAcctMvmtsSpecifiedPeriod"/> order class.
	/// </summary>
	public class FinAcctMvmtsSpecifiedPeriodBuilder : FinOrderBuilder
	{
		/// <summary>
		/// Gets the account movement data cutoff time, meaning the bank processes client transactions only through this time for the account during a day, and any later transctions are processed as if they took place on the following day.
		/// </summary>
		public int AcctMvmtDataCutoff
		{
			get { return GetIntegerParameter(1); }
		}


		/// <summary>
		/// Gets a value indicating whether the bank can limits the number of entries returned in the request. 
		/// </summary>
		public bool MaxEntriesAllowed
		{
			get { return GetBoolParameter(2); }
		}


		/// <summary>
		/// Gets a value indicating whether the bank supports the <c>HKKAZ</c> order <c>Alle Konten</c> parameter.
		/// </summary>
		public bool AllAcctAllowed
		{
			get
			{
				// Below version 5 there is no all-accounts parameter, so this returns false.
				return (this.SegmentVersion < 5) ? false : GetBoolParameter(3);
			}
		}


		/// <summary>
		/// Creates a <see cref="FinAcctMvmtsSpecifiedPeriod"/> with the specified arguments.
		/// </summary>
		/// <param name="aOrderAcct">Account to request the statement for. For segment versions below 5, the <see cref="FinAcct.Currency"/> property is sent as the account's currency.</param>
		/// <param name="fAllAcct">Requests that statements be returned for all accounts (<c>HKKAZ</c> v5+).<para /><c>False</c>: Only <paramref name="aOrderAcct"/>'s statements will be returned.<para /><c>True</c>: Statements for all of the user's accounts will be returned if supported by the bank. Whether this option is supported by the bank is indicated by the value of <see cref="AllAcctAllowed"/>.</param>
		/// <param name="aStartDate">Starting date for data request. or <c>SwiftDate.Null</c> to omit</param>
		/// <param name="aEndDate">Ending date for data request, or <c>SwiftDate.Null</c> to omit</param>
		/// <param name="nMaxNoEntries">The maximum number of entries to be returned, or 0 to omit. If entries in excess of this number would be returned, the bank chooses which ones to return.</param>
		/// <param name="sScrollRef">Scrolling reference, or <c>null</c>.</param>
		public FinAcctMvmtsSpecifiedPeriod Build(FinAcct aOrderAcct, bool fAllAcct, SwiftDate aStartDate, SwiftDate aEndDate, int nMaxNoEntries, string sScrollRef)
		{
			FinSegment aOrderSegment = BuildOrderSegment(aOrderAcct);

			if (this.SegmentVersion >= 5)
			{
				aOrderSegment.SetBoolElement(3, 1, fAllAcct);
			}
			else
			{
				// Below version 5, element 3 carries the currency instead of the all-accounts
				// flag. A null Currency leaves the element unset.
				aOrderSegment.SetStringElement(3, 1, aOrderAcct.Currency);
			}

			// Null dates leave the element out, which leaves the period open on that side.
			if (aStartDate.IsNull == false)
			{
				aOrderSegment.SetDateElement(4, 1, aStartDate);
			}

			if (aEndDate.IsNull == false)
			{
				aOrderSegment.SetDateElement(5, 1, aEndDate);
			}

			// A value of zero or less omits the limit.
			if (nMaxNoEntries > 0)
			{
				aOrderSegment.SetIntegerElement(6, 1, nMaxNoEntries);
			}

			if (sScrollRef != null)
			{
				aOrderSegment.SetStringElement(7, 1, sScrollRef);
			}

			return new FinAcctMvmtsSpecifiedPeriod(aOrderSegment);
		}

		//----------+----------+----------+----------+----------+----------+----------+----------+----------+----------+

		#region Implementation (Common)


		/// <summary>
		/// Initializes a new <see cref="FinAcctMvmtsSpecifiedPeriodBuilder"/> instance from the specified <see cref="FinContact"/> instance.
		/// </summary>
		/// <param name="aContact"><see cref="FinContact"/> instance containing the data to use for building the order.</param>
		public FinAcctMvmtsSpecifiedPeriodBuilder(FinContact aContact) : base(aContact, FinAcctTypeClass.Giro)
		{
			// Two entries both use version 4, for two different values of the fourth argument.
			FinOrderSegmentInfo[] aOrderSegmentInfos = new FinOrderSegmentInfo[]
			{
				new FinOrderSegmentInfo("HKKAZ", "HIKAZS", 7, 300, true),
				new FinOrderSegmentInfo("HKKAZ", "HIKAZS", 6, 300),
				new FinOrderSegmentInfo("HKKAZ", "HIKAZS", 5, 220),
				new FinOrderSegmentInfo("HKKAZ", "HIKAZS", 4, 210),
				new FinOrderSegmentInfo("HKKAZ", "HIKAZS", 4, 201)
			};

			Init(aOrderSegmentInfos);
		}


		#endregion  // Implementation (Common)
	}
}
