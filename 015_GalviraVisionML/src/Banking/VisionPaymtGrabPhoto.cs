/*
 * Runs a recognised document through five field-finding algorithms and exposes each one's match
 * list. The constructor builds the payee-name, IBAN, invoice-number, client-number and amount
 * algorithms. It registers each in one TextRecogAlgorithms collection while keeping its own
 * reference, so the match-list properties read the same objects that ProcessDocument fills.
 * GrabDocument creates an instance and processes one document; AddGrab can feed further documents,
 * and ClearGrab calls Clear on all five.
 */
namespace Galvira.VisionML.Banking
{
    public class VisionPaymtGrabPhoto
    {
        TextRecogAlgorithm m_aPayeeNameAlgorithm;
        TextRecogAlgorithm m_aPayeeIbanAlgorithm;
        TextRecogAlgorithm m_aInvoiceNoAlgorithm;
        TextRecogAlgorithm m_aClientNoAlgorithm;
        TextRecogAlgorithm m_aAmountAlgorithm;

        TextRecogAlgorithms m_vTextRecogAlgorithms;

        /// <summary>
        /// Analyze document and return a grab object summarizing the findings.
        /// </summary>
        public static VisionPaymtGrabPhoto GrabDocument(TextRecogDocument aDocument)
        {
            // A null document yields null rather than an empty grab.
            if (aDocument == null)
                return null;

            VisionPaymtGrabPhoto aPaymtGrabPhoto = new VisionPaymtGrabPhoto();
            aPaymtGrabPhoto.AddGrab(aDocument);

            return aPaymtGrabPhoto;
        }

        public VisionPaymtGrabPhoto()
        {
            m_vTextRecogAlgorithms = new TextRecogAlgorithms();

            // Payee names come from three strategies combined into one algorithm, passed in this
            // order: envelope window, line and first line.
            m_aPayeeNameAlgorithm = new AlgorithmCombine(new AlgorithmPayeeNameFromEnvelopeWindow(), 
                                                         new AlgorithmPayeeNameFromLine(), 
                                                         new AlgorithmPayeeNameFromFirstLine()); 
            m_vTextRecogAlgorithms.AddAlgorithm(m_aPayeeNameAlgorithm);

            m_aPayeeIbanAlgorithm = new AlgorithmIBANFromLine();
            m_vTextRecogAlgorithms.AddAlgorithm(m_aPayeeIbanAlgorithm);

            // Invoice numbers combine a regex-with-neighbours search, formatted through the
            // invoice template key, with creditor-reference detection, so both kinds end up in
            // InvoiceNoMatchList.
            m_aInvoiceNoAlgorithm = new AlgorithmCombine(new AlgorithmRegexWithNeighboursFromLine(PaymentRegexHelper.InvoiceNoRegex, 
                                                                                                  "VisionPaymtGrabPhoto_FormatInvoiceNo"), 
                                                         new AlgorithmCreditorReference());
            m_vTextRecogAlgorithms.AddAlgorithm(m_aInvoiceNoAlgorithm);

            m_aClientNoAlgorithm = new AlgorithmRegexWithNeighboursFromLine(PaymentRegexHelper.ClientNoRegex, 
                                                                             "VisionPaymtGrabPhoto_FormatClientNo");
            m_vTextRecogAlgorithms.AddAlgorithm(m_aClientNoAlgorithm);
            
            m_aAmountAlgorithm = new AlgorithmAmountsWith2DPFromLine();
            m_vTextRecogAlgorithms.AddAlgorithm(m_aAmountAlgorithm);                                                                                        
        }

        public TextRecogMatchList PayeeNameMatchList { get { return m_aPayeeNameAlgorithm.Matches; } }

        public TextRecogMatchList PayeeIbanMatchList { get { return m_aPayeeIbanAlgorithm.Matches; } }

        public TextRecogMatchList InvoiceNoMatchList { get { return m_aInvoiceNoAlgorithm.Matches; } }

        public TextRecogMatchList ClientNoMatchList { get { return m_aClientNoAlgorithm.Matches; } }

        public TextRecogMatchList AmountMatchList { get { return m_aAmountAlgorithm.Matches; } }

        /// <summary>
        /// True only when all five match lists are empty; a single match in any field makes the
        /// grab non-empty.
        /// </summary>
        public bool IsEmpty { get
        {
            return m_aPayeeNameAlgorithm.Matches.IsEmpty &&
                   m_aPayeeIbanAlgorithm.Matches.IsEmpty &&
                   m_aInvoiceNoAlgorithm.Matches.IsEmpty &&
                   m_aClientNoAlgorithm.Matches.IsEmpty &&
                   m_aAmountAlgorithm.Matches.IsEmpty;
            }
        }

        public void AddGrab(TextRecogDocument aDocument)
        {
            m_vTextRecogAlgorithms.ProcessDocument(aDocument);
        }

        public void ClearGrab()
        {
            m_aPayeeNameAlgorithm.Clear();
            m_aPayeeIbanAlgorithm.Clear();
            m_aInvoiceNoAlgorithm.Clear();
            m_aClientNoAlgorithm.Clear();
            m_aAmountAlgorithm.Clear();
        }
    }
}
