using Galvira.Sepa;

namespace Galvira.FinTS
{
	/// <summary>
	/// Standing order query builder to query all standing orders using SEPA (HKCDB)
	/// </summary>
	public class FinSepaAllStoBuilder :FinOrderBuilder
	{
		#region New order methods

        /// <summary>
        /// Marks the order as executable and returns a FinSepaAllSto order object. 
        /// After the FinSepaAllSto order has been executed, the caller should dispose of the 
        /// FinSepaAllStoBuilder for better performance as the BPDs are no longer needed. A new 
        /// FinSepaAllStoBuilder should be created when new parameters are to be used.
        /// </summary>
        /// <param name="aOrderAcct">a valid FinAcct object that identifies the order account</param>
        /// <param name="vsSupportedSepaFormats">the supported SEPA formats;
        /// if this is NULL, the credit transfer formats supported for the SEPA account information are used</param>
        /// <param name="sOrderID">an optional ID number of a standing order; can be null</param>
        /// <param name="nMaxNoEntries">specifies the maximum number of entries the client can accept for the result information (
        /// set to zero to specify that the client does not want to submit the maximum entries).</param>
        /// <param name="sScrollRef">a scroll reference from a previous call, or null.</param>
        /// <returns></returns>
        public FinSepaAllSto Build(FinAcct aOrderAcct, string[] vsSupportedSepaFormats, 
            string sOrderID, int nMaxNoEntries, string sScrollRef)
        {
            FinSegment aSegment = BuildOrderSegment();

            // The account goes into the segment before the format list is built. A null aOrderAcct
            // is not rejected here and is passed on to SetIntlAccount.
            aSegment.SetIntlAccount((int)FinSepaAllStoSegment.OrderingCustomerAcct, 1, aOrderAcct, SepaDomesticAcctAllowed);

            // When no formats are given, the credit-transfer (pain.001) formats of the HKSPA
            // parameters are used. That filter can return null, and then the loop below throws.
            if (vsSupportedSepaFormats == null)
				vsSupportedSepaFormats = FinSepaAcctInfoBuilder.FilterSepaFormats(
				Contact.SepaAcctInfoBuilder.SupportedSepaFormats, SepaMessageType.CustomerCreditTransferInitiation);

            // Each format becomes its own repetition of the format element, starting at index 1.
            for (int i = 0; i < vsSupportedSepaFormats.Length; i++)
                aSegment.SetStringElement((int)FinSepaAllStoSegment.SepaFormat, 1 + i, vsSupportedSepaFormats[i]);

            if (sOrderID != null)
                aSegment.SetStringElement((int)FinSepaAllStoSegment.InternalOrderID, 1, sOrderID);

            if (nMaxNoEntries > 0)
                aSegment.SetIntegerElement((int)FinSepaAllStoSegment.MaximumNumberOfEntries, 1, nMaxNoEntries);
            
            if (sScrollRef != null)
                aSegment.SetStringElement((int)FinSepaAllStoSegment.SupportBreakPoint, 1, sScrollRef);

            return new FinSepaAllSto(aSegment);
        }
		#endregion
        #region Builder specific properties

        public bool MaxEntriesAllowed
        {
            get { return GetBoolParameter(1); }
        }

        public bool TimePeriodPossible
        {
            get { return GetBoolParameter(2); }
        }
        #endregion
        #region Constructor

        public FinSepaAllStoBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.Giro)
		{
            FinOrderSegmentInfo[] vaInfos = new FinOrderSegmentInfo[] {
				new FinOrderSegmentInfo(FinSegName.HKCDB, FinSegName.HICDBS, 1, 300, true) };

            Init(vaInfos);
		}
		#endregion
	}
}
