/*
 * Connects the scraper session interface to a FinTS banking client. OnLogin copies the user's
 * entries into the FinContact and opens a dialog through FinBanking. _ProduceResult then
 * translates each dialog result into success, a query for TAN process or TAN medium, a challenge,
 * or a failure. A challenge caches its order reference in m_sOrderRef so that OnContinueLogin can
 * send the TAN for that order. Balances and statements are fetched by building FinTS orders for
 * the account found in the contact's UPD, and the answers are converted into SEPA objects. Init or
 * OnLoad must supply the contact before OnLogin, and OnSave and OnLoad carry contact, banking
 * state and order reference between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Galvira.Json;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.FinTS;
using Galvira.FinTS.Online;

namespace Galvira.Scraper
{
    /// <summary>
    /// A Scraper session that accesses the bank through the FinTS online banking protocol.
    /// </summary>
    public class ScraperSessionFinTS : ScraperSession
    {
        #region Fields and properties

        /// <summary>
        /// Contact and bank parameters, including the UPD account list. Set by Init or OnLoad;
        /// OnLogin writes the user id, product data, TAN process and TAN medium into it.
        /// </summary>
        FinContact              m_aFinContact;
        /// <summary>
        /// Live FinTS client, created on the first OnLogin or restored by OnLoad, and disposed and
        /// cleared by OnLogout.
        /// </summary>
        FinBanking              m_aFinBanking;
        /// <summary>
        /// Shared with m_aFinBanking so a retry can replace the PIN without rebuilding the client.
        /// </summary>
        PinCredentialManager    m_aPinCredentialManager;
        /// <summary>
        /// Order reference from the last ChallengeNeeded result, sent back with the TAN in
        /// OnContinueLogin.
        /// </summary>
        string                  m_sOrderRef;

        /// <summary>
        /// The TAN process and medium keys also name the queries _ProduceResult raises, so the
        /// user's choice comes back under the key OnLogin reads.
        /// </summary>
        const string CREDENTIAL_CUSTID          = "CustID";
        const string CREDENTIAL_TANPROCCODE     = "TanProcCode";
        const string CREDENTIAL_TANMEDIANAME    = "TanMediaName";
        const string CREDENTIAL_PRODREGNO       = "ProdRegNo";
        const string CREDENTIAL_PRODVERSION     = "ProdVersion";

        #endregion

        #region Overrides

        /// <summary>
        /// Must run before OnLogin, which dereferences m_aFinContact, unless OnLoad restored it.
        /// </summary>
        internal void Init(FinContact aFinContact)
        {
            m_aFinContact = aFinContact;
        }

        /// <summary>
        /// Both objects are stored as their binary stream in Base64. The restored FinBanking gets a
        /// credential manager without a PIN, so the PIN is not carried through save and load; the
        /// next OnLogin hands it the entered PIN.
        /// </summary>
        public override void OnLoad(JsonObject js)
        {
            // Each object is restored only when its key is present; otherwise the field keeps its
            // current value.
            if (js.HasOwnProperty("m_aFinContact"))
            {
                m_aFinContact = new FinContact();
                using (var stream = new MemoryStream(Convert.FromBase64String((string)js["m_aFinContact"])))
                {
                    m_aFinContact.Read(stream);
                }
            }

            if (js.HasOwnProperty("m_aFinBanking"))
            {
                // Restoring the banking object also recreates the credential manager, which
                // OnLogin's retry branch needs to be non-null.
                m_aPinCredentialManager = new PinCredentialManager(null);
                m_aFinBanking = new FinBanking(m_aPinCredentialManager);
                using (var stream = new MemoryStream(Convert.FromBase64String((string)js["m_aFinBanking"])))
                {
                    m_aFinBanking.Read(stream);
                }
            }

            m_sOrderRef = js.GetIfNotEmpty("m_sOrderRef");
        }

        /// <summary>
        /// Writes each object's binary stream as Base64 under the keys OnLoad reads, and skips
        /// objects that are null.
        /// </summary>
        public override void OnSave(JsonObject js)
        {
            if (m_aFinContact != null)
            {
                using (var stream = new MemoryStream())
                {
                    m_aFinContact.Write(stream);
                    js["m_aFinContact"] = Convert.ToBase64String(stream.ToArray());
                }
            }

            if (m_aFinBanking != null)
            {
                using (var stream = new MemoryStream())
                {
                    m_aFinBanking.Write(stream);
                    js["m_aFinBanking"] = Convert.ToBase64String(stream.ToArray());
                }
            }

            js.SetIfNotEmpty("m_sOrderRef", m_sOrderRef);
        }

        /// <summary>
        /// Each call reapplies the credential to the contact and starts a new dialog. The TAN
        /// process code and medium name asked for by _ProduceResult arrive as credential entries on
        /// the next call, so resending the credential with them added moves the login on.
        /// </summary>
        public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        {
            string sUserID = jsCredential.GetIfNotEmpty("UserID");
            string sPIN = jsCredential.GetIfNotEmpty("Password");
            string sCustID = jsCredential.GetIfNotEmpty(CREDENTIAL_CUSTID);

            // Certain PIN/TAN and smart card methods need to modify the contact details...
            string sTanProcCode = jsCredential.GetIfNotEmpty(CREDENTIAL_TANPROCCODE);
            string sTanMediaName = jsCredential.GetIfNotEmpty(CREDENTIAL_TANMEDIANAME);
            string sProdRegNo = jsCredential.GetIfNotEmpty(CREDENTIAL_PRODREGNO);
            string sProdVersion = jsCredential.GetIfNotEmpty(CREDENTIAL_PRODVERSION);

            // Here the retail bank customer enters his login credentials.
            // This code passes the login credentials on to the FinTS session...
            if (!String.IsNullOrEmpty(sUserID))
            {
                m_aFinContact.UserID = sUserID;
            }

            // Assigned even when the credential lacks these entries, unlike the user id, TAN
            // process and medium, which are only set when present.
            m_aFinContact["ProductRegisterNo"] = sProdRegNo;
            m_aFinContact["ProductVersion"] = sProdVersion;

            if (!String.IsNullOrEmpty(sTanProcCode))
            {
                // Int32.Parse throws FormatException on non-numeric text; the choices from
                // _ProduceResult carry SecurityFunction numbers as their values.
                m_aFinContact.SecurityFunction = Int32.Parse(sTanProcCode);
            }

            if (!String.IsNullOrEmpty(sTanMediaName))
            {
                m_aFinContact.TanMediaName = sTanMediaName;
            }

            // An existing banking object is kept across retries and gets the PIN entered now.
            if (m_aFinBanking == null)
            {
                m_aPinCredentialManager = new PinCredentialManager(sPIN);
                m_aFinBanking = new FinBanking(m_aFinContact, m_aPinCredentialManager);
            }
            else
            {
                m_aPinCredentialManager.Pin = sPIN;
            }

            // Only a Success result fills vAccts from the UPD; queries, challenges and failures
            // return with vAccts null.
            FinDialogResult result = m_aFinBanking.BeginDialog(sCustID);
            ScraperResult ret = _ProduceResult(result);
            if (ret.IsSuccess)
            {
                vAccts = _ProduceSepaAccts();
                return ret;
            }
            else
            {
                vAccts = null;
                return ret;
            }
        }

        /// <summary>
        /// Throws when no banking object exists, that is, without an earlier OnLogin or restored
        /// state. The TAN is sent with the cached order reference, and accounts are built from the
        /// UPD regardless of the result.
        /// </summary>
        public override ScraperResult OnContinueLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        {
            if (m_aFinBanking == null)
            {
                throw new InvalidOperationException();
            }

            string sTan = jsCredential.GetIfNotEmpty("ChallengeResponse");

            // Send TAN or answer back to the FinTS bank...
            FinDialogResult result = m_aFinBanking.SendTan(sTan, m_sOrderRef);

            ScraperResult ret = _ProduceResult(result);
            vAccts = _ProduceSepaAccts();
            return ret;
        }

        /// <summary>
        /// Returns NotSupported when the bank offers no balance order and AccountNotSupported when
        /// the account is not in the UPD. Only the first returned balance is kept, and vaBalances
        /// stays null when none came back.
        /// </summary>
        public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
        {
            vaBalances = null;
            FinAcctBal order = null;

            var finAcctsOrderBuilder = new FinAcctBalBuilder(m_aFinContact);
            if (!finAcctsOrderBuilder.IsSupported)
            {
                return ScraperResult.NotSupported;
            }

            FinAcct finAcct = _ProduceAcct(aAcct);
            if (finAcct == null)
            {
                return new ScraperResult(ScraperResultCode.AccountNotSupported);
            }

            order = finAcctsOrderBuilder.Build(finAcct, false);

            FinDialogResult result = m_aFinBanking.SendOrder(order);
            if (result.IsSuccess && order.AcctBals != null && order.AcctBals.Length > 0)
            {
                vaBalances = new SepaBalance[1];
                vaBalances[0] = _ConvertBalance(order.AcctBals[0]);
            }

            return _ProduceResult(result);
        }

        /// <summary>
        /// Prefers the camt order and falls back to MT940 account movements only when camt is
        /// unsupported. The end date is left open with SwiftDate.NullDate.
        /// </summary>
        public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
        {
            // Get statements using the modern camt format, or the MT940/ISO 9362 alternative?

            aStmt = null;
            FinOrder order = null;

            var tFrom = new SwiftDate(tFromDate);

            var camtStmtOrderBuilder = new FinCamtStatementBuilder(m_aFinContact);
            var mt940StmtOrderBuilder = new FinAcctMvmtsSpecifiedPeriodBuilder(m_aFinContact);
            if (!camtStmtOrderBuilder.IsSupported && !mt940StmtOrderBuilder.IsSupported)
            {
                return ScraperResult.NotSupported;
            }

            FinAcct finAcct = _ProduceAcct(aAcct);
            if (finAcct == null)
            {
                return new ScraperResult(ScraperResultCode.AccountNotSupported);
            }

            if (camtStmtOrderBuilder.IsSupported)
            {
                order = camtStmtOrderBuilder.Build(finAcct, tFrom, SwiftDate.NullDate);
            }
            else if (mt940StmtOrderBuilder.IsSupported)
            {
                order = mt940StmtOrderBuilder.Build(finAcct, false, tFrom, SwiftDate.NullDate, 0, null);
            }

            FinDialogResult result = m_aFinBanking.SendOrder(order);

            // The built order's type, not the builder flags, selects the conversion; order is
            // non-null here because at least one builder passed the support check.
            if (order is FinCamtStatement)
            {
                var camtOrder = order as FinCamtStatement;
                aStmt = _CamtToSepa(camtOrder, aAcct);
            }
            else
            {
                var mt940Order = (FinAcctMvmtsSpecifiedPeriod)order;
                // Without booked MT940 data aStmt stays null, while the dialog result is still
                // returned.
                SwiftStatementReader msBookedMT940 = mt940Order.BookedTrans;
                if (msBookedMT940 != null)
                {
                    SwiftStatement mt940Stmt = SwiftStatement.ReadMT940(msBookedMT940, true);
                    aStmt = SwiftMX.Convert(mt940Stmt);
                }
            }

            return _ProduceResult(result);
        }

        /// <summary>
        /// Merges every camt buffer of one order into a single statement for aAcct. Entries are
        /// collected in buffer order and added through InsertEntry, and balances are reduced per
        /// type.
        /// </summary>
        SepaStatement _CamtToSepa(FinCamtStatement aFinCamtStatement, SepaAccount aAcct)
        {
            var list = new List<SepaBalance>();
            var vEntry = new List<SepaStatementEntry>();

            // Aggregate multiple CAMT52 statements...
            foreach (FinByteBuffer aCamtBuf in aFinCamtStatement.BookedTransBuffers)
            {
                // Each buffer is parsed as its own SEPA document, and its message is cast to a
                // bank-to-customer message to reach the statement.
                SepaDocument aCamt = SepaDocument.NewDocument(new MemoryStream(aCamtBuf.ToArray()));
                SepaStatement stmt = ((SepaBankToCustomerMessage)aCamt.Message).Statement;

                // Check for multiple opening/closing bookings...
                foreach (SepaBalance aBalance in stmt.Balances)
                {
                    // At most one earlier balance of the same type is compared. A later
                    // ClosingBooked replaces an earlier one, and an earlier PreviouslyClosedBooked
                    // replaces a later one; otherwise the kept one of these two types stays alone.
                    // Balances of other types are all kept.
                    SepaBalance opening = list.Find(x => x.Type == aBalance.Type);
                    if (opening != null)
                    {
                        // Example: ClosingBooked dated day 3 then day 5 keeps day 5, and
                        // PreviouslyClosedBooked dated day 3 then day 1 keeps day 1.
                        if (aBalance.Type == SepaBalanceType.ClosingBooked && opening.Date < aBalance.Date)
                        {
                            list.Remove(opening);
                        }
                        else if (aBalance.Type == SepaBalanceType.PreviouslyClosedBooked && opening.Date > aBalance.Date)
                        {
                            list.Remove(opening);
                        }
                        else if (aBalance.Type == SepaBalanceType.ClosingBooked || aBalance.Type == SepaBalanceType.PreviouslyClosedBooked)
                        {
                            continue;
                        }
                    }

                    list.Add(aBalance);
                }

                foreach (SepaStatementEntry entry in stmt.Entries)
                {
                    vEntry.Add(entry);
                }

                stmt.Clear();
            }

            // build & return an aggregated statement...
            SepaStatement aim = new SepaStatement("Rpt");
            aim.Account = aAcct;

            foreach (var balance in list)
            {
                aim.Balances.Add(balance);
            }

            foreach (var entry in vEntry)
            {
                aim.Entries.InsertEntry(entry);
            }

            return aim;
        }

        /// <summary>
        /// Expects an open banking object. After the field is cleared, a later OnLogin builds a new
        /// FinBanking with a new credential manager.
        /// </summary>
        public override void OnLogout()
        {
            m_aFinBanking.TermDialog();
            m_aFinBanking.Dispose();
            m_aFinBanking = null;
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Shared by the login, TAN, balance and statement paths. LoginFailure maps to
        /// WrongCredentials, and any unlisted code becomes LoginFailure, both carrying the bank's
        /// error text and the client's trace text.
        /// </summary>
        ScraperResult _ProduceResult(FinDialogResult aResult)
        {
            ScraperResult ret;

            switch (aResult.Code)
            {
                case FinDialogResultCode.Success:
                    ret = ScraperResult.Success;
                    break;

                case FinDialogResultCode.TanProcSelectionNeeded:
                    // Produce a list of allowed TAN process methods...
                    ret = new ScraperResult(ScraperResultCode.QueryResponseNeeded);
                    var aTanProcChoices = new List<ScraperResultQueryChoice>();
                    foreach (FinTanProcInfo aTanProc in aResult.TanProcs)
                    {
                        // The value is the numeric SecurityFunction, which OnLogin parses back
                        // from TanProcCode on the next call.
                        ScraperResultQueryChoice choice = new ScraperResultQueryChoice(
                                                            aTanProc.SecurityFunction.ToString(),
                                                            aTanProc.ToString(),
                                                            false);
                        aTanProcChoices.Add(choice);
                    }
                    ret.SetQuery(CREDENTIAL_TANPROCCODE, m_aFinContact.ContactName,
                                Txt.Get("ScraperSessionFinTS_SelectTanProc"), null, aTanProcChoices.ToArray());
                    break;

                case FinDialogResultCode.TanMediaSelectionNeeded:
                    // Produce a list of TAN media...
                    ret = new ScraperResult(ScraperResultCode.QueryResponseNeeded);
                    var aTanMediaChoices = new List<ScraperResultQueryChoice>();
                    foreach (FinTanMedia aTanMedia in aResult.TanMedias)
                    {
                        // The medium name serves as both value and label, and OnLogin copies it
                        // into TanMediaName.
                        ScraperResultQueryChoice choice = new ScraperResultQueryChoice(
                                                            aTanMedia.TanMediaName,
                                                            aTanMedia.TanMediaName,
                                                            false);
                        aTanMediaChoices.Add(choice);
                    }
                    ret.SetQuery(CREDENTIAL_TANMEDIANAME, m_aFinContact.ContactName,
                                Txt.Get("ScraperSessionFinTS_SelectTanMedia"), null, aTanMediaChoices.ToArray());
                    break;

                case FinDialogResultCode.ChallengeNeeded:
                    m_sOrderRef = aResult.OrderRef;      // Cache challenge order reference
                    ret = _ProduceChallengeResult(aResult);
                    break;

                case FinDialogResultCode.LoginFailure:
                    ret = new ScraperResult(ScraperResultCode.WrongCredentials, aResult.ErrorText,
                                            m_aFinBanking.TraceText);
                    break;

                default:
                    ret = new ScraperResult(ScraperResultCode.LoginFailure, aResult.ErrorText,
                                            m_aFinBanking.TraceText);
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Without challenge info the result has type None and the default text. With info it
        /// becomes SimpleTAN with the bank's text, upgraded to Image with PNG data when a matrix
        /// code is present, or else to ChipTAN with the flicker code as ASCII bytes.
        /// </summary>
        ScraperResult _ProduceChallengeResult(FinDialogResult aResult)
        {
            ScraperResultChallengeType nChallengeType = ScraperResultChallengeType.None;
            string sChallengeText = Txt.Get("ScraperSessionFinTS_DefaultChallengeText");
            byte[] buffer = null;
            string sMime = null;

            FinChallengeInfo info = aResult.ChallengeInfo;
            if (info != null)
            {
                nChallengeType = ScraperResultChallengeType.SimpleTAN;
                sChallengeText = info.Challenge;
                if (info.ChallengeMatrixCode != null)
                {
                    // Graphical matrix code challenge...
                    nChallengeType = ScraperResultChallengeType.Image;
                    buffer = info.ChallengeMatrixCode;
                    sMime = "image/png";
                }
                else if (info.ChallengeHHDUC != null)
                {
                    // chipTAN flicker code challenge...
                    nChallengeType = ScraperResultChallengeType.ChipTAN;
                    buffer = Encoding.ASCII.GetBytes(info.ChallengeHHDUC);

                    string sTanProcVersion = aResult.TanProcessParameters?.ZkaTanProcVersion;
                    // For flicker codes the MIME type stays null unless the TAN process version
                    // starts with 1.4; for example, "1.4" gives application/x-hhd14 while "1.3.2"
                    // leaves it null.
                    if (sTanProcVersion != null && sTanProcVersion.StartsWith("1.4"))
                    {
                        sMime = "application/x-hhd14";
                    }
                }
            }

            var ret = new ScraperResult(nChallengeType, sChallengeText, buffer, sMime);

            return ret;
        }

        /// <summary>
        /// Returns null, not an empty array, when the contact has no UPD. Account types outside the
        /// listed classes, and accounts failing validation in the creators, are left out.
        /// </summary>
        SepaAccount[] _ProduceSepaAccts()
        {
            // Produce a list of accounts in the normalized SEPA format...
            SepaAccount[] akSepaAccts = null;

            if (m_aFinBanking.Contact.UPD != null)
            {
                var aSepaAcctList = new List<SepaAccount>();

                foreach (FinAcctInfo finAcctInfo in m_aFinBanking.Contact.UPD)
                {
                    SepaAccount sepaAcct = null;

                    switch (finAcctInfo.AcctTypeClass)
                    {
                        case FinAcctTypeClass.Giro:
                        case FinAcctTypeClass.Savings:
                        case FinAcctTypeClass.FixedtermDeposit:
                        case FinAcctTypeClass.Loan:
                            sepaAcct = _CreateCashAcct(finAcctInfo);
                            break;

                        case FinAcctTypeClass.CreditCard:
                            sepaAcct = _CreateCreditCardAcct(finAcctInfo);
                            break;

                        default:
                            // Ignore other account types...
                            break;
                    }

                    if (sepaAcct != null)
                    {
                        aSepaAcctList.Add(sepaAcct);
                    }
                }

                akSepaAccts = aSepaAcctList.ToArray();
            }

            return akSepaAccts;
        }

        /// <summary>
        /// Looks up by IBAN and currency when an IBAN is set, else by German bank code, account
        /// number and currency. Returns null when there is no UPD or no match, which callers report
        /// as AccountNotSupported.
        /// </summary>
        FinAcct _ProduceAcct(SepaAccount aAcct)
        {
            // Produce a FinTS account reference to pass to one of the order routines...
            FinAcctInfo acctInfo = null;

            if (! aAcct.IBAN.IsNull)
            {
                acctInfo = m_aFinContact.UPD?.FindAccount(aAcct.IBAN, aAcct.Currency);
            }
            else
            {
                acctInfo = m_aFinContact.UPD?.FindAccount(aAcct.GermanBankCode, aAcct.GermanAcctNo, aAcct.Currency, false);
            }

            return acctInfo?.Acct;
        }

        /// <summary>
        /// Sets only the parts whose values pass their checks, then returns null if the assembled
        /// account is not valid.
        /// </summary>
        static SepaAccount _CreateCashAcct(FinAcctInfo aAcctInfo)
        {
            // Produce a generic cash account based on a pecific FinTS cash account...
            SepaAccount ret = new SepaAccount();

            ret.TypeCode = "CACC";
            ret.Currency = aAcctInfo.AcctCcy;

            string sIBAN = aAcctInfo.IBAN;
            string sAcctNo = aAcctInfo.AcctNo;
            string sBIC = aAcctInfo.BIC;
            string sBankCode = aAcctInfo.BankCode;

            if (SepaIBAN.IsValid(sIBAN))
            {
                ret.IBAN = new SepaIBAN(sIBAN);
            }

            if (ScraperUtil.IsValidGermanBankCode(sBankCode) && ScraperUtil.IsValidGermanAcctNo(sAcctNo))
            {
                ret.OtherSchemeNameCode = "BBAN";
                // Example: bank code 10020030 and account 12345 give OtherId 100200300000012345,
                // because the account is padded to ten digits.
                ret.OtherId = sBankCode + sAcctNo.PadLeft(10, '0');
            }
            else if (! String.IsNullOrEmpty(sAcctNo))
            {
                // An account number that fails the German check is kept as a plain OtherId without
                // a scheme.
                ret.OtherSchemeNameCode = null;
                ret.OtherId = aAcctInfo.AcctNo;
            }

            if (SepaBIC.IsValid(sBIC))
            {
                ret.Servicer.BIC = new SepaBIC(sBIC);
            }

            if (ScraperUtil.IsValidGermanBankCode(sBankCode))
            {
                ret.Servicer.ClearingSystemCode = "DEBLZ";
                ret.Servicer.ClearingSystemMemberIdentification = sBankCode;
            }
            else if (! String.IsNullOrEmpty(sBankCode))
            {
                // A bank code that fails the German check clears the clearing system fields and is
                // kept as Servicer.OtherId.
                ret.Servicer.ClearingSystemCode = null;
                ret.Servicer.ClearingSystemMemberIdentification = null;
                ret.Servicer.OtherId = sBankCode;
            }

            ret.Name = SepaUtil.EnforceName(aAcctInfo.AcctName);

            ret.Owner.Name = SepaUtil.EnforceName(aAcctInfo.AcctHolderName);

            if (! ret.IsValid())
            {
                // Incomplete account message...
                return null;
            }

            return ret;
        }

        /// <summary>
        /// Card accounts carry the card number as OtherId without IBAN or servicer data; invalid
        /// results become null.
        /// </summary>
        static SepaAccount _CreateCreditCardAcct(FinAcctInfo aAcctInfo)
        {
            // Produce a generic cash account based on a pecific FinTS credit card account...
            SepaAccount ret = new SepaAccount();

            ret.TypeCode = "CRDC";
            ret.Currency = aAcctInfo.AcctCcy;
            ret.OtherSchemeNameCode = null;
            ret.OtherId = aAcctInfo.AcctNo;
            ret.Name = SepaUtil.EnforceName(aAcctInfo.AcctName);
            ret.Owner.Name = SepaUtil.EnforceName(aAcctInfo.AcctHolderName);

            if (! ret.IsValid())
            {
                // Incomplete account message...
                return null;
            }

            return ret;
        }

        static SepaBalance _ConvertBalance(FinAcctBalResp aBal)
        {
            // The current balance becomes a ClosingBooked SEPA balance. An overdraft limit, when
            // present, fills the credit line with its own amount and currency.
            SepaBalance ret = new SepaBalance(aBal.CurrentBal.Amount, aBal.CurrentBal.Currency, aBal.CurrentBal.Date.ToDateTime(), SepaBalanceType.ClosingBooked);

            if (!aBal.OverdraftLim.IsNull)
            {
                ret.CreditLineAmount.Amount = aBal.OverdraftLim.Value;
                ret.CreditLineAmount.Currency = aBal.OverdraftLim.Currency;
            }

            return ret;
        }

        #endregion

        /// <summary>
        /// Answers the FinTS session with the PIN that the user entered into the login form.
        /// </summary>
        class PinCredentialManager : FinCredentialManager
        {
            /// <summary>
            /// Kept only in this object; OnLogin's retry branch replaces it through the write-only
            /// Pin property.
            /// </summary>
            string m_sPin;

            public PinCredentialManager(string sPin) : base((IFinCredentialForm)null)
            {
                m_sPin = sPin;
            }

            public string Pin
            {
                set { m_sPin = value; }
            }

            /// <summary>
            /// Returns the stored PIN whatever contact is passed; it is null for a manager built
            /// with null, as in OnLoad, until OnLogin sets one.
            /// </summary>
            public override string GetPin(FinContact aContact)
            {
                return m_sPin;
            }
        }
    }
}
