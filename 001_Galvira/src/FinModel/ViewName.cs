/*
 * Maps view IDs to their internal names and back, and uses those names as text keys for display
 * names and help texts. The string constants are the only source of the names. GetViewID and
 * GetViewName are inverse switches over the same set of views. GetViewDisplayName and
 * GetViewHelpText pass the names to Txt.Get. Adding a view needs a constant plus a case in each of
 * the three switches. Without them the view resolves to None in one direction and to null in the
 * other.
 */
using Galvira.AppBase;
using Galvira.Util;

namespace Galvira.FinModel
{
	internal class ViewName
	{
		public static ViewID GetViewID(string sViewName)
		{
			ViewID eViewID = ViewID.None;
			// A null or unknown name matches no case and gives ViewID.None. Matching is exact and
			// case-sensitive, so "viewhome" also gives None.
			switch (sViewName)
			{
				case Home:				eViewID = ViewID.Home;					break;
				case Acct:				eViewID = ViewID.Acct;					break;
				case Payments:			eViewID = ViewID.Payments;				break;
				case StandingOrders:	eViewID = ViewID.StandingOrders;		break;
				case Portfolio:			eViewID = ViewID.Portfolio;				break;
				case Contacts:			eViewID = ViewID.Contacts;				break;
				case Payees:			eViewID = ViewID.Payees;				break;
				case TanLists:			eViewID = ViewID.TanLists;				break;
				case Categories:		eViewID = ViewID.Categories;			break;
				case Outbox:			eViewID = ViewID.Outbox;				break;
				case SearchResult:		eViewID = ViewID.SearchResult;			break;
				case Files:				eViewID = ViewID.Files;					break;
				case Totals:			eViewID = ViewID.Totals;				break;
				case Traces:			eViewID = ViewID.Traces;				break;
				case Welcome:			eViewID = ViewID.Welcome;				break;
				case Assets:			eViewID = ViewID.Assets;				break;
				case Payers:	eViewID = ViewID.Payers;	break;
				case Mandates:	eViewID = ViewID.Mandates;	break;
				case Rates:	eViewID = ViewID.Rates;	break;
				case Map:	eViewID = ViewID.Map;	break;
				case Invoices:	eViewID = ViewID.Invoices;	break;
				case Monitor:	eViewID = ViewID.Monitor;	break;
				case Transactions:	eViewID = ViewID.Transactions;	break;
				case Datev:	eViewID = ViewID.Datev;	break;
				case News:	eViewID = ViewID.News;	break;
			}
			return eViewID;
		}

		public static string GetViewName(ViewID nViewID)
		{
			string sName = null;
			// An ID without a case, such as None, gives null. GetViewHelpText relies on this to
			// return null instead of looking up a key.
			switch (nViewID)
			{
				case ViewID.Home:			sName = Home;				break;
				case ViewID.Acct:			sName = Acct;				break;
				case ViewID.Payments:		sName = Payments;			break;
				case ViewID.StandingOrders:	sName = StandingOrders;		break;
				case ViewID.Portfolio:		sName = Portfolio;			break;
				case ViewID.Contacts:		sName = Contacts;			break;
				case ViewID.Payees:			sName = Payees;				break;
				case ViewID.TanLists:		sName = TanLists;			break;
				case ViewID.Categories:		sName = Categories;			break;
				case ViewID.Outbox:			sName = Outbox;				break;
				case ViewID.SearchResult:	sName = SearchResult;		break;
				case ViewID.Files:			sName = Files;				break;
				case ViewID.Totals:			sName = Totals;				break;
				case ViewID.Traces:			sName = Traces;				break;
				case ViewID.Welcome:		sName = Welcome;			break;
				case ViewID.Assets:			sName = Assets;				break;
				case ViewID.Payers:	sName = Payers;	break;
				case ViewID.Mandates:	sName = Mandates;	break;
				case ViewID.Rates:	sName = Rates;	break;
				case ViewID.Map:	sName = Map;	break;
				case ViewID.Invoices:	sName = Invoices;	break;
				case ViewID.Monitor:	sName = Monitor;	break;
				case ViewID.Transactions: sName = Transactions;	break;
				case ViewID.Datev:	sName = Datev;	break;
				case ViewID.News:	sName = News;	break;
			}
			return sName;
		}

