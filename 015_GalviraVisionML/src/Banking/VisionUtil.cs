/*
 * Number formatting, parsing and text helpers shared by the payment grabbers. A static constructor
 * builds two fixed NumberFormatInfo objects: German with comma decimals and dot grouping, and
 * English the reverse, both with groups of three and plain minus and plus signs. ParseAmount and
 * FormatAmountGerman default to the German one, so callers normalise amounts to German notation
 * before parsing. Squeeze and ExtractNumber clean up recognised text for IBAN validation and
 * reference numbers.
 */
using System.Text;

namespace Galvira.VisionML.Banking
{
    public static class VisionUtil
    {
        #region Statics

        static System.Globalization.NumberFormatInfo g_aGermanNumberFormatInfo;
        static System.Globalization.NumberFormatInfo g_aEnglishNumberFormatInfo;

        /// <summary>
        /// These instances are built from explicit settings rather than the current culture, so
        /// parsing and formatting with them do not depend on machine settings.
        /// </summary>
        static VisionUtil()
        {
            //
            // German number format info
            //

            var aNumberFormatInfo = CreateFormatInfo(",", ".");
            g_aGermanNumberFormatInfo = aNumberFormatInfo;

            //
            // English number format info
            //

            aNumberFormatInfo = CreateFormatInfo(".", ",");
            g_aEnglishNumberFormatInfo = aNumberFormatInfo;
            
            //
            // Local functions
            //
            
            System.Globalization.NumberFormatInfo CreateFormatInfo(string sDecimalSeparator, string sGroupSeparator)
            {
                System.Globalization.NumberFormatInfo aFormatInfo = new System.Globalization.NumberFormatInfo();
                aFormatInfo.NumberDecimalSeparator = aFormatInfo.CurrencyDecimalSeparator = sDecimalSeparator;
                aFormatInfo.NumberGroupSeparator = aFormatInfo.CurrencyGroupSeparator = sGroupSeparator;
                aFormatInfo.CurrencyGroupSizes = aFormatInfo.NumberGroupSizes = new[] { 3 };
                const string MINUS = "-";
                aFormatInfo.NegativeSign = MINUS;
                const string PLUS = "+";
                aFormatInfo.PositiveSign = PLUS;
                return aFormatInfo;
            }
        }

        #endregion

        public static System.Globalization.NumberFormatInfo GermanNumberFormatInfo { get { return g_aGermanNumberFormatInfo; } }

        public static System.Globalization.NumberFormatInfo EnglishNumberFormatInfo { get { return g_aEnglishNumberFormatInfo; } }

        public static decimal ParseAmount(string sAmount, decimal nDefaultAmount)
        {
            return ParseAmount(g_aGermanNumberFormatInfo, sAmount, nDefaultAmount);
        }

        /// <summary>
        /// Accepts surrounding whitespace, a leading sign, grouping and one decimal separator, but
        /// no currency symbol or exponent. Null, empty or unparsable text returns the default:
        /// "1.234,56" with the German info gives 1234.56, while "12 EUR" gives the default.
        /// </summary>
        public static decimal ParseAmount(System.IFormatProvider aFormatProvidor, string sAmount, decimal nDefaultAmount)
        {
            decimal nAmount = nDefaultAmount;
            if (!string.IsNullOrEmpty(sAmount))
            {
                if (!decimal.TryParse(sAmount,
                                System.Globalization.NumberStyles.AllowDecimalPoint |
                                System.Globalization.NumberStyles.AllowLeadingSign |
                                System.Globalization.NumberStyles.AllowLeadingWhite |
                                System.Globalization.NumberStyles.AllowThousands |
                                System.Globalization.NumberStyles.AllowTrailingWhite,
                                aFormatProvidor, out nAmount))
                {
                    nAmount = nDefaultAmount;
                }
            }

            return nAmount;
        }

        public static string FormatAmountGerman(decimal nAmount)
        {
            // N2 with the German info always prints two decimals with dot grouping, so 1234.5
            // becomes "1.234,50".
            return nAmount.ToString("N" + 2.ToString(), g_aGermanNumberFormatInfo);
        }

        public static string FormatAmount(System.IFormatProvider aProvidor, decimal nAmount, int nDecimals)
        {
            return nAmount.ToString("N" + nDecimals.ToString(), aProvidor);
        }

        /// <summary>
        /// Removes every whitespace character, so "AB 12 34" becomes "AB1234". Null, empty or
        /// all-whitespace input returns null.
        /// </summary>
        public static string Squeeze(string s)
        {
            if (s == null)
                return null;
            
            var aSB = new StringBuilder(s.Length);
            for (int nIndex = 0; nIndex < s.Length; nIndex++)
            {
                char cChar = s[nIndex];
                if (!char.IsWhiteSpace(cChar))
                    aSB.Append(cChar);
            }

            return aSB.Length > 0 ? aSB.ToString() : null;
        }

        /// <summary>
        /// Scans the trimmed text from its start for a reference-like number and stops at the first
        /// character that does not fit. The result is returned only when it is 3 to 25 characters
        /// long with at least three digits; otherwise the method returns null.
        /// </summary>
        public static string ExtractNumber(string sText)
        {
            if (string.IsNullOrEmpty(sText))
                return null;

            sText = sText.Trim();

            var aNumberSB = new StringBuilder(100);
            int nDigitsFound = 0;
            // State 0 is the start, state 1 follows a '#' or separator and needs a digit or
            // uppercase letter, state 2 reads digits or uppercase letters, and 99 ends the loop.
            // Lowercase letters also end the scan. For "#RE-100/45 abc" it collects "#RE-100/45 ",
            // trailing space included: 11 characters with five digits, so it is returned.
            for (int nState = 0, nCharIndex = 0; nState != 99 && nCharIndex < sText.Length; nCharIndex++)
            {
                char cChar = sText[nCharIndex];
                switch (nState)
                {
                    case 0: // Init
                        if (cChar == '#')
                        {
                            aNumberSB.Append(cChar);
                            nState = 1;
                        }
                        else if (cChar >= '0' && cChar <= '9')
                        {
                            aNumberSB.Append(cChar);
                            nDigitsFound++;
                            nState = 2;
                        }
                        else if (cChar >= 'A' && cChar <= 'Z')
                        {
                            aNumberSB.Append(cChar);
                            nState = 2;
                        }
                        else
                            nState = 99;
                        break;

                    case 1: // Found '#'
                        if (cChar >= '0' && cChar <= '9')
                        {
                            aNumberSB.Append(cChar);
                            nDigitsFound++;
                            nState = 2;
                        }
                        else if (cChar >= 'A' && cChar <= 'Z')
                        {
                            aNumberSB.Append(cChar);
                            nState = 2;
                        }
                        else
                            nState = 99;
                        break;

                    case 2: // Running
                        if (cChar >= '0' && cChar <= '9')
                        {
                            aNumberSB.Append(cChar);
                            nDigitsFound++;
                        }
                        else if (cChar >= 'A' && cChar <= 'Z')
                        {
                            aNumberSB.Append(cChar);
                        }
                        else if (cChar == '-' || cChar == '/' || cChar == ' ')
                        {
                            aNumberSB.Append(cChar);
                            nState = 1;
                        }
                        else
                            nState = 99;
                        break;
                }
            }

            // Separators count toward the length limit but not toward the digit count, so "A-B-C"
            // fails on digits and "AB" fails on length.
            if (aNumberSB.Length >= 3 && aNumberSB.Length <= 25 && nDigitsFound >= 3)
                return aNumberSB.ToString();
            else
                return null;
        }
    }
}
