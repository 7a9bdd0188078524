/*
 * Declares the contracts between the model and its views and services. They cover a view of model
 * objects with its status, sorting and reports, the fields a payment template supplies, read and
 * category markers, order validation, saving and submission, online send and receive, the docket a
 * send/receive run writes to and asks for credentials through, commands, and printable objects. No
 * behaviour lives here; each interface fixes only names and signatures.
 */
using Android.Media;
using Java.Interop;
using Galvira.Printing;
using Galvira.Swift;
using Galvira.Util;
using System;

namespace Galvira.FinModel
{
    ////////////////////////////////////////////////////////////////////////
    // FinModel.IModelObjectView

    public interface IModelObjectView
    {
        event EventHandler Changed;

        Model       Model               { get; }
        /// <summary>
        /// Identifies which view this object set belongs to.
        /// </summary>
        ViewID      ViewID              { get; }
        int         Count               { get; }
        string      StatusLabel         { get; }
        decimal     StatusValue         { get; }
        string      StatusCurrency      { get; }
        string      StatusValueDisplayString { get; }
        string      BadgeText           { get; }
        TableLayout TableLayout         { get; }
        string      SortColumn          { get; }
        TableSortOrder SortOrder        { get; }

                /// <summary>
                /// Column and order are set together, so an implementation can re-sort once for the
                /// pair.
                /// </summary>
                void SetSortOrder(string sSortColumn, TableSortOrder nSortOrder);

        TableScrollPosition DefaultScrollPosition { get; }
        /// <summary>
        /// The report covers the objects selected by their indices in the view.
        /// </summary>
        ReportDocument CreateReport(int[] vnObjectIndices);
    }


    ////////////////////////////////////////////////////////////////////////
    // IPaymtTemplate

    public interface IPaymtTemplate
    {
        /// <summary>
        /// Everything a payment form needs to prefill a new payment, read only, from the model down
        /// to the mandate fields of a direct debit.
        /// </summary>
        Model Model
        {
            get;
        }

        Acct Acct
        {
            get;
        }

        string Name
        {
            get;
        }

        string DomesticAcctNo
        {
            get;
        }

        string IBAN
        {
            get;
        }

        string DomesticBankCode
        {
            get;
        }

        string BIC
        {
            get;
        }

        string CurrencyCode
        {
            get;
        }

        decimal Amount
        {
            get;
        }

        SwiftTextLines PaymtPurpose
        {
            get;
        }

        string UserCategory
        {
            get;
        }

        string CountryCode
        {
            get;
        }

        string Address
        {
            get;
        }

        string BankName
        {
            get;
        }

        string BankAddress
        {
            get;
        }

        string MandateId
        {
            get;
        }

        SwiftDate MandateDateOfSignature
        {
            get;
        }
    }


    ////////////////////////////////////////////////////////////////////////
    // ICategorizableObject

    /// <summary>
    /// An object the person marks read or unread (statement entries, files).
    /// </summary>
    public interface IReadableObject
    {
        /// <summary>
        /// Gettable and settable, so a view can toggle the read mark.
        /// </summary>
        bool ReadStatus { get; set; }
    }

    public interface ICategorizableObject
    {
        string UserCategory
        {
            get;
            set;
        }
    }


    ////////////////////////////////////////////////////////////////////////
    // ISubmitOrder

    public interface ISubmitOrder
    {
        /// <summary>
        /// Each member takes the order type, so one object can offer validation, saving and
        /// submission for several order types.
        /// </summary>
        string ValidateOrder(OutboxOrderType nOrderType);
        bool CanSaveOrder(OutboxOrderType nOrderType);
        void SaveOrder(OutboxOrderType nOrderType);
        bool CanSubmitOrder(OutboxOrderType nOrderType);
        /// <summary>
        /// Submission takes the outbox the order goes into and returns the created order.
        /// </summary>
        OutboxOrder SubmitOrder(Outbox aOutbox, OutboxOrderType nOrderType);
    }



    ////////////////////////////////////////////////////////////////////////
    // FinModel.IOnlineBanking

    public interface IOnlineBanking
    {
        void SendReceiveAll(string sAction);

        /// <summary>
        /// Sends and receives for the given accounts, limited to what the flags select.
        /// </summary>
        void SendReceive(Acct[] vAccts,
                         OnlineSendReceiveFlags nFlags,
                         string sAction);

        void SendOrders(OutboxOrder[] vOrders, string sAction);
    }



    ////////////////////////////////////////////////////////////////////////
    // FinModel.IOnlineDocket

    public interface IOnlineDocket
    {
        /// <summary>
        /// Raised when the run the docket records has finished.
        /// </summary>
        event EventHandler<OnlineDocketFinishedEventArgs>
                                Finished;

        OnlineDocketState   State { get; }

        /// <summary>
        /// Starts a run under the given title.
        /// </summary>
        void Init(string sTitle);

        // Cancellation
        bool CancelFlag { get; }
        void Abort();
        void Cancel();

        void Append(OnlineDocketIcon nIcon, string sText);
        void Finish();

        void TraceAppend(string sText);
        void TraceAppendLine(string sText);

        // Connection services
        bool ConnectToInternet();
        void DisconnectFromInternet();

        /// <summary>
        /// The credential object is passed in to be filled; the result tells whether it was.
        /// </summary>
        bool GetCredential(OnlineCredential aCredential);
        object SelectObject(string sHeading, string sPrompt,
                            object[] vObjects);

        /// <summary>
        /// The icon of the run's most severe line.
        /// </summary>
        OnlineDocketIcon WorstIcon { get; }
    }



    /////////////////////////////////////////////////////////////////////////
    // ICommand

    public interface ICommand : IDisposable
    {
        string              Name                { get; }
        string              Description         { get; }
        string              IconName            { get; }

        bool                Enabled             { get; }
        /// <summary>
        /// Raised when Enabled changes, so a command's button can follow it.
        /// </summary>
        event EventHandler  EnabledChanged;

        bool Execute();
    }



    /////////////////////////////////////////////////////////////////////////
    // IPrintableObject

    public interface IPrintableObject
    {
        /// <summary>
        /// Lets callers ask whether CreateReport can produce a report before calling it.
        /// </summary>
        bool CanCreateReport { get; }
        ModelDocument CreateReport();
    }
}
