namespace Galvira.FinTS
{
    /// <summary>
    /// Provides classes and methods to build an HKEKP order that is supported by the FinTS API.
    /// </summary>

    public class FinAcctStmtPdfBuilder : FinOrderBuilder
    {
        /// <summary>
        /// Indicates if a bank supports the retrieval of account statements without providing a concrete statement number. 
        /// </summary>

        public bool StmtNoAllowed {
            get { return GetBoolParameter(1); }
        }


        /// <summary>
        /// Indicates if the bank requires a customer's acknowledgment for account statements.
        /// </summary>

        public bool AcknowledgementRequired {
            get { return GetBoolParameter(2); }
        }


        /// <summary>
        /// Indicates the maximum number of account statement entries the bank supports at a time.
        /// </summary>

        public bool MaxEntriesAllowed {
            get { return GetBoolParameter(3); }
        }


        /// <summary>
        /// Indicates if an account statement is base64 encoded if it is sent to a customer.
        /// </summary>
		
		public bool Base64Encoded { 
			// Segment version 1 has no parameter for this, so base64 encoding is always assumed.
			// From version 2 on, the fourth parameter decides.
			get { return (SegmentVersion < 2) || GetBoolParameter(4); }
		}


        /// <summary>
        /// A value of 0 or null leaves the corresponding field empty.
        /// </summary>
        public FinAcctStmtOrder Build(FinAcct aOrderAcct, int nStmtNo, int nStmtYear, int nMaxNoEntries, string sScrollRef)
        {
            FinSegment tOrder = BuildOrderSegment(aOrderAcct);

            // Positional layout: statement number in 3, year in 4, entry limit in 5 and scroll
            // reference in 6. The index advances even for empty fields. InsertScrollRef expects
            // element 6 for HKEKP.
            int iDEG = 3;
            if (nStmtNo != 0)
            {
                tOrder.SetIntegerElement(iDEG, 1, nStmtNo);
            }
            iDEG++;
            if (nStmtYear != 0)
            {
                tOrder.SetIntegerElement(iDEG, 1, nStmtYear);
            }
            iDEG++;
            if (nMaxNoEntries != 0)
            {
                tOrder.SetIntegerElement(iDEG, 1, nMaxNoEntries);
            }
            iDEG++;
            if (sScrollRef != null)
            {
                tOrder.SetStringElement(iDEG, 1, sScrollRef);
            }
            iDEG++;

            return new FinAcctStmtOrder(tOrder);
        }


        public FinAcctStmtPdfBuilder(FinContact aContact) : base(aContact, FinAcctTypeClass.Giro)
        {
            FinOrderSegmentInfo[] tOrderTypes = new FinOrderSegmentInfo[]
			{
				new FinOrderSegmentInfo("HKEKP", "HIEKPS", 2, 300, true),
				new FinOrderSegmentInfo("HKEKP", "HIEKPS", 1, 300, true)
			};

            Init(tOrderTypes);
        }
    }
}
