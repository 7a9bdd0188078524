// OutboxOrder.cs - Outbox Order Object

using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using Galvira.Util;
using Galvira.Swift;

namespace Galvira.FinModel
{
    /// <summary>
    /// An order held in the outbox. It keeps what is to be sent (type, ordering account, text,
    /// currency, amount and the order's XML payload) and what came back (execution time, reference,
    /// ID, TAN, response texts and a protocol of status entries). The binary constructor and
    /// WriteBin persist these fields. The state changes through SetState, which saves the parent
    /// outbox and notifies the model.
    /// </summary>
    public class OutboxOrder : ModelObject
    {
        /// <summary>
        /// Starts as None. AddProtocolEntry raises it when an entry carries a higher status, and
        /// RetryOrder sets it back to Active.
        /// </summary>
        private OutboxOrderState m_nState = OutboxOrderState.None;

        private OutboxOrderType m_nType = OutboxOrderType.None;
        /// <summary>
        /// Object ID of the ordering account, which OrderAcct resolves through Model.Accts; it
        /// stays 0 until set.
        /// </summary>
        private int m_nOrderAcctOID = 0;
        private SwiftDate m_tEntryDate;
        private SwiftTime m_tEntryTime;
        private string m_sOrderText = null;
        private string m_sOrderCurrency = null;
        private decimal m_dOrderAmount = new decimal(0);

        /// <summary>
        /// Root element of the order's XML payload. It is persisted as its outer XML string and
        /// reparsed on load.
        /// </summary>
        private XmlElement m_xmlOrderData = null;

        private SwiftDate m_tExecutedDate;
        private SwiftTime m_tExecutedTime;
        private string m_sOrderReference = null;
        private string m_sOrderID = null;
        private string m_sUsedTAN = null;

        /// <summary>
        /// Texts returned for the order. AddResponseText appends to it and RetryOrder clears it.
        /// </summary>
        private List<string> m_vsResponseTexts = new List<string>();

        /// <summary>
        /// Set when AddProtocolEntry stores an entry it has not seen before, and kept until the
        /// NewProtocolEntries property is set back to false. While it is set, IsEmphasized is true.
        /// </summary>
        private bool m_fNewProtocolEntries = false;
        private List<OutboxOrderProtocolEntry> m_vProtocol = new List<OutboxOrderProtocolEntry>();

        /// <summary>
        /// Maps an order tag to its type. Unknown tags and null both fall to the default and give
        /// None, as do the data tags listed below, so None alone does not tell a real order from
        /// other data.
        /// </summary>
        public static OutboxOrderType GetOrderType(string sOrderTag)
        {
            switch (sOrderTag)
            {
                case "SingRemitt":                  return OutboxOrderType._UNSUPPORTED_SingRemitt;
                case "SingDirDeb":                  return OutboxOrderType._UNSUPPORTED_SingDirDeb;
                case "Reclassification":            return OutboxOrderType.Reclassification;
                case "EuroPaymt":                   return OutboxOrderType._UNSUPPORTED_EuroPaymt;
                case "SubmitPostdatedSingRemitt":   return OutboxOrderType._UNSUPPORTED_SubmitPostdatedSingRemitt;
                case "CancelPostdatedSingRemitt":   return OutboxOrderType.CancelPostdatedSingRemitt;
                case "SetupStandingOrder":          return OutboxOrderType._UNSUPPORTED_SetupStandingOrder;
                case "ModifyStandingOrder":         return OutboxOrderType._UNSUPPORTED_ModifyStandingOrder;
                case "CancelStandingOrder":         return OutboxOrderType.CancelStandingOrder;
                case "SepaSingRemitt":              return OutboxOrderType.SepaSingRemitt;
                case "MultRemitt":                  return OutboxOrderType._UNSUPPORTED_MultRemitt;
                case "MultDirDeb":                  return OutboxOrderType._UNSUPPORTED_MultDirDeb;
                case "InternationalRemitt":         return OutboxOrderType.IntRemitt;
                case "PrepaidLoad":                 return OutboxOrderType.PrepaidLoad;
                case "CustMsg":                     return OutboxOrderType.CustMsg;

                // SEPA:
                case "SepaSingDirDeb":              return OutboxOrderType.SepaSingDirDeb;
                case "SepaMultRemitt":              return OutboxOrderType.SepaMultRemitt;
                case "SepaMultDirDeb":              return OutboxOrderType.SepaMultDirDeb;
                case "SepaPostdatedSingRemitt":     return OutboxOrderType._UNSUPPORTED_SepaPostdatedSingRemitt;
                case "SepaCancelPostdatedSingRemitt": return OutboxOrderType.SepaCancelPostdatedSingRemitt;
                case "SepaCancelPostdatedSingDirDeb": return OutboxOrderType.SepaCancelPostdatedSingDirDeb;
                case "SepaSetupStandingOrder":      return OutboxOrderType.SepaSetupStandingOrder;
                case "SepaModifyStandingOrder":     return OutboxOrderType.SepaModifyStandingOrder;
                case "SepaCancelStandingOrder":     return OutboxOrderType.SepaCancelStandingOrder;

                case "MultIntRemitt":               return OutboxOrderType.MultIntRemitt;
                case "SepaReclassification":        return OutboxOrderType.SepaReclassification;
                case "SepaSetupStandingDirDeb":     return OutboxOrderType.SepaSetupStandingDirDeb;
                case "SepaModifyStandingDirDeb":    return OutboxOrderType.SepaModifyStandingDirDeb;
                case "SepaCancelStandingDirDeb":    return OutboxOrderType.SepaCancelStandingDirDeb;

                // (NOTES)
                //
                // A few tags that we are currently stuffing into the OutboxOrder
                // are listed next. OrderType will always be None. Even though these
                // are not real order tags, we let OrderTag retain their tag value
                // to be able to distinguish the types of each DataOrder.
                //
                case "Expense":                     return OutboxOrderType.None;
                case "Income":                      return OutboxOrderType.None;
                case "StmtEntry":                   return OutboxOrderType.None;
                case "OutboxOrder":                 return OutboxOrderType.None;
                case "Payee":                       return OutboxOrderType.None;
                case "AcctPortfItem":               return OutboxOrderType.None;
                case "AcctAsset":                   return OutboxOrderType.None;

                default:                            return OutboxOrderType.None;
            }
        }

