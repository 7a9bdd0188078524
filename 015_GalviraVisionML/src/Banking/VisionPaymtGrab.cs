/*
 * Turns scanned payment data into a VisionPaymtGrab record holding payee name, IBAN, BIC,
 * currency, amount, end-to-end reference and purpose lines. GrabQrCode tries the structured
 * decoders in a fixed order and returns the first non-null result: SEPA QR code, then the supa and
 * bank/singlepaymentsepa schemes for absolute URIs, then the DK-prefixed QR-TAN form. GrabText and
 * GrabPhotoText instead mine free or recognised text with regular expressions and the DataMine
 * helpers. Every decoder fills the record through its property setters. IBAN and BIC are therefore
 * whitespace-squeezed and validated on the way in, and a valid IBAN also sets CountryCode.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using Galvira.Interweb;
using Galvira.Util;
using Galvira.Sepa;
using Galvira.Supa;
using Galvira.Swift;

namespace Galvira.VisionML.Banking
{
    /// <summary>
    /// Mutable holder for one recognised payment. Only Source is fixed at construction; every other
    /// field is set through properties by the grabbers below.
    /// </summary>
    public class VisionPaymtGrab
    {
        VisionPaymtGrabSource m_nSource;
        string m_sName;
        string m_sIBAN;
        string m_sBIC;
        string m_sCurrencyCode;
        decimal m_dAmount;
        string m_sEndToEndId;
        SwiftTextLines m_aPaymtPurpose;
        /// <summary>
        /// Set by the IBAN setter from a valid IBAN, but it can also be set directly. An IBAN that
        /// fails validation leaves the previous value in place.
        /// </summary>
        string m_sCountryCode;

        public VisionPaymtGrab(VisionPaymtGrabSource nSource)
        {
            m_nSource = nSource;
            // Starts as an empty line collection so that grabbers such as GrabPhotoText can call
            // PaymtPurpose.AddLine without creating one. The property setter may still replace it,
            // including with null.
            m_aPaymtPurpose = new SwiftTextLines();
        }

        public VisionPaymtGrabSource Source { get { return m_nSource; } }

        public string Name { get { return m_sName; } set { m_sName = value; } }

        public string IBAN
        {
            get { return m_sIBAN; }
            set 
            {
                // Whitespace is removed first, so a spaced print form such as "AB12 3456" is
                // validated as "AB123456". An all-whitespace value squeezes to null.
                var sIBAN = VisionUtil.Squeeze(value);
                // An IBAN failing SepaIBAN.IsValid is stored as null, so callers must check IBAN
                // after assigning it. CountryCode is updated only on success.
                if (SepaIBAN.IsValid(sIBAN))
                {
                    m_sIBAN = sIBAN;
                    m_sCountryCode = SepaIBAN.GetCountryCode(sIBAN);
                }
                else
                    m_sIBAN = null;
            }
        }

        public string BIC
        {
            get { return m_sBIC; }
            set 
            { 
                // Same squeeze-and-validate rule as IBAN: a BIC failing SepaBIC.IsValid is stored
                // as null.
                var sBIC = VisionUtil.Squeeze(value);
                if (SepaBIC.IsValid(sBIC))
                    m_sBIC = sBIC;
                else
                    m_sBIC = null;
            }
        }

        public string CurrencyCode 
        { 
            get { return m_sCurrencyCode; }
            set 
            { 
                var sCurrencyCode = SepaUtil.Trim(value);
                m_sCurrencyCode = sCurrencyCode;
            }
        }

        public decimal Amount { get { return m_dAmount; } set { m_dAmount = value; } }

        public string EndToEndId { get { return m_sEndToEndId; } set { m_sEndToEndId = value; } }

        public SwiftTextLines PaymtPurpose { get { return m_aPaymtPurpose; } set { m_aPaymtPurpose = value; } }

        /// <summary>
        /// Packs the purpose lines via SwiftTextLines.Pack, and yields null when PaymtPurpose has
        /// been set to null.
        /// </summary>
        public string PaymtPurposeDisplayString { get { return m_aPaymtPurpose?.Pack(); } }

        public string CountryCode { get { return m_sCountryCode; } set { m_sCountryCode = value; } }
    }

    public static class VisionPaymtGrabber
    {
        /// <summary>
        /// Returns the first decoder result that is not null. Earlier results are returned as soon
        /// as they are non-null, so the variable is still null whenever an exception is caught, and
        /// any exception therefore ends in a null result.
        /// </summary>
        public static VisionPaymtGrab GrabQrCode(string sDataFromQrCode)
        {
            VisionPaymtGrab aPaymtGrab = null;

            try
            {
                aPaymtGrab = GrabSepaQrCode(sDataFromQrCode);
                if (aPaymtGrab != null)
                    return aPaymtGrab;
                
                Uri aUri;
                // Only strings that parse as absolute URIs are offered to the two URI decoders;
                // other text goes straight to the QR-TAN check.
                if (Uri.TryCreate(sDataFromQrCode, UriKind.Absolute, out aUri))
                {
                    aPaymtGrab = GrabSupaUri(aUri);
                    if (aPaymtGrab != null)
                        return aPaymtGrab;
                    
                    aPaymtGrab = GrabBezahlcodeUri(aUri);
                    if (aPaymtGrab != null)
                        return aPaymtGrab;                    
                }

                // Last resort: its result is returned as is, which is null unless the data starts
                // with DK.
                aPaymtGrab = GrabQrTanHhd(sDataFromQrCode);
            }
            catch
            {
            }

            return aPaymtGrab;
        }

        public static VisionPaymtGrab GrabSepaQrCode(string sDataFromQrCode)
        {
            // TryParse signals an unrecognised payload with null, which lets GrabQrCode move on to
            // the next format.
            SepaQrCode aGiro = SepaQrCode.TryParse(sDataFromQrCode);
            if (aGiro == null)
                return null;
            
            // The initializer assigns through the validating setters, so an invalid BIC or IBAN in
            // the code becomes null instead of failing the grab.
            return new VisionPaymtGrab(VisionPaymtGrabSource.SepaQrCode)
                {
                    BIC = aGiro.BeneficiaryBIC.BIC,
                    Name = aGiro.BeneficiaryName,
                    IBAN = aGiro.BeneficiaryIBAN.IBAN,
                    CurrencyCode = aGiro.Currency,
                    Amount = aGiro.Amount,
                    EndToEndId = aGiro.CreditorReferenceInformation,
                    PaymtPurpose = new SwiftTextLines(aGiro.RemittanceInformation),
                };
        }

        public static VisionPaymtGrab GrabSupaUri(Uri aUri)
        {
            // Only the supa scheme is handled here; returning null lets the caller try the
            // Bezahlcode form next.
            if (aUri.Scheme != "supa")
                return null;

            SupaRecordUri aRecordUri = new SupaRecordUri(aUri);

            VisionPaymtGrab aPaymtGrab = null;

            string sPayeeName = aRecordUri.GetValue("RmtdNm");
            string sPayeeIBAN = aRecordUri.GetValue("RmtdAcctIBAN");
            string sPayeeBIC = aRecordUri.GetValue("RmtdAcctBIC");            
            decimal nAmount = aRecordUri.GetDecimal("Amt");
            // Currency falls back to EUR when GetValue returns null for the AmtCcy key.
            string sCurrencyCode = aRecordUri.GetValue("AmtCcy") ?? "EUR";
            string sEndToEndId = aRecordUri.GetValue("EndToEndId");
            string sPaymtPurpose = aRecordUri.GetValue("RmtInf");

            // A record is built only when the IBAN key has a non-empty value. Without one the
            // method returns null even if a name or amount was present.
            if (!string.IsNullOrEmpty(sPayeeIBAN))
            {
                aPaymtGrab = new VisionPaymtGrab(VisionPaymtGrabSource.SupaUri);
                aPaymtGrab.Name = sPayeeName;
                aPaymtGrab.IBAN = sPayeeIBAN;
                aPaymtGrab.BIC = sPayeeBIC;
                aPaymtGrab.Amount = nAmount;
                aPaymtGrab.CurrencyCode = sCurrencyCode;
                aPaymtGrab.EndToEndId = sEndToEndId;
                aPaymtGrab.PaymtPurpose = new SwiftTextLines(sPaymtPurpose);
            }

            return aPaymtGrab;
        }

        public static VisionPaymtGrab GrabBezahlcodeUri(Uri aUri)
        {
            // Both the bank scheme and the singlepaymentsepa authority must match, so other bank:
            // forms are rejected with null.
            if (aUri.Scheme != "bank" || aUri.Authority != "singlepaymentsepa")
                return null;

            string sQueryString = aUri.Query;
            if (string.IsNullOrEmpty(sQueryString))
                return null;

            // Uri.Query includes the leading '?', which Substring(1) strips before the parameters
            // are split.
            UrlQueryParams aQueryParams = new UrlQueryParams(sQueryString.Substring(1));
            SwiftTextLines aPaymtPurpose = new SwiftTextLines();

            // Use the "reason" field if given. Otherwise, append the 4 reason fields in that order.

            string sValue = aQueryParams.GetValue("reason", StringComparison.OrdinalIgnoreCase);
            if (!string.IsNullOrEmpty(sValue))
                aPaymtPurpose.AddLine(sValue);
            else
            {
                // Empty reason1 to reason4 values are skipped, so gaps do not produce blank
                // purpose lines.
                for (int nFieldIndex = 1; nFieldIndex <= 4; nFieldIndex++)
                {
                    sValue = aQueryParams.GetValue("reason" + nFieldIndex, StringComparison.OrdinalIgnoreCase);
                    if (!string.IsNullOrEmpty(sValue))
                        aPaymtPurpose.AddLine(sValue);
                }
            }

            decimal nAmount = 0;
            string sAmount = aQueryParams.GetValue("amount", StringComparison.OrdinalIgnoreCase);
            if (!string.IsNullOrEmpty(sAmount))
            {
                try
                {
                    // A value that SwiftAmt.Parse rejects leaves the amount at 0 rather than
                    // failing the grab.
                    nAmount = SwiftAmt.Parse(sAmount);
                }
                catch
                {
                }
            }

            SwiftDate aExecutionDate = SwiftDate.NullDate;
            string sExecutionDate = aQueryParams.GetValue("executiondate", StringComparison.OrdinalIgnoreCase);
            if (!string.IsNullOrEmpty(sExecutionDate))
            {
                int nSecs;
                // The value is read as whole seconds since the Unix epoch. A non-integer string
                // leaves SwiftDate.NullDate.
                if (int.TryParse(sExecutionDate, out nSecs))
                {
                    DateTime aMinDate = new DateTime(1970, 1, 1);
                    DateTime aDate = aMinDate.AddSeconds(nSecs);
                    aExecutionDate = new SwiftDate(aDate);
                }
            }
            
            // Currency defaults to EUR when missing. IBAN and BIC pass through the validating
            // setters, and separeference becomes the end-to-end id.
            VisionPaymtGrab aPaymtGrab = new VisionPaymtGrab(VisionPaymtGrabSource.Bezahlcode)
                {
                	Amount = nAmount,
                    CurrencyCode = aQueryParams.GetValue("currency", StringComparison.OrdinalIgnoreCase) ?? "EUR",
                    Name = aQueryParams.GetValue("name", StringComparison.OrdinalIgnoreCase),
                    IBAN = aQueryParams.GetValue("iban", StringComparison.OrdinalIgnoreCase),
                    BIC = aQueryParams.GetValue("bic", StringComparison.OrdinalIgnoreCase),
                    EndToEndId = aQueryParams.GetValue("separeference", StringComparison.OrdinalIgnoreCase),
                    PaymtPurpose = aPaymtPurpose,
                };

            return aPaymtGrab;
        }

        public static VisionPaymtGrab GrabQrTanHhd(string sQrTan)
        {
            // Only DK-prefixed data is treated as a QR-TAN; the prefix itself is not decoded.
            if (!sQrTan.StartsWith("DK"))
                return null;

            byte[] abData = new byte[sQrTan.Length - 2];
            for (int nCharIndex = 2; nCharIndex < sQrTan.Length; nCharIndex++)
            {
                // Each character after the prefix is XORed with 'D' at even string positions and
                // with 'K' at odd ones. Position 2 uses 'D' and position 3 uses 'K', repeating the
                // prefix pattern across the payload.
                char cRef = (nCharIndex & 0x01) == 0 ? 'D' : 'K';
                abData[nCharIndex - 2] = (byte)((byte) sQrTan[nCharIndex] ^ (byte) cRef);
            }

            // The first decoded byte is shown as the AMS character, and the whole buffer as
            // uppercase hex. BitConverter.ToString gives pairs like 0A-1B, and removing the dashes
            // leaves 0A1B.
            char cAMS = (char) abData[0];
            string sAPDU = BitConverter.ToString(abData).Replace("-", "");
            
            SwiftTextLines aPaymtPurpose = new SwiftTextLines();
            aPaymtPurpose.AddLine("QR-TAN AMS=" + cAMS);
            aPaymtPurpose.AddLine(sAPDU);

            // No payee fields are filled; the record carries only the two purpose lines, with
            // source Unknown.
            return new VisionPaymtGrab(VisionPaymtGrabSource.Unknown)
                {
                    PaymtPurpose = aPaymtPurpose
                };
        }

        public static VisionPaymtGrab GrabText(string sInputText)
        {
            // Joins every IBAN spec's country code into a regex alternation, and the trailing
            // separator is dropped afterwards.
            StringBuilder aSB = new StringBuilder();
            foreach (SepaIBANSpec aSpec in SepaIBANSpec.Specs)
                aSB.Append(aSpec.CountryCode + "|");
            aSB.Length--; // Remove last '|'

            string sCountryCodeRegex = aSB.ToString();
            // Finds an IBAN start: a known country code followed by two check digits, each
            // optionally preceded by spaces or tabs, so a code followed by " 1 2" also matches.
            var aRegex1 = new Regex("((" + sCountryCodeRegex + ")((?:[ \\t]*)\\d){2})");
            Match aMatch1 = aRegex1.Match(sInputText);
            if (!aMatch1.Success)
                return null; // Unable to find IBAN beginning

            string sIBAN;
            int nIndex;
            Match aMatch2;
            do
            {
                sIBAN = aMatch1.Value;
                string sIBANCountryCode = sIBAN.Substring(0, 2);

                // Extract remaining digits and stop when there are few unexpected spaces before/after
                nIndex = aMatch1.Index + aMatch1.Value.Length;
                // The remaining digit count is the country's spec length minus the four characters
                // already matched; a 22-character spec needs 18 more digits.
                int nBalanceLength = SepaIBANSpec.Find(sIBANCountryCode).Length - 4; // Subtract first 4 characters on top
                var aRegex2 = new Regex("((?:[ \\t]*)\\d){" + nBalanceLength + "}");
                // The remainder regex is not anchored, so it takes the first run of enough digits
                // anywhere after the start. The squeezed concatenation must then pass IBAN
                // validation.
                aMatch2 = aRegex2.Match(sInputText.Substring(nIndex));
                // Advances to the next start candidate before the loop condition is checked. The
                // loop stops at the first valid IBAN or when candidates run out; in the second
                // case sIBAN and aMatch2 hold the last candidate, which the IBAN setter turns into
                // null.
                aMatch1 = aMatch1.NextMatch();
            }
            while (!(aMatch2.Success && SepaIBAN.IsValid(VisionUtil.Squeeze(sIBAN + aMatch2.Value))) && aMatch1.Success);
            if (!aMatch2.Success)
                return null; // Unable to read remaining digits of IBAN

            VisionPaymtGrab aPaymtGrab = new VisionPaymtGrab(VisionPaymtGrabSource.Text);
            aPaymtGrab.IBAN = sIBAN + aMatch2.Value;

            const string EURO = "(€|EUR|Eur|EURO|Euro[s]?)(?![a-zA-Z])\\W*";
            var aRegex3 = new Regex("(" + EURO + ")");
            sInputText += " ";
            Match aMatch3 = aRegex3.Match(sInputText);
            if (!aMatch3.Success)
                return aPaymtGrab; // No Euros associated with IBAN

            string sCurrencyCode = "EUR"; // Only for Euros for now
            nIndex = aMatch3.Index;
            // The amount must sit directly before the first currency match, with only whitespace
            // between them. Thousands groups are optional, and the decimal part may be digits or
            // dashes, e.g. "1.234,56 " before "EUR".
            var aRegex4 = new Regex("(\\d+([,.]?\\d{3})*[,.][-\\d]+)\\s*$"); // Match digits before Euro
            var aMatch4 = aRegex4.Match(sInputText.Substring(0, nIndex));
            if (!aMatch4.Success)
            {
                var aRegex5 = new Regex("^\\s*(\\d+([,.]?\\d{3})*[,.][-\\d]+)"); // Match digits after Euro
                aMatch4 = aRegex5.Match(sInputText.Substring(nIndex + aMatch3.Length));
            }
            if (!aMatch4.Success)
                return aPaymtGrab; // No amount associated with IBAN

            string sAmount = aMatch4.Value;
            // Normalises the amount to German notation for ParseAmount. When the last comma comes
            // before the last dot, or there is no comma, commas are grouping and the dot is
            // decimal: "1,234.56" becomes "1234,56" and "12.50" becomes "12,50", while "1.234,56"
            // is left unchanged.
            if (sAmount.LastIndexOf(',') < sAmount.LastIndexOf('.'))
            {
                sAmount = sAmount.Replace(",", "");
                sAmount = sAmount.Replace('.', ',');
            }

            // An unparsable amount yields 0, but CurrencyCode is still set to EUR.
            aPaymtGrab.Amount = VisionUtil.ParseAmount(sAmount, 0);
            aPaymtGrab.CurrencyCode = sCurrencyCode;

            return aPaymtGrab;
        }

        public static VisionPaymtGrab GrabPhotoText(string[] vInputText, string sFullTextOrig)
        {
            // The record is built before the input check, but an empty or null line array returns
            // null. Any field not found keeps its default.
            VisionPaymtGrab aPaymtGrab = new VisionPaymtGrab(VisionPaymtGrabSource.Text);
            var aPayeeNameList = new System.Collections.Generic.List<string>();
            var aClientNumberList = new System.Collections.Generic.List<string>();
            var aInvoiceNumberList = new System.Collections.Generic.List<string>();

            // Look for invoice and client numbers on a per line basis
            if (vInputText == null || vInputText.Length == 0)
                return null;

            // Per-line numbers are collected first, deduplicated in order of appearance. The
            // full-text result is appended only if it is new, so a number from a single line wins
            // when the first entry is used.
            for (int nIndex = 0; nIndex < vInputText.Length; nIndex++)
            {                
                string sLine = vInputText[nIndex];
                var sClientNumber = DataMine.GrabClientNumber(sLine);
                if (sClientNumber != null && !aClientNumberList.Contains(sClientNumber))
                    aClientNumberList.Add(sClientNumber);

                var sInvoiceNumber = DataMine.GrabInvoiceNumber(sLine);
                if (sInvoiceNumber != null && !aInvoiceNumberList.Contains(sInvoiceNumber))
                    aInvoiceNumberList.Add(sInvoiceNumber);
            }

            // Look for payee name, IBAN and amounts
            var vNames = _GrabClientName(sFullTextOrig);
            // Only the first name is used later, and _GrabClientName puts the first-line candidate
            // ahead of the legal-form matches.
            aPayeeNameList.AddRange(vNames);

            var vIBANs = DataMine.GrabIBANs(sFullTextOrig);

            var vAmounts = DataMine.GetAmountsWith2DP(sFullTextOrig);

            var sClientNumber_FullText = DataMine.GrabClientNumber(sFullTextOrig);
            if (sClientNumber_FullText != null && !aClientNumberList.Contains(sClientNumber_FullText))
                aClientNumberList.Add(sClientNumber_FullText);

            var sInvoiceNumber_FullText = DataMine.GrabInvoiceNumber(sFullTextOrig);
            if (sInvoiceNumber_FullText != null && !aInvoiceNumberList.Contains(sInvoiceNumber_FullText))
                aInvoiceNumberList.Add(sInvoiceNumber_FullText);

            if (aPayeeNameList.Count > 0)
                aPaymtGrab.Name = aPayeeNameList[0];

            // The first IBAN found goes through the validating setter, so an invalid one leaves
            // IBAN null.
            aPaymtGrab.IBAN = vIBANs != null && vIBANs.Length > 0 ? vIBANs[0] : null;

            // Assuming the document has one amount, the largest amount is selected
            var nAmount = _GetLargestAmount(vAmounts);
            // Amount and EUR are set only when at least one two-decimal amount was found.
            if (nAmount != null)
            {
                aPaymtGrab.Amount = nAmount.Value;
                aPaymtGrab.CurrencyCode = "EUR";
            }

            // Client number and invoice number lines
            if (aClientNumberList.Count > 0)
                aPaymtGrab.PaymtPurpose.AddLine("Kd " + aClientNumberList[0]);
            if (aInvoiceNumberList.Count > 0)
                aPaymtGrab.PaymtPurpose.AddLine("Rg " + aInvoiceNumberList[0]);

            // Once input lines exist the result is never null, even if nothing was recognised.
            // Client and invoice numbers appear as Kd and Rg purpose lines, client first.
            return aPaymtGrab;
        }

        /// <summary>
        /// Builds name candidates. The first is the first non-empty line with at least four
        /// letters, cut after a legal-form suffix if it has one. After it come all distinct matches
        /// in the whole text of one word followed by a legal form.
        /// </summary>
        static string[] _GrabClientName(string sFullText)
        {
            System.Collections.Generic.List<string> aClientNameList = new System.Collections.Generic.List<string>();

            // First we look first non-empty line which has atleast 4 alphabets
            string[] vLines = sFullText.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            if (vLines.Length > 0)
            {
                string sFirstLine = null;
                foreach (var sLine in vLines)
                {
                    if (!string.IsNullOrEmpty(sLine))
                    {
                        var nAlphaCount = 0;
                        foreach (var ch in sLine)
                        {
                            if (char.IsLetter(ch))
                                ++nAlphaCount;

                            // Counting stops early at four letters, since only that threshold
                            // matters.
                            if (nAlphaCount >= 4)
                                break;
                        }

                        if (nAlphaCount >= 4)
                        {
                            sFirstLine = sLine;
                            break;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(sFirstLine))
                {
                    // Greedy .+ puts the cut at the last space-preceded legal form on the line, so
                    // "Beispiel Bau GmbH Hauptstr. 1" yields "Beispiel Bau GmbH". Unlike the later
                    // search, this match is case-sensitive.
                    var aRegex1 = new System.Text.RegularExpressions.Regex(@"^.+[ ](?:KG|KGaA|GmbH|AG|oHG|e\.\s?K\.|eK|e\.\s?V\.|eV|e\.\s?G\.|eG|GbR|PartG|SCE|SPE|SE|UG|Inc\.?|Ltd\.?)");
                    var aMatch = aRegex1.Match(sFirstLine);
                    if (aMatch.Success)
                    {
                        aClientNameList.Add(aMatch.Value);
                    }
                    else
                        aClientNameList.Add(sFirstLine);
                }
            }

            // Legal form search
            var aRegex = new System.Text.RegularExpressions.Regex(@"(\S+)\s+(?:KG|KGaA|GmbH|AG|oHG|e\.\s?K\.|eK|e\.\s?V\.|eV|e\.\s?G\.|eG|GbR|PartG|SCE|SPE|SE|UG|Inc\.?|Ltd\.?)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Case-insensitive and capturing only one word before the form, so the example above
            // also adds "Bau GmbH" as a second, distinct candidate.
            var aMatch2 = aRegex.Match(sFullText);
            while (aMatch2.Success)
            {
                if (!aClientNameList.Contains(aMatch2.Value))
                    aClientNameList.Add(aMatch2.Value);

                aMatch2 = aMatch2.NextMatch();
            }

            return aClientNameList.ToArray();
        }

        /// <summary>
        /// Returns null for an empty array and the maximum otherwise, e.g. 12.50, 99.00 and 3.10
        /// give 99.00.
        /// </summary>
        static decimal? _GetLargestAmount(decimal[] vAmounts)
        {
            decimal? nLargestAmount = null;
            foreach (var nAmount in vAmounts)
            {
                if (nLargestAmount == null || nLargestAmount < nAmount)
                    nLargestAmount = nAmount;
            }

            return nLargestAmount;
        }
    }
}
