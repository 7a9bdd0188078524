using System;
using System.Collections;
using System.Collections.Generic;
using Galvira.Util;
using Galvira.Swift;

namespace Galvira.FinModel {
//*******************************************************************
/// <summary>
/// Contains all information about an online connection.
/// </summary>

internal sealed class OnlineContactLbb : OnlineContactScreenScraping {

	// STATIC ACCESS

	internal const string LBB_INTERNET = "https://kreditkarten-banking.lbb.de/lbb/"; 
	internal const string LBB_BANKCODE = "10050000";
	internal const string LBB_REF = "1200_LBB";

	/// <summary>
	/// Retrieves the Acct Name based on the given credit card number.
	/// </summary>

	internal static string GetCreditCardAcctName(string sCreditcardNo) {
		string sAcctName = null;
		// Model.Squeeze runs before the length check, so the four-character prefix is taken from
		// the squeezed number. Null, fewer than four characters or an unlisted prefix yields null,
		// so callers must handle a missing name.
		sCreditcardNo = Model.Squeeze(sCreditcardNo);
		if (sCreditcardNo != null && sCreditcardNo.Length >= 4) {
			// Only the first four characters choose the product name. For example, "4213 0000 0000
			// 0000" maps to the OnlineContactLbb_TypePrepaid text if Model.Squeeze strips the
			// spaces.
			switch (sCreditcardNo.Substring(0, 4)) {
				case "4213": sAcctName = Txt.Get("OnlineContactLbb_TypePrepaid"); break;
				// ADAC VISA Card.
				case "4216": case "5268": 
				case "5160": case "5460":
				case "4363": case "4568":
						sAcctName = Txt.Get("OnlineContactLbb_TypeADAC"); break;
				// LBB VISA Card.
				case "4282": case "4544": case "4555": sAcctName = Txt.Get("OnlineContactLbb_TypeLBB"); break;
				// LBB AmazonVISA
				case "4344": sAcctName = Txt.Get("OnlineContactLbb_TypeAmazon"); break;
				// LBB AirBerlin VISA Card.
				case "4451": sAcctName = Txt.Get("OnlineContactLbb_TypeAirBerlin"); break;
			} // switch
		} // if
		return sAcctName;
	} // GetCreditCardAcctName
	
	private OnlineContactLbbSession m_aSession;

	/// <summary>
	/// Constructor.
	/// </summary>

	internal OnlineContactLbb(Model aModel) : base(aModel, _NewContactData(aModel)) { 
	} // OnlineContact

	/// <summary>
	/// Constructor.
	/// </summary>

	internal OnlineContactLbb(Model aModel, OnlineContactData aContactData) : base(aModel, aContactData) { 
	} // OnlineContact

	/// <summary>
	/// Gets or sets the user name, which is either a user name, customer ID or login foo.
	/// </summary>

	public override string CustomerID {
		// The getters never read the contact data and the setters discard their value. Customer ID
		// is therefore always null, the server is always LBB_INTERNET and the version is always 0,
		// whatever is stored.
		get { return null; }
		set { }
	} // CustomerID

	/// <summary>
	/// Gets or sets the URL of the online banking server.
	/// </summary>

	public override string Internet {
		get { return LBB_INTERNET; }
		set { }
	} // Internet

	/// <summary>
	/// Gets or sets the version of the banking software used by
	/// this contact.
	/// </summary>

	public override int Version {
		get { return 0; }
		set { }
	} // Version
	
	// OVERRIDABLES
	
	/// <summary>
	/// Gets whether the given acct supports balance requests. Each
	/// communication protocol may have different capabilities.
	/// </summary>

	public override bool SupportsBalance(Acct aAcct) {
		// Balance, statement and file support are reported for every acct, without looking at the
		// argument.
		return true;
	} // SupportsBalance
	
	/// <summary>
	/// Gets whether the given acct supports statement requests. Each
	/// communication protocol may have different capabilities.
	/// </summary>

	public override bool SupportsStatement(Acct aAcct) {
		return true;
	} // SupportsStatement

	/// <summary>
	/// Gets whether the given acct supports download of status reports
	/// and other files. Each communication protocol may have different 
	/// capabilities.
	/// </summary>

	public override bool SupportsFiles(Acct aAcct) {
		return true;
	} // SupportsFiles
	
	/// <summary>
	/// Gets the maximum number of days into the past that entries
	/// can be obtained. Must be at least 30.
	/// </summary>

	public override int MaxStatementHistory {
		// Fixed at 360 days, which meets the at-least-30 rule.
		get { return 360; }
	} // MaxStatementHistory

	/// <summary>
	/// Subclasses may perform some task after connecting.
	/// </summary>

	protected override bool OnConnect(IList<Acct> vAcctList) {
		// Every connect builds a fresh session. It is stored only after a successful login, so
		// m_aSession holds either null or a logged-in session.
		OnlineContactLbbSession aSession = new OnlineContactLbbSession(this, Docket);
		bool fOK = aSession.Login(vAcctList);
		if (fOK) {
			m_aSession = aSession;
			// The PIN is approved or disputed strictly by the login result.
			ApprovePin();
		} else {
			DisputePin();
		} // else
		return fOK;
	} // OnConnect
	
	/// <summary>
	/// Downloads a balance statement.
	/// </summary>

	protected override OnlineContactResult OnDownloadBalance(Acct aAcct, out SwiftBalance aBalance, out SwiftAmt tOverdraftLimit) {
		return m_aSession.DownloadBalance(aAcct, out aBalance, out tOverdraftLimit);
	} // OnDownloadAmt	

	/// <summary>
	/// Downloads entries for one account. Interim entries are pending but
	/// not yet posted entries.
	/// </summary>

	protected override OnlineContactResult OnDownloadEntries(Acct aAcct, SwiftDate tFromDate, IList vBookedEntries, IList vInterimEntries, out SwiftBalance aBookedBalance) {
		return m_aSession.DownloadEntries(aAcct, tFromDate, vBookedEntries, out aBookedBalance);
	} // OnDownloadEntries	

	/// <summary>
	/// Downloads transaction files for one account.
	/// </summary>

	protected override OnlineContactResult OnDownloadFiles(Acct aAcct, out AcctFile[] vFiles) {
		return m_aSession.DownloadFiles(aAcct, out vFiles);
	} // OnDownloadFiles

	/// <summary>
	/// Subclasses may perform some task before disconnecting.
	/// </summary>

	protected override void OnDisconnect(bool fAbort) {
		if (m_aSession != null) {
			// On abort no logout is sent, but the session reference is still dropped so a later
			// connect starts over.
			if (!fAbort)
				m_aSession.Logout();
			m_aSession = null;
		} // if
	} // Disconnect

	/// <summary>
	/// Creates contact data with default settings.
	/// </summary>

	private static OnlineContactData _NewContactData(Model aModel) {
		// The default Internet value matches the fixed value the Internet getter returns.
		return new OnlineContactData(aModel) { BankCode = LBB_BANKCODE, Internet = LBB_INTERNET };
	} // _NewContactData

} // OnlineContactLbb
} // Galvira.FinModel