        /// <summary>
        /// Reverse of GetOrderType, giving null for None and for any value not listed. The two maps
        /// are not a perfect round trip. _UNSUPPORTED_SingDirDeb04 shares the tag "SingDirDeb",
        /// which GetOrderType turns back into _UNSUPPORTED_SingDirDeb. IntRemitt pairs with the tag
        /// "InternationalRemitt" rather than its own name.
        /// </summary>
        public static string GetOrderTag(OutboxOrderType nOrderType)
        {
            switch (nOrderType)
            {
                case OutboxOrderType.None:                  return null;

                case OutboxOrderType._UNSUPPORTED_SingRemitt:           return "SingRemitt";
                case OutboxOrderType._UNSUPPORTED_SingDirDeb:
                case OutboxOrderType._UNSUPPORTED_SingDirDeb04:         return "SingDirDeb";
                case OutboxOrderType.Reclassification:      return "Reclassification";
                case OutboxOrderType._UNSUPPORTED_EuroPaymt:            return "EuroPaymt";
                case OutboxOrderType._UNSUPPORTED_SubmitPostdatedSingRemitt:    return "SubmitPostdatedSingRemitt";
                case OutboxOrderType.CancelPostdatedSingRemitt:    return "CancelPostdatedSingRemitt";
                case OutboxOrderType._UNSUPPORTED_SetupStandingOrder:           return "SetupStandingOrder";
                case OutboxOrderType._UNSUPPORTED_ModifyStandingOrder:          return "ModifyStandingOrder";
                case OutboxOrderType.CancelStandingOrder:            return "CancelStandingOrder";
                case OutboxOrderType.SepaSingRemitt:                return "SepaSingRemitt";
                case OutboxOrderType._UNSUPPORTED_MultRemitt:                   return "MultRemitt";
                case OutboxOrderType._UNSUPPORTED_MultDirDeb:                   return "MultDirDeb";
                case OutboxOrderType.IntRemitt:             return "InternationalRemitt";
                case OutboxOrderType.PrepaidLoad:                   return "PrepaidLoad";
                case OutboxOrderType.CustMsg:                   return "CustMsg";

                // SEPA:
                case OutboxOrderType.SepaSingDirDeb:                return "SepaSingDirDeb";
                case OutboxOrderType.SepaMultRemitt:                return "SepaMultRemitt";
                case OutboxOrderType.SepaMultDirDeb:                return "SepaMultDirDeb";
                case OutboxOrderType._UNSUPPORTED_SepaPostdatedSingRemitt:      return "SepaPostdatedSingRemitt";
                case OutboxOrderType.SepaCancelPostdatedSingRemitt: return "SepaCancelPostdatedSingRemitt";
                case OutboxOrderType.SepaCancelPostdatedSingDirDeb: return "SepaCancelPostdatedSingDirDeb";
                case OutboxOrderType.SepaSetupStandingOrder:        return "SepaSetupStandingOrder";
                case OutboxOrderType.SepaModifyStandingOrder:       return "SepaModifyStandingOrder";
                case OutboxOrderType.SepaCancelStandingOrder:       return "SepaCancelStandingOrder";

                case OutboxOrderType.MultIntRemitt:         return "MultIntRemitt";
                case OutboxOrderType.SepaReclassification:  return "SepaReclassification";
                case OutboxOrderType.SepaSetupStandingDirDeb:   return "SepaSetupStandingDirDeb";
                case OutboxOrderType.SepaModifyStandingDirDeb:  return "SepaModifyStandingDirDeb";
                case OutboxOrderType.SepaCancelStandingDirDeb:  return "SepaCancelStandingDirDeb";

                default:                            return null;
            }
        }

