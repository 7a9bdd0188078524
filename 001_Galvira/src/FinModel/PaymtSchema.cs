/*
 * Holds one payment schema read from XML: a display title, an order tag mapped to an order type,
 * an optional payment class, account type and debit flag, and an ordered list of fields. ReadXml
 * expects a reader positioned at the PaymtSchema element and reads child elements in a fixed
 * order. Each Field element is handed to PaymtSchemaField.ReadXml and appended in document order,
 * and GetField and enumeration both follow that order. The properties only have getters, so their
 * values come from ReadXml.
 */
using System.Collections.Generic;
using System.Xml;

namespace Galvira.FinModel {

    /// <summary>
    /// Represents an XML paymt schema.
    /// </summary>
    public class PaymtSchema : IEnumerable<PaymtSchemaField> {

        //--------
        // Fields
        //--------

        string          m_sDisplayTitle;
        string          m_sOrderTag;
        OutboxOrderType m_nOrderType;
        PaymtClass      m_nPaymtClass;
        string          m_sAcctType;
        bool            m_fDebit;

        List<PaymtSchemaField> m_vFields;


        internal PaymtSchema () {

            // Twenty is only the starting capacity; the list grows if a schema has more fields.
            m_vFields = new List<PaymtSchemaField>(20);
        }


        /// <summary>
        /// The SEPA order tag.
        /// </summary>
        public string OrderTag {

            get { return m_sOrderTag; }
        }


        /// <summary>
        /// The PaymtClass.
        /// </summary>
        public PaymtClass Class {

            get { return m_nPaymtClass; }
        }


        /// <summary>
        /// The display title.
        /// </summary>
        public string DisplayTitle {

            get { return m_sDisplayTitle; }
        }


        /// <summary>
        /// The SEPA order type.
        /// </summary>
        public OutboxOrderType OrderType {

            get { return m_nOrderType; }
        }


        /// <summary>
        /// The account type (null, 'GIROKTO', 'CREDITCARD').
        /// </summary>
        public string AcctType {

            get { return m_sAcctType; }
        }


        /// <summary>
        /// Whether it is a debit payment (SEPA debit).
        /// </summary>
        public bool Debit {

            get { return m_fDebit; }
        }


        /// <summary>
        /// Get a field in this schema according to its tag attribute.
        /// Returns null if none found.
        /// </summary>
        public PaymtSchemaField GetField (string sTag) {

            // Linear search in document order, so if two fields share a tag the first one is
            // returned.
            foreach (PaymtSchemaField aField in m_vFields) {

                if (aField.Tag == sTag) {

                    return aField;
                }
            }

            return null;
        }


        internal void ReadXml (XmlReader aXmlReader) {

            aXmlReader.ReadStartElement("PaymtSchema");

            m_sDisplayTitle = aXmlReader.ReadElementString("DisplayTitle");
            m_sOrderTag = aXmlReader.ReadElementString("OrderTag");
            // The order type is derived from the tag as soon as the tag is read; it is not a
            // separate XML element.
            m_nOrderType = OutboxOrder.GetOrderType(m_sOrderTag);

            // IsStartElement checks the element name without consuming it. The optional elements
            // must therefore come in this order: PaymtClass, AcctType, Debit. An element out of
            // order makes ReadStartElement("Fields") throw.
            if (aXmlReader.IsStartElement("PaymtClass")) {
                string sPaymtClass = aXmlReader.ReadElementString();
                m_nPaymtClass = PaymtClassConverter.PaymtClassFromString(sPaymtClass);
            }
            else {
                // A schema without PaymtClass applies to PaymtClass.ANY.
                m_nPaymtClass = PaymtClass.ANY;
            }

            if (aXmlReader.IsStartElement("AcctType")) {
                m_sAcctType = aXmlReader.ReadElementString();
            }
            else {
                m_sAcctType = null;
            }

            if (aXmlReader.IsStartElement("Debit")) {
                // XmlConvert accepts "true", "false", "1" or "0"; any other text throws a
                // FormatException.
                m_fDebit = XmlConvert.ToBoolean(aXmlReader.ReadElementString());
            }
            else {
                m_fDebit = false;
            }

            aXmlReader.ReadStartElement("Fields");

            // The loop stops at the first element that is not named Field. ReadEndElement then
            // requires the closing Fields tag at that point.
            while (aXmlReader.IsStartElement("Field")) {

                PaymtSchemaField aField = new PaymtSchemaField();
                aField.ReadXml(aXmlReader);
                m_vFields.Add(aField);
            }

            aXmlReader.ReadEndElement(); // </Fields>

            aXmlReader.ReadEndElement();
        }


        #region ## IEnumerable Members ##

        /// <summary>
        /// Both explicit implementations return the list's own enumerator. Changing the list during
        /// a foreach therefore throws.
        /// </summary>
        IEnumerator<PaymtSchemaField> IEnumerable<PaymtSchemaField>.GetEnumerator () {

            return m_vFields.GetEnumerator();
        }


        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator () {

            return m_vFields.GetEnumerator();
        }

        #endregion
    }
}
