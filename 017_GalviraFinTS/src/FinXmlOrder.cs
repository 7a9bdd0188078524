using System;
using System.Xml;
using System.Text;

using Galvira.Swift;

namespace Galvira.FinTS {

/// <summary>The FinXmlOrder class represents an XML FinTS job.
/// Rather than sending a predefined order, the order is passed into
/// the constructor. It is important to make the XML order definition
/// as similar to a FinJob as possible, since the code path is largely
/// the same.</summary>
///
public class FinXmlOrder: FinOrder {

	/// <summary>The FinXmlOrder constructor creates a new XML FinTS
	/// order, specifying the order XML and a transformation
	/// definition.</summary>
    /// 
    /// <param name="xmlOrderSegment">The order segment in XML
    /// format. Note that only the segment element should be
    /// supplied, not superfluous parent elements.</param>
    ///
	/// <param name="aOrderTransmogrifier">FinTransmogrifier instance
	/// to create the outgoing XML order from the transformation
	/// definition, XML, format.</param>
	///
	/// <param name="aResponseTransmogrifier">FinTransmogrifier
	/// instance to create incoming XML results using the
	/// transformation definition, XML, format.</param>
	///
    public FinXmlOrder(XmlElement xmlOrderSegment, FinTransmogrifier aOrderTransmogrifier,
        FinTransmogrifier aResponseTransmogrifier): base(null, "FinXmlOrder") {
        // The response transformer may be null, in which case no response segments are turned into
        // XML.
        if (xmlOrderSegment == null || aOrderTransmogrifier == null) {
            throw new ArgumentNullException();
        }
        m_xmlOrder = xmlOrderSegment;
        m_aOrderTransmogrifier = aOrderTransmogrifier;
        m_aResponseTransmogrifier = aResponseTransmogrifier;

        // transmogrify
        FinSegment aOrderSegment = m_aOrderTransmogrifier.Transmogrify(xmlOrderSegment);
        // The segment must be set before the account and amount below are derived from the same
        // XML.
        SetOrderSegment(aOrderSegment);

        // augment results

        // order account
        OrderAcct = _ExtractAcct(xmlOrderSegment, "OrderingCustAcct");
        // order amount
        OrderAmount = _ExtractAmount(xmlOrderSegment);
        // order challenge
        OrderChallengeClass = m_aOrderTransmogrifier.ChallengeClass;
        // Challenge data comes from the transformation definition, not from the order XML.
        OrderChallengeParameter = m_aOrderTransmogrifier.ChallengeParameter;

        // order visualization class, and corresponding parameters
        if (m_aOrderTransmogrifier.VisualizationClass != 0) {
            // get account (optional)
            FinAcct aPayeeAcct = _ExtractAcct(xmlOrderSegment, "PayeeAcct");
            // get account (optional)
            FinAcct aPayerAcct = _ExtractAcct(xmlOrderSegment, "PayerAcct");
            // get scheduled date
            XmlElement xnScheduled = (XmlElement)_FindChildNode(xmlOrderSegment, "ScheduledDate");
            
            // Each case adds its parameters in a fixed order, and a null entry keeps a position
            // free. For a class whose accounts are missing from the XML, the null FinAcct throws
            // here.
            OrderVisualizationClass = m_aOrderTransmogrifier.VisualizationClass;
            switch(m_aOrderTransmogrifier.VisualizationClass) {
                // Classes 4, 16 and 34 share one parameter layout: amount, payee bank code, payee
                // account number.
                case 4:     // Tagesgeldanlage Kündigung || Termingeldanlage || Abruf Sparbrief
                case 16:    // Investmentanlage Verkauf
                case 34:    // Depotposition Ausbuchen
                    AddOrderVisualizationParameter(new FinDataElement(OrderAmount.Value));
                    AddOrderVisualizationParameter(new FinDataElement(aPayeeAcct.BankCode));
                    AddOrderVisualizationParameter(new FinDataElement(aPayeeAcct.AcctNo));
                    break;
                case 5:     // Festgeldanlage
                    AddOrderVisualizationParameter(new FinDataElement(OrderAmount.Value));
                    AddOrderVisualizationParameter(new FinDataElement(aPayeeAcct.AcctNo));
                    break;
                case 15:    // Investmentanlage Kauf
                    AddOrderVisualizationParameter(new FinDataElement(OrderAmount.Value));
                    AddOrderVisualizationParameter(new FinDataElement(aPayerAcct.BankCode));
                    AddOrderVisualizationParameter(new FinDataElement(aPayerAcct.AcctNo));
                    break;
                // The scheduled date is required for this class; without a ScheduledDate element
                // this throws.
                case 22:    // SEPA Einzelauftrag
                    AddOrderVisualizationParameter(new FinDataElement(OrderAmount.Value));
                    AddOrderVisualizationParameter(new FinDataElement(aPayeeAcct.BankCode));
                    AddOrderVisualizationParameter(new FinDataElement(aPayeeAcct.AcctNo));
                    AddOrderVisualizationParameter(new FinDataElement(SwiftDate.Parse(xnScheduled.InnerText, SwiftDateFormat.Parse1)));
                    break;
                case 40:    // Wertpapiersammelauftrag Auflösung
                    AddOrderVisualizationParameter(null);
                    // This reads OrderID during construction, before any execution has taken
                    // place.
                    AddOrderVisualizationParameter(new FinDataElement(OrderID));
                    AddOrderVisualizationParameter(new FinDataElement(OrderAmount.Value));
                    AddOrderVisualizationParameter(new FinDataElement(OrderAcct.AcctNo));
                    AddOrderVisualizationParameter(null);
                    AddOrderVisualizationParameter(new FinDataElement(aPayeeAcct.AcctNo));
                    break;
                case 43:    // Wertpapierlieferung
                    AddOrderVisualizationParameter(null);
                    AddOrderVisualizationParameter(new FinDataElement(OrderAmount.Value));
                    AddOrderVisualizationParameter(new FinDataElement(aPayeeAcct.BankCode));
                    AddOrderVisualizationParameter(null);
                    AddOrderVisualizationParameter(new FinDataElement(aPayeeAcct.AcctNo));
                    break;
            }
        }
    }

