/*
 * Requests a portfolio securities list and collects the bank's reply as raw Swift text. After
 * execution, OnExecuteComplete joins the binary payload of the response segments into one buffer.
 * PortfSecuritiesList parses that buffer on each read, with SwiftMessageType choosing 535 or 571
 * from the order segment version. InsertScrollRef puts a continuation reference into the same
 * order segment so that a follow-up request can fetch further parts.
 */
using System;
using System.IO;
using Galvira.Swift;

namespace Galvira.FinTS
{
    /// <summary>Portfolio securities list in FinTS protocol.</summary>
    public class FinPortfList : FinOrder
    {
        /// <summary>
        /// Holds the joined payload of the response segments. It stays null until OnExecuteComplete
        /// finds a non-empty chunk, and while it is null PortfSecuritiesList returns null.
        /// </summary>
        private FinByteBuffer m_aPortfSecuritiesListBuffer = null;

        /// <summary>Constructor.</summary>
        /// <param name="aOrderSegment">HKWPD order segment</param>
        public FinPortfList(FinSegment aOrderSegment)
            : base(aOrderSegment, "FinPortfList")
        {
        }

        /// <summary>Securities list.</summary>
        /// <value>Securities list 535 or 571, or <b>null</b> if no securities list was included</value>
        public SwiftStatementOfHoldings PortfSecuritiesList
        {
            get
            {
                if (m_aPortfSecuritiesListBuffer == null)
                {
                    return null;
                }
                // The buffer is parsed again on every access, so each read builds a new statement.
                // A segment version outside the mapping gives 0 and falls through to null.
                int nSwiftMessageType = SwiftMessageType;
                switch (nSwiftMessageType)
                {
                    case 535:
                    case 571:
                        {
                            // Wraps the buffer's bytes from Offset for Length bytes as a read-only
                            // stream, since writable is false.
                            MemoryStream aMemoryStream = new MemoryStream(
                                m_aPortfSecuritiesListBuffer.Bytes,
                                m_aPortfSecuritiesListBuffer.Offset,
                                m_aPortfSecuritiesListBuffer.Length,
                                false);
                            SwiftReader aSwiftReader = new SwiftReader(aMemoryStream, SwiftOptions.All);
                            SwiftStatementOfHoldings tSwiftStatementOfHoldings =
                                SwiftStatementOfHoldings.Read(nSwiftMessageType, aSwiftReader);
                            return tSwiftStatementOfHoldings;
                        }
                }
                return null;
            }
        }

        /// <summary>Raw buffer untouched by parser.</summary>
        /// <value>raw buffer</value>
        public FinByteBuffer PortfSecuritiesListBuffer
        {
            get
            {
                return m_aPortfSecuritiesListBuffer;
            }
        }

        /// <summary>Resulting Swift message type.</summary>
        /// <value>Swift message type</value>
        public int SwiftMessageType
        {
            get
            {
                int nSwiftMessageType = 0;
                // Versions 1, 2 and 4 give 571, versions 3, 5 and 6 give 535, and any other
                // version gives 0.
                switch (OrderSegment.Version)
                {
                    case 1:
                    case 2:
                    case 4:
                        nSwiftMessageType = 571;
                        break;
                    case 3:
                    case 5:
                    case 6:
                        nSwiftMessageType = 535;
                        break;
                }
                return nSwiftMessageType;
            }
        }

        /// <summary>Called when execution is complete.</summary>
        protected override void OnExecuteComplete()
        {
            foreach (FinSegment aFinSegment in ResponseSegments)
            {
                // Chunks are taken in the order of ResponseSegments, and null or empty chunks are
                // skipped.
                FinByteBuffer aPortfSecuritiesListBuffer = aFinSegment.GetBinaryElement(2, 1);
                if (aPortfSecuritiesListBuffer != null && aPortfSecuritiesListBuffer.Length > 0)
                {
                    if (m_aPortfSecuritiesListBuffer == null)
                    {
                        // The first chunk's buffer object itself is kept, so every later chunk is
                        // appended into that object.
                        m_aPortfSecuritiesListBuffer = aPortfSecuritiesListBuffer;
                    }
                    else
                    {
                        // add any missing CRLF
                        if (m_aPortfSecuritiesListBuffer.Length > 0)
                        {
                            byte nLastByte = m_aPortfSecuritiesListBuffer[m_aPortfSecuritiesListBuffer.Length - 1];
                            byte nFirstByte = aPortfSecuritiesListBuffer[0];
                            // If the collected text ends with '-' and the next chunk starts with
                            // ':', CR LF is inserted between them, so "ab-" followed by ":cd"
                            // becomes "ab-\r\n:cd". Any other boundary is joined unchanged.
                            if (nLastByte == '-' && nFirstByte == ':')
                            {
                                // in case of missing CRLF, add CRLF
                                m_aPortfSecuritiesListBuffer.AppendByte((byte)'\r');
                                m_aPortfSecuritiesListBuffer.AppendByte((byte)'\n');
                            }
                        }
                        m_aPortfSecuritiesListBuffer.AppendByteBuffer(aPortfSecuritiesListBuffer);
                    }
                }
            }
        }

        /// <summary>Inserts scroll reference.</summary>
        /// <param name="sScrollRef">scroll reference (length 1-35)</param>
        /// <exception cref="System.ArgumentOutOfRangeException">When <paramref name="sScrollRef"/> is too short or long.</exception>
        /// <exception cref="System.ArgumentNullException">When <paramref name="sScrollRef"/> is <b>null</b>.</exception>
        /// <returns><b>true</b>If scroll reference could be inserted, otherwise <b>false</b>,
        /// in which case the request must be canceled with an empty transaction</returns>
        protected override bool InsertScrollRef(string sScrollRef)
        {
            if (sScrollRef == null)
            {
                throw new ArgumentNullException();
            }
            // Accepts 1 to 35 characters, and the method returns true after every successful
            // store.
            if (sScrollRef.Length == 0 || sScrollRef.Length > 35)
            {
                throw new ArgumentOutOfRangeException();
            }
            // Follows the layout written by FinPortfListBuilder.Build. From version 4 on, currency
            // and exchange rate quality fill elements 3 and 4, which moves max entries to 5 and
            // the scroll reference to 6. Older versions use 3 for max entries and 4 for the scroll
            // reference.
            int nDE = (OrderSegment.Version >= 4) ? 6 : 4;
            OrderSegment.SetStringElement(nDE, 1, sScrollRef);
            return true;
        }
    }
}
