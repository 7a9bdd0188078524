using System;
using System.Collections;
using System.Collections.Generic;
using Galvira.Swift;

namespace Galvira.FinTS
{
    /// <summary>
    /// Provides classes and methods to query for account statements in FinTS.
    /// </summary>
	
	public class FinAcctStmtOrder : FinOrder
    {
        /// <summary>
        /// Filled only by OnExecuteComplete. It stays empty until the order has run.
        /// </summary>
        private List<FinAcctStmt> m_vAcctStmts;


        // Constructor
        public FinAcctStmtOrder(FinSegment aOrderSegment) : base(aOrderSegment, "FinAcctStmtOrder")
        {
            m_vAcctStmts = new List<FinAcctStmt>();
        }



		/// <summary>
		///  Holds all account statements. Each item references an instance of FinAcctStmt.
		/// </summary>
		
		public IList AcctStmts {
			// Exposed as the non-generic IList; every item is a FinAcctStmt.
			get { return m_vAcctStmts; }
		}


        /// <summary>
        /// Inserts the scroll reference into the order.
        /// </summary>
        /// <param name="sScrollRef">Scroll reference.</param>
        /// <returns>Returns <c>true</c> if the scroll reference has been accepted. Otherwise returns <c>false</c>.</returns>
        
        protected override bool InsertScrollRef(string sScrollRef)
        {
            // The scroll-reference position depends on the segment type and, for HKEKA, on its
            // version. It must match the layout the builders write, otherwise a follow-up request
            // would overwrite another field.
            FinSegment seg = OrderSegment;
            switch (seg.Type)
            {
                case "HKKAU":
                    seg.SetStringElement(4, 1, sScrollRef);
                    break;
                case "HKEKA":
                    // Versions below 3 have no statement-year element, so the scroll reference
                    // sits one position earlier.
                    if (seg.Version < 3)
                    {
                        seg.SetStringElement(6, 1, sScrollRef);
                    }
                    else
                    {
                        seg.SetStringElement(7, 1, sScrollRef);
                    }
                    break;
                case "HKEKP":
                    seg.SetStringElement(6, 1, sScrollRef);
                    break;
                case "DKKKA":
                    seg.SetStringElement(7, 1, sScrollRef);
                    break;
                default:
                    // A segment type not listed here cannot be continued with a scroll reference;
                    // the caller receives false.
                    return false;
            }
            return true;
        }


        /// <summary>
        /// This method is not intended to be used by API users. Signals that the execution of the order has been completed.
        /// </summary>

        protected override void OnExecuteComplete()
        {
            // Decode account statements in the HIKAU-, HIEKA-, HIEKP- and DIKKA-segments.
            foreach (FinSegment aSegment in ResponseSegments)
            {
                // A new statement object is created per segment, but only statement segment types
                // get past the switch; every other response segment is skipped and nothing is
                // added.
                FinAcctStmt tAcctStmt = new FinAcctStmt();

                switch (aSegment.Type)
                {
                    case "HIKAU":
                        tAcctStmt.SetSegmentHIKAU(aSegment);
                        break;
                    case "HIEKA":
                        tAcctStmt.SetSegmentHIEKA(aSegment);
                        break;
                    case "HIEKP":
                        tAcctStmt.SetSegmentHIEKP(aSegment);
                        break;
                    case "DIKKA":
                        tAcctStmt.SetSegmentDIKKA(aSegment);
                        break;
                    default:
                        continue;
                }
                m_vAcctStmts.Add(tAcctStmt);
            }
            // ExecuteComplete runs only after all segments have been collected, so every statement
            // is finished in a separate second pass.
            foreach (FinAcctStmt tAcctStmt in m_vAcctStmts)
            {
                tAcctStmt.ExecuteComplete();
            }
        }
    }
}
