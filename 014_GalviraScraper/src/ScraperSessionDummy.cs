/*
 * Simulates a bank session for the scraper framework. The PIN in the credential picks the login
 * path: it succeeds at once, fails, or walks through a question, then a multiple-choice query,
 * then a TAN challenge over successive calls. A generated TAN is kept in m_sTan and saved and
 * loaded with the session. OnContinueLogin and OnContinuePayment check the answer against it after
 * OnLogin or OnInitiatePayment produced it. Accounts, balances and statements come from the dummy
 * data producers, and an optional initial account set through InitAcct shapes the bank account and
 * the card number used for credit card statements.
 */
using System;
using System.Collections.Generic;
using Galvira.Json;
using Galvira.Sepa;
using Galvira.Supa;

namespace Galvira.Scraper
{
    /// <summary>
    /// A simulated scraper session that produces dummy accounts, balances and statements for demonstration purposes.
    /// </summary>
    public class ScraperSessionDummy : ScraperSession
    {
        /// <summary>
        /// Specify the PIN to enter on the login screen in order to produce a successful login.
        /// </summary>
        private const string LOGIN_PIN = "123456";

        /// <summary>
        /// Enter 666666 as PIN to force an immediate successful login.
        /// </summary>
        private const string LOGIN_MAGICPIN = "666666";

        /// <summary>
        /// Enter 654321 to force a challenge response screen.
        /// </summary>
        private const string LOGIN_CHALLENGEPIN = "654321";
        
        #region Fields and properties

        /// <summary>
        /// Last TAN handed out by _ProduceTan, which _VerifyTan compares the response against. It
        /// must survive OnSave and OnLoad between the challenge and its answer, and it stays null
        /// until a challenge was issued.
        /// </summary>
        string              m_sTan;
        /// <summary>
        /// Optional account set through InitAcct. When it has an IBAN, _ProduceAccts copies its
        /// bank code, account number and BIC, and OnDownloadStatement passes its IBAN text as the
        /// card number.
        /// </summary>
        SepaAccount         m_aInitAcct;
        
        #endregion

        #region Overrides

        /// <summary>
        /// Restores the keys OnSave writes. A missing m_aInitAcct key leaves the field as it was,
        /// while m_sTan always takes what GetIfNotEmpty returns.
        /// </summary>
        public override void OnLoad(JsonObject js)
        {
            if (js.HasOwnProperty("m_aInitAcct"))
            {
                m_aInitAcct = SupaConverter.ProduceAccount((JsonObject)js["m_aInitAcct"]);
            }

            m_sTan = js.GetIfNotEmpty("m_sTan");
        }

        /// <summary>
        /// The account is written only when set, and the TAN goes through SetIfNotEmpty, so OnLoad
        /// finds exactly the keys it tests for.
        /// </summary>
        public override void OnSave(JsonObject js)
        {
            if (m_aInitAcct != null)
            {
                js["m_aInitAcct"] = SupaConverter.ProduceJson(m_aInitAcct);
            }

            js.SetIfNotEmpty("m_sTan", m_sTan);
        }

