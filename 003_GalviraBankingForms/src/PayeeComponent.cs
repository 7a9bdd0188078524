/*
 * Builds a payee from clipboard text and provides an abstract base for form components that pick
 * payees. GetClipboardPayee reads the clipboard and rejects blank text or text over 30000
 * characters. It then calls _ExtractPaymtGrab, which needs an IBAN and otherwise returns null, and
 * wraps the result in a Payee. The Payees, PayeeTypes and NoPayeeAvatar setters store a new value
 * and raise their matching event only when it differs by != from the stored one. Subclasses
 * implement SelectPayee and report a choice through OnPayeeSelected.
 */
using System;
using System.Linq;

using Galvira.AppBase;
using Galvira.Forms;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.VisionML.Banking;

using FinModel = Galvira.FinModel;

namespace Galvira.BankingForms
{
    //===================
    // PayeeEventArgs
    //===================
    #region PayeeEventArgs class

    public class PayeeEventArgs : EventArgs
    {
        #region Properties

        //========
        // Fields
        //========
        #region Properties

        private FinModel.Payee m_aPayee;

        #endregion

        //======================
        // Public properties
        //======================
        #region Public properties

        public FinModel.Payee Payee
        {
            get { return m_aPayee; }
        }

        #endregion


        #endregion
        #region Constructors

        //==============
        // Constructors
        //==============
        #region PayeeEventArgs

        public PayeeEventArgs(FinModel.Payee aPayee)
        {
            m_aPayee = aPayee;
        }

        #endregion

        #endregion
    }

    #endregion

    //===================
    // PayeeComponent
    //===================
    #region PayeeComponent

    public abstract class PayeeComponent : FormTextBaseComponent
    {
        //=======
        // Class
        //=======
        #region Class data members

        /// <summary>
        /// Returns the payee object from the clipboard text or null, if not available.
        /// Possible texts are IBAN, BIC, Name and Purpose texts.
        /// </summary>
        /// <returns>The payee object</returns>
        public static FinModel.Payee GetClipboardPayee()
        {
            String sText = App.Singleton.Clipboard.GetText();
            if (String.IsNullOrWhiteSpace(sText))
            {
                return null;
            }
            // Text over 30000 characters yields null before any scanning, so the DataMine calls in
            // _ExtractPaymtGrab only ever see input up to that length.
            if (sText.Length > 30000)
            {
                return null;
            }
            FinModel.PaymtGrab aPaymtGrab = _ExtractPaymtGrab(sText);
            if (aPaymtGrab == null)
            {
                return null;
            }
            // The grab is always turned into a payee of type PayeeTypes.Payee in the session's
            // current model, whatever else the text contains.
            FinModel.Payee aPayee = new FinModel.Payee(FinModel.ModelSession.Singleton.Model, aPaymtGrab, FinModel.PayeeTypes.Payee);

            return aPayee;
        }

        /// <summary>
        /// Extracts all available information from the text and sets
        /// it into a PaymtGrab object.
        /// </summary>
        /// <param name="sText">The text to analyze</param>
        /// <returns>The PaymtGrab object with the results</returns>
        private static FinModel.PaymtGrab _ExtractPaymtGrab(String sText)
        {
            if (String.IsNullOrEmpty(sText))
            {
                return null;
            }
            FinModel.PaymtGrab aPaymtGrab = new FinModel.PaymtGrab(FinModel.PaymtGrabSource.Clipboard);
            // Only the first IBAN found is kept; any further IBANs in the text are ignored.
            String[] aIBANs = DataMine.GrabIBANs(sText);
            if (aIBANs != null && aIBANs.Length > 0)
            {
                aPaymtGrab.IBAN = aIBANs[0];
            }
            // Without an IBAN the method returns null, so GetClipboardPayee returns null as well.
            if (String.IsNullOrEmpty(aPaymtGrab.IBAN))
            {
                // Doesn't make sense to continue since an IBAN is the absolute minimum for a payment
                return null;
            }
            // The largest amount wins, with decimal.MinValue as the "nothing found" marker. For
            // amounts 12.50, 99.00 and 3.20, fMaxAmount ends at 99.00. A null or empty array
            // leaves the marker in place, so Amount is never set.
            decimal[] aAmounts = DataMine.GetAmountsWith2DP(sText);
            decimal fMaxAmount = decimal.MinValue;
            foreach (decimal fAmount in aAmounts ?? new decimal[0])
            {
                if (fMaxAmount < fAmount)
                {
                    fMaxAmount = fAmount;
                }
            }
            if (fMaxAmount != decimal.MinValue)
            {
                aPaymtGrab.Amount = fMaxAmount;
            }
            // Only the first company name found becomes the payee name.
            String[] aCompanyNames = DataMine.GetCompanyNames(sText);
            if (aCompanyNames != null && aCompanyNames.Length > 0)
            {
                aPaymtGrab.Name = aCompanyNames[0];
            }

            // Assign purpose. Only when filled.
            String sPurpose = String.Empty;
            // The purpose is built in a fixed order: the client number as "Kd ...", then a
            // reference as "Rg ...", joined by one space. Client number 4711 with reference A-12
            // gives "Kd 4711 Rg A-12".
            String sClientNumber = DataMine.GrabClientNumber(sText);
            if (!String.IsNullOrEmpty(sClientNumber))
            {
                sPurpose += "Kd " + sClientNumber;
            }
            String[] aReferences = DataMine.GrabClientReferences(sText);
            if (aReferences != null && aReferences.Length > 0)
            {
                if (!String.IsNullOrEmpty(sPurpose))
                {
                    sPurpose += " ";
                }
                sPurpose += "Rg " + aReferences[0];
            }
            else
            {
                // The invoice number is consulted only when no client reference was found, so the
                // purpose never holds two "Rg" parts.
                String sInvoiceNumber = DataMine.GrabInvoiceNumber(sText);
                if (!String.IsNullOrEmpty(sInvoiceNumber))
                {
                    if (!String.IsNullOrEmpty(sPurpose))
                    {
                        sPurpose += " ";
                    }
                    sPurpose += "Rg " + sInvoiceNumber;
                }
            }
            // An empty purpose leaves PaymtPurpose unset rather than assigning empty text lines.
            if (!String.IsNullOrEmpty(sPurpose))
            {
                aPaymtGrab.PaymtPurpose = new SwiftTextLines(sPurpose);
            }
            return aPaymtGrab;
        }

