/*
 * Defines the enums and string constants that table views use to sort rows, type and style
 * columns, and pick the default scroll position. TableSortOrder and TableScrollPosition each have
 * three distinct values, and every other member is an alias that equals one of them.
 * TableColumnDisplayStyle is a bit set that is combined with bitwise OR. TableColumnTagsBanking
 * holds the column tag strings, grouped by blank lines.
 */
using System;
using System.ComponentModel;

namespace Galvira.FinModel
{
    /// <summary>
    /// Sort order for TableModel
    /// </summary>
    public enum TableSortOrder
    {
        /// <summary>
        /// None is 0, so a TableSortOrder field that is never assigned reads as None.
        /// </summary>
        None,
        Ascending,
        Descending,
        // Other names of None, as the views use them.
        Unordered = None, Unspecified = None, Auto = None,
        /// <summary>
        /// Each alias is the same constant as its target: Unordered, Unspecified, Auto, Default,
        /// NONE and Undefined all equal None (0), and UP equals Ascending (1). A switch cannot list
        /// None and Default as separate cases, because duplicate case labels do not compile.
        /// ToString on such a value may return any of the names that share it.
        /// </summary>
        Default = None, NONE = None, Undefined = None, UP = Ascending
    }

    #region TableColumn

    /// <summary>
    /// Text is 0 and is the default; the members run from 0 to 4 with no gaps.
    /// </summary>
    public enum TableColumnDataType
    {
        Text,
        Integer,
        Currency,
        Date,
        Icon,
    }

    /// <summary>
    /// Every named style is its own bit, so styles combine. For example, Bold | Stretch |
    /// AlignRight = 0x10 | 0x20 | 0x100 = 0x130. Plain is 0, so HasFlag(Plain) is true for any
    /// value. Nothing stops AlignRight and AlignCenter from being set together.
    /// </summary>
    [Flags]
    public enum TableColumnDisplayStyle
    {
        Plain = 0,
        Bold = 0x10,
        Stretch = 0x20,
        AlignRight = 0x100,
        AlignCenter = 0x200,
    }

    /// <summary>
    /// The class is internal, so these tags are visible only inside this assembly. Because they are
    /// const, their values are compiled into each place that uses them. Each value is its
    /// constant's name without the trailing "ColumnTag" suffix. All values are distinct, even when
    /// compared without regard to case, so a tag string matches at most one constant.
    /// </summary>
    internal static class TableColumnTagsBanking
    {
        public const string AcctNameColumnTag = "AcctName";
        public const string BankRefColumnTag = "BankRef";
        public const string BICColumnTag = "BIC";
        public const string CategoryColumnTag = "Category";
        public const string CreditorIdColumnTag = "CreditorId";
        public const string CurrencyCodeColumnTag = "CurrencyCode";
        public const string EndToEndIdColumnTag = "EndToEndId";
        public const string EntryDateColumnTag = "EntryDate";
        public const string IBANColumnTag = "IBAN";
        public const string MandateDateOfSignatureColumnTag = "MandateDateOfSignature";
        public const string MandateIdColumnTag = "MandateId";
        public const string NotesColumnTag = "Notes";
        public const string OrderIDColumnTag = "OrderID";
        public const string OriginatorIdColumnTag = "OriginatorId";
        public const string PayPalTxnStatusColumnTag = "PayPalTxnStatus";
        public const string PayeePayerAcctNoColumnTag = "PayeePayerAcctNo";
        public const string PayeePayerBankCodeColumnTag = "PayeePayerBankCode";
        public const string PayeePayerBankCountryColumnTag = "PayeePayerBankCountry";
        public const string PayeePayerBankNameColumnTag = "PayeePayerBankName";
        public const string PayeePayerCountryCodeColumnTag = "PayeePayerCountryCode";
        public const string PayeePayerNameColumnTag = "PayeePayerName";
        public const string PayeePayerNameSupplementalColumnTag = "PayeePayerNameSupplemental";
        public const string PrimanotaColumnTag = "Primanota";
        public const string PurposeColumnTag = "Purpose";
        public const string PurposeCodeColumnTag = "PurposeCode";
        public const string ReceiptColumnTag = "Receipt";
        public const string TransactionCodeColumnTag = "TransactionCode";
        public const string ValueDateColumnTag = "ValueDate";
        /// <summary>
        /// This name ends in "Tag" rather than "ColumnTag", but its value still follows the same
        /// rule: the name minus that suffix, "BookingStatusCode".
        /// </summary>
        public const string BookingStatusCodeTag = "BookingStatusCode";
        public const string ExecutedDateColumnTag = "ExecutedDate";
        public const string OrderReferenceColumnTag = "OrderReference";
        public const string OrderStateColumnTag = "OrderState";
        public const string OrderTagColumnTag = "OrderTag";
        public const string OrderTextColumnTag = "OrderText";
        public const string OrderTypeAbbrColumnTag = "OrderTypeAbbr";
        public const string OrderTypeTextColumnTag = "OrderTypeText";
        /// <summary>
        /// The casing is mixed across the class ("CustomerID" and "OrderID" against "CreditorId"
        /// and "MandateId"), so an ordinal comparison has to use each value's exact case.
        /// </summary>
        public const string CustomerIDColumnTag = "CustomerID";
        public const string PayeePayerAddressColumnTag = "PayeePayerAddress";
        public const string PayeePayerBankAddressColumnTag = "PayeePayerBankAddress";
        public const string CreditAmountColumnTag = "CreditAmount";
        public const string DebitAmountColumnTag = "DebitAmount";
        public const string EntryBalanceColumnTag = "EntryBalance";
        public const string EntryDayBalanceColumnTag = "EntryDayBalance";
        public const string EntryTextColumnTag = "EntryText";