        /// <summary>
        /// Each call decides from the credential alone, so the challenge PIN advances by the caller
        /// resending the credential with answers added. Without _DummyAnswer the question is asked;
        /// with an answer but no _DummyChoice the choices are offered; with both, a TAN is issued
        /// that OnContinueLogin verifies.
        /// </summary>
        public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        {
            // vAccts stays null on every path except the immediate success.
            vAccts = null;
            ScraperResult result;

            // Retrieve the "PIN" that the retail banking end user has entered into his login credential query.
            string sPIN = (string)jsCredential["Password"];
            // These keys match the names given to SetQuery below, so the user's answers come back
            // under them on the next call.
            string sAnswer = (string)jsCredential["_DummyAnswer"];
            string sChoice = (string)jsCredential["_DummyChoice"];

            if (sPIN != null)
            {
                switch (sPIN)
                {
                    // Both the regular and the magic PIN take this branch and return the two demo
                    // accounts without any challenge.
                    case LOGIN_PIN:
                    case ScraperSessionDummy.LOGIN_MAGICPIN:
                        {
                            // Recognizing the 123456 PIN grants the login attempt...
                            vAccts = _ProduceAccts();
                            result = ScraperResult.Success;
                        }
                        break;

                    case LOGIN_CHALLENGEPIN:
                        {
                            if (String.IsNullOrEmpty(sAnswer))
                            {
                                // Demonstrate FinTS challenge question for question ("Abfragedialog")...
                                result = new ScraperResult(ScraperResultCode.QueryResponseNeeded);
                                // The first argument names the credential key for the answer,
                                // which the next call reads as sAnswer.
                                result.SetQuery("_DummyAnswer", Txt.Get("ScraperSessionDummy_QueryHeading"), Txt.Get("ScraperSessionDummy_QueryPrompt"), Txt.Get("ScraperSessionDummy_QueryLabel"));
                            }
                            else if (String.IsNullOrEmpty(sChoice))
                            {
                                // Demonstrate FinTS multiple choice question ("Auswahldialog")...
                                var aChoices = new List<ScraperResultQueryChoice>();
                                aChoices.Add(new ScraperResultQueryChoice("value1", Txt.Get("ScraperSessionDummy_Choice1"), false));
                                aChoices.Add(new ScraperResultQueryChoice("value2", Txt.Get("ScraperSessionDummy_Choice2"), true));
                                aChoices.Add(new ScraperResultQueryChoice("value3", Txt.Get("ScraperSessionDummy_Choice3"), false));

                                result = new ScraperResult(ScraperResultCode.QueryResponseNeeded);
                                // The second choice is preselected; the picked value returns as
                                // _DummyChoice, and the next call goes on to the TAN step.
                                result.SetQuery("_DummyChoice", Txt.Get("ScraperSessionDummy_ChoiceHeading"), Txt.Get("ScraperSessionDummy_ChoicePrompt"), null, aChoices.ToArray());
                            }
                            else
                            {
                                // Demonstrate FinTS TAN challenge ("TAN-Eingabedialog mit TAN-Technologie")...
                                string sTan = _ProduceTan();
                                // _ProduceTan has already stored the TAN in m_sTan, and it is
                                // passed into the challenge text as well.
                                result = new ScraperResult(ScraperResultChallengeType.SimpleTAN,
                                                            Txt.Format("ScraperSessionDummy_LoginChallengeText", sTan));
                            }
                        }
                        break;

                    // Any other non-null PIN ends here, with an error text formatted using
                    // LOGIN_PIN.
                    default:
                        // All other PINs fail...
                        result = new ScraperResult(ScraperResultCode.WrongCredentials,
                                                    Txt.Format("ScraperSessionDummy_ErrorPIN", LOGIN_PIN));
                        break;
                }

            }
            else
            {
                // All other PINs fail...
                result = new ScraperResult(ScraperResultCode.WrongCredentials, Txt.Format("ScraperSessionDummy_ErrorPIN", LOGIN_PIN));
            }

            return result;
        }

        /// <summary>
        /// Only checks the TAN against m_sTan; on success it returns the same two accounts as a
        /// direct login, otherwise null.
        /// </summary>
        public override ScraperResult OnContinueLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        {
            ScraperResult result = _VerifyTan(jsCredential);
            vAccts = result.IsSuccess ? _ProduceAccts() : null;

            return result;
        }

        /// <summary>
        /// Always yields exactly one balance dated today, of type Expected in the account's
        /// currency. The credit card producer is used for TypeCode CRDC and the bank producer for
        /// every other type.
        /// </summary>
        public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
        {
            if (aAcct == null)
            {
                throw new ArgumentNullException();
            }

            SepaBalance balance = null;
            if (aAcct.TypeCode == "CRDC")
            {
                balance = SepaDummyCCData.ProduceBalance(DateTime.Today, SepaBalanceType.Expected,
                                                         aAcct.Currency);
            }
            else
            {
                balance = SepaDummyData.ProduceBalance(DateTime.Today, SepaBalanceType.Expected,
                                                       aAcct.Currency);
            }

            vaBalances = new SepaBalance[1];
            vaBalances[0] = balance;

            return ScraperResult.Success;
        }

