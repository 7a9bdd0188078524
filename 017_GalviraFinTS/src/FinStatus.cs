using System;
using System.Text;
using System.Collections;

using Galvira.Swift;

namespace Galvira.FinTS
{
    /// <summary>
    /// Represents a FinTS segment status DEG (status code with optional status reference and status
    /// parameters).
    /// </summary>
    public class FinStatus
    {
        int m_nCode;
        int m_nDEG;
        int m_nGD;
        string m_sText;
        string[] m_vsParameters;

        /// <summary>
        /// Gets/sets the status code (0...9999).
        /// </summary>
        public int Code {
            get {
                return m_nCode;
            }
            set {
                if (value<0 || value>9999) throw new ArgumentOutOfRangeException();

                m_nCode=value;
            }
        }

        public int DEG {
            get {
                return m_nDEG;
            }
        }

        public int GD {
            get {
                return m_nGD;
            }
        }

        /// <summary>
        /// A reference given only as a data element number is stored with GD 0, which Ref later
        /// prints without a comma.
        /// </summary>
        public void SetRef(int nDE) {
            if (nDE<=0 || nDE>999) throw new ArgumentOutOfRangeException();

            m_nDEG=nDE;
            m_nGD=0;
        }

        public void SetRef(int nDEG, int nGD) {
            if (nDEG<=0 || nDEG>999 || nGD<=0 || nGD>999) throw new ArgumentOutOfRangeException();

            m_nDEG=nDEG;
            m_nGD=nGD;
        }

        /// <summary>
        /// Gets/sets the segment reference from/to text.
        /// </summary>
        public string Ref {
            get {
                if (m_nDEG==0) return null;
                if (m_nGD==0) return m_nDEG.ToString();
                else return m_nDEG.ToString()+","+m_nGD.ToString();
            }
            set {
                if (value==null) throw new ArgumentNullException();
                // At most 7 characters, the longest valid reference being "999,999".
                if (value.Length==0 || value.Length>7) throw new ArgumentOutOfRangeException();

                int nDEG=0;
                int nGD=0;
                bool fComma=false;

                foreach (char cChar in value) {
                    if (cChar==',') {
                        // A comma is allowed once and only after at least one non-zero element
                        // digit, so ",5", "5,,3" and "0,5" are rejected.
                        if (nDEG==0 || fComma) throw new ArgumentOutOfRangeException();
                        fComma=true;
                    }
                    else {
                        if (cChar<'0' || cChar>'9') throw new ArgumentOutOfRangeException();
                        if (fComma) {
                            nGD*=10;
                            nGD+=cChar-'0'; 
                        }
                        else {
                            nDEG*=10;
                            nDEG+=cChar-'0'; 
                        }
                    }
                }
                // Values are checked only after parsing; leading zeros are accepted, so "0012"
                // gives 12. "12," leaves GD at 0 and is stored like "12".
                if (nDEG==0 || nDEG>999 || nGD>999) throw new ArgumentOutOfRangeException();

                m_nDEG=nDEG;
                m_nGD=nGD;
            }
        }

        /// <summary>
        /// Gets/sets status message text.
        /// </summary>
        public string Text {
            get {
                return m_sText;
            }
            set {
                m_sText=value;
            }
        }

        /// <summary>
        /// Gets/sets status parameters.
        /// </summary>
        public string[] Parameters {
            get {
                return m_vsParameters;
            }
            set {
                m_vsParameters=value;
            }
        }

        /// <summary>
        /// Gets the status details from a segment's DEG.
        /// </summary>
        /// <param name="aSegment">The segment to get the status from.</param>
        /// <param name="nDEG">The index of the DEG containing the status.</param>
        private void _GetStatusDEG(FinSegment aSegment, int nDEG) {
            // A status DEG holds the code, then the reference, then the text, then any parameters
            // from the fourth element on.
            Code=aSegment.GetIntegerElement(nDEG, 1);
            Text=aSegment.GetStringElement(nDEG, 3);
            
            string sRef=aSegment.GetStringElement(nDEG, 2);
            // A missing reference leaves the previous reference in place; on a new object it stays
            // at 0.
            if (sRef!=null) Ref=sRef;

            // With 5 elements in the DEG, 5 - 3 = 2 parameters are read. Otherwise Parameters
            // stays null rather than becoming an empty array.
            int nParamCount=aSegment.MaxGD(nDEG)-3;
            if (nParamCount>0) {
                string[] vsParameters=new string[nParamCount];
                for (int nParam=0; nParam<nParamCount; nParam++) vsParameters[nParam]=aSegment.GetStringElement(nDEG, 4+nParam);
                Parameters=vsParameters;
            }
        }

