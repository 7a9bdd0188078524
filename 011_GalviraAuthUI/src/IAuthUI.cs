using System;

namespace Galvira.AuthUI {

/// <summary>
/// Asks the user for a credential or a choice; the answer comes through the IAuthCallback.
/// </summary>
public interface IAuthUI {

	void GetCredentials(IAuthCallback aCallback, AuthCredential aCredential);

	void SelectObject(IAuthCallback aCallback, String sHeading, String sPrompt, Object aDefaultObject, Object[] vObjects);
}

}//end namespace
