using Galvira.Sepa;
using Galvira.Swift;
using Txt = Galvira.Util.Txt;

namespace Galvira.FinModel {

    /// <summary>
    /// Class captures the limitations that a bank can impose on outgoing payments.
    /// </summary>
    internal class PaymtLimits {

        // Constants for fields lengths from TAZV (DTAZV) definition:

        const int DTAZV_MAXNAMELENGTH        = 70;
        const int DTAZV_MAXPURPOSELINECOUNT  = 4;
        const int DTAZV_MAXPURPOSELINELENGTH = 35;
        const int DTAZV_MAXBANKIDLENGTH      = 11;
        const int DTAZV_MAXACCTIDLENGTH      = 35;

        //--------
        // Fields
        //--------

        PaymtClass m_nPaymtClass;

        OutboxOrderType m_nOrderType;

        string m_sErrorText;

        /// <summary>
        /// Captured once when the object is built, so every date check on this instance measures
        /// against the same day even if it stays alive past midnight.
        /// </summary>
        System.DateTime m_tToday = System.DateTime.Today;

        /// <summary>
        /// Default ceiling for an amount; a bank value read in the constructor replaces it only
        /// when it lies strictly between zero and this number.
        /// </summary>
        decimal m_dMaxAmount = new decimal(99999999999999L);

        string[] m_vsPurposeCodes = SepaPurposeCodeConverter.GetAllCodes();

        string[] m_vsLocalInstrumentCodes = SepaLocalInstrumentCodeConverter.GetAllCodes();

        /// <summary>
        /// Zero means a scheduled order may be dated today; see MinScheduleDate for how zero is
        /// handled when there is no order type.
        /// </summary>
        int m_nMinScheduleDays = 0;
        int m_nMaxScheduleDays = 365;

        /// <summary>
        /// Built with null, so every day from 01. to 30. is offered until a bank parameter narrows
        /// the list.
        /// </summary>
        string[] m_vsMonthDays = _BuildMonthDaysStrings(null);

        /// <summary>
        /// Default lead times in bank business days, used by GetSepaDebitScheduleMinDate for each
        /// local instrument and sequence type.
        /// </summary>
        int m_nMinLeadTimeCOR1     = 2;
        int m_nMinLeadTimeB2B      = 2;
        int m_nMinLeadTimeCORERCUR = 3;
        int m_nMinLeadTimeCOREFRST = 6;

        int m_nMaxPaymtPurposeChars = 140;
        int m_nMaxPaymtPurposeLines =  14;

        int m_nMaxPayeeNameLength   = DTAZV_MAXNAMELENGTH;

        int m_nMaxAcctNoLength      = 34;
        int m_nMaxBankCodeLength    = 30;


        /// <summary>
        /// Create PaymtLimits for the given payment type with default parameters.
        /// </summary>
        public PaymtLimits (PaymtType nPaymtType, PaymtClass nPaymtClass) {

            // Sets the per-class length limits; it must run before anything reads those limits.
            _SetPaymtClass(nPaymtClass);
            m_nOrderType = OutboxOrderType.None;
        }


