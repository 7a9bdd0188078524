using System;
using System.Xml.Serialization;
using Galvira.Crypto;
using Galvira.Printing;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.Util;
using Galvira.FinBanks;

namespace Galvira.FinModel
{
    ////////////////////////////////////////////////////////////////////////
    // FinModel.AcctTypes

    [Flags]
    public enum AcctTypes : byte
    {
        /// <summary>
        /// Bit flags for account types; the groups below are ORs of them and must keep to the seven
        /// low bits covered by All.
        /// </summary>
        None = 0,
        Bank = 0x01,        Cash = 0x02,        CreditCard = 0x04,
        Portfolio = 0x08,   Asset = 0x10,       PayPal = 0x20,
        Bitcoin = 0x40,     All = 0x7F,

        /// <summary>
        /// The types of the view models' generation: assets and investments by this list's names,
        /// savings, loans, debit and credit cards and "other" as no type of this list.
        /// </summary>
        Assets = Asset,     Investment = Asset, INVESTMENT = Portfolio,
        Saving = None,      Loan = None,        Other = None,   Debit = None,   Credit = None,

        /// <summary>
        /// Balance and Stmt hold the same set of types.
        /// </summary>
        Balance = Bank | Cash | CreditCard              | PayPal | Bitcoin,
        Stmt    = Bank | Cash | CreditCard              | PayPal | Bitcoin,
        Paymts  = Bank | CreditCard              | PayPal,
        Stos    = Bank | CreditCard              | PayPal,
        Files   = Bank | CreditCard | Portfolio | Asset | Cash | PayPal | Bitcoin,

        OnlineBanking   = Bank | CreditCard | Portfolio | Asset | PayPal,
        Sepa            = Bank,
        Hbci            = Bank | CreditCard | Portfolio | Asset,
        AllFinTS        = Hbci,
        Ebics           = Bank,

        BankCode        = Bank | CreditCard | Portfolio | Asset,
        Currency        = Bank | Cash | CreditCard | Portfolio | Asset | PayPal,
        Country         = Bank | CreditCard | Portfolio | Asset,
        AcctHolder      = Bank | CreditCard | Portfolio | Asset,
        SummaryContent  = Portfolio | Asset,

        // The names the forms use: no type filter, a bank (current) account, a crypto wallet
        // and the groups they test.
        Unspecified     = None,
        OnlineBank      = Bank,
        Crypto          = Bitcoin,
        Giro            = Bank,     CurrentAcct     = Bank,     Checking        = Bank,
        BankAcct        = Bank,     Account         = Bank,
        // The main screen's name for the accounts FinTS serves.
        FinAccount      = AllFinTS,
        CreditCardAcct  = CreditCard,                           PayPalAcct      = PayPal,
        SecuritiesAcct  = Portfolio,PortfolioAcct   = Portfolio,Brokerage       = Portfolio,
        Deposit         = Asset,
        AnyPaymentAcct  = Paymts,   CanDebit        = Paymts,   WithIban        = Sepa,
        ANY_Bal         = Balance,  AccountBalance  = Balance,  BankingAccess   = OnlineBanking,
        CurrentPlusCard = Bank | CreditCard,

        // The older main screen's names: savings, card, offline (internal) and share accounts, the
        // types with a statement, and the types whose details have bank, currency and IBAN fields.
        Savings = Saving,   Visa = CreditCard,  InternalOffline = Cash, Share = Portfolio,
        MainAcctTypes = Stmt,   SepaMasks = BankCode,   MoneyMasks = Currency,  IBanMasks = Sepa
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.OutboxOrderType

    public enum OutboxOrderType
    {
        /// <summary>
        /// Numbers are fixed codes; entries marked _UNSUPPORTED_ keep their number so stored values
        /// keep their meaning.
        /// </summary>
        None = 0,
        _UNSUPPORTED_SingRemitt = 1,
        _UNSUPPORTED_SingDirDeb = 2,
        Reclassification = 3,
        _UNSUPPORTED_EuroPaymt = 4,
        _UNSUPPORTED_SubmitPostdatedSingRemitt = 5,
        CancelPostdatedSingRemitt = 6,
        _UNSUPPORTED_SetupStandingOrder = 7,
        _UNSUPPORTED_ModifyStandingOrder = 8,
        CancelStandingOrder = 9,
        _UNSUPPORTED_SingDirDeb04 = 10,
        SepaSingRemitt = 11,
        _UNSUPPORTED_MultRemitt = 12,
        _UNSUPPORTED_MultDirDeb = 13,
        IntRemitt = 14,
        PrepaidLoad = 15,
        CustMsg = 16,

