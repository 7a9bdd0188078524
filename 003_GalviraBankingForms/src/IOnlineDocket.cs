using System;
using Galvira.AuthUI;
using Galvira.FinModel;

namespace Galvira.BankingForms {

/// <summary>
/// A view of the docket of the running script (the docket screen or the docket bar). The
/// OnlineDocketProxy calls it on the main thread; the lines and the state it reads from
/// OnlineBankingImpl.CurrentScript.
/// </summary>

public interface IOnlineDocket {
	void Append(OnlineDocketIcon nIcon, string sText);
	void Cancel();

	/// <summary>
	/// The script has ended; fClose: the view may close itself.
	/// </summary>
	void Finish(bool fClose);

	/// <summary>
	/// Asks the user; the answer goes to OnlineScript.GetCredentialFinished.
	/// </summary>
	void GetCredential(AuthCredential aCredential);
	void PlaySound(OnlineDocketSound nSound);

	/// <summary>
	/// Asks the user; the answer goes to OnlineScript.SelectObjectFinished.
	/// </summary>
	void SelectObject(string sHeading, string sPrompt, object aDefaultObject, object[] vObjects);
	}
}
