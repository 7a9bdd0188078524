using System;
using System.Collections.Generic;

namespace Galvira.FinTS
{
    /// <summary>
    /// Represents a UPD (Userspezifische Daten) account info instance.
    /// </summary>
    public class FinAcctInfo
    {
        public FinAcctInfo(FinSegment aHIUPD)
        {
            if (aHIUPD == null)
            {
                throw new ArgumentNullException();
            }

            // Only HIUPD versions 3 through 6 are accepted. The element positions below shift by
            // one per version step.
            if (aHIUPD.Type != "HIUPD" || aHIUPD.Version < 3 || aHIUPD.Version > 6)
            {
                throw new ArgumentOutOfRangeException();
            }

            m_aHIUPD = aHIUPD;
            m_nVersion = aHIUPD.Version;

            // GetAccount is called with a flag that is true from version 4 on.
            m_aAcct = m_aHIUPD.GetAccount(2, (m_nVersion >= 4));

            if (m_aAcct != null)
            {
                // These values are set before SetFromUPD, because after that call the setters
                // throw.
                m_aAcct.Currency = _GetAcctCcy();
                m_aAcct.HolderName = _GetAcctHolderName();
                m_aAcct.IBAN = _GetAcctIBAN();
                m_aAcct.SetFromUPD(this);
            }
        }


        /// <summary>
        /// Returns the <c>HIUPD</c> <see cref="FinSegment"/> instance passed to the constructor.
        /// </summary>
        public FinSegment HIUPD
        {
            get { return m_aHIUPD; }
        }


        /// <summary>
        /// Returns the account.
        /// </summary>
        public FinAcct Acct
        {
            get { return m_aAcct; }
        }


        /// <summary>
        /// Returns the account number (<c>IDENTIFIER</c>.<c>KIK.Kontonummer</c>).
        /// </summary>
        public string AcctNo
        {
            get { return (m_aAcct == null) ? null : m_aAcct.AcctNo; }
        }


        /// <summary>
        /// Returns the sub-account characteristic (<c>IDENTIFIER</c>.<c>KIK.Unterkontomerkmal/Bankspezifische Kontoerweiterung</c>).
        /// </summary>
        public string SubAcctCharacteristic
        {
            get { return (m_aAcct == null) ? null : m_aAcct.SubAcctCharacteristic; }
        }


        /// <summary>
        /// Returns the bank code (<c>IDENTIFIER</c>.<c>KIK.Kreditinstitutscode des Kontoinhabers</c>).
        /// </summary>
        public string BankCode
        {
            get { return (m_aAcct == null) ? null : m_aAcct.BankCode; }
        }


        /// <summary>
        /// Returns the country code (<c>IDENTIFIER</c>.<c>KIK.Ländercode des Kontoinhabers</c>).
        /// </summary>
        public string CountryCode
        {
            get { return (m_aAcct == null) ? null : m_aAcct.CountryCode; }
        }


        /// <summary>
        /// Returns the IBAN (<c>HIUPD</c>.<c>Kontoverbindung</c>.<c>IBAN</c>).
        /// </summary>
        public string IBAN
        {
            get { return (m_aAcct == null) ? null : m_aAcct.IBAN; }
        }


        /// <summary>
        /// Returns the BIC (<c>IDENTIFIER</c>.<c>BIC</c>).
        /// </summary>
        public string BIC
        {
            get { return (m_aAcct == null) ? null : m_aAcct.BIC; }
        }


        /// <summary>
        /// Gets a value indicating whether this is a SEPA account.
        /// </summary>
        public bool SepaAcct
        {
            get { return (m_aAcct == null) ? false : m_aAcct.SepaAcct; }
        }


        /// <summary>
        /// Returns the <c>HIUPD</c> <c>Kundenreferenz-ID</c> element, or <c>null</c> if it is <c>null</c>, empty, or "0".
        /// </summary>
        public string CustID
        {
            get
            {
                string sCustID = null;

                if (m_nVersion >= 6)
                {
                    sCustID = m_aHIUPD.GetStringElement(4, 1);
                }
                else
                {
                    sCustID = m_aHIUPD.GetStringElement(3, 1);
                }

                // A customer ID of "0" is treated as absent, the same as a null or empty value.
                if (string.IsNullOrEmpty(sCustID) || sCustID == "0")
                {
                    return null;
                }

                return sCustID;
            }
        }


        /// <summary>
        /// Returns the <c>HIUPD</c>, <c>HIUPA</c> Diskretionäre Daten (discretionary data).
        /// <para><c>HIUPD</c>.<c>Diskretionäre Daten (Anlage_Memofeld)</c>.[optional]</para>
        /// </summary>
        public string DiscretionaryData
        {
            get
            {
                if (m_nVersion < 6)
                {
                    return null;
                }

                // Element 1010 is read only for version 6. Older versions have no discretionary
                // data.
                return m_aHIUPD.GetStringElement(1010, 1);
            }
        }