        SepaSingDirDeb = 17,
        SepaMultRemitt = 18,
        SepaMultDirDeb = 19,
        _UNSUPPORTED_SepaPostdatedSingRemitt = 20,
        SepaSetupStandingOrder = 21,
        SepaModifyStandingOrder = 22,
        SepaCancelStandingOrder = 23,
        SepaCancelPostdatedSingRemitt = 24,
        SepaCancelPostdatedSingDirDeb = 25,
        MultIntRemitt = 26,
        SepaReclassification = 27,
        SepaSetupStandingDirDeb = 28,
        SepaModifyStandingDirDeb = 29,
        SepaCancelStandingDirDeb = 30,

        /// <summary>
        /// Orders of the forms that no contact sends yet: instant and Swiss payments, and the
        /// signature or rejection of an order that waits for approval (AcctPayCheck).
        /// </summary>
        InstPaymt = 31,
        SwissCH01 = 32,
        SwissCH02 = 33,
        SwissCH03 = 34,
        PaymentSignature = 35,
        PaymentCancelation = 36,

        /// <summary>
        /// The classical (DTAUS) orders are the unsupported ones of the same number.
        /// </summary>
        ClassicalRemitt = _UNSUPPORTED_SingRemitt,
        ClassicalDirDeb = _UNSUPPORTED_SingDirDeb,
        MultClassicalRemitt = _UNSUPPORTED_MultRemitt,
        MultClassicalDirDeb = _UNSUPPORTED_MultDirDeb,

        /// <summary>
        /// The older payment screens' names: the classical standing order's cancellation, the
        /// cancellation of a SEPA payment (a postdated one) and the foreign remittance (DTAZV).
        /// </summary>
        _UNSUPPORTED_CancelStandingOrder = CancelStandingOrder,
        SepaCancelSingRemitt = SepaCancelPostdatedSingRemitt,
        SepaCancelSingDirDeb = SepaCancelPostdatedSingDirDeb,
        DtazvDtazv = IntRemitt,
    }


    ////////////////////////////////////////////////////////////////////////
    // FinModel.OutboxOrderState

    public enum OutboxOrderState
    {
        /// <summary>
        /// Negative so it stays apart from the stored states from 0 upwards.
        /// </summary>
        Sending = -1,

        None = 0,
        Active = 1,
        Succeeded = 2,
        SucceededInfo = 3,
        SucceededWarning = 4,
        Failed = 5,
        Deleted = 6,

        // The main screen's names for an order waiting to be sent.
        Pending = Active,
        PaymentReady = Active
    }


    ////////////////////////////////////////////////////////////////////////
    // FinModel.OutboxOrderEventHandler

    public delegate void OutboxOrderEventHandler(object aSender,
                                        OutboxOrderEventArgs aOutboxOrderEventArgs);


    /////////////////////////////////////////////////////////////////////////
    // FinModel.AcctPaymtState

    [Flags]
    public enum AcctPaymtState
    {
        /// <summary>
        /// The low 16 bits hold states covered by All, and the high bits hold flags covered by
        /// Flags.
        /// </summary>
        Null =          0x0000, None = Null,
        Local =         0x0001,
        OutboxRemitt =  0x0002, _NOTIMPLEMENTED_OutboxPostdatedRemitt = 0x0004,
        OutboxCancelPostdatedRemitt = 0x0008, AdvisedPaymt =            0x0010,
        PostdatedRemitt = 0x0020, OutboxRemittSent =     0x0040,
        Warning =       0x10000, Delete =          0x00020000,
        BatchSlave =    0x40000, BatchMaster =     0x00080000,
        All =           0x0000FFFF,
        Flags =         0x7FFF0000,
        /// <summary>
        /// BatchFlags is BatchSlave | BatchMaster.
        /// </summary>
        BatchFlags =    0x000C0000,
        /// <summary>
        /// The export forms' names: payments waiting to be sent, batch parts, the type bits, and
        /// payments written to a file (sent).
        /// </summary>
        STQueuedMask = Local,       STBatchSlave = BatchSlave,  STTypeBatchMaster = BatchMaster,
        STTypeMask = Flags,         STSentWriteDown = OutboxRemittSent,
        /// <summary>
        /// The payments view's names: the state bits, and the reconciled state that no payment is
        /// in, as a payment is removed once reconciled.
        /// </summary>
        STATEMASK =     All,        RECONCILED =    0x8000
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.AcctSummaryFlags

