using System;

namespace Galvira.AuthUI {

/// <summary>
/// Bit flags, so several may be combined. SecretNA shows the prompt with no secret entry.
/// </summary>
[Flags]
public enum AuthCredentialFlags {
	SecretNA		= 0x01,		// no secret is asked for, the dialog only confirms
	Password		= 0x02,		// the secret is a PIN or password
	Numeric			= 0x04,		// the secret is entered with the number keys
	SaveOption		= 0x08,		// offer the user to save the secret
	UserNameEdit	= 0x10,		// the user name may be edited
	}

/// <summary>
/// The TAN method a challenge comes from: its type (e.g. "PHOTO_OTP") and the bank's name of it.
/// </summary>
public class AuthMethod {

	public AuthMethod(String sAuthType, String sName) {
		AuthType = sAuthType;
		Name = sName;
		}

	public readonly String AuthType;
	public readonly String Name;
}

/// <summary>
/// What AuthCredentialFragment asks the user for and gives back: the caller fills it in, shows it
/// with AuthUI.GetCredentials and reads the values once IAuthCallback.GetCredentialFinished comes.
/// </summary>
public class AuthCredential {

	/// <summary>Which parts the dialog asks for</summary>
	public AuthCredentialFlags Flags;

	/// <summary>Non-editable caption for the whole dialog</summary>
	public String Caption;

	/// <summary>Non-editable context description, prompt (optional)</summary>
	public String Prompt;

	/// <summary>Label of the user name, or null to show no user name</summary>
	public String UserNameLabel;

	/// <summary>The user name; read back only with Flags.UserNameEdit</summary>
	public String UserNameValue;

	/// <summary>Label of the secret (optional)</summary>
	public String SecretLabel;

	/// <summary>The secret; read back unless Flags.SecretNA</summary>
	public String SecretValue;

	/// <summary>The maximum length of the secret, 0 for no limit</summary>
	public Int32 SecretMaxLength;

	/// <summary>Text of the save option; used only with Flags.SaveOption</summary>
	public String SaveOption;

	/// <summary>What saving the secret means for the user (optional)</summary>
	public String SaveOptionDisclaimer;

	/// <summary>Whether the user chose to save the secret</summary>
	public Boolean SaveSecretValue;

	/// <summary>HHD UC challenge for the flicker code, QR code and Bluetooth tabs (or null)</summary>
	public String ChallengeHHDUC;

	/// <summary>HHD version of the challenge ("1.4" or older)</summary>
	public String VersionHHDUC;

	/// <summary>For a TAN generator: a Matrix Code image to show (or null)</summary>
	public Byte[] ChallengeMatrixCode;

	/// <summary>The TAN method of the challenge (or null)</summary>
	public AuthMethod Method;
}

}//end namespace