        /// <summary>
        /// Gets the status details from a segment's DEG.
        /// </summary>
        /// <param name="aSegment">The segment to get the status from.</param>
        /// <param name="nDEG">The index of the DEG containing the status.</param>
        public static FinStatus GetStatusDEG(FinSegment aSegment, int nDEG) {
            FinStatus aStatus=new FinStatus();
            aStatus._GetStatusDEG(aSegment, nDEG);
            return aStatus;
        }

        public override string ToString() {
            StringBuilder asb=new StringBuilder(120);

            // The code is padded to four digits, so 10 prints as "0010".
            asb.Append(string.Format("{0:D4} {1}", m_nCode, m_sText));
            if (m_nDEG!=0 || m_vsParameters!=null) {
                bool fFirst=true;
                asb.Append(" (");
                if (m_nDEG!=0) {
                    asb.Append(Ref);
                    fFirst=false;
                }
                if (m_vsParameters!=null) {
                    foreach (string sParam in m_vsParameters) {
                        // Empty parameters are skipped, so the separators between the remaining
                        // ones stay correct.
                        if (sParam!=null && sParam!="") {
                            if (!fFirst) asb.Append("; ");
                            asb.Append(sParam);
                            fFirst=false;
                        }
                    }
                }
                asb.Append(")");
            }
            return asb.ToString();
        }

    }

    /// <summary>
    /// Subsequently iterates over the statuses contained in a status segment.
    /// </summary>
    internal class FinStatusSegmentEnumerator : IEnumerator {
        private FinStatusSegment m_aStatusSegment;
        private int m_nStatusIndex;

        /// <summary>
        /// After a reset, Current throws until MoveNext has been called.
        /// </summary>
        public void Reset() {
            m_nStatusIndex=-1;
        }

        public object Current {
            get {
                if (m_nStatusIndex==-1) throw new InvalidOperationException();
                return m_aStatusSegment.GetStatus(m_nStatusIndex);
            }
        }

        public bool MoveNext() {
            m_nStatusIndex++;
            // The index keeps growing on each call, so MoveNext continues to return false once the
            // end has been passed.
            return m_nStatusIndex<m_aStatusSegment.Count;
        }

        public FinStatusSegmentEnumerator(FinStatusSegment aStatusSegment) { 
            m_aStatusSegment=aStatusSegment;
            m_nStatusIndex=-1;
        }
    }

    /// <summary>
    /// Represents the common return status segments HIRMG and HIRMS.
    /// </summary>
    public class FinStatusSegment : IEnumerable {
        FinSegment m_aHIRMX;
        int m_nCount;
        bool m_fSuccess;
        bool m_fWarnings;

        /// <summary>
        /// Returns the underlying FinSegment.
        /// </summary>
        public FinSegment Segment {
            get {
                return m_aHIRMX;
            }
        }

        /// <summary>
        /// Gets the number of statuses contained in this FinStatusSegment.
        /// </summary>
        public int Count {
            get {
                return m_nCount;
            }
        }

        /// <summary>
        /// True if the status codes indicate a successful operation; 
        /// otherwise false.
        /// </summary>
        public bool Success {
            get {
                return m_fSuccess;
            }
        }

        /// <summary>
        /// True if the status codes contain a warning; 
        /// otherwise false.
        /// </summary>
        public bool Warnings {
            get {
                return m_fWarnings;
            }
        }

        /// <summary>
        /// If the return code list contains the status code 
        /// 3040, the status parameter named for the status 
        /// codes 3040 is the scroll indicator, otherwise 
        /// null is returned.
        /// </summary>
        /// <returns>The scroll indicator or null.</returns>
        public string ScrollRef {
            get {
                string sScrollRef=null;

                int nStatus=FindCode(3040);
                if (nStatus>=0) {
                    // The scroll reference is taken from the first parameter of the first 3040
                    // status. Status DEGs start at index 2, after the segment head.
                    sScrollRef=m_aHIRMX.GetStringElement(2+nStatus, 4);
                }

                return sScrollRef;
            }
        }

