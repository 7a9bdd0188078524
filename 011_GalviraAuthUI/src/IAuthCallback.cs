using System;

namespace Galvira.AuthUI {

/// <summary>
/// Told when the user has answered AuthCredentialFragment or AuthSelectionFragment.
/// </summary>
public interface IAuthCallback {

	/// <summary>
	/// fSuccess: the user confirmed the credential; fFromHHD: a Bluetooth TAN generator gave it.
	/// </summary>
	void GetCredentialFinished(Boolean fSuccess, Boolean fFromHHD);

	/// <summary>
	/// The object picked, or null when the user cancelled.
	/// </summary>
	void SelectObjectFinished(Object aObject);
}

}//end namespace