        /// <summary>
        /// Create PaymtLimits for the given order type. Order parameters are
        /// picked up from the connect descriptor.
        /// </summary>
        public PaymtLimits (Acct aAcct, OutboxOrderType nOrderType) {

            // The payment class is derived from the order type, so the class-specific limits are
            // set before any bank parameter can override them.
            _SetPaymtClass(OutboxOrder.GetOrderPaymtClass(nOrderType));
            m_nOrderType = nOrderType;

            // With no order type there is no bank to ask, so only the class defaults apply.
            if (nOrderType != OutboxOrderType.None) {

                OnlineContact aOrderContact = (aAcct == null) ? null : aAcct.OrderContact;
                // Bank parameters are read only when the account has an order contact that
                // supports this order type; otherwise every default stays.
                if (aOrderContact != null && aOrderContact.SupportsOrder(null, nOrderType)) {

                    int nValue;
                    string sValue;

                    // Picking up remaining order parameters:

                    sValue = aOrderContact.GetOrderParameter(nOrderType, "MaxNo_PaymtPurposeChars");
                    // A missing parameter keeps the default, and so does a value outside the
                    // accepted range.
                    if (sValue != null) {
                        nValue = Model.ParseInt(sValue);
                        // The bounds are exclusive, so a bank value can only lower the limit below
                        // the class default; 140 or more is ignored.
                        if (nValue > 0 && nValue < 140) {
                            m_nMaxPaymtPurposeChars = nValue;
                        }
                    }

                    sValue = aOrderContact.GetOrderParameter(nOrderType, "MaxNo_PaymtPurposeLines");
                    if (sValue != null) {
                        nValue = Model.ParseInt(sValue);
                        // The bounds are exclusive, so 14 or more is ignored and the class default
                        // stays.
                        if (nValue > 0 && nValue < 14) {
                            m_nMaxPaymtPurposeLines = nValue;
                        }
                    }

                    sValue = aOrderContact.GetOrderParameter(nOrderType, "Max_Amount");
                    if (sValue != null) {
                        decimal dValue = Model.ParseSwiftAmt(sValue);
                        // Zero, a negative amount or anything at or above the built-in ceiling
                        // leaves the default in place.
                        if (dValue > 0 && dValue < 99999999999999L) {
                            m_dMaxAmount = dValue;
                        }
                    }

                    sValue = aOrderContact.GetOrderParameter(nOrderType, "Min_LeadTime");
                    if (sValue != null) {
                        nValue = Model.ParseInt(sValue);
                        // Accepted range is 0 to 365 days inclusive; anything else keeps the
                        // default.
                        if (nValue >= 0 && nValue <= 365) {
                            m_nMinScheduleDays = nValue;
                        }
                    }

                    sValue = aOrderContact.GetOrderParameter(nOrderType, "Max_LeadTime");
                    if (sValue != null) {
                        nValue = Model.ParseInt(sValue);
                        if (nValue >= 0 && nValue <= 365) {
                            m_nMaxScheduleDays = nValue;
                        }
                    }

                    // The following lead times are SEPA-specific parameters that
                    // specify the minimum number of bank business days BEFORE the
                    // due date (= execution day) that an order must be delivered.

                    sValue = aOrderContact.GetOrderParameter(nOrderType, "Min_LeadTime_COR1");
                    if (sValue != null) {
                        nValue = Model.ParseInt(sValue);
                        if (nValue >= 0 && nValue <= 365) {
                            m_nMinLeadTimeCOR1 = nValue;
                        }
                    }

                    sValue = aOrderContact.GetOrderParameter(nOrderType, "Min_LeadTime_B2B");
                    if (sValue != null) {
                        nValue = Model.ParseInt(sValue);
                        if (nValue >= 0 && nValue <= 365) {
                            m_nMinLeadTimeB2B = nValue;
                        }
                    }

                    sValue = aOrderContact.GetOrderParameter(nOrderType, "Min_LeadTime_CORE_RCUR");
                    if (sValue != null) {
                        nValue = Model.ParseInt(sValue);
                        if (nValue >= 0 && nValue <= 365) {
                            m_nMinLeadTimeCORERCUR = nValue;
                        }
                    }

                    sValue = aOrderContact.GetOrderParameter(nOrderType, "Min_LeadTime_CORE_FRST");
                    if (sValue != null) {
                        nValue = Model.ParseInt(sValue);
                        if (nValue >= 0 && nValue <= 365) {
                            m_nMinLeadTimeCOREFRST = nValue;
                        }
                    }

                    // Values are colon-separated and replace the whole default list rather than
                    // adding to it.
                    sValue = aOrderContact.GetOrderParameter(nOrderType, "Supported_LclInstrmCodes");
                    if (sValue != null) {
                        // An empty string still replaces the list, leaving a single empty entry.
                        m_vsLocalInstrumentCodes = sValue.Split(':');
                    }

                    sValue = aOrderContact.GetOrderParameter(nOrderType, "Supported_PurposeCodes");
                    if (sValue != null) {
                        m_vsPurposeCodes = sValue.Split(':');
                    }

                    // Expected as a run of two-digit day numbers; see _BuildMonthDaysStrings.
                    sValue = aOrderContact.GetOrderParameter(nOrderType, "Month_Days_Available");
                    if (sValue != null) {
                        m_vsMonthDays = _BuildMonthDaysStrings(sValue);
                    }
                }
            }
        }


        /// <summary>
        /// The payment class.
        /// </summary>
        public PaymtClass PaymtClass {

            get { return m_nPaymtClass; }
        }


        /// <summary>
        /// The order type.
        /// </summary>
        public OutboxOrderType OrderType {

            get { return m_nOrderType; }
        }


