using System;
using System.Linq;
using System.Text;

using Galvira.Sepa;
using Galvira.Swift;
using Galvira.Util;
using Galvira.Interweb;

namespace Galvira.FinModel
{
    //
    // PaymtGrabber
    //
    public abstract class PaymtGrabber
    {
        /// <summary>
        /// Requires a Model, throwing ArgumentNullException otherwise, because Grab passes it to
        /// every reader and GrabPaymtCode uses it to derive an IBAN.
        /// </summary>
        public PaymtGrabber(Model aModel)
        {
            if (aModel == null)
                throw new ArgumentNullException();
            m_aModel = aModel;
        }

        public Model Model 
        { 
            get { return m_aModel; }
        }

        /// <summary>
        /// Receives the filled payment only when Grab recognised the data as a SEPA single
        /// remittance; the subclass decides what to do with it.
        /// </summary>
        protected abstract void NewSepaRemitt(AcctPaymt aSepaRemitt);
        
        /// <summary>
        /// Returns true after handing the payment to NewSepaRemitt, and false when no reader
        /// accepted the text; the new AcctPaymt is then dropped.
        /// </summary>
        public bool Grab(String sDataFromQrCode)
        {
            if (sDataFromQrCode == null)
                throw new ArgumentNullException();

            AcctPaymt aAcctPaymt = new AcctPaymt(m_aModel, AcctPaymtState.Local);

            OutboxOrderType iOutboxOrderType = GrabQrCode(m_aModel, aAcctPaymt, sDataFromQrCode);

            switch (iOutboxOrderType)
            {
                case OutboxOrderType.SepaSingRemitt:
                    NewSepaRemitt(aAcctPaymt);
                    return true;

                default:
                    break;
            }

            return false;
        }
        
        /// <summary>
        /// The payment data of a QR code as VisionML reads it (EPC QR code, SUPA or Bezahlcode
        /// link, QR-TAN); InvalidData for a code it cannot read.
        /// </summary>
        public static PaymtGrabResult GrabQrCode(String sDataFromQrCode)
        {
            // Relies entirely on VisionML and does not share the Model-based readers below; a null
            // grab becomes an InvalidData result.
            Galvira.VisionML.Banking.VisionPaymtGrab aGrab = Galvira.VisionML.Banking.VisionPaymtGrabber.GrabQrCode(sDataFromQrCode);
            if (aGrab == null)
                return new PaymtGrabResult(PaymtGrabResultCode.InvalidData);
            return new PaymtGrabResult(new PaymtGrab(aGrab));
        }

        /// <summary>
        /// The EPC QR code text with which others pay into the account (holder, IBAN, BIC).
        /// </summary>
        public static String CreateSepaQrCodeData(Acct aAcct)
        {
            // Always writes the UTF-8 character set, which is the "1" that
            // GrabSepaCreditTransferQrCode accepts.
            SepaQrCode aQrCode = new SepaQrCode();
            aQrCode.BeneficiaryName = aAcct.AcctHolderName;
            aQrCode.BeneficiaryIBAN = SepaIBAN.TryCapture(aAcct.IBAN);
            aQrCode.BeneficiaryBIC = SepaBIC.TryCapture(aAcct.BIC);
            return aQrCode.Create(SepaQrCodeCharacterSet.UTF8);
        }

        public static OutboxOrderType GrabQrCode(Model aModel, Paymt aPaymt, String sDataFromQrCode)
        {
            if (GrabSepaCreditTransferQrCode(aPaymt, sDataFromQrCode))
                return OutboxOrderType.SepaSingRemitt;

            OutboxOrderType iOutboxOrderType = GrabPaymtCode(aModel, aPaymt, sDataFromQrCode);
            if (iOutboxOrderType != OutboxOrderType.None)
                return iOutboxOrderType;

            bool bSuccess = GrabOtherCode(aPaymt, sDataFromQrCode);
            if (bSuccess)
                return OutboxOrderType.SepaSingRemitt;

            return OutboxOrderType.None;
        }
        
