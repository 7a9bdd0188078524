using System;
using System.Reflection;
using System.Text;

using Galvira.Swift;

namespace Galvira.FinTS {
/// <summary>This FinUtil static class provides useful methods for
/// processing various data types.</summary>
///
public static class FinUtil {

	/// <summary>The GetAuthenticateResultMessage static method gets an
	/// error overview message for the result of an authentication.</summary>
	///
	public static string GetAuthenticateResultMessage(FinAuthenticateResult nAuthRes,
		FinSecurityMediaType nMediaType) {
		// get message for authentication result
		string sAuthMsg = null;
		// The media type picks the wording, so one result code reads differently for a key file, a
		// smart card or a plain password.
		switch (nMediaType) {
			case FinSecurityMediaType.KeyFile:
				sAuthMsg = _GetAuthenticateResultMessageSoft(nAuthRes);
				break;
			case FinSecurityMediaType.SmartCard:
				sAuthMsg = _GetAuthenticateResultMessageCard(nAuthRes);
				break;
			case FinSecurityMediaType.Void:
				sAuthMsg = _GetAuthenticateResultMessageVoid(nAuthRes);
				break;
			default:
				// An unknown media type always yields this message, even for Success, unlike the
				// branches above that return null.
				sAuthMsg = "Fehler bei der Authentifizierung!";
                break;
		}
		return sAuthMsg;
	}

	/// <summary>Local method to return an UI-level error
	/// message.</summary>
	///
	private static string _GetAuthenticateResultMessageSoft(FinAuthenticateResult nAuthRes) {
		string sAuthMsg;
		switch (nAuthRes) {
			case FinAuthenticateResult.Success:
				// Null means there is nothing to show, so callers must handle a null message on
				// success.
				sAuthMsg = null;
				break;
			case FinAuthenticateResult.BadSecurityMediaID:
				sAuthMsg = "Der angegebene Dateiname der Schlüsseldatei ist ungültig!";
				break;
			case FinAuthenticateResult.NoSecurityMedia:
				sAuthMsg = "Die Schlüsseldatei wurde nicht gefunden! Bitte stellen Sie sicher, dass der Datenträger auf dem die Schlüsseldatei gespeichert ist, korrekt eingelegt ist.";
				break;
			case FinAuthenticateResult.WrongSecurityMedia:
				sAuthMsg = "Falsche Schlüsseldatei!";
				break;
			// A key file has no retry counter worth reporting, so all wrong-passphrase variants
			// share a single message.
			case FinAuthenticateResult.WrongPassphraseThreeTriesLeft:
			case FinAuthenticateResult.WrongPassphraseTwoTriesLeft:
			case FinAuthenticateResult.WrongPassphraseOneTryLeft:
			case FinAuthenticateResult.WrongPassphraseNoTriesLeft:
			case FinAuthenticateResult.WrongPassphrase:
				sAuthMsg = "Das eingegebene Passwort der Schlüsseldatei ist falsch!";
				break;
			case FinAuthenticateResult.MediaBlocked:
				sAuthMsg = "Die Schlüsseldatei ist gesperrt!";
				break;
			case FinAuthenticateResult.NoPassphrase:
				sAuthMsg = "Für die Schlüsseldatei wurde noch kein Passwort vergeben!";
				break;
			case FinAuthenticateResult.BadPassphrase:
				sAuthMsg = "Das eingegebene Passwort ist ungültig!";
				break;
			default:
				sAuthMsg = "Fehler bei der Authentifizierung der Schlüsseldatei!";
                break;
        }
		return sAuthMsg;
	}