        /// <summary>
        /// Maximum number of characters allowed in a purpose line.
        /// </summary>
        public int MaxPurposeChars {

            get { return m_nMaxPaymtPurposeChars; }
        }


        /// <summary>
        /// Maximum number of lines allowed in a purpose text.
        /// </summary>
        public int MaxPurposeLines {

            get { return m_nMaxPaymtPurposeLines; }
        }


        /// <summary>
        /// Maximum number of characters allowed in a purpose text
        /// (including CRLF line delimiters).
        /// </summary>
        public int MaxPurposeLength {

            // Each line is counted with its CRLF delimiter. For example, 35 chars and 4 lines give
            // (35 + 2) * 4 = 148.
            get { return ((m_nMaxPaymtPurposeChars + Model.CRLF.Length) * m_nMaxPaymtPurposeLines); }
        }


        /// <summary>
        /// Array of the purpose codes supported by the bank. Items are in the form
        /// "code:description".
        /// </summary>
        public string[] SupportedPurposeCodes {

            get { return m_vsPurposeCodes; }
        }


        /// <summary>
        /// Array of the LclInstrm codes. Items are just the code.
        /// </summary>
        public string[] LocalInstrumentCodes {

            get { return m_vsLocalInstrumentCodes; }
        }


        /// <summary>
        /// Maximum amount for an order.
        /// </summary>
        public decimal MaxAmount {

            get { return m_dMaxAmount; }
        }


        /// <summary>
        /// Lead time in days for scheduled orders.
        /// </summary>
        public int MinScheduleDays {

            get { return m_nMinScheduleDays; }
        }


        /// <summary>
        /// Earliest acceptable date for a scheduled order.
        /// </summary>
        public System.DateTime MinScheduleDate {

            get {

                // A positive lead time pushes the earliest date forward; for example, 2 days from
                // a Monday gives the Wednesday.
                if (m_nMinScheduleDays > 0) {
                    return m_tToday.AddDays((double)m_nMinScheduleDays);
                }
                else if (m_nOrderType == OutboxOrderType.None) {
                    // With no order type and no lead time, no lower bound applies.
                    return System.DateTime.MinValue;
                }

                return m_tToday;
            }
        }


        /// <summary>
        /// Maximum lead time in days for scheduled orders.
        /// </summary>
        public int MaxScheduleDays {

            get { return m_nMaxScheduleDays; }
        }


        /// <summary>
        /// Latest acceptable date for a scheduled order.
        /// </summary>
        public System.DateTime MaxScheduleDate {

            // Counted in calendar days from the captured day, not in bank business days.
            get { return m_tToday.AddDays((double)m_nMaxScheduleDays); }
        }


        /// <summary>
        /// Array of month day strings.
        /// </summary>
        public string[] MonthDays {

            get { return m_vsMonthDays; }
        }


        /// <summary>
        /// Maximum length of payee name.
        /// </summary>
        public int MaxPayeeNameLength {

            get { return m_nMaxPayeeNameLength; }
        }


        /// <summary>
        /// Maximum length of payee account number.
        /// </summary>
        public int MaxAcctNoLength {

            get { return m_nMaxAcctNoLength; }
        }


        /// <summary>
        /// Maximum length of payee bank code / SWIFT.
        /// </summary>
        public int MaxBankCodeLength {

            get { return m_nMaxBankCodeLength; }
        }


        /// <summary>
        /// Error text set to last user mistake.
        /// </summary>
        public string ErrorText {

            get { return m_sErrorText; }
        }


        /// <summary>
        /// Trim/Checks user input generically. If invalid, writes error message to
        /// this.ErrorText and returns false. If valid, sets this.ErrorText=null
        /// and returns true.
        /// </summary>
        public bool ValidateText (string sText, bool fMandatory, int nMinLength, int nMaxLength, string sCharset) {

            // Length and charset checks run on the trimmed text, so surrounding white-space never
            // counts against the limits.
            sText = Model.Trim(sText);

            // Only a null result counts as empty here; an optional empty field passes.
            if (sText == null) {

                if (fMandatory) {
                    m_sErrorText = Txt.Get("PaymtLimits_Required");
                    return false;
                }
            }
            else {

                int nLength = sText.Length;

                // A limit of zero or less disables that check.
                if (nMinLength > 0 && nLength < nMinLength) {
                    m_sErrorText = Txt.Get("PaymtLimits_TooShort");
                    return false;
                }

                if (nMaxLength > 0 && nLength > nMaxLength) {
                    m_sErrorText = Txt.Get("PaymtLimits_TooLong");
                    return false;
                }

                // Every character must occur in the charset; a null or empty charset allows any
                // text.
                if (sCharset != null && sCharset != "") {
                    foreach (char c in sText) {
                        if (sCharset.IndexOf(c) < 0) {
                            m_sErrorText = Txt.Get("PaymtLimits_Invalid");
                            return false;
                        }
                    }
                }
            }

            // Cleared on success so ErrorText always reflects the last call only.
            m_sErrorText = null;
            return true;
        }