		/// <summary>
		/// The help text of a view, under its internal name plus "_HelpText".
		/// </summary>
		public static string GetViewHelpText(ViewID nViewID)
		{
			string sName = GetViewName(nViewID);
			// ViewID.Home, for example, gives the key "ViewHome_HelpText".
			return (sName == null) ? null : Txt.Get(sName + "_HelpText");
		}

		public static string GetViewDisplayName(ViewID nViewID)
		{
			string sName = null;
			// This has the same cases as GetViewName, but each one passes the constant to Txt.Get,
			// so ViewID.Home is looked up under "ViewHome". An unmapped ID returns null without
			// any lookup.
			switch (nViewID)
			{
				case ViewID.Home:			sName = Txt.Get(Home);				break;
				case ViewID.Acct:			sName = Txt.Get(Acct);				break;
				case ViewID.Payments:		sName = Txt.Get(Payments);			break;
				case ViewID.StandingOrders:	sName = Txt.Get(StandingOrders);	break;
				case ViewID.Portfolio:		sName = Txt.Get(Portfolio);			break;
				case ViewID.Contacts:		sName = Txt.Get(Contacts);			break;
				case ViewID.Payees:			sName = Txt.Get(Payees);			break;
				case ViewID.TanLists:		sName = Txt.Get(TanLists);			break;
				case ViewID.Categories:		sName = Txt.Get(Categories);		break;
				case ViewID.Outbox:			sName = Txt.Get(Outbox);			break;
				case ViewID.SearchResult:	sName = Txt.Get(SearchResult);		break;
				case ViewID.Files:			sName = Txt.Get(Files);				break;
				case ViewID.Totals:			sName = Txt.Get(Totals);			break;
				case ViewID.Traces:			sName = Txt.Get(Traces);			break;
				case ViewID.Welcome:		sName = Txt.Get(Welcome);			break;
				case ViewID.Assets:			sName = Txt.Get(Assets);			break;
				case ViewID.Payers:	sName = Txt.Get(Payers);	break;
				case ViewID.Mandates:	sName = Txt.Get(Mandates);	break;
				case ViewID.Rates:	sName = Txt.Get(Rates);	break;
				case ViewID.Map:	sName = Txt.Get(Map);	break;
				case ViewID.Invoices:	sName = Txt.Get(Invoices);	break;
				case ViewID.Monitor:	sName = Txt.Get(Monitor);	break;
				case ViewID.Transactions: sName = Txt.Get(Transactions);	break;
				case ViewID.Datev:	sName = Txt.Get(Datev);	break;
				case ViewID.News:	sName = Txt.Get(News);	break;
			}
			return sName;
		}

		#region Public Constants

		/// <summary>
		/// Each value is both a name that GetViewID accepts and the text key for the view's display
		/// name and help text. Renaming a value changes both the accepted name and the texts that
		/// are looked up.
		/// </summary>
		public const string Home =			"ViewHome";
		public const string Acct =			"ViewAcct";
		public const string Payments =		"ViewPayments";
		public const string StandingOrders ="ViewStandingOrders";
		public const string Portfolio =		"ViewPortfolio";
		public const string Contacts =		"ViewContacts";
		public const string Payees =		"ViewPayees";
		public const string TanLists =		"ViewTanLists";
		public const string Categories =	"ViewCategories";
		public const string Outbox =		"ViewOutbox";
		public const string SearchResult =	"ViewSearchResult";
		public const string Files =			"ViewFiles";
		public const string Totals =		"ViewTotals";
		public const string Traces =		"ViewTraces";
		public const string Welcome =		"ViewWelcome";
		public const string Assets =		"ViewAssets";
		public const string Payers =	"ViewPayers";
		public const string Mandates =	"ViewMandates";
		public const string Rates =	"ViewRates";
		public const string Map =	"ViewMap";
		public const string Invoices =	"ViewInvoices";
		public const string Monitor =	"ViewMonitor";
		public const string Transactions ="ViewTransactions";
		public const string Datev =	"ViewDatev";
		public const string News =	"ViewNews";

		#endregion
	}
}
