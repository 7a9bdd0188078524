/*
 * Builds one fixed lookup from each of ten views to a TableInfo that lists that view's columns,
 * and hands those entries out by view ID. The static constructor fills the private dictionary
 * block by block. Each block creates a fresh TableInfo, calls Add once per column with a name, a
 * width constant, a data type, a display style and an AcctTypes value, then stores the result
 * under its ViewID. Only the constructor writes the dictionary, so after it finishes the mapping
 * stays as built. Many width constants are shared by several views, so editing one changes every
 * column that uses it.
 */
namespace Galvira.FinModel
{
	/// <summary>
	/// Objects containing table layouts (a list of columns)
	/// </summary>
	public static class TableInfos
	{
		// Default column widths
		// ICON
		private const int DEFAULTWIDTH_ICON = 16;
		// OID
		private const int DEFAULTWIDTH_OID = 64;
		// Running index
		private const int DEFAULTWIDTH_INDEX = 36;
		// AcctName
		private const int DEFAULTWIDTH_ACCTNAME = 90;
		// EntryDate, ValueDate, ScheduledDate, LastDate, ExecutedDate, DepositDate, MaturityDate, InvestDate, CurrentDate
		private const int DEFAULTWIDTH_DATE = 78;
		// PayeePayerName
		private const int DEFAULTWIDTH_PAYEEPAYERNAME = 90;
		// PayeePayerNameSupplemental - COMMENT
		private const int DEFAULTWIDTH_PAYEE_COMMENT = 120;
		// PayeePayerAddress, PayeePayerBankAddress
		private const int DEFAULTWIDTH_ADDRESS = 40;
		// PayeePayerCountryCode
		private const int DEFAULTWIDTH_COUNTRYCODE = 24;
		// IBAN, OppBankCode
		private const int DEFAULTWIDTH_IBAN = 176;
		// BIC
		private const int DEFAULTWIDTH_BIC = 72;
		// OppBankName - get from BankInfo
		private const int DEFAULTWIDTH_BANKNAME = 40;
		// PayeePayerBankName - get from type - autocomplete missing
		private const int DEFAULTWIDTH_COUNTRY = 40;
		// PayeePayerBankCode, PayeePayerAcctNo, MandateID, CreditorID
		private const int DEFAULTWIDTH_BANKCODE = 72;
		/// <summary>
		/// PayeePayerAcctNo takes this width in the Acct, Payments, StandingOrders, Payees and
		/// SearchResult views, so changing it widens that column in all five.
		/// </summary>
		private const int DEFAULTWIDTH_ACCTNO = 72;
		/// <summary>
		/// MandateId takes this width in Acct, Payments, StandingOrders, Payees and SearchResult.
		/// The Payees view's MandateDateOfSignature uses DEFAULTWIDTH_DATE instead.
		/// </summary>
		private const int DEFAULTWIDTH_MANDATEID = 72;
		/// <summary>
		/// CreditorId takes this width in Acct, Payments, StandingOrders and SearchResult. Payees
		/// carries a MandateId column but no CreditorId column.
		/// </summary>
		private const int DEFAULTWIDTH_CREDITORID = 72;
		// EndToEndID, OriginatorID, BankRef, EntryText
		private const int DEFAULTWIDTH_ENDTOENDID = 72;
		/// <summary>
		/// OriginatorId appears at this width in Acct, Payments, StandingOrders and SearchResult,
		/// always right after EndToEndId.
		/// </summary>
		private const int DEFAULTWIDTH_ORIGINATORID = 72;
		/// <summary>
		/// BankRef is added only to Acct and SearchResult. The payment-order views list EndToEndId
		/// and OriginatorId but have no BankRef.
		/// </summary>
		private const int DEFAULTWIDTH_BANKREF = 72;
		/// <summary>
		/// EntryText appears in Acct and SearchResult. In Acct its AcctTypes value is PayPal, while
		/// in SearchResult it is None, so the same column name can carry a different AcctTypes
		/// setting in each view.
		/// </summary>
		private const int DEFAULTWIDTH_ENTRYTEXT = 72;
		// Primanota and Receipt
		private const int DEFAULTWIDTH_STMTENTRY_PRIMANOTA = 64;
		/// <summary>
		/// Primanota and Receipt are added only to the Acct view, both at 64.
		/// </summary>
		private const int DEFAULTWIDTH_STMTENTRY_RECEIPT = 64;
		// PayPal Txn Status
		private const int DEFAULTWIDTH_PAYPAL_STATUS = 72;
		// Purpose - get from type
		private const int DEFAULTWIDTH_PURPOSE = 160;
		// PurposeCode, TransactionCode
		private const int DEFAULTWIDTH_PURPOSECODE = 72;
		/// <summary>
		/// TransactionCode is added only to Acct. PurposeCode, also 72 wide, appears in Acct,
		/// Payments and StandingOrders but not in SearchResult.
		/// </summary>
		private const int DEFAULTWIDTH_TRANSACTIONCODE = 72;
		// Status codes
		private const int DEFAULTWIDTH_CODE = 40;
		// OrderID - CLRSCHEMID
		private const int DEFAULTWIDTH_ORDERID = 72;
		// Category, Notes
		private const int DEFAULTWIDTH_CATEGORY = 90;
		/// <summary>
		/// Notes is added to Acct and SearchResult only, and in both with AcctTypes.None.
		/// </summary>
		private const int DEFAULTWIDTH_NOTES = 90;
		// Currency code and currency
		private const int DEFAULTWIDTH_CURRENCYCODE = 28;
		private const int DEFAULTWIDTH_CURRENCY = 40;
		// Amounts and balances
		private const int DEFAULTWIDTH_AMOUNT = 90;
		// SvcLvl - definition
		private const int DEFAULTWIDTH_SVCLVL = 36;
		// LclInstrmCd - RUEBERW
		private const int DEFAULTWIDTH_LOCALINSTRUMENT = 40;
		// SeqTp - SEPAFST, SEPARCUR, SEPAFRST, SEPAOOFF
		private const int DEFAULTWIDTH_SEQUENCETYPE = 40;
		// ScheduleDetails - RHYTHMUS (PARSE)
		private const int DEFAULTWIDTH_STANDINGORDER_DETAILS = 72;
		// Portfolio item name
		private const int DEFAULTWIDTH_PORTFITEM_NAME = 160;
		// Quantity - number of shares, from SINFOS
		private const int DEFAULTWIDTH_PORTFITEM_QUANTITY = 100;
		// PriceX - Preisangabe, with currency
		private const int DEFAULTWIDTH_PORTFITEM_PRICE = 64;
		// YieldX - rendite, percent, with 2 digits
		private const int DEFAULTWIDTH_PORTFITEM_YIELD = 64;
		// ISIN, PSTKNZ
		private const int DEFAULTWIDTH_ISIN = 72;
		// Asset interest rate
		private const int DEFAULTWIDTH_INTERESTRATE = 40;
		// Outbox table columns
		private const int DEFAULTWIDTH_OUTBOX_ORDERREFERENCE = 36;
		/// <summary>
		/// OrderState is one of the Outbox columns marked AcctTypes.All, placed right after
		/// OrderText, which takes the stretch style.
		/// </summary>
		private const int DEFAULTWIDTH_OUTBOX_ORDERSTATE = 80;
		/// <summary>
		/// OrderTag gets 80 while OrderTypeAbbr gets only 36. Both belong to the Outbox view; the
		/// tag is marked AcctTypes.None and the abbreviation AcctTypes.All.
		/// </summary>
		private const int DEFAULTWIDTH_OUTBOX_ORDERTAG = 80;
		/// <summary>
		/// OrderText is the only Outbox column with Stretch, and 160 is its default width.
		/// </summary>
		private const int DEFAULTWIDTH_OUTBOX_ORDERTEXT = 160;
		/// <summary>
		/// This constant shares the value 36 with DEFAULTWIDTH_OUTBOX_ORDERREFERENCE,
		/// DEFAULTWIDTH_SVCLVL, DEFAULTWIDTH_INDEX and DEFAULTWIDTH_ASSET_INTERESTMETHOD. Each is a
		/// separate constant, so any one can be changed without affecting the others.
		/// </summary>
		private const int DEFAULTWIDTH_OUTBOX_ORDERTYPEABBR = 36;
		/// <summary>
		/// Width for OrderTypeText, which is added to Outbox with AcctTypes.None between OrderTag
		/// and OrderTypeAbbr.
		/// </summary>
		private const int DEFAULTWIDTH_OUTBOX_ORDERTYPETEXT = 80;
		// Payees table columns
		private const int DEFAULTWIDTH_PAYEE_CUSTOMERID = 100;
		// Assets table columns
		private const int DEFAULTWIDTH_ASSET_NAME = 160;
		/// <summary>
		/// The Assets view's InterestRate column uses this constant, while Portfolio's InterestRate
		/// uses DEFAULTWIDTH_INTERESTRATE. Both are 40 now, but changing one leaves the other view
		/// as it is.
		/// </summary>
		private const int DEFAULTWIDTH_ASSET_INTERESTRATE = 40;
		/// <summary>
		/// Width of InterestMethod, which appears only in the Assets view.
		/// </summary>
		private const int DEFAULTWIDTH_ASSET_INTERESTMETHOD = 36;
		// Files table columns
		private const int DEFAULTWIDTH_FILESTATUSTEXT = 80;
		/// <summary>
		/// FileTypeText is the fourth Files column, after Icon, OID and AcctName, and is marked
		/// AcctTypes.None.
		/// </summary>
		private const int DEFAULTWIDTH_FILETYPETEXT = 40;
		/// <summary>
		/// FileTitle carries both Stretch and AcctTypes.All in the Files view. The other All
		/// columns there are Icon and FileDateTime.
		/// </summary>
		private const int DEFAULTWIDTH_FILETITLE = 160;
		/// <summary>
		/// This has the same 160 as FileTitle, but FileAdditionalInfo uses the Plain style, so
		/// FileTitle is the only Files column marked to stretch.
		/// </summary>
		private const int DEFAULTWIDTH_FILEADDITIONALINFO = 160;
		/// <summary>
		/// Apart from OID, StmtNumber and StmtYear are the only Files columns typed Integer.
		/// </summary>
		private const int DEFAULTWIDTH_STMTNUMBER = 40;
		/// <summary>
		/// StmtYear is 40 wide, the same as StmtNumber, and is marked AcctTypes.None.
		/// </summary>
		private const int DEFAULTWIDTH_STMTYEAR = 40;
		/// <summary>
		/// DocumentID is typed Text, not Integer, and is the last column added to Files.
		/// </summary>
		private const int DEFAULTWIDTH_DOCUMENTID = 80;

