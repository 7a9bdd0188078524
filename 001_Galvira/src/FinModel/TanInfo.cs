/*
 * Holds one TAN entry of a TAN list: its text, sequence number, status, time of use and notes,
 * with the owning TanInfos as its parent. Property setters mark the object dirty only when the
 * value really changes, and Use and Reuse group their changes into one update. Entries are ordered
 * by sequence number and then by OID, and each is read and written as one <TanInfo> XML element
 * inside the list's file. The static helper pulls a sequence number out of free challenge text, so
 * a caller can look up the matching entry.
 */
using System;
using System.Xml;

namespace Galvira.FinModel
{
    //-------------------------------------------------------------------------
    public class TanInfo : ModelObject
    {
        //---------------------------------------------------------------------

        private int m_nSeqNo;
        private string m_sTan;
        private TanStatus m_nStatus;
        private DateTime m_tUsed;
        private string m_sNotes;

        //---------------------------------------------------------------------
        // Returns the first number contained in the challenge, or -1.
        //
        internal static int GetSeqNoFromChallenge(string sChallenge)
        {
            // Reads the first run of decimal digits and stops at the first non-digit after it.
            // Example: 'abc 12x34' gives 12; null, or text without digits, gives -1.
            if (sChallenge == null)
                return -1;

            bool readnum = false;
            int sn = -1;
            foreach (char ch in sChallenge)
            {
                if (ch >= '0' && ch <= '9')
                {
                    if (!readnum)
                    {
                        readnum = true;
                        sn = ch - '0';
                    }
                    else
                        sn = sn * 10 + (ch - '0');
                }
                else if (readnum)
                    break;
            }
            return sn;
        }