    [Flags]
    public enum AcctSummaryFlags
    {
        None        = 0x00000000,
        Balance     = 0x00000002,
        Bold        = 0x00010000,
        Important   = 0x00020000
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.PaymtClass

    public enum PaymtClass
    {
        ANY = 0,
        None = ANY,
        SEPA = 1,
        DTAZV = 2,
        DTAUS = 3,
        Unknown = -1
    }


    ////////////////////////////////////////////////////////////////////////
    // FinModel.IntRemittCostBearer

    public enum IntRemittCostBearer
    {
        Null = 0,
        OUR = 1,                        // sender bears all
        SHA = 2,                        // shared costs
        BEN = 3                         // recipient bears all
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.PaymtIcon

    public enum PaymtIcon
    {
        Null = 0,
        None = Null,
        /// <summary>
        /// The base icons the views' icon legends list (GetPossiblePaymtIcons).
        /// </summary>
        Order = 7, Transfer = 8, Standing = 9, Payee = 10, OrderPartner = 11, OrderTransfer = 12,
        DateReceived = 13, DateSent = 14, DateProcessed = 15, DirDebPartner = 16, DirDebTransfer = 17,
        DirDebReceived = 18, BatchOrderPartner = 19, BatchOrderTransfer = 20,
        BatchIncomingpayPartner = 21, BatchIncomingpayTransfer = 22,
        /// <summary>
        /// The older payment list's icons of card payments; no payment of this model has them.
        /// </summary>
        CardHolder = 23, CardHolderFee = 24, CardHolderFeeRefund = 25, SecurityDeposit = 26,
        MultCardHolder = 27, MultCardHolderFee = 28, MultCardHolderFeeRefund = 29, MultSecurityDeposit = 30,
        Paymt = 1, Remitt = 2, Book = 3,
        MultPaymt = 4, MultRemitt = 5, MultBook = 6,
        OutboxCollective = Remitt, MultOutboxCollective = MultRemitt,
        OverlayWarn = 0x100, OverlaySync = 0x200, OverlaySuccess = 0x400, OverlayCancel = 0x800,
        /// <summary>
        /// A value holds one base icon in the low byte and OR-ed overlays in the high byte.
        /// </summary>
        BaseMask = 0x00FF, OverlayMask = 0xFF00,
        /// <summary>
        /// The list adapters' names of the masks and overlays.
        /// </summary>
        MainMask = BaseMask, Mask = BaseMask, StatusMask = OverlayMask,
        Warn = OverlayWarn, Sync = OverlaySync, Success = OverlaySuccess, Cancel = OverlayCancel,
        StatusWarning = OverlayWarn, StatusSync = OverlaySync, StatusSuccess = OverlaySuccess, StatusFailed = OverlayCancel
    }

    /////////////////////////////////////////////////////////////////////////
    // FinModel.PaymtIconName

    /// <summary>
    /// Icon names and help texts of the payment icons; the overlay bits are ignored.
    /// </summary>
    public static class PaymtIconName
    {
        public static string GetPaymtBaseIconName(PaymtIcon nIcon)
        {
            switch (nIcon & PaymtIcon.BaseMask)
            {
                case PaymtIcon.Paymt:       return "Paymt";
                case PaymtIcon.Remitt:      return "Remitt";
                case PaymtIcon.Book:        return "Book";
                case PaymtIcon.MultPaymt:   return "MultPaymt";
                case PaymtIcon.MultRemitt:  return "MultRemitt";
                case PaymtIcon.MultBook:    return "MultBook";
            }
            return null;
        }