        /// <summary>
        /// Groups order types by payment format. The first group, which holds every _UNSUPPORTED_
        /// type except EuroPaymt and SepaPostdatedSingRemitt, gives DTAUS. The Sepa types and
        /// EuroPaymt give SEPA, both international remittance types give DTAZV, and PrepaidLoad and
        /// CustMsg give ANY. None and any unlisted value give Unknown.
        /// </summary>
        public static PaymtClass GetOrderPaymtClass(OutboxOrderType nOrderType)
        {
            switch (nOrderType)
            {
                case OutboxOrderType._UNSUPPORTED_SingRemitt:
                case OutboxOrderType._UNSUPPORTED_SingDirDeb:
                case OutboxOrderType.Reclassification:
                case OutboxOrderType._UNSUPPORTED_SubmitPostdatedSingRemitt:
                case OutboxOrderType.CancelPostdatedSingRemitt:
                case OutboxOrderType._UNSUPPORTED_SetupStandingOrder:
                case OutboxOrderType._UNSUPPORTED_ModifyStandingOrder:
                case OutboxOrderType.CancelStandingOrder:
                case OutboxOrderType._UNSUPPORTED_SingDirDeb04:
                case OutboxOrderType._UNSUPPORTED_MultRemitt:
                case OutboxOrderType._UNSUPPORTED_MultDirDeb:                   return PaymtClass.DTAUS;

                case OutboxOrderType._UNSUPPORTED_EuroPaymt:
                case OutboxOrderType.SepaSingRemitt:
                case OutboxOrderType.SepaSingDirDeb:
                case OutboxOrderType.SepaMultRemitt:
                case OutboxOrderType.SepaMultDirDeb:
                case OutboxOrderType._UNSUPPORTED_SepaPostdatedSingRemitt:
                case OutboxOrderType.SepaSetupStandingOrder:
                case OutboxOrderType.SepaModifyStandingOrder:
                case OutboxOrderType.SepaCancelStandingOrder:
                case OutboxOrderType.SepaCancelPostdatedSingRemitt:
                case OutboxOrderType.SepaCancelPostdatedSingDirDeb:
                case OutboxOrderType.SepaReclassification:
                case OutboxOrderType.SepaSetupStandingDirDeb:
                case OutboxOrderType.SepaModifyStandingDirDeb:
                case OutboxOrderType.SepaCancelStandingDirDeb:                  return PaymtClass.SEPA;

                case OutboxOrderType.IntRemitt:
                case OutboxOrderType.MultIntRemitt:                 return PaymtClass.DTAZV;
                case OutboxOrderType.PrepaidLoad:                   return PaymtClass.ANY;
                case OutboxOrderType.CustMsg:                       return PaymtClass.ANY;

                default:                return PaymtClass.Unknown;
            }
        }

        /// <summary>
        /// Looks up the display text under the type's tag, so it follows GetOrderTag. For None, the
        /// tag passed to Txt.Get is null.
        /// </summary>
        public static string GetOrderTypeText(OutboxOrderType nOrderType)
        {
            string sOrderTag = GetOrderTag(nOrderType);
            return Txt.Get(sOrderTag);
        }

        /// <summary>
        /// Creates an order with every field at its default. The type, account, text and payload
        /// are set afterwards through the properties.
        /// </summary>
        public OutboxOrder(Model aModel)
            : base(aModel)
        {
        }

        /// <summary>
        /// Restores an order from the binary store. The fields are read in exactly the order
        /// WriteBin writes them after the base data. Adding, removing or moving a field needs the
        /// same change in both methods, or every later field is misread.
        /// </summary>
        internal OutboxOrder(Model aModel, PersistBinData aBinData)
            : base(aModel, aBinData)
        {
            m_nState = (OutboxOrderState)aBinData.ReadInt32();

            m_nType = (OutboxOrderType)aBinData.ReadInt32();
            m_nOrderAcctOID = aBinData.ReadInt32();
            m_tEntryDate = aBinData.ReadSwiftDate();
            m_tEntryTime = aBinData.ReadSwiftTime();
            m_sOrderText = aBinData.ReadString();

            m_dOrderAmount = aBinData.ReadDecimal();

            string sOrderData = aBinData.ReadString();
            // A null or empty string leaves OrderData null without parsing. Malformed XML makes
            // LoadXml throw, which stops the load.
            if (sOrderData != null && sOrderData != "")
            {
                XmlDocument xmlOrderData = new XmlDocument();
                xmlOrderData.LoadXml(sOrderData);
                m_xmlOrderData = xmlOrderData.DocumentElement;
            }

            m_tExecutedDate = aBinData.ReadSwiftDate();
            m_tExecutedTime = aBinData.ReadSwiftTime();
            // The reference must be read before the protocol entries, because each restored entry
            // is built with it.
            m_sOrderReference = aBinData.ReadString();

            // Response texts are stored as a count followed by that many strings.
            int ct = aBinData.ReadInt32();
            for (int i = 0; i < ct; i++)
            {
                m_vsResponseTexts.Add(aBinData.ReadString());
            }

            // The currency is stored as a fixed three-character code after the response texts, not
            // next to the amount.
            m_sOrderCurrency = aBinData.ReadCode(3);
            m_sOrderID = aBinData.ReadString();
            m_fNewProtocolEntries = aBinData.ReadBool();

            // Protocol entries are stored as a count, then timestamp, one status byte and text for
            // each entry. ForceStatusUpdate is not stored, so restored entries take its default of
            // false.
            ct = aBinData.ReadInt32();
            for (int i = 0; i < ct; i++)
            {
                DateTime tTimeStamp = aBinData.ReadDateTime();
                OutboxOrderState nStatus = (OutboxOrderState)aBinData.ReadByte();
                string sText = aBinData.ReadString();

                OutboxOrderProtocolEntry aProtocolEntry = new OutboxOrderProtocolEntry(tTimeStamp, m_sOrderReference, nStatus, sText);
                m_vProtocol.Add(aProtocolEntry);
            }

            // The used TAN is the last field of the record.
            m_sUsedTAN = aBinData.ReadString();
        }

