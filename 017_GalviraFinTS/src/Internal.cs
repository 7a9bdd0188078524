/*
 * Declares the shared enumerations and interfaces of the FinTS library. The enumerations cover
 * account data, dialog and message state, security media, keys, algorithms, results and exception
 * codes. The interfaces are for ciphers, hashes, transports, stream filters, contact folders and
 * security media. Several enums give one value two or more names, so value comparisons treat the
 * aliases as the same member, and Enum.ToString may return either name. The [Flags] enums are bit
 * sets combined with |, and their composite members are precomputed unions.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Galvira.FinTS
{
	public enum BuildingSavingsAcctType
	{
		Null = 0,
		Savings = 1,
		Credit = 2,
		Loan = 3
	} // enum

	/// <summary>
	/// Null is -1 so the unset value differs from Closed at 0; numbers 6 to 8 have no member, so
	/// casting them yields unnamed values.
	/// </summary>
	public enum BuildingSavingsContractStatus
	{
		Null                    = -1,
		Closed                  = 0,
		NotClosed               = 1,
		Single                  = 2,
		Deceased                = 3,
		NotYetEffective         = 4,
		NoSavingsDepositPossible = 5,
		GarnishedClaim          = 9
	} // enum

	public enum FinAcctStmtAckStatus
	{
		NotApplicable = 0,
		Acknowledged = 1,
		Required = 2
	} // enum

	/// <summary>
	/// NotSpecified is the same value as Null, 0.
	/// </summary>
	public enum FinAcctStmtFormat
	{
		Null = 0,
		NotSpecified = Null,
		MT940 = 1,
		ISO8583 = 2,
		PDF = 3
	} // enum

	public enum FinAcctTypeClass
	{
		Giro = 0,
		Savings = 1,
		FixedtermDeposit = 2,
		Portfolio = 3,
		Loan = 4,
		CreditCard = 5,
		FondsPortfolio = 6,
		BuildingSaving = 7,
		Insurance = 8,
		Other = 9
	} // enum

	/// <summary>
	/// Success is 0 and every failure is negative, so a result can be tested with &lt; 0.
	/// ContactAuthenticated equals Success and cannot be told apart from it. The tries-left results
	/// run from -5 for none to -8 for three.
	/// </summary>
	public enum FinAuthenticateResult
	{
		Success                      = 0,
		BadSecurityMediaID           = -1,
		NoSecurityMedia              = -2,
		WrongSecurityMedia           = -3,
		WrongPassphrase              = -4,
		WrongPassphraseNoTriesLeft   = -5,
		WrongPassphraseOneTryLeft    = -6,
		WrongPassphraseTwoTriesLeft  = -7,
		WrongPassphraseThreeTriesLeft = -8,
		MediaBlocked                 = -9,
		NoPassphrase                 = -10,
		BadPassphrase                = -11,
		InitPassphraseFailed         = -12,
		MustChangePassphrase         = -13,
		UserNameRequired             = -14,
		AuthenticateSecureNotSupported = -15,
		Cancelled                    = -16,
		ContactAuthenticated         = Success
	} // enum


	/// <summary>
	/// RDH1 to RDH10 fill bits 0 to 9 (AllRDH 0x03FF) and the RAH members bits 12 to 14 (AllRAH
	/// 0x7000). All is 0x73FF and fits the 16-bit word a banks server record stores. AllSoft
	/// (0x4203) and AllCard (0x31FD) overlap only in RDH1.
	/// </summary>
	[Flags]
	public enum FinBanksRdhVersionSet
	{
		None             = 0x0000,
		RDH1             = 0x0001,
		RDH2             = 0x0002,
		RDH3             = 0x0004,
		RDH4             = 0x0008,
		RDH5             = 0x0010,
		RDH6             = 0x0020,
		RDH7             = 0x0040,
		RDH8             = 0x0080,
		RDH9             = 0x0100,
		RDH10            = 0x0200,

		RAH7             = 0x1000,
		RAH9             = 0x2000,
		RAH10            = 0x4000,

		AllRDH           = RDH1 | RDH2 | RDH3 | RDH4 | RDH5 | RDH6 | RDH7 | RDH8 | RDH9 | RDH10,
		AllRAH           = RAH7 | RAH9 | RAH10,
		All              = AllRDH | AllRAH,

		AllSoft          = RDH1 | RDH2 | RDH10 | RAH10,
		AllCard          = RDH1 | RDH3 | RDH4 | RDH5 | RDH6 | RDH7 | RDH8 | RDH9 | RAH7 | RAH9
	} // enum

	/// <summary>
	/// Plain numeric codes, not a bit set, so members are not meant to be combined.
	/// </summary>
	public enum FinCipher
	{
		None             = 0x00,
		TwoKeyTripleDES = 13,
		AES256           = 14
	} // enum

	/// <summary>
	/// HTTPS and TCP carry the same values as Https and TcpIp, so either spelling parses to the
	/// same member.
	/// </summary>
	public enum FinCommService
	{
		Null              = 0,
		BtxFif           = 1,
		TcpIp            = 2,
		Https            = 3,
		// The names the FinTS wizard uses.
		HTTPS            = Https,
		TCP              = TcpIp
	} // enum

	public enum FinCommServiceExceptionCode
	{
		BadCommAddress       = 0,
		BadCommAddressSuffix = 1,
		ConnectFailure       = 2,
		ConnectionClosed     = 3,
		ProtocolError        = 4,
		Timeout              = 5,
		ProxyError           = 6
	} // enum

	public enum FinCommServiceState
	{
		Disconnected = 0,
		Connected    = 1,
		Error        = 2,
	} // enum

	public enum FinCompression
	{
		None          = 0
	} // enum

	public enum FinDtaExceptionCode
	{
		BadFormat           = 0,
		BadChecksum         = 1,
		BadRecordLength     = 2,
		WrongRecord         = 3,
		Truncated           = 4
	} // enum

	public enum FinDialogState
	{
		Null          = 0,
		Idle          = 1,
		Online        = 2,
		Disposed      = 3
	} // enum


	/// <summary>
	/// Any covers bits 0 to 15 only, so RefreshUPD (0x10000) and RefreshBPD (0x20000) are outside
	/// it. AnyAnonymous (0x04A2) and AnyEncrypted (0x035D) share no bit, and together make 0x07FF,
	/// every single bit from Standard to KeyBlockAnon. Synchronise and SynchronisationCustSys are
	/// the same bit as SyncCustSysID.
	/// </summary>
	[Flags]
	public enum FinDialogType
	{
		None                 = 0x0000,
		Standard             = 0x0001,
		Anonymous            = 0x0002,
		SyncCustSysID        = 0x0004,
		SyncMsgNo            = 0x0008,
		SyncSigID            = 0x0010,
		RequestCommSettings  = 0x0020,
		KeyChange            = 0x0040,
		InitBankKey          = 0x0080,
		InitUserKey          = 0x0100,
		KeyBlock             = 0x0200,
		KeyBlockAnon         = 0x0400,
		Synchronise          = SyncCustSysID,
		SynchronisationCustSys = SyncCustSysID,
		RefreshUPD           = 0x10000,
		RefreshBPD           = 0x20000,
		Any                  = 0xFFFF,
		AnyAnonymous         = Anonymous | RequestCommSettings | InitBankKey | KeyBlockAnon,
		AnyEncrypted         = Standard | SyncCustSysID | SyncMsgNo | SyncSigID | KeyChange | InitUserKey | KeyBlock
	} // flags

	/// <summary>
	/// Null is another name for None, 0.
	/// </summary>
	public enum FinEncryption
	{
		None          = 0x00,
		Null          = None,
		Encrypted     = 0x04,
		PlainText     = 998
	} // enum

	public enum FinExchRateQuality
	{
		Unknown            = 0,
		Undefined          = Unknown,
		Delayed            = 1,
		Realtime           = 2
	} // enum

	/// <summary>
	/// No member has the value 2; RipeMD160 is 999, outside the run of small codes.
	/// </summary>
	public enum FinHash
	{
		None          = 0x00,
		Sha1          = 0x01,
		Sha256        = 0x03,
		Sha384        = 0x04,
		Sha512        = 0x05,
		Sha256Sha256  = 0x06,
		RipeMD160     = 999
	} // enum

	public enum FinIntRemittCostBearer
	{
		Null          = 0,
		UNDEFINED     = Null,
		OUR           = 1,
		SHA           = 2,
		BEN           = 3,
	} // enum

	public enum FinLanguage
	{
		Default       = 0,
		German        = 1,
		English       = 2,
		French        = 3
	} // enum

	/// <summary>
	/// Null at 0 differs from None at 1; KeyAccepted is the same value as TentativelyVerified, 3.
	/// </summary>
	public enum FinMessageBankSignature
	{
		Null           = 0,
		None           = 1,
		Verified       = 2,
		TentativelyVerified  = 3,
		KeyAccepted    = TentativelyVerified,
		BankKeyNotFound = 4,
		VerifyFailed   = 5,
		DummySignature = 6
	} // enum

	/// <summary>
	/// Success is the only member below 3072, so any other named value is nonzero.
	/// </summary>
	public enum FinMessageResult
	{
		Success                     = 0,
		NewUserID                   = 3072,
		MustChangePin               = 3932,
		Error                       = 9000,
		ErrorTanProcess             = 9380,
		ErrorSignatureID            = 9390,
		ErrorCustSysID              = 9391,
		ErrorProcPrepVersion        = 9800,
		ErrorPin                    = 9910
	} // enum

	public enum FinMessageState
	{
		Init         = 0,
		Signed       = 1,
		Sent         = 2,
		Done         = 3
	} // enum

	/// <summary>
	/// DDV is 999, apart from the small mode codes.
	/// </summary>
	public enum FinOperationMode
	{
		None          = 0x00,
		ZeroPad       = 0x02,
		ISO9796_1     = 0x10,
		ISO9796_2     = 0x11,
		PKCS1         = 0x12,
		PSS           = 0x13,
		DDV           = 999
	} // enum

	public enum FinParseExceptionCode
	{
		ScannerException   = 0,
		IncompleteSegment  = 1,
		TooBig             = 2,
		NoData             = 3,
		NoHNHBK            = 4,
		NoHNHBS            = 5,
		WrongHNHBS         = 6,
		WrongMsgLen        = 7,
		BadHNVSD           = 8
	} // enum

	/// <summary>
	/// InitialLocked is another name for Passive, 2.
	/// </summary>
	public enum FinSecureKeyState
	{
		Null          = 0,
		New           = 1,
		Passive       = 2,
		InitialLocked = Passive,
		Active        = 3
	} // enum

	/// <summary>
	/// Members are numbered 1 to 3 and 6 to 7; 4 and 5 have no name.
	/// </summary>
	public enum FinSecureKeyType
	{
		None                   = 0,
		UserCipheringKey       = 1,
		UserAuthenticationKey  = 2,
		UserSignatureKey       = 3,
		BankCipheringKey       = 6,
		BankAuthenticationKey  = 7
	} // enum

	public enum FinSecurityExceptionCode
	{
		BadSessionKey          = 0,
		DecryptFailure         = 1,
		SignatureVerifyFailure = 2,
		BrokenKeyFile          = 3,
		IncompleteSecurityMedia = 4,
		SmartCardFailure       = 5,
	} // enum

	[Flags]
	public enum FinSecurityMediaCaps
	{
		None                   = 0x00,
		CanCreate              = 0x01,
		CanStoreContact        = 0x02,
		CanStoreBankKeys       = 0x04,
		CanGenerateUserKeys    = 0x08,
		CanUpdateUserKeys      = 0x10,
		CanChangeUserKeys      = 0x20,
		CanVerifyEncrypt       = 0x40
	} // enum

	/// <summary>
	/// Identifiers, not a bit set: RAH10 is 110, and the non-RDH formats start at 1000.
	/// </summary>
	public enum FinSecurityMediaKeyFileFormat
	{
		RDH1  = 1,
		RDH2  = 2,
		RDH10 = 10,
		RAH10 = 110,
		ALF   = 1000,
		FST   = 1001,
		SIZ   = 1002
	} // enum

	[Flags]
	public enum FinSecurityMediaPassphraseFlags
	{
		None                   = 0x00,
		Numeric                = 0x01,
		CanChange              = 0x02,
		UserNameRequired       = 0x04,
		AdminPinRequired       = 0x08
	} // enum

	/// <summary>
	/// Null and None are both 0; Error is the only negative member.
	/// </summary>
	public enum FinSecurityMediaState
	{
		Null              = 0,
		None              = Null,
		Selected          = 1,
		Authenticated     = 2,
		Error             = -1
	} // enum

	/// <summary>
	/// TanProcedure and PinTan are 0 like None, so a test for None is also true for them. RDH and
	/// File equal KeyFile, KeyFileInt and ExistingPassword equal Void, and DDV and Chipcard equal
	/// SmartCard. Disabled at -1 is the only negative member.
	/// </summary>
	public enum FinSecurityMediaType
	{
		None           = 0,
		KeyFile        = 1,
		SmartCard      = 2,
		Void           = 4,
		/// <summary>No medium chosen yet (the account wizard's start).</summary>
		Disabled       = -1,

		// The names the account wizards use: PIN/TAN, a key file (RDH), keys kept in the
		// wallet, a chip card (DDV).
		TanProcedure   = None,
		PinTan         = None,
		RDH            = KeyFile,
		File           = KeyFile,
		KeyFileInt     = Void,
		ExistingPassword = Void,
		DDV            = SmartCard,
		Chipcard       = SmartCard
	} // enum


	/// <summary>
	/// The scanner states are single bits from 0x01 to 0x20, and ParseError at 0x8000 lies apart so
	/// it can be ORed onto any of them. No member is zero.
	/// </summary>
	[Flags]
	public enum FinSegmentScannerState
	{
		ParseError      = 0x8000,
		StartElement    = 0x01,
		Vanilla         = 0x02,
		Quote           = 0x04,
		BinLength       = 0x08,
		AfterBinLength  = 0x10,
		EndOfSegment    = 0x20
	} // enum

	public enum FinSepaCancellationCode
	{
		None                  = 0,
		Reversal = 1,
		Revocation          = 2,
		Delete   = 3,
		Recall   = 4
	} // enum

	public enum FinSepaOrderStatus
	{
		None                           = 0,
		InSchedule                     = 1,
		RejectByIntermediary           = 2,
		InProcess                      = 3,
		Processed                      = 4,
		InRecall                       = 5,
		Failed                         = 6,
		Success                        = 7,
		RejectByOriginatorBank         = 8,
		RejectByBenificiaryBank        = 9
	} // enum

	public enum FinServiceResult
	{
		Success                  = 0,
		NeedTan                  = 1,
		Error                    = 2,
		Fatal                    = 3,
		NeedTanMediaName = 4
	} // enum

	/// <summary>
	/// 0x03E8 to 0x03EA are 1000 to 1002, above the small roles 1, 3 and 4.
	/// </summary>
	public enum FinSignerRole
	{
		SignerIsIssuer           = 0x0001,
		SignerConfirms           = 0x0003,
		SignerWitness            = 0x0004,
		SignerSyncCustSysID      = 0x03E8,
		SignerSyncSigID          = 0x03E9,
		SignerInitUserKey        = 0x03EA
	} // enum

	public enum FinSyncMode
	{
		SyncCustSysID = 0,
		SyncMsgNo = 1,
		SyncSigID = 2
	} // enum

	/// <summary>
	/// Month and Week hold the character codes of 'M' and 'W' (77 and 87), so casting a unit letter
	/// to the enum gives the member directly.
	/// </summary>
	public enum FinStoTimeUnit
	{
		Null          = 0,
		Month         = 'M',
		Week          = 'W'
	} // enum

	/// <summary>
	/// Unknown is another name for Undefined, 0.
	/// </summary>
	public enum FinTanMediaStatus
	{
		Undefined            = 0,
		Unknown              = Undefined,
		Active               = 1,
		Available            = 2,
		ActiveFollowupCard   = 3,
		AvailableFollowupCard = 4
	} // enum

	public enum FinTanMediaType
	{
		All          = 0,
		Active       = 1,
		Available    = 2
	} // enum

	public enum FinTransmogrifierExceptionCode
	{
		ElementTooShort            = 0,
		ElementTooLong             = 1,
		ElementFormat              = 2,
		SyntaxElementFormatUnknown = 3,
		BadSyntax                  = 4,
		SegmentMismatch            = 5,
		TooFewElements             = 6,
		TooManyElements            = 7
	} // enum


	public interface IFinCipherAlgorithm
	{
		byte[] GenerateSessionKey ();
		int    PaddedLength       (int nLength);
		int    Decrypt            (byte[] vbSessionKey, byte[] vbData, int nOffset, int nLength);
		int    Encrypt            (byte[] vbSessionKey, byte[] vbData, int nOffset, int nLength);
	}


	public interface IFinCommService
	{
		FinCommServiceState State          { get; }
		String              CommAddress    { get; }
		String              CommAddressSuffix { get; }

		void              Connect          (String sCommAddress, String sCommAddressSuffix, IFinFilter aFilter);
		void              Disconnect       ();
		FinMessageBuffer  SendReceive      (FinMessageBuffer aReqBuf, Action<String> fnAppendTrace);
	}

	/// <summary>
	/// Extending the non-generic IEnumerable lets callers use foreach over a folder, with items
	/// typed as object.
	/// </summary>
	public interface IFinContactFolder : System.Collections.IEnumerable
	{
		void Add    (FinContact aContact);
		void Update (FinContact aContact);
		void Remove (FinContact aContact);
	} // iface

	public interface IFinFilter
	{
		String FilterFunction        { get; }
		int    FilterFunctionVersion { get; }

		int                FilteredOutputSize (int nMsgSize);
		System.IO.Stream   OutputFilter       (System.IO.Stream aStream);
		System.IO.Stream   InputFilter        (System.IO.Stream aStream);
	} // iface

	public interface IFinHashAlgorithm
	{
		void  Initialise ();
		void  Hash       (FinByteBuffer aDataBuffer);
		Byte[] Finalise   ();
	} // iface

	/// <summary>
	/// Select and the authentication and passphrase calls return a FinAuthenticateResult, where 0
	/// is success and negatives are failures. Callers must check the returned value.
	/// </summary>
	public interface IFinSecurityMedia
	{
		FinSecurityMediaType       SecurityMediaType           { get; }
		FinSecurityProfile[]       SecurityProfiles            { get; }
		FinSecurityMediaState      State                       { get; }
		String                     SecurityMediaID             { get; }
		int                        ContactCapacity             { get; }
		FinSecurityMediaCaps       Capabilities                { get; }
		int                        PassphraseMinLength         { get; }
		int                        PassphraseMaxLength         { get; }
		FinSecurityMediaPassphraseFlags PassphraseFlags        { get; }
		int                        MaxKeyLength                { get; }

		void     Create         (String sSecurityMediaID, String sUserName, String sPassphrase);
		FinAuthenticateResult Select        (String sSecurityMediaID);
		FinAuthenticateResult Authenticate  (String sUserName, String sPassphrase);
		FinAuthenticateResult AuthenticateAdmin (String sUserName, String sAdminPassphrase);
		bool                  CanAuthenticateSecure ();
		FinAuthenticateResult AuthenticateSecure ();
		FinAuthenticateResult InitPassphrase(String sUserName, String sPassphrase);
		FinAuthenticateResult ChangePassphrase(String sUserName, String sOldPassphrase, String sNewPassphrase);
		bool                  CanChangePassphraseSecure();
		FinAuthenticateResult ChangePassphraseSecure();
		void                  Cancel         ();
		void                  Release        ();

		FinContact CreateContact  ();
		FinContact ObtainContact  (int nContactIndex);
		void       StoreContact   (int nContactIndex, FinContact aContact);
		void       EraseContact   (int nContactIndex);

		/// <summary>
		/// A key is named by its contact, type, number and version; GenerateKey also takes a key
		/// length.
		/// </summary>
		FinSecureKey ObtainKey (FinContact aContact, FinSecureKeyType nKeyType,
		                       int nKeyNumber, int nKeyVersion);
		void         StoreKey  (FinContact aContact, FinSecureKey aKey);
		FinSecureKey GenerateKey (FinContact aContact, FinSecureKeyType nKeyType, int nKeyLength,
		                            int nKeyNumber, int nKeyVersion);
		void         EraseKey  (FinContact aContact, FinSecureKey aKey);
		void         ElevateKey (FinContact aContact, FinSecureKey aKey, FinSecureKeyState nNewKeyState);
		void         ResetKey    (FinContact aContact, FinSecureKey aKey);
		byte[]        SignHash   (FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, FinHash nHash, Byte[] vbHash);
		bool          Verify     (FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, FinHash nHash, Byte[] vbHash, Byte[] vbSignature);
		byte[]        Encrypt    (FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, Byte[] vbData);
		byte[]        Decrypt    (FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, Byte[] vbCrypt);
	} // iface
} // ns
