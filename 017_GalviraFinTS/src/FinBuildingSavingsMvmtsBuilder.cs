using System;
using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// Class that implements the FinTS order builder for the DKBUM order.
	/// </summary>
	public class FinBuildingSavingsMvmtsBuilder : FinOrderBuilder
	{
		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public FinBuildingSavingsMvmtsBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.BuildingSaving)
		{
			// Only one segment description is registered, so Init has just this DKBUM variant to
			// work with.
			FinOrderSegmentInfo[] vSearchSegments = new FinOrderSegmentInfo[] {
				new FinOrderSegmentInfo("DKBUM", "DIBUMS", 3, 300),
			};
			Init(vSearchSegments);
		}
		/// Gets the boolean value that defines if the amount of search entries
		/// is limited to the value given with the acitivation of the
		/// bausparkasse-specific settings in online-banking.
		public bool MaxEntriesAllowed
		{
			// This reads parameter 1 of the segment parameters found for this order, not a value
			// set by the caller.
			get { return GetBoolParameter(1); }
		}
		/// <summary>
		/// Builds the order object for this FinTS order.
		/// </summary>
		/// <param name="aOrderAcct">FinAcct object for building
		/// savings are. Can be queried from contact data out of customer system.</param>
		/// <param name="sBuildingSavingsAcctType">String representation of type for building savings.</param>
		/// <param name="nMaxNoEntries">Parameter for number of enty max.
		///<para>Set to 0 to ignore.</para></param>
		/// <param name="sScrollRef">Parameter for SearchOrder containing String representation for for numeric end reference.</param>
		/// <returns>FinOrder object containing a customized FinSegment.</returns>
		public FinBuildingSavingsMvmts Build(FinAcct aOrderAcct,  string sBuildingSavingsAcctType,
			int nMaxNoEntries, string sScrollRef)
		{
			// int.Parse throws on text that is not a plain integer or is out of the int range. The
			// enum cast does not check that the number is a defined BuildingSavingsAcctType, so
			// any integer reaches element 3.
			return Build(aOrderAcct, (BuildingSavingsAcctType) int.Parse (sBuildingSavingsAcctType), nMaxNoEntries, sScrollRef);
		}
		/// <summary>
		/// Builds the order object for this FinTS order.
		/// </summary>
		/// <param name="aOrderAcct">FinAcct object for building
		/// savings are. Can be queried from contact data out of customer system.</param>
		/// <param name="nAcctType">Type for building savings.</param>
		/// <param name="nMaxNoEntries">Parameter for number of enty max.
		///<para>Set to 0 to ignore.</para></param>
		/// <param name="sScrollRef">Parameter for SearchOrder containing String representation for for numeric end reference.</param>
		/// <returns>FinOrder object containing a customized FinSegment.</returns>
		public FinBuildingSavingsMvmts Build(FinAcct aOrderAcct, BuildingSavingsAcctType nAcctType, int nMaxNoEntries,
			string sScrollRef)
		{
			FinSegment aSegment;

			// The account is checked before any segment is built.
			if (aOrderAcct == null)
				throw new ArgumentNullException();

			aSegment = BuildOrderSegment();
			aSegment.SetStringElement(2, 1, aOrderAcct.AcctNo);
			aSegment.SetIntegerElement(3, 1, (int) nAcctType);
			// Zero and negative values both leave element 4 empty rather than being rejected.
			if (nMaxNoEntries > 0)
				aSegment.SetIntegerElement(4, 1, nMaxNoEntries);
			// A null scroll reference omits element 5, but an empty string is still written.
			if (sScrollRef != null)
				aSegment.SetStringElement(5, 1, sScrollRef);

			return new FinBuildingSavingsMvmts(aSegment);
		}
	}
}