        /// <summary>
        /// Returns the account type as defined by the standard code list (HBCI spec appendix F.2.1 #3208).
        /// </summary>
        public int AcctType
        {
            get
            {
                int nAcctType = 0;

                if (m_nVersion >= 6)
                {
                    nAcctType = m_aHIUPD.GetIntegerElement(5, 1);
                }
                else if (m_nVersion == 5)
                {
                    nAcctType = m_aHIUPD.GetIntegerElement(4, 1);
                }

                // A type of 0, or any type of 90 and above, falls back to a guess made from the
                // account data.
                if (nAcctType == 0 || nAcctType >= 90)
                {
                    nAcctType = _GuessAcctType();
                }

                return nAcctType;
            }
        }


        /// <summary>
        /// Returns the account type class, which is the <see cref="AcctType"/> divided by 10.
        /// </summary>
        public FinAcctTypeClass AcctTypeClass
        {
            // For example, AcctType 58 gives class 5, and a guessed type of 1 gives class 0.
            get { return (FinAcctTypeClass)(this.AcctType / 10); }
        }


        /// <summary>
        /// Returns the account currency.
        /// </summary>
        public string AcctCcy
        {
            get { return (m_aAcct == null) ? null : m_aAcct.Currency; }
        }


        /// <summary>
        /// Returns the account holder name.
        /// </summary>
        public string AcctHolderName
        {
            get { return (m_aAcct == null) ? null : m_aAcct.HolderName; }
        }


        /// <summary>
        /// Returns the <c>HIUPD</c> <c>Kontoinhaber</c> (account holder) name 1 element.
        /// </summary>
        public string AcctHolderName1
        {
            get
            {
                if (m_nVersion >= 6)
                {
                    return m_aHIUPD.GetStringElement(7, 1);
                }
                else if (m_nVersion == 5)
                {
                    return m_aHIUPD.GetStringElement(6, 1);
                }
                else
                {
                    return m_aHIUPD.GetStringElement(5, 1);
                }
            }
        }


        /// <summary>
        /// Returns the UPD 'Kontoinhaber' (account holder) name 2 element.
        /// </summary>
        public string AcctHolderName2
        {
            get
            {
                if (m_nVersion >= 6)
                {
                    return m_aHIUPD.GetStringElement(8, 1);
                }
                else if (m_nVersion == 5)
                {
                    return m_aHIUPD.GetStringElement(7, 1);
                }
                else
                {
                    return m_aHIUPD.GetStringElement(6, 1);
                }
            }
        }


        /// <summary>
        /// Returns the <c>HIUPD</c> <c>Kontobezeichnung</c> (account name) element.
        /// </summary>
        public string AcctName
        {
            get
            {
                if (m_nVersion >= 6)
                {
                    return m_aHIUPD.GetStringElement(9, 1);
                }
                else if (m_nVersion == 5)
                {
                    return m_aHIUPD.GetStringElement(8, 1);
                }
                else
                {
                    return m_aHIUPD.GetStringElement(7, 1);
                }
            }
        }


        /// <summary>
        /// Returns an array of <c>Geschäftsvorfall</c> (business transaction) types allowed for the account.
        /// </summary>
        public string[] AllowedSegmentTypes
        {
            get
            {
                List<string> aTypes = new List<string>();

                int nDEG = _GetFirstBusinessTransAllowedDEG();
                // The loop reads consecutive elements until the first null one, so a gap ends the
                // list early.
                for(;;)
                {
                    string sType = m_aHIUPD.GetStringElement(nDEG, 1);
                    if (sType == null)
                    {
                        break;
                    }

                    aTypes.Add(sType);
                    nDEG += 1;
                }

                return aTypes.ToArray();
            }
        }


        /// <summary>
        /// Returns a value indicating whether the <c>Geschäftsvorfall</c> (business transaction) with the specified type name is allowed for the account.
        /// </summary>
        /// <param name="sSegmentType"><c>Geschäftsvorfall</c> segment's type name.</param>
        /// <returns></returns>
        public bool IsAllowed(string sSegmentType)
        {
            if (sSegmentType == null)
            {
                throw new ArgumentNullException();
            }

            int nDEG = _GetFirstBusinessTransAllowedDEG();
            string sType = m_aHIUPD.GetStringElement(nDEG, 1);
            // An empty list of allowed transactions means nothing is restricted, so every type is
            // allowed.
            if (sType == null)
            {
                return true;
            }

            for (; ; )
            {
                // This reads the first element a second time, but the result is unaffected.
                sType = m_aHIUPD.GetStringElement(nDEG, 1);
                if (sType == null)
                {
                    break;
                }

                if (sType == sSegmentType)
                {
                    return true;
                }

                nDEG += 1;
            }

            return false;
        }