        /// <summary>
        /// validate according to field definition.
        /// </summary>
        public bool ValidateField (string sText, PaymtSchemaField aField) {

            // The field's own Trim runs first, so IBAN, BIC and squeeze rules apply before the
            // generic checks.
            return ValidateText(aField.Trim(sText), aField.Mandatory, aField.MinLength, aField.MaxLength, aField.Charset);
        }


        /// <summary>
        /// Trim/Checks Payee name. If invalid, writes error message to
        /// this.ErrorText and returns false. If valid, sets this.ErrorText=null
        /// and returns true.
        /// </summary>
        public bool ValidatePayeeName (string sPayeeName, bool fMandatory) {

            // At least one character once trimmed; the maximum comes from the payment class.
            return ValidateText(sPayeeName, fMandatory, 1, m_nMaxPayeeNameLength, null);
        }


        /// <summary>
        /// Trim/Checks amount. Should the decimal value have more decimal places
        /// than allowed, it will be rounded away, silently. If invalid, writes
        /// error message to this.ErrorText and returns false. If valid, sets
        /// this.ErrorText=null and returns true.
        /// </summary>
        public bool ValidateAmount (decimal dAmount, int nMaxDecimalPlaces) {

            if (dAmount < 0) {
                m_sErrorText = Txt.Get("PaymtLimits_AmountInvalid");
                return false;
            }

            // Zero is allowed only without an order type; an order must carry a positive amount.
            if (m_nOrderType != OutboxOrderType.None && dAmount == 0) {
                m_sErrorText = Txt.Get("PaymtLimits_AmountRequired");
                return false;
            }

            if (dAmount > m_dMaxAmount) {
                m_sErrorText = Txt.Get("PaymtLimits_AmountExceedsMax");
                return false;
            }

            // Despite the summary, excess decimal places are rejected here, not rounded.
            if (_DecimalPlaces(dAmount) > nMaxDecimalPlaces) {
                m_sErrorText = Txt.Get("PaymtLimits_AmountInvalid");
                return false;
            }

            m_sErrorText = null;
            return true;
        }


        /// <summary>
        /// Trim/Checks account number. If invalid, writes error message to
        /// this.ErrorText and returns false. If valid, sets this.ErrorText=null
        /// and returns true.
        /// </summary>
        public bool ValidateAcctNo (string sAcctNo, bool fMandatory) {

            // Squeezed before measuring, so internal white-space does not count toward the length
            // limit.
            sAcctNo = Model.Squeeze(sAcctNo);

            if (sAcctNo != null) {

                if (sAcctNo.Length > m_nMaxAcctNoLength) {
                    m_sErrorText = Txt.Get("PaymtLimits_TooLong");
                    return false;
                }

                bool fValid = true;

                // Each payment class has its own format check; any class other than DTAUS or SEPA
                // needs only alphanumeric characters.
                switch (m_nPaymtClass) {

                    case PaymtClass.DTAUS:
                        fValid = Model.IsValidGermanAcctNo(sAcctNo);
                        break;
                    case PaymtClass.SEPA:
                        // The account number is treated as an IBAN for SEPA and normalized by
                        // Capture before the check.
                        fValid = SepaIBAN.IsValid(SepaIBAN.Capture(sAcctNo));
                        break;
                    case PaymtClass.DTAZV:
                    default:
                        fValid = SwiftCharset.IsAlphaNumeric(sAcctNo);
                        break;
                }

                if (!fValid) {
                    m_sErrorText = Txt.Get("PaymtLimits_Invalid");
                    return false;
                }
            }
            else if (fMandatory) {
                m_sErrorText = Txt.Get("PaymtLimits_Required");
                return false;
            }

            m_sErrorText = null;
            return true;
        }