        #endregion
        #region Events

        /// <summary>
        /// Each event is raised only through its protected On... method, which subclasses may
        /// override.
        /// </summary>
        public event EventHandler<PayeeEventArgs> PayeeSelected;
        public event EventHandler PayeesChanged;
        public event EventHandler PayeeTypesChanged;
        public event EventHandler NoPayeeAvatarChanged;

        #endregion
        #region Properties

        //========
        // Fields
        //========
        #region Fields

        private FinModel.Payees m_vPayees;
        private FinModel.PayeeTypes m_nPayeeTypes;
        private bool m_fNoPayeeAvatar;

        #endregion


        //======================
        // Public properties
        //======================
        #region Public properties

        public FinModel.Payees Payees
        {
            get { return m_vPayees; }
            set
            {
                // Assigning the value that is already stored raises no event. Setting
                // NoPayeeAvatar to true twice raises NoPayeeAvatarChanged once.
                if (value != m_vPayees)
                {
                    m_vPayees = value;
                    OnPayeesChanged(EventArgs.Empty);
                }
            }
        }

        public FinModel.PayeeTypes PayeeTypes
        {
            get { return m_nPayeeTypes; }
            set
            {
                if (value != m_nPayeeTypes)
                {
                    m_nPayeeTypes = value;
                    OnPayeeTypesChanged(EventArgs.Empty);
                }
            }
        }

        public bool NoPayeeAvatar
        {
            get { return m_fNoPayeeAvatar; }
            set
            {
                if (value != m_fNoPayeeAvatar)
                {
                    m_fNoPayeeAvatar = value;
                    OnNoPayeeAvatarChanged(EventArgs.Empty);
                }
            }
        }

        #endregion


        #endregion
        #region Constructors

        //==============
        // Constructors
        //==============
        #region PayeeComponent

        protected PayeeComponent(FormPanelImpl aParentFormPanel)
            : base(aParentFormPanel)
        {
        }

        #endregion

        #endregion
        #region Methods

        //================
        // Public methods
        //================
        #region Public methods

        public abstract void SelectPayee(FinModel.Payee aPayee);

        /// <summary>
        /// The null check covers the case with no subscribers, where raising the event does
        /// nothing.
        /// </summary>
        protected virtual void OnPayeeSelected(PayeeEventArgs e)
        {
            if (PayeeSelected != null)
            {
                PayeeSelected(this, e);
            }
        }

        protected virtual void OnPayeesChanged(EventArgs e)
        {
            if (PayeesChanged != null)
            {
                PayeesChanged(this, e);
            }
        }

        protected virtual void OnPayeeTypesChanged(EventArgs e)
        {
            if (PayeeTypesChanged != null)
            {
                PayeeTypesChanged(this, e);
            }
        }

        protected virtual void OnNoPayeeAvatarChanged(EventArgs e)
        {
            if (NoPayeeAvatarChanged != null)
            {
                NoPayeeAvatarChanged(this, e);
            }
        }

        #endregion

        #endregion
    }

    #endregion
}