        /// <summary>
        /// Returns a value indicating whether any <c>Geschäftsvorfall</c> (business transactions) are allowed for the account.
        /// </summary>
        internal bool IsAnyAllowed()
        {
            int nDEG = _GetFirstBusinessTransAllowedDEG();
            string sType = m_aHIUPD.GetStringElement(nDEG, 1);

            return sType != null;
        }


        //----------+----------+----------+----------+----------+----------+----------+----------+----------+----------+

        #region Implementation


        private int _GetFirstBusinessTransAllowedDEG()
        {
            int nDEG;

            if (m_nVersion >= 6)
            {
                nDEG = 11;
            }
            else if (m_nVersion == 5)
            {
                nDEG = 10;
            }
            else
            {
                nDEG = 9;
            }

            return nDEG;
        }


        private string _GetAcctCcy()
        {
            if (m_nVersion >= 6)
            {
                return m_aHIUPD.GetStringElement(6, 1);
            }
            else if (m_nVersion == 5)
            {
                return m_aHIUPD.GetStringElement(5, 1);
            }
            else
            {
                return m_aHIUPD.GetStringElement(4, 1);
            }
        }


        private string _GetAcctIBAN()
        {
            string sIBAN = null;
            
            if (m_nVersion >= 6)
            {
                sIBAN = m_aHIUPD.GetStringElement(3, 1);
            }

            return sIBAN;
        }


        private string _GetAcctHolderName()
        {
            string sHolderName1 = this.AcctHolderName1;
            string sHolderName2 = this.AcctHolderName2;

            // The two names are joined with no separator. For example, "Anna " and "Muster" give
            // "Anna Muster", but only if the bank sends the space.
            return (sHolderName2 == null) ? sHolderName1 : sHolderName1 + sHolderName2;
        }


        private int _GuessAcctType()
        {
            if (m_aAcct == null)
            {
                return 0;   // unknown
            }

            string sSubAcctCharacteristic = m_aAcct.SubAcctCharacteristic;

            // An account with no currency is classed as a depot before its sub-account
            // characteristic is checked.
            if (this.AcctCcy == null)
            {
                // No account currency; 30=Depot
                return 30;
            }

            // The case labels must match exactly, including case.
            switch (sSubAcctCharacteristic)
            {
                case "EUR100":
                case "Girokonto":
                case "Tagesgeldkonto":
                case "Tagesgeld PLUS":
                    // Kontokorrentkonto; 1=CheckingAccount
                    return 1;

                case "EUR200":
                    // Sparkonto; 10
                    return 10;

                case "EUR310":
                case "Anlagekonten":
                    // Festgeldkonto; 20
                    return 20;

                case "EUR350":
                case "EUR355":
                    // Kreditkonto; Kreditkonten; 40=LoanAccount
                    return 40;

                case "EUR400":
                case "Depot":
                    // Depotkonto; Depotkonten; 30=DepositAccount
                    return 30;

                case "EUR7XX":
                case "Visa-Karte":
                    // Kreditkartenkonto; Kreditkartenkonten; 50=CreditCardAcct
                    return 50;
            }

            if (String.Compare(this.AcctName, "depot", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return 30;
            }
            if (String.Compare(this.AcctName, "KREDITKARTENKONTO", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return 50;
            }

            // The transaction-based guesses apply only to accounts where HKKAZ is not allowed. An
            // empty allowed list counts as allowing HKKAZ, so these guesses are skipped.
            if (!this.IsAllowed("HKKAZ"))
            {
                if (this.IsAllowed("HKWPD"))
                {
                    // Depotkontoinformation anfordern; 30=DepositAccount
                    return 30;
                }
                if (this.IsAllowed("DKFDA"))
                {
                    // Firmendaten-Stammdaten abrufen
                    return 60;
                }
                if (this.IsAllowed("HKFGB"))
                {
                    // Geldmarktkonto
                    return 20;
                }
                if (this.IsAllowed("DKKKU"))
                {
                    // Prepaid Account; Kreditkartenkonten; 50=CreditCardAcct
                    return 50;
                }
                if (this.IsAllowed("DKBUM"))
                {
                    // Baufinanzierung; 70
                    return 70;
                }
                if (this.IsAllowed("DKVVU"))
                {
                    // Versicherungsdaten abrufen; 80
                    return 80;
                }
            }
            
            // AcctNo is not null-checked here, so a HIUPD without an account number throws. An
            // all-digit number of 11 to 19 digits, such as a 16-digit card number, is classed as a
            // credit card account.
            if (m_aAcct.AcctNo.Length > 10 && m_aAcct.AcctNo.Length <= 19  // long to accommodate IBAN and pretend account number 
                && FinUtil.IsDigits(m_aAcct.AcctNo))
            {
                // A credit card account number is usually an 16-digit integer.
                return 50;  
            }

            // Kontokorrentkonto; Kontokorrentkonten; 1=CheckingAccount
            return 1;
        }


        private readonly FinSegment m_aHIUPD;   // UPD
        private readonly int m_nVersion;
        private readonly FinAcct m_aAcct;

        #endregion  // Implementation
    }
}
