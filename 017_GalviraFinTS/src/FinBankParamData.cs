using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Galvira.FinTS
{
    /// <summary>
    /// Enumerates only the parameter segments from m_iFirstParamData on, through the indexer of
    /// FinBankParamData.
    /// </summary>
    internal class FinParamDataEnumerator : IEnumerator
    {
        private FinBankParamData m_aBPD;
        private int m_nIndex;


        // Constructor
        internal FinParamDataEnumerator(FinBankParamData aBPD)
            {
            m_aBPD = aBPD;
            // Starts before the first item, so Current throws until MoveNext has been called.
            m_nIndex = -1;
            }


        // IEnumerator
        public void Reset()
			{
            m_nIndex = -1;
			}


        // IEnumerator
        public Object Current
			{
            get
                {
                if (m_nIndex == -1)
                    throw new InvalidOperationException();
                return (FinSegment) (m_aBPD[m_nIndex]);
                }
			}


        // IEnumerator
        public bool MoveNext()
			{
            m_nIndex++;
            // Count is re-read on every step; empty data ends the loop, since Count throws then.
            return !m_aBPD.IsEmpty && m_nIndex < m_aBPD.Count;
			}
		}



	/// <summary>
	/// Provides classes and methods to add, access and remove parameter data 
	/// and segments that a bank is responsible for on its own. 
	/// </summary>
	/// 
	/// <remarks>
	/// <para>
	/// <see cref="FinBankParamData"/> contains all bank-specific parameter data and segments.
	/// </para>
	/// <para>
	/// Your application needs to store this data on a permanent basis as far as it has not been stored yet.
	/// Otherwise, performance problems may also occur due to the fact that the bank parameter data, as well
	/// as user parameter data and the public key of a bank may be retransmitted during an online banking session,
	/// which needs more time. 
	/// </para>
	/// </remarks>

	public sealed class FinBankParamData : IEnumerable
	{
        /// <summary>
        /// Holds all segments in the order they were received; HIBPA, if present, is expected at
        /// index 0.
        /// </summary>
        private FinSegments m_aBPDSequence = new FinSegments();
        private FinSegment m_aHIPINS;
        private FinSegment m_aDIPINS;
        private FinSecurityMethodParam m_aHISHV;
		/// <summary>
		/// Index of the first segment whose type has six characters. A value of 0 means none has
		/// been recorded, or that the first such segment is at index 0.
		/// </summary>
		private int m_iFirstParamData;

        /// <summary>
        /// Positions of the first segment-type/TAN-flag pair in HIPINS and DIPINS. The pairs
        /// continue in steps of 2.
        /// </summary>
        private const int HIPINS_STARTDEG = 5;
        private const int HIPINS_STARTGD = 6;
        private const int DIPINS_STARTDEG = 4;
        private const int DIPINS_STARTGD = 1;


		/// <summary>
		/// Creates a new instance of the <see cref="FinBankParamData"/> class.
		/// </summary>

		public FinBankParamData()
			{
			}


		/// <summary>
		/// Creates a new instance of the <see cref="FinBankParamData"/> class.
		/// </summary>
        /// <param name="aHIBPA">Specifies a <see cref="FinSegment"/> object that contains bank parameter data of type HIBPA.</param>

        public FinBankParamData(FinSegment aHIBPA)
			{
            if (aHIBPA == null)
                {
                // The constructor requires a HIBPA segment, because the HIBPA property expects it
                // as the first segment.
                throw new ArgumentNullException();
                }
            if (aHIBPA.Type != "HIBPA")
                {
                throw new ArgumentException();
                }
            m_aBPDSequence.Add(aHIBPA);
			}


        // Determines whether the bank parameter data instance contains banking dialogue data
        public bool IsEmpty {
            get { return m_aBPDSequence.Count == 0; }
        }


        /// <summary>
        /// Resets the cached segments and the start index together with the sequence, so that they
        /// stay consistent.
        /// </summary>
        public void Clear()
            {
            m_aBPDSequence.Clear();
            m_aHIPINS = null;
            m_aDIPINS = null;
            m_aHISHV = null;
			m_iFirstParamData = 0;
            }


		// Add parameter segments
        internal void Add(FinSegment aBPDSegment)
            {
            // The PIN/TAN segments are sorted when they are added. The segment object is sorted in
            // place and also stored in the sequence.
            switch (aBPDSegment.Type)
                {
                case "DIPINS":
                    m_aDIPINS = aBPDSegment;
                    _SortSegmentTypes(m_aDIPINS, DIPINS_STARTDEG, DIPINS_STARTGD);
                    break;

                case "HIPINS":
                    m_aHIPINS = aBPDSegment;
                    _SortSegmentTypes(m_aHIPINS, HIPINS_STARTDEG, HIPINS_STARTGD);
                    break;

                case "HISHV":
                    // A later HISHV segment replaces the earlier one.
                    m_aHISHV = new FinSecurityMethodParam(aBPDSegment);
                    break;
                }
                
            // Only the first segment with a six-character type fixes the start index. It is
            // checked before adding, so the index equals that segment's position.
            if (m_iFirstParamData == 0 && aBPDSegment.Type.Length == 6)
                {
                m_iFirstParamData = m_aBPDSequence.Count;
                }
                
            m_aBPDSequence.Add(aBPDSegment);
            }


		/// <summary>
		/// Specifies HIBPA segment.
		/// </summary>

        public FinSegment HIBPA {
            get {
                if (IsEmpty)
                    {
                    throw new InvalidOperationException("HIBPA: No BPD segments are available.");
                    }
                // Throws instead of returning null when the first segment is not HIBPA.
                FinSegment aHIBPA = m_aBPDSequence[0];
                if (aHIBPA.Type != "HIBPA")
                    {
                    throw new InvalidOperationException("HIBPA: First BPD segment is no HIBPA segment.");
                    }
                return aHIBPA;
                }
            }


        // Retrieves the country code from the HIBPA segment.
        public string CountryCode {
            get { return HIBPA.GetStringElement(3, 1); }
            }


        // Retrieves the bank code from the HIBPA segment.
        public string BankCode {
            get { return HIBPA.GetStringElement(3, 2); }
            }


        // Retrieves the version from the HIBPA segment.
        public int Version {
            get { return HIBPA.GetIntegerElement(2, 1); }
            }


        // Retrieves the bank name from the HIBPA segment.
        public string BankName {
            get {
                return HIBPA.GetStringElement(4, 1);
                }
            }


        // Retrieves the maximum number of tasks allowed for each message.
        public int MaxOrderTypes {
            get { return HIBPA.GetIntegerElement(5, 1); }
            }
            
            
		/// <summary>
		/// Retrieves the languages supported by a bank.
		/// </summary>

		public FinLanguage[] Languages {
			get {
                // The languages occupy element 6, group elements 1 to MaxGD.
                int n = HIBPA.MaxGD(6);
                FinLanguage[] aLanguages = new FinLanguage[n];
                for (int i = 1; i <= n; i++)
                    {
                    aLanguages[i - 1] = (FinLanguage) HIBPA.GetIntegerElement(6, i);
                    }
                return aLanguages;
				}
			}


        // Gets list of FinTS versions supported by bank.
        public int[ ] FinTSVersions {
            get {
                int n = HIBPA.MaxGD(7);
                int[ ] aFinTSVersions = new int[n];
                for (int i = 1; i <= n; i++) {
                    aFinTSVersions[i - 1] = HIBPA.GetIntegerElement(7, i);
                }
                return aFinTSVersions;
                }
            }


        // Retrieves the maximum length of a message that can be processed by the bank.
        public int MaxMsgSize {
            get { return HIBPA.GetIntegerElement(8, 1); }
        }


        // Retrieves the minimum timeout duration from the HIBPA segment.
        public int MinTimeout {
            get { return HIBPA.GetIntegerElement(9, 1); }
        }


        // Retrieves the maximum timeout duration from the HIBPA segment.
        public int MaxTimeout {
            get { return HIBPA.GetIntegerElement(10, 1); }
        }


        // Retrieves the current HIKOM segment.
        public FinSegment HIKOM {
            get {
                return m_aBPDSequence.FindSegment("HIKOM", 0);
                }
            }
            

        // Retrieves the current HISHV segment.
        public FinSegment HISHV {
            get {
                return ((m_aHISHV != null) ? m_aHISHV.HISHV : null);
                }
            }



        // Retrieves the most recent security method segment.
        public FinSecurityMethodParam SecurityMethodParam {
            get {
                return m_aHISHV;
                }
            }


        // Retrieves the HIKPV segment.
        public FinSegment HIKPV {
            get {
                return m_aBPDSequence.FindSegment("HIKPV", 0);
                }
            }


		// Determines the minimum length of a PIN
        public int MinLenPin
			{
            get {
				// Without any PIN segment the result is 0. A HIPINS value of 0 means "unspecified"
				// and becomes 1. With only DIPINS, the value is fixed at 1.
				int nLenPin = 0;

				if (m_aHIPINS != null)
					{
					nLenPin = m_aHIPINS.GetIntegerElement(5, 1);
					if (nLenPin == 0)
						{
						nLenPin = 1;
						}
					}
				else if (m_aDIPINS != null)
					{
					nLenPin = 1;
					}
				return nLenPin;
				}
			}


		// Determines the maximum length of a PIN
		public int MaxLenPin
			{
			get {
				// 0 in HIPINS is read as "no limit" and becomes 99. With only DIPINS, the value is
				// fixed at 6.
				int nLenPin = 0;
				if (m_aHIPINS != null)
					{
					nLenPin = m_aHIPINS.GetIntegerElement(5, 2);
					if (nLenPin == 0)
						{
						nLenPin = 99;
						}
					}
				else if (m_aDIPINS != null)
					{
					nLenPin = 6;
					}
				return nLenPin;
				}
			}


		// Determines the maximum length of a TAN
		public int MaxLenTan
			{
			get {
				// 0 in HIPINS becomes 99. With only DIPINS, the value is fixed at 35; without
				// either segment the result is 0.
				int nLenTan = 0;
				if (m_aHIPINS != null)
					{
					nLenTan = m_aHIPINS.GetIntegerElement(5, 3);
					if (nLenTan == 0)
						{
						nLenTan = 99;
						}
					}
				else if (m_aDIPINS != null)
					{
					nLenTan = 35;
					}
				return nLenTan;
				}
			}


		/// <summary>
		/// Retrieves the text for a user ID.
		/// </summary>

		public string TextUserID
			{
			get {
				if (m_aHIPINS != null)
					{
					return m_aHIPINS.GetStringElement(5, 4);
					}
                return null;
				}
			}


		/// <summary>
		/// Retrieves the text for a customer ID.
		/// </summary>

		public string TextCustID
			{
			get {
				if (m_aHIPINS != null)
					{
					return m_aHIPINS.GetStringElement(5, 5);
					}
                return null;
				}
			}



		/// <summary>
		/// Specifies the HIPINS segment.
		/// </summary>

		public FinSegment HIPINS {
			get { return m_aHIPINS; }
		}


		/// <summary>
		/// Specifies the DIPINS segment.
		/// </summary>

		public FinSegment DIPINS {
			get { return m_aDIPINS; }
		}


        /// <summary>
        /// Retrieves the address a bank provides for reporting problems.
        /// </summary>
        /// 
        /// <param name="nCommService">The type of communication service to report problems.</param>
        /// 
        /// <returns>The method returns the team/box mail-address to report problems.
        /// If the bank provides no address, the method returns NULL.</returns>

        public string FindCommAddress(FinCommService nCommService)
            {
            FinSegment aHIKOM = HIKOM;
            if (aHIKOM != null)
                {
                const int KOM_START_DEG = 4;
                const int KOM_MAX_DEG = 12;

                // The communication entries are checked in element order from 4 to 12. The first
                // entry for the service with a non-empty address wins.
                for (int iDEG = KOM_START_DEG; iDEG <= KOM_MAX_DEG; iDEG++)
                    {
                    FinCommService tCommService = (FinCommService) aHIKOM.GetIntegerElement(iDEG, 1);
                    string sCommAddress = aHIKOM.GetStringElement(iDEG, 2);
                    if (tCommService == nCommService)
                        {
                        if (sCommAddress != null && sCommAddress != "")
                            {
                            return sCommAddress;
                            }
                        }
                    }
                }
            return null;
            }


        /// <summary>
        /// This method is not intended to be used by FinTSAPI clients.
        /// </summary>
        /// 
        /// <param name="sSegmentType">Segment type.</param>
        /// 
        /// <param name="nMaxSegmentVersion">Maximum version of segment.</param>
        /// 
        /// <returns>The method returns a segment object.</returns>

        public FinSegment FindParameterSegment(string sSegmentType, int nMaxSegmentVersion)
			{
			return m_aBPDSequence.FindSegment(sSegmentType, nMaxSegmentVersion);
			}


		/// <summary>
		/// Determines if a TAN is required for a specific order type.
		/// </summary>
		/// 
		/// <param name="sSegmentType">Segment ID. Specify the order type identifier to determine if a TAN is required for this orde type.</param>
		/// 
		/// <returns>The method returns a negative value if the bank provides no segment ID. It returns 0 if the segment ID needs no TAN.
		/// It returns 1 if a TAN is required for this segment ID.</returns>

        public int TanRequired(string sSegmentType)
            {
            // Returns -1 when there is no PIN segment at all, or when the type is not listed.
            if (sSegmentType == null)
                {
                throw new System.ArgumentNullException();
                }
            if (sSegmentType.Length == 0)
                {
                throw new System.ArgumentOutOfRangeException();
                }

            FinSegment seg = null;
            int nTanRequired = -1;
            int iDEG = 0;
            int iGD = 0;

            // HIPINS takes precedence over DIPINS when both are present.
            if (m_aHIPINS != null)
                {
                seg = m_aHIPINS;
                iDEG = HIPINS_STARTDEG;
                iGD = HIPINS_STARTGD;
                }
            else if (m_aDIPINS != null)
                {
                seg = m_aDIPINS;
                iDEG = DIPINS_STARTDEG;
                iGD = DIPINS_STARTGD;
                }
            else                  
                {
                return -1;
                }

            // The type/flag pairs are scanned in steps of 2 until an empty type is found, which
            // marks the end of the list. The list is assumed to be terminated by such an empty
            // entry.
            for (; ; )
                {
                string sKnownSegId = seg.GetStringElement(iDEG, iGD);
                if (sKnownSegId == null)
                    {
                    break;
                    }
					
                if (seg.GetStringElement(iDEG, iGD) == sSegmentType)
                    {
                    nTanRequired = (seg.GetBoolElement(iDEG, iGD + 1)) ? 1 : 0;
                    break;
                    }
                    
                iGD += 2;
                }
            return nTanRequired;
            }


		/// <summary>
		/// Specifies the number of elements in the parameter data.
		/// </summary>

 		public int Count {
            get { 
                if (IsEmpty)
                    {
                    throw new InvalidOperationException("Count: No BPD segments are available.");
                    }
                // Counts only the parameter segments from the first six-character type on. Throws
                // when the data is empty rather than returning 0.
                return (m_aBPDSequence.Count - m_iFirstParamData); 
                }
        }


		// IEnumerable interface


		/// <summary>
		/// Retrieves a reference to an enumerator object to browse through parameter data.
		/// </summary>
		/// 
		/// <returns>The method returns a reference to an enumerator object.</returns>

 		public IEnumerator GetEnumerator()
			{
            return new FinParamDataEnumerator(this);
			}


        // Index operator
        public FinSegment this [int i]
			{
            get {
                if (IsEmpty)
                {
                    throw new InvalidOperationException("Indexer: No BPD segments are available.");
                    }
				// The index is relative to m_iFirstParamData, and the range is checked only by the
				// underlying sequence.
				return m_aBPDSequence[m_iFirstParamData + i];
				}
			}


		/// <summary>
		/// Saves the banking dialogue data to a specified stream.
		/// </summary>
		/// 
		/// <param name="aStream">Specifies a write stream. The contents of <see cref="FinBankParamData"/> are written to this stream. 
		/// </param>

		public void Write(Stream aStream)
			{
            if (aStream == null)
                {
                throw new ArgumentNullException();
                }
            m_aBPDSequence.Write(aStream, false);
            }


		/// <summary>
        /// Reads banking dialogue information from a specified stream.
		/// </summary>
        /// 
        /// <param name="aStream">Specifies a read stream. The contents of the method's return value are read from this stream. 
        /// </param>
		/// 
		/// <returns>The method returns a new instance of the <see cref="FinBankParamData"/> class with the data read from the stream.</returns>

        public static FinBankParamData Read(Stream aStream)
            {
            if (aStream == null)
                {
                throw new ArgumentNullException();
                }
            // A stream without segments yields an empty instance, on which HIBPA, Count and the
            // indexer throw.
            FinBankParamData aBPD = new FinBankParamData();
            FinSegment aSegment;
            // Reads segments until Read returns null. Each segment goes through Add, so the PIN
            // segments are sorted again and the start index is rebuilt.
            while ((aSegment = FinSegment.Read(aStream, Int32.MaxValue, true)) != null)
                {
                aBPD.Add(aSegment);
                }
            return aBPD;
            }


        // Sorts the named segment types alphabetically.
        private static void _SortSegmentTypes(FinSegment aXIPINS, int nDEG, int nGD)
            {
            int iMaxGD = aXIPINS.MaxGD(nDEG);
            // Selection sort over the type/flag pairs, using ordinal string comparison. Each pair
            // is swapped together with its TAN flag, so the flags stay with their types.
            for (; nGD < iMaxGD; nGD += 2)
                {
                string sSegmentType = aXIPINS.GetStringElement(nDEG, nGD);
                bool bTanRequired = aXIPINS.GetBoolElement(nDEG, nGD + 1);
                int nSmallPos = -1;
                string sSmallSegmentType = sSegmentType;
                for (int iChkGD = nGD + 2; iChkGD < iMaxGD; iChkGD += 2)
                    {
                    string sChkSegmentType = aXIPINS.GetStringElement(nDEG, iChkGD);
                    // Ordinal comparison gives the same order regardless of culture.
                    if (string.CompareOrdinal(sChkSegmentType, sSmallSegmentType) < 0)
                        {
                        nSmallPos = iChkGD;
                        sSmallSegmentType = sChkSegmentType;
                        }
                    }
                if (nSmallPos >= 0)
                    {
                    bool bChkTanRequired = aXIPINS.GetBoolElement(nDEG, nSmallPos + 1);
                    aXIPINS.SetStringElement(nDEG, nGD, sSmallSegmentType);
                    aXIPINS.SetBoolElement(nDEG, nGD + 1, bChkTanRequired);
                    aXIPINS.SetStringElement(nDEG, nSmallPos, sSegmentType);
                    aXIPINS.SetBoolElement(nDEG, nSmallPos + 1, bTanRequired);
                    }
                }
            }
		}
}