        /// <summary>
        /// The text that explains an icon in a view, e.g. "PaymtIconName_ViewPayments_Remitt".
        /// </summary>
        public static string GetPaymtIconHelpText(ViewID nViewID, PaymtIcon nIcon)
        {
            return Txt.Get("PaymtIconName_" + ViewName.GetViewName(nViewID) + "_" + GetPaymtBaseIconName(nIcon));
        }
    }

    /////////////////////////////////////////////////////////////////////////
    // FinModel.CategoryTotalsRange

    public enum CategoryTotalsRange : byte
    {
        Day, Week, Month, Quarter, Year, All, MonthRange,
        /// <summary>
        /// No range (a category without a budget).
        /// </summary>
        Unknown = 0xFF
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.CategoryTotalsBucket

    public enum CategoryTotalsBucket : byte
    {
        Auto, Exclude, Income, Expense,
        /// <summary>
        /// The older category form's name of the bucket that is not chosen: Auto.
        /// </summary>
        None = Auto
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.InvokeUI

    public delegate void InvokeUI(Action fnAction);


    /////////////////////////////////////////////////////////////////////////
    // FinModel.OnlineContactPinState

    public enum OnlineContactPinState
    {
        Null = 0,
        Tentative = 1,
        Proven = 2
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.OnlineContactProtocol

    public enum OnlineContactProtocol
    {
        Undefined = 0,
        FinTS = 1,
        EBICS = 2,
        PayPal = 4,
        /// <summary>
        /// Orders and statements through the folders of an EBICS spooler.
        /// </summary>
        SpoolerFolder = 8,
        /// <summary>
        /// Placed far above the protocol codes so it cannot collide with them.
        /// </summary>
        ScreenScraping = 0x1000,
        /// <summary>
        /// A scraper of Galvira.Scraper.
        /// </summary>
        Scraper = 0x2000,
        /// <summary>
        /// Other names of EBICS in the program.
        /// </summary>
        Ebics = EBICS,
        EBICS2 = EBICS
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.BankingMethods

    /// <summary>
    /// The ways an account can be kept: offline (Local, Disabled, Manual …) or online by FinTS,
    /// EBICS, a scraper or PayPal.
    /// </summary>
    [Flags]
    public enum BankingMethods
    {
        None            = 0x00000,
        Local           = 0x00001,
        FinKeyFile      = 0x00002,
        FinSmartCard    = 0x00004,
        FinKeyDB        = 0x00008,
        RDHDigiKeys     = 0x00010,
        FinTSV3         = 0x00020,
        EBICSKeyFile    = 0x00040,
        EBICSSmartCard  = 0x00080,
        EBICSKeyDB      = 0x00100,
        EbicsV3         = 0x00200,
        Ebics           = 0x00400,
        Scraper         = 0x00800,
        PayPalAPI       = 0x01000,
        OutOfBand       = 0x02000,
        Manual          = 0x04000,
        Print           = 0x08000,
        Disabled        = 0x10000
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.OnlineContactIcon

    /// <summary>
    /// The icons of the security media and TAN procedures of contacts.
    /// </summary>
    public enum OnlineContactIcon
    {
        Default = 0,
        TanList,
        MobileTan,
        ChipTan,
        Usb,
        KeyFile,
        SmartCard,
        PayPal
    }

    public static class OnlineContactIconName
    {
        /// <summary>
        /// The name in the security image library: "Security" and the icon's name.
        /// </summary>
        public static string GetIconName(OnlineContactIcon nIcon)
        {
            return "Security" + nIcon.ToString();
        }
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.OnlineContactStatus

    public enum OnlineContactStatus
    {
        New = 0,
        Pending = 1,
        Success = 2,
        Warning = 3,
        Failure = 4,
        /// <summary>
        /// The bank closed the access; it is not synchronised any more.
        /// </summary>
        Closed = 5,
        /// <summary>
        /// Not a state: asks for the contacts that are set up (Pending and Success).
        /// </summary>
        ActiveInit = 0x100
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.OnlineContactResult

