namespace Galvira.EBICS
{
	/// <summary>
	/// Where the user's keys are kept. The German names and the key version names are other
	/// names of the same media.
	/// </summary>
	public enum EbicsSecurityMediumType
	{
		Undefined = 0,
		Disabled = 1,
		/// <summary>Keys kept with the contact, protected by a password.</summary>
		Void = 2,
		/// <summary>Keys in a key file.</summary>
		File = 3,
		SmartCard = 4,
		/// <summary>Keys kept with the contact in the wallet, which protects them.</summary>
		Tresor = 5,
		/// <summary>New keys made for the contact (as Void).</summary>
		Keys = 6,
		/// <summary>A key file of another program.</summary>
		STAFile = 7,
		/// <summary>The key file of another program that the import wizard imports (as STAFile).</summary>
		PVC = STAFile,

		SchlüsselFrei = Void,
		Schlüsseldiskette = File,
		Chipkarte = SmartCard,
		A005_A006 = Void,
		A005_A006_FILE = File,
		A005_A006_SMARTCARD = SmartCard
	}
}
