using System;
using System.Collections.Generic;
using Galvira.FinTS;

namespace Galvira.FinTS
{
	/// <summary>
	/// Builder for the 'HKSTP' (Straight-Through Processing Payment) 
	/// order.
	/// </summary>
	public class FinEuroSTPPaymtBuilder : FinOrderBuilder
	{
		#region Public Properties

		/// <summary>
		/// Gets the version of the handbook to use to compose the order message.
		/// </summary>
		public int HandbookVersion
		{
			get
			{
				// An unsupported order returns 0 rather than throwing.
				if (!this.IsSupported)
					return 0;

				int nSegVersion = this.SegmentVersion;
				// Version 3 and later read the handbook version from bank parameter 1; older
				// versions imply 2004 (v2) or 2003 (v1).
				if (nSegVersion >= 3)
					return this.GetIntegerParameter(1);

				if (nSegVersion == 2)
					return 2004;

				return 2003;
			}
		}

		/// <summary>
		/// Gets the total number of transaction records that may be included in
		/// a single upload order.
		/// </summary>
		public int MaxNoTrecs
        {
			get
			{
				if (!this.IsSupported)
					return 0;

				int nSegVersion = this.SegmentVersion;
				// Version 3 and later shift the maximum record count from parameter 1 to parameter
				// 2, since parameter 1 then holds the handbook version.
				int nNoTrecsIdx = nSegVersion >= 3 ? 2 : 1;
				return this.GetIntegerParameter(nNoTrecsIdx);
			}
		}

		/// <summary>
		/// Returns the list of supported country codes.
		/// </summary>
		/// <param name="fAlphaCountryCodes"><b>true</b> to returns Alpha-2 codes, <b>false</b> to return numeric ISO 3166 codes.</param>
		/// <returns>Array of country codes.</returns>
		public string[] GetAllowedCountryCodes(bool fAlphaCountryCodes)
		{
			if (!this.IsSupported)
				throw new InvalidOperationException();

			List<string> aCodeList = new List<string>(40);

			int nSegVersion = this.SegmentVersion;
			// Country entries start at parameter 5 for version 3 and later, at 2 otherwise, and at
			// most 99 are scanned.
			int nStartParam = nSegVersion >= 3 ? 5 : 2;
			for (int nParam = nStartParam; nParam < nStartParam + 99; nParam++)
			{
				// The first missing parameter ends the list.
				string sAreaIDs = this.GetStringParameter(nParam);
				if (sAreaIDs == null)
					break;

				// Only two-letter entries count; codes that fail numeric conversion are dropped.
				if (sAreaIDs.Length == 2)
				{
					if (!fAlphaCountryCodes)
						sAreaIDs = FinIntRemitt.GetNumericCountryCode(sAreaIDs);

					if (sAreaIDs != null)
						aCodeList.Add(sAreaIDs);
				}
			}

			return aCodeList.ToArray();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Creates a <see cref="FinOrder"/> for a supported FIN contact.
		/// </summary>
		/// <param name="aIntRemitt">Encapsulated international remittance request.</param>
		/// <returns>An instance of the <see cref="FinOrder"/>.</returns>
		public FinOrder Build(FinIntRemitt aIntRemitt)
        {
			if (aIntRemitt == null)
				throw new ArgumentNullException();
			if (!aIntRemitt.IsValidEuStdRemitt) // validate object
				throw new ArgumentException();
			if (!this.IsSupported)
				throw new InvalidOperationException();

			// The same handbook version is used both to generate the DTAZV data and, for version 3
			// and later, in group 3.
			int nHandbookVersion = this.HandbookVersion; //DK3.0
		    FinDtaBuilder aDtaBuilder = FinDtaBuilder.GenerateDTAZV(aIntRemitt, nHandbookVersion);
		    byte[] vaData = aDtaBuilder.ToBytes();

            // >>> Build Order Segment
			FinSegment aOrderSegment = this.BuildOrderSegment(aIntRemitt.OrderingCustAcct);

			//
			// Insert the DTAZV data...
			//
			int nSegVersion = this.SegmentVersion;

			//
			// Data has been already converted and fitted to
			// fit into segment.
			//
			if (nSegVersion >= 3)
			{
				// Version 3 and later put the handbook version in group 3 and move the data to
				// group 4.
				aOrderSegment.SetIntegerElement(3, 1, nHandbookVersion); //DK3.0
				aOrderSegment.SetBinaryElement(4, 1, vaData);
			}
			else
				aOrderSegment.SetBinaryElement(3, 1, vaData);

			//
			// Construct object to encapsulate ordering request...
			//
			string sPayeeIBAN = aIntRemitt.PayeeAcct.IBAN;
			FinOrder aOrder = new FinOrder(aOrderSegment, "FinOrder");
			aOrder.OrderAcct = aIntRemitt.OrderingCustAcct;
			aOrder.OrderAmount = aIntRemitt.Amount;
			// An IBAN with fewer than two digits switches the challenge class from 20 to 21.
			aOrder.OrderChallengeClass = FinUtil.DigitCount(sPayeeIBAN) < 2 ? 21 : 20;
			aOrder.OrderChallengeParameter = sPayeeIBAN; // only digits are used to calculate hash value
			aOrder.OrderVisualizationClass = 9;
			aOrder.AddOrderVisualizationParameter(new FinDataElement(aIntRemitt.Amount.Value));
			aOrder.AddOrderVisualizationParameter(new FinDataElement(sPayeeIBAN));
			return aOrder;
        }

		#endregion Public Methods
        
		#region Constructor

		/// <summary>
		/// Initializes a standard Euro order object using the specified
		/// <see cref="FinContact"/>
		/// <paramref name="aContact"/>.
		/// </summary>
		/// <param name="aContact">Contact associated with the order.</param>
		public FinEuroSTPPaymtBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.Giro)
		{
			FinOrderSegmentInfo[] vaSegInfos =
			{
				new FinOrderSegmentInfo("HKSTP", "HISTPS", 3, 300),
				new FinOrderSegmentInfo("HKSTP", "HISTPS", 2, 300),
				new FinOrderSegmentInfo("HKSTP", "HISTPS", 1, 300)
			};
			this.Init(vaSegInfos);
		}

		#endregion Constructor
	}
}