        /// <summary>
        /// Trim/Checks bank code. If invalid, writes error message to
        /// this.ErrorText and returns false. If valid, sets this.ErrorText=null
        /// and returns true.
        /// </summary>
        public bool ValidateBankCode (string sBankCode, bool fMandatory) {

            // Squeezed before measuring, as with account numbers.
            sBankCode = Model.Squeeze(sBankCode);

            if (sBankCode != null) {

                if (sBankCode.Length > m_nMaxBankCodeLength) {
                    m_sErrorText = Txt.Get("PaymtLimits_TooLong");
                    return false;
                }

                bool fValid = true;

                switch (m_nPaymtClass) {

                    case PaymtClass.DTAUS:
                        fValid = Model.IsValidGermanBankCode(sBankCode);
                        break;
                    case PaymtClass.SEPA:
                        // For SEPA the bank code is treated as a BIC.
                        fValid = SepaBIC.IsValid(SepaBIC.Capture(sBankCode));
                        break;
                    case PaymtClass.DTAZV:
                    default:
                        fValid = SwiftCharset.IsAlphaNumeric(sBankCode);
                        break;
                }

                if (!fValid) {
                    m_sErrorText = Txt.Get("PaymtLimits_Invalid");
                    return false;
                }
            }
            else if (fMandatory) {
                m_sErrorText = Txt.Get("PaymtLimits_Required");
                return false;
            }

            m_sErrorText = null;
            return true;
        }


        /// <summary>
        /// Trim/Checks IBAN. If invalid, writes error message to
        /// this.ErrorText and returns false. If valid, sets this.ErrorText=null
        /// and returns true.
        /// </summary>
        public bool ValidateIBAN (string sIBAN, bool fMandatory) {

            // Capture normalizes the input first; a null result is treated as empty.
            sIBAN = SepaIBAN.Capture(sIBAN);

            if (sIBAN != null) {
                if (!SepaIBAN.IsValid(sIBAN)) {
                    m_sErrorText = Txt.Get("PaymtLimits_InvalidIBAN");
                    return false;
                }
            }
            else if (fMandatory) {
                m_sErrorText = Txt.Get("PaymtLimits_Required");
                return false;
            }

            m_sErrorText = null;
            return true;
        }


        /// <summary>
        /// Trim/Checks BIC. If invalid, writes error message to
        /// this.ErrorText and returns false. If valid, sets this.ErrorText=null
        /// and returns true.
        /// </summary>
        public bool ValidateBIC (string sBIC, bool fMandatory) {

            // Capture normalizes the input first; a null result is treated as empty.
            sBIC = SepaBIC.Capture(sBIC);

            if (sBIC != null) {
                if (!SepaBIC.IsValid(sBIC)) {
                    m_sErrorText = Txt.Get("PaymtLimits_InvalidBIC");
                    return false;
                }
            }
            else if (fMandatory) {
                m_sErrorText = Txt.Get("PaymtLimits_Required");
                return false;
            }

            m_sErrorText = null;
            return true;
        }


        /// <summary>
        /// Trim/Checks the purpose (aka remittance information, reference) of a payment.
        /// If invalid, writes error message to this.ErrorText and returns false.
        /// If valid, sets this.ErrorText=null and returns true.
        /// </summary>
        public bool ValidatePurpose (string sPurpose) {

            // Validation formats the text exactly as FormatPurpose does, so the line count checked
            // is the one that would be sent.
            SwiftTextLines aLines = FormatPurpose(sPurpose);

            // With a single allowed line the text has already been joined; more than one line
            // means it wrapped past the character limit, which is reported as too long.
            if (m_nMaxPaymtPurposeLines == 1 && aLines.Count > 1) {
                m_sErrorText = Txt.Format("PaymtLimits_PurposeTooLong", m_nMaxPaymtPurposeChars);
                return false;
            }

            if (aLines.Count > m_nMaxPaymtPurposeLines) {
                m_sErrorText = Txt.Format("PaymtLimits_PurposeTooManyLines", m_nMaxPaymtPurposeLines);
                return false;
            }

            m_sErrorText = null;
            return true;
        }