        /// <summary>
        /// Writes the base data, then each field in the order the binary constructor reads them
        /// back.
        /// </summary>
        internal override void WriteBin(PersistBinData aBinData)
        {
            base.WriteBin (aBinData);

            aBinData.WriteInt32((int)m_nState);

            aBinData.WriteInt32((int)m_nType);
            aBinData.WriteInt32(m_nOrderAcctOID);
            aBinData.WriteSwiftDate(m_tEntryDate);
            aBinData.WriteSwiftTime(m_tEntryTime);
            aBinData.WriteString(m_sOrderText);

            aBinData.WriteDecimal(m_dOrderAmount);

            // The payload is written as its outer XML string, or null when there is none; the
            // reader skips parsing in that case.
            string sOrderData = m_xmlOrderData != null ? (m_xmlOrderData as XmlNode).OuterXml : null;
            aBinData.WriteString(sOrderData);

            aBinData.WriteSwiftDate(m_tExecutedDate);
            aBinData.WriteSwiftTime(m_tExecutedTime);
            aBinData.WriteString(m_sOrderReference);

            int ct = m_vsResponseTexts.Count;
            // The count goes first so the reader knows how many strings follow.
            aBinData.WriteInt32(ct);
            for (int i = 0; i < ct; i++) aBinData.WriteString(m_vsResponseTexts[i]);
            
            aBinData.WriteCode(m_sOrderCurrency, 3);
            aBinData.WriteString(m_sOrderID);
            aBinData.WriteBool(m_fNewProtocolEntries);

            ct = m_vProtocol.Count;
            aBinData.WriteInt32(ct);
            for (int i = 0; i < ct; i++)
            {
                OutboxOrderProtocolEntry aProtocolEntry = m_vProtocol[i];
                aBinData.WriteDateTime(aProtocolEntry.TimeStamp);
                // Status is narrowed to a byte here and cast back on read, so state values must
                // fit in 0 to 255 to survive a save.
                aBinData.WriteByte((byte)aProtocolEntry.Status);
                aBinData.WriteString(aProtocolEntry.Text);
            }

            aBinData.WriteString(m_sUsedTAN);
        }

        // =====================================================================

        public override string Caption
        {
            // Adds the type abbreviation in front of the text unless the text already starts with
            // it. For example, with an abbreviation of "ÜW" and a text of "Rent", the caption
            // becomes "ÜW: Rent". A null text gives the abbreviation and colon alone.
            get
            {
                string sOrderTypeAbbr = OrderTypeAbbr + ": ";
                string sOrderText = m_sOrderText;
                if (sOrderText == null || !sOrderText.StartsWith(sOrderTypeAbbr))
                {
                    sOrderText = sOrderTypeAbbr + sOrderText;
                }
                return sOrderText;
            }
        }

        /// <summary>
        /// The owning outbox, found by casting Parent. A null parent gives null, and a parent of
        /// another type fails the cast.
        /// </summary>
        public Outbox Outbox { get { return (Outbox)Parent; } }

        public OutboxOrderState State { get { return m_nState; } }

        public string StateText
        {
            get { return GetOrderStateText(m_nState); }
        }

        /// <summary>
        /// Maps a state to localized text through keys of the form OrderState_ plus the state name.
        /// None and unlisted values give null.
        /// </summary>
        public static string GetOrderStateText(OutboxOrderState nState)
        {
                switch (nState)
                {
                    case OutboxOrderState.None:             return null;
                    case OutboxOrderState.Active:           return Txt.Get("OrderState_Active");
                    case OutboxOrderState.Succeeded:        return Txt.Get("OrderState_Succeeded");
                    case OutboxOrderState.SucceededInfo:    return Txt.Get("OrderState_SucceededInfo");
                    case OutboxOrderState.SucceededWarning: return Txt.Get("OrderState_SucceededWarning");
                    case OutboxOrderState.Failed:           return Txt.Get("OrderState_Failed");
                    case OutboxOrderState.Sending:          return Txt.Get("OrderState_Sending");
                    default:                                return null;
                }
        }