    /// <summary>The ResponseXml property returns the response from
    /// the Financial Institution, transmogrified to XML. The response
    /// is transmogrified in a custom XML format, similar to the XML
    /// order format. The property is only accessible after execution
    /// is complete.</summary>
    /// 
    /// <seealso cref="FinOrder.Executed"/>
    ///
    public XmlDocument          ResponseXml { get {
        // Reading before execution throws, so callers never see a response that is missing or only
        // partly built.
        if (!Executed) {
            throw new InvalidOperationException();
        }
        return m_xmlResponse;
    } }

    /// <summary>The OnExecuteComplete method constructs a FinTS
    /// response XML document from the request reference, the status
    /// segment and the received response segment(s).</summary>
    ///
    protected override void OnExecuteComplete() {
        XmlDocument        xmlResponse = new XmlDocument();
        XmlElement         xmlTopLevel = xmlResponse.CreateElement("Response");
        xmlResponse.AppendChild(xmlTopLevel);

        StringBuilder        sb = new StringBuilder();
        // The request reference has the form dialog/message/segment, for example "D1/2/3".
        sb.Append(DialogID);
        sb.Append('/');
        sb.Append(MsgNo);
        sb.Append('/');
        sb.Append(OrderSegment.SegNo);
        XmlElement           xnRequestRef = xmlResponse.CreateElement("RequestRef");
        xnRequestRef.InnerText = sb.ToString();
        xmlTopLevel.AppendChild(xnRequestRef);

        if (StatusSegment != null) {
            XmlDocument          xmlStatusResponse = g_aStatusTransmogrifier.Transmogrify(StatusSegment.Segment);
            XmlDocumentFragment  xdfStatus = xmlStatusResponse.CreateDocumentFragment();
            // Moving the children of the status root into a fragment drops the wrapper element, so
            // the status items become direct children of Response.
            while (xmlStatusResponse.DocumentElement.HasChildNodes) {
                xdfStatus.AppendChild(xmlStatusResponse.DocumentElement.FirstChild);
            }
            // The nodes are imported because they belong to a different XmlDocument and cannot be
            // appended directly.
            XmlNode              xnStatus2 = xmlResponse.ImportNode(xdfStatus, true);
            xmlTopLevel.AppendChild(xnStatus2);
        }

        if (m_aResponseTransmogrifier != null) {
            foreach (FinSegment aIncomingSegment in ResponseSegments) {
                m_aResponseTransmogrifier.Transmogrify(aIncomingSegment, xmlTopLevel);
            }
        }

        // Assigned last, so a failure above leaves the previous response unchanged.
        m_xmlResponse = xmlResponse;
    }

