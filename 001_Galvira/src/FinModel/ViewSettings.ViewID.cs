using System;

namespace Galvira.FinModel
{
    /// <summary>
    /// Raised whenever a view's persisted settings change.
    /// </summary>
    public delegate void ViewSettingsChangedEventHandler(object sender, ViewSettingsChangedEventArgs e);

    /// <summary>
    /// Persistent settings of each view.
    /// </summary>
    [Flags]
    public enum ViewID
    {
        /// <summary>
        /// Each view has its own bit, so one value can name a set of views; add new views at the
        /// next free power of two, here 65536.
        /// </summary>
        None = 0,
        Home = 1,
        Acct = 2,
        Payments = 4,
        StandingOrders = 8,
        Portfolio = 16,
        Contacts = 32,
        Payees = 64,
        TanLists = 128,
        Categories = 256,
        Outbox = 512,
        SearchResult = 1024,
        Files = 2048,
        Totals = 4096,
        Traces = 8192,
        Welcome = 16384,
        Assets = 32768,
        Payers = 65536,
        Mandates = 131072,
        Rates = 262144,
        Map = 524288,
        Invoices = 1048576,
        /// <summary>
        /// View names that have no screen of their own (the Tool names below stand for the screens).
        /// </summary>
        Monitor = 2097152,
        Transactions = 4194304,
        Datev = 8388608,
        News = 16777216,

        // The names the toolbar and settings menus use; the main screen shows the account
        // transactions (or their monitor) in the account view, the DATEV figures in the category
        // totals and the news on the home view.
        ToolMonitor = Acct,             ToolTransactions = Acct,            ToolATMSearch = Map,
        ToolDatev = Totals,             ToolCategories = Categories,        ToolPayees = Payees,
        ToolPayers = Payers,            ToolMandates = Mandates,            ToolInvoices = Invoices,
        ToolAccounts = Home,            ToolPortfolio = Portfolio,          ToolNews = Home,
        ToolOrders = Outbox,
        View_AssistData = Contacts,     View_Category = Categories,         View_Order = Payees,
        View_ExchangeRate = Rates,
        /// <summary>
        /// A mask of every account-related view; test membership with (id &amp; AllAcctViews) != 0.
        /// </summary>
        AllAcctViews = Acct | Payments | StandingOrders | Portfolio | Assets,

        /// <summary>
        /// The views of the view models (BankingViews) and their fragments that this list has not:
        /// each its own bit after News; the two views that have no screen (TaxVoucherView,
        /// ContractView) take the sign bit, kept apart by the Home bit.
        /// </summary>
        Outlook = 33554432, Accts = 67108864, Groups = 134217728, PayChecks = 268435456,
        ViewNotifications = 536870912, Inbox = 1073741824, ExchangeRates = Rates,
        TaxVoucherView = int.MinValue, ContractView = int.MinValue | Home,

        /// <summary>
        /// The names the view models and their fragments give the views of this list.
        /// </summary>
        HomeView = Home, ViewHome = Home, AcctStmt = Acct, AcctStmtView = Acct, Paymts = Payments,
        AcctPaymtsView = Payments, AcctStos = StandingOrders, AcctStosView = StandingOrders,
        AcctStandingOrders = StandingOrders, Portf = Portfolio, AcctPortf = Portfolio,
        AcctPortfView = Portfolio, AcctFilesView = Files, AcctAssets = Assets, AcctAssetsView = Assets,
        PayeesView = Payees, ViewPayees = Payees, CategoriesView = Categories, ViewCategories = Categories,
        OnlineContactsView = Contacts, ViewContacts = Contacts, OutboxView = Outbox, ViewOutbox = Outbox,
        SearchView = SearchResult, ViewSearch = SearchResult, Search = SearchResult,
        CategoryTotals = Totals, CategoryTotalsView = Totals, TotalsView = Totals, ViewTotals = Totals,
        OnlineTracesView = Traces, ViewTraces = Traces, AcctOutlook = Outlook, AcctsView = Accts,
        AcctGroupsView = Groups, AcctPayChecksView = PayChecks, ExchangeRatesView = ExchangeRates,
        InvoicesView = Invoices, MandatesView = Mandates, PayersView = Payers, AcctInfoViews = AllAcctViews,

        /// <summary>
        /// The names the BotBanking main screen gives its views: the account view's tabs, and the
        /// account-type views that it shows as tabs of the account view.
        /// </summary>
        Stmt = Acct, Sto = StandingOrders, StandingOrdersSend = StandingOrders, Asset = Assets, File = Files,
        PayCheck = PayChecks, AccountSummary = Home,
        BankAcctTypes = Acct | Payments | StandingOrders | Portfolio | Assets | Files | PayChecks,
    }
}