        /// <summary>
        /// Highlighted while the order is Active, or while it has protocol entries flagged by
        /// NewProtocolEntries.
        /// </summary>
        public override bool IsEmphasized { get { return m_nState == OutboxOrderState.Active || m_fNewProtocolEntries; } }

        /// <summary>
        /// The order's line in lists: its caption over the ordering account's name.
        /// </summary>
        public string ListPrimaryText { get { return Caption; } }
        public string ListSecondaryText { get { Acct aAcct = OrderAcct; return (aAcct != null) ? aAcct.AcctName : null; } }
        public string CurrencyCode { get { return OrderCurrency; } }

        public OutboxOrderType OrderType
        {
            get { return m_nType; }
            set
            {
                // As with the other setters below, a value equal to the current one changes
                // nothing and does not mark the order dirty.
                if (value != m_nType)
                {
                    m_nType = value;
                    SetDirty(false); // don't update timestamp
                }
            }
        }

        public string OrderTypeText { get { return GetOrderTypeText(m_nType); } }
        /// <summary>
        /// The text key is the tag plus "Prefix", so "SepaSingRemitt" gives "SepaSingRemittPrefix".
        /// For None the null tag concatenates as empty, leaving just "Prefix". Caption puts this
        /// abbreviation in front of the order text.
        /// </summary>
        public string OrderTypeAbbr { get { return Txt.Get(OrderTag + "Prefix"); } }

        public int OrderAcctOID
        {
            get { return m_nOrderAcctOID; }
            set
            {
                if (value != m_nOrderAcctOID)
                {
                    m_nOrderAcctOID = value;
                    SetDirty(false); // don't update timestamp
                }
            }
        }

        /// <summary>
        /// Resolves the account on every call from the current OID, so it follows changes to
        /// OrderAcctOID. The callers in this class handle a null result.
        /// </summary>
        public Acct OrderAcct { get { return Model.Accts.GetAcct(m_nOrderAcctOID); } }

        /// <summary>
        /// Builds up to three lines: holder name, formatted account number and formatted bank code.
        /// The account number falls back to the IBAN and the bank code to the BIC when empty. A
        /// line break goes only before the second and later lines. For example, no holder, an empty
        /// AcctNo with an IBAN set, and a bank code give two lines: the IBAN line, then the bank
        /// code line. Without an account the result is null; an account whose values are all empty
        /// gives an empty string.
        /// </summary>
        public string OrderAcctText
        {
            get
            {
                Acct aAcct = OrderAcct;
                string sOrderAcctText = null;
                if (aAcct != null)
                {
                    // 140 is only the starting capacity; the builder grows past it as needed.
                    StringBuilder sbAccountText = new StringBuilder(140);

                    string sAcctHolderName = aAcct.AcctHolderName;
                    string sAcctNo = aAcct.AcctNo; if (sAcctNo == null || sAcctNo == "") sAcctNo = aAcct.IBAN;
                    string sBankCode = aAcct.BankCode; if (sBankCode == null || sBankCode == "") sBankCode = aAcct.BIC;

                    if (sAcctHolderName != null && sAcctHolderName != "")
                    {
                        if (sbAccountText.Length > 0) sbAccountText.AppendLine();
                        sbAccountText.Append(sAcctHolderName);
                    }

                    if (sAcctNo != null && sAcctNo != "")
                    {
                        if (sbAccountText.Length > 0) sbAccountText.AppendLine();
                        sbAccountText.Append(Txt.Format("OutboxOrder_OrderingAcctNo", sAcctNo));
                    }

                    if (sBankCode != null && sBankCode != "")
                    {
                        if (sbAccountText.Length > 0) sbAccountText.AppendLine();
                        sbAccountText.Append(Txt.Format("OutboxOrder_OrderingBankCode", sBankCode));
                    }

                    sOrderAcctText = sbAccountText.ToString();
                }
                return sOrderAcctText;
            }
        }

        public SwiftDate EntryDate { get { return m_tEntryDate; } }
        public SwiftTime EntryTime { get { return m_tEntryTime; } }
        public string OrderText
        {
            get { return m_sOrderText; }
            set
            {
                // The value goes through Model.Trim before the comparison, so the stored text and
                // the change check both use the value it returns. The currency, reference, ID and
                // TAN setters below do the same.
                string sValue = Model.Trim(value);
                if (sValue != m_sOrderText)
                {
                    m_sOrderText = sValue;
                    SetDirty(false); // don't update timestamp
                }
            }
        }

        public string OrderCurrency
        {
            get { return m_sOrderCurrency; }
            set
            {
                string sValue = Model.Trim(value);
                if (sValue != m_sOrderCurrency)
                {
                    m_sOrderCurrency = sValue;
                    SetDirty(false); // don't update timestamp
                }
            }
        }
        public decimal OrderAmount
        {
            get { return m_dOrderAmount; }
            set
            {
                if (value != m_dOrderAmount)
                {
                    m_dOrderAmount = value;
                    SetDirty(false); // don't update timestamp
                }
            }
        }

