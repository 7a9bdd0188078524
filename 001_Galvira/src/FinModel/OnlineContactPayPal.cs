using System;
using System.Collections;
using System.Collections.Generic;
using Galvira.Util;
using Galvira.Swift;
using System.Security.Cryptography.X509Certificates;

namespace Galvira.FinModel {
//*******************************************************************

/// <summary>
/// Interfaces to PayPal. There are two implementation: one based on 
/// screen scraping, and the other one based on the PayPal API NVP protocol.
/// </summary>

internal sealed class OnlineContactPayPal : OnlineContactScreenScraping {

	// STATIC ACCESS

	internal const string PAYPAL_INTERNET = "http://www.paypal.de/"; 

	private OnlineContactScreenScrapingSession m_aSession;

	/// <summary>
	/// Constructor.
	/// </summary>

	internal OnlineContactPayPal(Model aModel) : base(aModel, _NewContactData(aModel)) { 
	} // OnlineContact

	/// <summary>
	/// Constructor.
	/// </summary>

	internal OnlineContactPayPal(Model aModel, OnlineContactData aContactData) : base(aModel, aContactData) { 
	} // OnlineContact

	/// <summary>
	/// Assigns an acct to a financial institution. Either converts the acct
	/// or create a new one.
	/// </summary>

	internal Acct AssignAcct(Model aModel, Acct aAcct) {
		// BeginUpdate and EndUpdate bracket both branches, so adding a new acct or converting an
		// existing one is one update of the acct list.
		aModel.Accts.BeginUpdate();
		if (aAcct == null) {
			aAcct = new Acct(aModel, AcctTypes.PayPal);
			aModel.Accts.AddAcct(aAcct);
		} else {
			aAcct.ChangeAcctType(AcctTypes.PayPal);
			// Converted accts get the same bank code that _NewContactData sets for the contact.
			aAcct.BankCode = "01005000";
		} // else
		aAcct.ContactName = ContactName;
		aModel.Accts.EndUpdate();
		return aAcct;
	} // AssignAcct

	/// <summary>
	/// Determines whether accounts are accessed via screen-scraping.
	/// Otherwise, the API is used.
	/// </summary>
	
	public bool UseScreenScraping {
		// Only the exact string "true" enables scraping. A missing attribute reads as false, so
		// the API is used as soon as all three credentials exist.
		get { return ContactData.GetAttribute("UseScreenScraping") == "true"; }
		set { ContactData.SetAttribute("UseScreenScraping", value ? "true" : "false"); }
	} // UseScreenScraping

	/// <summary>
	/// Gets or sets the API Username.
	/// </summary>

	public string PayPalApiUsername {
		get { return ContactData.GetAttribute("PayPalApiUsername"); }
		set { ContactData.SetAttribute("PayPalApiUsername", value); }
	} // PayPalApiUsername

	/// <summary>
	/// Gets or sets the API Password.
	/// </summary>

	public string PayPalApiPassword {
		get { return ContactData.GetAttribute("PayPalApiPassword"); }
		set { ContactData.SetAttribute("PayPalApiPassword", value); }
	} // PayPalApiPassword

	/// <summary>
	/// Gets or sets the API Signature.
	/// </summary>

	public string PayPalApiSignature {
		get { return ContactData.GetAttribute("PayPalApiSignature"); }
		set { ContactData.SetAttribute("PayPalApiSignature", value); }
	} // PayPalApiSignature

	/// <summary>
	/// Gets or sets the account's opening date.
	/// </summary>
	
	public SwiftDate OpeningDate {
		get {
			string sDate = ContactData.GetAttribute("OpeningDate");
			if (sDate == null)
				return SwiftDate.NullDate;
			// A missing attribute gives SwiftDate.NullDate. Otherwise the value is parsed in the
			// same Database format the setter writes.
			return SwiftDate.Parse(sDate, SwiftDateFormat.Database);
		} // get
		set { ContactData.SetAttribute("OpeningDate", value.ToString(SwiftDateFormat.Database)); }
	} // OpeningDate

	/// <summary>
	/// Gets or sets the user name, which is either a user name, customer ID or login foo.
	/// </summary>

	public override string CustomerID {
		get { return null; }
		set { }
	} // CustomerID

	/// <summary>
	/// Gets or sets the URL of the online banking server.
	/// </summary>

	public override string Internet {
		get { return PAYPAL_INTERNET; }
		set {}
	} // Internet

	/// <summary>
	/// Gets or sets the version of the banking software used by
	/// this contact.
	/// </summary>

	public override int Version {
		get { return 0; }
		set {}
	} // Version

	/// <summary>
	/// What communications protocol is used for this contact.
	/// </summary>

	public override OnlineContactProtocol Protocol {
		get { return OnlineContactProtocol.PayPal; }
	} // OnlineProtocol

	// OVERRIDABLES
	
