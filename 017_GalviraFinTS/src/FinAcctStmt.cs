using System;

namespace Galvira.FinTS
{
    /// <summary>
    /// Represents a statement.
    /// </summary>
    public class FinAcctStmt
    {
        /// <summary>
        /// Returns the statement format.
        /// </summary>
        public FinAcctStmtFormat StmtFormat 
        { 
            get { return m_nStmtFormat; } 
        }
        
        
        /// <summary>
        /// Returns the from date.
        /// </summary>
        public Galvira.Swift.SwiftDate FromDate
        { 
            get { return m_tFromDate; } 
        }
        
        
        /// <summary>
        /// Returns the to date.
        /// </summary>
        public Galvira.Swift.SwiftDate ToDate
        { 
            get { return m_tToDate; } 
        }

        
        /// <summary>
        /// Returns the build date.
        /// </summary>
        public Galvira.Swift.SwiftDate BuildDate 
        { 
            get { return m_tBuildDate; } 
        }
        
        
        /// <summary>
        /// Returns the statement year number.
        /// </summary>
        public int StmtYear 
        { 
            get { return m_nStmtYear; } 
        }

        
        /// <summary>
        /// Returns the statement number.
        /// </summary>
        public int StmtNo 
        { 
            get { return m_nStmtNo; } 
        }
        
        
        /// <summary>
        /// Returns the statement ID
        /// </summary>
        public string StmtID 
        { 
            get { return m_sStmtID; } 
        }
        
        
        /// <summary>
        /// Returns the statement buffer.
        /// </summary>
        public FinByteBuffer StmtBuffer 
        { 
            get { return m_aStmtBuffer; } 
        }
        
        
        /// <summary>
        /// Returns the statement information.
        /// </summary>
        public string StmtInfo 
        { 
            get { return m_sStmtInfo; } 
        }
        
        
        /// <summary>
        /// Returns the customer information.
        /// </summary>
        public string CustInfo 
        { 
            get { return m_sCustInfo; } 
        }
        
        
        /// <summary>
        /// Returns the advertisement.
        /// </summary>
        public string Advertisement 
        { 
            get { return m_sAdvertisement; } 
        }
        
        
        /// <summary>
        /// Returns the IBAN.
        /// </summary>
        public string IBAN 
        { 
            get { return m_sIBAN; } 
        }

        
        /// <summary>
        /// Returns the BIC.
        /// </summary>
        public string BIC 
        { 
            get { return m_sBIC; } 
        }

        
        /// <summary>
        /// Returns the name 1.
        /// </summary>
        public string Name1 
        { 
            get { return m_sName1; } 
        }
        
        
        /// <summary>
        /// Returns the name 2.
        /// </summary>
        public string Name2 
        { 
            get { return m_sName2; } 
        }
        
        
        /// <summary>
        /// Returns the name affix.
        /// </summary>
        public string NameAffix 
        { 
            get { return m_sNameAffix; } 
        }
        
        
        /// <summary>
        /// Returns the statement's acknowledgement code.
        /// </summary>
        /// <remarks>
        /// If <see cref="AcknowledgementStatus"/> is <see cref="FinAcctStmtAckStatus.Good">Good</see>, you need to send the code back to the bank using <see cref="FinAcctStmtAckBuilder"/>.
        /// </remarks>
        public FinByteBuffer AcknowledgementCode 
        { 
            get { return m_aAcknowledgementCode; } 
        }
        
        
        /// <summary>
        /// Returns acknowledgement status; or <see cref="FinAcctStmtAckStatus.Unknown">Unknown</see> if we didn't receive an acknowledgment code in the statement.
        /// </summary>
        public FinAcctStmtAckStatus AcknowledgementStatus 
        { 
            get { return m_nAcknowledgementStatus; } 
        }
        
        
        /// <summary>
        /// Returns value indicating whether statement may be downloaded.
        /// </summary>
        public bool CanDownload 
        { 
            get { return m_fCanDownload; } 
        }
        
        //----------+----------+----------+----------+----------+----------+----------+----------+----------+----------+
        
        #region Implementation

        
        internal void SetSegmentHIEKA(FinSegment aHIEKA)
        {
            int nVersion = aHIEKA.Version;
        
            int nDEG = 2;
            // Elements 3.1 and 3.2 hold the from date and to date, so nDEG advances only after the
            // second of them.
            m_nStmtFormat = (FinAcctStmtFormat)aHIEKA.GetIntegerElement(nDEG++, 1);
            m_tFromDate = aHIEKA.GetDateElement(nDEG, 1);
            m_tToDate = aHIEKA.GetDateElement(nDEG++, 2);

            // Each version-dependent block shifts every later position, so the order of these
            // reads must match the segment layout.
            if (nVersion >= 5)
            {
                m_tBuildDate = aHIEKA.GetDateElement(nDEG++, 1);
                m_nStmtYear = aHIEKA.GetIntegerElement(nDEG++, 1);
                m_nStmtNo = aHIEKA.GetIntegerElement(nDEG++, 1);
            }

            m_aStmtBuffer = aHIEKA.GetBinaryElement(nDEG++, 1);

            m_sStmtInfo = aHIEKA.GetStringElement(nDEG++, 1);
            m_sCustInfo = aHIEKA.GetStringElement(nDEG++, 1);
            m_sAdvertisement = aHIEKA.GetStringElement(nDEG++, 1);

            if (nVersion >= 2)
            {
                m_sIBAN = aHIEKA.GetStringElement(nDEG++, 1);
                m_sBIC = aHIEKA.GetStringElement(nDEG++, 1);
                m_sName1 = aHIEKA.GetStringElement(nDEG++, 1);
                m_sName2 = aHIEKA.GetStringElement(nDEG++, 1);
                m_sNameAffix = aHIEKA.GetStringElement(nDEG++, 1);
            }

            m_aAcknowledgementCode = aHIEKA.GetBinaryElement(nDEG++, 1);
        }