	/// <summary>Local method to return an UI-level error
	/// message.</summary>
	///
	private static string _GetAuthenticateResultMessageCard(FinAuthenticateResult nAuthRes) {
		string sAuthMsg;
		switch (nAuthRes) {
			case FinAuthenticateResult.Success:
				sAuthMsg = null;
				break;
			case FinAuthenticateResult.BadSecurityMediaID:
				sAuthMsg = "Die Angaben für die Chipkarte sind ungültig!";
				break;
			case FinAuthenticateResult.NoSecurityMedia:
				sAuthMsg = "Die erforderliche Chipkarte wurde nicht gefunden! Bitte stellen Sie sicher, dass die Chipkarte korrekt eingelegt ist, und der Chipkartenleser ordnungsgemäß funktioniert.";
				break;
			case FinAuthenticateResult.WrongSecurityMedia:
				sAuthMsg = "Die eingelegte Chipkarte ist nicht die angeforderte Chipkarte!";
				break;
			case FinAuthenticateResult.WrongPassphrase:
				sAuthMsg = "Die eingegebene Chipkarten-PIN ist falsch!";
                break;
			// The smart card messages spell out the remaining tries, because the card itself locks
			// after the last one.
			case FinAuthenticateResult.WrongPassphraseNoTriesLeft:
				sAuthMsg = "Die eingegebene Chipkarten-PIN ist falsch! Die Chipkarte wurde wegen zu vieler Fehlversuche gesperrt. Bitte wenden Sie sich an das kartenherausgebende Kreditinstitut.";
				break;
			case FinAuthenticateResult.WrongPassphraseOneTryLeft:
				sAuthMsg = "Die eingegebene Chipkarten-PIN ist falsch! Sie haben nur noch einen Versuch bevor die Chipkarte gesperrt wird.";
				break;
			case FinAuthenticateResult.WrongPassphraseTwoTriesLeft:
				sAuthMsg = "Die eingegebene Chipkarten-PIN ist falsch! Sie haben noch zwei Versuche bevor die Chipkarte gesperrt wird.";
				break;
			case FinAuthenticateResult.WrongPassphraseThreeTriesLeft:
				sAuthMsg = "Die eingegebene Chipkarten-PIN ist falsch! Sie haben noch drei Versuche bevor die Chipkarte gesperrt wird.";
				break;
			case FinAuthenticateResult.MediaBlocked:
				sAuthMsg = "Die Chipkarte ist gesperrt! Bitte wenden Sie sich an das kartenherausgebende Kreditinstitut.";
				break;
			case FinAuthenticateResult.NoPassphrase:
				sAuthMsg = "Für die Chipkarte wurde noch keine PIN vergeben! Bitte initialisieren Sie zuerst die Chipkarte mit einer PIN.";
				break;
			case FinAuthenticateResult.BadPassphrase:
				sAuthMsg = "Die eingebene Chipkarten-PIN ist ungültig!";
				break;
			case FinAuthenticateResult.InitPassphraseFailed:
				sAuthMsg = "Die Chipkarten-PIN konnte nicht gesetzt werden!";
				break;
			case FinAuthenticateResult.MustChangePassphrase:
				sAuthMsg = "Die PIN muss vor der ersten Verwendung geändert werden!";
				break;
			case FinAuthenticateResult.AuthenticateSecureNotSupported:
				sAuthMsg = "Eine PIN-Eingabe am Chipkartenleser ist leider nicht möglich.";
				break;
			case FinAuthenticateResult.Cancelled:
				sAuthMsg = "Die PIN-Eingabe wurde abgebrochen!";
				break;
			default:
				sAuthMsg = "Fehler bei der Authentifizierung der Chipkarte!";
                break;
        }
		return sAuthMsg;
	}

	/// <summary>Local method to return an UI-level error
	/// message.</summary>
	///
	private static string _GetAuthenticateResultMessageVoid(FinAuthenticateResult nAuthRes) {
		string sAuthMsg;
		switch (nAuthRes) {
            // Only the passphrase results are distinguished here; every other result falls to the
            // generic message.
            case FinAuthenticateResult.Success:
				sAuthMsg = null;
				break;
			case FinAuthenticateResult.BadPassphrase:
				sAuthMsg = "Das eingegebene Schlüsselpasswort ist ungültig!";
				break;
			case FinAuthenticateResult.WrongPassphrase:
				sAuthMsg = "Das eingegebene Schlüsselpasswort ist falsch!";
				break;
			default:
				sAuthMsg = "Fehler bei der Authentifizierung des Schlüsselpassworts!";
                break;
        }
		return sAuthMsg;
	}

    /// <summary>The GetCommErrorMessage static method gets an error
    /// overview message for the communication error.</summary>
    ///
	public static string GetCommErrorMessage(FinCommServiceException xCommService) {
		// get message for error code
		string sErrorMsg;
		// A null exception throws here; there is no null check.
		switch (xCommService.Code) {
			case FinCommServiceExceptionCode.BadCommAddress:
			case FinCommServiceExceptionCode.BadCommAddressSuffix:
				sErrorMsg = "Ungültige Kommunikationsadressangabe.";
				break;
			case FinCommServiceExceptionCode.ConnectFailure:
				sErrorMsg = "Verbindung zur Bank nicht möglich.";
				break;
			case FinCommServiceExceptionCode.ConnectionClosed:
				sErrorMsg = "Verbindung durch Bank getrennt.";
				break;
			case FinCommServiceExceptionCode.ProtocolError:
				sErrorMsg = "Datenübertragungsfehler!";
				break;
			case FinCommServiceExceptionCode.Timeout:
				sErrorMsg = "Bank antwortet nicht!";
                break;
            default:
				sErrorMsg = "Unbekannter Datenübertragungsfehler.";
                break;
        }
		return sErrorMsg;
	}