        /// <summary>
        /// Formats the purpose (aka remittance information, reference) of a payment.
        /// </summary>
        public SwiftTextLines FormatPurpose (string sPurpose) {

            sPurpose = Model.Trim(sPurpose);

            // When only one line is allowed, line breaks become spaces so the text wraps by length
            // rather than splitting at the user's breaks.
            if (m_nMaxPaymtPurposeLines == 1 && sPurpose != null) {
                // CRLF is replaced first so that a pair becomes one space, not two.
                sPurpose = sPurpose.Replace(Model.CRLF, " ");
                sPurpose = sPurpose.Replace('\r', ' ');
                sPurpose = sPurpose.Replace('\n', ' ');
            }

            // Trimmed again, because replaced line breaks at either end would leave spaces.
            return new SwiftTextLines(Model.Trim(sPurpose), Model.NEWLINE, m_nMaxPaymtPurposeChars, true);
        }


        /// <summary>
        /// Trim/Checks the payee address.
        /// If invalid, writes error message to this.ErrorText and returns false.
        /// If valid, sets this.ErrorText=null and returns true.
        /// </summary>
        public bool ValidateAddress (string sAddress) {

            sAddress = Model.Trim(sAddress);

            // The address wraps at 35 characters per line and may take at most two lines.
            SwiftTextLines aLines = new SwiftTextLines(sAddress, System.Environment.NewLine, DTAZV_MAXPURPOSELINELENGTH, true);

            if (aLines.Count > 2) {
                m_sErrorText = Txt.Get("PaymtLimits_AddressTooLong");
                return false;
            }

            m_sErrorText = null;
            return true;
        }


        /// <summary>
        /// Formats the payee address.
        /// </summary>
        public string FormatAddress (string sAddress) {

            sAddress = Model.Trim(sAddress);

            // Wraps the same way ValidateAddress counts lines, so the formatted text matches what
            // was checked.
            SwiftTextLines aLines = new SwiftTextLines(sAddress, System.Environment.NewLine, DTAZV_MAXPURPOSELINELENGTH, true);

            return aLines.ToString();
        }


        /// <summary>
        /// Checks the scheduled valuta date. If invalid, writes error message to
        /// this.ErrorText and returns false. If valid, sets this.ErrorText=null
        /// and returns true.
        /// </summary>
        public bool ValidateScheduleDate (System.DateTime dt, bool fValidateBankBusinessDays) {

            // Without an order type there is no schedule, so any date passes.
            if (m_nOrderType == OutboxOrderType.None) {
                m_sErrorText = null;
                return true;
            }

            // MinValue stands for "no date entered".
            if (dt == System.DateTime.MinValue) {
                m_sErrorText = Txt.Get("PaymtLimits_ScheduleDateRequired");
                return false;
            }

            // Checked before the lead-time bound so a past date gets its own message.
            if (dt < m_tToday) {
                m_sErrorText = Txt.Get("PaymtLimits_ScheduleDateExpired");
                return false;
            }

            if (dt < MinScheduleDate) {
                m_sErrorText = Txt.Get("PaymtLimits_ScheduleDateTooEarly");
                return false;
            }

            if (dt > MaxScheduleDate) {
                m_sErrorText = Txt.Get("PaymtLimits_ScheduleDateTooLate");
                return false;
            }

            // The business-day check is optional because some callers allow non-business days.
            if (fValidateBankBusinessDays && !IsBankBusinessDay(dt)) {
                m_sErrorText = Txt.Get("PaymtLimits_ScheduleDateNoBankBusinessDay");
                return false;
            }

            m_sErrorText = null;
            return true;
        }