	/// <summary>
	/// Gets whether the given acct supports balance requests. Each
	/// communication protocol may have different capabilities.
	/// </summary>

	public override bool SupportsBalance(Acct aAcct) {
		// Balances are only available over NVP. While scraping, balance support is reported as
		// false.
		return _ShallUsePayPalNVP();
	} // SupportsBalance
	
	/// <summary>
	/// Gets whether the given acct supports statement requests. Each
	/// communication protocol may have different capabilities.
	/// </summary>

	public override bool SupportsStatement(Acct aAcct) {
		return true;
	} // SupportsStatement

	/// <summary>
	/// Gets the maximum number of days into the past that entries
	/// can be obtained. Must be at least 30.
	/// </summary>

	public override int MaxStatementHistory {
		get { 
			// The history reaches back to a fixed start date and grows by one each day. A year
			// after that start, with its leap day, it is 366 days.
			DateTime tDateEnd = new DateTime(2000, 1, 1);
			return (int)(DateTime.Today - tDateEnd).TotalDays;
		} // get
	} // MaxStatementHistory
	
	/// <summary>
	/// Subclasses may perform some task after connecting.
	/// </summary>

	protected override bool OnConnect(IList<Acct> vAcctList) {
		bool fOK = false;
		// The NVP branch neither approves nor disputes the PIN. A failed NVP login returns false
		// with no fallback to scraping.
		if (_ShallUsePayPalNVP()) {

			// NVP API only (no screen scraping).

			OnlineContactPayPalNVP aSessionNVP = new OnlineContactPayPalNVP(this, Docket);
			fOK = aSessionNVP.Login(vAcctList);
			if (fOK)
				m_aSession = aSessionNVP;
			return fOK;
		} // if

		// Screen scraping only.

		OnlineContactPayPalCSV aSessionCSV = new OnlineContactPayPalCSV(this, Docket);
		fOK = aSessionCSV.Login(vAcctList);
		if (fOK)
			ApprovePin();
		else {
			DisputePin();
			return false;
		} // else

		// Try to obtain API credentials, so that we can use the NVP API from now on.
		// At any rate, we know the API credentials already because we have
		// successfully logged in.

		if (!UseScreenScraping) {
			// If GetApiCredentials stored all three credentials, the scraping session is logged
			// out, the acct list is emptied and OnConnect runs again. The second run takes the NVP
			// branch and returns, so it recurses only once.
			aSessionCSV.GetApiCredentials();
			if (_ShallUsePayPalNVP()) {
				aSessionCSV.Logout();
				vAcctList.Clear();
				return OnConnect(vAcctList);
			} // if
			// Without complete credentials the scraping session stays in use and the docket
			// recommends the API.
			Docket.Append(OnlineDocketIcon.Info, Txt.Get("OnlineContactPayPal_RecommendAPI"));
		} // if

		// Session is OK.

		m_aSession = aSessionCSV;
		return true;
	} // OnConnect
	
	/// <summary>
	/// Downloads a balance statement.
	/// </summary>

	protected override OnlineContactResult OnDownloadBalance(Acct aAcct, out SwiftBalance aBalance, out SwiftAmt tOverdraftLimit) {
		return m_aSession.DownloadBalance(aAcct, out aBalance, out tOverdraftLimit);
	} // OnDownloadAmt	

	/// <summary>
	/// Downloads transaction entries for one acct, making sure to download
	/// preliminary transactions too. Returns booked entries, balance and 
	/// the overdraft limit. 
	/// </summary>
	
	protected override OnlineContactResult OnDownloadEntries(Acct aAcct,
			SwiftDate tFromDate, IList vBookedEntries, IList vInterimEntries, out SwiftBalance aBookedBalance) {
		return m_aSession.DownloadEntries(aAcct, tFromDate, vBookedEntries, out aBookedBalance);
	} // OnDownloadEntries	

	/// <summary>
	/// Subclasses may perform some task before disconnecting.
	/// </summary>

	protected override void OnDisconnect(bool fAbort) {
		if (m_aSession != null) {
			if (!fAbort)
				m_aSession.Logout();
			m_aSession = null;
		} // if
	} // Disconnect

	/// <summary>
	/// Do we use PayPal's NVP API?
	/// </summary>

	private bool _ShallUsePayPalNVP() {
		// All three credentials must be non-null and scraping must not be forced. SupportsBalance
		// and OnConnect both decide on this.
		return !UseScreenScraping && 
			PayPalApiUsername != null && PayPalApiPassword != null && PayPalApiSignature != null;
	} // ShallUsePayPalNVP

	/// <summary>
	/// Creates contact data with default settings.
	/// </summary>

	private static OnlineContactData _NewContactData(Model aModel) {
		return new OnlineContactData(aModel) { BankCode = "01005000", Internet = PAYPAL_INTERNET };
	} // _NewContactData

} // OnlineContactPayPal
} // Galvira.FinModel
