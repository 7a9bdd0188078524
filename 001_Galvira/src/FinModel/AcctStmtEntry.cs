/*
 * Models one line of an account statement as a payment subclass. It holds booking and value dates,
 * transaction code, bank texts and references, user flag, read state, booking status and the
 * entry's role in a split booking, and writes them after the base payment data in a fixed binary
 * order that the binary constructor reads back in the same order. Entries are built from SWIFT
 * statement lines, from camt entries, from other payments or templates, or from binary data.
 * Running balances are transient and are set from outside through SetEntryBalance, while split
 * masters and slaves find each other through the containing statement by OID. Two static
 * converters map flags and split roles to display texts, and the wallet's own flag texts are kept
 * in the model settings.
 */
using System;
using System.Collections.Generic;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
    //////////////////////////////////////////////////////////////////////////////
    /*!
        \brief Kontoauszugsbuchung.
    */
    public class AcctStmtEntry
        : Paymt, IReadableObject
    {
        /// <summary>
        /// Length limits in characters; MAXENTRYTEXTLENGTH caps the entry text that FromCamtEntry
        /// takes from the bank's additional entry information.
        /// </summary>
        public const int MAXENTRYTEXTLENGTH = 35;
        public const int MAXPRIMANOTALENGTH = 10;
        public const int MAXBANKREFLENGTH = 35;
        public const int MAXSTANDARDLINELENGTH = 35;   // auch max. Zweckzeilenlänge

        /// <summary>
        /// Booking and value dates; the model-only constructor sets both to the current date, and
        /// IsDuplicate ignores either date when one side of the comparison is null.
        /// </summary>
        private SwiftDate m_tEntryDate;
        private SwiftDate m_tValueDate;
        private AcctStmtEntryTranCode m_nTransactionCode;
        private string m_sEntryText; // of the transaction code
        private string m_sPrimanota;
        private string m_sBankRef;
        private bool m_fReadStatus;
        private AcctStmtEntryFlag m_nFlag;
        private AcctStmtEntrySplit m_nSplit;
        /// <summary>
        /// For a split slave, the OID of its master entry, looked up through the statement's
        /// FindSplitMaster; GetPaymtText treats 0 and -1 as no master.
        /// </summary>
        private int m_nSplitOID;
        private string m_sNotes;
        private AcctStmtEntryStatus m_nBookingStatus;
        /// <summary>
        /// Purchase day and category-totals day; DateTime.MinValue marks an unknown purchase day
        /// and, for the analysis date, a fallback to the entry date (see GetAnalysisDate).
        /// </summary>
        private DateTime m_tTransactionDate;
        private DateTime m_tAnalysisDate;
        private bool m_fExportedToBooks;

        // transient attributes
        private int m_nSplitIndexOrSplitCount; // number of split slaves if Split == SplitMaster; index number if Split == SplitSlave
        /// <summary>
        /// Neither running balance is written by WriteBin, so both are zero after loading until
        /// SetEntryBalance fills them.
        /// </summary>
        private decimal m_dEntryBalance;
        private decimal m_dEntryDayBalance;

        //--------------------------------------------------------------------------
        /*!
            \brief Konstruktor ohne Initialisierung.
        */
        public AcctStmtEntry(Model aModel)
            : base(aModel)
        {
            // Flag, read state, status and texts keep their defaults here; ImportStmtLine and
            // FromCamtEntry fill the statement fields afterwards.
            m_tEntryDate = m_tValueDate = SwiftDate.Now;
        }

        //--------------------------------------------------------------------------
        /*!
            \brief Konstruktor mit Initialisierung.
        */
        public AcctStmtEntry(Acct aAcct, bool fDebit)
            : this(aAcct.Model)
        {
            // The entry takes the account's currency, and a new manual entry starts flagged OK and
            // already read, so IsEmphasized is false for it.
            this.Acct = aAcct;
            this.CurrencyCode = aAcct.Currency;

            this.Debit = fDebit;

            this.m_nFlag = AcctStmtEntryFlag.OK;
            this.m_fReadStatus = true;
        }

        //--------------------------------------------------------------------------
        /*!
            \brief Creates an AcctStmtEntry from a payment.
        */
        public AcctStmtEntry(Paymt aPaymt)
            : base(aPaymt)
        {
            // When the source is itself a statement entry, its dates, texts, references, notes,
            // status and both DateTime fields are copied; flag, read state, split role and export
            // state are not copied here and keep their defaults.
            AcctStmtEntry aStmtEntry = aPaymt as AcctStmtEntry;

            if (aStmtEntry != null)
            {
                m_tEntryDate = aStmtEntry.m_tEntryDate;
                m_tValueDate = aStmtEntry.m_tValueDate;
                m_nTransactionCode = aStmtEntry.m_nTransactionCode;
                m_sEntryText = aStmtEntry.m_sEntryText;
                m_sPrimanota = aStmtEntry.m_sPrimanota;
                m_sBankRef = aStmtEntry.m_sBankRef;
                m_sNotes = aStmtEntry.m_sNotes;
                m_nBookingStatus = aStmtEntry.m_nBookingStatus;
                m_tTransactionDate = aStmtEntry.m_tTransactionDate;
                m_tAnalysisDate = aStmtEntry.m_tAnalysisDate;
            }
            else if (aPaymt is AcctPaymt)
                // We're in fact converting an instant or uploaded payment to an
                // acct stmt entry, presumably because it has been taken care of.
                m_tEntryDate = m_tValueDate = aPaymt.ScheduledDate;
            else
                m_tEntryDate = m_tValueDate = SwiftDate.Now;
        }

        //--------------------------------------------------------------------------
        /*!
            \brief Creates an AcctStmtEntry from a payment.
        */
        public AcctStmtEntry(IPaymtTemplate aPaymtTemplate, Acct aAcct)
            : base(aPaymtTemplate, PaymtClass.ANY, true)
        {
            // Account, currency, today's dates, the OK flag and read state are set first; the
            // branches below can only replace the dates and, for one case, the debit side.
            this.Acct = aAcct;
            this.CurrencyCode = aAcct.Currency;

            m_tEntryDate = m_tValueDate = SwiftDate.Now;

            this.m_nFlag = AcctStmtEntryFlag.OK;
            this.m_fReadStatus = true;

            AcctStmtEntry aStmtEntry = aPaymtTemplate as AcctStmtEntry;

            if (aStmtEntry != null)
            {
                // A statement entry of an online account is mirrored: the new entry gets the
                // opposite debit/credit side and takes over the source's booking and value dates.
                // A template statement entry without an account, or of an offline account, changes
                // nothing, so its dates stay at today.
                if (aStmtEntry.Acct != null && aStmtEntry.Acct.IsOnlineAccount)
                {
                    this.Debit = !aStmtEntry.Debit;
                    m_tEntryDate = aStmtEntry.m_tEntryDate;
                    m_tValueDate = aStmtEntry.m_tValueDate;
                    return; // ok die Kontoauszugsbuchung im Gegensatz zum Überweisungsauftrag haben unterschiedliche Soll-Haben-Kennung
                }
            }
            else if (aPaymtTemplate is AcctPaymt) // Instant payment or uploaded payment
                // We're in fact converting an instant or uploaded payment to an
                // acct stmt entry, presumably because it has been taken care of.
                m_tEntryDate = m_tValueDate = ((AcctPaymt)aPaymtTemplate).ScheduledDate;
        }

        //--------------------------------------------------------------------------
        /*!
            \brief Binärer Konstruktor.
        */
        internal AcctStmtEntry(Model aModel, Acct aAcct, PersistBinData aBinData)
            : base(aModel, aAcct, aBinData)
        {
            // Fields are read in exactly the order WriteBin writes them after the base data;
            // changing one side without the other shifts every later field.
            m_tEntryDate = aBinData.ReadSwiftDate();
            m_tValueDate = aBinData.ReadSwiftDate();
            m_nTransactionCode = (AcctStmtEntryTranCode)aBinData.ReadInt32();
            m_sEntryText = aBinData.ReadString();

            m_sPrimanota = aBinData.ReadString();

            m_fReadStatus = aBinData.ReadBool();

            m_nFlag = (AcctStmtEntryFlag)aBinData.ReadInt32();

            // A stored split byte of 4 is read as SplitSlave; every other byte is cast straight to
            // the enum.
            byte nrSplitAux = aBinData.ReadByte();
            m_nSplit = (nrSplitAux == 4)
                     ? AcctStmtEntrySplit.SplitSlave
                     : (AcctStmtEntrySplit)nrSplitAux;
            m_nSplitOID = aBinData.ReadInt32();

            m_sBankRef = aBinData.ReadString();
            m_sNotes = aBinData.ReadString();
            m_nBookingStatus = (AcctStmtEntryStatus)aBinData.ReadByte();
            // Added last, so records written before them read as MinValue and false.
            m_tTransactionDate = aBinData.ReadDateTime();
            m_tAnalysisDate = aBinData.ReadDateTime();
            m_fExportedToBooks = aBinData.ReadBool();
        }

        //--------------------------------------------------------------------------
        /*!
            \brief Binäre Schreibroutine.
        */
        internal override void WriteBin(PersistBinData aBinData)
        {
            // Base payment data comes first, then this class's fields; the binary constructor
            // reads them back in the same sequence, so new fields belong at the end.
            base.WriteBin(aBinData);
            aBinData.WriteSwiftDate(m_tEntryDate);
            aBinData.WriteSwiftDate(m_tValueDate);
            aBinData.WriteInt32((int)m_nTransactionCode);
            aBinData.WriteString(m_sEntryText);
            aBinData.WriteString(m_sPrimanota);
            aBinData.WriteBool(m_fReadStatus);
            aBinData.WriteInt32((int)m_nFlag);
            aBinData.WriteByte((byte)m_nSplit);
            aBinData.WriteInt32(m_nSplitOID);
            aBinData.WriteString(m_sBankRef);
            aBinData.WriteString(m_sNotes);
            aBinData.WriteByte((byte)m_nBookingStatus);
            aBinData.WriteDateTime(m_tTransactionDate);
            aBinData.WriteDateTime(m_tAnalysisDate);
            aBinData.WriteBool(m_fExportedToBooks);
        }

        //--------------------------------------------------------------------------
        public override bool IsLocal
        {
            get
            {
                // An entry without an account counts as local; otherwise it is local exactly when
                // its account is an offline account.
                if (this.Acct == null)
                    return true;
                else
                    return this.Acct.IsOfflineAccount;
            }
        }

        //--------------------------------------------------------------------------
        public override PaymtType Type { get { return PaymtType.StatementEntry; } }
        public override PaymtIcon Icon { get { return PaymtIcon.Null; } } // no icon in this case; flag symbol shows instead

        //--------------------------------------------------------------------------
        public override string TypeCaption
        {
            get
            {
                // Only a split master gets the batch caption; plain entries and split slaves both
                // get the single caption.
                if (m_nSplit != AcctStmtEntrySplit.SplitMaster)
                    return Txt.Get("AcctStmtEntry_SingleCaption");
                else
                    return Txt.Get("AcctStmtEntry_BatchCaption");
            }
        }

        //--------------------------------------------------------------------------
        public AcctStmt Stmt
        {
            get
            {
                // An entry sits either directly under its statement or under an
                // AcctStmtMasterEntries node, whose Stmt is used; any other parent, or none,
                // yields null.
                AcctStmt aStmt = Parent as AcctStmt;
                if (aStmt == null && Parent != null)
                {
                    AcctStmtMasterEntries aMaster = Parent as AcctStmtMasterEntries;
                    if (aMaster != null)
                        aStmt = aMaster.Stmt;
                }
                return aStmt;
            }
        }

        //--------------------------------------------------------------------------
        public override SwiftDate Date
        {
            get { return m_tEntryDate; }
        }

        //--------------------------------------------------------------------------
        public override void GetPaymtText(out string sHeadline, out string sSubline)
        {
            base.GetPaymtText(out sHeadline, out sSubline);

            // Only entries that point at a split master are renumbered. The headline becomes the
            // numbering text, then a space and the normal headline, or the numbering text alone
            // when the normal headline is empty.
            if (m_nSplitOID != 0 && m_nSplitOID != -1)
            {
                var aStmt = Stmt;
                if (aStmt != null)
                {
                    var aSplitMasterEntry = aStmt.FindSplitMaster(this.m_nSplitOID);
                    if (aSplitMasterEntry != null)
                    {
                        // The stored index is zero-based: the second slave of a three-part split
                        // has index 1 and passes 2 and 3 to the format text.
                        int nSplitIndex = m_nSplitIndexOrSplitCount + 1;
                        int nSplitCount = aSplitMasterEntry.SplitCount;
                        string sNumberOfIndex = Txt.Format("AcctStmtEntry_SplitSlaveNumeration",
                                                           nSplitIndex, nSplitCount);
                        string sNormalHeadline = sHeadline;
                        sHeadline = sNumberOfIndex;
                        if (!string.IsNullOrEmpty(sNormalHeadline))
                        {
                            sHeadline += " ";
                            sHeadline += sNormalHeadline;
                        }
                    }
                }
            }
        }

        //--------------------------------------------------------------------------
        /// <summary>
        /// The wallet's other account that this booking transferred to or from, found by the
        /// counterparty's IBAN; null for other bookings.
        /// </summary>
        public Acct CrossAcct
        {
            get
            {
                // The counterparty account number counts only if SepaIBAN.Capture yields an IBAN;
                // that IBAN is then searched in the model's accounts with the AcctTypes.Stmt
                // filter.
                string sIBAN = SepaIBAN.Capture(PayeePayerAcctNo);
                Acct aAcct = (sIBAN == null) ? null : Model.Accts.FindAcct(sIBAN, null, null, AcctTypes.Stmt);
                // A match on the entry's own account is discarded, so CrossAcct is never the
                // entry's own account.
                return (aAcct == Acct) ? null : aAcct;
            }
        }

        /// <summary>
        /// A booking between two of the wallet's own accounts.
        /// </summary>
        public bool CrossEntry
        {
            // True only when CrossAcct finds another account of the wallet.
            get { return CrossAcct != null; }
        }

        /// <summary>
        /// The OID of the opposite booking of the same amount in the other account's statement,
        /// the one nearest in date; 0 if there is none.
        /// </summary>
        public int CrossEntryOID
        {
            get
            {
                // A cross account with a statement and an account of the entry's own are both
                // needed; otherwise the result is 0.
                Acct aCrossAcct = CrossAcct;
                if (aCrossAcct == null || aCrossAcct.Stmt == null || Acct == null)
                    return 0;
                AcctStmtEntry aCrossEntry = null;
                // A candidate must be on the opposite side, have the same Amount and have
                // CrossAcct pointing back at this entry's account. Among candidates the smallest
                // absolute day difference between entry dates wins, and the strict comparison
                // keeps the first one on ties; e.g. candidates 4 days before and 2 days after pick
                // the latter.
                foreach (AcctStmtEntry aEntry in aCrossAcct.Stmt)
                    if (aEntry.Debit != Debit && aEntry.Amount == Amount && aEntry.CrossAcct == Acct
                        && (aCrossEntry == null || Math.Abs((aEntry.EntryDate.ToDateTime() - EntryDate.ToDateTime()).Days)
                            < Math.Abs((aCrossEntry.EntryDate.ToDateTime() - EntryDate.ToDateTime()).Days)))
                        aCrossEntry = aEntry;
                return (aCrossEntry == null) ? 0 : aCrossEntry.OID;
            }
        }

        //--------------------------------------------------------------------------
        public override ModelDocument CreateReport()
        {
            ModelDocument aDoc = base.CreateReport();

            // Split slaves
            if (aDoc != null && this.Split == AcctStmtEntrySplit.SplitMaster)
            {
                // For a split master, the slaves found in the statement under this entry's OID are
                // appended as a payment list to the base report.
                var aSlaves = this.Stmt.FindSplitSlaves(this.OID);
                if (aSlaves != null && aSlaves.Count > 0)
                {
                    Paymt.AppendPaymtListReport(aDoc, aSlaves);
                }
            }
            return aDoc;
        }
        //--------------------------------------------------------------------------
        /*!
            \brief Buchungsdatum.
        */
        public SwiftDate EntryDate
        {
            get { return m_tEntryDate; }
            set
            {
                // Setters mark the object dirty only on a real change; EntryDate passes true to
                // SetDirty, where the other setters pass false.
                if (value != this.m_tEntryDate)
                {
                    this.m_tEntryDate = value;
                    SetDirty(true);
                }
            }
        }

        //--------------------------------------------------------------------------
        /*!
            \brief Valutadatum.
        */
        public SwiftDate ValueDate
        {
            get { return m_tValueDate; }
            set
            {
                if (value != this.m_tValueDate)
                {
                    this.m_tValueDate = value;
                    SetDirty(false);
                }
            }
        }

        //--------------------------------------------------------------------------
        public AcctStmtEntryTranCode TransactionCode
        {
            get { return m_nTransactionCode; }
            set
            {
                if (value != m_nTransactionCode)
                {
                    m_nTransactionCode = value;
                    SetDirty(false);
                }
            }
        }

        //--------------------------------------------------------------------------
        public string TransactionText
        {
            // Derived from the stored code on each read; nothing is cached.
            get { return AcctStmtEntryHelper.GetTransactionText(m_nTransactionCode); }
        }

        //--------------------------------------------------------------------------
        /*!
            \brief Entry text.
        */
        public string EntryText
        {
            get { return m_sEntryText; }
            set
            {
                // The value passes through Model.Trim before the comparison, so both the change
                // test and the stored text use the trimmed form.
                string s = Model.Trim(value);
                if (s != this.m_sEntryText)
                {
                    m_sEntryText = s;
                    // The entry text feeds the category keywords (see AddCategoryTokens), so the
                    // token change is announced before the entry is marked dirty.
                    OnCategoryTokenChanged();
                    SetDirty(false);
                }
            }
        }

        //--------------------------------------------------------------------------
        public string CaptionText
        {
            get 
            {
                // Null entry text falls back to the transaction text; otherwise the bank text is
                // recased with Model.ToTitleCaps.
                if (m_sEntryText != null)
                    return Model.ToTitleCaps(m_sEntryText);
                else
                    return this.TransactionText;
            }
        }

        //--------------------------------------------------------------------------
        /*!
            \brief Primanota number as transmitted within the payment slip or transfer form.
        */
        public string Primanota
        {
            get { return m_sPrimanota; }
            set
            {
                // The same field is shown as a receipt number for cash accounts and as a
                // transaction status for PayPal accounts, as GetTableValue shows.
                string s = Model.Trim(value);
                if (s != this.m_sPrimanota)
                {
                    m_sPrimanota = s;
                    SetDirty(false);
                }
            }
        }

        //--------------------------------------------------------------------------
        /*!
            \brief Bank reference number as given by the institution in this account statement line.
        */
        public string BankRef
        {
            get { return m_sBankRef; }
            set
            {
                string s = Model.Trim(value);
                if (s != this.m_sBankRef)
                {
                    m_sBankRef = s;
                    SetDirty(false);
                }
            }
        }

        //--------------------------------------------------------------------------
        public string Notes
        {
            get { return m_sNotes; }
            set
            {
                string s = Model.Trim(value);
                if (s != this.m_sNotes)
                {
                    this.m_sNotes = s;
                    SetDirty(false);
                }
            }
        }

        //--------------------------------------------------------------------------
        public AcctStmtEntryStatus BookingStatus
        {
            get { return m_nBookingStatus; }
            set
            {
                if (value != m_nBookingStatus)
                {
                    m_nBookingStatus = value;
                    SetDirty(false);
                }
            }
        }

        //--------------------------------------------------------------------------
        public string BookingStatusCode
        {
            get
            {
                    // Maps the status to the four-letter codes that camt entries carry in Status;
                    // any other status gives null.
                    switch (m_nBookingStatus)
                    {
                        case AcctStmtEntryStatus.Booked:
                            return "BOOK";
                        case AcctStmtEntryStatus.Pending:
                            return "PDNG";
                        case AcctStmtEntryStatus.Information:
                            return "INFO";
                        default:
                            return null;
                    }
            }
            set
            {
                // Any code other than the three known ones, null included, sets Booked.
                AcctStmtEntryStatus nStatus = AcctStmtEntryStatus.Booked;

                switch (value)
                {
                    case "BOOK":
                        nStatus = AcctStmtEntryStatus.Booked;
                        break;
                    case "PDNG":
                        nStatus = AcctStmtEntryStatus.Pending;
                        break;
                    case "INFO":
                        nStatus = AcctStmtEntryStatus.Information;
                        break;
                }
                BookingStatus = nStatus;
            }
        }

        //--------------------------------------------------------------------------
        /*!
            \brief Bereits gelesen?
        */
        public bool ReadStatus
        {
            get { return m_fReadStatus; }
            set
            {
                if (value != this.m_fReadStatus)
                {
                    m_fReadStatus = value;
                    SetDirty(false);
                }
            }
        }

        //--------------------------------------------------------------------------
        /*!
            \brief Farbmarkierung.
        */
        public AcctStmtEntryFlag Flag
        {
            get { return m_nFlag; }
            set
            {
                if (value != m_nFlag)
                {
                    m_nFlag = value;
                    SetDirty(false);
                }
            }
        }

        //--------------------------------------------------------------------------
        /*!
            \brief Scrolls to the next available flag and sets the entry read.
        */
        public void NextFlag()
        {
            // BeginUpdate and EndUpdate enclose the flag and read-state changes so that both are
            // handled as one update.
            BeginUpdate();

            AcctStmtEntryFlag nFlag = this.Flag;
            // OK moves to Red, and Red or any other flag, None included, moves to OK; e.g. Blue,
            // then OK, then Red, then OK.
            if (nFlag == AcctStmtEntryFlag.OK)
                Flag = AcctStmtEntryFlag.Red;
            else
                Flag = AcctStmtEntryFlag.OK;

            ReadStatus = true;

            EndUpdate();
        }

        //--------------------------------------------------------------------------
        public void Check()
        {
            BeginUpdate();

            // Only a missing flag is replaced; an existing color flag is kept while the entry is
            // still marked as read.
            if (this.Flag == AcctStmtEntryFlag.None)
                Flag = AcctStmtEntryFlag.OK;

            ReadStatus = true;

            EndUpdate();
        }

        //--------------------------------------------------------------------------
        public bool EnableCheckAll
        {
            // True exactly when Check would change something: the flag is None or the entry is
            // unread.
            get { return this.m_nFlag == AcctStmtEntryFlag.None || !m_fReadStatus; }
        }

        //--------------------------------------------------------------------------
        /*!
            \brief The entry itself, as the payment of the forms and lists.
        */
        public Paymt Paymt
        {
            get { return this; }
        }

        //--------------------------------------------------------------------------
        /*!
            \brief The day of the purchase (e.g. of a card payment); MinValue if unknown.
        */
        public DateTime TransactionDate
        {
            get { return m_tTransactionDate; }
            set { if (value != m_tTransactionDate) { m_tTransactionDate = value; SetDirty(false); } }
        }

        //--------------------------------------------------------------------------
        /*!
            \brief The day the entry counts for in the category totals; MinValue: its entry date.
        */
        public DateTime AnalysisDate
        {
            get { return m_tAnalysisDate; }
            set { if (value != m_tAnalysisDate) { m_tAnalysisDate = value; SetDirty(false); } }
        }

        /*!
            \brief The day the entry counts for: its analysis date, else its entry date; an entry
            dated after today counts today.
        */
        public DateTime GetAnalysisDate(DateTime tToday)
        {
            // Example: with no analysis date and an entry date three days after tToday, tToday is
            // returned; an analysis date before tToday is returned unchanged.
            DateTime tDate = (m_tAnalysisDate != DateTime.MinValue) ? m_tAnalysisDate : m_tEntryDate.ToDateTime();
            return (tDate > tToday) ? tToday : tDate;
        }

        //--------------------------------------------------------------------------
        /*!
            \brief The entry went into a bookkeeping export.
        */
        public bool ExportedToBooks
        {
            get { return m_fExportedToBooks; }
            set { if (value != m_fExportedToBooks) { m_fExportedToBooks = value; SetDirty(false); } }
        }

        //--------------------------------------------------------------------------
        /*!
            \brief The category the categorizer suggests for the entry.
        */
        public string SuggestCategory()
        {
            return SuggestedCategory;
        }

        /*!
            \brief Sets the user category from a picked category (the pseudo categories included).
        */
        public void SelectCategory(Category aCategory)
        {
            // A null category clears the user category; otherwise its full name is stored.
            UserCategory = aCategory?.FullName;
        }

        //--------------------------------------------------------------------------
        /*!
            \brief The third line of the list: the user's notes, else the bank's booking text.
        */
        public string ListTertiaryText
        {
            // Notes win even when they are empty; only null notes fall back to the entry text.
            get { return m_sNotes ?? m_sEntryText; }
        }

        //--------------------------------------------------------------------------
        /*!
            \brief First and last part of a split booking, in the order of the statement.
        */
        public bool FirstInSplit
        {
            get { return _IsSplitEnd(true); }
        }

        public bool LastInSplit
        {
            get { return _IsSplitEnd(false); }
        }

        private bool _IsSplitEnd(bool fFirst)
        {
            // Only split slaves inside a statement can be first or last; masters and plain entries
            // return false.
            if (m_nSplit != AcctStmtEntrySplit.SplitSlave || Stmt == null)
                return false;
            ModelObjectList vSlaves = Stmt.FindSplitSlaves(m_nSplitOID);
            // Compares by reference with the first or last slave in the master's list, in the
            // order FindSplitSlaves returns; an empty list yields false.
            return vSlaves.Count > 0 && vSlaves[fFirst ? 0 : vSlaves.Count - 1] == this;
        }

        //--------------------------------------------------------------------------
        public AcctStmtEntrySplit Split
        {
            get { return m_nSplit; }
        }

        //--------------------------------------------------------------------------
        public int SplitOID
        {
            get { return m_nSplitOID; }
        }

        //--------------------------------------------------------------------------
        public int SplitCount
        {
            get
            {
                // Count and index share one transient field, and each getter returns it only for
                // the matching role and 0 otherwise; setting SplitIndex on a master therefore
                // changes its SplitCount.
                return (m_nSplit == AcctStmtEntrySplit.SplitMaster) ? m_nSplitIndexOrSplitCount : 0;
            }
            internal set
            {
                m_nSplitIndexOrSplitCount = value;
            }
        }

        //--------------------------------------------------------------------------
        public int SplitIndex
        {
            get
            {
                return (m_nSplit == AcctStmtEntrySplit.SplitSlave) ? m_nSplitIndexOrSplitCount : 0;
            }
            internal set
            {
                m_nSplitIndexOrSplitCount = value;
            }
        }

        //--------------------------------------------------------------------------
        /*!
            \brief Balance after this statement line has been processed.
        */
        public decimal EntryBalance
        {
            get { return m_dEntryBalance; }
        }

        //--------------------------------------------------------------------------
        /*!
            \brief Balance of account before this statement line has been processed.
        */
        public decimal PreEntryBalance
        {
            // Removes this line's signed value: with EntryBalance 100 and a debit of 30 (DecValue
            // -30), the balance before the line was 130.
            get { return m_dEntryBalance - this.DecValue; }
        }

        //--------------------------------------------------------------------------
        /*!
            \brief Tagessaldo nach Verarbeitung dieser Kontoauszugsbuchung.
        */
        public decimal EntryDayBalance
        {
            get { return m_dEntryDayBalance; }
        }

        //--------------------------------------------------------------------------
        public bool IsSalary
        {
            get
            {
                // Besides the exact purpose codes, the packed and lower-cased purpose is searched
                // for the listed words as substrings, so longer words that contain one of them
                // also match.
                string s = this.PaymtPurpose.Pack().ToLower();
                return (this.PurposeCode == "BONU"
                     || this.PurposeCode == "PENS"
                     || this.PurposeCode == "PAYR"
                     || this.PurposeCode == "SALA"
                     || s.IndexOf("lohn") >= 0
                     || s.IndexOf("gehalt") >= 0
                     || s.IndexOf("rente") >= 0
                     || s.IndexOf("pension") >= 0
                     || s.IndexOf("sold") >= 0);
            }
        }

        //--------------------------------------------------------------------------
        /*!
            \brief Create an AcctStmtEntry from a SwiftStatementLine.
        */
        static public AcctStmtEntry ImportStmtLine(Acct aAcct, SwiftStatementLine aStmtLine)
        {
            // LoadStmtLine fills the base payment data first; the statement fields are then set
            // through the properties, which pass the texts through Model.Trim.
            AcctStmtEntry aStmtEntry = new AcctStmtEntry(aAcct.Model);
            aStmtEntry.LoadStmtLine(aAcct, aStmtLine);

            aStmtEntry.EntryDate = aStmtLine.EntryDate;
            aStmtEntry.ValueDate = aStmtLine.ValueDate;
            aStmtEntry.TransactionCode = AcctStmtEntryHelper.GetTranCodeFromStmtLine(aStmtLine);
            aStmtEntry.EntryText = aStmtLine.EntryText;
            aStmtEntry.Primanota = aStmtLine.PrimaNotaNo;
            aStmtEntry.BankRef = aStmtLine.BankRef;
            return aStmtEntry;
        }

        //--------------------------------------------------------------------------
        static public AcctStmtEntry FromCamtEntry(
            Model aModel, 
            Galvira.Sepa.SepaStatementEntry aCamtNtry,
            Galvira.Sepa.SepaTransactionDetails aCamtTx,
            bool fSplit)
        {
            // LoadCamtEntry fills the base payment data; the camt booking and value dates then
            // become the entry and value dates.
            var aStmtEntry = new AcctStmtEntry(aModel);
            aStmtEntry.LoadCamtEntry(aCamtNtry, aCamtTx, fSplit);

            aStmtEntry.EntryDate = new SwiftDate(aCamtNtry.BookingDate);
            aStmtEntry.ValueDate = new SwiftDate(aCamtNtry.ValueDate);

            string sText = Model.Trim(aCamtNtry.AdditionalEntryInformation);

            // Cut the entry text at the first ';' or at the maximum length
            if (sText != null)
            {
                // Only text longer than 35 characters is cut: at the first ';' if it lies within
                // 35 characters, else at 35. A 50-character text with ';' at index 20 keeps 20
                // characters, and with ';' at 40 or no ';' it keeps 35; shorter text keeps any
                // ';'.
                if (sText.Length > MAXENTRYTEXTLENGTH)
                {
                    int nParseHack = sText.IndexOf(';');
                    if (nParseHack < 0 || nParseHack > MAXENTRYTEXTLENGTH)
                        nParseHack = MAXENTRYTEXTLENGTH;
                    sText = sText.Substring(0, nParseHack);
                }
                aStmtEntry.EntryText = Model.Trim(sText);
            }

            // Try to fill TransactionCode field
            string sBankTransactionCode = Model.Trim(aCamtTx.BankTransactionCode) 
                                          ?? Model.Trim(aCamtNtry.BankTransactionCode);
            // The transaction-level code is preferred over the entry-level one. It is split at
            // '+': the first part is the domain code, the second the family code, and a third part
            // becomes the primanota; e.g. 'A+B+C' gives domain A, family B and primanota C, and
            // 'A' alone gives no family.
            if (sBankTransactionCode != null)
            {
                string[] vsParts = sBankTransactionCode.Split('+');
                string sDomainCode = Model.Trim(vsParts[0]);
                string sFamilyCode = null;
                if (vsParts.Length >= 2)
                    sFamilyCode = Model.Trim(vsParts[1]);

                aStmtEntry.TransactionCode = AcctStmtEntryHelper.GetTranCodeFromStmtLine(
                                                    sFamilyCode, sDomainCode);

                if (vsParts.Length >= 3)
                    aStmtEntry.Primanota = Model.Trim(vsParts[2]);
            }

            // The bank reference is taken from the transaction id, then the transaction's servicer
            // reference, then the entry's servicer reference. 'NONREF' counts as missing at every
            // step, and if all are missing BankRef stays unset.
            string sBankRef = Model.Trim(aCamtTx.TransactionIdentification);
            if (sBankRef == null || sBankRef == "NONREF")
                sBankRef = Model.Trim(aCamtTx.AccountServicerReference);
            if (sBankRef == null || sBankRef == "NONREF")
                sBankRef = Model.Trim(aCamtNtry.AccountServicerReference);
            if (sBankRef != null && sBankRef != "NONREF")
                aStmtEntry.BankRef = sBankRef;
            // Missing or unknown status codes make the entry Booked through the BookingStatusCode
            // setter.
            aStmtEntry.BookingStatusCode = aCamtNtry.Status;
            return aStmtEntry;
        }

        //--------------------------------------------------------------------------
        public bool IsDuplicate(AcctStmtEntry aStmtEntry)
        {
            // The base comparison must hold first. Dates rule out a duplicate only when both sides
            // have one and the two differ; primanota and bank reference are compared with
            // PrettyMuchTheSame.
            if (!base.IsDuplicate(aStmtEntry))
                return false;

            if (!aStmtEntry.m_tEntryDate.IsNull && !this.m_tEntryDate.IsNull
             && aStmtEntry.m_tEntryDate != this.m_tEntryDate)
                return false;

            if (!aStmtEntry.m_tValueDate.IsNull && !this.m_tValueDate.IsNull
             && aStmtEntry.m_tValueDate != this.m_tValueDate)
                return false;

            if (!Util.PrettyMuchTheSame(aStmtEntry.m_sPrimanota, this.m_sPrimanota, true))
                return false;

            if (!Util.PrettyMuchTheSame(aStmtEntry.m_sBankRef, this.m_sBankRef, true))
                return false;

            return true;
        }

        //--------------------------------------------------------------------------
        public override int Match(Paymt aPaymt)
        {
            // Points are added only to a positive base score and only against another statement
            // entry. Each equal date, an equal transaction code, and similar entry text, primanota
            // or bank reference adds one point, so at most six points are added.
            int nMatch = base.Match(aPaymt);

            AcctStmtEntry aStmtEntry = aPaymt as AcctStmtEntry;
            if (aStmtEntry != null && nMatch > 0)
            {
                if (aStmtEntry.m_tEntryDate == this.m_tEntryDate)
                    nMatch++;

                if (aStmtEntry.m_tValueDate == this.m_tValueDate)
                    nMatch++;

                if (aStmtEntry.m_nTransactionCode == this.m_nTransactionCode)
                    nMatch++;

                if (Util.PrettyMuchTheSame(aStmtEntry.m_sEntryText, this.m_sEntryText, false))
                    nMatch++;

                if (Util.PrettyMuchTheSame(aStmtEntry.m_sPrimanota, this.m_sPrimanota, false))
                    nMatch++;

                if (Util.PrettyMuchTheSame(aStmtEntry.m_sBankRef, this.m_sBankRef, false))
                    nMatch++;
            }
            return nMatch;
        }

        //--------------------------------------------------------------------------
        public override bool MatchSearchTerm(string sSearch)
        {
            // After the base search, entry text, notes and bank reference are searched
            // case-insensitively as substrings by lower-casing both sides.
            if (base.MatchSearchTerm(sSearch))
                return true;

            sSearch = sSearch.ToLower();
            string s;
            if (m_sEntryText != null)
            {
                s = m_sEntryText.ToLower();
                if (s.IndexOf(sSearch) >= 0)
                    return true;
            }
            if (m_sNotes != null)
            {
                s = m_sNotes.ToLower();
                if (s.IndexOf(sSearch) >= 0)
                    return true;
            }
            if (m_sBankRef != null)
            {
                s = m_sBankRef.ToLower();
                if (s.IndexOf(sSearch) >= 0)
                    return true;
            }

            return false;
        }

        //--------------------------------------------------------------------------
        public override object GetTableValue(string sColumnTag)
        {
            object aValue = null;

            switch (sColumnTag)
            {
                case "EntryDate":
                    // Null dates give null cells instead of a converted date.
                    aValue = EntryDate.IsNull ? null : (object)EntryDate.ToDateTime();
                    break;
                case "ValueDate":
                    aValue = ValueDate.IsNull ? null : (object)ValueDate.ToDateTime();
                    break;
                case "EntryText":
                    aValue = this.Model.AutoSentenceCaps(this.EntryText);
                    break;
                case "BankRef":
                    aValue = this.BankRef;
                    break;
                case "Primanota":
                    // The Primanota field is shown under three columns depending on account type:
                    // as primanota for bank accounts, as receipt for cash accounts and as
                    // transaction status for PayPal accounts; other types get null.
                    aValue = (this.Acct.AcctType == AcctTypes.Bank) ? this.Primanota : null;
                    break;
                case "Receipt":
                    aValue = (this.Acct.AcctType == AcctTypes.Cash) ? this.Primanota : null;
                    break;
                case "PayPalTxnStatus":
                    aValue = (this.Acct.AcctType == AcctTypes.PayPal) ? this.Primanota : null;
                    break;
                case "Notes":
                    aValue = this.Notes;
                    break;
                case "EntryBalance":
                    aValue = this.EntryBalance;
                    break;
                case "EntryDayBalance":
                    aValue = EntryDayBalance;
                    break;
                case "TransactionCode":
                    aValue = TransactionText;
                    break;
                case "BookingStatusCode":
                    aValue = this.BookingStatusCode;
                    break;
                // FlagIcon and SplitIcon return the raw enum values, and the Flag column returns
                // the default description, not the wallet's own flag text.
                case "FlagIcon":
                    aValue = Flag;
                    break;
                case "SplitIcon":
                    aValue = Split;
                    break;
                case "Flag":
                    aValue = AcctStmtEntryFlagConverter.GetDescription(this.Flag);
                    break;
                default:
                    aValue = base.GetTableValue(sColumnTag);
                    break;
            }
            return aValue;
        }

        //--------------------------------------------------------------------------
        protected override PaymtSchema GetReportSchema()
        {
            // The report layout depends on the account type and on whether the account is online.
            var aAcct = this.Acct;
            return Model.PaymtSchemas.GetStmtEntrySchema(aAcct.AcctType, 
                                                         aAcct.IsOnlineAccount);
        }

        //--------------------------------------------------------------------------
        protected override void OnDecValueChanged(decimal dOldDecValue)
        {
            // Only an entry inside a statement moves the account's statement balance, by the
            // difference of the signed values; e.g. changing a debit from 50 to 80 (-50 to -80)
            // lowers it by 30. SwiftDate.NullDate is passed along with the new balance.
            if (this.Stmt != null)
            {
                decimal dDelta = this.DecValue - dOldDecValue;
                this.Acct.SetStmtBalance(this.Acct.StmtBalanceValue + dDelta, SwiftDate.NullDate);
            }
        }

        //--------------------------------------------------------------------------
        protected override string OnGetDefaultPaymtText()
        {
            // Cash accounts get a fixed income or expense text depending on the side; other
            // accounts use the bank's entry text, else the transaction text.
            if (this.Acct != null && this.Acct.AcctType == AcctTypes.Cash)
            {
                // manual income
                if (!this.Debit)
                    return Txt.Get("AcctStmtEntry_CashIncome");
                else
                    return Txt.Get("AcctStmtEntry_CashExpense");
            }
            else if (this.m_sEntryText != null)
                // statement entry
                return m_sEntryText;
            else
                return this.TransactionText;
        }

        //--------------------------------------------------------------------------
        internal override void AddCategoryTokens(System.Collections.Generic.List<string> vsTokens)
        {
            base.AddCategoryTokens(vsTokens);
            // Keywords of the entry text are added to the base tokens, which is why the EntryText
            // setter signals a token change.
            CategoryRule.ExtractKeywords(this.m_sEntryText, vsTokens);
        }

        //--------------------------------------------------------------------------
        public override bool IsEmphasized
        {
            // Unread entries are emphasized, and every status other than Booked, such as pending
            // or information-only, is shown as a ghost.
            get { return !m_fReadStatus; }
        }
        public override bool IsGhost
        {
            get { return m_nBookingStatus != AcctStmtEntryStatus.Booked; }
        }

        //--------------------------------------------------------------------------
        internal void SetEntryBalance(decimal dEntryBalance, decimal dEntryDayBalance)
        {
            // The caller supplies both balances in one call, so they are always set together.
            m_dEntryBalance = dEntryBalance;
            m_dEntryDayBalance = dEntryDayBalance;
            // this is transient, do not dirty
        }

        //--------------------------------------------------------------------------
        public override string ToString()
        {
            // Short text for debugging: the signed amount and the entry date in ANSI format.
            return "{ Amount=" + Model.FormatAmount(this.DecValue, this.CurrencyDecimals)
                   + " EntryDate=" + this.m_tEntryDate.ToString(SwiftDateFormat.Ansi)
                   + " }";
        }

        //--------------------------------------------------------------------------
        internal void SetSplit(AcctStmtEntrySplit nSplit, int nSplitOID)
        {
            // Sets only the role and the master OID; SplitIndex and SplitCount are set separately
            // through their internal setters.
            m_nSplit = nSplit;
            m_nSplitOID = nSplitOID;
            SetDirty(false);
        }
    }
    //////////////////////////////////////////////////////////////////////////////

    // a flag and its text, as the flag pickers list them
    public sealed class AcctStmtEntryFlagItem
    {
        public AcctStmtEntryFlagItem(AcctStmtEntryFlag nFlag, string sDescription)
        {
            Flag = nFlag;
            Description = sDescription;
        }

        public AcctStmtEntryFlag Flag { get; }
        public string Description { get; }
    }

    // hosts helper functions for translation etc. of AcctStmtEntryFlag 
    public static class AcctStmtEntryFlagConverter
    {
        // the wallet's own text of a flag, stored in its settings; the default text without one
        public static string GetDescription(Model aModel, AcctStmtEntryFlag nFlag)
        {
            // The settings key is 'AcctStmtEntryFlag_' plus the enum name, e.g.
            // 'AcctStmtEntryFlag_Red'; a null setting falls back to the translated default.
            return aModel.Settings.GetValue("AcctStmtEntryFlag_" + nFlag.ToString()) ?? GetDescription(nFlag);
        }

        // null or an empty text goes back to the default text
        public static void SetDescription(Model aModel, AcctStmtEntryFlag nFlag, string sDescription)
        {
            if (String.IsNullOrEmpty(sDescription))
                sDescription = null;
            aModel.Settings.SetValue("AcctStmtEntryFlag_" + nFlag.ToString(), sDescription);
        }

        public static string GetDefaultDescription(AcctStmtEntryFlag nFlag)
        {
            // Same as the one-argument GetDescription, so the wallet's settings are ignored.
            return GetDescription(nFlag);
        }

        // all flags with the wallet's texts; a choice text puts a "no flag" item (_Undefined) first
        public static AcctStmtEntryFlagItem[] GetAllFlagItems(Model aModel, string sNoFlagChoice)
        {
            List<AcctStmtEntryFlagItem> vItems = new List<AcctStmtEntryFlagItem>();
            // With a choice text the list has nine items, with _Undefined first; without one it
            // has eight, in GetAllValues order.
            if (sNoFlagChoice != null)
                vItems.Add(new AcctStmtEntryFlagItem(AcctStmtEntryFlag._Undefined, sNoFlagChoice));
            foreach (AcctStmtEntryFlag nFlag in GetAllValues())
                vItems.Add(new AcctStmtEntryFlagItem(nFlag, GetDescription(aModel, nFlag)));
            return vItems.ToArray();
        }

        // full text
        public static string GetDescription(AcctStmtEntryFlag nFlag)
        {
            // Values outside the eight listed, such as _Undefined, give null.
            switch (nFlag)
            {
                case AcctStmtEntryFlag.None: return Txt.Get("AcctStmtEntryFlag_None");
                case AcctStmtEntryFlag.OK: return Txt.Get("AcctStmtEntryFlag_OK");
                case AcctStmtEntryFlag.Red: return Txt.Get("AcctStmtEntryFlag_Red");
                case AcctStmtEntryFlag.Blue: return Txt.Get("AcctStmtEntryFlag_Blue");
                case AcctStmtEntryFlag.Yellow: return Txt.Get("AcctStmtEntryFlag_Yellow");
                case AcctStmtEntryFlag.Green: return Txt.Get("AcctStmtEntryFlag_Green");
                case AcctStmtEntryFlag.Gray: return Txt.Get("AcctStmtEntryFlag_Gray");
                case AcctStmtEntryFlag.Purple: return Txt.Get("AcctStmtEntryFlag_Purple");
            }
            return null;
        }

        // array of all values
        public static AcctStmtEntryFlag[] GetAllValues()
        {
            // A new array is built on each call, so a caller can change it without affecting other
            // callers; this order is the order of pickers and descriptions.
            AcctStmtEntryFlag[] avFlags = {
                AcctStmtEntryFlag.None,
                AcctStmtEntryFlag.OK,
                AcctStmtEntryFlag.Red,
                AcctStmtEntryFlag.Blue,
                AcctStmtEntryFlag.Yellow,
                AcctStmtEntryFlag.Green,
                AcctStmtEntryFlag.Gray,
                AcctStmtEntryFlag.Purple,
            };
            return avFlags;
        }

        // array of all translations
        public static string[] GetAllDescriptions()
        {
            // Uses the default texts in GetAllValues order, not the wallet's own flag texts.
            AcctStmtEntryFlag[] avFlags = GetAllValues();

            string[] asDescriptions = new string[avFlags.Length];
            for (int i = 0; i < avFlags.Length; i++)
                asDescriptions[i] = GetDescription(avFlags[i]);

            return asDescriptions;
        }
    };
    //////////////////////////////////////////////////////////////////////////////

    // hosts helper functions for translation etc. of AcctStmtEntrySplit 
    public static class AcctStmtEntrySplitConverter
    {
        // full text
        public static string GetDescription(AcctStmtEntrySplit nSplit)
        {
            // Only master and slave have texts; None gives null.
            switch (nSplit)
            {
                case AcctStmtEntrySplit.SplitMaster: return Txt.Get("AcctStmtEntrySplit_SplitMaster");
                case AcctStmtEntrySplit.SplitSlave: return Txt.Get("AcctStmtEntrySplit_SplitSlave");
            }
            return null;
        }
    };
    //////////////////////////////////////////////////////////////////////////////
}
