/*
 * Factory helpers that wrap a recognised text element into a TextRecogMatch carrying a confidence
 * score and a display text. Amount and IBAN matches also carry a typed value. The confidence
 * constants rank matches from low to certain, and creditor references are always created at
 * CONFIDENCE_CERTAIN.
 */
using Galvira.Sepa;

namespace Galvira.VisionML.Banking
{
    public static class VisionPaymtGrabMatch
    {
        public const int CONFIDENCE_LOW = -1;
        public const int CONFIDENCE_NORMAL = 0;
        public const int CONFIDENCE_HIGH = 10;
        public const int CONFIDENCE_CERTAIN = int.MaxValue;

        public static TextRecogMatch CreatePayeeNameMatch(TextRecogElement aElement, string sPayeeName, int nConfidence = CONFIDENCE_NORMAL)
        {
            return new TextRecogMatch(aElement, nConfidence, sPayeeName, null);
        }

        public static TextRecogMatch CreateAmountMatch(TextRecogElement aElement, decimal nAmount, int nConfidence = CONFIDENCE_NORMAL)
        {
            string sAmount = VisionUtil.FormatAmountGerman(nAmount);
            // A NORMAL confidence is replaced by the amount in cents, so larger amounts rank
            // higher: 12.34 gives 1234. Fractions of a cent are truncated, and a cent value beyond
            // int range throws OverflowException.
            if (nConfidence == CONFIDENCE_NORMAL)
                nConfidence = (int) (nAmount * 100);

            return new TextRecogMatch(aElement, nConfidence, sAmount, nAmount);        
        }

        public static TextRecogMatch CreatePayeeIbanMatch(TextRecogElement aElement, string sIban, int nConfidence = CONFIDENCE_NORMAL)
        {
            // The display text is the formatted IBAN, while the raw string is kept as the match
            // value.
            string sText = SepaIBAN.Format(sIban);
            return new TextRecogMatch(aElement, nConfidence, sText, sIban);
        }

        public static TextRecogMatch CreateInvoiceNoMatch(TextRecogElement aElement, string sInvoiceNo = null, int nConfidence = CONFIDENCE_NORMAL)
        {
            // Without an explicit number, the element's own text is used and then wrapped in the
            // localized invoice-number template.
            if (sInvoiceNo == null)
                sInvoiceNo = aElement.Text;

            string sText = Txt.Format("VisionPaymtGrabPhoto_FormatInvoiceNo", sInvoiceNo);
            return new TextRecogMatch(aElement, nConfidence, sText, null);        
        }

        public static TextRecogMatch CreateClientNoMatch(TextRecogElement aElement, string sClientNo = null, int nConfidence = CONFIDENCE_NORMAL)
        {
            if (sClientNo == null)
                sClientNo = aElement.Text;

            string sText = Txt.Format("VisionPaymtGrabPhoto_FormatClientNo", sClientNo);
            return new TextRecogMatch(aElement, nConfidence, sText, null);
        }

        public static TextRecogMatch CreateCreditorRefMatch(TextRecogElement aElement, string sCustomerRef)
        {
            return new TextRecogMatch(aElement, CONFIDENCE_CERTAIN, sCustomerRef, null);

        }
    }    
}
