using System;

namespace Galvira.SubFileSystem
{
	/// <summary>
	/// Outcome of selecting, creating, opening or re-keying a SubFile. Success has three names,
	/// all 0, as the callers spell it three ways.
	/// </summary>
	public enum SubFileResult
	{
		SUCCESS = 0,
		NoError = 0,
		Success = 0,
		FILE_NOT_SPECIFIED,
		ErrorFileNotExists,
		ErrorFileIo,
		ErrorCorruptedData,
		// The password does not unlock the file.
		ErrorIntegrityCheckFailedNeedsPassword,
		// The key was right, but the contents were changed or damaged.
		ErrorIntegrityCheckFailed,
		ErrorInvalidToken,
		ErrorNoFingerprintReader,
		ErrorUnknownFingerprint,
		ErrorIdentityFileNotFound,
	}

	/// <summary>
	/// Outcome of SubFile.Close: SUCCESS only when the file was written since it was selected.
	/// </summary>
	public enum SubFileCloseResult
	{
		SUCCESS = 0,
		NOT_MODIFIED,
		WRITE_FAILED,
	}

	/// <summary>
	/// Hints kept in the plain header, readable and changeable without the password.
	/// </summary>
	[Flags]
	public enum SubFileSecurityFlags
	{
		NONE = 0,
		// The password is not all digits, so the password entry shows the full keyboard.
		HAS_NO_NUMERIC_PASSWORD = 1,
	}

	public enum SubFileCipher
	{
		// AES-256 in counter mode, authenticated with HMAC-SHA256.
		AES_CTR_HMAC = 1,
	}
}