    public enum OnlineContactResult
    {
        Success = 0,
        Error = 1,
        Disconnect = 2,
        Cancel = 3
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.OnlineContactSecurityMediaType

    public enum OnlineContactSecurityMediaType
    {
        TanList = 0,
        KeyFile = 1,
        SmartCard = 2,
        None = 4,

        /// <summary>
        /// A contact without any security; no kind of contact has it.
        /// </summary>
        Unsecure = 3,

        // The names the contact forms use: PIN/TAN, a key file, a chip card, keys made and kept
        // in the wallet (which FinTS contacts report as None, with their INI letter).
        PinTan = TanList,       Basic = TanList,
        RDH = KeyFile,          ChipKarte = SmartCard,
        IniLetter = None,       RDHAuto = None
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.OnlineContactTanProcType

    public enum OnlineContactTanProcType
    {
        Default = 0,
        MobileTan = 1,
        ChipTan = 2,
        BestSign = 3
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.OnlineDocketIcon

    public enum OnlineDocketIcon
    {
        /// <summary>
        /// Lines of their own kind (a bank's alert or a TAN challenge kept in the docket) rank
        /// below None, so they never are a run's worst line.
        /// </summary>
        ChallengeHistorized = -4,
        AlertHistorized = -3,
        None = -2,
        Progress = -1,
        Heading1 = 1,
        Heading2 = 2,
        SendRecv = 3,
        Success = 4,
        Info = 5,
        /// <summary>
        /// The licence's notes rank above Info: a run the licence stopped is no success.
        /// </summary>
        Payday = 6,
        ShoppingCart = 7,
        Checkmark = 8,
        /// <summary>
        /// Ordered by severity: the docket offers the trace from Warning on.
        /// </summary>
        Warning = 9,
        Error = 10,
        Fatal = 11,
        /// <summary>
        /// The icon names of the docket views.
        /// </summary>
        Warn = Warning,
        Fail = Error
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.OnlineDocketState

    public enum OnlineDocketState
    {
        Null = 0,
        Closed = 1,
        Running = 2,
        Finished = 3,
        GetCredential = 4,
        SelectObject = 5,
        Aborted = 6,
        /// <summary>
        /// The script's run has ended (the program's name for Finished).
        /// </summary>
        Completed = Finished,
        /// <summary>
        /// The script's run has ended with an exception.
        /// </summary>
        Exception = 7
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.OnlineKeyManagementAction

    public enum OnlineKeyManagementAction
    {
        KeyBlock,
        KeyChange,
        KeyUpgrade
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.OnlineSendReceiveFlags

    [Flags]
    public enum OnlineSendReceiveFlags
    {
        None                = 0x0000,
        /// <summary>
        /// Rundruf shares 0 with None.
        /// </summary>
        Rundruf             = 0x0000,
        Balances            = 0x0002,
        Statements          = 0x0004,
        StandingOrders      = 0x0008,
        PostdatedRemitts    = 0x0010,
        Portfolio           = 0x0020,
        Assets              = 0x0040,
        Files               = 0x0080,
        AcctInfo            = 0x0100,
        Payees              = 0x0200,
        PayCheck            = 0x0400,
        // The names the account settings use.
        Balance             = Balances,
        Statement           = Statements,
        Stos                = StandingOrders,
        Outbox              = PostdatedRemitts,
        FileFolder          = Files,
        PayChecks           = PayCheck,
        /// <summary>
        /// All sets every bit of the low 16 bits.
        /// </summary>
        All                 = 0xFFFF,

        /// <summary>
        /// The names of the view models: what the send/receive of each view fetches (the NO_ names
        /// fetch without sending orders).
        /// </summary>
        SendAndReceiveAllowed = Balances | Statements,
        ReceiveStos = StandingOrders, GetAssets = Assets, GetFiles = Files, NO_SECURITIES = Portfolio,
        NO_ACCT_PAYCHECKS = PayChecks, NO_ORDERS_DIRDEB = Balances | Statements | PostdatedRemitts,
        NO_ORDERS = Balances | Statements | StandingOrders | PostdatedRemitts
    }
}