    private static FinAcct _ExtractAcct(XmlElement xmlOrder, string sAcctTag) {
        // The search is depth-first over the whole subtree, so a nested element can match ahead of
        // a later direct child.
        XmlNode            xnAcctInfo = _FindChildNode(xmlOrder, sAcctTag);
        if (xnAcctInfo == null) {
            return null;
        }
        FinAcct            aAcct = new FinAcct();
        XmlElement         xeAcctNo = xnAcctInfo["AcctNo"];
        if (xeAcctNo != null) {
            aAcct.AcctNo = xeAcctNo.InnerText;
        }
        XmlElement         xeSubAcctCharacteristic = xnAcctInfo["SubAcctCharacteristic"];
        if (xeSubAcctCharacteristic != null) {
            aAcct.SubAcctCharacteristic = xeSubAcctCharacteristic.InnerText;
        }
        XmlElement         xeBankID = xnAcctInfo["BankID"];
        if (xeBankID != null) {
            XmlElement     xeCountryCode = xeBankID["CountryCode"];
            if (xeCountryCode != null) {
                aAcct.CountryCode = xeCountryCode.InnerText;
            }
            XmlElement     xeBankCode = xeBankID["BankCode"];
            if (xeBankCode != null) {
                aAcct.BankCode = xeBankCode.InnerText;
            }
        }
        return aAcct;
    }

    private static SwiftAmt _ExtractAmount(XmlElement xmlOrder) {
        XmlNode            xnAmt = _FindChildNode(xmlOrder, "Amount");
        if (xnAmt == null) {
            return SwiftAmt.NullAmt;
        }
        XmlElement         xeValue = xnAmt["Value"];
        XmlElement         xeCurrency = xnAmt["Currency"];
        // Both value and currency must be present; otherwise the null amount is used.
        if (xeValue == null || xeCurrency == null) {
            return SwiftAmt.NullAmt;
        }
        return new SwiftAmt(xeValue.InnerText, xeCurrency.InnerText);
    }

    private static XmlNode _FindChildNode(XmlNode xmlParentNode, string sLocalName) {
        // Matches the local name only, so namespace prefixes are ignored. The first match in
        // document order is returned.
        foreach (XmlNode xnChildNode in xmlParentNode) {
            if (xnChildNode.LocalName == sLocalName) {
                return xnChildNode;
            }
            if (xnChildNode.HasChildNodes) {
                XmlNode    xnGrandChildNode = _FindChildNode(xnChildNode, sLocalName);
                if (xnGrandChildNode != null) {
                    return xnGrandChildNode;
                }
            }
        }
        return null;
    }

    private FinTransmogrifier   m_aOrderTransmogrifier;
    private FinTransmogrifier   m_aResponseTransmogrifier;
    /// <summary>
    /// One shared instance serves every order; its definition turns HIRMS version 2 segments into
    /// XML.
    /// </summary>
    private static FinTransmogrifier    g_aStatusTransmogrifier = new FinTransmogrifier(
        "<seg t=\"Status\" s=\"HIRMS\" v=\"2\"><deg t=\"RequestRespState\" n=\"99\"><de t=\"RespCode\" f=\"dig\" a=\"4\" b=\"4\"/><de t=\"ElementRef\" m=\"0\" f=\"an\" b=\"7\"/><de t=\"RespText\" f=\"an\" b=\"80\"/><de t=\"RespParam\" m=\"0\" n=\"10\" f=\"an\" b=\"35\"/></deg></seg>");
    private XmlElement          m_xmlOrder;
    private XmlDocument         m_xmlResponse;

} // class FinXmlOrder

} // namespace Galvira.FinTS
