using System;
using System.Diagnostics;
using System.Xml;

namespace Galvira.FinTS
{
    /// <summary>
    /// Represents a FinTS bank account.
    /// </summary>
    public class FinAcct : FinPersist
    {
        /// <summary>
        /// Initializes a new <see cref="FinAcct"/> instance.
        /// </summary>
        public FinAcct() : base("Acct")
        {
            // The parameterless constructor presets Germany and EUR, but Clear and ReadXml can set
            // both back to null.
            m_sCountryCode = "280";  // Germany
            m_sCurrency = "EUR";
        }


        /// <summary>
        /// Initializes a new <see cref="FinAcct"/> instance with the specified account number and bank code.
        /// </summary>
        /// <param name="sAcctNo">Account number</param>
        /// <param name="sBankCode">Bank code (e.g., BLZ, SWIFT-ID)</param>
        public FinAcct(string sAcctNo, string sBankCode) : this(sAcctNo, "280", sBankCode)  // Germany
        {
        }


        /// <summary>
        /// Initializes a new <see cref="FinAcct"/> instance with the specified account number and bank code.
        /// </summary>
        /// <param name="sAcctNo">Account number</param>
        /// <param name="sCountryCode">Country code (e.g., "280" for Germany)</param>
        /// <param name="sBankCode">Bank code (e.g., BLZ, SWIFT-ID)</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="sAcctNo"/> is longer than 34 characters.
        /// <para>-or-</para>
        /// <para><paramref name="sCountryCode"/> is not exactly 3 digits.</para>
        /// <para>-or-</para>
        /// <para><paramref name="sBankCode"/> is longer than 30 characters.</para>
        /// </exception>
        public FinAcct(string sAcctNo, string sCountryCode, string sBankCode) : base("Acct")
        {
            // The assignments go through the property setters, so length and digit checks run here
            // and an out-of-range argument throws before the object is complete.
            this.AcctNo = sAcctNo;
            this.CountryCode = sCountryCode;
            this.BankCode = sBankCode;
            // The currency is set on the field, not through the setter, so this three-argument
            // constructor does not preset a country the way the parameterless one does.
            m_sCurrency = "EUR";
        }


        /// <summary>
        /// Clears all properties.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// This method is called on an instance obtained from 
        /// <see cref="FinUserDialog.SessionBank"/>.
        /// </exception>
        public void Clear()
        {
            // An instance bound to UPD stays read-only. Clone gives an editable copy.
            if (m_aFromUPD != null)
            {
                throw new InvalidOperationException();
            }

            // Every field is reset, including the Germany and EUR defaults from the constructor,
            // so after Clear CountryCode and Currency are null.
            m_fSepaAugmented = false;
            m_fSepaAcct = false;
            m_sAcctNo = null;
            m_sSubAcctCharacteristic = null;
            m_sCountryCode = null;
            m_sBankCode = null;
            m_sCurrency = null;
            m_sIBAN = null;
            m_sBIC = null;
            m_sHolderName = null;
        }


        /// <summary>
        /// Creates a copy of this instance that is not bound to UPD.
        /// </summary>
        /// <returns></returns>
        public FinAcct Clone()
        {
            // MemberwiseClone copies the field values, so the clone shares the string references,
            // which are immutable, and the clone's UPD link is then cut.
            FinAcct aClone = (FinAcct)this.MemberwiseClone();
            // Clearing the link is what makes the clone's setters usable. Without it, every setter
            // on the copy would throw.
            aClone.m_aFromUPD = null;

            return aClone;
        }


        /// <summary>
        /// Gets <see cref="FinAcctInfo"/> from UPD if this instance was obtained from <see cref="FinUserDialog.SessionBank"/>. Returns <c>null</c> when this instance was created in the ordinary way.
        /// </summary>
        public FinAcctInfo FromUPD
        {
            get { return m_aFromUPD; }
        }


        /// <summary>
        /// Gets a value indicating whether this instance was augmented with SEPA information.
        /// </summary>
        [DebuggerHidden]
        public bool SepaAugmented
        {
            get { return m_fSepaAugmented; }
        }


        /// <summary>
        /// Gets or sets a value indicating whether SEPA orders are to be used for this account.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// This method is called on an instance obtained from <see cref="FinUserDialog.SessionBank"/>.
        /// </exception>
        [DebuggerHidden]
        public bool SepaAcct
        {
            get { return m_fSepaAcct; }
            set
            {
                // Every setter repeats this guard, so any new settable property needs it too or a
                // UPD-bound account could be changed.
                if (m_aFromUPD != null)
                {
                    throw new InvalidOperationException();
                }

                m_fSepaAcct = value;
            }
        }