        /// <summary>
        /// Checks the valuta an SEPA debit order. If date is valid, null is
        /// returned. If it is invalid, a localized explanation is returned.
        /// If tDate is MinValue, an exception message is returned.
        /// </summary>
        public string ValidateSepaScheduleDate (System.DateTime tScheduleDate, string sLocalInstrumentCode, string sSequenceType) {

            // A missing date is accepted only when neither instrument nor sequence type is given.
            if (tScheduleDate == System.DateTime.MinValue) {

                if (sLocalInstrumentCode != null || sSequenceType != null) {

                    return Txt.Get("PaymtLimits_ScheduleDateRequired");
                }
            }
            else {

                if (tScheduleDate < m_tToday) {
                    return Txt.Get("PaymtLimits_ScheduleDateExpired");
                }

                if (!IsBankBusinessDay(tScheduleDate)) {
                    return Txt.Get("PaymtLimits_ScheduleDateNoBankBusinessDay");
                }

                // The lead-time minimum applies only when an instrument or sequence type is set.
                if (sLocalInstrumentCode != null || sSequenceType != null) {

                    System.DateTime tMinDate = GetSepaDebitScheduleMinDate(sLocalInstrumentCode, sSequenceType);

                    if (tScheduleDate < tMinDate) {
                        return Txt.Get("PaymtLimits_ScheduleDateTooEarly");
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Calculates the SEPA debit ValutaDate. The date is expected to be a
        /// banking business day. If from/to date, the lead time depends on the
        /// SEQUENCE_TYPE and LCL_INSTRM_CODE. Return the min scheduled date.
        /// </summary>
        public System.DateTime GetSepaDebitScheduleMinDate (string sLocalInstrument, string sSequenceType) {

            int nLeadDays = 0;

            // CORE lead time depends on the sequence type: OOFF and FRST share one value, RCUR and
            // FNAL the other. An unknown sequence type or instrument leaves zero lead days.
            if (sLocalInstrument == PaymtSepaDebit.LOCALINSTRM_CORE) {

                switch (sSequenceType) {

                    case PaymtSepaDebit.SEQTYPE_OOFF:
                    case PaymtSepaDebit.SEQTYPE_FRST:
                        nLeadDays = m_nMinLeadTimeCOREFRST;
                        break;

                    case PaymtSepaDebit.SEQTYPE_RCUR:
                    case PaymtSepaDebit.SEQTYPE_FNAL:
                        nLeadDays = m_nMinLeadTimeCORERCUR;
                        break;
                }
            }
            else if (sLocalInstrument == PaymtSepaDebit.LOCALINSTRM_COR1) {

                nLeadDays = m_nMinLeadTimeCOR1;
            }
            else if (sLocalInstrument == PaymtSepaDebit.LOCALINSTRM_B2B) {

                nLeadDays = m_nMinLeadTimeB2B;
            }

            System.DateTime current = m_tToday;

            // Today counts as one lead day when it is a business day before 8 o'clock local time.
            // It also counts when today is not a business day, because the first business day
            // reached below is then counted as well. For example, 2 lead days on a Tuesday at
            // 07:00 yields Wednesday; at 09:00 it yields Thursday.
            if (nLeadDays > 0) {

                if (IsBankBusinessDay(current)) {
                    if (System.DateTime.Now.Hour < 8) {
                        nLeadDays--;
                    }
                }
                else {
                    nLeadDays--;
                }
            }

            // For each full day, move forward by one day, until tDate is a banking business day.
            while (IsBankBusinessDay(current) == false) {

                current = current.AddDays(1);
            }

            // While lead days remain, move forward one banking business day:
            while (nLeadDays > 0) {

                current = current.AddDays(1);

                while (IsBankBusinessDay(current) == false) {

                    current = current.AddDays(1);
                }

                nLeadDays--;
            }

            return current;
        }


        /// <summary>
        /// Resets every length limit for the class; the constructor may lower purpose limits
        /// afterwards.
        /// </summary>
        void _SetPaymtClass (PaymtClass nPaymtClass) {

            m_nPaymtClass = nPaymtClass;

            switch (nPaymtClass) {

                case PaymtClass.SEPA:
                    m_nMaxPaymtPurposeChars = 140;
                    // SEPA purpose text is one line of up to 140 characters.
                    m_nMaxPaymtPurposeLines =   1;
                    m_nMaxPayeeNameLength   = DTAZV_MAXNAMELENGTH;
                    m_nMaxAcctNoLength      = 34;
                    m_nMaxBankCodeLength    = DTAZV_MAXBANKIDLENGTH;
                    break;
                case PaymtClass.DTAZV:
                    m_nMaxPaymtPurposeChars = DTAZV_MAXPURPOSELINELENGTH;
                    m_nMaxPaymtPurposeLines = DTAZV_MAXPURPOSELINECOUNT;
                    m_nMaxPayeeNameLength   = DTAZV_MAXNAMELENGTH;
                    m_nMaxAcctNoLength      = DTAZV_MAXACCTIDLENGTH;
                    m_nMaxBankCodeLength    = DTAZV_MAXBANKIDLENGTH;
                    break;
                default:
                    m_nMaxPaymtPurposeChars = 140;
                    m_nMaxPaymtPurposeLines =  14;
                    m_nMaxPayeeNameLength   = DTAZV_MAXNAMELENGTH;
                    m_nMaxAcctNoLength      = 34;
                    m_nMaxBankCodeLength    = 30;
                    break;
            }
        }


        static void _AddEasterWeekend (System.DateTime tEasterSunday) {

            // Good Friday and Easter Monday are stored as dates at midnight, so lookups need a
            // date with no time part.
            g_vEasterHolidays.Add(tEasterSunday.AddDays(-2)); // friday before Easter Sunday
            g_vEasterHolidays.Add(tEasterSunday.AddDays(+1)); // monday after Easter Sunday
        }

        /// <summary>
        /// Filled once by the static constructor; IsBankBusinessDay relies on it for the moving
        /// Easter holidays.
        /// </summary>
        static System.Collections.Generic.List<System.DateTime> g_vEasterHolidays = new System.Collections.Generic.List<System.DateTime>();

        /// <summary>
        /// Easter dates are listed by year because they move; a year not listed gets no Easter
        /// holidays.
        /// </summary>
        static PaymtLimits () {

            _AddEasterWeekend(new System.DateTime(2015, 4, 5));
            _AddEasterWeekend(new System.DateTime(2016, 3, 27));
            _AddEasterWeekend(new System.DateTime(2017, 4, 16));
            _AddEasterWeekend(new System.DateTime(2018, 4, 1));
            _AddEasterWeekend(new System.DateTime(2019, 4, 21));
            _AddEasterWeekend(new System.DateTime(2020, 4, 12));
            _AddEasterWeekend(new System.DateTime(2021, 4, 4));
            _AddEasterWeekend(new System.DateTime(2022, 4, 17));
            _AddEasterWeekend(new System.DateTime(2023, 4, 9));
            _AddEasterWeekend(new System.DateTime(2024, 3, 31));
            _AddEasterWeekend(new System.DateTime(2025, 4, 20));
            _AddEasterWeekend(new System.DateTime(2026, 4, 5));
            _AddEasterWeekend(new System.DateTime(2027, 3, 28));
            _AddEasterWeekend(new System.DateTime(2028, 4, 16));
            _AddEasterWeekend(new System.DateTime(2029, 4, 1));
            _AddEasterWeekend(new System.DateTime(2030, 4, 21));
        }


        /// <summary>
        /// Returns true if tDate is a banking business day, otherwise returns false.
        /// </summary>
        public static bool IsBankBusinessDay (System.DateTime tDate) {

            // Quelle: https://www.bundesbank.de/de/kontakt/kontakt-ortsansaessige/gesetzliche-feiertage

            if (   tDate.DayOfWeek == System.DayOfWeek.Saturday

                || tDate.DayOfWeek == System.DayOfWeek.Sunday

                || (tDate.Day ==  1 && tDate.Month ==  1)  // Neujahr

                || (tDate.Day ==  1 && tDate.Month ==  5)  // Maifeiertag

                || (tDate.Day == 25 && tDate.Month == 12)  // Erster Weihnachtstag

                || (tDate.Day == 26 && tDate.Month == 12)  // Zweiter Weihnachtstag

                || g_vEasterHolidays.Contains(tDate)) {    // Ostern

                    return false;
            }

            return true;
        }


        static string[] _BuildMonthDaysStrings (string sMonthDaysParam) {

            System.Collections.Generic.List<string> aStrings = new System.Collections.Generic.List<string>(30);

            // Null, empty or "00" means every day is allowed.
            if (sMonthDaysParam == null || sMonthDaysParam == "" || sMonthDaysParam == "00") {

                // Allow any day of the month.

                for (int i=1; i<=30; i++) {

                    // Day strings have the form "DD.", for example "07.".
                    aStrings.Add(i.ToString("D2") + ".");
                }
            }
            else {

                // Process groups of two digits representing calendar days, each special string should be in the form "DD.".

                for (int i = 0; i < sMonthDaysParam.Length; i += 2) {

                    int nDay = ((sMonthDaysParam[i] - '0') * 10) + (sMonthDaysParam[i+1] - '0');

                    if (nDay > 0 && nDay <= 30) {

                        aStrings.Add(nDay.ToString("D2") + ".");
                    }
                }
            }

            return aStrings.ToArray();
        }


        // Returns the number of decimal places contained in d.
        static int _DecimalPlaces (decimal d) {

            int nDecPlaces = 0;

            do {
                d -= decimal.Truncate(d);

                if (d == 0) {
                    break;
                }

                d *= 10;

                ++nDecPlaces;

            } while (true);

            return nDecPlaces;
        }
    }
}
