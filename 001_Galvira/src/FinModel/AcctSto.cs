using System;
using System.Globalization;
using System.Xml;
using Galvira.FinTS;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
    #region Classes: AcctSto
    /// <summary>
    /// AcctSto models a standing payment.  It implements ISubmitOrder so it can be submitted
    /// to the outbox as an order.
    /// </summary>
    public class AcctSto : Paymt, ISubmitOrder
    {
        private AcctStoState m_nState;
        private Int32 m_nOutboxOID;
        private SwiftDate m_tNextScheduledDate;
        private SwiftDate m_tExecuteFirstTimeOn;
        private AcctStoTimeUnit m_nTimeUnit;
        private Int32 m_nPeriodLen;
        private Int32 m_nExecDay;
        private SwiftDate m_tLastScheduledDate;
        private Int32 m_nOutlookOID;      // not stored

        #region Construction
        /// <summary>
        /// Constructor for an empty standing payment.
        /// </summary>
        public AcctSto(Model aModel)
            : base(aModel)
        {
            m_nState = AcctStoState.Local;
            m_nTimeUnit = AcctStoTimeUnit.Month;
            m_nPeriodLen = 1;
            m_tExecuteFirstTimeOn = SwiftDate.Now;
            m_nExecDay = m_tExecuteFirstTimeOn.Day;
        }

        /// <summary>
        /// Constructor for a debit or credit for the specified account entry.
        /// </summary>
        public AcctSto(Acct aAcct, Boolean fDebit)
            : this(aAcct.Model)
        {
            Acct = aAcct;
            CurrencyCode = aAcct.Currency;
            Debit = fDebit;
        }

        /// <summary>
        /// Constructor for a standing payment based on a given single payment or statement entry.
        /// This is useful for a standing order based on an historical payment.
        /// </summary>
        public AcctSto(Paymt aPaymt)
            : base(aPaymt)
        {
            m_nState = AcctStoState.Local;

            AcctStmtEntry aStmtEntry = aPaymt as AcctStmtEntry;
            AcctSto aStoSource = aPaymt as AcctSto;
            if (aStoSource != null)
            {
                m_tExecuteFirstTimeOn = aStoSource.ExecuteFirstTimeOn;
                m_nTimeUnit = aStoSource.TimeUnit;
                m_nPeriodLen = aStoSource.PeriodLen;
                m_nExecDay = aStoSource.ExecDay;
                m_tLastScheduledDate = aStoSource.LastScheduledDate;
                m_tNextScheduledDate = aStoSource.NextScheduledDate;
            }
            else
            {
                if (aStmtEntry != null)
                    m_tExecuteFirstTimeOn = aStmtEntry.EntryDate;
                else
                    m_tExecuteFirstTimeOn = SwiftDate.Now;

                m_nTimeUnit = AcctStoTimeUnit.Month;
                m_nPeriodLen = 1;
                m_nExecDay = m_tExecuteFirstTimeOn.Day;
            }
        }

        /// <summary>
        /// Constructor for a standing payment based on an abstract payment template.
        /// </summary>
        public AcctSto(IPaymtTemplate aPaymtTemplate, PaymtClass nClass, Boolean fDebit)
            : base(aPaymtTemplate, nClass, fDebit)
        {
            m_nState = AcctStoState.Local;

            AcctStmtEntry aStmtEntry = aPaymtTemplate as AcctStmtEntry;
            AcctSto aStoSource = aPaymtTemplate as AcctSto;
            if (aStoSource != null)
            {
                m_tExecuteFirstTimeOn = aStoSource.ExecuteFirstTimeOn;
                m_nTimeUnit = aStoSource.TimeUnit;
                m_nPeriodLen = aStoSource.PeriodLen;
                m_nExecDay = aStoSource.ExecDay;
                m_tLastScheduledDate = aStoSource.LastScheduledDate;
                m_tNextScheduledDate = aStoSource.NextScheduledDate;
            }
            else
            {
                if (aStmtEntry != null)
                    m_tExecuteFirstTimeOn = aStmtEntry.EntryDate;
                else
                    m_tExecuteFirstTimeOn = SwiftDate.Now;

                m_nTimeUnit = AcctStoTimeUnit.Month;
                m_nPeriodLen = 1;
                m_nExecDay = m_tExecuteFirstTimeOn.Day;
            }
        }

        /// <summary>
        /// Binary constructor.
        /// </summary>
        internal AcctSto(Model aModel, Acct aAcct, PersistBinData aBinData)
            : base(aModel, aAcct, aBinData)
        {
            // The read order must match WriteBin exactly, field for field, or every later value in
            // the stream shifts.
            m_nState = (AcctStoState)aBinData.ReadInt32();
            m_nOutboxOID = aBinData.ReadInt32();
            m_tExecuteFirstTimeOn = aBinData.ReadSwiftDate();
            m_nTimeUnit = (AcctStoTimeUnit)aBinData.ReadInt32();
            m_nPeriodLen = aBinData.ReadInt32();
            m_nExecDay = aBinData.ReadInt32();
            m_tLastScheduledDate = aBinData.ReadSwiftDate();
            m_tNextScheduledDate = aBinData.ReadSwiftDate();

            // A reserved integer and flag are read and thrown away, to keep the stream layout
            // aligned with WriteBin.
            aBinData.ReadInt32();
            aBinData.ReadBool();
        }

        /// <summary>
        /// Binary serializer.
        /// </summary>
        internal override void WriteBin(PersistBinData aBinData)
        {
            base.WriteBin(aBinData);

            aBinData.WriteInt32((Int32)m_nState);
            aBinData.WriteInt32(m_nOutboxOID);
            aBinData.WriteSwiftDate(m_tExecuteFirstTimeOn);
            aBinData.WriteInt32((Int32)m_nTimeUnit);
            aBinData.WriteInt32(m_nPeriodLen);
            aBinData.WriteInt32(m_nExecDay);
            aBinData.WriteSwiftDate(m_tLastScheduledDate);
            aBinData.WriteSwiftDate(m_tNextScheduledDate);

            // These placeholder values keep the record length that the binary constructor expects
            // to read back.
            aBinData.WriteInt32(0);
            aBinData.WriteBool(false);
        }

        /// <summary>
        /// Copies the properties of a given standing order received from the bank into this object.
        /// </summary>
        internal void ImportFinSto(FinSto aFinSto)
        {
            ImportFinRemitt(aFinSto);
            ImportFinStoDetails(aFinSto.Details);

            SwiftDate tNextScheduledDate = aFinSto.ScheduledDate;
            // A due date from the bank is kept only if it is today or later; a date in the past is
            // ignored, and the next date is left as it was.
            if (tNextScheduledDate >= SwiftDate.Now)
            {
                NextScheduledDate = tNextScheduledDate;
                Reschedule();
            }
            // ScheduledDate belongs to single payments; it is cleared here so that
            // NextScheduledDate is the only date held for a standing order.
            ScheduledDate = SwiftDate.NullDate;

            // Passing false to SetDirty here and in ImportFinStoDetails, unlike the user-facing
            // setters, which pass true; data imported from the bank is probably not meant to count
            // as a user change.
            SetDirty(false);
        }

        /// <summary>
        /// Copies the detail properties of a given standing order received from the bank into
        /// this object.
        /// </summary>
        internal void ImportFinStoDetails(FinStoDetails aDetails)
        {
            m_tExecuteFirstTimeOn = aDetails.ExecuteFirstTimeOn;
            switch (aDetails.TimeUnit)
            {
                case FinStoTimeUnit.Month: m_nTimeUnit = AcctStoTimeUnit.Month; break;
                case FinStoTimeUnit.Week: m_nTimeUnit = AcctStoTimeUnit.Week; break;
                // Any bank time unit other than month or week maps to Null, which makes
                // _ValidateSchedule reject the schedule.
                default: m_nTimeUnit = AcctStoTimeUnit.Null; break;
            }
            m_nPeriodLen = aDetails.PeriodLen;
            m_nExecDay = aDetails.ExecDay;

            SwiftDate tLastScheduledDate = aDetails.LastScheduledDate;
            m_tLastScheduledDate = tLastScheduledDate;

            SetDirty(false);
        }
        #endregion

        #region IPaymt Members
        /// <inheritdoc/>
        public override Boolean IsLocal
        {
            // State is a set of flags, so Local counts even when Warning is set along with it.
            get { return (m_nState & AcctStoState.Local) != AcctStoState.Null; }
        }

        /// <inheritdoc/>
        public override PaymtType Type
        {
            get { return Debit ? PaymtType.StandingExpense : PaymtType.StandingIncome; }
        }

        /// <inheritdoc/>
        public override Boolean IsEmphasized
        {
            get { return IsDue(SwiftDate.Now); }
        }

        /// <summary>
        /// Returns true if the standing payment is due at the given date.
        /// </summary>
        public Boolean IsDue(SwiftDate tDate)
        {
            // The order is due only while it is local and its next date is today or earlier; an
            // order held by the bank is never flagged as due.
            return ((m_nState & AcctStoState.Local) != AcctStoState.Null)
                    && (!NextScheduledDate.IsNull)
                    && (NextScheduledDate <= tDate);
        }

        /// <inheritdoc/>
        public override PaymtIcon Icon
        {
            get
            {
                PaymtIcon nIcon = PaymtIcon.Null;
                Boolean fWarning = ((m_nState & AcctStoState.Warning) != AcctStoState.Null);
                switch (m_nState & AcctStoState.All)
                {
                    case AcctStoState.Local:
                    {
                        nIcon = PaymtIcon.Paymt;
                        // A local draft that has a class but cannot create an order of that class
                        // shows a warning overlay.
                        if ((Class != PaymtClass.None) && (CanCreateOrder(Class) == false))
                            nIcon |= PaymtIcon.OverlayWarn;
                        break;
                    }
                    case AcctStoState.OutboxSetupSto:
                    case AcctStoState.OutboxModifySto:
                    case AcctStoState.OutboxCancelSto:
                    {
                        nIcon = PaymtIcon.Remitt;
                        if (fWarning)
                            nIcon |= PaymtIcon.OverlayWarn;
                        else
                            nIcon |= PaymtIcon.OverlaySync;
                        break;
                    }
                    case AcctStoState.Bank:
                    {
                        nIcon = PaymtIcon.Remitt;
                        if (fWarning)
                            nIcon |= PaymtIcon.OverlayWarn;
                        break;
                    }
                }

                return nIcon;
            }
        }

        /// <summary>
        /// The text of the type of the standing payment.
        /// </summary>
        public override String TypeCaption
        {
            get
            {
                OutboxOrderType nOrderType = DeriveOrderType();
                if (nOrderType != OutboxOrderType.None)
                    return OutboxOrder.GetOrderTypeText(nOrderType);

                String sTypeCaption = Txt.Get("AcctSto_StoBank");

                if (IsLocal)
                {
                    sTypeCaption = Debit ? Txt.Get("AcctSto_StoLocalDebit") :
                                           Txt.Get("AcctSto_StoLocalCredit");
                }
                else
                {
                    switch (Class)
                    {
                        case PaymtClass.SEPA:
                            nOrderType = Debit ? OutboxOrderType.SepaSetupStandingOrder :
                                                 OutboxOrderType.SepaSetupStandingDirDeb;
                            break;

                        case PaymtClass.DTAUS:
                            if (Debit)
                                nOrderType = OutboxOrderType._UNSUPPORTED_SetupStandingOrder;
                            break;
                    }
                    if (nOrderType != OutboxOrderType.None)
                        sTypeCaption = OutboxOrder.GetOrderTypeText(nOrderType);
                }

                return sTypeCaption;
            }
        }
        #endregion

        #region Public
        /// <summary>
        /// Returns the subclass type of outbox order that is applicable to an order to setup 
        /// this standing payment.
        /// </summary>
        public OutboxOrderType DeriveOrderType()
        {
            // Only local drafts on online accounts can give rise to a setup order; DTAUS credits
            // yield None.
            if (!IsLocal || Acct == null || !Acct.IsOnlineAccount)
                return OutboxOrderType.None;

            OutboxOrderType nOrderType = OutboxOrderType.None;
            switch (Class)
            {
                case PaymtClass.SEPA:
                    nOrderType = Debit ? OutboxOrderType.SepaSetupStandingOrder :
                                         OutboxOrderType.SepaSetupStandingDirDeb;
                    break;

                case PaymtClass.DTAUS:
                    if (Debit)
                        nOrderType = OutboxOrderType._UNSUPPORTED_SetupStandingOrder;
                    break;
            }

            return nOrderType;
        }

        /// <summary>
        /// Gets/sets the state of the standing order.
        /// </summary>
        public AcctStoState State
        {
            get { return m_nState; }
            set
            {
                if (value != m_nState)
                {
                    m_nState = value;
                    SetDirty(false);
                }
            }
        }

        /// <summary>
        /// Takes a standing order found in the statement as one of the person's own.
        /// </summary>
        public void AcceptAutoSto()
        {
            State = (State & ~AcctStoState.AutoCreated) | AcctStoState.Local;
        }

        /// <summary>
        /// Drops a standing order found in the statement.
        /// </summary>
        public void RejectAutoSto()
        {
            Remove();
        }

        /// <summary>
        /// If the standing order has been submitted to the outbox and not suspended, gets the
        /// object ID of the outbox order associated with it.
        /// </summary>
        public Int32 OutboxOID
        {
            get { return m_nOutboxOID; }
            set
            {
                if (value != m_nOutboxOID)
                {
                    m_nOutboxOID = value;
                    SetDirty(false);
                }
            }
        }

        /// <summary>
        /// If the standing order has been submitted to the outbox and not suspended, returns 
        /// the persistent instance of the associated outbox order.
        /// </summary>
        public OutboxOrder GetOutboxOrder()
        {
            if (m_nOutboxOID == 0)
                return null;

            return Model.Outbox.FindOrder(m_nOutboxOID);
        }

        /// <summary>
        /// Gets/sets the date on which the standing payment is to be executed for the first 
        /// time.
        /// </summary>
        public SwiftDate ExecuteFirstTimeOn
        {
            get { return m_tExecuteFirstTimeOn; }
            set
            {
                // The value is also accepted when it equals the stored first date but differs from
                // a cached next date. This clears the cache, so the next read recomputes from the
                // new first date.
                if ((value != m_tExecuteFirstTimeOn)
                    || ((!m_tNextScheduledDate.IsNull) && (value != m_tNextScheduledDate)))
                {
                    m_tExecuteFirstTimeOn = value;
                    m_tNextScheduledDate = SwiftDate.NullDate;
                    SetDirty(true);
                }
            }
        }

        /// <summary>
        /// Gets/sets the time unit of the standing payment.
        /// </summary>
        public AcctStoTimeUnit TimeUnit
        {
            get { return m_nTimeUnit; }
            set
            {
                if (value != m_nTimeUnit)
                {
                    m_nTimeUnit = value;
                    m_tNextScheduledDate = SwiftDate.NullDate;
                    SetDirty(true);
                }
            }
        }

        /// <summary>
        /// Gets/sets the length of the time unit in months for a monthly standing payment.
        /// </summary>
        public Int32 PeriodLen
        {
            get { return m_nPeriodLen; }
            set
            {
                if (value != m_nPeriodLen)
                {
                    m_nPeriodLen = value;
                    m_tNextScheduledDate = SwiftDate.NullDate;
                    SetDirty(true);
                }
            }
        }

        /// <summary>
        /// Gets a human readable string describing the recurring frequency of the standing 
        /// payment.
        /// </summary>
        public String GetFreqString()
        {
            switch (m_nTimeUnit)
            {
                case AcctStoTimeUnit.Month:
                    switch (m_nPeriodLen)
                    {
                        case 1: return Txt.Get("AcctSto_Monthly");
                        case 2: return Txt.Get("AcctSto_BiMonthly");
                        case 3: return Txt.Get("AcctSto_Quarterly");
                        case 6: return Txt.Get("AcctSto_SemiAnnually");
                        case 12: return Txt.Get("AcctSto_Annually");
                        default:
                            // Period lengths that have no named text but lie in 1 to 12 get a
                            // numeric text; anything outside that range falls through to
                            // "unsupported".
                            if ((m_nPeriodLen >= 1) && (m_nPeriodLen <= 12))
                                return Txt.Format("AcctSto_Months", m_nPeriodLen);
                            break;
                    }
                    break;

                case AcctStoTimeUnit.Week:
                    if (m_nExecDay == 0)
                        return Txt.Get("AcctSto_Daily");
                    else if ((m_nPeriodLen > 1) && (m_nPeriodLen <= 52))
                        return Txt.Format("AcctSto_Weeks", m_nPeriodLen);
                    else if (m_nPeriodLen == 1)
                        return Txt.Get("AcctSto_Weekly");
                    break;
            }

            return Txt.Get("AcctSto_Unsupported");
        }

        /// <summary>
        /// Gets/sets the day of the week or month that the Sto is to be executed.
        /// </summary>
        public Int32 ExecDay
        {
            get { return m_nExecDay; }
            set
            {
                if (value != m_nExecDay)
                {
                    m_nExecDay = value;
                    m_tNextScheduledDate = SwiftDate.NullDate;
                    SetDirty(true);
                }
            }
        }

        /// <summary>
        /// Gets a human readable string for the execution day of the standing payment.
        /// </summary>
        public String GetExecDayString()
        {
            return GetExecDayString(m_nTimeUnit, m_nExecDay);
        }

        /// <summary>
        /// The text of an execution day of the time unit, as the order form lists them.
        /// </summary>
        public static String GetExecDayString(AcctStoTimeUnit nTimeUnit, Int32 nExecDay)
        {
            switch (nTimeUnit)
            {
                case AcctStoTimeUnit.Month:
                    if ((nExecDay >= 1) && (nExecDay <= 31))
                        return Txt.Format("AcctSto_MonthDay", nExecDay);
                    if (nExecDay == 97)
                        return Txt.Get("AcctSto_UltimoMinus2");
                    if (nExecDay == 98)
                        return Txt.Get("AcctSto_UltimoMinus1");
                    if (nExecDay == 99)
                        return Txt.Get("AcctSto_Ultimo");
                    break;

                case AcctStoTimeUnit.Week:
                    if (nExecDay == 0)
                        return null;
                    if ((nExecDay >= 1) && (nExecDay <= 7))
                        return DateTimeFormatInfo.CurrentInfo.DayNames[(nExecDay) % 7];
                    break;
            }

            return null;
        }

        public String ExecDayString
        {
            get { return GetExecDayString(); }
        }

        public String FreqShortString
        {
            get { return GetFreqString(); }
        }

        /// <summary>
        /// The order itself, as the payment of the forms and lists.
        /// </summary>
        public Paymt Paymt
        {
            get { return this; }
        }

        /// <summary>
        /// The alarm of the order in Acct.Alarms (not stored with it).
        /// </summary>
        public Int32 OutlookOID
        {
            get { return m_nOutlookOID; }
            set { m_nOutlookOID = value; }
        }

        /// <summary>
        /// The order is kept at the bank.
        /// </summary>
        public Boolean IsBank
        {
            get { return (m_nState & AcctStoState.Bank) != 0; }
        }

        /// <summary>
        /// Its deletion waits in the outbox.
        /// </summary>
        public Boolean IsDeleted
        {
            get { return (m_nState & AcctStoState.OutboxCancelSto) != 0; }
        }

        /// <summary>
        /// The order can be changed unless an order for it waits in the outbox.
        /// </summary>
        public Boolean IsEditable
        {
            get { return (m_nState & (AcctStoState.OutboxSetupSto | AcctStoState.OutboxModifySto | AcctStoState.OutboxCancelSto)) == 0; }
        }

        /// <summary>
        /// The amount per month in the currency, e.g. a quarterly 30.00 gives 10.00.
        /// </summary>
        public Decimal MonthlyValueInCurrency(String sCurrencyCode)
        {
            Decimal dValue = DecValueInCurrency(sCurrencyCode);
            if (m_nPeriodLen <= 0)
                return 0;
            switch (m_nTimeUnit)
            {
                case AcctStoTimeUnit.Month:
                    return dValue / m_nPeriodLen;
                case AcctStoTimeUnit.Week:
                    // A weekly order without execution day runs daily.
                    return (m_nExecDay == 0) ? dValue * 365.25m / 12 : dValue * 52 / 12 / m_nPeriodLen;
            }
            return 0;
        }

        /// <summary>
        /// Gets/sets the last date the standing payment gets executed.
        /// </summary>
        public SwiftDate LastScheduledDate
        {
            get { return m_tLastScheduledDate; }
            set
            {
                if (value != m_tLastScheduledDate)
                {
                    m_tLastScheduledDate = value;

                    // Changing the last date invalidates the cached next date, since the end of
                    // the schedule may now fall before it.
                    m_tNextScheduledDate = SwiftDate.NullDate;
                    SetDirty(false);
                }
            }
        }

        /// <summary>
        /// Gets the next date that the standing order is scheduled to be executed. 
        /// </summary>
        public SwiftDate NextScheduledDate
        {
            get
            {
                SwiftDate tDate = m_tNextScheduledDate;
                // A null cached date is recomputed from today on every read and is not stored.
                // Because of this, every setter that clears m_tNextScheduledDate forces a fresh
                // computation on the next read.
                if (tDate.IsNull)
                    tDate = new SwiftDate(_Schedule(DateTime.Today));
                return tDate;
            }
            private set
            {
                if (value != m_tNextScheduledDate)
                {
                    m_tNextScheduledDate = value;
                    SetDirty(true);
                }
            }
        }

        /// <inheritdoc/>
        public override SwiftDate Date
        {
            get { return NextScheduledDate; }
        }
        #endregion

        #region Overrides of Paymt
        /// <inheritdoc/>
        protected override String OnGetDefaultPaymtText()
        {
            String sPaymtText = TypeCaption;

            AcctStoState nSending = AcctStoState.OutboxSetupSto;
            // Only OutboxSetupSto is tested here, so the outbox order's state text is appended for
            // setup orders only.
            if ((m_nState & nSending) != AcctStoState.Null)
            {
                OutboxOrder aOrder = GetOutboxOrder();
                if (aOrder != null)
                    sPaymtText += " (" + aOrder.StateText + ")";
            }

            // The comparison is exact, so a Local state with a Warning flag set does not get the
            // "prepared" text.
            if ((m_nState == AcctStoState.Local) && (Class != PaymtClass.None))
                sPaymtText += " (" + Txt.Get("AcctSto_Prepared") + ")";

            return sPaymtText;
        }
        #endregion

        #region Management
        /// <summary>
        /// Copies the properties of this standing payment into a new single payment
        /// created based on this one.  If the standing payment has been set for execution
        /// on a certain day, the new Paymt is postdated accordingly.
        /// </summary>
        public AcctPaymt CreatePaymt(PaymtClass nNewPaymtClass, Boolean fNewDebit)
        {
            AcctPaymt aPaymt = new AcctPaymt((IPaymtTemplate)this, nNewPaymtClass, fNewDebit);
            aPaymt.OriginatingSto = this;

            SwiftDate tDate = NextScheduledDate;
            // A single payment created from this order is post-dated only when the next execution
            // lies after today; otherwise it is left unscheduled.
            if (tDate <= SwiftDate.Now)
                tDate = SwiftDate.NullDate;
            aPaymt.ScheduledDate = tDate;

            aPaymt.PaymtPurposeReplacePlaceholders();

            return aPaymt;
        }
        #endregion

        #region FinTS Generation
        /// <inheritdoc/>
        public override XmlDocument CreateOrderXml(OutboxOrderType nOrderType)
        {
            XmlDocument aOrderXml = base.CreateOrderXml(nOrderType);

            switch (nOrderType)
            {
                case OutboxOrderType.CancelStandingOrder:
                case OutboxOrderType.SepaSetupStandingOrder:
                case OutboxOrderType.SepaModifyStandingOrder:
                case OutboxOrderType.SepaCancelStandingOrder:
                case OutboxOrderType.SepaSetupStandingDirDeb:
                case OutboxOrderType.SepaModifyStandingDirDeb:
                case OutboxOrderType.SepaCancelStandingDirDeb:
                    XmlElement aRootElem = aOrderXml.DocumentElement;

                    XmlElement aDetailsElem = aOrderXml.CreateElement("StandingOrder_Details");
                    aRootElem.AppendChild(aDetailsElem);

                    XmlElement aExecFstElem;
                    if (!m_tExecuteFirstTimeOn.IsNull)
                    {
                        aExecFstElem = aOrderXml.CreateElement("Execute_FirstTimeOn");
                        SwiftDate tExecFirstTimeOn = m_tExecuteFirstTimeOn;
                        if ((nOrderType == OutboxOrderType.SepaModifyStandingOrder) 
                            || (nOrderType == OutboxOrderType.SepaModifyStandingDirDeb))
                        {
                            // For modify orders, the first execution sent to the bank is the next
                            // upcoming date, not the original first date, which may already lie in
                            // the past. This call also stores that date in the cache as a side
                            // effect.
                            _RescheduleBank();
                            tExecFirstTimeOn = NextScheduledDate;
                        }
                        aExecFstElem.InnerText = tExecFirstTimeOn.ToString(SwiftDateFormat.None);
                        aDetailsElem.AppendChild(aExecFstElem);
                    }

                    if (m_nTimeUnit != AcctStoTimeUnit.Null)
                    {
                        aExecFstElem = aOrderXml.CreateElement("TimeUnit");
                        // The time unit's enum value is written as a single character, so the
                        // numeric values of AcctStoTimeUnit must be the character codes the bank
                        // expects.
                        aExecFstElem.InnerText = ((Char)m_nTimeUnit).ToString();
                        aDetailsElem.AppendChild(aExecFstElem);
                    }

                    // Zero values are left out of the XML, so a daily weekly order (ExecDay 0) is
                    // sent without an ExecDay element.
                    if (m_nPeriodLen != 0)
                    {
                        aExecFstElem = aOrderXml.CreateElement("PeriodLen");
                        aExecFstElem.InnerText = XmlConvert.ToString(m_nPeriodLen);
                        aDetailsElem.AppendChild(aExecFstElem);
                    }

                    if (m_nExecDay != 0)
                    {
                        aExecFstElem = aOrderXml.CreateElement("ExecDay");
                        aExecFstElem.InnerText = XmlConvert.ToString(m_nExecDay);
                        aDetailsElem.AppendChild(aExecFstElem);
                    }

                    if (!m_tLastScheduledDate.IsNull)
                    {
                        aExecFstElem = aOrderXml.CreateElement("LastScheduledDate");
                        aExecFstElem.InnerText = m_tLastScheduledDate.ToString(SwiftDateFormat.None);
                        aDetailsElem.AppendChild(aExecFstElem);
                    }
                    break;
            }

            return aOrderXml;
        }
        #endregion

        #region AcctSto ISubmitOrder Members
        /// <inheritdoc/>
        public String ValidateOrder(OutboxOrderType nOrderType)
        {
            if (OutboxOrder.GetOrderPaymtClass(nOrderType) == PaymtClass.SEPA)
            {
                // SEPA orders need a valid IBAN and BIC on the account. Acct is not checked for
                // null here.
                if (!SepaIBAN.IsValid(Acct.IBAN) || !SepaBIC.IsValid(Acct.BIC))
                    return Txt.Get("AcctSto_NoSepaOrderAcct");
            }

            return null;
        }

        /// <inheritdoc/>
        public Boolean CanSaveOrder(OutboxOrderType nOrderType)
        {
            return (nOrderType == OutboxOrderType.SepaSetupStandingOrder)
                || (nOrderType == OutboxOrderType.SepaSetupStandingDirDeb);
        }

        /// <inheritdoc/>
        public void SaveOrder(OutboxOrderType nOrderType)
        {
            BeginUpdate();
            Class = OutboxOrder.GetOrderPaymtClass(nOrderType);
            EndUpdate();

            // An order without a parent is added to the account's list of standing orders only
            // once. Later saves find the parent already set.
            if (Parent == null)
                Acct.Stos.Add(this);
        }

        /// <inheritdoc/>
        public Boolean CanSubmitOrder(OutboxOrderType nOrderType)
        {
            if ((Acct != null) && (Acct.SupportsOrder(nOrderType) == false))
                return false;

            return ((nOrderType == OutboxOrderType.SepaSetupStandingOrder)
                    || (nOrderType == OutboxOrderType.SepaModifyStandingOrder)
                    || (nOrderType == OutboxOrderType.SepaCancelStandingOrder)
                    || (nOrderType == OutboxOrderType.SepaSetupStandingDirDeb)
                    || (nOrderType == OutboxOrderType.SepaModifyStandingDirDeb)
                    || (nOrderType == OutboxOrderType.SepaCancelStandingDirDeb)
                    || (nOrderType == OutboxOrderType.CancelStandingOrder));
        }

        /// <inheritdoc/>
        public OutboxOrder SubmitOrder(Outbox aOutbox, OutboxOrderType nOrderType)
        {
            // SaveOrder sets the payment class and adds this order to the account if it has no
            // parent yet. This must happen before CreateOrder, which builds the order XML from the
            // class.
            SaveOrder(nOrderType);

            BeginUpdate();

            OutboxOrder aOrder = CreateOrder(nOrderType);
            // The OID is read only after PostOrder, because it is presumably assigned when the
            // order is posted.
            Model.Outbox.PostOrder(aOrder);
            switch (nOrderType)
            {
                case OutboxOrderType.CancelStandingOrder:
                case OutboxOrderType.SepaCancelStandingOrder:
                case OutboxOrderType.SepaCancelStandingDirDeb:
                    State = AcctStoState.OutboxCancelSto;
                    OutboxOID = aOrder.OID;
                    break;

                case OutboxOrderType.SepaSetupStandingOrder:
                case OutboxOrderType.SepaSetupStandingDirDeb:
                    State = AcctStoState.OutboxSetupSto;
                    OutboxOID = aOrder.OID;
                    break;

                case OutboxOrderType.SepaModifyStandingOrder:
                case OutboxOrderType.SepaModifyStandingDirDeb:
                    State = AcctStoState.OutboxModifySto;
                    OutboxOID = aOrder.OID;
                    break;
            }

            EndUpdate();

            return aOrder;
        }

        /// <inheritdoc/>
        public void OutboxNotify(OutboxOrder aOrder)
        {
            // Remember the state prior to receiving this notify - we'll need it to look up
            // the rest of the associated state.
            BeginUpdate();

            // The outbox state is captured before the switch, because the switch overwrites State.
            // The Deleted and Succeeded branches need the original outbox state to decide where to
            // go.
            AcctStoState nSto = m_nState & AcctStoState.All;

            // Set the state to the state of the outbox order. 
            switch (aOrder.State)
            {
                case OutboxOrderState.Active:
                    // Only the Warning flag changes here; the outbox state bits and OutboxOID are
                    // kept.
                    State &= ~AcctStoState.Warning;
                    break;

                case OutboxOrderState.Sending:
                case OutboxOrderState.Failed:
                    State |= AcctStoState.Warning;
                    break;

                case OutboxOrderState.Deleted:
                    // The cached next date is cleared so that Reschedule below computes it again
                    // for the new state.
                    NextScheduledDate = SwiftDate.NullDate;
                    OutboxOID = 0;
                    OrderID = null;
                    switch (nSto)
                    {
                        case AcctStoState.OutboxSetupSto:
                            // A setup that was withdrawn never reached the bank, so the order goes
                            // back to being a local draft.
                            State = AcctStoState.Local;
                            break;

                        case AcctStoState.OutboxModifySto:
                            // NOTE: Assume that if local state is available, the only changes
                            // made to a banked STO are those made to it in the outbox.  Thus, if
                            // the outbox order is abandoned for a modify, we can treat the bank
                            // STO as valid.
                            State = AcctStoState.Bank | AcctStoState.Warning;
                            break;

                        case AcctStoState.OutboxCancelSto:
                            // NOTE: Assume that if local state is available, the only changes
                            // made to a banked STO are those made to it in the outbox.  Thus, if
                            // the outbox order is abandoned for a cancel, we can treat the bank
                            // STO as valid.
                            State = AcctStoState.Bank;
                            break;
                    }
                    break;

                case OutboxOrderState.Succeeded:
                case OutboxOrderState.SucceededInfo:
                case OutboxOrderState.SucceededWarning:
                    switch (nSto)
                    {
                        case AcctStoState.OutboxSetupSto:
                            OrderID = aOrder.OrderID;
                            State = AcctStoState.Bank;
                            break;

                        case AcctStoState.OutboxModifySto:
                            OutboxOID = 0;
                            OrderID = aOrder.OrderID;
                            State = AcctStoState.Bank;
                            break;

                        case AcctStoState.OutboxCancelSto:
                            // A cancel that succeeded turns the order back into a local draft
                            // without a bank order ID; it is not removed.
                            OutboxOID = 0;
                            OrderID = null;
                            State = AcctStoState.Local;
                            break;
                    }
                    break;
            }

            // Rescheduling runs after the state change, so it picks the Local or Bank branch for
            // the new state.
            Reschedule();
            EndUpdate();
        }
        #endregion

        #region Scheduling
        /// <summary>
        /// Schedules the next execution of the standing payment, using the execution date of the 
        /// previous execution as a starting point.  If the standing payment is still held by the 
        /// bank, then the base date is today.  Otherwise it is assumed that the standing payment 
        /// is held locally, so the aggregated account statement and single payments are checked 
        /// to determine the most recent execution of the standing payment.  If no match is found 
        /// in the account statement or payments, then the base date is today.  When considering 
        /// matches in the account statement, the match window is 15 days before the day of the 
        /// next scheduled execution, since it may be processed by the bank and perhaps then posted 
        /// before the scheduled date.
        /// </summary>
        public void Reschedule()
        {
            if (!_ValidateSchedule())
                return;

            switch (m_nState)
            {
                // This switch compares the full state, so a Local or Bank state with the Warning
                // flag set is not rescheduled. Local orders already given a payment class are left
                // alone as well.
                case AcctStoState.Local:
                    if (Class == PaymtClass.None)
                        _RescheduleLocal();
                    break;

                case AcctStoState.Bank:
                    _RescheduleBank();
                    break;
            }
        }

        /// <summary>
        /// Bumps the date of the next execution of this standing payment, so that the next execution
        /// computed by the Reschedule function will occur after this execution.  This function is 
        /// assumed to be called after this standing payment has already been executed once, and is
        /// held by the bank.  (It does not consult the account statement to be sure it has indeed 
        /// been executed once.)
        /// </summary>
        public void BumpSchedule()
        {
            DateTime tEarliestDate = DateTime.Today;
            switch (m_nTimeUnit)
            {
                case AcctStoTimeUnit.Month:
                    // These 15 and 3 day offsets match the backward windows in _RescheduleLocal.
                    // Any other time unit keeps today as the earliest date.
                    tEarliestDate = tEarliestDate.AddDays(15.0);
                    break;

                case AcctStoTimeUnit.Week:
                    tEarliestDate = tEarliestDate.AddDays(3.0);
                    break;
            }

            Schedule(tEarliestDate);
        }

        /// <summary>
        /// Schedules the next execution of the standing payment, using the earliest date supplied
        /// as a starting point.
        /// </summary>
        /// <param name="tEarliestDate">The earliest possible date of the next scheduled execution.</param>
        public void Schedule(DateTime tEarliestDate)
        {
            if (!_ValidateSchedule())
                return;

            BeginUpdate();
            NextScheduledDate = new SwiftDate(_Schedule(tEarliestDate));
            EndUpdate();
        }
        #endregion

        #region Overrides of PersistentModelObject
        /// <inheritdoc/>
        public override object GetTableValue(string sColumnTag)
        {
            switch (sColumnTag)
            {
                case "ScheduleDetails":
                {
                    String sScheduleFreq = GetFreqString();
                    String sScheduleExecDay = GetExecDayString();
                    return (sScheduleExecDay == null) ? sScheduleFreq
                                                      : Txt.Format("AcctSto_Schedule", 
                                                            sScheduleFreq, sScheduleExecDay);
                }

                case "LastDate":
                    // Null dates are returned as null so that table cells stay empty instead of
                    // showing MinValue.
                    return LastScheduledDate.IsNull ? (Object)null : LastScheduledDate.ToDateTime();

                case "ScheduledDate":
                    // NextScheduledDate is never null here; a finished schedule comes back as
                    // MinValue and is shown as such.
                    return NextScheduledDate.IsNull ? (Object)null : NextScheduledDate.ToDateTime();

                default:
                    return base.GetTableValue(sColumnTag);
            }
        }
        #endregion

        #region Reporting
        /// <inheritdoc/>
        public override ModelDocument CreateReport()
        {
            ModelDocument aReport = base.CreateReport();
            aReport.HeaderText = TypeCaption;
            AddReportScheduleCycle(aReport);
            return aReport;
        }

        /// <summary>
        /// Adds the frequency, and next and last executions of the given standing payment
        /// to the given report document.
        /// </summary>
        protected void AddReportScheduleCycle(ModelDocument aReport)
        {
            aReport.AddSubHeader(Txt.Get("AcctSto_ReportScheduleSubHeader"));
            aReport.AddDictionaryEntry(Txt.Get("AcctSto_ReportScheduleFreqLabel"),
                                        GetFreqString());
            // With no remaining execution, this shows the long date of DateTime.MinValue.
            aReport.AddDictionaryEntry(Txt.Get("AcctSto_ReportScheduleNextDateLabel"),
                                        NextScheduledDate.ToDateTime().ToLongDateString());
            aReport.AddDictionaryEntry(Txt.Get("AcctSto_ReportScheduleExecDayLabel"),
                                        GetExecDayString());
            String sLastDate = m_tLastScheduledDate.IsNull ? String.Empty
                                                            : m_tLastScheduledDate.ToDateTime().ToLongDateString();
            aReport.AddDictionaryEntry(Txt.Get("AcctSto_ReportScheduleLastDateLabel"), sLastDate);
        }
        #endregion

        #region Private
        /// <summary>
        /// Computes the next execution date of the standing payment after the supplied earliest date.
        /// </summary>
        /// <param name="tEarliestDate">The earliest possible date on which the standing payment
        /// can be scheduled.</param>
        /// <returns>The date of the next execution of the standing payment.</returns>
        private DateTime _Schedule(DateTime tEarliestDate)
        {
            if (!_ValidateSchedule())
                return DateTime.MinValue;

            DateTime tScheduledDate = DateTime.MinValue;
            DateTime tExecFirstTimeOn = m_tExecuteFirstTimeOn.ToDateTime();
            DateTime tLastScheduledDate = m_tLastScheduledDate.ToDateTime();

            // Before the first execution, the first-execution date itself is the answer, even if
            // it does not fall on ExecDay or on the weekday.
            if ((tExecFirstTimeOn != DateTime.MinValue) && (tEarliestDate <= tExecFirstTimeOn))
                return tExecFirstTimeOn;

            // If the earliest date lies past the last execution, no execution remains, and
            // MinValue marks "none". Callers wrap MinValue in a SwiftDate and treat it as a null
            // date.
            if ((tLastScheduledDate != DateTime.MinValue) 
                && (tEarliestDate > tLastScheduledDate))
                return DateTime.MinValue;

            switch (m_nTimeUnit)
            {
                case AcctStoTimeUnit.Week:
                    // For weekly orders, ExecDay 0 means daily: the earliest date is returned
                    // unchanged and PeriodLen is not used. GetFreqString and GetExecDayString
                    // treat 0 the same way.
                    if (m_nExecDay == 0)
                        tScheduledDate = tEarliestDate;
                    else
                    {
                        // NOTE: m_nExecDay should be an integer between 1 and 7, where 7
                        // stands for Sunday and is mapped to 0 for the computation.

                        DayOfWeek eDesiredExecDay = (DayOfWeek)(m_nExecDay % 7);
                        tScheduledDate = tEarliestDate;
                        while (tScheduledDate.DayOfWeek != eDesiredExecDay)
                            tScheduledDate = tScheduledDate.AddDays(1.0);
                    }
                    break;

                case AcctStoTimeUnit.Month:
                    Int32 nScheduledYear = tExecFirstTimeOn.Year;
                    Int32 nScheduledMonth = tExecFirstTimeOn.Month;
                    tScheduledDate = _ScheduleForMonth(nScheduledYear, nScheduledMonth, m_nExecDay);
                    // The walk always starts at the month of the first execution and steps forward
                    // by PeriodLen, so the result stays on the cycle of the first date rather than
                    // on the cycle of the earliest date. With a first execution in January,
                    // PeriodLen 3 and an earliest date in May, the steps run January, April, July,
                    // and the result is in July.
                    while (tScheduledDate < tEarliestDate)
                    {
                        // NOTE: m_nPeriodLen should be an integer between 1 and 12.
                        nScheduledMonth += m_nPeriodLen;
                        // A single subtraction of 12 is enough only because _ValidateSchedule caps
                        // PeriodLen at 12 for monthly orders; a larger step would leave the month
                        // out of range for DaysInMonth.
                        if (nScheduledMonth > 12)
                        {
                            nScheduledYear++;
                            nScheduledMonth -= 12;
                        }
                        tScheduledDate = _ScheduleForMonth(nScheduledYear, nScheduledMonth, m_nExecDay);
                    }
                    break;
            }

            // The date found by stepping can also pass the last execution, so the limit is checked
            // a second time after the walk.
            if ((tLastScheduledDate != DateTime.MinValue) && (tScheduledDate > tLastScheduledDate))
                return DateTime.MinValue;

            return tScheduledDate;
        }

        /// <summary>
        /// Validates the properties used to schedule the standing payment.  Must be called
        /// before calling _Schedule.
        /// </summary>
        private Boolean _ValidateSchedule()
        {
            if (m_tExecuteFirstTimeOn.IsNull)
                return false;

            switch (m_nTimeUnit)
            {
                case AcctStoTimeUnit.Month:
                    // For monthly orders, ExecDay must be 1 to 31 or 97 to 99; values above 99
                    // pass this check, and _ScheduleForMonth handles them only through its
                    // formula.
                    if ((m_nPeriodLen == 0) || (m_nPeriodLen > 12))
                        return false;
                    if ((m_nExecDay == 0) || ((m_nExecDay > 31) && (m_nExecDay < 97)))
                        return false;
                    break;

                case AcctStoTimeUnit.Week:
                    if ((m_nPeriodLen == 0) || (m_nPeriodLen > 52))
                        return false;
                    if ((m_nExecDay > 7))
                        return false;
                    break;

                default:
                    // A Null time unit, for example after importing a bank order with an unknown
                    // unit, makes the whole schedule invalid, so NextScheduledDate becomes the
                    // MinValue date.
                    return false;
            }

            // A last execution before the first one would make every schedule empty, so such a
            // schedule is rejected as a whole.
            if ((!m_tLastScheduledDate.IsNull) && (m_tLastScheduledDate < m_tExecuteFirstTimeOn))
                return false;

            return true;
        }

        /// <summary>
        /// Given a year and month and the execution day of the standing payment,
        /// computes the date of execution.  Execution days beyond the length of the
        /// month are clamped to its last day, and the values 97 to 99 count back from
        /// the last day of the month.
        /// </summary>
        private static DateTime _ScheduleForMonth(Int32 nYear, Int32 nMonth, Int32 nExecDay)
        {
            // Execution days 97, 98 and 99 count back 2, 1 and 0 days from the month end; in a
            // 30-day month 97 gives day 28. Days 32 to 96 never reach here through _Schedule,
            // because _ValidateSchedule rejects them first.
            Int32 nDaysInMonth = DateTime.DaysInMonth(nYear, nMonth);
            if (nExecDay > 31)
                nExecDay = nDaysInMonth - (99 - nExecDay);
            else if (nExecDay > nDaysInMonth)
                nExecDay = nDaysInMonth;

            return new DateTime(nYear, nMonth, nExecDay);
        }

        /// <summary>
        /// Reschedules the standing order when it is in the Local state.  This searches
        /// the account statement and single payments to determine whether the standing
        /// order has recently been executed.  There are four possible
        /// states of an executed standing order, which influence the rescheduling date
        /// as follows: 
        /// 1) The standing order is held by the bank.  This is the case in the
        /// _RescheduleBank function.
        /// 2) The standing order is held locally, and its execution has been detected
        /// in the account statement.  This is the case in this function.
        /// 3) The standing order is held locally, and its execution has been detected
        /// as a single payment in the outbox.  This is also the case in this function.
        /// 4) The standing order is held locally, but its execution has not been detected
        /// either on the account statement, or as any single payment in the outbox.  The
        /// schedule is then left unchanged.
        /// </summary>
        private void _RescheduleLocal()
        {
            // The getter never returns a null date; an invalid or finished schedule yields
            // MinValue, which ends the rescheduling here.
            DateTime tScheduledDate = NextScheduledDate.ToDateTime();
            if (tScheduledDate == DateTime.MinValue)
                return;

            // Reduce the scheduled date by the number of days of the execution cycle to 
            // get an estimate of the previous scheduled date.
            switch (m_nTimeUnit)
            {
                case AcctStoTimeUnit.Month:
                    // Stepping back 15 days for monthly orders, or 3 days for weekly ones, gives a
                    // window start for matching. A posting made a little before the due date then
                    // still counts as this execution.
                    tScheduledDate = tScheduledDate.AddDays(-15.0);
                    break;

                case AcctStoTimeUnit.Week:
                    tScheduledDate = tScheduledDate.AddDays(-3.0);
                    break;
            }

            // Find out whether the standing payment has been executed, by looking for
            // matches in the account statement and the single payments.
            SwiftDate tPrevScheduledDate = new SwiftDate(tScheduledDate);
            Boolean fMatch = false;
            AcctStmt aAcctStmt = Acct.Stmt;
            AcctPaymts aPaymts = Acct.Paymts;

            if ((aAcctStmt != null) && !fMatch)
            {
                // The statement is searched first; the outbox payments are searched only when no
                // statement entry matched, so one execution is never counted twice.
                AcctStmtEntry aEntryMatch = aAcctStmt.FindBestMatch(this, tPrevScheduledDate, 5);
                fMatch = (aEntryMatch != null);
            }

            if ((aPaymts != null) && !fMatch)
            {
                AcctPaymt aPaymtMatch = aPaymts.FindBestMatch(this, 5, AcctPaymtState.OutboxRemitt
                                                                      | AcctPaymtState.AdvisedPaymt
                                                                      | AcctPaymtState.PostdatedRemitt
                                                                      | AcctPaymtState.OutboxRemittSent,
                                                                   tPrevScheduledDate, SwiftDate.Now);
                fMatch = (aPaymtMatch != null);
            }

            // If we found a match, then we can reschedule it.
            if (fMatch)
                BumpSchedule();
        }

        /// <summary>
        /// Reschedules the standing order when it is known to still be held at the bank.  The
        /// execution schedule is used to compute the date of the next execution, and we assume
        /// that we're recomputing the execution date because something has changed, so we pick a 
        /// date 1 day out to use as our starting point to recompute from.
        /// </summary>
        private void _RescheduleBank()
        {
            // Starting from tomorrow means an execution due today is not reported again once the
            // order is at the bank.
            Schedule(DateTime.Today.AddDays(1.0));
        }
        #endregion
    }

    #endregion
}