        /// <summary>
        /// Derived from the type on each call, so it is null for None.
        /// </summary>
        public string OrderTag { get { return GetOrderTag(m_nType); } }

        public XmlElement OrderData
        {
            get { return m_xmlOrderData; }
            set
            {
                // XmlElement is compared by reference, so editing the current element in place is
                // not seen as a change. Only assigning a different element marks the order dirty.
                if (value != m_xmlOrderData)
                {
                    m_xmlOrderData = value; SetDirty(false); // don't update timestamp
                }
            }
        }

        public SwiftDate ExecutedDate { get { return m_tExecutedDate; } }
        public SwiftTime ExecutedTime { get { return m_tExecutedTime; } }

        public string OrderReference
        {
            get { return m_sOrderReference; }
            set
            {
                string sValue = Model.Trim(value);
                if (sValue != m_sOrderReference)
                {
                    m_sOrderReference = sValue;
                    SetDirty(false); // don't update timestamp
                }
            }
        }

        public string OrderID
        {
            get { return m_sOrderID; }
            set
            {
                string sValue = Model.Trim(value);
                if (sValue != m_sOrderID)
                {
                    m_sOrderID = sValue;
                    SetDirty(false); // don't update timestamp
                }
            }
        }

        public string UsedTAN
        {
            get { return m_sUsedTAN; }
            set
            {
                string sValue = Model.Trim(value);
                if (sValue != m_sUsedTAN)
                {
                    m_sUsedTAN = sValue;
                    SetDirty(false); // don't update timestamp
                }
            }
        }

        public string[] ResponseTexts
        {
            // Returns a new array on each call, so changes to it do not reach the stored list.
            // AddResponseText is the way to add.
            get { return m_vsResponseTexts.ToArray(); }
        }

        internal void AddResponseText(string sResponseText)
        {
            // Unlike AddProtocolEntry, this appends without checking for an equal text already
            // present.
            m_vsResponseTexts.Add(sResponseText);
            SetDirty(false); // don't update timestamp
        }

        public bool NewProtocolEntries
        {
            get { return m_fNewProtocolEntries; }
            set 
            { 
                // Setting it back to false ends the highlight from IsEmphasized once the order is
                // no longer Active.
                if (value != m_fNewProtocolEntries)
                {
                    m_fNewProtocolEntries = value; 
                    SetDirty(false);
                }
            }
        }

        public OutboxOrderProtocolEntry[] Protocol
        {
            // A new array on each call; the entries themselves are shared with the stored list.
            get { return m_vProtocol.ToArray(); }
        }

        internal void AddProtocolEntry(OutboxOrderProtocolEntry aProtocolEntry)
        {
            // The state only rises, judged by the enum's numeric order, so an entry with a lower
            // status never lowers it. SetState then saves the outbox and notifies the model.
            if (aProtocolEntry.Status > m_nState)
            {
                SetState(aProtocolEntry.Status);
            }

            // Entries equal in timestamp, status and text count as duplicates and are not stored
            // again. A repeated entry can still raise the state above, though.
            OutboxOrderProtocolEntry aCurrentProtocolEntry = _FindProtocolEntry(aProtocolEntry);
            if (aCurrentProtocolEntry == null)
            {
                m_vProtocol.Add(aProtocolEntry);
                // A new entry flags the order as having new protocol entries, which IsEmphasized
                // reports.
                m_fNewProtocolEntries = true;
                SetDirty(false); // don't update timestamp
            }
        }

        /// <summary>
        /// Clears everything the last send produced (execution time, reference, ID, TAN, response
        /// texts and protocol) and returns the order to Active. SetState comes last, so the save
        /// and notification it triggers see the cleared fields. If the order is already Active,
        /// that step does nothing and only SetDirty records the change.
        /// </summary>
        public void RetryOrder()
        {
            m_tExecutedDate = SwiftDate.NullDate;
            m_tExecutedTime = SwiftTime.NullTime;
            m_sOrderReference = null;
            m_sOrderID = null;
            m_sUsedTAN = null;
            m_vsResponseTexts.Clear();
            m_vProtocol.Clear();
            SetDirty(false); // don't update timestamp
            SetState(OutboxOrderState.Active);
        }

        /// <summary>
        /// Only a real change has effect: it marks the order dirty, saves the parent outbox when
        /// there is one, then calls Model.OutboxNotify. Setting the current state again does none
        /// of these.
        /// </summary>
        internal void SetState(OutboxOrderState nState)
        {
            if (nState != m_nState)
            {
                m_nState = nState;
                SetDirty(false); // don't update timestamp
                if (Parent != null) Parent.Save(); // store Outbox
                Model.OutboxNotify(this);
            }
        }

        /// <summary>
        /// Splits one DateTime into the separately kept date and time. Unlike the other changes in
        /// this class, it passes true to SetDirty.
        /// </summary>
        internal void SetEntryDateTime(DateTime dtEntry)
        {
            m_tEntryDate = new SwiftDate(dtEntry);
            m_tEntryTime = new SwiftTime(dtEntry);
            SetDirty(true);
        }