		// Dictionary of table info objects for all view IDs
		private static System.Collections.Generic.Dictionary<ViewID,TableInfo> g_vTableInfos;

		/// <summary>
		/// Runs once, before the first use of GetTableInfo, and builds every entry eagerly. If any
		/// Add call here throws, the runtime records the failure and every later access to
		/// TableInfos throws TypeInitializationException. Errors in this block therefore surface at
		/// the first lookup, far from their cause.
		/// </summary>
		static TableInfos()
		{
			// Keyed by the ViewID enum with the default comparer. The constructor fills exactly
			// ten keys: Acct, Payments, StandingOrders, Portfolio, Assets, Files, Outbox, Payees,
			// SearchResult and Totals. Any other ViewID value finds no entry.
			g_vTableInfos = new System.Collections.Generic.Dictionary<ViewID,TableInfo>();

			// One local is reused for all views, but each block assigns a new TableInfo before its
			// first Add. Dropping one of those assignments would make the following Add calls
			// append to the previous view's stored object, because the dictionary holds that same
			// instance.
			TableInfo	tblInfo;

			// .. ViewID.Acct
			tblInfo = new TableInfo();
			// Icon
			tblInfo.Add("SplitIcon",		DEFAULTWIDTH_ICON, TableColumnDataType.Icon, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// OID
			tblInfo.Add("OID",				DEFAULTWIDTH_OID, TableColumnDataType.Integer, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Account name
			tblInfo.Add("AcctName",			DEFAULTWIDTH_ACCTNAME, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Booking/value dates
			tblInfo.Add("EntryDate",		DEFAULTWIDTH_DATE, TableColumnDataType.Date, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// Each Add passes, in order, the column name, default width, data type, display style
			// and an AcctTypes value. ValueDate shares DEFAULTWIDTH_DATE (78) with EntryDate but
			// is marked AcctTypes.None, where EntryDate is All.
			tblInfo.Add("ValueDate",		DEFAULTWIDTH_DATE, TableColumnDataType.Date, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Party identifier
			tblInfo.Add("PayeePayerName",	DEFAULTWIDTH_PAYEEPAYERNAME, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// Country code				DEFAULTWIDTH_COUNTRYCODE
			tblInfo.Add("PayeePayerCountryCode", DEFAULTWIDTH_COUNTRYCODE, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Bank info				DEFAULTWIDTH_BANKCODE, DEFAULTWIDTH_ACCTNO
			tblInfo.Add("PayeePayerBankCode", DEFAULTWIDTH_BANKCODE, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Bank code and account number follow the country code, in this order, in Acct,
			// Payments, StandingOrders and SearchResult. Payees instead lists them after IBAN,
			// BIC, bank name and bank country.
			tblInfo.Add("PayeePayerAcctNo",	DEFAULTWIDTH_ACCTNO, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Transaction details			DEFAULTWIDTH_ENTRYTEXT, DEFAULTWIDTH_ENDTOENDID, DEFAULTWIDTH_ORIGINATORID, DEFAULTWIDTH_BANKREF
			// PayPal: use EntryText
			tblInfo.Add("EntryText",		DEFAULTWIDTH_ENTRYTEXT, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.PayPal);
			// EndToEndId follows EntryText here. The payment-order views have no EntryText, so
			// their transaction group starts at EndToEndId.
			tblInfo.Add("EndToEndId",		DEFAULTWIDTH_ENDTOENDID, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Of all the Acct columns, only EntryText and PayPalTxnStatus use AcctTypes.PayPal.
			// The rest of this transaction-detail group use None.
			tblInfo.Add("OriginatorId",		DEFAULTWIDTH_ORIGINATORID, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Acct and SearchResult both add the same four-column group, EntryText, EndToEndId,
			// OriginatorId and BankRef, in the same order.
			tblInfo.Add("BankRef",			DEFAULTWIDTH_BANKREF, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// DD mandate info				DEFAULTWIDTH_MANDATEID, DEFAULTWIDTH_CREDITORID
			tblInfo.Add("MandateId",		DEFAULTWIDTH_MANDATEID, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// The Acct view has 32 columns in all. Seven are marked AcctTypes.All (SplitIcon,
			// EntryDate, PayeePayerName, Purpose, Category, Value, FlagIcon), two are marked
			// PayPal, and the rest None.
			tblInfo.Add("CreditorId",		DEFAULTWIDTH_CREDITORID, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// ..					DEFAULTWIDTH_PURPOSE
			tblInfo.Add("Purpose",			DEFAULTWIDTH_PURPOSE, TableColumnDataType.Text, TableColumnDisplayStyle.Stretch, AcctTypes.All);
			// Purpose code			DEFAULTWIDTH_PURPOSECODE
			tblInfo.Add("PurposeCode",		DEFAULTWIDTH_PURPOSECODE, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Identifiers			DEFAULTWIDTH_ORDERID
			tblInfo.Add("OrderID",			DEFAULTWIDTH_ORDERID, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Statement ID			DEFAULTWIDTH_STMTENTRY_PRIMANOTA, DEFAULTWIDTH_STMTENTRY_RECEIPT
			tblInfo.Add("Primanota",		DEFAULTWIDTH_STMTENTRY_PRIMANOTA, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Receipt, like Primanota, is present only in this view, so a change to either touches
			// no other table.
			tblInfo.Add("Receipt",			DEFAULTWIDTH_STMTENTRY_RECEIPT, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// PayPal Transaction status	PayPalTxnStatus
			tblInfo.Add("PayPalTxnStatus",	DEFAULTWIDTH_PAYPAL_STATUS, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.PayPal);
			// Category				DEFAULTWIDTH_CATEGORY
			tblInfo.Add("Category",			DEFAULTWIDTH_CATEGORY, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// Notes				DEFAULTWIDTH_NOTES
			tblInfo.Add("Notes",			DEFAULTWIDTH_NOTES, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Currency code		DEFAULTWIDTH_CURRENCYCODE
			tblInfo.Add("CurrencyCode",		DEFAULTWIDTH_CURRENCYCODE, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Credit/debit amts	DEFAULTWIDTH_AMOUNT
			tblInfo.Add("CreditAmount",		DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// DebitAmount, like CreditAmount, is typed Currency with the Plain style at
			// DEFAULTWIDTH_AMOUNT (90).
			tblInfo.Add("DebitAmount",		DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Value is the only amount column in Acct marked AcctTypes.All. CreditAmount,
			// DebitAmount and the two balance columns are None.
			tblInfo.Add("Value",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// EntryBalance and EntryDayBalance appear only in the Acct view. Payments and
			// StandingOrders carry FutureBalance in their place.
			tblInfo.Add("EntryBalance",		DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Five Currency columns in a row, each 90 wide, take 450 of the view's default width
			// together.
			tblInfo.Add("EntryDayBalance",	DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// ..					DEFAULTWIDTH_TRANSACTIONCODE
			tblInfo.Add("TransactionCode",	DEFAULTWIDTH_TRANSACTIONCODE, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Status code			DEFAULTWIDTH_CODE
			tblInfo.Add("BookingStatusCode", DEFAULTWIDTH_CODE, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Flag icon in last col
			tblInfo.Add("FlagIcon",			DEFAULTWIDTH_ICON, TableColumnDataType.Icon, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// Add the table info
			g_vTableInfos[ViewID.Acct] = tblInfo;

			// .. ViewID.Payments
			tblInfo = new TableInfo();
			// Icon
			tblInfo.Add("Icon",				DEFAULTWIDTH_ICON, TableColumnDataType.Icon, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// OID
			tblInfo.Add("OID",				DEFAULTWIDTH_OID, TableColumnDataType.Integer, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// ScheduledDate
			tblInfo.Add("ScheduledDate",	DEFAULTWIDTH_DATE, TableColumnDataType.Date, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// Account name
			tblInfo.Add("AcctName",			DEFAULTWIDTH_ACCTNAME, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Party identifier
			tblInfo.Add("PayeePayerName",	DEFAULTWIDTH_PAYEEPAYERNAME, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// Country code				DEFAULTWIDTH_COUNTRYCODE
			tblInfo.Add("PayeePayerCountryCode", DEFAULTWIDTH_COUNTRYCODE, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Bank info				DEFAULTWIDTH_BANKCODE, DEFAULTWIDTH_ACCTNO
			tblInfo.Add("PayeePayerBankCode", DEFAULTWIDTH_BANKCODE, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// From here the Payments list repeats the Acct party and bank columns. Payments has 24
			// columns, of which Icon, ScheduledDate, PayeePayerName, Purpose, Category and Value
			// are marked All.
			tblInfo.Add("PayeePayerAcctNo",	DEFAULTWIDTH_ACCTNO, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Transaction details			DEFAULTWIDTH_ENDTOENDID, DEFAULTWIDTH_ORIGINATORID
			tblInfo.Add("EndToEndId",		DEFAULTWIDTH_ENDTOENDID, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// This view has no EntryText or BankRef, so the transaction group is just EndToEndId
			// and OriginatorId.
			tblInfo.Add("OriginatorId",		DEFAULTWIDTH_ORIGINATORID, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// DD mandate info				DEFAULTWIDTH_MANDATEID, DEFAULTWIDTH_CREDITORID
			tblInfo.Add("MandateId",		DEFAULTWIDTH_MANDATEID, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// MandateId and CreditorId repeat here with the same widths, types and styles as in
			// Acct.
			tblInfo.Add("CreditorId",		DEFAULTWIDTH_CREDITORID, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// ..					DEFAULTWIDTH_PURPOSE
			tblInfo.Add("Purpose",			DEFAULTWIDTH_PURPOSE, TableColumnDataType.Text, TableColumnDisplayStyle.Stretch, AcctTypes.All);
			// Purpose code			DEFAULTWIDTH_PURPOSECODE
			tblInfo.Add("PurposeCode",		DEFAULTWIDTH_PURPOSECODE, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Identifiers			DEFAULTWIDTH_ORDERID
			tblInfo.Add("OrderID",			DEFAULTWIDTH_ORDERID, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Category				DEFAULTWIDTH_CATEGORY
			tblInfo.Add("Category",			DEFAULTWIDTH_CATEGORY, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// Terms				LclInstrmCd, SeqTp
			tblInfo.Add("LclInstrmCd",		DEFAULTWIDTH_LOCALINSTRUMENT, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// LclInstrmCd and SeqTp are the two columns Payments has that StandingOrders lacks.
			// StandingOrders has ScheduleDetails and LastDate instead, so both lists have 24
			// columns.
			tblInfo.Add("SeqTp",			DEFAULTWIDTH_SEQUENCETYPE, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Currency code		DEFAULTWIDTH_CURRENCYCODE
			tblInfo.Add("CurrencyCode",		DEFAULTWIDTH_CURRENCYCODE, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Credit/debit amts	DEFAULTWIDTH_AMOUNT
			tblInfo.Add("CreditAmount",		DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// DebitAmount is typed Currency, 90 wide, with AcctTypes.None, as in Acct.
			tblInfo.Add("DebitAmount",		DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Value is again the only amount column marked AcctTypes.All.
			tblInfo.Add("Value",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// FutureBalance takes the place of Acct's two balance columns. SvcLvl follows it as
			// the last Payments column.
			tblInfo.Add("FutureBalance",	DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Definition
			tblInfo.Add("SvcLvl",			DEFAULTWIDTH_SVCLVL, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Add the table info
			g_vTableInfos[ViewID.Payments] = tblInfo;


			// .. ViewID.StandingOrders
			tblInfo = new TableInfo();
			// Icon
			tblInfo.Add("Icon",				DEFAULTWIDTH_ICON, TableColumnDataType.Icon, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// OID
			tblInfo.Add("OID",				DEFAULTWIDTH_OID, TableColumnDataType.Integer, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// ScheduledDate
			tblInfo.Add("ScheduledDate",	DEFAULTWIDTH_DATE, TableColumnDataType.Date, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// Account name
			tblInfo.Add("AcctName",			DEFAULTWIDTH_ACCTNAME, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Standing order details		DEFAULTWIDTH_STANDINGORDER_DETAILS
			tblInfo.Add("ScheduleDetails",	DEFAULTWIDTH_STANDINGORDER_DETAILS, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// last execution date
			tblInfo.Add("LastDate",			DEFAULTWIDTH_DATE, TableColumnDataType.Date, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Party identifier
			tblInfo.Add("PayeePayerName",	DEFAULTWIDTH_PAYEEPAYERNAME, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// Country code				DEFAULTWIDTH_COUNTRYCODE
			tblInfo.Add("PayeePayerCountryCode", DEFAULTWIDTH_COUNTRYCODE, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Bank info				DEFAULTWIDTH_BANKCODE, DEFAULTWIDTH_ACCTNO
			tblInfo.Add("PayeePayerBankCode", DEFAULTWIDTH_BANKCODE, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// The bank code and account number pair matches Payments in width, type, style and
			// order.
			tblInfo.Add("PayeePayerAcctNo",	DEFAULTWIDTH_ACCTNO, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Transaction details			DEFAULTWIDTH_ENDTOENDID, DEFAULTWIDTH_ORIGINATORID
			tblInfo.Add("EndToEndId",		DEFAULTWIDTH_ENDTOENDID, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// This is the same EndToEndId and OriginatorId pair as in Payments, again without
			// EntryText or BankRef.
			tblInfo.Add("OriginatorId",		DEFAULTWIDTH_ORIGINATORID, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// DD mandate info				DEFAULTWIDTH_MANDATEID, DEFAULTWIDTH_CREDITORID
			tblInfo.Add("MandateId",		DEFAULTWIDTH_MANDATEID, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// The mandate pair keeps the same position relative to the bank and transaction
			// columns as in Payments.
			tblInfo.Add("CreditorId",		DEFAULTWIDTH_CREDITORID, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// ..					DEFAULTWIDTH_PURPOSE
			tblInfo.Add("Purpose",			DEFAULTWIDTH_PURPOSE, TableColumnDataType.Text, TableColumnDisplayStyle.Stretch, AcctTypes.All);
			// Purpose code			DEFAULTWIDTH_PURPOSECODE
			tblInfo.Add("PurposeCode",		DEFAULTWIDTH_PURPOSECODE, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Identifiers			DEFAULTWIDTH_ORDERID
			tblInfo.Add("OrderID",			DEFAULTWIDTH_ORDERID, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Category				DEFAULTWIDTH_CATEGORY
			tblInfo.Add("Category",			DEFAULTWIDTH_CATEGORY, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// Currency code		DEFAULTWIDTH_CURRENCYCODE
			tblInfo.Add("CurrencyCode",		DEFAULTWIDTH_CURRENCYCODE, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Credit/debit amts	DEFAULTWIDTH_AMOUNT
			tblInfo.Add("CreditAmount",		DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// The amount block is identical to Payments: CreditAmount, DebitAmount, Value,
			// FutureBalance, all Currency at 90.
			tblInfo.Add("DebitAmount",		DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// StandingOrders marks seven columns AcctTypes.All: Icon, ScheduledDate,
			// ScheduleDetails, PayeePayerName, Purpose, Category and Value.
			tblInfo.Add("Value",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// FutureBalance is 90 wide with AcctTypes.None, followed only by SvcLvl.
			tblInfo.Add("FutureBalance",	DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Definition			DEFAULTWIDTH_SVCLVL
			tblInfo.Add("SvcLvl",			DEFAULTWIDTH_SVCLVL, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Add the table info
			g_vTableInfos[ViewID.StandingOrders] = tblInfo;


			// .. ViewID.Portfolio
			tblInfo = new TableInfo();
			// OID
			tblInfo.Add("OID",				DEFAULTWIDTH_OID, TableColumnDataType.Integer, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Account name
			tblInfo.Add("AcctName",			DEFAULTWIDTH_ACCTNAME, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Quantity
			tblInfo.Add("Quantity",			DEFAULTWIDTH_PORTFITEM_QUANTITY, TableColumnDataType.Text, TableColumnDisplayStyle.AlignRight, AcctTypes.All);
			// Asset name
			tblInfo.Add("Name",				DEFAULTWIDTH_PORTFITEM_NAME, TableColumnDataType.Text, TableColumnDisplayStyle.Stretch, AcctTypes.All);
			// ISIN					DEFAULTWIDTH_ISIN
			tblInfo.Add("ISIN",				DEFAULTWIDTH_ISIN, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// MaturityDate			DEFAULTWIDTH_DATE
			tblInfo.Add("MaturityDate",		DEFAULTWIDTH_DATE, TableColumnDataType.Date, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// InterestRate			DEFAULTWIDTH_INTERESTRATE
			tblInfo.Add("InterestRate",		DEFAULTWIDTH_INTERESTRATE, TableColumnDataType.Text, TableColumnDisplayStyle.AlignRight, AcctTypes.None);
			// Invest columns
			tblInfo.Add("InvestDate",		DEFAULTWIDTH_DATE, TableColumnDataType.Date, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Portfolio amounts and prices are typed Text and styled AlignRight. Money columns in
			// Acct, Payments, StandingOrders, Assets, Outbox, Payees and SearchResult use
			// TableColumnDataType.Currency with the Plain style instead.
			tblInfo.Add("Invest",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Text, TableColumnDisplayStyle.AlignRight, AcctTypes.None);
			// Price columns use DEFAULTWIDTH_PORTFITEM_PRICE (64), narrower than the 90 used for
			// Invest and ValueInvest.
			tblInfo.Add("PriceInvest",		DEFAULTWIDTH_PORTFITEM_PRICE, TableColumnDataType.Text, TableColumnDisplayStyle.AlignRight, AcctTypes.None);
			// Invest, PriceInvest and ValueInvest form a group of three widths, 90, 64 and 90,
			// totalling 244. The Change and Current groups below repeat the same pattern.
			tblInfo.Add("ValueInvest",		DEFAULTWIDTH_AMOUNT, TableColumnDataType.Text, TableColumnDisplayStyle.AlignRight, AcctTypes.None);
			// Current columns
			tblInfo.Add("CurrentDate",		DEFAULTWIDTH_DATE, TableColumnDataType.Date, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// Change and CurrentDate, together with Quantity and Name, are the only four Portfolio
			// columns marked All. Every column in the Invest group is None.
			tblInfo.Add("Change",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Text, TableColumnDisplayStyle.AlignRight, AcctTypes.All);
			// PriceChange, like every price column here, is Text, AlignRight, 64 wide.
			tblInfo.Add("PriceChange",		DEFAULTWIDTH_PORTFITEM_PRICE, TableColumnDataType.Text, TableColumnDisplayStyle.AlignRight, AcctTypes.None);
			// ValueChange closes the Change group at 90, marked AcctTypes.None.
			tblInfo.Add("ValueChange",		DEFAULTWIDTH_AMOUNT, TableColumnDataType.Text, TableColumnDisplayStyle.AlignRight, AcctTypes.None);
			// Current is rendered in bold for emphasis
			tblInfo.Add("Current",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Text, TableColumnDisplayStyle.Bold | TableColumnDisplayStyle.AlignRight, AcctTypes.None);
			// PriceCurrent keeps the 64 price width and plain right alignment; only Current in
			// this group adds Bold.
			tblInfo.Add("PriceCurrent",		DEFAULTWIDTH_PORTFITEM_PRICE, TableColumnDataType.Text, TableColumnDisplayStyle.AlignRight, AcctTypes.None);
			// ValueCurrent closes the Current group at 90.
			tblInfo.Add("ValueCurrent",		DEFAULTWIDTH_AMOUNT, TableColumnDataType.Text, TableColumnDisplayStyle.AlignRight, AcctTypes.None);
			// Value & Yield
			tblInfo.Add("Value",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Text, TableColumnDisplayStyle.AlignRight, AcctTypes.None);
			// Yield uses DEFAULTWIDTH_PORTFITEM_YIELD (64), the same constant the Totals view uses
			// for Percent and PercentBudgetUsed, so resizing it changes all three columns.
			// Portfolio ends here with 20 columns and, unlike most views, no icon column.
			tblInfo.Add("Yield",			DEFAULTWIDTH_PORTFITEM_YIELD, TableColumnDataType.Text, TableColumnDisplayStyle.AlignRight, AcctTypes.None);
			// Add the table info
			g_vTableInfos[ViewID.Portfolio] = tblInfo;


			// .. ViewID.Assets
			tblInfo = new TableInfo();
			// OID
			tblInfo.Add("OID",				DEFAULTWIDTH_OID, TableColumnDataType.Integer, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Account name
			tblInfo.Add("AcctName",			DEFAULTWIDTH_ACCTNAME, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Asset name
			tblInfo.Add("Name",				DEFAULTWIDTH_ASSET_NAME, TableColumnDataType.Text, TableColumnDisplayStyle.Stretch, AcctTypes.All);
			// Interest rate
			tblInfo.Add("InterestRate",		DEFAULTWIDTH_ASSET_INTERESTRATE, TableColumnDataType.Text, TableColumnDisplayStyle.AlignRight, AcctTypes.None);
			// Interest accrual method
			tblInfo.Add("InterestMethod",	DEFAULTWIDTH_ASSET_INTERESTMETHOD, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Maturity/expiry
			tblInfo.Add("DepositDate",		DEFAULTWIDTH_DATE, TableColumnDataType.Date, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// ExpiryDate, like DepositDate, uses DEFAULTWIDTH_DATE. The nine Assets columns add up
			// to 664 in default widths: 64+90+160+40+36+78+78+28+90.
			tblInfo.Add("ExpiryDate",		DEFAULTWIDTH_DATE, TableColumnDataType.Date, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Currency code		DEFAULTWIDTH_CURRENCYCODE
			tblInfo.Add("CurrencyCode",		DEFAULTWIDTH_CURRENCYCODE, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Value
			tblInfo.Add("Value",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// Add the table info
			g_vTableInfos[ViewID.Assets] = tblInfo;


			// .. ViewID.Files
			tblInfo = new TableInfo();
			// Icon
			tblInfo.Add("Icon",				DEFAULTWIDTH_ICON, TableColumnDataType.Icon, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// OID
			tblInfo.Add("OID",				DEFAULTWIDTH_OID, TableColumnDataType.Integer, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Account name
			tblInfo.Add("AcctName",			DEFAULTWIDTH_ACCTNAME, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// File type			DEFAULTWIDTH_FILETYPETEXT
			tblInfo.Add("FileTypeText",		DEFAULTWIDTH_FILETYPETEXT, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// FileDateTime			DEFAULTWIDTH_DATE
			tblInfo.Add("FileDateTime",		DEFAULTWIDTH_DATE, TableColumnDataType.Date, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// FileTitle			DEFAULTWIDTH_FILETITLE
			tblInfo.Add("FileTitle",		DEFAULTWIDTH_FILETITLE, TableColumnDataType.Text, TableColumnDisplayStyle.Stretch, AcctTypes.All);
			// StmtNumber			DEFAULTWIDTH_STMTNUMBER
			tblInfo.Add("StmtNumber",		DEFAULTWIDTH_STMTNUMBER, TableColumnDataType.Integer, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// StmtYear				DEFAULTWIDTH_STMTYEAR
			tblInfo.Add("StmtYear",			DEFAULTWIDTH_STMTYEAR, TableColumnDataType.Integer, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// FileStatusText		DEFAULTWIDTH_FILESTATUSTEXT
			tblInfo.Add("FileStatusText",	DEFAULTWIDTH_FILESTATUSTEXT, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// FileAdditionalInfo	DEFAULTWIDTH_FILEADDITIONALINFO
			tblInfo.Add("FileAdditionalInfo", DEFAULTWIDTH_FILEADDITIONALINFO, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// DocumentID			DEFAULTWIDTH_DOCUMENTID
			tblInfo.Add("DocumentID",		DEFAULTWIDTH_DOCUMENTID, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Add the table info
			g_vTableInfos[ViewID.Files] = tblInfo;

						
			// .. ViewID.Outbox
			tblInfo = new TableInfo();
			// Icon
			tblInfo.Add("Icon",				DEFAULTWIDTH_ICON, TableColumnDataType.Icon, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// OID
			tblInfo.Add("OID",				DEFAULTWIDTH_OID, TableColumnDataType.Integer, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Date
			tblInfo.Add("EntryDate",		DEFAULTWIDTH_DATE, TableColumnDataType.Date, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// AcctName
			tblInfo.Add("AcctName",			DEFAULTWIDTH_ACCTNAME, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Order type tag		DEFAULTWIDTH_OUTBOX_ORDERTAG
			tblInfo.Add("OrderTag",			DEFAULTWIDTH_OUTBOX_ORDERTAG, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);		// Buy or Sell (abbreviated)
			// Order type text		DEFAULTWIDTH_OUTBOX_ORDERTYPETEXT
			tblInfo.Add("OrderTypeText",	DEFAULTWIDTH_OUTBOX_ORDERTYPETEXT, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);		// "BUY" or "SELL"
			// Order type abbr		DEFAULTWIDTH_OUTBOX_ORDERTYPEABBR
			tblInfo.Add("OrderTypeAbbr",	DEFAULTWIDTH_OUTBOX_ORDERTYPEABBR, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.All);		// "B" or "S"
			// OrderText			DEFAULTWIDTH_OUTBOX_ORDERTEXT
			tblInfo.Add("OrderText",		DEFAULTWIDTH_OUTBOX_ORDERTEXT, TableColumnDataType.Text, TableColumnDisplayStyle.Stretch, AcctTypes.All);
			// OrderState		DEFAULTWIDTH_OUTBOX_ORDERSTATE
			tblInfo.Add("OrderState",		DEFAULTWIDTH_OUTBOX_ORDERSTATE, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// IntRef			DEFAULTWIDTH_OUTBOX_ORDERREFERENCE
			tblInfo.Add("OrderReference",	DEFAULTWIDTH_OUTBOX_ORDERREFERENCE, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Execution date/time	DEFAULTWIDTH_DATE
			tblInfo.Add("ExecutedDate",		DEFAULTWIDTH_DATE, TableColumnDataType.Date, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Currency code		DEFAULTWIDTH_CURRENCYCODE
			tblInfo.Add("CurrencyCode",		DEFAULTWIDTH_CURRENCYCODE, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Order amount			DEFAULTWIDTH_AMOUNT
			tblInfo.Add("Value",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// Add the table info
			g_vTableInfos[ViewID.Outbox] = tblInfo;

						
			// .. ViewID.Payees
			tblInfo = new TableInfo();
			// OID
			tblInfo.Add("OID",				DEFAULTWIDTH_OID, TableColumnDataType.Integer, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// PayeePayerName			DEFAULTWIDTH_PAYEEPAYERNAME
			tblInfo.Add("PayeePayerName",	DEFAULTWIDTH_PAYEEPAYERNAME, TableColumnDataType.Text, TableColumnDisplayStyle.Stretch | TableColumnDisplayStyle.Bold, AcctTypes.All);
			// Supplemental name info (EXTENSION)
			tblInfo.Add("PayeePayerNameSupplemental", DEFAULTWIDTH_PAYEE_COMMENT, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// IBAN						DEFAULTWIDTH_IBAN
			tblInfo.Add("IBAN",				DEFAULTWIDTH_IBAN, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// BIC						DEFAULTWIDTH_BIC
			tblInfo.Add("BIC",				DEFAULTWIDTH_BIC, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// BankName auto info		DEFAULTWIDTH_BANKNAME
			tblInfo.Add("PayeePayerBankName", DEFAULTWIDTH_BANKNAME, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Country auto info		DEFAULTWIDTH_COUNTRYCODE
			tblInfo.Add("PayeePayerBankCountry", DEFAULTWIDTH_COUNTRYCODE, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Legacy bank info			DEFAULTWIDTH_BANKCODE, DEFAULTWIDTH_ACCTNO
			tblInfo.Add("PayeePayerBankCode", DEFAULTWIDTH_BANKCODE, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// In Payees the legacy pair comes after IBAN, BIC, bank name and bank country, and
			// PayeePayerBankCountry reuses DEFAULTWIDTH_COUNTRYCODE (24). Payees has no icon or
			// AcctName column. Its Value column is None, as in Portfolio, and only PayeePayerName,
			// PayeePayerNameSupplemental and IBAN are All.
			tblInfo.Add("PayeePayerAcctNo",	DEFAULTWIDTH_ACCTNO, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Customer ID				DEFAULTWIDTH_PAYEE_CUSTOMERID
			tblInfo.Add("CustomerID",		DEFAULTWIDTH_PAYEE_CUSTOMERID, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Category				DEFAULTWIDTH_CATEGORY
			tblInfo.Add("Category",			DEFAULTWIDTH_CATEGORY, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Currency code		DEFAULTWIDTH_CURRENCYCODE
			tblInfo.Add("CurrencyCode",		DEFAULTWIDTH_CURRENCYCODE, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Amount				DEFAULTWIDTH_AMOUNT
			tblInfo.Add("Value",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// payee physical address header/street/country
			tblInfo.Add("PayeePayerAddress", DEFAULTWIDTH_ADDRESS, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// payee bank physical address header/street/country
			tblInfo.Add("PayeePayerBankAddress", DEFAULTWIDTH_ADDRESS, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// DD mandate ID
			tblInfo.Add("MandateId",		DEFAULTWIDTH_MANDATEID, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// DD mandate date of signature
			tblInfo.Add("MandateDateOfSignature", DEFAULTWIDTH_DATE, TableColumnDataType.Date, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Add the table info
			g_vTableInfos[ViewID.Payees] = tblInfo;

			// .. ViewID.SearchResult
			tblInfo = new TableInfo();
			// TypeIcon
			tblInfo.Add("TypeIcon",			DEFAULTWIDTH_ICON, TableColumnDataType.Icon, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// OID
			tblInfo.Add("OID",				DEFAULTWIDTH_OID, TableColumnDataType.Integer, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Date
			tblInfo.Add("Date",				DEFAULTWIDTH_DATE, TableColumnDataType.Date, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// AcctName
			tblInfo.Add("AcctName",			DEFAULTWIDTH_ACCTNAME, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// Party identifier
			tblInfo.Add("PayeePayerName",	DEFAULTWIDTH_PAYEEPAYERNAME, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// Country code				DEFAULTWIDTH_COUNTRYCODE
			tblInfo.Add("PayeePayerCountryCode", DEFAULTWIDTH_COUNTRYCODE, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Bank info				DEFAULTWIDTH_BANKCODE, DEFAULTWIDTH_ACCTNO
			tblInfo.Add("PayeePayerBankCode", DEFAULTWIDTH_BANKCODE, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// SearchResult marks AcctName as AcctTypes.All. Every other view that has an AcctName
			// column marks it None.
			tblInfo.Add("PayeePayerAcctNo",	DEFAULTWIDTH_ACCTNO, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Transaction details			DEFAULTWIDTH_ENTRYTEXT, DEFAULTWIDTH_ENDTOENDID, DEFAULTWIDTH_ORIGINATORID, DEFAULTWIDTH_BANKREF
			tblInfo.Add("EntryText",		DEFAULTWIDTH_ENTRYTEXT, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Unlike Acct, EntryText here is None rather than PayPal, and SearchResult has no
			// PayPalTxnStatus column.
			tblInfo.Add("EndToEndId",		DEFAULTWIDTH_ENDTOENDID, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// OriginatorId keeps its place between EndToEndId and BankRef.
			tblInfo.Add("OriginatorId",		DEFAULTWIDTH_ORIGINATORID, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// BankRef ends the transaction group, in the same order as in Acct.
			tblInfo.Add("BankRef",			DEFAULTWIDTH_BANKREF, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// DD mandate info				DEFAULTWIDTH_MANDATEID, DEFAULTWIDTH_CREDITORID
			tblInfo.Add("MandateId",		DEFAULTWIDTH_MANDATEID, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// SearchResult has no PurposeCode, OrderID, Primanota or Receipt columns, so Purpose
			// follows the mandate pair directly.
			tblInfo.Add("CreditorId",		DEFAULTWIDTH_CREDITORID, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// ..					DEFAULTWIDTH_PURPOSE
			tblInfo.Add("Purpose",			DEFAULTWIDTH_PURPOSE, TableColumnDataType.Text, TableColumnDisplayStyle.Stretch, AcctTypes.All);
			// Category				DEFAULTWIDTH_CATEGORY
			tblInfo.Add("Category",			DEFAULTWIDTH_CATEGORY, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Notes				DEFAULTWIDTH_NOTES
			tblInfo.Add("Notes",			DEFAULTWIDTH_NOTES, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Currency code		DEFAULTWIDTH_CURRENCYCODE
			tblInfo.Add("CurrencyCode",		DEFAULTWIDTH_CURRENCYCODE, TableColumnDataType.Text, TableColumnDisplayStyle.Plain, AcctTypes.None);
			// Amount				DEFAULTWIDTH_AMOUNT
			tblInfo.Add("Value",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// Add the table info
			g_vTableInfos[ViewID.SearchResult] = tblInfo;

			// .. ViewID.Totals (CategoryTotals): the cells CategoryTotalsView writes into each report row
			tblInfo = new TableInfo();
			// The Totals view has no OID or icon column. All seven of its columns use
			// AcctTypes.All and only Label stretches. Label uses DEFAULTWIDTH_CATEGORY (90).
			tblInfo.Add("Label",			DEFAULTWIDTH_CATEGORY, TableColumnDataType.Text, TableColumnDisplayStyle.Stretch, AcctTypes.All);
			// The Date column is 78 wide and typed Date, the same as every other date column.
			tblInfo.Add("Date",				DEFAULTWIDTH_DATE, TableColumnDataType.Date, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// Count uses DEFAULTWIDTH_INDEX (36) and is typed Integer. This is the only column in
			// the file that uses that constant.
			tblInfo.Add("Count",			DEFAULTWIDTH_INDEX, TableColumnDataType.Integer, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// DecValue and Budget are typed Currency with the Plain style, 90 each.
			tblInfo.Add("DecValue",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// Percent and PercentBudgetUsed are Text with AlignRight and use the Portfolio yield
			// width (64).
			tblInfo.Add("Percent",			DEFAULTWIDTH_PORTFITEM_YIELD, TableColumnDataType.Text, TableColumnDisplayStyle.AlignRight, AcctTypes.All);
			// Budget sits between the two percentage columns, matching DecValue in type and width.
			tblInfo.Add("Budget",			DEFAULTWIDTH_AMOUNT, TableColumnDataType.Currency, TableColumnDisplayStyle.Plain, AcctTypes.All);
			// Default widths here add up to 512: 90+78+36+90+64+90+64.
			tblInfo.Add("PercentBudgetUsed", DEFAULTWIDTH_PORTFITEM_YIELD, TableColumnDataType.Text, TableColumnDisplayStyle.AlignRight, AcctTypes.All);
			// Indexer assignment replaces any earlier entry for the same key instead of throwing
			// as Dictionary.Add would. A repeated ViewID block would therefore overwrite the
			// earlier one without any error. Each of the ten keys is assigned once in this
			// constructor.
			g_vTableInfos[ViewID.Totals] = tblInfo;
		}

		/// <summary>
		/// Get a TableInfo object by its view ID
		/// </summary>
		/// <param name="nViewID">
		/// The ViewID value
		/// </param>
		/// <returns>
		/// TableInfo object
		/// </returns>
		internal static TableInfo GetTableInfo (ViewID nViewID)
		{
			// Initialised to null. TryGetValue also sets its out argument to null for a reference
			// type when the key is missing.
			TableInfo	tblInfo = null;

			// The bool result of TryGetValue is not used, so the out value alone shows whether the
			// view is known.
			g_vTableInfos.TryGetValue(nViewID, out tblInfo);
			// Returns the stored instance itself, so each call for the same view yields the same
			// object, and changes made to it by a caller would show in later lookups. For a ViewID
			// outside the ten keys the result is null, so callers must check for it.
			return tblInfo;
		}
	}
}
