/*
 * Holds the TanInfo entries of one TAN list together with the list's number, contact name and
 * status, and persists them as XML through the ModelCollection base. TanList owns one instance and
 * is reached back through the TanList property, which Add uses to number new entries. Loading
 * reads the list fields and then each <TanInfo> element, handing each entry to LoadObject. Saving
 * writes the same structure back, without the legacy elements.
 */
using System;
using System.Xml;

namespace Galvira.FinModel
{
    //-------------------------------------------------------------------------
    /// <summary>
    /// The TanInfos class represents a set of TANs.
    /// </summary>
    //-------------------------------------------------------------------------
    public class TanInfos : ModelCollection
    {
        //---------------------------------------------------------------------

        private TanList m_aTanList;
        private string m_sNumber;
        private string m_sContactName;
        private TanListStatus m_nStatus;

        //---------------------------------------------------------------------
        internal TanInfos(Model aModel, TanList aTanList)
            : base(aModel, 100, PersistFormat.Xml)
        {
            m_aTanList = aTanList;

            // Defaults for a list that has not been read from a file: number '0000', no contact
            // name, status active.
            m_sNumber = "0000";
            m_sContactName = null;
            m_nStatus = TanListStatus.Active;
        }

        //---------------------------------------------------------------------
        internal TanList TanList
        {
            get { return m_aTanList; }
        }

        //---------------------------------------------------------------------
        internal string Number
        {
            get { return m_sNumber; }
            set
            {
                string sNewValue = Model.Trim(value);
                if (sNewValue != m_sNumber)
                {
                    m_sNumber = sNewValue;
                    // TanList wraps each metadata change in BeginUpdate/EndUpdate on this
                    // collection.
                    SetChanged();
                }
            }
        }

        //---------------------------------------------------------------------
        internal string ContactName
        {
            get { return m_sContactName; }
            set
            {
                string sNewValue = Model.Trim(value);
                if (sNewValue != m_sContactName)
                {
                    m_sContactName = sNewValue;
                    SetChanged();
                }
            }
        }

        //---------------------------------------------------------------------
        internal TanListStatus Status
        {
            get { return m_nStatus; }
            set
            {
                if (value != m_nStatus)
                {
                    m_nStatus = value;
                    SetChanged();
                }
            }
        }

        //---------------------------------------------------------------------
        public TanInfo TanAt(int nIndex)
        {
            return (TanInfo)ObjectAt(nIndex);
        }

        //---------------------------------------------------------------------
        public void DeleteTans(TanStatus nStatus)
        {
            // The update bracket turns all the removals into one update.
            this.BeginUpdate();
            // Walks backwards so that removing index i does not shift entries not yet visited.
            // Example: with four entries and matches at 1 and 2, index 2 goes first, and index 1
            // still points at the right entry.
            for (int i = this.Count - 1; i >= 0; i--)
            {
                TanInfo tan = (TanInfo)ObjectAt(i);
                if (tan.Status == nStatus)
                {
                    RemoveObjectAt(i);
                }
            }
            this.EndUpdate();
        }

        //---------------------------------------------------------------------

        public override int Add(ModelObject aObject)
        {
            TanInfo info = (TanInfo)aObject;

            // Only unnumbered entries get a number: the last entry's SeqNo plus one, or 1 for an
            // empty list. A number chosen by the caller is kept, even when it is already in use.
            if (info.SeqNo < 0)
            {
                info.SeqNo = m_aTanList.NextSeqNo();
            }

            return base.Add(aObject);
        }

        //---------------------------------------------------------------------

        protected override bool OnReadXml(XmlReader aXmlReader)
        {
            //-----------------------------------------------------------------
            // <xml>
            //   <TanList>
            //     <Number>.</Number>
            //     <ContactName>.</ContactName>
            //     <Status>0</Status>
            //     <TanInfo>
            //        <Tan></Tan>
            //        <Status></Status>
            //     </TanInfo>
            //   </TanList>
            // <xml>
            //-----------------------------------------------------------------

            aXmlReader.ReadStartElement("TanList");

            // Nothing more is read when the reader is at the end of input after the TanList start
            // tag, and the defaults stay in place.
            if (!aXmlReader.EOF)
            {
                // Number and Status are required and read in this order; ContactName between them
                // is optional.
                m_sNumber = aXmlReader.ReadElementString("Number");

                if (aXmlReader.IsStartElement("ContactName"))
                {
                    m_sContactName = aXmlReader.ReadElementString();
                }
                m_nStatus = (TanListStatus)XmlConvert.ToInt32(aXmlReader.ReadElementString("Status"));

                // Skip legacy data:
                if (aXmlReader.IsStartElement("TanLength"))
                {
                    // TanLength, SeqNoLength and Notes are skipped when present, and OnWriteXml
                    // does not write them back.
                    aXmlReader.Skip();
                }

                if (aXmlReader.IsStartElement("SeqNoLength"))
                {
                    aXmlReader.Skip();
                }

                if (aXmlReader.IsStartElement("Notes"))
                {
                    aXmlReader.Skip();
                }

                // Read TanInfo's:
                while (aXmlReader.IsStartElement("TanInfo"))
                {
                    TanInfo tan = new TanInfo(this.Model);
                    tan.ReadTanInfoXml(aXmlReader);
                    // LoadObject is used rather than Add, so stored sequence numbers are not
                    // replaced.
                    LoadObject(tan);
                }

                aXmlReader.ReadEndElement();
            }

            return true;
        }

        protected override bool OnWriteXml(XmlWriter aXmlWriter)
        {
            aXmlWriter.WriteStartElement("TanList");
            aXmlWriter.WriteElementString("Number", m_sNumber);

            // An empty contact name is left out and reads back as null.
            if (!String.IsNullOrEmpty(m_sContactName))
            {
                aXmlWriter.WriteElementString("ContactName", m_sContactName);
            }
            aXmlWriter.WriteElementString("Status", XmlConvert.ToString((int)m_nStatus));

            // Entries are written in the collection's enumeration order.
            foreach (TanInfo tan in this)
            {
                tan.WriteTanInfoXml(aXmlWriter);
            }

            aXmlWriter.WriteEndElement();

            return true;
        }
    }
}