        /// <summary>
        /// Same split for the moment of execution, but with SetDirty(false) like the setters.
        /// </summary>
        internal void SetExecutedDateTime(DateTime dtExecuted)
        {
            m_tExecutedDate = new SwiftDate(dtExecuted);
            m_tExecutedTime = new SwiftTime(dtExecuted);
            SetDirty(false); // don't update timestamp
        }

        // =====================================================================
        // Overrides
        // =====================================================================

        public override int CompareTo(object aObject)
        {
            // Orders by entry date, then entry time, then OID, so orders with equal date and time
            // still get a fixed order. A non-OutboxOrder argument fails the cast, and a null
            // argument fails when its EntryDate is read.
            OutboxOrder aOutboxOrder = (OutboxOrder)aObject;
            int nComp = EntryDate.CompareTo(aOutboxOrder.EntryDate);
            if (nComp == 0) nComp = EntryTime.CompareTo(aOutboxOrder.EntryTime);
            if (nComp == 0) nComp = OID.CompareTo(aOutboxOrder.OID);
            return nComp;
        }

        /// <summary>
        /// Supplies a cell value for each column tag; unlisted tags go to the base class.
        /// </summary>
        public override object GetTableValue(string sColumnTag)
        {
            object oColumnValue = null;
            switch (sColumnTag)
            {
                case "Icon":                oColumnValue = State; break;
                // A null date gives a null cell instead of being converted.
                case "EntryDate":           oColumnValue = EntryDate.IsNull ? null : (object)EntryDate.ToDateTime(); break;
                case "AcctName":
                    Acct aAcct = OrderAcct;
                    oColumnValue = aAcct == null ? null : aAcct.AcctName;
                    break;

                case "OrderTag":            oColumnValue = OrderTag; break;
                case "OrderTypeText":       oColumnValue = OrderTypeText; break;
                case "OrderText":           oColumnValue = OrderText; break;
                case "OrderState":          oColumnValue = StateText; break;
                case "OrderReference":      oColumnValue = OrderReference; break;
                case "ExecutedDate":        oColumnValue = ExecutedDate.IsNull ? null : (object)ExecutedDate.ToDateTime(); break;
                case "CurrencyCode":        oColumnValue = OrderCurrency; break;
                case "Value":
                // "Value" and "Amount" share this case. A zero amount gives null, so the cell
                // shows empty rather than 0.
                case "Amount":              oColumnValue = OrderAmount == new decimal(0) ? null : (object)OrderAmount; break;

                case "OrderTypeAbbr":       oColumnValue = OrderTypeAbbr; break;
                case "OrderSubHeader":      oColumnValue = OrderTypeText; break;
                case "OrderAcct":           oColumnValue = OrderAcctText; break;
                case "OrderAmount":         oColumnValue = Model.FormatCurrency(OrderAmount, OrderCurrency); break;
                // The date in the current culture's short date format, followed by the time as
                // hours and minutes.
                case "EntryDateTime":       oColumnValue = EntryDate.ToDateTime().ToShortDateString() + " " + EntryTime.ToString(SwiftTimeFormat.HHmm); break;
                case "ExecutedDateTime":    oColumnValue = ExecutedDate.IsNull ? null : (object)(ExecutedDate.ToDateTime().ToShortDateString() + " " + ExecutedTime.ToString(SwiftTimeFormat.HHmm)); break;
                // ResponseTexts returns an array on each call, so an order without responses joins
                // to an empty string.
                case "OrderResponse":       oColumnValue = ResponseTexts == null ? null : (object)string.Join(Model.NEWLINE, ResponseTexts); break;
                // Protocol texts are appended in stored order with nothing placed between them.
                case "Protocol":
                    StringBuilder sbProtocol = new StringBuilder();
                    OutboxOrderProtocolEntry[] aProtocolEntries = Protocol;
                    if (aProtocolEntries != null)
                    {
                        for (int i = 0; i < aProtocolEntries.Length; i++)
                        {
                            sbProtocol.Append(aProtocolEntries[i].Text);
                        }
                    }
                    oColumnValue = sbProtocol.ToString();
                    break;

                default:                    oColumnValue = base.GetTableValue(sColumnTag); break;
            }
            return oColumnValue;
        }

        /// <summary>
        /// The report schema is looked up in the model's schema set under the key "OutboxOrder".
        /// </summary>
        protected override PaymtSchema GetReportSchema() { return Model.PaymtSchemas.GetObjectSchema("OutboxOrder"); }

        // =====================================================================
        // Private and Internal
        // =====================================================================

