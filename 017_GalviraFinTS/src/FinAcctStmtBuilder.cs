using System;

namespace Galvira.FinTS
{
    /// <summary>
    /// Provides classes and methods to build an HKEKA order that is supported by the FinTS API.
    /// </summary>

    public class FinAcctStmtBuilder : FinOrderBuilder
    {
        /// <summary>
        /// Indicates if a bank supports the retrieval of account statements without providing a concrete statement number. 
        /// </summary>

        public bool StmtNoAllowed {
            // Reads the first bank parameter as a flag; the builder base class fetches the
            // parameters for the segment version it selected.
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
        /// Indicates the formats in which account statements are supported by a bank.
        /// </summary>
		
		public FinAcctStmtFormat[] StmtFormats
		{ 
            get {
				// The first three parameters are the flags above, and every parameter after them
				// is one supported format. For example, 6 parameters give 3 formats, read from
				// positions 4, 5 and 6.
				int n = ParameterCount - 3;
				FinAcctStmtFormat[] tStmtFormats = new FinAcctStmtFormat[n];
				for(int i = 0; i < n; i++)
				{
					// Format codes are cast to the enum without a range check, so a code the enum
					// does not name is still returned.
					tStmtFormats[i] = (FinAcctStmtFormat)GetIntegerParameter(4 + i);
				}
				return tStmtFormats;
            }
        }


        /// <summary>
        /// Requests one known statement again by its number and year, with no entry limit and no
        /// scroll reference. aStmt must not be null.
        /// </summary>
        public FinAcctStmtOrder Build(FinAcct aOrderAcct, FinAcctStmtFormat nStmtFormat, FinAcctStmt aStmt)
        {
            return Build(aOrderAcct, nStmtFormat, aStmt.StmtNo, aStmt.StmtYear, 0, null);
        }


        /// <summary>
        /// Data element groups are positional, so iDEG advances after every optional field even
        /// when that field stays empty. Skipping an increment would move every later value into the
        /// wrong element. A value of 0 or null means the field is left empty.
        /// </summary>
        public FinAcctStmtOrder Build(FinAcct aOrderAcct, FinAcctStmtFormat nStmtFormat, int nStmtNo, int nStmtYear, int nMaxNoEntries, string sScrollRef)
        {
            FinSegment tOrder = BuildOrderSegment(aOrderAcct);
            
            // Element 1 is the segment header and element 2 holds the account set by
            // BuildOrderSegment, so order fields start at 3.
            int iDEG = 3;
            
            if (nStmtFormat != FinAcctStmtFormat.NotSpecified)
            {
                tOrder.SetIntegerElement(iDEG, 1, (int)nStmtFormat);
            }
            iDEG++;
            
            if (nStmtNo != 0)
            {
                tOrder.SetIntegerElement(iDEG, 1, nStmtNo);
            }
            iDEG++;

            // Only segment version 3 and later have a statement-year element. For older versions
            // the year is ignored, and the entry limit and scroll reference move up one position.
            // InsertScrollRef relies on the same positions.
            if (tOrder.Version >= 3)
            {
                if (nStmtYear != 0)
                {
                    tOrder.SetIntegerElement(iDEG, 1, nStmtYear);
                }
                iDEG++;
            }

            if (nMaxNoEntries != 0)
            {
                tOrder.SetIntegerElement(iDEG, 1, nMaxNoEntries);
            }
            iDEG++;

            if (sScrollRef != null)
            {
                tOrder.SetStringElement(iDEG, 1, sScrollRef);
            }
            // The final increment keeps the pattern uniform so that another field can be appended
            // safely.
            iDEG++;

            return new FinAcctStmtOrder(tOrder);
        }


        public FinAcctStmtBuilder(FinContact aContact) : base(aContact, FinAcctTypeClass.Giro)
        {
            // The versions are listed from highest to lowest; Init is given them in this order.
            FinOrderSegmentInfo[] tOrderTypes = new FinOrderSegmentInfo[]
			{
				new FinOrderSegmentInfo("HKEKA", "HIEKAS", 5, 300, true),
				new FinOrderSegmentInfo("HKEKA", "HIEKAS", 4, 300, true),
				new FinOrderSegmentInfo("HKEKA", "HIEKAS", 3, 300),
				new FinOrderSegmentInfo("HKEKA", "HIEKAS", 2, 300),
				new FinOrderSegmentInfo("HKEKA", "HIEKAS", 1, 300)
			};

            Init(tOrderTypes);
        }
    }
}