    /// <summary>The GetSecurityErrorMessage static method gets an
    /// error overview message for the security error.</summary>
    ///
	public static string GetSecurityErrorMessage(FinSecurityException xSecurity) {
		// get message for error code
		string sErrorMsg;
		switch (xSecurity.Code) {
			case FinSecurityExceptionCode.BadSessionKey:
			case FinSecurityExceptionCode.DecryptFailure:
				sErrorMsg = "Banknachricht kann nicht entschlüsselt werden.";
				break;
			case FinSecurityExceptionCode.SignatureVerifyFailure:
				sErrorMsg = "Banksignatur ungültig.";
				break;
			case FinSecurityExceptionCode.BrokenKeyFile:
				sErrorMsg = "Fehlerhafte Schlüsseldatei.";
				break;
			case FinSecurityExceptionCode.IncompleteSecurityMedia:
				sErrorMsg = "Sicherheitsmedium unvollständig.";
				break;
			case FinSecurityExceptionCode.SmartCardFailure:
				sErrorMsg = "Chipkartenfehler.";
                break;
            default:
				sErrorMsg = "Unbekannter Sicherheitsfehler.";
                break;
        }
		return sErrorMsg;
	}

	/// <summary>The time in Germany (Europe/Berlin) at the given local time.</summary>
	///
	public static DateTime ConvertToGermanTime(DateTime tTime) {
		return TimeZoneInfo.ConvertTime(tTime, TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin"));
	}

	/// <summary>Today's date in Germany.</summary>
	///
	public static DateTime Today {
		get { return ConvertToGermanTime(DateTime.Now).Date; }
	}

	/// <summary>The RDH and RAH versions of the security profiles a security media
	/// offers.</summary>
	///
	public static FinBanksRdhVersionSet GetSecurityProcVersionSet(this IFinSecurityMedia aMedia, FinContact aContact) {
		FinBanksRdhVersionSet vSet = FinBanksRdhVersionSet.None;
		foreach (FinSecurityProfile aProfile in aMedia.SecurityProfiles) {
			int nVersion = aProfile.SecurityProcVersion;
			if (aProfile.SecurityProcCode == "RDH" && nVersion >= 1 && nVersion <= 10)
				vSet |= (FinBanksRdhVersionSet)(1 << (nVersion - 1));
			else if (aProfile.SecurityProcCode == "RAH" && nVersion == 7)
				vSet |= FinBanksRdhVersionSet.RAH7;
			else if (aProfile.SecurityProcCode == "RAH" && nVersion == 9)
				vSet |= FinBanksRdhVersionSet.RAH9;
			else if (aProfile.SecurityProcCode == "RAH" && nVersion == 10)
				vSet |= FinBanksRdhVersionSet.RAH10;
		}
		return vSet;
	}

	/// <summary>Gets the FinTS Client API version number.</summary>
	///
	public static Version ApiVersion {
		get {
			// Reads the version of the assembly that contains FinUtil, not of the calling
			// application.
			Assembly   aAssembly = typeof(FinUtil).GetTypeInfo().Assembly;
			AssemblyName aAssemblyName = aAssembly.GetName();
            return aAssemblyName.Version;
		}
	}

	/// <summary>The CopyBytes static method copies a range of bytes
	/// from the passed-in byte array, up to the end of the array.</summary>
	///
	public static byte[] CopyBytes(byte[] vb, int nOffset, int nLength) {
		// Negative values are rejected before the null check, so a null array with a negative
		// offset still throws.
		if (nOffset < 0 || nLength < 0) {
			throw new ArgumentException();
		}
        // check for quick exits
		if (vb == null) {
            return null;
		}
        // An offset at or past the end gives an empty array rather than an error.
        if (nOffset >= vb.Length) {
            return new byte[0];
        }
        // make sure we don't read past the end of the source array
        nLength = Math.Min(vb.Length - nOffset, nLength);
        byte[]    vbCopy = new byte[nLength];
        Buffer.BlockCopy(vb, nOffset, vbCopy, 0, nLength);
		return vbCopy;
	}

	/// <summary>The CompareBytes static method determines if the two
	/// passed-in byte arrays are byte-by-byte the same.</summary>
	///
	public static bool CompareBytes(byte[] vb1, byte[] vb2) {
		// Same reference, including both null, counts as equal.
		if (vb1 == vb2) {
			return true;
		}
		if (vb1 == null || vb2 == null) {
			return false;
		}
		int      nLength = vb1.Length;
		if (nLength != vb2.Length) {
			return false;
		}
		for (int i = 0; i < nLength; i++) {
			if (vb1[i] != vb2[i]) {
				return false;
			}
		}
		return true;
	}

	/// <summary>The CompareAcctNo static method compares two account
	/// numbers case-insensitively, ignoring leading zeros.</summary>
	///
	public static int CompareAcctNo(string sAcctNo1, string sAcctNo2) {
		// Reference or value equality short-circuits, and two nulls compare as equal; null sorts
		// before any string.
		if (sAcctNo1 == sAcctNo2) {
			return 0;
		}
		if (sAcctNo1 == null) {
			return -1;
		}
		if (sAcctNo2 == null) {
			return 1;
		}
		// Only leading zeros are dropped, so "00123" equals "123". An all-zero number becomes
		// empty and equals "".
		sAcctNo1 = sAcctNo1.TrimStart(new Char[] {'0'});
		sAcctNo2 = sAcctNo2.TrimStart(new Char[] {'0'});
		return String.Compare(sAcctNo1, sAcctNo2, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>The IsDigits static method determines if all the
	/// characters in the passed-in string are decimal digits.</summary>
	///
	public static bool IsDigits(string s) {
		if (s == null) {
			// Null is rejected, but the empty string passes because the loop never runs.
			return false;
		}
		for (int i = 0; i < s.Length; i++) {
			// Only ASCII '0' to '9' count; other Unicode digits are rejected.
			if (s[i] < '0' || s[i] > '9') {
				return false;
			}
		}
		return true;
	}

	/// <summary>The IsUpperAscii static method determines if all the
	/// characters in the passed-in string are ASCII upper case
	/// characters.</summary>
	///
	public static bool IsUpperAscii(string s) {
		// The empty string returns true, as in IsDigits.
		if (s == null) {
			return false;
		}
		for (int i = 0; i < s.Length; i++) {
			if (s[i] < 'A' || s[i] > 'Z') {
				return false;
			}
		}
		return true;
	}

	/// <summary>The IsUpperOrDigits static method determines if all the
	/// characters in the passed-in string are decimal digits or ASCII
	/// upper case letters.</summary>
	///
	public static bool IsUpperOrDigits(string s) {
		if (s == null) {
			return false;
		}
		for (int i = 0; i < s.Length; i++) {
			if (s[i] < 'A' || s[i] > 'Z') {
				if (s[i] < '0' || s[i] > '9') {
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>Removes leading and trailing whitespace.</summary>
	///
	public static string Trim(string s) {
		if (s == null) {
			return null;
		}
		return s.Trim();
	}

	/// <summary>Removes all whitespace from a passed-in bank
	/// code.</summary>
	///
	public static string TrimBankCode(string sBankCode) {
		if (sBankCode == null) {
			return null;
		}
		// Removes inner whitespace too, so "100 200 30" becomes "10020030", unlike Trim.
		StringBuilder sb = new StringBuilder(sBankCode.Length);
		for (int i = 0; i < sBankCode.Length; i++) {
			char       c = sBankCode[i];
			if (!Char.IsWhiteSpace(c)) {
				sb.Append(c);
			}
		}
		return sb.ToString();
	}

	/// <summary>Returns how many digits there are in a string.</summary>
	///
	public static int DigitCount(string s) {
		int        cDigits = 0;
		if (s != null) {
			for (int i = 0; i < s.Length; i++) {
				char   c = s[i];
				// Only ASCII digits are counted; null gives 0.
				if (c >= '0' && c <= '9') {
					cDigits++;
				}
			}
		}
		return cDigits;
	}

	/// <summary>Returns an integer read from a string, or the
	/// default.</summary>
	///
	public static int TryParseInt32(string s, int nDefault) {
        // Any parse failure, such as non-digits or overflow, returns the default instead of
        // throwing.
        if (s != null && s != "") {
			try {
				nDefault = Int32.Parse(s);
			}
            catch {
            }
        }
		return nDefault;
	}

} // class FinUtil

} // namespace Galvira.FinTS