        internal void SetSegmentHIKAU(FinSegment aHIKAU)
        {
            int nDEG = 2;
            m_nStmtNo = aHIKAU.GetIntegerElement(nDEG++, 1);
            m_nAcknowledgementStatus = (FinAcctStmtAckStatus)aHIKAU.GetIntegerElement(nDEG++, 1);
            m_fCanDownload = aHIKAU.GetBoolElement(nDEG++, 1);
            m_nStmtYear = aHIKAU.GetIntegerElement(nDEG++, 1);
            m_tBuildDate = aHIKAU.GetDateElement(nDEG++, 1);
            // The skipped increments do not change any stored field.
            nDEG += 1;
            nDEG += 1;
        }


        internal void SetSegmentHIEKP(FinSegment aHIEKP)
        {
            m_nStmtFormat = FinAcctStmtFormat.PDF;

            // Version 1 carries only the document and the acknowledgement code, so the other
            // properties keep their previous values.
            if (aHIEKP.Version == 1)
            {
                m_aStmtBuffer= aHIEKP.GetBinaryElement(2, 1);
                m_aAcknowledgementCode = aHIEKP.GetBinaryElement(3, 1);
                return;
            }

            int nDEG = 2;

            m_aStmtBuffer = aHIEKP.GetBinaryElement(nDEG++, 1);
            m_tFromDate = aHIEKP.GetDateElement(nDEG, 1);
            m_tToDate = aHIEKP.GetDateElement(nDEG++, 2);
            m_tBuildDate = aHIEKP.GetDateElement(nDEG++, 1);
            m_nStmtYear = aHIEKP.GetIntegerElement(nDEG++, 1);
            m_nStmtNo = aHIEKP.GetIntegerElement(nDEG++, 1);
            m_sIBAN = aHIEKP.GetStringElement(nDEG++, 1);
            m_sBIC = aHIEKP.GetStringElement(nDEG++, 1);
            m_sName1 = aHIEKP.GetStringElement(nDEG++, 1);
            m_sName2 = aHIEKP.GetStringElement(nDEG++, 1);
            m_sNameAffix = aHIEKP.GetStringElement(nDEG++, 1);
            m_aAcknowledgementCode = aHIEKP.GetBinaryElement(nDEG++, 1);
        }


        internal void SetSegmentDIKKA(FinSegment aDIKKA)
        {
            m_nStmtFormat = FinAcctStmtFormat.PDF;
            m_aStmtBuffer = aDIKKA.GetBinaryElement(10, 1);
            m_aAcknowledgementCode = aDIKKA.GetBinaryElement(9, 1);
            m_sStmtID = aDIKKA.GetStringElement(4, 1);
            m_tBuildDate = aDIKKA.GetDateElement(8, 1);
        }


        internal void ExecuteComplete()
        {
            // Only PDF buffers longer than 4 bytes are inspected. Other formats are left
            // unchanged.
            if (m_nStmtFormat == FinAcctStmtFormat.PDF &&
                this.m_aStmtBuffer != null && this.m_aStmtBuffer.Length > 4)
            {
                string sReadHeader = new String(new Char[]
                {
                    (Char)this.m_aStmtBuffer[0],
                    (Char)this.m_aStmtBuffer[1],
                    (Char)this.m_aStmtBuffer[2],
                    (Char)this.m_aStmtBuffer[3],
                });

                const string sJVBERi0 = "JVBE";  // PDF start as Base64

                // A buffer that starts with the raw PDF marker is left as it is. Only one that
                // starts with the Base64 form of it gets decoded.
                if (sReadHeader != "%PDF" && sReadHeader == sJVBERi0)
                {
                    try
                    {
                        // The buffer is turned into text and Base64-decoded. If decoding fails,
                        // the catch keeps the original buffer.
                        byte[] vaBase64 = Convert.FromBase64String(this.m_aStmtBuffer.ToString());
                        this.m_aStmtBuffer = new FinByteBuffer(vaBase64);
                    }
                    catch
                    {
                    }
                }
            }
        }


        #endregion  // Implementation


        //----------+----------+----------+----------+----------+----------+----------+----------+----------+----------+
        private FinAcctStmtFormat m_nStmtFormat;                    // Display format, which can be HTML, ASCII, PDF, or MT940-Mehrwegformat
        private Galvira.Swift.SwiftDate m_tFromDate;                // Date of the earlier in time transaction contained in this report
        private Galvira.Swift.SwiftDate m_tToDate;                  // Date of the later in time transaction contained in this report
        private Galvira.Swift.SwiftDate m_tBuildDate;               // Servers-side generation date of the statement
        private int m_nStmtYear;
        private int m_nStmtNo;
        private string m_sStmtID;
        private FinByteBuffer m_aStmtBuffer;
        private string m_sStmtInfo;
        private string m_sCustInfo;
        private string m_sAdvertisement;
        private string m_sIBAN;             // Note that including fields in v1 would violate spec
        private string m_sBIC;
        private string m_sName1;
        private string m_sName2;
        private string m_sNameAffix;
        private FinByteBuffer m_aAcknowledgementCode;
        private FinAcctStmtAckStatus m_nAcknowledgementStatus;
        private bool m_fCanDownload;        // A client may download only if true.
    }
}
