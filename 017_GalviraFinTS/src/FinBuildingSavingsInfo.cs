using System;
using System.Collections.Generic;
using Galvira.Swift;

namespace Galvira.FinTS
{
    /// <summary>
    /// Provides classes and methods to retrieve the number of customer building saving contracts.
    /// </summary>

    public class FinBuildingSavingsInfo
    {
        private string m_sContractOwnerName;
        private string m_sContractNumber;
        private BuildingSavingsAcctType m_nAcctType;
        private BuildingSavingsContractStatus m_nContractStatus = BuildingSavingsContractStatus.Null;
        private SwiftBalance m_aBalance;


        /// <summary>
        /// Each contract occupies one data element group, nDEG. The status is read only when group
        /// element 13 exists; otherwise it stays Null.
        /// </summary>
        internal FinBuildingSavingsInfo(FinSegment aDIBKU, int nDEG)
        {
            m_sContractOwnerName = aDIBKU.GetStringElement(nDEG, 1);
            m_sContractNumber = aDIBKU.GetStringElement(nDEG, 3);
            m_nAcctType = (BuildingSavingsAcctType)aDIBKU.GetIntegerElement(nDEG, 11);
            if (aDIBKU.ElementExists(nDEG, 13))
            {
                m_nContractStatus = (BuildingSavingsContractStatus)aDIBKU.GetIntegerElement(nDEG, 13);
            }
            m_aBalance = aDIBKU.GetBalance(nDEG, 14);
        }


        /// <summary>
        /// Retrieves the name of the owner of a building saving contract.
        /// </summary>

        public string ContractOwnerName
        {
            get { return m_sContractOwnerName; }
        }


        /// <summary>
        /// Retrieves the building saving contract's number assigned by the bank.
        /// </summary>

        public string ContractNumber
        {
            get { return m_sContractNumber; }
        }


        /// <summary>
        /// Retrieves the building saving contract's type.
        /// </summary>

        public string BuildingSavingsAcctType
        {
            // Returns the numeric code as text, not the enum name.
            get { return ((int)m_nAcctType).ToString(); }
        }


        /// <summary>
        /// Retrieves the building saving contract's type.
        /// </summary>

        public BuildingSavingsAcctType AcctType
        {
            get { return m_nAcctType; }
        }


        /// <summary>
        /// Retrieves the building saving contract's status.
        /// </summary>

        public BuildingSavingsContractStatus ContractStatus
        {
            get { return m_nContractStatus; }
        }


        /// <summary>
        /// Retrieves the balance of a building saving contract.
        /// </summary>

        public SwiftBalance Balance
        {
            get { return m_aBalance; }
        }
    }



    /// <summary>
    /// Provides classes and methods to analyze responses to HKBKU requests by a client.
    /// </summary>

    public class FinBuildingSavingsInfos : FinOrder
    {
        private List<FinBuildingSavingsInfo> m_vInfos;


        // Constructor
        public FinBuildingSavingsInfos(FinSegment aDKBKU)
            : base(aDKBKU, "FinBuildingSavingsInfos")
        {
            m_vInfos = new List<FinBuildingSavingsInfo>();
        }



        /// <summary>
        /// Specifies FinBuildingSavingsInfo objects.
        /// </summary>

        public FinBuildingSavingsInfo[] BuildingSavingsInfos
        {
            get { return m_vInfos.ToArray(); }
        }


        /// <summary>
        /// This method is not intended to be used by API users. Signals that the execution of the order has been completed.
        /// </summary>

        protected override void OnExecuteComplete()
        {
            // Decode the contract information in the DIBKU-segments.
            foreach (FinSegment aSegment in ResponseSegments)
            {
                // Every element group from 2 on is read as one contract, so the response segment
                // is assumed to contain nothing else after element 1.
                int iMaxDEG = aSegment.MaxDEG;
                for (int nDEG = 2; nDEG <= iMaxDEG; nDEG++)
                {
                    FinBuildingSavingsInfo aInfo = new FinBuildingSavingsInfo(aSegment, nDEG);
                    m_vInfos.Add(aInfo);
                }
            }
        }


        // Inserts the scroll reference into the order.
        protected override bool InsertScrollRef(string sScrollRef)
        {
            // The scroll reference is written to element 4, where Build puts it.
            OrderSegment.SetStringElement(4, 1, sScrollRef);
            return true;
        }
    }



    /// <summary>
    /// Provides classes and methods to build an HKBKU order that is supported by the FinTS API.
    /// </summary>

    public class FinBuildingSavingsInfosBuilder : FinOrderBuilder
    {
        public FinBuildingSavingsInfosBuilder(FinContact aContact)
            : base(aContact, FinAcctTypeClass.BuildingSaving)
        {
            FinOrderSegmentInfo[] tOrderTypes = new FinOrderSegmentInfo[]
			{
				new FinOrderSegmentInfo("DKBKU", "DIBKUS", 3, 300)
			};

            Init(tOrderTypes);
        }


        /// <summary>
        /// Indicates if a bank supports the retrieval of number of all customer building saving contracts without providing a concrete building saving contract number.
        /// </summary>

        public bool ContractNumberReqd
        {
            get { return GetBoolParameter(1); }
        }


        /// <summary>
        /// Indicates the maximum number of building saving contract info entries the bank supports.
        /// </summary>

        public bool MaxEntriesAllowed
        {
            get { return GetBoolParameter(2); }
        }


        public FinBuildingSavingsInfos Build(FinAcct aOrderAcct, int nMaxNoEntries, string sScrollRef)
        {
            if (aOrderAcct == null)
            {
                throw new ArgumentNullException();
            }

            // No account is passed to BuildOrderSegment; only the account number is written, into
            // element 2.
            FinSegment tOrder = BuildOrderSegment();

            tOrder.SetStringElement(2, 1, aOrderAcct.AcctNo);
            // Negative and zero limits are both left out.
            if (nMaxNoEntries > 0)
            {
                tOrder.SetIntegerElement(3, 1, nMaxNoEntries);
            }
            if (sScrollRef != null)
            {
                tOrder.SetStringElement(4, 1, sScrollRef);
            }

            return new FinBuildingSavingsInfos(tOrder);
        }
    }
}