        /// <summary>
        /// Create a FinStatusSegment for the status segment provided.
        /// </summary>
        /// <param name="aSegment">The status segment (HIRMx)</param>
        public FinStatusSegment(FinSegment aSegment) {
            if (aSegment==null) throw new ArgumentNullException();
            if (aSegment.Type!="HIRMG" && aSegment.Type!="HIRMS") throw new ArgumentOutOfRangeException();

            m_aHIRMX=aSegment;

            // Every DEG after the segment head is one status, hence MaxDEG - 1.
            m_nCount=aSegment.MaxDEG-1;

            // scan the status segment and set the success and
            // warning flags accordingly
            m_fSuccess=true;
            m_fWarnings=false;
            for (int nStatus=0; nStatus<m_nCount; nStatus++) {
                int nCode=aSegment.GetIntegerElement(2+nStatus, 1);

                // Codes from 9000 on are errors and codes from 3000 to 8999 are warnings; one
                // error makes the whole segment unsuccessful. With no statuses, Success stays
                // true.
                if (nCode>=9000) m_fSuccess=false;
                else if (nCode>=3000) m_fWarnings=true;
            }
        }

        /// <summary>
        /// Finds the index of a specific status code within a segment
        /// containing statuses. 
        /// </summary>
        /// <param name="nCode">The status code to match.</param>
        /// <returns>The index of the first match, or -1.</returns>
        public int FindCode(int nCode) {
            int nResult=-1;

            for (int nStatus=0; nStatus<m_nCount; nStatus++) {
                int nStatusCode=m_aHIRMX.GetIntegerElement(2+nStatus, 1);

                if (nStatusCode==nCode) {
                    nResult=nStatus;
                    break;
                }
            }

            return nResult;
        }

        /// <summary>
        /// Returns true if the status list contains the specified status code,
        /// otherwise returns false
        /// </summary>
        /// <param name="nCode">The status code.</param>
        /// <returns>True or false.</returns>
        public bool ContainsCode(int nCode) {
            return FindCode(nCode)>=0;
        }

        /// <summary>
        /// Finds the index of the greatest status code contained
        /// within the status segment. 
        /// </summary>
        /// <returns>The index of the first match or 0 if no status was found.</returns>
        public int FindMax() {
            // Returns index 0 even when there are no statuses or all codes are 0, so the result
            // cannot tell an empty segment from a match at index 0.
            int nResult=0;
            int nMaxCode=0;

            for (int nStatus=0; nStatus<m_nCount; nStatus++) {
                int nCode=m_aHIRMX.GetIntegerElement(2+nStatus, 1);

                if (nCode>nMaxCode) {
                    nResult=nStatus;
                    nMaxCode=nCode;
                }
            }

            return nResult;
        }

        /// <summary>
        /// Gets the status code of the status at the specified index.
        /// </summary>
        /// <param name="nStatusIndex">The zero-based status index.</param>
        /// <returns>The status code.</returns>
        public int GetStatusCode(int nStatusIndex) {
            // Only the upper bound is checked; a negative index is passed on to the segment.
            if (nStatusIndex>=m_nCount) throw new ArgumentOutOfRangeException();

            return m_aHIRMX.GetIntegerElement(2+nStatusIndex, 1);
        }

        /// <summary>
        /// Gets the status at the specified index as a FinStatus object.
        /// </summary>
        /// <param name="nStatusIndex">The zero-based status index.</param>
        /// <returns>The status.</returns>
        public FinStatus GetStatus(int nStatusIndex) {
            if (nStatusIndex>=m_nCount) throw new ArgumentOutOfRangeException();

            return FinStatus.GetStatusDEG(m_aHIRMX, 2+nStatusIndex);
        }

        /// <summary>
        /// Finds the status with the specified code and returns it the
        /// status object.
        /// </summary>
        /// <param name="nStatusCode">The status code to match.</param>
        /// <returns>The status object for the first match, null if no statuses were found.</returns>
        public FinStatus FindStatus(int nStatusCode) {
            int nCode=FindCode(nStatusCode);
            if (nCode>=0) return GetStatus(nCode);
            else return null;
        }

        /// <summary>
        /// Returns a human-readable representation of all statuses in the
        /// status segment.
        /// </summary>
        public override string ToString() {
            StringBuilder asb=new StringBuilder(200);

            for (int nStatus=0; nStatus<m_nCount; nStatus++) {
                FinStatus aStatus=GetStatus(nStatus);
                if (nStatus>0) asb.Append("; ");
                asb.Append(aStatus.ToString());
            }

            return asb.ToString();
        }

        /// <summary>
        /// Access to status details by list index. 
        /// </summary>
        public FinStatus this[int nStatusIndex] {
            get {
                return GetStatus(nStatusIndex);
            }
        }

        /// <summary>
        /// Returns an enumerator which allows to enumerate all the statuses contained in the status segment.
        /// </summary>
        public IEnumerator GetEnumerator() {
            return new FinStatusSegmentEnumerator(this);
        }
    }
}