        /// <summary>
        /// Gets or sets the account number.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// This method is called on an instance obtained from 
        /// <see cref="FinUserDialog.SessionBank"/>.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Is longer than 34 characters.
        /// </exception>
        /// <remarks>
        /// Use <see cref="FinTAN.CanonicalizeAlphanumeric"/> to convert the value to all uppercase.
        /// </remarks>
        [DebuggerHidden]
        public string AcctNo
        {
            get { return m_sAcctNo; }
            set
            {
                if (m_aFromUPD != null)
                {
                    throw new InvalidOperationException();
                }

                // Null is allowed and skips the length check. Only a non-null value over 34
                // characters is rejected.
                if (value != null && value.Length > 34)
                {
                    throw new ArgumentOutOfRangeException();
                }

                m_sAcctNo = value;
            }
        }


        /// <summary>
        /// Gets or sets the sub-account characteristic.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// This method is called on an instance obtained from 
        /// <see cref="FinUserDialog.SessionBank"/>.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Is longer than 30 characters.
        /// </exception>
        /// <remarks>
        /// Use <see cref="FinTAN.CanonicalizeAlphanumeric"/> to convert the value to all uppercase.
        /// </remarks>
        [DebuggerHidden]
        public string SubAcctCharacteristic
        {
            get { return m_sSubAcctCharacteristic; }
            set
            {
                if (m_aFromUPD != null)
                {
                    throw new InvalidOperationException();
                }

                // The limit here is 30 characters, not the 34 used for AcctNo.
                if (value != null && value.Length > 30)
                {
                    throw new ArgumentOutOfRangeException();
                }

                m_sSubAcctCharacteristic = value;
            }
        }


        /// <summary>
        /// Gets or sets the country code.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// This method is called on an instance obtained from 
        /// <see cref="FinUserDialog.SessionBank"/>.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Is not exactly 3 digits.
        /// </exception>
        [DebuggerHidden]
        public string CountryCode
        {
            get { return m_sCountryCode; }
            set
            {
                if (m_aFromUPD != null)
                {
                    throw new InvalidOperationException();
                }

                if (value != null)
                {
                    // A non-null country code must be exactly three digits. For example, "280"
                    // passes, while "28" or "DE1" throw.
                    if (value.Length != 3 || !FinUtil.IsDigits(value))
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                }

                m_sCountryCode = value;
            }
        }


        /// <summary>
        /// Gets or sets the bank code (e.g., BLZ, SWIFT-ID).
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// This method is called on an instance obtained from 
        /// <see cref="FinUserDialog.SessionBank"/>.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Is longer than 30 characters.
        /// </exception>
        /// <remarks>
        /// Use <see cref="FinTAN.CanonicalizeAlphanumeric"/> to convert the value to all uppercase.
        /// </remarks>
        [DebuggerHidden]
        public string BankCode
        {
            get { return m_sBankCode; }
            set
            {
                if (m_aFromUPD != null)
                {
                    throw new InvalidOperationException();
                }

                if (value != null && value.Length > 30)
                {
                    throw new ArgumentOutOfRangeException();
                }

                m_sBankCode = value;
            }
        }


        /// <summary>
        /// Gets or sets the account currency.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// This method is called on an instance obtained from 
        /// <see cref="FinUserDialog.SessionBank"/>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Length is not exactly 3
        /// <para>-or-</para>
        /// <para>the value is not all uppercase</para>
        /// </exception>
        /// <remarks>
        /// Use <see cref="FinTAN.CanonicalizeAlphanumeric"/> to convert the value to all uppercase.
        /// </remarks>
        [DebuggerHidden]
        public string Currency
        {
            get { return m_sCurrency; }
            set
            {
                if (m_aFromUPD != null)
                {
                    throw new InvalidOperationException();
                }

                if (value != null)
                {
                    // A currency must be three characters of uppercase letters or digits. For
                    // example, "EUR" passes and "eur" throws, so lowercase input has to be
                    // uppercased by the caller first.
                    if (value.Length != 3 || !FinUtil.IsUpperOrDigits(value))
                    {
                        // This throws ArgumentException, not ArgumentOutOfRangeException like the
                        // other setters, so callers catching the narrower type will miss it.
                        throw new ArgumentException();
                    }
                }

                m_sCurrency = value;
            }
        }


        /// <summary>
        /// Gets or sets the IBAN.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// This method is called on an instance obtained from 
        /// <see cref="FinUserDialog.SessionBank"/>.
        /// </exception>
        [DebuggerHidden]
        public string IBAN
        {
            get { return m_sIBAN; }
            set
            {
                if (m_aFromUPD != null)
                {
                    throw new InvalidOperationException();
                }

                m_sIBAN = value;
            }
        }


        /// <summary>
        /// Gets or sets the BIC.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// This method is called on an instance obtained from 
        /// <see cref="FinUserDialog.SessionBank"/>.
        /// </exception>
        [DebuggerHidden]
        public string BIC
        {
            get { return m_sBIC; }
            set
            {
                if (m_aFromUPD != null)
                {
                    throw new InvalidOperationException();
                }

                m_sBIC = value;
            }
        }