        //---------------------------------------------------------------------
        public TanInfo(Model aModel)
            : base(aModel)
        {
            // -1 marks a number not yet assigned; TanInfos.Add replaces it with the list's next
            // number.
            m_nSeqNo = -1;
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Returns the parent TanInfo list.
        /// </summary>
        //---------------------------------------------------------------------
        public TanInfos TanInfos
        {
            get { return (TanInfos)Parent; }
        }

        //---------------------------------------------------------------------
        public int SeqNo
        {
            get { return m_nSeqNo; }
            set
            {
                if (value != m_nSeqNo)
                {
                    m_nSeqNo = value;
                    // Flagged as an index change because CompareTo orders entries by SeqNo.
                    SetDirty(/* fIsIndexChange = */ true);
                }
            }
        }

        //---------------------------------------------------------------------
        public string PaddedSeqNo
        {
            get
            {
                // Unnumbered entries and entries not yet in a list show an empty string.
                string PaddedSeqNo = String.Empty;

                if (m_nSeqNo >= 0 && Parent != null)
                {
                    // The width is the digit count of the highest number handed out so far, with a
                    // minimum of 3. Example: NextSeqNo 1500 gives a limit of 1499 and a width of
                    // 4, so SeqNo 7 shows as '0007'; with NextSeqNo 50 the width is 3 and it shows
                    // as '007'.
                    int searchlimit = TanInfos.TanList.NextSeqNo() - 1;
                    int nPrecision = searchlimit < 1000 ? 3 : searchlimit.ToString().Length;

                    PaddedSeqNo = m_nSeqNo.ToString().PadLeft(nPrecision, '0');
                }

                return PaddedSeqNo;
            }
        }

        //---------------------------------------------------------------------
        public string Tan
        {
            get { return m_sTan; }
            set
            {
                // The text is trimmed through Model.Trim before the comparison, so an edit that
                // only changes surrounding whitespace does not mark the entry dirty.
                string sNewValue = Model.Trim(value);
                if (sNewValue != m_sTan)
                {
                    m_sTan = sNewValue;
                    SetDirty();
                }
            }
        }

        //---------------------------------------------------------------------
        public TanStatus Status
        {
            get { return m_nStatus; }
            set
            {
                if (value != m_nStatus)
                {
                    m_nStatus = value;
                    SetDirty();
                }
            }
        }

        //---------------------------------------------------------------------
        public DateTime Used
        {
            get { return m_tUsed; }
            set
            {
                if (value != m_tUsed)
                {
                    m_tUsed = value;
                    SetDirty();
                }
            }
        }

        //---------------------------------------------------------------------
        public string Notes
        {
            get { return m_sNotes; }
            set
            {
                string sNewValue = Model.Trim(value);
                if (sNewValue != m_sNotes)
                {
                    m_sNotes = sNewValue;
                    SetDirty();
                }
            }
        }

        //---------------------------------------------------------------------
        public void Use()
        {
            // The update bracket makes the status change and the timestamp change a single update.
            this.BeginUpdate();
            Status = TanStatus.Used;
            Used = DateTime.Now;
            this.EndUpdate();
        }

        //---------------------------------------------------------------------
        public void Reuse()
        {
            this.BeginUpdate();
            // Used keeps its old time, but WriteTanInfoXml writes it only for used entries, so it
            // is not saved for an entry made available again.
            Status = TanStatus.Available;
            this.EndUpdate();
        }

        //---------------------------------------------------------------------

        public override string Caption { get { return PaddedSeqNo; } }

        public override int CompareTo(object aObject)
        {
            TanInfo tan = (TanInfo)aObject;

            // Orders by sequence number, with ties broken by OID; the argument must be a TanInfo,
            // or the cast throws.
            int nResult = m_nSeqNo - tan.m_nSeqNo;
            if (nResult == 0)
            {
                nResult = OID - tan.OID;
            }
            return nResult;
        }

        //---------------------------------------------------------------------

        internal void ReadTanInfoXml(XmlReader aXmlReader)
        {
            aXmlReader.ReadStartElement();

            // Fields are assigned directly, bypassing the setters, so loading neither trims nor
            // marks anything dirty. Tan and Status must come first, in this order, and the
            // optional elements after them must keep the order shown.
            m_sTan = aXmlReader.ReadElementString("Tan");
            m_nStatus = (TanStatus)XmlConvert.ToInt32(aXmlReader.ReadElementString("Status"));

            if (aXmlReader.IsStartElement("Used"))
            {
                string s = aXmlReader.ReadElementString();
                m_tUsed = XmlConvert.ToDateTime(s);
            }

            if (aXmlReader.IsStartElement("SeqNo"))
            {
                m_nSeqNo = XmlConvert.ToInt32(aXmlReader.ReadElementString());
            }
            else
            {
                // An entry stored without SeqNo reads back as -1, which means unnumbered.
                m_nSeqNo = -1;
            }

            if (aXmlReader.IsStartElement("Ben"))
            {
                // Ben, Amount and Currency are read past and discarded; WriteTanInfoXml does not
                // write them back.
                aXmlReader.Skip();
            }

            if (aXmlReader.IsStartElement("Amount"))
            {
                aXmlReader.Skip();
            }

            if (aXmlReader.IsStartElement("Currency"))
            {
                aXmlReader.Skip();
            }

            if (aXmlReader.IsStartElement("Notes"))
            {
                m_sNotes = aXmlReader.ReadElementString();
            }

            aXmlReader.ReadEndElement();
        }

        //---------------------------------------------------------------------

        internal void WriteTanInfoXml(XmlWriter aXmlWriter)
        {
            aXmlWriter.WriteStartElement("TanInfo");
            aXmlWriter.WriteElementString("Tan", m_sTan);
            aXmlWriter.WriteElementString("Status", XmlConvert.ToString((int)m_nStatus));

            if (m_nStatus == TanStatus.Used)
            {
                // The time is written in UTC form, and only for used entries.
                string s = XmlConvert.ToString(m_tUsed, XmlDateTimeSerializationMode.Utc);
                aXmlWriter.WriteElementString("Used", s);
            }

            // Negative numbers and empty notes are left out; they read back as -1 and as an unset
            // notes value.
            if (m_nSeqNo >= 0)
            {
                aXmlWriter.WriteElementString("SeqNo", XmlConvert.ToString(m_nSeqNo));
            }

            if (m_sNotes != null && m_sNotes != "")
            {
                aXmlWriter.WriteElementString("Notes", m_sNotes);
            }

            aXmlWriter.WriteEndElement();
        }
    }
}