        /// <summary>
        /// This group includes abbreviated tags such as "OID", "SvcLvl", "LclInstrmCd" and "SeqTp",
        /// whose values are stored exactly as written.
        /// </summary>
        public const string OIDColumnTag = "OID";
        public const string FutureBalanceColumnTag = "FutureBalance";
        public const string LastDateColumnTag = "LastDate";
        public const string ScheduleDetailsColumnTag = "ScheduleDetails";
        public const string ScheduledDateColumnTag = "ScheduledDate";
        public const string SvcLvlColumnTag = "SvcLvl";
        public const string LclInstrmCdColumnTag = "LclInstrmCd";
        public const string SeqTpColumnTag = "SeqTp";

        /// <summary>
        /// This group holds tags such as ISIN, Quantity and the Price and Value pairs for the
        /// invest, current and change figures.
        /// </summary>
        public const string ChangeColumnTag = "Change";
        public const string CurrentColumnTag = "Current";
        public const string CurrentDateColumnTag = "CurrentDate";
        public const string InterestRateColumnTag = "InterestRate";
        public const string InvestColumnTag = "Invest";
        public const string InvestDateColumnTag = "InvestDate";
        public const string ISINColumnTag = "ISIN";
        public const string MaturityDateColumnTag = "MaturityDate";
        public const string NameColumnTag = "Name";
        public const string PriceChangeColumnTag = "PriceChange";
        public const string PriceCurrentColumnTag = "PriceCurrent";
        public const string PriceInvestColumnTag = "PriceInvest";
        public const string QuantityColumnTag = "Quantity";
        public const string ValueChangeColumnTag = "ValueChange";
        public const string ValueCurrentColumnTag = "ValueCurrent";
        public const string ValueInvestColumnTag = "ValueInvest";
        public const string YieldColumnTag = "Yield";

        /// <summary>
        /// The short generic tags "Date", "Icon", "Amount", "Value" and "Flag" are separate strings
        /// from the longer ones built on them, such as "EntryDate" or "TypeIcon". Each therefore
        /// names its own column.
        /// </summary>
        public const string DateColumnTag = "Date";
        public const string TypeIconColumnTag = "TypeIcon";
        public const string FlagIconColumnTag = "FlagIcon";
        public const string IconColumnTag = "Icon";
        public const string SplitIconColumnTag = "SplitIcon";
        public const string AmountColumnTag = "Amount";
        public const string ValueColumnTag = "Value";
        public const string FlagColumnTag = "Flag";
        public const string IntRemittMethodColumnTag = "IntRemittMethod";
        public const string CostBearerColumnTag = "CostBearer";
        public const string PayeePayerIBANColumnTag = "PayeePayerIBAN";
        public const string PayeePayerBICColumnTag = "PayeePayerBIC";
        public const string AcctColumnTag = "Acct";
        public const string PaymtPurposeColumnTag = "PaymtPurpose";
        public const string OrderSubHeaderColumnTag = "OrderSubHeader";
        public const string OrderAcctColumnTag = "OrderAcct";
        public const string OrderAmountColumnTag = "OrderAmount";
        public const string EntryDateTimeColumnTag = "EntryDateTime";
        public const string ExecutedDateTimeColumnTag = "ExecutedDateTime";
        public const string OrderResponseColumnTag = "OrderResponse";
        public const string ProtocolColumnTag = "Protocol";
        public const string QuantityTypeColumnTag = "QuantityType";

        public const string InterestMethodColumnTag = "InterestMethod";
        public const string DepositDateColumnTag = "DepositDate";
        public const string ExpiryDateColumnTag = "ExpiryDate";

        /// <summary>
        /// This final group holds the File, Stmt and DocumentID tags.
        /// </summary>
        public const string FileStatusTextColumnTag = "FileStatusText";
        public const string FileTypeTextColumnTag = "FileTypeText";
        public const string FileDateTimeColumnTag = "FileDateTime";
        public const string FileTitleColumnTag = "FileTitle";
        public const string FileAdditionalInfoColumnTag = "FileAdditionalInfo";
        public const string StmtNumberColumnTag = "StmtNumber";
        public const string StmtYearColumnTag = "StmtYear";
        public const string DocumentIDColumnTag = "DocumentID";
    }

    #endregion TableColumn

    #region TableView

    #region TableViewData

    /// <summary>
    /// Which part of the data should be displayed by default when presented in a short view with scrollbars?
    /// </summary>
    public enum TableScrollPosition
    {
        /// <summary>
        /// None is 0, so it is the default. MIDDLE and Newest are aliases of None, and TOP is an
        /// alias of Top.
        /// </summary>
        None,
        Top,
        /// <summary>
        /// Bottom has no alias, so any code that checks for Bottom must use this name.
        /// </summary>
        Bottom,
        // The view models' names: the top, and no end (MIDDLE, Newest) where the table keeps its place.
        TOP = Top, MIDDLE = None, Newest = None
    }

    #endregion TableViewData
    #endregion TableView
}
