using System;
using System.Collections;
using System.Collections.Generic;
using Galvira.Json;
using Galvira.Scraper;
using Galvira.Sepa;
using Galvira.Supa;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel {
/// <summary>
/// A contact that reaches its bank through a scraper of Galvira.Scraper (ScraperService). The
/// scraper contact is kept with the contact data as JSON, under its class; connecting logs a
/// scraper session in, which then gives the accounts, balances and statements in SEPA form.
/// </summary>
public sealed class OnlineContactScraper: OnlineContactScreenScraping {

    // Members

    private const string SCRAPERCONTACTTYPEKEY= "ScraperContactType";
    private const string SCRAPERCONTACTKEY= "ScraperContact";
    private const string APIKEYKEY= "APIKey";

    private IScraperContact m_aScraperContact;
    private IScraperSession m_aSession;

    // --------

    // Construction

    private OnlineContactScraper (Model aModel, OnlineContactData aContactData, IScraperContact aScraperContact) : base (aModel, aContactData)
        {
        m_aScraperContact= aScraperContact;
        }

    /// <summary>
    /// A contact read from the wallet: its scraper contact comes back from the JSON stored; null
    /// when the data holds none.
    /// </summary>
    internal static OnlineContactScraper Load (Model aModel, OnlineContactData aContactData)
        {
        string sType= aContactData.GetAttribute (SCRAPERCONTACTTYPEKEY);
        string sScraperContact= aContactData.GetAttribute (SCRAPERCONTACTKEY);
        if (sType == null  ||  sScraperContact == null)
            return null;
        Type aType= typeof (IScraperContact).Assembly.GetType (sType);
        if (aType == null)
            return null;
        IScraperContact aScraperContact= (IScraperContact)Activator.CreateInstance (aType);
        aScraperContact.Load ((JsonObject)JsonValue.Parse (sScraperContact));
        return new OnlineContactScraper (aModel, aContactData, aScraperContact);
        }

    /// <summary>
    /// A new contact for a scraper contact, named after its product (unique in the wallet).
    /// </summary>
    public static OnlineContactScraper CreateNew (Model aModel, IScraperContact aScraperContact)
        {
        OnlineContactData oData= new OnlineContactData (aModel);
        OnlineContactScraper aContact= new OnlineContactScraper (aModel, oData, aScraperContact);
        oData.Protocol= OnlineContactProtocol.Scraper;
        aContact.ContactName= aModel.Contacts.GetUniqueContactName (aContact.Name);
        aContact.BankCode= aScraperContact.BankCode;
        aContact._StoreScraperContact();
        return aContact;
        }

    /// <summary>
    /// The scraper contact for an account, as ScraperService finds it; null when no scraper can
    /// reach the account.
    /// </summary>
    public static IScraperContact CreateScraperContact (Acct aAcct)
        {
        JsonObject jsAcct= new JsonObject();
        jsAcct["AcctTpCd"]= (aAcct.AcctType == AcctTypes.CreditCard) ? "CRDC" : "CACC";
        jsAcct.SetIfNotEmpty ("AcctCcy", aAcct.Currency);
        jsAcct.SetIfNotEmpty ("AcctIBAN", aAcct.IBAN);
        jsAcct.SetIfNotEmpty ("AcctCtry", aAcct.CountryCode);
        jsAcct.SetIfNotEmpty ("AcctNo", aAcct.AcctNo);
        jsAcct.SetIfNotEmpty ("AcctBankCode", aAcct.BankCode);
        return ScraperService.CreateContact (jsAcct);
        }

    public static IScraperContact CreateCreditCardScraperContact (string sCreditCardNo, string sCurrency)
        {
        JsonObject jsAcct= new JsonObject();
        jsAcct["AcctTpCd"]= "CRDC";
        jsAcct.SetIfNotEmpty ("AcctNo", sCreditCardNo);
        jsAcct.SetIfNotEmpty ("AcctCcy", sCurrency);
        return ScraperService.CreateContact (jsAcct);
        }

    public static bool IsSupported (JsonObject jsAcct)
        {
        return ScraperService.FindScraper (jsAcct) != null;
        }

    // --------

    // Properties

    public IScraperContact ScraperContact { get { return m_aScraperContact; } }

    public string Name { 
        get { 
            return m_aScraperContact.ProductName ?? m_aScraperContact.ScraperName;
            }
        }

    public override OnlineContactProtocol Protocol { 
        get { 
            return OnlineContactProtocol.Scraper;
            }
        }

    public ScraperAuthentication ScraperAuthentication { 
        get { 
            return m_aScraperContact.Authentication;
            }
        }

    public string UserIDLabel { get { return _GetProfileText ("UserIDLabel"); } }

    public string APIKeyLabel { get { return _GetProfileText ("APIKeyLabel"); } }

    public string APIKey { 
        get { 
            return ContactData.GetAttribute (APIKEYKEY);
            }
        set {
            ContactData.SetAttribute (APIKEYKEY, value);
            }
        }

    /// <summary>
    /// The address of the bank's login, kept by the scraper contact.
    /// </summary>
    public override string Internet { 
        get {
            return m_aScraperContact.LoginURL;
            }
        set {
            m_aScraperContact.LoginURL= value;
            _StoreScraperContact();
            }
        }

    public override int MaxStatementHistory { 
        get {
            IScraperSessionAccountInformation aInfo= (m_aSession ?? m_aScraperContact.CreateSession()) as IScraperSessionAccountInformation;
            return (aInfo != null) ? aInfo.MaxStatementDays : 0;
            }
        }

    // --------

    // Capabilities

    public override bool SupportsBalance (Acct aAcct)
        {
        return _Implements (ScraperCapabilities.ImplementsBalance) && _IsOwnAcct (aAcct);
        }

    public override bool SupportsStatement (Acct aAcct)
        {
        return _Implements (ScraperCapabilities.ImplementsStatement) && _IsOwnAcct (aAcct);
        }

    // --------

    // Overrides

    /// <summary>
    /// Synchronising logs in and gives the accounts of the login; a contact that logged in is
    /// added to the wallet.
    /// </summary>
    protected override bool OnSynchronise (IList<Acct> vAcctList, IList<string> vTanMediaList)
        {
        bool fResult= OnConnect (vAcctList);
        OnDisconnect (false);
        if (fResult  &&  Model.Contacts.FindContact (ContactName) == null)
            {
            Save();
            Model.Contacts.AddContact (this);
            }
        return fResult;
        }

    /// <summary>
    /// Logs a session in with the user id (or API key) and the PIN, answering the scraper's
    /// questions and challenges through the docket. A login the scraper refuses, or one that fails
    /// (e.g. without the scraper licence), is reported in the docket with the scraper's text.
    /// </summary>
    protected override bool OnConnect (IList<Acct> vAcctList)
        {
        IScraperSession aSession= m_aScraperContact.CreateSession();
        JsonObject jsCredential= new JsonObject();
        if (ScraperAuthentication == ScraperAuthentication.APIKey)
            jsCredential.SetIfNotEmpty ("APIKey", APIKey);
        else
            {
            jsCredential.SetIfNotEmpty ("UserID", UserID);
            string sPin= GetPinForContact (0);
            if (sPin == null)
                {
                DocketCancel();
                return false;
                }
            jsCredential["Password"]= sPin;
            }

        ScraperResult tRes= _Call (() => aSession.Login (jsCredential));
        while (tRes.Code == ScraperResultCode.QueryResponseNeeded  ||  tRes.Code == ScraperResultCode.ChallengeResponseNeeded)
            {
            bool fChallenge= (tRes.Code == ScraperResultCode.ChallengeResponseNeeded);
            string sAnswer= fChallenge ? _AskChallenge (tRes) : _AskQuery (tRes);
            if (sAnswer == null)
                {
                DocketCancel();
                return false;
                }
            if (fChallenge)
                {
                JsonObject jsResponse= new JsonObject();
                jsResponse["ChallengeResponse"]= sAnswer;
                tRes= _Call (() => aSession.ContinueLogin (jsResponse));
                }
            else
                {
                jsCredential[tRes.QueryFieldName]= sAnswer;
                tRes= _Call (() => aSession.Login (jsCredential));
                }
            }

        if (!tRes.IsSuccess)
            {
            Docket.Append (OnlineDocketIcon.Error, tRes.DisplayText);
            if (tRes.Code == ScraperResultCode.WrongCredentials)
                DisputePin();
            return false;
            }
        ApprovePin();
        m_aSession= aSession;

        if (vAcctList != null)
            foreach (SepaAccount aScraperAcct in _GetScraperAccts())
                vAcctList.Add (_CreateAcct (aScraperAcct));
        return true;
        }

    protected override void OnDisconnect (bool fAbort)
        {
        if (m_aSession != null)
            {
            try { m_aSession.Logout(); }
            catch (Exception ex) { Docket.TraceAppendLine (ex.ToString()); }
            m_aSession= null;
            }
        if (m_aScraperContact.IsDirty)
            _StoreScraperContact();
        }

    protected override OnlineContactResult OnDownloadBalance (Acct aAcct, out SwiftBalance aBalance, out SwiftAmt tOverdraftLimit)
        {
        aBalance= null;
        tOverdraftLimit= SwiftAmt.NullAmt;
        JsonObject jsAcct= _FindScraperAcct (aAcct);
        IScraperSessionAccountInformation aInfo= m_aSession as IScraperSessionAccountInformation;
        if (jsAcct == null  ||  aInfo == null)
            return OnlineContactResult.Error;

        SepaBalance[] vaBalances= null;
        ScraperResult tRes= _Call (() => aInfo.DownloadBalances (out vaBalances, jsAcct));
        if (!tRes.IsSuccess  ||  vaBalances == null  ||  vaBalances.Length == 0)
            {
            Docket.Append (OnlineDocketIcon.Error, tRes.DisplayText ?? Txt.Get ("OnlineContactScraper_NoBalance"));
            return OnlineContactResult.Error;
            }
        SepaBalance aBal= vaBalances[0];
        aBalance= new SwiftBalance (aBal.Amount.Value, aBal.Amount.Currency ?? aAcct.Currency, new SwiftDate (aBal.Date));
        return OnlineContactResult.Success;
        }

    protected override OnlineContactResult OnDownloadEntries (Acct aAcct, SwiftDate tFromDate, IList vBookedEntries, IList vInterimEntries, out SwiftBalance aBookedBalance)
        {
        aBookedBalance= null;
        JsonObject jsAcct= _FindScraperAcct (aAcct);
        IScraperSessionAccountInformation aInfo= m_aSession as IScraperSessionAccountInformation;
        if (jsAcct == null  ||  aInfo == null)
            return OnlineContactResult.Error;

        SepaDocument aCamtDoc= null;
        ScraperResult tRes= _Call (() => aInfo.DownloadStatement (out aCamtDoc, jsAcct, tFromDate.ToDateTime()));
        if (!tRes.IsSuccess  ||  aCamtDoc == null)
            {
            Docket.Append (OnlineDocketIcon.Error, tRes.DisplayText ?? Txt.Get ("OnlineContactScraper_NoStatement"));
            return OnlineContactResult.Error;
            }
        SepaBankToCustomerMessage aMessage= (SepaBankToCustomerMessage)aCamtDoc.Message;
        aBookedBalance= Model.ConvertCamtStmt (aAcct, aMessage.Statement, vBookedEntries);
        return OnlineContactResult.Success;
        }

    // --------

    // Private methods

    private static ScraperResult _Call (Func<ScraperResult> fnCall)
        {
        try { return fnCall(); }
        catch (Exception ex) { return new ScraperResult (ex); }
        }

    private bool _Implements (ScraperCapabilities nCapability)
        {
        return (m_aScraperContact.Capabilities & nCapability) != 0;
        }

    private bool _IsOwnAcct (Acct aAcct)
        {
        return aAcct != null  &&  aAcct.ContactName == ContactName;
        }

    private string _GetProfileText (string sKey)
        {
        JsonObject jsProfile= m_aScraperContact.Profile;
        return (jsProfile != null) ? (string)jsProfile[sKey] : null;
        }

    private void _StoreScraperContact()
        {
        ContactData.SetAttribute (SCRAPERCONTACTTYPEKEY, m_aScraperContact.GetType().FullName);
        ContactData.SetAttribute (SCRAPERCONTACTKEY, m_aScraperContact.Save().ToString());
        }

    private List<SepaAccount> _GetScraperAccts()
        {
        List<SepaAccount> vAccts= new List<SepaAccount>();
        IScraperSessionAccountInformation aInfo= m_aSession as IScraperSessionAccountInformation;
        if (aInfo != null  &&  aInfo.Accounts != null)
            foreach (JsonObject jsAcct in aInfo.Accounts)
                vAccts.Add (SupaConverter.ProduceAccount (jsAcct));
        return vAccts;
        }

    /// <summary>
    /// The account of the session that is aAcct: same IBAN, else same account number.
    /// </summary>
    private JsonObject _FindScraperAcct (Acct aAcct)
        {
        IScraperSessionAccountInformation aInfo= m_aSession as IScraperSessionAccountInformation;
        if (aInfo == null  ||  aInfo.Accounts == null)
            return null;
        foreach (JsonObject jsAcct in aInfo.Accounts)
            {
            SepaAccount aScraperAcct= SupaConverter.ProduceAccount (jsAcct);
            string sIBAN= aScraperAcct.IBAN.IsNull ? null : aScraperAcct.IBAN.ToString();
            if ((aAcct.IBAN != null  &&  sIBAN == aAcct.IBAN)  ||
                (aAcct.AcctNo != null  &&  (aScraperAcct.OtherId == aAcct.AcctNo  ||  aScraperAcct.GermanAcctNo == aAcct.AcctNo)))
                return jsAcct;
            }
        return null;
        }

    private Acct _CreateAcct (SepaAccount aScraperAcct)
        {
        Acct aAcct= new Acct (Model, aScraperAcct.TypeCode == "CRDC" ? AcctTypes.CreditCard : AcctTypes.Bank);
        if (!aScraperAcct.IBAN.IsNull)
            {
            aAcct.IBAN= aScraperAcct.IBAN.ToString();
            aAcct.CountryCode= aScraperAcct.IBAN.CountryCode;
            }
        aAcct.AcctNo= aScraperAcct.OtherId ?? aScraperAcct.GermanAcctNo;
        aAcct.BankCode= aScraperAcct.Servicer.ClearingSystemMemberIdentification ?? aScraperAcct.GermanBankCode ?? BankCode;
        aAcct.Currency= aScraperAcct.Currency ?? "EUR";
        aAcct.AcctName= aScraperAcct.Name;
        aAcct.AcctHolderName= aScraperAcct.Owner.Name;
        aAcct.ContactName= ContactName;
        return aAcct;
        }

    /// <summary>
    /// The TAN of a challenge, null when the user gives none.
    /// </summary>
    private string _AskChallenge (ScraperResult tRes)
        {
        OnlineCredential aCredential= new OnlineCredential();
        aCredential.Caption= ContactName;
        aCredential.SecretLabel= Txt.Get ("OnlineContactScraper_TanLabel");
        string sMimeType= tRes.ChallengeMimeType;
        if (tRes.ChallengeData != null  &&  (sMimeType == ScraperResult.MIMETYPE_HHD13  ||  sMimeType == ScraperResult.MIMETYPE_HHD14))
            {
            aCredential.ChallengeHHDUC= System.Text.Encoding.ASCII.GetString (tRes.ChallengeData);
            aCredential.VersionHHDUC= (sMimeType == ScraperResult.MIMETYPE_HHD14) ? "1.4" : "1.3";
            }
        else if (tRes.ChallengeData != null)
            aCredential.ChallengeMatrixCode= tRes.ChallengeData;
        return GetTan (null, aCredential, tRes.DisplayText);
        }

    /// <summary>
    /// The answer to a query of the scraper: one of its choices, or a text; null when the user
    /// gives none.
    /// </summary>
    private string _AskQuery (ScraperResult tRes)
        {
        ScraperResultQueryChoice[] vChoices= tRes.QueryChoices;
        if (vChoices != null  &&  vChoices.Length > 0)
            {
            ScraperResultQueryChoice aChoice= Docket.SelectObject (tRes.QueryHeading, tRes.QueryPrompt, vChoices) as ScraperResultQueryChoice;
            return (aChoice != null) ? aChoice.Value : null;
            }
        OnlineCredential aCredential= new OnlineCredential();
        aCredential.Flags= OnlineCredentialFlags.VisibleInput;
        aCredential.Caption= tRes.QueryHeading;
        aCredential.SecretLabel= tRes.QueryLabel;
        return GetTan (null, aCredential, tRes.QueryPrompt);
        }

    } // class
} // namespace