        private OutboxOrderProtocolEntry _FindProtocolEntry(OutboxOrderProtocolEntry aProtocolEntry)
        {
            // Linear search for an entry equal in timestamp, status and text; the order reference
            // is not compared. Returns the stored entry, or null when none matches.
            foreach (OutboxOrderProtocolEntry aCurrentProtocolEntry in m_vProtocol)
            {
                if (aCurrentProtocolEntry.TimeStamp == aProtocolEntry.TimeStamp &&
                    aCurrentProtocolEntry.Status == aProtocolEntry.Status &&
                    aCurrentProtocolEntry.Text == aProtocolEntry.Text)
                {
                    return aCurrentProtocolEntry;
                }
            }
            return null;
        }
    }

    // =========================================================================

    public static class OutboxOrderTypeConverter
    {
        /// <summary>
        /// Every order type the app can send (not None and not the unsupported ones). A type is
        /// unsupported when its first name, in the enum's order, is marked _UNSUPPORTED_; the later
        /// names of a value are other versions' names for it.
        /// </summary>
        public static OutboxOrderType[] GetAllOrderTypes()
        {
            List<OutboxOrderType> vTypes = new List<OutboxOrderType>();
            // Holds each value once, so only the first field carrying a value decides whether that
            // value is listed. A later field with the same value is skipped even if its name is
            // not marked.
            List<OutboxOrderType> vSeen = new List<OutboxOrderType>();
            // Reflection over the enum's public static fields yields its named constants,
            // including aliases that share a value.
            foreach (System.Reflection.FieldInfo aField in typeof(OutboxOrderType).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            {
                OutboxOrderType nType = (OutboxOrderType)aField.GetValue(null);
                if (vSeen.Contains(nType))
                    continue;
                vSeen.Add(nType);
                if (nType != OutboxOrderType.None && !aField.Name.StartsWith("_"))
                    vTypes.Add(nType);
            }
            return vTypes.ToArray();
        }

        /// <summary>
        /// Forwards to OutboxOrder.GetOrderTypeText, so both give the same text.
        /// </summary>
        public static string GetOrderTypeText(OutboxOrderType nOrderType)
        {
            return OutboxOrder.GetOrderTypeText(nOrderType);
        }
    }

    /// <summary>
    /// Sorts orders by entry date, then time, then OID, optionally reversed. The generic and the
    /// non-generic interface both go through _Compare, so they always agree.
    /// </summary>
    public class OutboxOrderDateComparer : IComparer<OutboxOrder>, System.Collections.IComparer
    {
        private bool m_fDescending = false;

        public OutboxOrderDateComparer(bool fDescending)
        {
            m_fDescending = fDescending;
        }

        int System.Collections.IComparer.Compare(object x, object y)
        {
            int nRetval = _Compare((OutboxOrder)x, (OutboxOrder)y);
            // Negating the result reverses the order, which also moves nulls from first to last.
            return m_fDescending ? -nRetval : nRetval;
        }

        int IComparer<OutboxOrder>.Compare(OutboxOrder x, OutboxOrder y)
        {
            int nRetval = _Compare(x, y);
            return m_fDescending ? -nRetval : nRetval;
        }

        private int _Compare(OutboxOrder x, OutboxOrder y)
        {
            // The same reference compares equal, and null sorts before any order. When date and
            // time match, the OID difference decides: x with OID 5 and y with OID 9 give -4, so x
            // comes first, or after y when descending.
            if (x == y) return 0;
            if (x == null) return -1;
            if (y == null) return 1;

            int nXID = x.OID;
            SwiftDate tXDate = x.EntryDate;
            SwiftTime tXTime = x.EntryTime;
            int nYID = y.OID;
            SwiftDate tYDate = y.EntryDate;
            SwiftTime tYTime = y.EntryTime;

            int nRetval = tXDate.CompareTo(tYDate);
            if (nRetval == 0)
            {
                nRetval = tXTime.CompareTo(tYTime);
                if (nRetval == 0) nRetval = nXID - nYID;
            }

            return nRetval;
        }
    }

    // =========================================================================

    public class OutboxOrderProtocolEntry
    {
        private DateTime m_tTimeStamp;
        private string m_sOrderReference;
        private OutboxOrderState m_nStatus;
        private string m_sText;
        private bool m_fForceStatusUpdate;

        /// <summary>
        /// Entries do not change after construction. fForceStatusUpdate is false when omitted.
        /// </summary>
        internal OutboxOrderProtocolEntry(DateTime tTimeStamp, string sOrderReference, OutboxOrderState nStatus, string sText, bool fForceStatusUpdate = false)
        {
            m_tTimeStamp = tTimeStamp;
            // The reference is kept in the entry itself, so it does not follow later changes to
            // the order's OrderReference.
            m_sOrderReference = sOrderReference;
            m_nStatus = nStatus;
            m_sText = sText;
            m_fForceStatusUpdate = fForceStatusUpdate;
        }

        // =====================================================================
        // Properties
        // =====================================================================

        public DateTime TimeStamp { get { return m_tTimeStamp; } }
        public string OrderReference { get { return m_sOrderReference; } }
        public OutboxOrderState Status { get { return m_nStatus; } }
        public string Text { get { return m_sText; } }
        public bool ForceStatusUpdate { get { return m_fForceStatusUpdate; } }
    }
}