        /// <summary>
        /// Gets or sets the account holder name.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// This method is called on an instance obtained from 
        /// <see cref="FinUserDialog.SessionBank"/>.
        /// </exception>
        [DebuggerHidden]
        public string HolderName
        {
            get { return m_sHolderName; }
            set
            {
                if (m_aFromUPD != null)
                {
                    throw new InvalidOperationException();
                }

                m_sHolderName = value;
            }
        }


        /// <summary>
        /// Serializes the current object to the specified <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="aXmlWriter"><see cref="XmlWriter"/> to serialize to.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="aXmlWriter"/> is null.
        /// </exception>
        public override void WriteXml(XmlWriter aXmlWriter)
        {
            if (aXmlWriter == null)
            {
                throw new ArgumentNullException();
            }

            // The element order here must match the order in ReadXml, because ReadXml reads the
            // elements in sequence.
            WriteXmlElement(aXmlWriter, "IBAN", m_sIBAN);
            WriteXmlElement(aXmlWriter, "BIC", m_sBIC);
            WriteXmlElement(aXmlWriter, "AcctNo", m_sAcctNo);
            WriteXmlElement(aXmlWriter, "SubAcctCharacteristic", m_sSubAcctCharacteristic);

            // The BankID wrapper is written only when at least one of its children has a value.
            // ReadXml treats the wrapper as optional.
            if (m_sCountryCode != null || m_sBankCode != null)
            {
                aXmlWriter.WriteStartElement("BankID");
                {
                    WriteXmlElement(aXmlWriter, "CountryCode", m_sCountryCode);
                    WriteXmlElement(aXmlWriter, "BankCode", m_sBankCode);
                }
                aXmlWriter.WriteEndElement();
            }
        }


        /// <summary>
        /// Deserializes an object of this type from the specified <see cref="XmlReader"/>.
        /// </summary>
        /// <param name="aXmlReader"><see cref="XmlReader"/> to deserialize from.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="aXmlReader"/> is null.
        /// </exception>
        public override void ReadXml(XmlReader aXmlReader)
        {
            if (aXmlReader == null)
            {
                throw new ArgumentNullException();
            }

            // Clear throws on a UPD-bound instance, so only unbound accounts can be deserialized.
            // It also leaves Currency, HolderName and SepaAcct null or false, since they are never
            // written.
            this.Clear();

            // The setters validate the values as they are read, so XML holding an over-long
            // account number or a non-digit country code throws here.
            this.IBAN = ReadXmlElement(aXmlReader, "IBAN");
            this.BIC = ReadXmlElement(aXmlReader, "BIC");
            this.AcctNo = ReadXmlElement(aXmlReader, "AcctNo");
            this.SubAcctCharacteristic = ReadXmlElement(aXmlReader, "SubAcctCharacteristic");

            if (aXmlReader.IsStartElement("BankID"))
            {
                aXmlReader.ReadStartElement();
                {
                    this.CountryCode = ReadXmlElement(aXmlReader, "CountryCode");
                    this.BankCode = ReadXmlElement(aXmlReader, "BankCode");
                }
                aXmlReader.ReadEndElement();
            }
        }


        /// <summary>
        /// Sets <see cref="FromUPD"/> to <paramref name="aFromUPD"/>.
        /// </summary>
        /// <param name="aFromUPD"></param>
        internal void SetFromUPD(FinAcctInfo aFromUPD)
        {
            // Once this is set, every public setter and Clear throw InvalidOperationException.
            m_aFromUPD = aFromUPD;
        }


        /// <summary>
        /// Augments this instance with SEPA information.
        /// </summary>
        /// <param name="aSepaAcct"></param>
        internal void AugmentSepaInfo(FinAcct aSepaAcct)
        {
            // This writes the fields directly and skips the setters, so it works even on a
            // UPD-bound instance.
            m_fSepaAugmented = true;
            m_fSepaAcct = aSepaAcct.m_fSepaAcct;
            m_sIBAN = aSepaAcct.m_sIBAN;
            m_sBIC = aSepaAcct.m_sBIC;
        }

        //----------+----------+----------+----------+----------+----------+----------+----------+----------+----------+

        #region Private Members


        private FinAcctInfo m_aFromUPD;     // UPD info obtained in SessionBank
        private bool m_fSepaAugmented;      // Meaning HISPA-based info has been added.

        private bool m_fSepaAcct;
        private string m_sAcctNo;
        private string m_sSubAcctCharacteristic;
        private string m_sCountryCode;
        private string m_sBankCode;
        private string m_sCurrency;
        private string m_sIBAN;
        private string m_sBIC;
        private string m_sHolderName;

        #endregion  // Private Members
    }
}