        public static bool GrabSepaCreditTransferQrCode(Paymt aPaymt, String sDataFromQrCode)
        {
            // Throws on null arguments, unlike GrabPaymtCode, which returns None.
            if (aPaymt == null || sDataFromQrCode == null)
                throw new ArgumentNullException();


            //
            // Check min length
            //

            if (sDataFromQrCode.Length < 4)
                return false;


            //
            // Check for correct line separator.
            //

            String sLineSeparator;

            // The separator is found from the character right after the three-letter service tag,
            // e.g. "BCD\n001\n1\nSCT..." gives "\n". A '\r' there selects "\r\n" as the separator.
            int nThirdChar = sDataFromQrCode[3];
            switch (nThirdChar)
            {
                case '\n':
                     sLineSeparator = '\n'.ToString();
                     break;

                case '\r':
                     sLineSeparator = '\r'.ToString() + '\n'.ToString();
                     break;

                default:
                     return false;
            }


            // StringSplitOptions.None keeps empty lines, so every field stays at its fixed index
            // even when optional fields are blank.
            String[] vElements = sDataFromQrCode.Split(new String[] { sLineSeparator }, StringSplitOptions.None);


            //
            // Check header.
            //

            if (!_CheckSepaCreditTransferQrCodeHeader(vElements))
                return false;


            //
            // Determine character encoding.
            //

            String sChar = vElements[2];     // Character set (numeric: 1 = UTF, 2 = ISO-8859-1)
            Encoding oEncoding = null;

            // "1" maps to UTF-8, and "2" to "8" map to ISO-8859 variants; any other value rejects
            // the whole code.
            if (sChar == "1")
            {
                oEncoding = Encoding.UTF8;
            }
            else
            {
                String sEncoding = null;

                switch (sChar)
                {
                    case "2": sEncoding = "iso-8859-1"; break;
                    case "3": sEncoding = "iso-8859-2"; break;
                    case "4": sEncoding = "iso-8859-4"; break;
                    case "5": sEncoding = "iso-8859-5"; break;
                    case "6": sEncoding = "iso-8859-7"; break;
                    case "7": sEncoding = "iso-8859-10"; break;
                    case "8": sEncoding = "iso-8859-15"; break;

                    default:
                        return false;
                }

                oEncoding = Encoding.GetEncoding(sEncoding);
                if (oEncoding == null)
                {
                    return false;
                }
            }


            //
            // Check array length for too many elements.
            //

            if (vElements.Length > 12)
            {
                // Indexes 0 to 11 are the only fields read, so more than twelve lines is treated
                // as not this format.
                return false;
            }


            //
            // Check array length for too few elements.
            //

            if (vElements.Length < 7)
            {
                // Fields up to index 6 (bank code, name, account) are mandatory, so fewer than
                // seven lines cannot describe a payee.
                return false;
            }


            String sPayeePayerBankCode = vElements[4];
            String sPayeePayerName     =  vElements[5];
            String sPayeePayerAcctNo   =  vElements[6];

            // _Extract returns null both for missing trailing lines and for empty ones, so a short
            // code of exactly seven lines is still accepted.
            String sCurrencyAmount    = _Extract(vElements, 7);
            String sPurposeCode       = _Extract(vElements, 8);
            String sPAYMTIdentificator = _Extract(vElements, 9);
            String sPaymtPurpose       = _Extract(vElements, 10);
            String sIdCode            = _Extract(vElements, 11);


            //
            // Currency and Amount
            //

            bool bHasCurrencyAndAmount = !String.IsNullOrEmpty(sCurrencyAmount);

            String sCurrencyCode = null;
            decimal nAmount = 0;

            if (bHasCurrencyAndAmount)
            {
                // The field is the currency code followed by the amount, e.g. "EUR12.50" splits
                // into "EUR" and "12.50"; four characters is the shortest form with a one-digit
                // amount.
                if (sCurrencyAmount.Length < 4 || sCurrencyAmount.Length > 15)
                {
                    return false;
                }

                sCurrencyCode = sCurrencyAmount.Substring(0, 3);
                String sAmount = sCurrencyAmount.Substring(3);
                // The -1 passed in is the value checked for just below, which is what marks an
                // amount that could not be parsed.
                nAmount = Galvira.Util.Amount.ParseAmount(sAmount, -1, true);
                if (nAmount == -1)
                {
                    return false;
                }
            }

            // Any exception thrown by a Paymt setter turns into a false result instead of
            // propagating.
            try
            {
                aPaymt.Class = PaymtClass.SEPA;
                // Sets the payment as a debit to the payee, the same as the other two readers.
                aPaymt.Debit = true;

                aPaymt.PayeePayerBankCode = sPayeePayerBankCode;
                aPaymt.PayeePayerName     = sPayeePayerName;
                aPaymt.PayeePayerAcctNo   = sPayeePayerAcctNo;

                // Currency and amount are set only when present, so a code without them leaves the
                // payment's existing values.
                if (bHasCurrencyAndAmount)
                {
                    aPaymt.CurrencyCode = sCurrencyCode;
                    aPaymt.Amount       = nAmount;
                }

                if (!String.IsNullOrEmpty(sPurposeCode))
                    aPaymt.PurposeCode = sPurposeCode;

                if (!String.IsNullOrEmpty(sPAYMTIdentificator))
                    aPaymt.EndToEndId = sPAYMTIdentificator;

                if (!String.IsNullOrEmpty(sPaymtPurpose))
                    aPaymt.PaymtPurpose = new SwiftTextLines(sPaymtPurpose);
            }
            catch
            { 
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resolve a QR code URL of the type
        ///     https://spende.bezahlcode.de/spende?hash=AXazpmDFueqvgZl7axR85Cl6...
        /// which the user might have written down for use in a web browser,
        /// to
        ///     https://spende.bezahlcode.de/spende?bezahlcodeforhash=AXazpmDFueqvgZl7axR85Cl6...
        /// which can be accessed by bot-banking in order to retrieve the donation Paymt code.
        /// </summary>
        /// <param name="sUrl">Original URL.</param>
        /// <returns>Resolved URL if applicable, otherwise NULL.</returns>
        public static String ResolveDonationPaymtCode(String sUrl)
        {
            if (sUrl == null)
                throw new ArgumentNullException();

            String sResolvedUrl = null;

            // Only absolute URIs on the host spende.bezahlcode.de whose query begins with "?hash="
            // are rewritten; anything else yields null.
            if (Uri.IsWellFormedUriString(sUrl, UriKind.Absolute))
            {
                Uri aUri = new Uri(sUrl);
                if (aUri.Authority == "spende.bezahlcode.de")
                {
                    String sQuery = aUri.Query;
                    if ((sQuery != null) && sQuery.StartsWith("?hash="))
                    {
                        sResolvedUrl = sUrl.Replace("?hash=", "?bezahlcodeforhash=");
                    }
                }
            }

            return sResolvedUrl;
        }

        /// <summary>
        /// Directly retrieve a donation Paymt code (QR code) from a specified
        /// Internet resource accomodating the bezahl.code donation spec.
        /// </summary>
        /// <param name="sResolvedUrl">
        /// Resolved URL retrieved by ResolveDonationPaymtCode(sUrl) or similar.
        /// </param>
        /// <returns>
        /// String of Paymt code of '[null]' in case the Internet resource
        /// wasn't reachable or didn't return any usable data.
        /// </returns>
        public static String GetDonationPaymtCode(String sResolvedUrl)
        {
            // The body returned by the GET is passed back unchanged as the payment code text.
            HttpClient aHttpClient = new HttpClient();
            String sPaymtCode = aHttpClient.HttpGet(sResolvedUrl);
            return sPaymtCode;
        }

        /// <summary>
        /// Handle bezahl.code (scheme "bank://*"),
        /// e.g. bank://singlepayment.
        /// </summary>
        /// <param name="aModel">Model.</param>
        /// <param name="aPaymt">Paymt object fill in with grabbed data.</param>
        /// <param name="sDataFromQrCode">Data grabbed from QR code.</param>
        public static OutboxOrderType GrabPaymtCode(Model aModel, Paymt aPaymt, String sDataFromQrCode)
        {
            // Null input returns None instead of throwing, so GrabQrCode falls through to
            // GrabOtherCode.
            if (aModel == null || aPaymt == null || sDataFromQrCode == null)
                return OutboxOrderType.None;

            if (!Uri.IsWellFormedUriString(sDataFromQrCode, UriKind.Absolute))
                return OutboxOrderType.None;

            Uri aUri = new Uri(sDataFromQrCode);
            // Only the "bank" scheme is handled here; the authority then names the bezahl.code
            // type.
            if (aUri.Scheme != "bank")
            {
                return OutboxOrderType.None;
            }
            String sQuery = aUri.Query;
            // A bank URI without parameters has no payee data and is rejected before any field is
            // set.
            if (String.IsNullOrEmpty(sQuery))
            {
                return OutboxOrderType.None;
            }
            
            String sAuthority = aUri.Authority;
            OutboxOrderType iOutboxOrderType = OutboxOrderType.None;

            switch (sAuthority)
            {
                // All five accepted authorities are mapped to the same SEPA single remittance.
                case "singlepayment":
                case "periodicsinglepayment":
                case "contact":
                case "singlepaymentsepa":
                case "contact_v2":
                    aPaymt.Class = PaymtClass.SEPA;
                    aPaymt.Debit = true;
                    iOutboxOrderType = OutboxOrderType.SepaSingRemitt;
                    break;

                default:
                    return OutboxOrderType.None;
            }

            // Substring(1) drops the leading '?' that Uri.Query includes.
            UrlQueryParams aUrlQueryParams = new UrlQueryParams(sQuery.Substring(1));
            String sValue = aUrlQueryParams.GetValue("reason");
            // A single "reason" replaces the purpose; otherwise "reason1", "reason2" and onward
            // are appended in order, stopping at the first missing one or after fifteen. For
            // example, reason1 and reason3 with no reason2 gives one purpose line.
            if (!String.IsNullOrEmpty(sValue))
            {
                aPaymt.PaymtPurpose = new Galvira.Swift.SwiftTextLines(sValue);
            }
            else
            {
                aPaymt.PaymtPurpose = null;
                for (int i=1; i<=15; ++i)
                {
                    sValue = aUrlQueryParams.GetValue("reason" + i);
                    if (String.IsNullOrEmpty(sValue))
                        break;
                    aPaymt.AppendPaymtPurpose(sValue);
                }
            }
            sValue = aUrlQueryParams.GetValue("amount");
            if (!String.IsNullOrEmpty(sValue))
            {
                aPaymt.Amount = SwiftAmt.Parse(sValue);
            }
            String sPayeePayerIBAN = aUrlQueryParams.GetValue("iban");
            String sPayeePayerBic = aUrlQueryParams.GetValue("bic");
            // Without an "iban" parameter, the German account number ("account") and bank code
            // ("bnc") are passed to the Model, which supplies both IBAN and BIC through its out
            // parameters.
            if (String.IsNullOrEmpty(sPayeePayerIBAN))
            {
                String sPayeePayerAccount = aUrlQueryParams.GetValue("account");
                String sPayeePayerBankCode = aUrlQueryParams.GetValue("bnc");
                aModel.DetermineIBAN("DE", sPayeePayerBankCode, sPayeePayerAccount, out sPayeePayerIBAN, out sPayeePayerBic);
            }
            aPaymt.PayeePayerName = aUrlQueryParams.GetValue("name");
            // The IBAN goes into the account number field and the BIC into the bank code field,
            // matching how the other readers fill them.
            aPaymt.PayeePayerAcctNo = sPayeePayerIBAN;
            aPaymt.PayeePayerBankCode = sPayeePayerBic;
            sValue = aUrlQueryParams.GetValue("currency");
            // When GetValue returns null the currency defaults to "EUR".
            aPaymt.CurrencyCode = (sValue != null) ? sValue : "EUR";
            sValue = aUrlQueryParams.GetValue("separeference");
            // Unlike the other fields, this is assigned even when the parameter is missing.
            aPaymt.EndToEndId = sValue;

            return iOutboxOrderType;
        }
        
        public static bool GrabOtherCode(Paymt aPaymt, String sDataFromQrCode)
        {
            if (aPaymt == null || sDataFromQrCode == null)
                throw new ArgumentNullException();

            bool bSuccess;

            // Absolute URIs are scanned by their query parameters; other text goes to the string
            // overload.
            if (Uri.IsWellFormedUriString(sDataFromQrCode, UriKind.Absolute))
            {
                Uri aUri = new Uri(sDataFromQrCode);
                bSuccess = _GrabOtherCode(aPaymt, aUri);
            }
            else
            {
                bSuccess = _GrabOtherCode(aPaymt, sDataFromQrCode);
            }

            return bSuccess;
        }
        
        private static bool _GrabOtherCode(Paymt aPaymt, String sDataFromQrCode)
        {
            return false;
        }
        
        private static bool _GrabOtherCode(Paymt aPaymt, Uri aUri)
        {
            String sQuery = aUri.Query;
            // Substring(1) removes the '?' that Uri.Query starts with; an empty or whitespace-only
            // parameter string rejects the code.
            String sParams = (!String.IsNullOrEmpty(sQuery)) ? sQuery.Substring(1) : null;
            if (String.IsNullOrWhiteSpace(sParams))
                return false;

            UrlQueryParams aUrlQueryParams = new UrlQueryParams(sParams);

            int?    iIbanParam = null;
            decimal nAmount    = -1;

            int nParams = aUrlQueryParams.Count;
            for (int iParam = 0; iParam != nParams; ++iParam)
            {
                UrlQueryParam aParam = aUrlQueryParams[iParam];
                String sValue = aParam.Value;

                // A parameter whose value is a valid IBAN is recorded and skipped for amount
                // parsing. If several are valid, the last one is used.
                if (_IsAcceptableIbanParameter(sValue))
                {
                    iIbanParam = iParam;
                    continue;
                }

                // The first non-IBAN value that parses to a positive amount is kept. Zero,
                // negative or unparsable values reset the -1 marker so later parameters can still
                // supply it.
                if (nAmount == -1)
                {
                    nAmount = Model.ParseAmount(sValue, -1);
                    if (nAmount <= 0)
                        nAmount = -1;
                }
            }

            // Without an IBAN the URI is not treated as a payment and the Paymt is left untouched.
            if (iIbanParam == null)
                return false;

            int? iBicParam = null;

            for (int iParam = 0; iParam != nParams; ++iParam)
            {
                UrlQueryParam aParam = aUrlQueryParams[iParam];

                // The IBAN's own parameter is skipped, so the same value cannot also count as the
                // BIC.
                if (iParam == iIbanParam.Value)
                    continue;

                if (SepaBIC.IsValid(aParam.Value))
                {
                    // Take the one closest to the IBAN parameter
                    if (iBicParam == null || (Math.Abs(iIbanParam.Value - iParam) < Math.Abs(iIbanParam.Value - iBicParam.Value)))
                    {
                        // Because the comparison is strict, ties keep the earlier parameter. For
                        // example, with the IBAN at index 2 and valid BICs at 1 and 3, both are
                        // one away, so index 1 stays.
                        iBicParam = iParam;
                    }
                }
            }

            aPaymt.Class = PaymtClass.SEPA;
            aPaymt.Debit = true;

            String sIban = aUrlQueryParams[iIbanParam.Value].Value;
            aPaymt.PayeePayerAcctNo = sIban;
            
            // The bank code is filled only when some parameter held a valid BIC.
            if (iBicParam != null)
            {
                String sBic  = aUrlQueryParams[iBicParam.Value].Value;
                aPaymt.PayeePayerBankCode = sBic;
            }

            // -1 here means no positive amount was found, so the payment keeps its previous
            // amount.
            if (nAmount != -1)
            {
                aPaymt.Amount = nAmount;
            }

            return true;
        }
        
        private static bool _IsAcceptableIbanParameter(String sValue)
        {
            // The only test is SepaIBAN.IsValid; no further rule such as length or country is
            // applied.
            if (!SepaIBAN.IsValid(sValue))
                return false;

            return true;
        }
        
        private static bool _IsAcceptableAcctNoParameter(String sValue)
        {
            // Requires the Model's account-number check and at least five characters.
            if (!Model.IsValidAcctNo(sValue))
                return false;

            if (sValue.Length < 5)
                return false;

            return true;
        }
        
        private static bool _CheckSepaCreditTransferQrCodeHeader(String[] vElements)
        {
            #region Header must be correct

            // Requires at least four elements, since indexes 0, 1 and 3 are read below; index 2 is
            // checked by the caller.
            if ((vElements == null) || (vElements.Length < 4))
            {
                return false;
            }

            // 1. Line: Service tag ("BCD")
            String sTag = vElements[0];
            // The comparisons are exact and case-sensitive, so "bcd" or a tag with extra spaces
            // fails.
            if (sTag != "BCD")
            {
                return false;
            }

            // 2. Line: Version (001)
            String sVersion = vElements[1];
            if (sVersion != "001")
            {
                return false;
            }

            // 4. Line: Identification (SCT: SEPA Credit Transfer)
            String sIdent = vElements[3];
            if (sIdent != "SCT")
            {
                return false;
            }
            #endregion
            return true;
        }
        
        private static String _Extract(String[] vElements, int nIndex)
        {
            String sValue = null;

            // An index past the end and an empty element both give null, so callers only test for
            // null or empty.
            if (nIndex < vElements.Length)
            {
                sValue = vElements[nIndex];
                if (String.IsNullOrEmpty(sValue))
                    sValue = null;
            }

            return sValue;
        }
        
        /// <summary>
        /// Set once in the constructor and never reassigned; Grab passes it to the static readers.
        /// </summary>
        private Model m_aModel;
    } // PaymtGrabber
}
