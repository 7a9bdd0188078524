/*
 * Runs an online-banking job on a background thread and provides the steps that concrete scripts
 * are built from. RunScript stores a docket and starts _ScriptThread. That thread waits for the
 * docket to be Running, connects to the internet, checks the banking licence, calls the subclass's
 * Run, and finally disconnects and finishes the docket. The protected helpers connect a contact,
 * send orders and download statements, balances, files and other data; they append progress lines
 * and change the shared Model only while holding the model mutex. The nested ScriptDocket keeps
 * lines, trace and state inside the script and forwards them to the app's docket; a user question
 * blocks the script thread on an event until the app answers or the run is cancelled.
 * OnlineSendOrdersScript groups outbox orders by contact so that each contact is connected once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;

using Galvira.AppBase;
using Galvira.Swift;
using Galvira.Sepa;
using Galvira.Util;

namespace Galvira.FinModel {
    /// <summary>
    /// Subclasses supply Run, which executes on the script thread, or on the caller's thread
    /// through RunAsSubScript.
    /// </summary>
    public abstract class OnlineScript {

        //--------------------------------------------------------------------

        #region Construction and Destruction

        public OnlineScript(
            Model aModel
        ) {
            m_aModel = aModel;
            // A Mutex is owned by the thread that took it, so UnlockModel must run on the same
            // thread as the LockModel it pairs with; that thread may take it again without
            // blocking.
            m_aModelLock = new Mutex();
        }

        protected abstract void Run();

        #endregion

        #region Public Methods

        /// <summary>
        /// The docket must reach OnlineDocketState.Running, because _ScriptThread keeps polling
        /// until it does. The Model.Contacts read happens on the calling thread, before the script
        /// thread starts.
        /// </summary>
        public void RunScript(
            IOnlineDocket aDocket
        ) {
            m_aDocket = aDocket;

            // ensure all config and card parameters are loaded
            OnlineContacts vContacts = Model.Contacts;

            m_aScriptThread = new Thread(_ScriptThread);
            m_aScriptThread.Start();
        }

        public void AbortScript() {
            if (m_aScriptThread != null) {
                // With a ScriptDocket, Abort raises the cancel flag and marks the docket Aborted,
                // so _ScriptThread skips Finish. It also releases a script that is waiting for a
                // dialog answer.
                Docket.Abort();
                // Taking the model mutex waits until any model update in progress on the script
                // thread has ended; only then is the field cleared.
                LockModel();
                // .NET has no Thread.Abort (it throws PlatformNotSupportedException): the aborted
                // docket raises CancelFlag, at which the script thread stops.
                m_aScriptThread = null;
                UnlockModel();
            }
        }

        #endregion

        #region Running for OnlineBanking

        /// <summary>
        /// Runs the script for aBanking in its own thread. The script keeps its docket itself (the
        /// lines, the trace, the state) and hands each line and each question to the user on to
        /// aDocket, the docket the app shows. An unattended run, or one without a docket, asks the
        /// user nothing: a question gets no answer.
        /// </summary>
        public void RunScript(
            OnlineBanking aBanking,
            IOnlineDocket aDocket,
            bool fUnattended
        ) {
            // Both fields are read by ScriptDocket: m_fUnattended in its question methods and
            // m_aBanking in Finish.
            m_aBanking = aBanking;
            m_fUnattended = fUnattended;
            // ScriptDocket's constructor already sets the state to Running, so _ScriptThread
            // starts work at once.
            RunScript(new ScriptDocket(this, aDocket));
        }

        /// <summary>
        /// Waits until the script thread has ended.
        /// </summary>
        public void AwaitScript() {
            // The field is copied to a local first because _ScriptThread clears it when it ends;
            // Join on a thread that has already ended returns at once.
            Thread aThread = m_aScriptThread;
            if (aThread != null) {
                aThread.Join();
            }
        }

        /// <summary>
        /// The user cancels: the script stops at its next cancel check, and a question to the user
        /// still open is answered with no.
        /// </summary>
        public void CancelScript() {
            if (m_aDocket != null) {
                // For a ScriptDocket this also releases AwaitDocketDialog, which then reports no
                // answer because CancelFlag is set.
                m_aDocket.Cancel();
            }
        }

        /// <summary>
        /// Whether the app shows the whole docket rather than a docket bar.
        /// </summary>
        public bool Modal {
            get { return m_fModal; }
            set { m_fModal = value; }
        }

        public OnlineBanking Banking {
            get { return m_aBanking; }
        }

        public OnlineDocketState DocketState {
            get { return m_nDocketState; }
        }

        public bool CancelFlag {
            get { return m_fCancelFlag; }
        }

        /// <summary>
        /// A copy of the docket lines so far.
        /// </summary>
        public OnlineDocketItems DocketItems {
            get {
                // The list is locked because Append adds lines from the script thread while the
                // app reads them from another.
                lock (m_vDocketItems) {
                    return new OnlineDocketItems(m_vDocketItems);
                }
            }
        }

        /// <summary>
        /// The last line, an empty one while there is none.
        /// </summary>
        public OnlineDocketItem CurrentDocketItem {
            get {
                lock (m_vDocketItems) {
                    return (m_vDocketItems.Count > 0) ?
                        m_vDocketItems[m_vDocketItems.Count - 1] :
                        new OnlineDocketItem(OnlineDocketIcon.None, String.Empty);
                }
            }
        }

        public OnlineDocketItem WorstDocketItem {
            get {
                lock (m_vDocketItems) {
                    return m_vDocketItems.WorstItem;
                }
            }
        }

        /// <summary>
        /// The trace saved with the model when the run ended.
        /// </summary>
        public OnlineTrace SavedTrace {
            get { return m_aSavedTrace; }
        }

        /// <summary>
        /// The run has ended, was not cancelled, and nothing worse than Info was reported (as
        /// OnlineDocketFinishedEventArgs.Success).
        /// </summary>
        public bool Success {
            get {
                // Icons are compared by value, so any line whose icon is above Info makes this
                // false. So does a run that is unfinished, aborted or ended in the Exception
                // state.
                return m_nDocketState == OnlineDocketState.Completed && !m_fCancelFlag &&
                    WorstDocketItem.Icon <= OnlineDocketIcon.Info;
            }
        }

        /// <summary>
        /// Appends a line to the docket (e.g. from the app's credential form).
        /// </summary>
        public void DocketAppend(
            OnlineDocketIcon nIcon,
            string sText
        ) {
            if (m_aDocket != null) {
                // Does nothing until RunScript or RunAsSubScript has set a docket.
                m_aDocket.Append(nIcon, sText);
            }
        }

        /// <summary>
        /// The app's answer to a credential question of the docket.
        /// </summary>
        public void GetCredentialFinished(
            bool fSuccess
        ) {
            // The answer is stored before Set, because the waiting script thread reads
            // m_fDialogResult as soon as the event is signalled.
            m_fDialogResult = fSuccess;
            m_aDialogSignal.Set();
        }

        /// <summary>
        /// The app's answer to a selection question of the docket: the object picked, or null.
        /// </summary>
        public void SelectObjectFinished(
            object aObject
        ) {
            m_aDialogObject = aObject;
            // A null pick counts as no answer.
            m_fDialogResult = (aObject != null);
            m_aDialogSignal.Set();
        }

        /// <summary>
        /// A docket that asks the user calls this before it hands the question to the app, and
        /// then waits in AwaitDocketDialog for the answer.
        /// </summary>
        internal void BeginDocketDialog() {
            // After an answer the event stays signalled until it is reset here. Without this call,
            // AwaitDocketDialog would return at once with the previous answer.
            m_fDialogResult = false;
            m_aDialogObject = null;
            m_aDialogSignal.Reset();
        }

        internal bool AwaitDocketDialog(
            out object aObject
        ) {
            // Blocks the script thread until an answer, Cancel or Abort sets the event. With
            // CancelFlag raised the result is false even if the user said yes.
            m_aDialogSignal.WaitOne();
            aObject = m_aDialogObject;
            return m_fDialogResult && !m_fCancelFlag;
        }

        #endregion

        #region Internal Script Helpers

        internal void RunAsSubScript(
            IOnlineDocket aDocket
        ) {
            // Replaces this script's docket and runs Run synchronously on the calling thread.
            // There is no internet connection, licence check or Finish, which only _ScriptThread
            // adds.
            m_aDocket = aDocket;
            Run();
        }

        internal void LockModel() {
            // The helpers below hold the mutex only around the model update, not around the
            // network call, so the app thread waits only for the update itself.
            m_aModelLock.WaitOne();
        }

        internal void UnlockModel() {
            m_aModelLock.ReleaseMutex();
        }

        #endregion

        #region Utilities (Scripts)

        protected Model Model {
            get { return m_aModel; }
        }

        protected IOnlineDocket Docket {
            get { return m_aDocket; }
        }

        protected bool Connect(
            OnlineContact aContact
        ) {
            // Returns false when the run is cancelled, synchronisation fails, a licence or OEM
            // bank-code rule refuses the contact, or the contact's own Connect fails. Accounts
            // found by the sync and by Connect are set up in the model separately.
            Docket.Append(OnlineDocketIcon.Heading1, aContact.ContactName);

            var avAccts = new List<Acct>();

            // After a successful sync the contact must no longer need one; a second round is
            // refused below.
            if (aContact.NeedSynchronisation) {
                if (Docket.CancelFlag) {
                    return false;
                }

                Docket.Append(
                    OnlineDocketIcon.Progress,
                    Txt.Get("OnlineScript_Sync")
                );
                if (!aContact.Synchronise(Docket, avAccts, null)) {
                    return false;
                }

                if (aContact.NeedSynchronisation) {
                    return false; // double sync not wanted
                }

                if (!Docket.CancelFlag) {
                    LockModel();
                    Model.AutoSetupAccts(Docket, avAccts, false);
                    UnlockModel();
                    // Clearing the list keeps the accounts already set up from being passed again
                    // together with those Connect adds.
                    avAccts.Clear();
                }
            }

            if (Docket.CancelFlag) {
                return false;
            }

            // Without the multi-bank purchase only one bank code may be used, and the first
            // contact to connect fixes it. For example, with no starter code stored, a contact
            // with code X stores X and gets an Info line. A later contact with code Y then gets
            // two Error lines, naming the stored X and the refused Y, and is not connected.
            if (!InAppPurchases.HasMultiBank) {
                var sStarter = InAppPurchases.StarterBankCode;
                var sBankCode = aContact.BankCode;

                if (sBankCode == null) {
                    Docket.Append(
                        OnlineDocketIcon.Error,
                        Txt.Get("OnlineScript_StarterNoBankCode")
                    );
                    return false;
                }

                if (sStarter == null) {
                    InAppPurchases.StarterBankCode = sBankCode;
                    Docket.Append(
                        OnlineDocketIcon.Info,
                        Txt.Format(
                            "OnlineScript_StarterBankCode",
                            sBankCode
                        )
                    );
                } else if (sStarter != sBankCode) {
                    Docket.Append(
                        OnlineDocketIcon.Error,
                        Txt.Format(
                            "OnlineScript_StarterBankCode",
                            sStarter
                        )
                    );
                    Docket.Append(
                        OnlineDocketIcon.Error,
                        Txt.Format(
                            "OnlineScript_StarterWrongBankCode",
                            sBankCode
                        )
                    );
                    return false;
                }
            }

            string sOEMBankCode;
            // When the app manifest names an OEM bank code, a contact with a different code may
            // connect only if the model already has a ready contact with the OEM code.
            if (App.Singleton.Manifest.AppParameters.TryGetValue(
                "OEM_BankCode", out sOEMBankCode
            )) {
                if (sOEMBankCode != aContact.BankCode) {
                    if (!Model.Contacts.ContainsReadyBankCode(sOEMBankCode)) {
                        Docket.Append(
                            OnlineDocketIcon.Fatal,
                            Txt.Format(
                                "OnlineScript_NoOEMBankCodeFound",
                                sOEMBankCode
                            )
                        );
                        return false;
                    }
                }
            }

            // Connect fills avAccts with the accounts it reports. Unless the run was cancelled,
            // they are set up even when fResult is false.
            var fResult = aContact.Connect(Docket, avAccts);

            if (!Docket.CancelFlag) {
                LockModel();
                Model.AutoSetupAccts(Docket, avAccts, false);
                UnlockModel();
            }

            return fResult;
        }

        protected void Disconnect(
            OnlineContact aContact,
            bool fAbort
        ) {
            // Contacts that are not connected are left alone, so this may be called after a failed
            // Connect.
            if (aContact.Connected) {
                aContact.Disconnect(fAbort);
            }
        }

        protected OnlineContactResult SendOrder(
            OnlineContact aContact,
            OutboxOrder aOrder
        ) {
            // EndUpdate in the finally block closes the update on every path, including the early
            // Error return.
            aOrder.BeginUpdate();
            try {
                if (aOrder.OrderText != null) {
                    // Only the first line of the order text is shown; splitting on either CR or LF
                    // yields the text before the first line break.
                    var avLines = aOrder.OrderText.Split('\r', '\n');
                    Docket.Append(
                        OnlineDocketIcon.Progress,
                        avLines[0]
                    );
                }

                // These order types need the business purchase and are refused before the order's
                // state is touched.
                if (!InAppPurchases.HasBusiness) {
                    switch (aOrder.OrderType) {
                        case OutboxOrderType.SepaSingDirDeb:
                        case OutboxOrderType.SepaMultRemitt:
                        case OutboxOrderType.SepaMultDirDeb:
                        case OutboxOrderType.SepaCancelPostdatedSingDirDeb:
                        case OutboxOrderType.MultIntRemitt:
                        case OutboxOrderType.SepaSetupStandingDirDeb:
                        case OutboxOrderType.SepaModifyStandingDirDeb:
                        case OutboxOrderType.SepaCancelStandingDirDeb:
                            Docket.Append(
                                OnlineDocketIcon.Error,
                                Txt.Get("OnlineScript_BusinessOrderNotAllowed")
                            );
                            return OnlineContactResult.Error;
                    }
                }

                // The state moves to Sending before the contact is called, and the contact is
                // given this script rather than only its docket.
                aOrder.SetState(OutboxOrderState.Sending);
                var cr = aContact.SendOrder(
                    this,
                    aOrder.OrderAcct,
                    aOrder
                );
                return cr;

            } finally {
                aOrder.EndUpdate();
            }
        }

        protected OnlineContactResult DownloadStatement(
            OnlineContact aContact,
            Acct aAcct
        ) {
            // dtNow is taken before the download and stored as LastStmtDownloadDate on success.
            var dtNow = SwiftDate.Now;
            SwiftDate dtFrom;

            if (aAcct.Stmt.IsEmpty) {
                Docket.Append(
                    OnlineDocketIcon.Progress,
                    Txt.Get("OnlineScript_FirstStmt")
                );

                // A first download asks for everything since the account's opening date.
                dtFrom = aAcct.OpeningDate;
                if (aContact.Internet ==
                    "https://www.netbank-money.de/hbci/pintan/PinTanServlet" ||
                    aContact.Internet ==
                    "https://www.bankingonline.de/hbci/pintan/PinTanServlet"
                ) {
                    // these servers only deliver a limited statement history
                    dtFrom = new SwiftDate(
                        DateTime.Today.AddDays( -aContact.MaxStatementHistory)
                    );
                }

            } else {
                Docket.Append(
                    OnlineDocketIcon.Progress,
                    Txt.Get("OnlineScript_NewStmt")
                );

                // A later download starts either one day before the last statement entry or seven
                // days before the last download, whichever is later. For example, a last entry 10
                // days ago and a last download 3 days ago give 11 and 10 days ago, so the start is
                // 10 days ago.
                var d1 = DateTime.Today;
                var d2 = aAcct.Stmt.LastEntryDate.ToDateTime().AddDays(-1.0);
                var d3 = aAcct.LastStmtDownloadDate;
                var d4 = d3.IsNull ? DateTime.MinValue : 
                    d3.ToDateTime().AddDays(-7.0);
                var dt = (d2 > d4) ? d2 : d4;
                // Credit-card accounts always reach back at least 30 days, so a start of 10 days
                // ago becomes 30 days ago.
                if (aAcct.AcctType == AcctTypes.CreditCard) {
                    var d5 = DateTime.Today.AddDays(-30.0);
                    if (dt > d5) {
                        dt = d5;
                    }
                }

                // The start may not be earlier than the account's storage period allows;
                // int.MaxValue means there is no such limit.
                int nPeriod = aAcct.StoragePeriod;
                DateTime dtMax = (nPeriod == int.MaxValue) ? 
                    DateTime.MinValue : d1.AddDays(- aAcct.StoragePeriod);
                if (dt < dtMax) {
                    dt = dtMax;
                }

                // The start may not be earlier than the contact's history limit either; when this
                // limit cuts the range, a Fatal line reports it.
                DateTime d6 = d1.AddDays(-aContact.MaxStatementHistory);
                if (dt < d6) {
                    dt = d6;
                    Docket.Append(
                        OnlineDocketIcon.Fatal,
                        Txt.Get("OnlineScript_LostStmt")
                    );
                }

                // A start after today is brought back to today.
                if (dt > d1) {
                    dt = d1;
                }

                dtFrom = new SwiftDate(dt);
            }

            var vNew = new List<AcctStmtEntry>();
            var vAdvised = new List<AcctStmtEntry>();
            SwiftBalance aOpenBalance;

            var cr = aContact.DownloadEntries(            
                aAcct,
                dtFrom,
                vNew,
                vAdvised,
                out aOpenBalance
            );
            if (cr == OnlineContactResult.Success) {
                // Only leading entries dated before dtFrom are dropped; the loop stops at the
                // first entry dated on or after it.
                while (vNew.Count > 0) {
                    var aNew = vNew[0];
                    if (aNew.EntryDate >= dtFrom) {
                        break;
                    }
                    vNew.RemoveAt(0);
                }
                // The statement import, the download date and the advised payments all change
                // under one model lock and one update bracket.
                LockModel();
                aAcct.BeginUpdate();
                aAcct.Stmt.ImportDownloadNew(
                    vNew,
                    aOpenBalance
                );
                if (aAcct.LastStmtDownloadDate != dtNow) {
                    aAcct.LastStmtDownloadDate = dtNow;
                }
                // Advised payments are replaced only on accounts that keep payments.
                if (aAcct.Paymts != null) {
                    aAcct.Paymts.ReplaceAdvisedPaymts(vAdvised);
                }
                aAcct.EndUpdate();
                UnlockModel();
            }

            return cr;
        }

        protected OnlineContactResult DownloadBalance(
            OnlineContact aContact,
            Acct aAcct
        ) {
            Docket.Append(
                OnlineDocketIcon.Progress,
                Txt.Get("OnlineScript_Balance")
            );

            SwiftBalance aEndBalance;
            SwiftAmt aLineOfCredit;

            var cr = aContact.DownloadBalance(
                aAcct,
                out aEndBalance,
                out aLineOfCredit
            );
            // The balance is written only when the contact delivered one, and the credit line only
            // when its amount is not null.
            if (cr == OnlineContactResult.Success && aEndBalance != null) {
                LockModel();
                aAcct.BeginUpdate();

                aAcct.OnlineBalanceDate = aEndBalance.Date;
                aAcct.OnlineBalanceValue = aEndBalance.DecValue;

                if (!aLineOfCredit.IsNull) {
                    aAcct.LineOfCreditAmount = aLineOfCredit.Value;
                }

                aAcct.EndUpdate();
                UnlockModel();
            }

            return cr;
        }

        protected OnlineContactResult DownloadStandingOrders(
            OnlineContact aContact,
            Acct aAcct
        ) {
            Docket.Append(
                OnlineDocketIcon.Progress,
                Txt.Get("OnlineScript_StandingOrders")
            );

            AcctSto[] avStandingOrders;
            var cr = aContact.DownloadStandingOrders(aAcct, out avStandingOrders);
            // Nothing in the model changes when the download fails or returns no list.
            if (cr == OnlineContactResult.Success && avStandingOrders != null) {
                LockModel();
                aAcct.Stos.Replace(AcctStoState.Bank, avStandingOrders);
                UnlockModel();
            }

            return cr;
        }

        protected OnlineContactResult DownloadPostdatedRemitts(
            OnlineContact aContact,
            Acct aAcct
        ) {
            Docket.Append(
                OnlineDocketIcon.Progress,
                Txt.Get("OnlineScript_PostdatedRemitts")
            );

            AcctPaymt[] avPaymt;
            var cr = aContact.DownloadRemitts(aAcct, out avPaymt);
            if (cr == OnlineContactResult.Success) {
                LockModel();
                aAcct.Paymts.ReplaceBankPostdatedRemitts(avPaymt);
                UnlockModel();
            }

            return cr;
        }

        protected OnlineContactResult DownloadPortfolio(
            OnlineContact aContact,
            Acct aAcct
        ) {
            Docket.Append(
                OnlineDocketIcon.Progress,
                Txt.Get("OnlineScript_Portfolio")
            );

            AcctPortfItem[] avPortfItem;
            var cr = aContact.DownloadPortfolio(aAcct, out avPortfItem);
            // As in the other download helpers, the model is changed only for a successful result
            // that carries data, and only under the model lock.
            if (cr == OnlineContactResult.Success && avPortfItem != null) {
                LockModel();
                aAcct.Portf.ImportDownload(avPortfItem);
                UnlockModel();
            }

            return cr;
        }

        protected OnlineContactResult DownloadAssets(
            OnlineContact aContact,
            Acct aAcct
        ) {
            Docket.Append(
                OnlineDocketIcon.Progress,
                Txt.Get("OnlineScript_Assets")
            );

            AcctAsset[] avAssetItems;
            var cr = aContact.DownloadAssets(aAcct, out avAssetItems);
            if (cr == OnlineContactResult.Success && avAssetItems != null) {
                LockModel();
                aAcct.Assets.Set(avAssetItems);
                UnlockModel();
            }

            return cr;
        }

        protected OnlineContactResult DownloadFiles(
            OnlineContact aContact,
            Acct aAcct
        ) {
            // Files the user asked for are fetched one by one first. A Disconnect or Cancel result
            // ends the method at once; any other result moves on to the next file.
            foreach (AcctFile aFile in aAcct.Files) {
                if (aFile.Status == AcctFileStatus.DownloadRequested) {
                    Docket.Append(
                        OnlineDocketIcon.Progress,
                        Txt.Format("OnlineScript_DownloadFile", aFile.Caption)
                    );

                    var crDownload = aContact.DownloadFile(aAcct, aFile);
                    if (crDownload == OnlineContactResult.Disconnect ||
                        crDownload == OnlineContactResult.Cancel) {
                        return crDownload;
                    }
                    if (Docket.CancelFlag) {
                        return OnlineContactResult.Cancel;
                    }
                }
            }
            // When the account has a statement schedule and a statement file exists, listing new
            // files is skipped until the next scheduled date has passed.
            if ((aAcct.Flags & AcctFlags.StatementScheduleMask) != 0) {
                var aLastStmt = aAcct.Files.FindMostRecentStmt();
                if (aLastStmt != null) {
                    var dtLastStmt = aLastStmt.FileDate;
                    DateTime dtNextStmt;
                    switch (aAcct.Flags & AcctFlags.StatementScheduleMask) {
                        case AcctFlags.StatementScheduleWeekly: {
                            // Weekly: the Sunday after the last statement, since DayOfWeek counts
                            // Sunday as 0. A Wednesday statement (3) gives 4 days later; a Sunday
                            // one (0) gives 7.
                            dtNextStmt = dtLastStmt.Date.AddDays(
                                7 - (int)dtLastStmt.DayOfWeek
                            );
                            break;
                        }
                        case AcctFlags.StatementScheduleMonthly: {
                            // Monthly: the last day of the month that holds the day after the last
                            // statement. A statement dated the 15th gives the end of that month;
                            // one dated the month's last day gives the end of the next month.
                            dtNextStmt = dtLastStmt.AddDays(1.0);
                            dtNextStmt = new DateTime(
                                dtNextStmt.Year,
                                dtNextStmt.Month,
                                DateTime.DaysInMonth(
                                    dtNextStmt.Year,
                                    dtNextStmt.Month
                                )
                            );
                            break;
                        }
                        case AcctFlags.None:
                        default: {
                            // Any other schedule value waits one day.
                            dtNextStmt = dtLastStmt.AddDays(1.0);
                            break;
                        }
                    }

                    // On or before the scheduled day, Success is returned without asking the bank
                    // for the file list.
                    if ((aAcct.Flags &
                        AcctFlags.StatementScheduleMask) != 0 &&
                        DateTime.Today <= dtNextStmt
                    ) {
                        return OnlineContactResult.Success;
                    }
                }
            }

            Docket.Append(
                OnlineDocketIcon.Progress,
                Txt.Get("OnlineScript_Files")
            );

            var sBankCode = aContact.BankCode;
            var fPostbank = 
                Model.IsPostbankBankCode(sBankCode);
            var fLbb = (aContact is OnlineContactLbb);
            // Downloaded files are imported with marking unless the model's bank-code check flags
            // the contact's code or the contact is an OnlineContactLbb.
            var fWithMarking = !fPostbank && !fLbb;

            AcctFile[] avDownload;
            var cr = aContact.DownloadFiles(aAcct, out avDownload);
            if (cr == OnlineContactResult.Success && avDownload != null) {
                foreach (var aDownload in avDownload) {
                    // Each file is imported under its own lock, so the app can read the model
                    // between files.
                    LockModel();
                    aAcct.Files.ImportDownload(aDownload, fWithMarking);
                    UnlockModel();

                    // Files carrying a PrimeToken are acknowledged after import. The first failed
                    // acknowledgement stops the loop and becomes the result; otherwise the last
                    // acknowledgement's result is returned.
                    if (aDownload.PrimeToken != null) {
                        cr = aContact.AcknowledgeFile(
                            aAcct,
                            aDownload
                        );
                        if (cr != OnlineContactResult.Success) {
                            break;
                        }
                    }
                }
            }

            return cr;
        }

        protected OnlineContactResult DownloadAcctInfo(
            OnlineContact aContact,
            Acct aAcct
        ) {
            Docket.Append(
                OnlineDocketIcon.Progress,
                Txt.Get("OnlineScript_AcctInfo")
            );

            Acct aAcctInfo;
            var cr = aContact.DownloadAcctInfo(aAcct, out aAcctInfo);
            if (cr == OnlineContactResult.Success && aAcctInfo != null) {
                LockModel();
                aAcct.BeginUpdate();

                // Only the reference IBAN is taken from the downloaded info, and only when it is
                // set.
                if (aAcctInfo.RefAcctIBAN != null) {
                    aAcct.RefAcctIBAN = aAcctInfo.RefAcctIBAN;
                }

                aAcct.EndUpdate();
                UnlockModel();
            }

            return cr;
        }

        protected OnlineContactResult DownloadProtocol(
            OnlineContact aContact
        ) {
            OutboxOrderProtocolEntry[] avEntries = null;

            var cr = aContact.DownloadProtocol(out avEntries);
            if (cr == OnlineContactResult.Success && avEntries != null) {
                LockModel();
                // Protocol entries go into the model's outbox rather than into an account.
                Model.Outbox.ImportProtocol(avEntries);
                UnlockModel();
            }

            return cr;
        }

        #endregion

        #region Private Methods

        private void _ScriptThread() {
            var fConnectedToInternet = false;
            // Polls in 20 ms steps until the docket reports Running. A ScriptDocket does so from
            // its constructor; other dockets do so once the app sets them running.
            while (m_aDocket.State != OnlineDocketState.Running) {
                Thread.Sleep(20);
            }

            try {
                Model.Contacts.RefreshDependentContacts();

                // When the connection fails or the run was cancelled, the script ends here, but
                // the finally block still finishes the docket.
                fConnectedToInternet = m_aDocket.ConnectToInternet();
                if (!fConnectedToInternet) {
                    return;
                }
                if (m_aDocket.CancelFlag) {
                    return;
                }
                // Online banking needs the app's licence (ModelLicense.HasBanking): without it
                // (or without any licence) the script only tells why in the docket.
                ModelLicense aLicense = ModelLicense.Singleton;
                if (aLicense == null || !aLicense.HasBanking) {
                    aLicense?.AppendNoBankingDocketMessages(this);
                    return;
                }
                Run();

            } catch (ThreadAbortException) {

                // no error

            } catch (Exception ex) {

                App.Singleton.Logging.Exception(ex, "_ScriptThread");
                // Marks the run so that ScriptDocket.Finish sets the state to Exception rather
                // than Completed.
                m_fException = true;

            } finally {

                // Only a connection that was actually made is closed.
                if (fConnectedToInternet) {
                    m_aDocket.DisconnectFromInternet();
                    fConnectedToInternet = false;
                }

                // An aborted docket is not finished, so with a ScriptDocket no trace is saved and
                // the app's docket is not told.
                if (m_aDocket.State != OnlineDocketState.Aborted) {
                    m_aDocket.Finish();
                }
            }

            // Early returns inside the try skip this line, so the field then still holds the ended
            // thread; AwaitScript's Join returns at once on it.
            m_aScriptThread = null;
        }

        #endregion

        #region Private Members

        private Model m_aModel;
        private Mutex m_aModelLock;
        private IOnlineDocket m_aDocket;
        private Thread m_aScriptThread;

        private OnlineBanking m_aBanking;
        private bool m_fModal;
        private bool m_fUnattended;
        private bool m_fException;
        /// <summary>
        /// The docket state, cancel flag, lines, trace and dialog fields serve the run started by
        /// the OnlineBanking overload of RunScript, and ScriptDocket reads and writes them
        /// directly.
        /// </summary>
        private OnlineDocketState m_nDocketState = OnlineDocketState.Null;
        private bool m_fCancelFlag;
        private OnlineDocketItems m_vDocketItems = new OnlineDocketItems();
        private StringBuilder m_aTrace = new StringBuilder();
        private OnlineTrace m_aSavedTrace;
        /// <summary>
        /// Manual-reset: once set, it stays signalled for every waiter until BeginDocketDialog
        /// resets it.
        /// </summary>
        private ManualResetEvent m_aDialogSignal = new ManualResetEvent(false);
        private bool m_fDialogResult;
        private object m_aDialogObject;

        #endregion

        #region Private Classes

        /// <summary>
        /// The docket the contacts of a run for OnlineBanking work with: it keeps the lines, the
        /// trace and the state in the script, and hands lines, questions and the end on to the
        /// docket the app shows (none when unattended).
        /// </summary>
        private sealed class ScriptDocket : IOnlineDocket {
            public ScriptDocket(
                OnlineScript aScript,
                IOnlineDocket aAppDocket
            ) {
                m_aScript = aScript;
                m_aAppDocket = aAppDocket;
                // Setting Running here lets _ScriptThread skip its wait loop.
                m_aScript.m_nDocketState = OnlineDocketState.Running;
            }

            public event EventHandler<OnlineDocketFinishedEventArgs> Finished;

            public OnlineDocketState State {
                get { return m_aScript.m_nDocketState; }
            }

            /// <summary>
            /// The title is ignored; Finish uses the first docket line as the title instead.
            /// </summary>
            public void Init(string sTitle) {
            }

            public bool CancelFlag {
                get { return m_aScript.m_fCancelFlag; }
            }

            /// <summary>
            /// Unlike Cancel, Abort is not passed on to the app's docket. It leaves the state
            /// Aborted, so _ScriptThread does not call Finish.
            /// </summary>
            public void Abort() {
                m_aScript.m_fCancelFlag = true;
                m_aScript.m_nDocketState = OnlineDocketState.Aborted;
                m_aScript.m_aDialogSignal.Set();
            }

            public void Cancel() {
                m_aScript.m_fCancelFlag = true;
                m_aScript.m_aDialogSignal.Set();
                if (m_aAppDocket != null) {
                    m_aAppDocket.Cancel();
                }
            }

            /// <summary>
            /// Lines are added under the list lock because the app reads DocketItems from another
            /// thread.
            /// </summary>
            public void Append(OnlineDocketIcon nIcon, string sText) {
                lock (m_aScript.m_vDocketItems) {
                    m_aScript.m_vDocketItems.Add(new OnlineDocketItem(nIcon, sText));
                }
                // As the trace of the docket screen: lines are told apart from protocol text.
                TraceAppendLine("#### " + OnlineDocketIconText.FromValue(nIcon) + ": " + sText);
                if (m_aAppDocket != null) {
                    m_aAppDocket.Append(nIcon, sText);
                }
            }

            /// <summary>
            /// Ends the run: the trace is saved with the model under the first line (cut to 40
            /// characters), then the app's docket is told; without one, the run's OnlineBanking
            /// learns at once that its docket is closed.
            /// </summary>
            public void Finish() {
                // DocketItems returns a copy, so the title is read without holding the list lock.
                OnlineDocketItems vItems = m_aScript.DocketItems;
                // A null first text becomes empty; a 55-character heading, for example, is saved
                // as its first 40 characters.
                string sTitle = (vItems.Count > 0) ? vItems[0].Text ?? "" : "";
                if (sTitle.Length > 40) {
                    sTitle = sTitle.Substring(0, 40);
                }
                string sTrace;
                lock (m_aScript.m_aTrace) {
                    sTrace = m_aScript.m_aTrace.ToString();
                }
                // A failed save is logged and leaves SavedTrace unchanged, and the run still ends
                // normally.
                try {
                    m_aScript.m_aSavedTrace = m_aScript.Model.Traces.SaveTrace(DateTime.Now, sTitle, sTrace);
                } catch (Exception ex) {
                    App.Singleton.Logging.Exception(ex, "ScriptDocket.Finish");
                }
                m_aScript.m_nDocketState = m_aScript.m_fException ? OnlineDocketState.Exception : OnlineDocketState.Completed;

                // Listeners receive the worst icon and whether the run was cancelled, before the
                // app's docket is finished.
                if (Finished != null) {
                    Finished(this, new OnlineDocketFinishedEventArgs(WorstIcon, m_aScript.m_fCancelFlag));
                }
                // Without an app docket, the OnlineBanking owner is told directly that the docket
                // has closed.
                if (m_aAppDocket != null) {
                    m_aAppDocket.Finish();
                } else if (m_aScript.m_aBanking != null) {
                    m_aScript.m_aBanking.OnDocketClosed(EventArgs.Empty);
                }
            }

            public void TraceAppend(string sText) {
                lock (m_aScript.m_aTrace) {
                    m_aScript.m_aTrace.Append(sText);
                }
            }

            public void TraceAppendLine(string sText) {
                TraceAppend(sText + Model.CRLF);
            }

            public bool ConnectToInternet() {
                // Without an app docket the run counts as connected.
                return (m_aAppDocket != null) ? m_aAppDocket.ConnectToInternet() : true;
            }

            public void DisconnectFromInternet() {
                if (m_aAppDocket != null) {
                    m_aAppDocket.DisconnectFromInternet();
                }
            }

            public bool GetCredential(OnlineCredential aCredential) {
                // Unattended, app-less or cancelled runs get no credential, so the contact sees
                // false without the user being asked.
                if (m_aScript.m_fUnattended || m_aAppDocket == null || m_aScript.m_fCancelFlag) {
                    return false;
                }
                return m_aAppDocket.GetCredential(aCredential);
            }

            public object SelectObject(string sHeading, string sPrompt, object[] vObjects) {
                // The same rule as for credentials applies here, with null meaning nothing was
                // picked.
                if (m_aScript.m_fUnattended || m_aAppDocket == null || m_aScript.m_fCancelFlag) {
                    return null;
                }
                return m_aAppDocket.SelectObject(sHeading, sPrompt, vObjects);
            }

            public OnlineDocketIcon WorstIcon {
                get { return m_aScript.WorstDocketItem.Icon; }
            }

            private OnlineScript m_aScript;
            private IOnlineDocket m_aAppDocket;
        }

        #endregion
    }

    #region Private Classes

    /// <summary>
    /// Runs a contact's initialisation, with the script's docket, as its only step.
    /// </summary>
    internal class OnlineInitializeScript : OnlineScript {
        internal OnlineInitializeScript(
            Model aModel,
            OnlineContact aContact
        )
        : base(aModel) {
            m_aContact = aContact;
        }

        protected override void Run() {
            m_aContact.Initialize(Docket);
        }

        private OnlineContact m_aContact;
    }

    #endregion

    public class OnlineSendOrdersScript : OnlineScript {
        public OnlineSendOrdersScript(
            Model aModel,
            OutboxOrder aOrder
        )
        : base(aModel) {
            // A single order is kept as given, without grouping.
            m_vOrders = new OutboxOrder[] { aOrder };
        }

        public OnlineSendOrdersScript(
            Model aModel,
            OutboxOrder[] vOrders
        )
        : base(aModel) {
            // group by contact to call Connect() only once

            m_vOrders = _SortOrders(aModel, vOrders);
        }

        /// <summary>
        /// Sends every active outbox order of the model, grouped as in the constructor above.
        /// </summary>
        public OnlineSendOrdersScript(Model aModel)
        : base(aModel) {
            // group by contact to call Connect() only once

            m_vOrders = _SortOrders(aModel, aModel.Outbox.GetActiveOrders());
        }

        /// <summary>
        /// Walks the sorted orders while keeping at most one contact connected. A change of account
        /// first triggers the follow-up download for the previous account on the still-open
        /// contact; a change of contact then disconnects the old contact and connects the new one.
        /// </summary>
        protected override void Run() {
            if (m_vOrders == null || m_vOrders.Length == 0) {
                Docket.Append(
                    OnlineDocketIcon.Info,
                    Txt.Get("OnlineSendOrdersScript_NothingToBeSent")
                );
                return;
            }

            var cr = OnlineContactResult.Disconnect;

            OnlineContact aOpenContact = null;
            Acct aOpenAcct = null;
            // For example, orders A1 and A2 on account A of contact X and B1 on account B of
            // contact Y run as follows: connect X, send A1 and A2, download for A via X,
            // disconnect X, connect Y, send B1, download for B via Y, disconnect Y.
            foreach (var aOrder in m_vOrders) {
                if (Docket.CancelFlag) {
                    break;
                }
                var aOrderAcct = aOrder.OrderAcct;
                if (aOrderAcct == null) {
                    Docket.Append(
                        OnlineDocketIcon.Fatal,
                        Txt.Get("OnlineSendOrdersScript_NoOrderAcct")
                    );
                    // An order without an account or a contact gets a Fatal line and is skipped,
                    // and the loop goes on.
                    continue;
                }
                var aOrderContact = aOrderAcct.OrderContact;
                if (aOrderContact == null) {
                    Docket.Append(
                        OnlineDocketIcon.Fatal,
                        Txt.Format(
                            "OnlineSendOrdersScript_NoOrderContact",
                            aOrderAcct.OrderContactName
                        )
                    );
                    continue;
                }

                if (aOpenAcct != aOrderAcct) {
                    // after group of orders, need statement download first

                    if (aOpenAcct != null && aOpenContact != null) {
                        cr = _DownloadStatement(
                            aOpenContact,
                            aOpenAcct
                        );
                        if (cr == OnlineContactResult.Disconnect ||
                            cr == OnlineContactResult.Cancel) {
                            break;
                        }
                    }
                    aOpenAcct = aOrderAcct;
                }

                if (aOpenContact != aOrderContact) {
                    // need to open new connection

                    // close predecessor, if any

                    if (aOpenContact != null) {
                        Disconnect(aOpenContact, false);
                        aOpenContact = null;
                    }

                    // open new connection

                    if (!Connect(aOrderContact)) {
                        // A failed connect ends the run; aOpenContact is already null here, so the
                        // final block does nothing.
                        cr = OnlineContactResult.Disconnect;
                        break;
                    }
                    aOpenContact = aOrderContact;
                }

                cr = SendOrder(aOpenContact, aOrder);
                // Only Disconnect and Cancel stop the loop; an Error result for one order moves on
                // to the next.
                if (cr == OnlineContactResult.Disconnect ||
                    cr == OnlineContactResult.Cancel) {
                    break;
                }
            }

            if (aOpenContact != null) {
                // The last account's follow-up download runs only if the last send succeeded, and
                // a Disconnect result disconnects with abort.
                if (cr == OnlineContactResult.Success) {
                    cr = _DownloadStatement(
                        aOpenContact,
                        aOpenAcct
                    );
                }

                Disconnect(
                    aOpenContact,
                    (cr == OnlineContactResult.Disconnect)
                );
            }
        }

        /// <summary>
        /// Returns Success without contacting the bank unless the account has a statement and the
        /// StatementAfterOrder flag. The statement and then the balance are fetched when supported,
        /// with a cancel check before each. The balance result replaces a statement result that was
        /// neither Disconnect nor Cancel.
        /// </summary>
        private OnlineContactResult _DownloadStatement(
            OnlineContact aContact,
            Acct aAcct
        ) {
            var cr = OnlineContactResult.Success;
            if (aAcct != null && aAcct.Stmt != null &&
                (aAcct.Flags & AcctFlags.StatementAfterOrder) != 0
            ) {
                if (aContact.SupportsStatement(aAcct)) {
                    if (Docket.CancelFlag) {
                        return OnlineContactResult.Cancel;
                    }

                    cr = DownloadStatement(aContact, aAcct);
                    if (cr == OnlineContactResult.Disconnect ||
                        cr == OnlineContactResult.Cancel) {
                        return cr;
                    }
                }

                if (aContact.SupportsBalance(aAcct)) {
                    if (Docket.CancelFlag) {
                        return OnlineContactResult.Cancel;
                    }

                    cr = DownloadBalance(aContact, aAcct);
                    if (cr == OnlineContactResult.Disconnect ||
                        cr == OnlineContactResult.Cancel) {
                        return cr;
                    }
                }
            }

            return cr;
        }

        /// <summary>
        /// Groups orders by their account's contact name, taking contacts in the order their
        /// accounts appear in the model and keeping orders within a contact in input order. A
        /// contact name shared by several accounts is scanned once. Only orders whose account's
        /// contact name matches that of some model account end up in the result, so orders without
        /// an account or contact name are left out.
        /// </summary>
        private static OutboxOrder[] _SortOrders(
            Model aModel,
            ICollection vOrders
        ) {
            var vSortedOrders = new List<OutboxOrder>(vOrders.Count);
            var vProcessedContacts = new List<string>();

            foreach (Acct aAcct in aModel.Accts) {
                var sOrderContactName = aAcct.OrderContactName;
                if (sOrderContactName != null &&
                    !vProcessedContacts.Contains(sOrderContactName)) {
                    // now scan the order list and extract the orders 
                    // that are addresed to this contact

                    vProcessedContacts.Add(sOrderContactName);
                    foreach (OutboxOrder aOrder in vOrders) {
                        var aOrderAcct = aOrder.OrderAcct;
                        if (aOrderAcct != null &&
                            aOrderAcct.OrderContactName != null &&
                            aOrderAcct.OrderContactName == sOrderContactName) {
                            // order is addressed to this contact
                            vSortedOrders.Add(aOrder);
                        }
                    }
                }
            }

            return vSortedOrders.ToArray();
        }

        private OutboxOrder[] m_vOrders;
    }

}