        public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
        {
            // Cap back-fetch date...
            DateTime tToDate = DateTime.Today;
            // Example: with MaxStatementDays of 90 and a requested start 200 days back, tFromDate
            // becomes today minus 90 days, while a start 30 days back is kept.
            DateTime tMinDate = tToDate.AddDays(-MaxStatementDays);
            tFromDate = tFromDate > tMinDate ? tFromDate : tMinDate;

            if (aAcct.TypeCode == "CRDC")
            {
                // Support credit card statements...
#pragma warning disable 618
                string sCardNo = m_aInitAcct == null || m_aInitAcct.IBAN.IsNull ? null : m_aInitAcct.IBAN.IBAN;
#pragma warning restore 618
                // sCardNo is null without an initial account or when its IBAN is empty; otherwise
                // its IBAN text is handed over as the card number.
                aStmt = SepaDummyCCData.ProduceStatement(aAcct, tFromDate, tToDate, SepaMessageType.CAMT052, sCardNo);
            }
            else
            {
                // Produce dummy bank statement data...
                aStmt = SepaDummyData.ProduceStatement(aAcct, tFromDate, tToDate, SepaMessageType.CAMT052);
            }

            return ScraperResult.Success;
        }

        /// <summary>
        /// The payment document is not read; the call only raises a TAN challenge, whose answer
        /// OnContinuePayment checks.
        /// </summary>
        public override ScraperResult OnInitiatePayment(SepaDocument aPainDoc)
        {
            // Demonstrate FinTS TAN challenge ("TAN-Eingabedialog mit TAN-Technologie")...
            string sTan = _ProduceTan();
            var result = new ScraperResult(ScraperResultChallengeType.SimpleTAN,
                                        Txt.Format("ScraperSessionDummy_PaymentChallengeText", sTan));

            return result;
        }

        public override ScraperResult OnContinuePayment(JsonObject jsAuthCredentials)
        {
            return _VerifyTan(jsAuthCredentials);
        }

        public override void OnLogout()
        {

        }

        #endregion

        #region Properties

        public SepaAccount InitAcct
        {
            get { return m_aInitAcct; }
            set { m_aInitAcct = value; }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Always returns two accounts, a bank account followed by a credit card account.
        /// </summary>
        SepaAccount[] _ProduceAccts()
        {
            var list = new List<SepaAccount>();
            
            // Create regular bank account...
            SepaAccount aAcct;
            // The IBAN test guards this branch, though the values copied are the German account
            // number, the bank code and the BIC.
            if (m_aInitAcct != null && ! m_aInitAcct.IBAN.IsNull)
            {
                aAcct = SepaDummyData.ProduceAccount(m_aInitAcct.GermanAcctNo, m_aInitAcct.GermanBankCode,
                                                     m_aInitAcct.Servicer.BIC.BIC, "EUR", "Acct");
            }
            else
            {
                aAcct = SepaDummyData.ProduceAccount("9999999999", "99000354", "SUBSDEXX", "EUR", "Acct");
            }
            list.Add(aAcct);
            
            // Create credit card account...
            aAcct = SepaDummyCCData.ProduceAccount("2720999999999996", "EUR", "Acct");
            list.Add(aAcct);
            
            return list.ToArray();
        }

        string _ProduceTan()
        {
            // Produce a random 6 digit TAN...
            Random rnd = new Random();
            // Next(1000000) yields 0 to 999999, and the format pads to six digits, so 4211 becomes
            // "004211". It is stored before returning so that a later _VerifyTan can compare.
            m_sTan = rnd.Next(1000000).ToString("000000");
            return m_sTan;
        }

        /// <summary>
        /// Success only when ChallengeResponse equals m_sTan exactly. An empty response and a
        /// mismatch both yield WrongChallengeResponse but with different texts, and the mismatch
        /// text is formatted with the expected TAN.
        /// </summary>
        ScraperResult _VerifyTan(JsonObject jsCredentials)
        {
            ScraperResult result = ScraperResult.Success;

            // Keep it simple and stupid for demo purposes...
            string sTan = (string)jsCredentials["ChallengeResponse"];
            if (String.IsNullOrEmpty(sTan))
            {
                result = new ScraperResult(ScraperResultCode.WrongChallengeResponse,
                                            Txt.Get("ScraperSessionDummy_ErrorNoTAN"));
            }
            else if (sTan != m_sTan)
            {
                result = new ScraperResult(ScraperResultCode.WrongChallengeResponse,
                                            Txt.Format("ScraperSessionDummy_ErrorTAN", m_sTan));
            }

            return result;
        }

        #endregion
    }
}
