/*
 * Models one wallet account: its bank identity, balances, settings and its collections (statement,
 * payments, approvals, standing orders, files, portfolio, assets, alarms), plus the enums of
 * statement entries, filters, currencies and account flags. Persistence is a fixed sequence of
 * fields: the binary constructor reads exactly what WriteBin writes, and Clone round-trips through
 * both to get a copy with a new OID. The setters normalise the value and, on a real change, call
 * _Changed, which marks the object dirty and raises PropertyChanged and Changed. The collections
 * are created on first use, and only for account types whose bits allow them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
    /////////////////////////////////////////////////////////////////////////
    // FinModel.AcctStmtEntrySplit

    public enum AcctStmtEntrySplit
    {
        /// <summary>
        /// None, SplitMaster and SplitSlave take 0, 1 and 2. The drawing names alias them, while
        /// SplitJoint, SplitTop and SplitDown take the separate bits 4, 8 and 16.
        /// </summary>
        None = 0,
        SplitMaster, SplitSlave,
        // The statement view's names; SplitTop and SplitDown mark the first and last part of a
        // split as drawn, SplitJoint a kind of part this model does not make.
        Single = None, Master = SplitMaster, SplitEntry = SplitSlave, SplitJoint = 4, SplitTop = 8, SplitDown = 16
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.AcctStmtEntryStatus

    public enum AcctStmtEntryStatus
    {
        Booked = 0,             // must be 0
        Pending, Information,
        NEW = Pending           // the outlook's name: booked by the bank later
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.AcctStmtEntryTranCode

    public enum AcctStmtEntryTranCode
    {
        Other = 0,              // must be 0
        Remittance, Debit, WithdrawDeposit, Check, StandingOrder,
        Reversal, Charges, CashManagement,
        /// <summary>
        /// _Count comes last, so its value (9) is the number of transaction codes and can size a
        /// per-code table.
        /// </summary>
        _Count
    }



    /////////////////////////////////////////////////////////////////////////
    // FinModel.AcctStmtEntryFlag

    public enum AcctStmtEntryFlag
    {
        /// <summary>
        /// _Undefined (-1) lies outside the range 0 to _Count, so it can mean that no flag has been
        /// chosen yet.
        /// </summary>
        _Undefined = -1,
        None = 0,               // must be 0
        OK, Red, Blue, Yellow, Green, Gray, Purple,
        /// <summary>
        /// _Count is 8, one past Purple. Checked is declared after it with the value of OK, so it
        /// adds no value and leaves _Count unchanged.
        /// </summary>
        _Count,
        Checked = OK                // the lists' name of the check mark
    };


    /////////////////////////////////////////////////////////////////////////
    // FinModel.AcctStmtFilterAmount

    [Flags]
    public enum AcctStmtFilterAmount
    {
        /// <summary>
        /// IgnoreAmount is 0, the absence of both direction bits, so it is tested by equality and
        /// never by a bit test.
        /// </summary>
        IgnoreAmount = 0,
        None = IgnoreAmount,
        /// <summary>
        /// IncludeBoth is IncludeCredit | IncludeDebit (0x1 | 0x2 = 0x3).
        /// </summary>
        IncludeCredit = 0x0001, IncludeDebit = 0x0002, IncludeBoth = 0x0003,
        /// <summary>
        /// The filter form's names: every amount, or those between the minimum and maximum.
        /// </summary>
        All = IgnoreAmount, Custom = IncludeBoth
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.AcctCurrencyTypes

    [Flags]
    public enum AcctCurrencyTypes
    {
        Active = 0x0001, Historic = 0x0002, PreciousMetal = 0x0004,
        Virtual = 0x0008,
        /// <summary>
        /// All (0xFFFF) covers the four defined bits and every other bit of the low sixteen.
        /// </summary>
        All = 0xFFFF,
        /// <summary>
        /// The forms' names: every currency, the currencies payments are made in.
        /// </summary>
        AllMask = All, Payment = Active
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.AcctFlags

    [Flags]
    public enum AcctFlags
    {
        None                        = 0x00000000,
        Hide                        = 0x00000001,
        ExcludeFromTotals           = 0x00000002,
        StatementAfterOrder         = 0x00000004,
        NaggingContact              = 0x00000010,
        NaggingOrderContact         = 0x00000020,
        ExcludeFromGeneralSendRecv  = 0x00000040,
        ExcludeFromCategoryTotals   = 0x00000080,
        /// <summary>
        /// The statement schedule is a value inside this three-bit mask, not a bit of its own.
        /// Always is 0, so HasFlag(StatementScheduleAlways) is always false and the masked value
        /// must be compared instead: flags &amp; mask == 0x200 means monthly.
        /// </summary>
        StatementScheduleMask       = 0x00000700,
        StatementScheduleAlways     = 0x00000000,
        StatementScheduleWeekly     = 0x00000100,
        StatementScheduleMonthly    = 0x00000200,
        ShowSummaryItems            = 0x00000800,
        IsReplenishAcct             = 0x00001000,   // fetched in the background (Replenish)
        /// <summary>
        /// Downloaded files are not acknowledged to the bank.
        /// </summary>
        SendRecvFilesNoAck          = 0x00002000,
        /// <summary>
        /// The holder's name is the account's default description.
        /// </summary>
        NameWithAcctDescr           = 0x00004000,
        _QuatetecAlertActive        = 0x01000000,

        // The names the account settings use.
        HideAcct                    = Hide,
        /// <summary>
        /// These names share their values with the flags above, so setting Hidden sets the very bit
        /// that IsGhost reads.
        /// </summary>
        Hidden                      = Hide,
        ExcludeBal                  = ExcludeFromTotals,
        IncludeContent              = ShowSummaryItems,
        NoSync                      = ExcludeFromGeneralSendRecv,
        NoSepaDirectDebitOrb        = NaggingContact,
        NoOrderContactOrb           = NaggingOrderContact,
        /// <summary>
        /// The SendRecvFiles names alias the statement schedule mask and values, so both sets of
        /// names read and write the same bits.
        /// </summary>
        SendRecvFilesMask           = StatementScheduleMask,
        SendRecvFilesAlways         = StatementScheduleAlways,
        SendRecvFilesWeekly         = StatementScheduleWeekly,
        SendRecvFilesMonthly        = StatementScheduleMonthly
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.Acct

    /// <summary>
    /// An account of the wallet: its identity at the bank, its balances and settings, and the
    /// collections that belong to it (statement, payments, standing orders, files, portfolio,
    /// assets). The collections are read from the wallet when first used; which of them an
    /// account has depends on its type.
    /// </summary>
    public class Acct : AcctChoice, INotifyPropertyChanged
    {
        // Persistent state
        private AcctTypes m_nAcctType;
        /// <summary>
        /// Changed at run time through the Flags setter, which HideAcct and ExcludeFromTotals also
        /// use, so each such change is reported.
        /// </summary>
        private AcctFlags m_nFlags;
        private string m_sAcctName;
        private string m_sAcctNo;
        private string m_sBankCode;
        private string m_sCountryCode;
        private string m_sCurrency;
        private string m_sIBAN;
        private string m_sBIC;
        private string m_sHbciAcctSubID;
        private string m_sHbciCustID;
        private string m_sAcctHolderName;
        private string m_sAcctHolderAddress;
        private string m_sAcctOriginatorName;
        private string m_sAcctDescription;
        private string m_sContactName;
        private string m_sOrderContactName;
        private string m_sCreditorID;
        private string m_sRefAcctIBAN;
        /// <summary>
        /// A null statement balance date means there is no statement balance; BalanceValue and
        /// BalanceDate then use the online pair.
        /// </summary>
        private decimal m_dStmtBalanceValue;
        private SwiftDate m_tStmtBalanceDate;
        private decimal m_dOnlineBalanceValue;
        private SwiftDate m_tOnlineBalanceDate;
        private decimal m_dLineOfCreditAmount;
        private SwiftDate m_tLastStmtDownloadDate;
        private SwiftDate m_tOpeningDate;
        /// <summary>
        /// Days to keep statement entries; PurgeDate turns it into a date.
        /// </summary>
        private int m_nStoragePeriod;
        /// <summary>
        /// Starts as the flags the account type supports.
        /// </summary>
        private OnlineSendReceiveFlags m_nSendRecvFlags;
        private DateTime m_tSendRecvDateTime;
        private DateTime m_tLastDownloadDate;
        private string m_sLastDownloadToken;
        /// <summary>
        /// Model.INVALIDOID means no group; Group then returns null without a lookup.
        /// </summary>
        private int m_nGroupOID;
        private bool m_fNotifyBalanceEnabled;
        private decimal m_dNotifyMinBalance;
        private decimal m_dNotifyMaxBalance;
        private bool m_fNotifyDebitCreditEnabled;
        private decimal m_dNotifyMinDebit;
        private decimal m_dNotifyMinCredit;
        private bool m_fNotifySpendingLimitEnabled;
        private decimal m_dNotifySpendingLimit;

        // Collections, read on first use
        private AcctStmt m_aStmt;
        /// <summary>
        /// Each one stays null until its getter creates it for a matching account type.
        /// </summary>
        private AcctPaymts m_aPaymts;
        private AcctPayChecks m_aPayChecks;
        private AcctStos m_aStos;
        private AcctFiles m_aFiles;
        private AcctPortf m_aPortf;
        private AcctAssets m_aAssets;
        private AcctAlarms m_aAlarms;

        // Default storage period in days: 0 keeps every statement entry.
        public const int DEFAULTSTORAGEPERIOD = 0;

        /// <summary>
        /// Raised by _Changed for this account's own fields and by OnContentChanged for changes
        /// inside its collections.
        /// </summary>
        public event EventHandler Changed;
        public event PropertyChangedEventHandler PropertyChanged;

        #region Construction and persistence

        /// <summary>
        /// A new account of the given type, in EUR, not yet in the model's accounts.
        /// </summary>
        public Acct(Model aModel, AcctTypes nAcctType) : base(aModel)
        {
            // A new account starts in EUR with no name, no balances and no flags.
            m_nAcctType = nAcctType;
            m_sCurrency = "EUR";
            // Only types in the Country group (Bank, CreditCard, Portfolio, Asset) get DE. A Cash
            // account (0x02) gives 0x02 & 0x1D = 0 and keeps a null country.
            m_sCountryCode = ((nAcctType & AcctTypes.Country) != 0) ? "DE" : null;
            // Null dates mean no balance yet, so HaveStmtBalance is false and BalanceDate stays
            // null.
            m_tStmtBalanceDate = SwiftDate.NullDate;
            m_tOnlineBalanceDate = SwiftDate.NullDate;
            m_tLastStmtDownloadDate = SwiftDate.NullDate;
            m_tOpeningDate = SwiftDate.NullDate;
            m_nStoragePeriod = DEFAULTSTORAGEPERIOD;
            // The send/receive flags start as those the account type supports.
            m_nSendRecvFlags = FinModel.AcctType.GetSupportedAcctSendRecvFlags(nAcctType);
            m_tSendRecvDateTime = DateTime.MinValue;
            m_tLastDownloadDate = DateTime.MinValue;
            // No group until GroupOID is set.
            m_nGroupOID = Model.INVALIDOID;
        }

        /// <summary>
        /// Fields are read in the order WriteBin writes them.
        /// </summary>
        internal Acct(Model aModel, PersistBinData aBinData) : base(aModel, aBinData)
        {
            // Every field is read in WriteBin's order and with its type. A field added to one
            // method must be added at the same position in the other, or every later field is read
            // from the wrong bytes.
            m_nAcctType = (AcctTypes)aBinData.ReadInt32();
            m_nFlags = (AcctFlags)aBinData.ReadInt32();
            m_sAcctName = aBinData.ReadString();
            m_sAcctNo = aBinData.ReadString();
            m_sBankCode = aBinData.ReadString();
            // Country and currency are fixed-width codes of 2 and 3 characters, matching WriteCode
            // in WriteBin.
            m_sCountryCode = aBinData.ReadCode(2);
            m_sCurrency = aBinData.ReadCode(3);
            m_sIBAN = aBinData.ReadString();
            m_sBIC = aBinData.ReadString();
            m_sHbciAcctSubID = aBinData.ReadString();
            m_sHbciCustID = aBinData.ReadString();
            m_sAcctHolderName = aBinData.ReadString();
            m_sAcctHolderAddress = aBinData.ReadString();
            m_sAcctOriginatorName = aBinData.ReadString();
            m_sAcctDescription = aBinData.ReadString();
            m_sContactName = aBinData.ReadString();
            m_sOrderContactName = aBinData.ReadString();
            m_sCreditorID = aBinData.ReadString();
            m_sRefAcctIBAN = aBinData.ReadString();
            m_dStmtBalanceValue = aBinData.ReadDecimal();
            m_tStmtBalanceDate = aBinData.ReadSwiftDate();
            m_dOnlineBalanceValue = aBinData.ReadDecimal();
            m_tOnlineBalanceDate = aBinData.ReadSwiftDate();
            m_dLineOfCreditAmount = aBinData.ReadDecimal();
            m_tLastStmtDownloadDate = aBinData.ReadSwiftDate();
            m_tOpeningDate = aBinData.ReadSwiftDate();
            m_nStoragePeriod = aBinData.ReadInt32();
            m_nSendRecvFlags = (OnlineSendReceiveFlags)aBinData.ReadInt32();
            m_tSendRecvDateTime = aBinData.ReadDateTime();
            m_tLastDownloadDate = aBinData.ReadDateTime();
            m_sLastDownloadToken = aBinData.ReadString();
            m_nGroupOID = aBinData.ReadInt32();
            m_fNotifyBalanceEnabled = aBinData.ReadBool();
            m_dNotifyMinBalance = aBinData.ReadDecimal();
            m_dNotifyMaxBalance = aBinData.ReadDecimal();
            m_fNotifyDebitCreditEnabled = aBinData.ReadBool();
            m_dNotifyMinDebit = aBinData.ReadDecimal();
            m_dNotifyMinCredit = aBinData.ReadDecimal();
            m_fNotifySpendingLimitEnabled = aBinData.ReadBool();
            m_dNotifySpendingLimit = aBinData.ReadDecimal();
        }

        internal override void WriteBin(PersistBinData aBinData)
        {
            // The base writes its part first, just as the base constructor reads its part before
            // this constructor's reads.
            base.WriteBin(aBinData);
            aBinData.WriteInt32((int)m_nAcctType);
            aBinData.WriteInt32((int)m_nFlags);
            aBinData.WriteString(m_sAcctName);
            aBinData.WriteString(m_sAcctNo);
            aBinData.WriteString(m_sBankCode);
            aBinData.WriteCode(m_sCountryCode, 2);
            aBinData.WriteCode(m_sCurrency, 3);
            aBinData.WriteString(m_sIBAN);
            aBinData.WriteString(m_sBIC);
            aBinData.WriteString(m_sHbciAcctSubID);
            aBinData.WriteString(m_sHbciCustID);
            aBinData.WriteString(m_sAcctHolderName);
            aBinData.WriteString(m_sAcctHolderAddress);
            aBinData.WriteString(m_sAcctOriginatorName);
            aBinData.WriteString(m_sAcctDescription);
            aBinData.WriteString(m_sContactName);
            aBinData.WriteString(m_sOrderContactName);
            aBinData.WriteString(m_sCreditorID);
            aBinData.WriteString(m_sRefAcctIBAN);
            aBinData.WriteDecimal(m_dStmtBalanceValue);
            aBinData.WriteSwiftDate(m_tStmtBalanceDate);
            aBinData.WriteDecimal(m_dOnlineBalanceValue);
            aBinData.WriteSwiftDate(m_tOnlineBalanceDate);
            aBinData.WriteDecimal(m_dLineOfCreditAmount);
            aBinData.WriteSwiftDate(m_tLastStmtDownloadDate);
            aBinData.WriteSwiftDate(m_tOpeningDate);
            aBinData.WriteInt32(m_nStoragePeriod);
            aBinData.WriteInt32((int)m_nSendRecvFlags);
            aBinData.WriteDateTime(m_tSendRecvDateTime);
            aBinData.WriteDateTime(m_tLastDownloadDate);
            aBinData.WriteString(m_sLastDownloadToken);
            aBinData.WriteInt32(m_nGroupOID);
            aBinData.WriteBool(m_fNotifyBalanceEnabled);
            aBinData.WriteDecimal(m_dNotifyMinBalance);
            aBinData.WriteDecimal(m_dNotifyMaxBalance);
            aBinData.WriteBool(m_fNotifyDebitCreditEnabled);
            aBinData.WriteDecimal(m_dNotifyMinDebit);
            aBinData.WriteDecimal(m_dNotifyMinCredit);
            aBinData.WriteBool(m_fNotifySpendingLimitEnabled);
            aBinData.WriteDecimal(m_dNotifySpendingLimit);
        }

        /// <summary>
        /// A copy with the same settings and a new OID, not in the model's accounts.
        /// </summary>
        public Acct Clone()
        {
            // The account is written to a buffer and read back, so the copy gets every persistent
            // field. The collections are not in the stream, so the clone starts with none of them
            // loaded.
            PersistBinData aBinData = new PersistBinData();
            aBinData.OpenWrite();
            WriteBin(aBinData);
            aBinData.Close();
            // A second PersistBinData over the written bytes opens them for reading.
            aBinData = new PersistBinData(aBinData.Bytes, aBinData.Offset, aBinData.Gauge);
            aBinData.OpenRead();
            // The new OID is set on the reader before the constructor consumes it, so the clone
            // does not share the source's identity.
            aBinData.OID = Model.GenerateOID();
            Acct aClone = new Acct(Model, aBinData);
            aBinData.Close();
            return aClone;
        }

        /// <summary>
        /// Releases the collections read from the wallet; they are read again when next used.
        /// </summary>
        public void Hibernate()
        {
            // The next call of a collection getter creates the collection again, from the current
            // account type.
            m_aStmt = null;
            m_aPaymts = null;
            m_aStos = null;
            m_aFiles = null;
            m_aPortf = null;
            m_aAssets = null;
            m_aAlarms = null;
        }

        #endregion
        #region AcctChoice and ModelObject

        public override AcctChoiceType ChoiceType
        {
            get { return AcctChoiceType.Account; }
        }

        public override Acct[] GetAccts()
        {
            // An account stands for itself as a choice of one account.
            return new Acct[] { this };
        }

        public new Accts Parent
        {
            get { return (Accts)base.Parent; }
        }

        public override string Caption
        {
            get { return AcctDisplayName; }
        }

        public override string ListPrimaryText
        {
            get { return AcctDisplayName; }
        }

        public override string ListSecondaryText
        {
            get { return AcctInfoDisplayString; }
        }

        public override string AcctIconName
        {
            get { return AcctIcon.GetAcctTypeIconName(m_nAcctType); }
        }

        public override bool IsGhost
        {
            // Hidden accounts count as ghosts.
            get { return (m_nFlags & AcctFlags.Hide) != 0; }
        }

        public override bool ExcludeFromTotals
        {
            get { return (m_nFlags & AcctFlags.ExcludeFromTotals) != 0; }
            // Goes through Flags so that the dirty mark and the events follow.
            set { Flags = value ? (m_nFlags | AcctFlags.ExcludeFromTotals) : (m_nFlags & ~AcctFlags.ExcludeFromTotals); }
        }

        public override decimal DecValue
        {
            // The value shown for the account is BalanceValue, which may come from the portfolio
            // or the assets.
            get { return BalanceValue; }
        }

        public override int CurrencyDecimals
        {
            get { return Model.RegionInfo.GetCurrencyDecimals(m_sCurrency); }
        }

        public override ViewID SupportedViews
        {
            get {
                // Acct is always offered; each other view is added when its getter returns a
                // collection, which depends on the account type and creates the collection. Files
                // is offered only when files exist or the contact can fetch them.
                ViewID nViews = ViewID.Acct;
                if (Paymts != null) nViews |= ViewID.Payments;
                if (Stos != null) nViews |= ViewID.StandingOrders;
                if (Portf != null) nViews |= ViewID.Portfolio;
                if (Assets != null) nViews |= ViewID.Assets;
                // Files when there are some or the contact can fetch them (as the older ViewAcct).
                if (Files != null && (Files.Count > 0 || (Contact != null && Contact.SupportsFiles(this)))) nViews |= ViewID.Files;
                return nViews;
            }
        }

        /// <summary>
        /// Accounts keep the order of the account list, which the user sets.
        /// </summary>
        public override int CompareTo(object aObject)
        {
            // Every pair compares equal, so this comparison adds no order of its own.
            return 0;
        }

        public override object GetTableValue(string sColumnTag)
        {
            // Unknown column tags fall through to the base implementation.
            switch (sColumnTag) {
            case "AcctName":            return AcctDisplayName;
            case "AcctNo":              return m_sAcctNo;
            case "BankCode":            return m_sBankCode;
            case "IBAN":                return m_sIBAN;
            case "BIC":                 return m_sBIC;
            case "CurrencyCode":        return m_sCurrency;
            case "Balance":             return BalanceValue;
            case "BalanceDate":         return BalanceDate.ToDateTime();
            }
            return base.GetTableValue(sColumnTag);
        }

        #endregion
        #region Identity

        public AcctTypes AcctType
        {
            get { return m_nAcctType; }
        }

        /// <summary>
        /// Changes the type; the collections are read again for the new type.
        /// </summary>
        public void ChangeAcctType(AcctTypes nAcctType)
        {
            // Setting the same type does nothing. A new type hibernates the collections, so each
            // getter decides again: Bank to Asset makes Paymts return null and creates Assets.
            if (nAcctType != m_nAcctType) {
                m_nAcctType = nAcctType;
                Hibernate();
                _Changed("AcctType", false);
            }
        }

        public AcctFlags Flags
        {
            get { return m_nFlags; }
            // The value is stored and reported only when it differs, as in every setter of this
            // class.
            set { if (value != m_nFlags) { m_nFlags = value; _Changed("Flags", false); } }
        }

        public bool HasFlag(AcctFlags nFlag)
        {
            // True if any bit of nFlag is set: HasFlag(Hide | ExcludeFromTotals) is true for an
            // account that has only Hide.
            return (m_nFlags & nFlag) != 0;
        }

        public void HideAcct(bool fHide)
        {
            // Only the Hide bit changes; the others are kept.
            Flags = fHide ? (m_nFlags | AcctFlags.Hide) : (m_nFlags & ~AcctFlags.Hide);
        }

        public string AcctName
        {
            get { return m_sAcctName; }
            // The value is trimmed and auto-capitalised first, and _Set compares the normalised
            // value, so typing the same name in another spacing raises no change.
            set { _Set(ref m_sAcctName, Model.AutoTitleCaps(Model.Trim(value)), "AcctName"); }
        }

        public bool HasAcctName
        {
            get { return m_sAcctName != null; }
        }

        /// <summary>
        /// The name shown for the account: its name, else its description, else its number.
        /// </summary>
        public string AcctDisplayName
        {
            // The first non-null of name, description, formatted IBAN and account number wins;
            // credit card numbers are masked, and an account with none of these shows its type's
            // name.
            get {
                if (m_sAcctName != null)
                    return m_sAcctName;
                if (m_sAcctDescription != null)
                    return m_sAcctDescription;
                if (m_sIBAN != null)
                    return SepaIBAN.Format(m_sIBAN);
                if (m_sAcctNo != null)
                    return (m_nAcctType == AcctTypes.CreditCard) ? FormatCreditCardNo(m_sAcctNo, true) : m_sAcctNo;
                return FinModel.AcctType.GetName(m_nAcctType);
            }
        }

        public string AcctNo
        {
            get { return m_sAcctNo; }
            // Account and bank numbers are squeezed before they are stored, so comparisons see the
            // compact form.
            set { _Set(ref m_sAcctNo, Model.Squeeze(value), "AcctNo"); }
        }

        public string BankCode
        {
            get { return m_sBankCode; }
            set { _Set(ref m_sBankCode, Model.Squeeze(value), "BankCode"); }
        }

        public string CountryCode
        {
            get { return m_sCountryCode; }
            // ?. keeps a null code null instead of throwing on ToUpper.
            set { _Set(ref m_sCountryCode, Model.Trim(value)?.ToUpper(), "CountryCode"); }
        }

        public string Currency
        {
            get { return m_sCurrency; }
            set { _Set(ref m_sCurrency, Model.Trim(value)?.ToUpper(), "Currency"); }
        }

        public override string CurrencyCode
        {
            get { return m_sCurrency; }
            // Writes go through Currency, so they get the same trimming, upper-casing and change
            // events.
            set { Currency = value; }
        }

        public string IBAN
        {
            get { return m_sIBAN; }
            set { _Set(ref m_sIBAN, SepaIBAN.Capture(value), "IBAN"); }
        }

        public string BIC
        {
            get { return m_sBIC; }
            set { _Set(ref m_sBIC, Model.Squeeze(value)?.ToUpper(), "BIC"); }
        }

        /// <summary>
        /// The BIC with 11 characters: an 8-character BIC gets the branch code XXX.
        /// </summary>
        public string BIC11
        {
            // An 8-character BIC such as ABCDEFGH becomes ABCDEFGHXXX; 11-character BICs, other
            // lengths and null pass unchanged.
            get { return (m_sBIC != null && m_sBIC.Length == 8) ? m_sBIC + "XXX" : m_sBIC; }
        }

        public string HbciAcctSubID
        {
            get { return m_sHbciAcctSubID; }
            set { _Set(ref m_sHbciAcctSubID, Model.Trim(value), "HbciAcctSubID"); }
        }

        public string HbciCustID
        {
            get { return m_sHbciCustID; }
            set { _Set(ref m_sHbciCustID, Model.Trim(value), "HbciCustID"); }
        }

        public string AcctHolderName
        {
            get { return m_sAcctHolderName; }
            set { _Set(ref m_sAcctHolderName, Model.Trim(value), "AcctHolderName"); }
        }

        public string AcctHolderAddress
        {
            get { return m_sAcctHolderAddress; }
            set { _Set(ref m_sAcctHolderAddress, Model.Trim(value), "AcctHolderAddress"); }
        }

        public string AcctOriginatorName
        {
            get { return m_sAcctOriginatorName; }
            set { _Set(ref m_sAcctOriginatorName, Model.Trim(value), "AcctOriginatorName"); }
        }

        public string AcctDescription
        {
            get { return m_sAcctDescription; }
            set { _Set(ref m_sAcctDescription, Model.Trim(value), "AcctDescription"); }
        }

        public string CreditorID
        {
            get { return m_sCreditorID; }
            set { _Set(ref m_sCreditorID, Model.Squeeze(value)?.ToUpper(), "CreditorID"); }
        }

        public string RefAcctIBAN
        {
            get { return m_sRefAcctIBAN; }
            set { _Set(ref m_sRefAcctIBAN, SepaIBAN.Capture(value), "RefAcctIBAN"); }
        }

        public DateTime OpeningDate
        {
            // The null date and DateTime.MinValue are mapped onto each other in both directions,
            // so callers never see a null SwiftDate here.
            get { return m_tOpeningDate.IsNull ? DateTime.MinValue : m_tOpeningDate.ToDateTime(); }
            set {
                SwiftDate tDate = (value == DateTime.MinValue) ? SwiftDate.NullDate : new SwiftDate(value);
                if (tDate != m_tOpeningDate) { m_tOpeningDate = tDate; _Changed("OpeningDate", false); }
            }
        }

        /// <summary>
        /// The account number and bank, as shown below the account name.
        /// </summary>
        public string AcctInfoDisplayString
        {
            get {
                // The description is shown on the second line only when a name takes the first
                // line and summary items are off. Without a name, AcctDisplayName already shows
                // the description, so this avoids showing it twice.
                if (m_sAcctName != null && m_sAcctDescription != null && (m_nFlags & AcctFlags.ShowSummaryItems) == 0)
                    return m_sAcctDescription;
                return DefaultAcctInfoDisplayString;
            }
        }

        public string DefaultAcctInfoDisplayString
        {
            get {
                // Formatted IBAN first, then account number with bank code (credit cards masked),
                // then the type's name.
                if (m_sIBAN != null)
                    return SepaIBAN.Format(m_sIBAN);
                if (m_sAcctNo != null) {
                    if (m_nAcctType == AcctTypes.CreditCard)
                        return FormatCreditCardNo(m_sAcctNo, true);
                    return FormatAcctNo(m_sCountryCode, m_sBankCode, m_sAcctNo, m_sHbciAcctSubID);
                }
                return FinModel.AcctType.GetName(m_nAcctType);
            }
        }

        /// <summary>
        /// The account identification of SWIFT field 25: bank code/account number, or the IBAN.
        /// </summary>
        public string BuildSwiftField25()
        {
            // Bank code 10020030 with account 12345 gives "10020030/12345". Without both, the IBAN
            // is used, then the bare account number, then an empty string.
            if (m_sBankCode != null && m_sAcctNo != null)
                return m_sBankCode + "/" + m_sAcctNo;
            if (m_sIBAN != null)
                return m_sIBAN;
            return m_sAcctNo ?? "";
        }

        /// <summary>
        /// Whether a field 25 (bank code/account number or IBAN, with an optional currency
        /// suffix) names this account.
        /// </summary>
        public bool MatchSwiftField25(string sField25, string sCurrency)
        {
            if (sField25 == null)
                return false;
            // A currency mismatch rejects the field only when both currencies are known.
            if (sCurrency != null && m_sCurrency != null && sCurrency != m_sCurrency)
                return false;
            // Squeezing and upper-casing let spaced or lower-case input match the stored, squeezed
            // fields.
            string s = Model.Squeeze(sField25).ToUpper();
            // A prefix test, so an IBAN followed by a currency code still matches.
            if (m_sIBAN != null && s.StartsWith(m_sIBAN))
                return true;
            int nSlash = s.IndexOf('/');
            // Only a slash after the first character splits bank code and account; a leading slash
            // falls through to the whole-string comparison.
            if (nSlash > 0) {
                string sBankCode = s.Substring(0, nSlash);
                string sAcctNo = s.Substring(nSlash + 1);
                // A currency code may follow the account number.
                if (sAcctNo.Length > 3 && m_sCurrency != null && sAcctNo.EndsWith(m_sCurrency))
                    sAcctNo = sAcctNo.Substring(0, sAcctNo.Length - 3);
                return sBankCode == m_sBankCode && Model.SameAcctNo(sAcctNo, m_sAcctNo);
            }
            return Model.SameAcctNo(s, m_sAcctNo);
        }

        public bool ContainsText(string sText)
        {
            // Null or empty text matches nothing.
            if (String.IsNullOrEmpty(sText))
                return false;
            sText = sText.ToLower();
            // A case-insensitive substring test over the seven fields listed; null fields are
            // skipped.
            foreach (string s in new string[] { m_sAcctName, m_sAcctNo, m_sIBAN, m_sBankCode, m_sAcctDescription, m_sAcctHolderName, m_sContactName }) {
                if (s != null && s.ToLower().Contains(sText))
                    return true;
            }
            return false;
        }

        public string GetClipboardText()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(AcctDisplayName);
            if (m_sAcctHolderName != null) sb.AppendLine(m_sAcctHolderName);
            if (m_sIBAN != null) sb.AppendLine("IBAN: " + SepaIBAN.Format(m_sIBAN));
            if (m_sBIC != null) sb.AppendLine("BIC: " + m_sBIC);
            // The account number line is added only without an IBAN, since the IBAN line already
            // identifies the account.
            if (m_sIBAN == null && m_sAcctNo != null) sb.AppendLine(DefaultAcctInfoDisplayString);
            // TrimEnd removes the newline left by the last AppendLine.
            return sb.ToString().TrimEnd();
        }

        #endregion
        #region Contacts

        public bool IsOnlineAccount
        {
            // An account is online exactly when it has a contact name; it does not test whether
            // the contact exists.
            get { return m_sContactName != null; }
        }

        public bool IsOfflineAccount
        {
            get { return m_sContactName == null; }
        }

        /// <summary>
        /// Accounts of a bank contact that can be fetched in one round with the others.
        /// </summary>
        public bool IsRundrufAcct
        {
            // Online accounts that are not excluded from the general send/receive.
            get { return IsOnlineAccount && (m_nFlags & AcctFlags.ExcludeFromGeneralSendRecv) == 0; }
        }

        /// <summary>
        /// Online accounts that the background fetch (Replenish) updates.
        /// </summary>
        public bool IsReplenishAcct
        {
            get { return IsOnlineAccount && (m_nFlags & AcctFlags.IsReplenishAcct) != 0; }
        }

        public bool CouldRundrufAcct
        {
            get { return IsOnlineAccount; }
        }


        public string ContactName
        {
            get { return m_sContactName; }
            set { _Set(ref m_sContactName, Model.Trim(value), "ContactName"); }
        }

        public string OrderContactName
        {
            get { return m_sOrderContactName; }
            set { _Set(ref m_sOrderContactName, Model.Trim(value), "OrderContactName"); }
        }

        public OnlineContact Contact
        {
            // The contact is looked up by name on every call.
            get { return (m_sContactName == null) ? null : Model.Contacts.FindContact(m_sContactName); }
        }

        /// <summary>
        /// The contact that sends the orders: its own order contact, else the account's contact.
        /// </summary>
        public OnlineContact OrderContact
        {
            get {
                // A set order contact name is used even if its lookup returns null; Contact is
                // used only when no name is set.
                if (m_sOrderContactName != null)
                    return Model.Contacts.FindContact(m_sOrderContactName);
                return Contact;
            }
        }

        public bool SupportsOrder(OutboxOrderType nOrderType)
        {
            OnlineContact aContact = OrderContact;
            // Without an order contact no order type is supported.
            return aContact != null && aContact.SupportsOrder(this, nOrderType);
        }

        /// <summary>
        /// Whether a payment of this order type opens as an order of the bank.
        /// </summary>
        public bool OpensOrder(OutboxOrderType nOrderType)
        {
            // OutboxOrderType.None never opens an order, whatever the contact supports.
            return nOrderType != OutboxOrderType.None && SupportsOrder(nOrderType);
        }

        public OnlineSendReceiveFlags SendRecvFlags
        {
            get { return m_nSendRecvFlags; }
            // Value setters compare before storing, so an unchanged value raises no event.
            set { if (value != m_nSendRecvFlags) { m_nSendRecvFlags = value; _Changed("SendRecvFlags", false); } }
        }

        public DateTime SendRecvDateTime
        {
            get { return m_tSendRecvDateTime; }
            set { if (value != m_tSendRecvDateTime) { m_tSendRecvDateTime = value; _Changed("SendRecvDateTime", false); } }
        }

        public DateTime LastDownloadDate
        {
            get { return m_tLastDownloadDate; }
            set { if (value != m_tLastDownloadDate) { m_tLastDownloadDate = value; _Changed("LastDownloadDate", false); } }
        }

        public string LastDownloadToken
        {
            get { return m_sLastDownloadToken; }
            set { _Set(ref m_sLastDownloadToken, value, "LastDownloadToken"); }
        }

        public SwiftDate LastStmtDownloadDate
        {
            get { return m_tLastStmtDownloadDate; }
            set { if (value != m_tLastStmtDownloadDate) { m_tLastStmtDownloadDate = value; _Changed("LastStmtDownloadDate", false); } }
        }

        #endregion
        #region Balances

        public decimal StmtBalanceValue
        {
            get { return m_dStmtBalanceValue; }
        }

        public SwiftDate StmtBalanceDate
        {
            get { return m_tStmtBalanceDate; }
        }

        public bool HaveStmtBalance
        {
            get { return !m_tStmtBalanceDate.IsNull; }
        }

        /// <summary>
        /// Sets the balance after the last statement entry; the running balances of the entries
        /// are computed back from it. A null date changes only the value and keeps the balance's date.
        /// </summary>
        public void SetStmtBalance(decimal dValue, SwiftDate tDate)
        {
            // A null date keeps the current balance date, so only the value changes.
            if (tDate.IsNull)
                tDate = m_tStmtBalanceDate;
            if (dValue != m_dStmtBalanceValue || tDate != m_tStmtBalanceDate) {
                m_dStmtBalanceValue = dValue;
                m_tStmtBalanceDate = tDate;
                // The field is used rather than the Stmt getter, so a statement that is not loaded
                // is not created just to recompute it.
                if (m_aStmt != null)
                    m_aStmt.RecomputeBalances(dValue);
                // The change is reported as StmtBalanceValue even when only the date changed.
                _Changed("StmtBalanceValue", false);
            }
        }

        public decimal OnlineBalanceValue
        {
            get { return m_dOnlineBalanceValue; }
            set { if (value != m_dOnlineBalanceValue) { m_dOnlineBalanceValue = value; _Changed("OnlineBalanceValue", false); } }
        }

        public SwiftDate OnlineBalanceDate
        {
            get { return m_tOnlineBalanceDate; }
            set { if (value != m_tOnlineBalanceDate) { m_tOnlineBalanceDate = value; _Changed("OnlineBalanceDate", false); } }
        }

        public decimal LineOfCreditAmount
        {
            get { return m_dLineOfCreditAmount; }
            set { if (value != m_dLineOfCreditAmount) { m_dLineOfCreditAmount = value; _Changed("LineOfCreditAmount", false); } }
        }

        public decimal OverdraftLimit
        {
            get { return m_dLineOfCreditAmount; }
        }

        /// <summary>
        /// The balance shown for the account: the value of a portfolio or of the assets, else the
        /// statement balance once it has a date, else the last balance from the bank.
        /// </summary>
        public decimal BalanceValue
        {
            get {
                // Portfolio and asset accounts take their value from their collections, in the
                // account's currency, and never from the stored balances.
                if (Portf != null)
                    return Portf.GetTotalValueCurrent(m_sCurrency);
                if (Assets != null)
                    return Assets.TotalAmount(m_sCurrency);
                // A dated statement balance wins over the online balance: with a statement balance
                // of 80 dated yesterday and an online balance of 95, this returns 80.
                if (!m_tStmtBalanceDate.IsNull)
                    return m_dStmtBalanceValue;
                return m_dOnlineBalanceValue;
            }
        }

        public SwiftDate BalanceDate
        {
            // The date matches the source BalanceValue uses for bank accounts: the statement date
            // if there is one, else the online date.
            get { return !m_tStmtBalanceDate.IsNull ? m_tStmtBalanceDate : m_tOnlineBalanceDate; }
        }

        public AcctBalanceFlags BalanceFlags
        {
            // Each bit reports one source present: a dated statement balance, a dated online
            // balance, or a non-zero line of credit.
            get {
                AcctBalanceFlags nFlags = AcctBalanceFlags.None;
                if (!m_tStmtBalanceDate.IsNull) nFlags |= AcctBalanceFlags.Stmt;
                if (!m_tOnlineBalanceDate.IsNull) nFlags |= AcctBalanceFlags.Online;
                if (m_dLineOfCreditAmount != 0) nFlags |= AcctBalanceFlags.LineOfCredit;
                return nFlags;
            }
        }

        /// <summary>
        /// The balance plus the line of credit.
        /// </summary>
        public decimal AvailableBalance()
        {
            // A balance of 250 with a credit line of 1000 gives 1250.
            return BalanceValue + m_dLineOfCreditAmount;
        }

        public decimal AvailableFunds
        {
            get { return AvailableBalance(); }
        }

        /// <summary>
        /// The statement balance at the end of the given day.
        /// </summary>
        public decimal EntryBalance(DateTime tDate)
        {
            // Without a statement the current balance is returned for any date.
            AcctStmt aStmt = Stmt;
            if (aStmt == null)
                return BalanceValue;
            return aStmt.EntryBalance(tDate, false);
        }

        /// <summary>
        /// The balance expected on a day: today's balance plus the local and sent payments and the
        /// standing orders that fall due until then.
        /// </summary>
        public decimal ExpectedBalance(DateTime tDate)
        {
            // Starts from today's balance and adds the payments scheduled up to and including
            // tDate, then the standing orders due until then.
            decimal dBalance = BalanceValue;
            SwiftDate tUntil = new SwiftDate(tDate);
            AcctPaymts aPaymts = Paymts;
            if (aPaymts != null) {
                foreach (AcctPaymt aPaymt in aPaymts) {
                    // Batch parts are skipped, so a batch is counted once, not once for each part.
                    if ((aPaymt.State & AcctPaymtState.BatchSlave) != 0)
                        continue;
                    // Payments without a scheduled date are left out. A balance of 500 with a
                    // payment of DecValue -120 due on or before tDate gives 380 before the
                    // standing orders are added.
                    if (!aPaymt.ScheduledDate.IsNull && aPaymt.ScheduledDate <= tUntil)
                        dBalance += aPaymt.DecValue;
                }
            }
            AcctStos aStos = Stos;
            if (aStos != null)
                dBalance += aStos.TotalAmountDue(tDate);
            return dBalance;
        }

        public decimal FutureBalance(DateTime tDate)
        {
            // The same as ExpectedBalance.
            return ExpectedBalance(tDate);
        }

        /// <summary>
        /// The balance shown on the home screen, with its date.
        /// </summary>
        public SepaBalance GetSummaryBalance()
        {
            SwiftDate tDate = BalanceDate;
            // A null balance date becomes DateTime.MinValue; the balance is always typed
            // ClosingBooked.
            return new SepaBalance(BalanceValue, m_sCurrency, tDate.IsNull ? DateTime.MinValue : tDate.ToDateTime(), SepaBalanceType.ClosingBooked);
        }

        public DateTime GetSummaryDate()
        {
            SwiftDate tDate = BalanceDate;
            return tDate.IsNull ? DateTime.MinValue : tDate.ToDateTime();
        }

        public override AcctSummaryItems GetSummaryItems()
        {
            AcctSummaryItems vItems = new AcctSummaryItems();
            // The available balance is listed only when there is a line of credit, and it comes
            // first; statement, standing orders and files then add their own items in that order.
            if (m_dLineOfCreditAmount != 0)
                vItems.Add(new AcctSummaryItem(Model, this, AcctSummaryFlags.None, Txt.Get("Acct_AvailableBalance"),
                    GetSummaryDate(), AvailableBalance(), m_sCurrency));
            if (Stmt != null)
                Stmt.GetSummaryItems(vItems);
            if (Stos != null)
                Stos.GetSummaryItems(vItems);
            if (Files != null)
                Files.GetSummaryItems(vItems);
            return vItems;
        }

        #endregion
        #region Storage and notification settings

        /// <summary>
        /// Days a statement entry is kept; 0 keeps them all.
        /// </summary>
        public int StoragePeriod
        {
            get { return m_nStoragePeriod; }
            set { if (value != m_nStoragePeriod) { m_nStoragePeriod = value; _Changed("StoragePeriod", false); } }
        }

        /// <summary>
        /// Entries before this date are purged; null when every entry is kept.
        /// </summary>
        public SwiftDate PurgeDate
        {
            // Zero or negative periods and Int32.MaxValue keep everything. A period of 90 gives
            // today minus 90 days.
            get {
                // Int32.MaxValue is the settings' "keep always" and lies beyond any date.
                if (m_nStoragePeriod <= 0 || m_nStoragePeriod == Int32.MaxValue)
                    return SwiftDate.NullDate;
                return new SwiftDate(DateTime.Today.AddDays(-m_nStoragePeriod));
            }
        }

        public bool NotifyBalanceEnabled
        {
            get { return m_fNotifyBalanceEnabled; }
            // The notification settings follow the same pattern: stored and reported only when
            // changed.
            set { if (value != m_fNotifyBalanceEnabled) { m_fNotifyBalanceEnabled = value; _Changed("NotifyBalanceEnabled", false); } }
        }

        public decimal NotifyMinBalance
        {
            get { return m_dNotifyMinBalance; }
            set { if (value != m_dNotifyMinBalance) { m_dNotifyMinBalance = value; _Changed("NotifyMinBalance", false); } }
        }

        public decimal NotifyMaxBalance
        {
            get { return m_dNotifyMaxBalance; }
            set { if (value != m_dNotifyMaxBalance) { m_dNotifyMaxBalance = value; _Changed("NotifyMaxBalance", false); } }
        }

        public bool NotifyDebitCreditEnabled
        {
            get { return m_fNotifyDebitCreditEnabled; }
            set { if (value != m_fNotifyDebitCreditEnabled) { m_fNotifyDebitCreditEnabled = value; _Changed("NotifyDebitCreditEnabled", false); } }
        }

        public decimal NotifyMinDebit
        {
            get { return m_dNotifyMinDebit; }
            set { if (value != m_dNotifyMinDebit) { m_dNotifyMinDebit = value; _Changed("NotifyMinDebit", false); } }
        }

        public decimal NotifyMinCredit
        {
            get { return m_dNotifyMinCredit; }
            set { if (value != m_dNotifyMinCredit) { m_dNotifyMinCredit = value; _Changed("NotifyMinCredit", false); } }
        }

        public bool NotifySpendingLimitEnabled
        {
            get { return m_fNotifySpendingLimitEnabled; }
            set { if (value != m_fNotifySpendingLimitEnabled) { m_fNotifySpendingLimitEnabled = value; _Changed("NotifySpendingLimitEnabled", false); } }
        }

        public decimal NotifySpendingLimit
        {
            get { return m_dNotifySpendingLimit; }
            set { if (value != m_dNotifySpendingLimit) { m_dNotifySpendingLimit = value; _Changed("NotifySpendingLimit", false); } }
        }

        #endregion
        #region Groups

        public int GroupOID
        {
            get { return m_nGroupOID; }
            set { if (value != m_nGroupOID) { m_nGroupOID = value; _Changed("GroupOID", false); } }
        }

        public AcctGroup Group
        {
            // INVALIDOID short-cuts to null without asking the model's groups.
            get { return (m_nGroupOID == Model.INVALIDOID) ? null : Model.Groups.FindGroup(m_nGroupOID); }
        }

        #endregion
        #region Collections

        public AcctStmt Stmt
        {
            get {
                // Created only for types with a statement bit (Bank, Cash, CreditCard, PayPal,
                // Bitcoin); for a Portfolio account the getter keeps returning null.
                if (m_aStmt == null && (m_nAcctType & AcctTypes.Stmt) != 0)
                    m_aStmt = new AcctStmt(Model, this);
                return m_aStmt;
            }
        }

        /// <summary>
        /// The account's orders that wait for approval (AcctPayChecks).
        /// </summary>
        public AcctPayChecks PayChecks
        {
            get {
                // Unlike the other collections, this one is created from the model alone, without
                // the account.
                if (m_aPayChecks == null && (m_nAcctType & AcctTypes.Paymts) != 0)
                    m_aPayChecks = new AcctPayChecks(Model);
                return m_aPayChecks;
            }
        }

        public AcctPaymts Paymts
        {
            get {
                if (m_aPaymts == null && (m_nAcctType & AcctTypes.Paymts) != 0)
                    m_aPaymts = new AcctPaymts(Model, this);
                return m_aPaymts;
            }
        }

        public AcctStos Stos
        {
            get {
                if (m_aStos == null && (m_nAcctType & AcctTypes.Stos) != 0)
                    m_aStos = new AcctStos(Model, this);
                return m_aStos;
            }
        }

        public AcctFiles Files
        {
            get {
                if (m_aFiles == null && (m_nAcctType & AcctTypes.Files) != 0)
                    m_aFiles = new AcctFiles(Model, this);
                return m_aFiles;
            }
        }

        public AcctPortf Portf
        {
            get {
                // Exact type comparison rather than a bit test: only an account whose type is
                // exactly Portfolio has a portfolio.
                if (m_aPortf == null && m_nAcctType == AcctTypes.Portfolio)
                    m_aPortf = new AcctPortf(Model, this);
                return m_aPortf;
            }
        }

        public AcctAssets Assets
        {
            get {
                // Likewise only an account whose type is exactly Asset has assets.
                if (m_aAssets == null && m_nAcctType == AcctTypes.Asset)
                    m_aAssets = new AcctAssets(Model, this);
                return m_aAssets;
            }
        }

        /// <summary>
        /// The alarms the user set on payments and standing orders of the account.
        /// </summary>
        public AcctAlarms Alarms
        {
            get {
                // Alarms exist for every account type.
                if (m_aAlarms == null)
                    m_aAlarms = new AcctAlarms(Model, this);
                return m_aAlarms;
            }
        }

        /// <summary>
        /// Adds the statement entries, payments and standing orders that contain the text.
        /// </summary>
        public void Search(string sWhat, ModelObjectList vResult)
        {
            // Matching items are added once each through AddUnique, so repeated searches into the
            // same list add no duplicates.
            if (Stmt != null)
                foreach (AcctStmtEntry aEntry in Stmt)
                    if (aEntry.MatchSearchTerm(sWhat)) vResult.AddUnique(aEntry);
            if (Paymts != null)
                foreach (AcctPaymt aPaymt in Paymts)
                    if (aPaymt.MatchSearchTerm(sWhat)) vResult.AddUnique(aPaymt);
            if (Stos != null)
                foreach (AcctSto aSto in Stos)
                    if (aSto.MatchSearchTerm(sWhat)) vResult.AddUnique(aSto);
        }

        /// <summary>
        /// Adds the statement entries, payments and standing orders of this amount, either sign.
        /// </summary>
        public void Search(decimal dAmount, ModelObjectList vResult)
        {
            // The sign is ignored on the items' side: 50 finds both -50 and 50. A negative dAmount
            // matches nothing, since absolute values are never negative.
            if (Stmt != null)
                foreach (AcctStmtEntry aEntry in Stmt)
                    if (Math.Abs(aEntry.DecValue) == dAmount) vResult.AddUnique(aEntry);
            if (Paymts != null)
                foreach (AcctPaymt aPaymt in Paymts)
                    if (Math.Abs(aPaymt.DecValue) == dAmount) vResult.AddUnique(aPaymt);
            if (Stos != null)
                foreach (AcctSto aSto in Stos)
                    if (Math.Abs(aSto.DecValue) == dAmount) vResult.AddUnique(aSto);
        }

        /// <summary>
        /// The account's payments of one kind: one-off, standing or statement entries.
        /// </summary>
        public PaymtsCollection GetPaymtsCollection(PaymtType nType)
        {
            // Expense and income share the one-off payments, and the standing kinds share the
            // standing orders. Each call wraps the collection in a new PaymtsCollection; an
            // unknown type or a missing collection gives null.
            switch (nType) {
            case PaymtType.Expense:
            case PaymtType.Income:
                return (Paymts == null) ? null : new PaymtsCollection(Paymts);
            case PaymtType.StandingExpense:
            case PaymtType.StandingIncome:
                return (Stos == null) ? null : new PaymtsCollection(Stos);
            case PaymtType.StatementEntry:
                return (Stmt == null) ? null : new PaymtsCollection(Stmt);
            }
            return null;
        }

        #endregion
        #region Outbox routing

        internal void OutboxNotify(OutboxOrder aOrder)
        {
            // An outbox change is forwarded to each collection that exists for this account type;
            // the getters create them if needed.
            if (Paymts != null)
                Paymts.OutboxNotify(aOrder);
            if (Stos != null)
                Stos.OutboxNotify(aOrder);
        }

        internal void OutboxDelete(int nOutboxOID)
        {
            if (Paymts != null)
                Paymts.OutboxDelete(nOutboxOID);
            if (Stos != null)
                Stos.OutboxDelete(nOutboxOID);
        }

        #endregion
        #region Events

        /// <summary>
        /// Raised by the collections of the account when their content changed.
        /// </summary>
        internal void OnContentChanged(EventArgs aArgs)
        {
            // Raises this account's Changed and then passes the change on to the parent account
            // list. No PropertyChanged is raised and no dirty mark is set here.
            Changed?.Invoke(this, aArgs);
            Accts aAccts = Parent;
            if (aAccts != null)
                aAccts.OnContentChanged(aArgs);
        }

        private void _Set(ref string sField, string sValue, string sPropertyName)
        {
            // String equality compares values, and a null value equals only null, so clearing an
            // already null field raises nothing.
            if (sValue != sField) {
                sField = sValue;
                _Changed(sPropertyName, false);
            }
        }

        private void _Changed(string sPropertyName, bool fNeedSort)
        {
            // The dirty mark comes before the events, so handlers see the account marked dirty.
            // Every call in this class passes false for the sort flag.
            SetDirty(fNeedSort);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(sPropertyName));
            Changed?.Invoke(this, EventArgs.Empty);
        }

        #endregion
        #region Formatting

        /// <summary>
        /// A card number in groups of four; fMask hides all but the last four digits.
        /// </summary>
        public static string FormatCreditCardNo(string sCardNo, bool fMask)
        {
            // Squeezing removes spacing first, so the groups of four are counted on the bare
            // characters.
            string s = Model.Squeeze(sCardNo);
            if (s == null)
                return null;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++) {
                // A space goes before every fourth character after the first.
                if (i > 0 && i % 4 == 0)
                    sb.Append(' ');
                // With fMask, digits before the last four become stars: sixteen digits
                // 1234567812345678 give "**** **** **** 5678". Non-digits are kept as they are.
                sb.Append((fMask && i < s.Length - 4 && Char.IsDigit(s[i])) ? '*' : s[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// An account number with its bank code, as shown for accounts without IBAN.
        /// </summary>
        public static string FormatAcctNo(string sCountryCode, string sBankCode, string sAcctNo, string sSubAcctID)
        {
            // A null account number starts as an empty text. Sub-account ID "01" on account 12345
            // with country AT and no bank code gives "12345 (01), AT".
            StringBuilder sb = new StringBuilder(sAcctNo ?? "");
            if (sSubAcctID != null)
                sb.Append(" (").Append(sSubAcctID).Append(')');
            if (sBankCode != null)
                sb.Append(", ").Append(Galvira.FinModel.Util.FormatBankCode(sBankCode));
            // DE is left out, so German accounts show just number and bank code.
            if (sCountryCode != null && sCountryCode != "DE")
                sb.Append(", ").Append(sCountryCode);
            return sb.ToString();
        }

        #endregion
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.AcctBalanceFlags

    [Flags]
    public enum AcctBalanceFlags
    {
        /// <summary>
        /// Combined by Acct.BalanceFlags from the balance sources that are present.
        /// </summary>
        None = 0,
        Stmt = 0x0001,
        Online = 0x0002,
        LineOfCredit = 0x0004
    }
}
