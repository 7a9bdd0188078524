using System;
using Galvira.Crypto;

namespace Galvira.FinTS {
	/// <summary>
	/// A virtual security media bound to a single FinContact. User keys are kept
	/// in memory and stored in the FinContact, encrypted with a key derived from
	/// the passphrase.
	/// </summary>
	public class FinSecurityMediaVoid: IFinSecurityMedia
	{
		/// <summary>
		/// Constructs an object implementing the IFinSecurityMedia interface
		/// (a FinSecurityMediaVoid) for use with a FinUserData or FinMLAccount.
		/// </summary>
		/// <param name="aContact">
		/// The FinContact which will talk to the FinSecurityMedia, typically, because
		/// the IFinSecurityMedia will have to store configuration data in a
		/// FinContact.
		/// </param>
		public FinSecurityMediaVoid( FinContact aContact )
		{
			// Every key and crypto operation later compares its contact argument by reference
			// against this one, so the media serves exactly this contact.
			if ( aContact == null )
				throw new ArgumentNullException();

			m_aContact = aContact;
			m_nState = FinSecurityMediaState.Null;
			m_sSecurityMediaID = null;
			m_vbPassKey = null;
			m_aUserCipheringKey = null;
			m_aUserAuthenticationKey = null;
		}

		/// <summary>
		/// Returns the FinSecurityMediaType of the FinSecurityMediaManager.
		/// </summary>
		public FinSecurityMediaType SecurityMediaType { get { return FinSecurityMediaType.Void; } }

		/// <summary>
		/// Returns the security profiles that the implementation supports.
		/// </summary>
		public FinSecurityProfile[] SecurityProfiles
		{
			get
			{
				// A new array is built on each call, so callers may change it without affecting
				// later reads.
				return new FinSecurityProfile[]
				{
					// RAH Version 10
					new FinSecurityProfile( "RAH", 10 ),
					// RDH Version 10
					new FinSecurityProfile( "RDH", 10 ),
					// RDH Version 2
					new FinSecurityProfile( "RDH", 2 ),
					// RDH Version 1
					new FinSecurityProfile( "RDH", 1 )
				};
			}
		}


		/// <summary>
		/// Gets the FinSecurityMediaState of the FinSecurityMediaManager object.
		/// </summary>
		public FinSecurityMediaState State { get { return m_nState; } }

		/// <summary>
		/// Gets the ID of this media as given to Create() or Select().
		/// </summary>
		public string SecurityMediaID { get { return m_sSecurityMediaID; } }

		/// <summary>
		/// Gets the maximum number of FinContact object this FinSecurityMedia object can store.
		/// </summary>
		public int ContactCapacity { get { return 1; } }

		/// <summary>
		/// Capabilities of this media.
		/// </summary>
		public FinSecurityMediaCaps Capabilities { get { return FinSecurityMediaCaps.CanCreate|FinSecurityMediaCaps.CanGenerateUserKeys|FinSecurityMediaCaps.CanUpdateUserKeys; } }

		/// <summary>
		/// Gets the minimum permitted passphrase length.
		/// </summary>
		public int PassphraseMinLength { get { return PASSPHRASEMINLENGTH; } }

		/// <summary>
		/// Gets the maximum permitted passphrase length.
		/// </summary>
		public int PassphraseMaxLength { get { return PASSPHRASEMAXLENGTH; } }

		/// <summary>
		/// Gets the special capabilities and properties of the passphrase.
		/// </summary>
		public FinSecurityMediaPassphraseFlags PassphraseFlags 
		{ get { return FinSecurityMediaPassphraseFlags.CanChange; } }

		/// <summary>
		/// Gets the maximum keylength for RSA.
		/// </summary>
		public int MaxKeyLength { get { return 512; } }


		/// <summary>
		/// Initializes the FinSecurityMedia volatile storage with a new
		/// SecurityMediaID and passphrase.
		/// Permissible only when State==Null, then results in State==Authenticated.
		/// </summary>
		/// <param name="sSecurityMediaID">
		/// The new SecurityMediaID.
		/// </param>
		/// <param name="sUserName">
		/// The UserName, unused.
		/// </param>
		/// <param name="sPassphrase">
		/// The passphrase for authentication.
		/// </param>
		public void Create( string sSecurityMediaID, string sUserName, string sPassphrase )
		{
			// Unlike Authenticate and ChangePassphrase, a null or out-of-range passphrase throws
			// here instead of returning BadPassphrase.
			if ( sPassphrase == null )
				throw new ArgumentNullException();

			if ( sPassphrase.Length < PASSPHRASEMINLENGTH ||
				sPassphrase.Length > PASSPHRASEMAXLENGTH )
				throw new ArgumentException();

			if ( m_nState != FinSecurityMediaState.Null )
				throw new InvalidOperationException();

			// The ID is stored as given, null included. The verify hash written next is what
			// Authenticate requires, so a contact that never went through Create cannot be
			// authenticated.
			m_sSecurityMediaID = sSecurityMediaID;

			// create a passphrase verify hash and save it with the 
			// contact.
			m_aContact[PASSPHRASEVERIFYHASHNAME] = _ComputePassphraseVerifyHash( sPassphrase );
			// derive the key from the passphrase that protects the
			// user keys saved in the contact.
			m_vbPassKey = _DerivePassKey( sPassphrase );
			// clear keys before saving them because they could refer
			// to an older SecurityMedia.
			_EraseKey( FinSecureKeyType.UserCipheringKey );
			_EraseKey( FinSecureKeyType.UserAuthenticationKey );

			// a created media is implicitly selected and authenticated.
			m_nState = FinSecurityMediaState.Authenticated;
		}

		/// <summary>
		/// Selects the media with the given SecurityMediaID.
		/// </summary>
		/// <param name="sSecurityMediaID">
		/// The SecurityMediaID to select.
		/// </param>
		/// <returns>
		/// Always FinAuthenticateResult.Success.
		/// </returns>
		public FinAuthenticateResult Select( string sSecurityMediaID )
		{
			// No state check and always succeeds; from Authenticated it drops to Selected without
			// touching the in-memory keys or the pass key.
			m_sSecurityMediaID = sSecurityMediaID;
			m_nState = FinSecurityMediaState.Selected;
			return FinAuthenticateResult.Success;
		}

		/// <summary>
		/// Authenticates a user and obtains his persistent secure key material.
		/// The method is permissible when State==Selected or State==Authenticated,
		/// and on success results in State==Authenticated.
		/// </summary>
		/// <param name="sUserName">
		/// The user name, unused.
		/// </param>
		/// <param name="sPassphrase">
		/// The passphrase for authentication.
		/// </param>
		/// <returns>
		/// Success, BadPassphrase or WrongPassphrase.
		/// </returns>
		public FinAuthenticateResult Authenticate( string sUserName, string sPassphrase )
		{
			// Re-authenticating while already Authenticated reloads both user keys from the
			// contact, replacing whatever is held in memory.
			if ( m_nState != FinSecurityMediaState.Selected &&
				m_nState != FinSecurityMediaState.Authenticated )
				throw new InvalidOperationException();

			// check if passphrase is NULL or has valid length
			if ( sPassphrase == null ||
				sPassphrase.Length < PASSPHRASEMINLENGTH ||
				sPassphrase.Length > PASSPHRASEMAXLENGTH )
				return FinAuthenticateResult.BadPassphrase;

			// the verify hash must have been stored in the contact by Create().
			string verifyHashInContact = m_aContact[PASSPHRASEVERIFYHASHNAME];
			// Only Create writes the verify hash; a contact without it fails with an exception
			// instead of a result code.
			if ( verifyHashInContact == null )
				throw new Exception( "FinContact is not from FinSecurityMediaVoid!" );

			// create a verify hash from the passphrase and compare to the one
			// stored in the contact to detect a wrong passphrase
			string verifyHashFromPassphrase = _ComputePassphraseVerifyHash( sPassphrase );
			// Both sides come from _ComputePassphraseVerifyHash, so any change to its salt,
			// encoding or hash makes every stored passphrase compare as wrong.
			if ( verifyHashInContact != verifyHashFromPassphrase )
				return FinAuthenticateResult.WrongPassphrase;

			// load the user keys from the contact.
			m_vbPassKey = _DerivePassKey( sPassphrase );
			// The pass key must be derived before loading, because _LoadKey decrypts with it. A
			// missing contact entry yields null, so Success can leave either user key null.
			m_aUserCipheringKey = _LoadKey( FinSecureKeyType.UserCipheringKey );
			m_aUserAuthenticationKey = _LoadKey( FinSecureKeyType.UserAuthenticationKey );

			// The state changes only after both keys loaded; an exception while loading leaves the
			// state as it was.
			m_nState = FinSecurityMediaState.Authenticated;
			return FinAuthenticateResult.Success;
		}

		/// <summary>
		/// Admin authenticates a user using the media master passphrase.
		/// </summary>
		/// <exception cref="NotSupportedException">
		/// Always, not supported by this media.
		/// </exception>
		public FinAuthenticateResult AuthenticateAdmin( string sUserName, string sAdminPassphrase )
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Determines the availability of an authentication protocol.
		/// </summary>
		/// <returns>
		/// False.
		/// </returns>
		public bool CanAuthenticateSecure()
		{
			return false;
		}

		/// <summary>
		/// Selects the media and authenticates a user using an external dialogue.
		/// </summary>
		/// <returns>AuthenticateSecureNotSupported</returns>
		public FinAuthenticateResult AuthenticateSecure()
		{
			return FinAuthenticateResult.AuthenticateSecureNotSupported;
		}


		/// <summary>
		/// Initializes the passphrase of a user.
		/// </summary>
		/// <exception cref="NotSupportedException">
		/// Always, not supported by this media.
		/// </exception>
		public FinAuthenticateResult InitPassphrase( string sUserName, string sPassphrase )
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Changes the passphrase.
		/// Permissible when State==Selected; authenticates with the old passphrase
		/// and then assigns the new passphrase.
		/// </summary>
		/// <param name="sUserName">
		/// The user name, unused.
		/// </param>
		/// <param name="sOldPassphrase">
		/// The current passphrase for authentication.
		/// </param>
		/// <param name="sNewPassphrase">
		/// The new passphrase, same syntax.
		/// </param>
		/// <returns>
		/// Success, BadPassphrase or WrongPassphrase.
		/// </returns>
		/// <exception cref="InvalidOperationException">
		/// When not permissible.
		/// </exception>
		public FinAuthenticateResult ChangePassphrase( string sUserName, string sOldPassphrase, string sNewPassphrase )
		{
			// Only Selected is accepted, so an authenticated session must call Cancel first.
			if ( m_nState != FinSecurityMediaState.Selected )
				throw new InvalidOperationException();

			// check if old passphrase has valid syntax
			if ( sOldPassphrase == null ||
				sOldPassphrase.Length < PASSPHRASEMINLENGTH ||
				sOldPassphrase.Length > PASSPHRASEMAXLENGTH )
				return FinAuthenticateResult.BadPassphrase;

			// check if new passphrase has valid syntax
			if ( sNewPassphrase == null ||
				sNewPassphrase.Length < PASSPHRASEMINLENGTH ||
				sNewPassphrase.Length > PASSPHRASEMAXLENGTH )
				return FinAuthenticateResult.BadPassphrase;

			// authenticate session with old passphrase
			FinAuthenticateResult authresult = Authenticate( sUserName, sOldPassphrase );
			// Both passphrases are checked before Authenticate runs, so a bad new passphrase
			// leaves the state Selected. On Success, Authenticate has already moved the state to
			// Authenticated and loaded the keys under the old pass key.
			if ( authresult == FinAuthenticateResult.Success )
			{
				// assign the new passphrase
				m_aContact[PASSPHRASEVERIFYHASHNAME] = _ComputePassphraseVerifyHash( sNewPassphrase );
				// The new pass key must be in place before the keys are saved again; otherwise
				// they would be encrypted under the old passphrase while the verify hash already
				// expects the new one.
				m_vbPassKey = _DerivePassKey( sNewPassphrase );
				// re-save persistent keys with new passphrase
				if ( m_aUserCipheringKey != null )
					_SaveKey( m_aUserCipheringKey );
				if ( m_aUserAuthenticationKey != null )
					_SaveKey( m_aUserAuthenticationKey );
			}

			// On WrongPassphrase or BadPassphrase the contact is untouched and the state stays
			// Selected.
			return authresult;
		}
	
		/// <summary>
		/// Determines the availability of changing the passphrase using an
		/// external dialogue.
		/// </summary>
		/// <returns>
		/// False.
		/// </returns>
		public bool CanChangePassphraseSecure()
		{
			return false;
		}

		/// <summary>
		/// Changes the passphrase using an external dialogue.
		/// </summary>
		/// <returns>AuthenticateSecureNotSupported</returns>
		public FinAuthenticateResult ChangePassphraseSecure()
		{
			return FinAuthenticateResult.AuthenticateSecureNotSupported;
		}
  

		/// <summary>
		/// Cancels the authentication and erases the transient keys.
		/// Permissible when State==Selected or State==Authenticated,
		/// then results in State==Selected.
		/// </summary>
		/// <exception cref="InvalidOperationException">
		/// When not permissible.
		/// </exception>
		public void Cancel()
		{
			if ( m_nState != FinSecurityMediaState.Selected && 
				m_nState != FinSecurityMediaState.Authenticated )
				throw new InvalidOperationException();

			// erase transient keys
			m_vbPassKey = null;
			// Only memory is cleared; the encrypted keys and the verify hash stay in the contact,
			// so a later Authenticate restores them.
			m_aUserCipheringKey = null;
			m_aUserAuthenticationKey = null;

			m_nState = FinSecurityMediaState.Selected;
		}

		/// <summary>
		/// Releases the media by removing the SecurityMediaID.
		/// An authenticated media is cancelled first.
		/// Results in State==Null.
		/// </summary>
		public void Release()
		{
			// Any state is accepted; from Null or Selected it goes straight to Null. Contact
			// entries are kept.
			if ( m_nState == FinSecurityMediaState.Authenticated )
				Cancel();

			m_sSecurityMediaID = null;
			m_nState = FinSecurityMediaState.Null;
		}


		/// <summary>
		/// Creates a new FinContact bound to this media.
		/// </summary>
		/// <returns>
		/// The new FinContact.
		/// </returns>
		public FinContact CreateContact()
		{
			// The new contact is not the one this media is bound to, so the key operations of this
			// media reject it.
			return new FinContact( this );
		}

		/// <summary>
		/// Obtains the FinContact of this media.
		/// </summary>
		/// <param name="nContactIndex">
		/// The index of the contact, ignored.
		/// </param>
		/// <returns>
		/// The FinContact this media was constructed with.
		/// </returns>
		public FinContact ObtainContact( int nContactIndex )
		{
			// The index is ignored, matching a ContactCapacity of 1.
			return m_aContact;
		}

		/// <summary>
		/// Stores a FinContact in media storage. Does nothing.
		/// </summary>
		/// <param name="nContactIndex">
		/// The index of the contact.
		/// </param>
		/// <param name="aContact">
		/// Valid FinContact.
		/// </param>
		public void StoreContact( int nContactIndex, FinContact aContact )
		{
			// as phantom, do nothing.
		}

		/// <summary>
		/// Erases a FinContact from media storage. Does nothing.
		/// </summary>
		/// <param name="nContactIndex">
		/// The index of the contact.
		/// </param>
		public void EraseContact( int nContactIndex )
		{
			// as phantom, do nothing.
		}

		/// <summary>
		/// Obtains a FinSecureKey of the given type: user keys from this media,
		/// bank keys from the FinContact.
		/// The key is owned by the Security Medium, not by the function call.
		/// </summary>
		/// <param name="aContact">
		/// The active valid FinContact with the media agent.
		/// </param>
		/// <param name="nKeyType">
		/// The key to obtain.
		/// </param>
		/// <param name="nKeyNumber">
		/// Key number, unused.
		/// </param>
		/// <param name="nKeyVersion">
		/// Key version, unused.
		/// </param>
		/// <returns>
		/// The key with specified type, or null if not available.
		/// </returns>
		public FinSecureKey ObtainKey( FinContact aContact, FinSecureKeyType nKeyType,
			int nKeyNumber, int nKeyVersion )
		{
			if ( aContact == null )
				throw new ArgumentNullException();

			// Reference comparison; a distinct FinContact with the same content is rejected.
			if ( aContact != m_aContact )
				throw new InvalidOperationException();
				
			// Can obtain a key when we are authenticated
			if ( m_nState != FinSecurityMediaState.Authenticated )
				throw new InvalidOperationException();

			// May return null for user keys not yet generated, stored or loaded, and for bank keys
			// the contact lacks. User keys come from memory, bank keys straight from the contact.
			return _GetKey( nKeyType );
		}

		/// <summary>
		/// Stores a user FinSecureKey.
		/// This overwrites earlier keys of the same type.
		/// </summary>
		/// <param name="aContact">
		/// The active valid FinContact with the media agent.
		/// </param>
		/// <param name="aKey">
		/// The key to store.
		/// </param>
		public void StoreKey( FinContact aContact, FinSecureKey aKey )
		{
			if ( aContact == null || aKey == null )
				throw new ArgumentNullException();

			// Only user key types have a contact entry name; _GetKeyName returns null for any
			// other type.
			if ( aKey.KeyType != FinSecureKeyType.UserCipheringKey && 
				aKey.KeyType != FinSecureKeyType.UserAuthenticationKey )
				throw new ArgumentException();

			if ( aContact != m_aContact )
				throw new InvalidOperationException();

			// Can store a key when we are authenticated
			if ( m_nState != FinSecurityMediaState.Authenticated )
				throw new InvalidOperationException();

			// The caller's object itself is held and written to the contact encrypted with the
			// current pass key, replacing any earlier key of this type.
			_SetKey( aKey.KeyType, aKey );
			_SaveKey( aKey );
		}

		/// <summary>
		/// Generates a new user FinSecureKey with KeyState.New.
		/// </summary>
		/// <param name="aContact">
		/// The active valid FinContact with the media agent.
		/// </param>
		/// <param name="nKeyType">
		/// The key to generate.
		/// </param>
		/// <param name="nKeyLength">
		/// Length of key modulus, between 32 and 512.
		/// </param>
		/// <param name="nKeyNumber">
		/// Key number, between 0 and 998.
		/// </param>
		/// <param name="nKeyVersion">
		/// Key version, between 0 and 998.
		/// </param>
		/// <returns>
		/// The generated key, having KeyState.New.
		/// </returns>
		public FinSecureKey GenerateKey( FinContact aContact, 
			FinSecureKeyType nKeyType, int nKeyLength,
			int nKeyNumber, int nKeyVersion )
		{
			if ( aContact == null )
				throw new ArgumentNullException();

			// The upper bound equals MaxKeyLength.
			if ( nKeyLength < 32 || nKeyLength > 512 ||
				nKeyNumber < 0 || nKeyNumber > 998 ||
				nKeyVersion < 0 || nKeyVersion > 998 )
				throw new ArgumentOutOfRangeException();

			if ( nKeyType != FinSecureKeyType.UserCipheringKey && 
				nKeyType != FinSecureKeyType.UserAuthenticationKey )
				throw new ArgumentException();

			if ( aContact != m_aContact )
				throw new InvalidOperationException();

			// Can generate a key if we are authenticated
			if ( m_nState != FinSecurityMediaState.Authenticated )
				throw new InvalidOperationException();

			// generate a key of given length
			FinSecureKey aKey = FinSecureKey.Generate( nKeyLength );
			// save key data
			aKey.KeyType = nKeyType;
			aKey.KeyState = FinSecureKeyState.New;
			// KeyID is the numeric value of the key type enum, so reordering FinSecureKeyType
			// changes the IDs of newly generated keys.
			aKey.KeyID = (int)nKeyType;
			aKey.KeyVersion = nKeyVersion;
			aKey.KeyNumber = nKeyNumber;

			// set owner values for bank and user
			aKey.CountryCode = aContact.CountryCode;
			aKey.BankCode = aContact.BankCode;
			aKey.UserID = aContact.UserID;
			
			// Replaces the held key of this type; the previous key is dropped from memory and its
			// contact entry overwritten.
			_SetKey( nKeyType, aKey );
			_SaveKey( aKey );
			return aKey;
		}

		/// <summary>
		/// Erases a user key from memory and from the persistent store.
		/// </summary>
		/// <param name="aContact">
		/// The active valid FinContact with the media agent.
		/// </param>
		/// <param name="aKey">
		/// The user key to erase.
		/// </param>
		public void EraseKey( FinContact aContact, FinSecureKey aKey )
		{
			if ( aContact == null || aKey == null )
				throw new ArgumentNullException();

			// Reference comparison against the held keys: only the exact objects held by this
			// media are accepted.
			if ( aKey != m_aUserCipheringKey && 
				aKey != m_aUserAuthenticationKey )
				throw new ArgumentException();

			if ( aContact != m_aContact )
				throw new InvalidOperationException();

			if ( m_nState != FinSecurityMediaState.Authenticated )
				throw new InvalidOperationException();

			// remove transient key
			_SetKey( aKey.KeyType, null );
			// erase persistent key
			_EraseKey( aKey.KeyType );
		}


		/// <summary>
		/// Elevates the state attribute of the FinSecureKey when some user
		/// operation succeeded, such as the INI command.
		/// The key state may never be lowered.
		/// </summary>
		/// <param name="aContact">
		/// The active valid FinContact with the media agent.
		/// </param>
		/// <param name="aKey">
		/// The key to elevate, must be a user key of this media.
		/// </param>
		/// <param name="nNewKeyState">
		/// The new key state.
		/// </param>
		public void ElevateKey( FinContact aContact, FinSecureKey aKey,
			FinSecureKeyState nNewKeyState )
		{
			if ( aContact == null || aKey == null )
				throw new ArgumentNullException();

			if ( aKey != m_aUserCipheringKey && 
				aKey != m_aUserAuthenticationKey )
				throw new ArgumentException();

			if ( aContact != m_aContact )
				throw new InvalidOperationException();

			if ( m_nState != FinSecurityMediaState.Authenticated )
				throw new InvalidOperationException();

			// Relies on the declaration order of FinSecureKeyState: the new state must be at least
			// InitialLocked and not below the current one. ResetKey is the only way back to New.
			if ( nNewKeyState < FinSecureKeyState.InitialLocked ||
				nNewKeyState < aKey.KeyState )
				throw new InvalidOperationException();

			// An equal state is a no-op and skips the contact write.
			if ( aKey.KeyState == nNewKeyState )
				return;

			aKey.KeyState = nNewKeyState;
			_SaveKey( aKey );
		}

		/// <summary>
		/// Resets the state attribute of the FinSecureKey to KeyState.New.
		/// </summary>
		/// <param name="aContact">
		/// The active valid FinContact with the media agent.
		/// </param>
		/// <param name="aKey">
		/// The key to reset, must be a user key of this media.
		/// </param>
		public void ResetKey( FinContact aContact, FinSecureKey aKey )
		{
			if ( aContact == null || aKey == null )
				throw new ArgumentNullException();

			if ( aKey != m_aUserCipheringKey && 
				aKey != m_aUserAuthenticationKey )
				throw new ArgumentException();

			if ( aContact != m_aContact )
				throw new InvalidOperationException();

			if ( m_nState != FinSecurityMediaState.Authenticated )
				throw new InvalidOperationException();

			// Bypasses the no-lowering rule of ElevateKey; any held key can go back to New.
			if ( aKey.KeyState == FinSecureKeyState.New )
				return;

			aKey.KeyState = FinSecureKeyState.New;
			_SaveKey( aKey );
		}


		/// <summary>
		/// Computes a signature over a hash with the given key.
		/// </summary>
		/// <param name="aContact">
		/// The active valid FinContact with the media agent.
		/// </param>
		/// <param name="aKey">
		/// The key of the signer.
		/// </param>
		/// <param name="nOpMode">
		/// The signature operation mode.
		/// </param>
		/// <param name="nHash">
		/// The hash algorithm.
		/// </param>
		/// <param name="vbHash">
		/// The computed hash.
		/// </param>
		/// <returns>
		/// The signature.
		/// </returns>
		public byte[] SignHash( FinContact aContact, FinSecureKey aKey,
			FinOperationMode nOpMode, FinHash nHash, byte[] vbHash )
		{
			if ( aContact == null || aKey == null || vbHash == null )
				throw new ArgumentNullException();

			if ( aContact != m_aContact )
				throw new InvalidOperationException();

			if ( m_nState != FinSecurityMediaState.Authenticated )
				throw new InvalidOperationException();

			// aKey is not checked against the held keys; whatever key object is passed is used.
			return aKey.SignHash( nOpMode, nHash, vbHash );
		}

		/// <summary>
		/// Verifies a signature. Not supported by this media.
		/// </summary>
		/// <param name="aContact">
		/// The active valid FinContact with the media agent.
		/// </param>
		/// <param name="aKey">
		/// The public key of the sender.
		/// </param>
		/// <param name="nOpMode">
		/// The signature operation mode.
		/// </param>
		/// <param name="nHash">
		/// The hash algorithm.
		/// </param>
		/// <param name="vbHash">
		/// The hash to verify.
		/// </param>
		/// <param name="vbSignature">
		/// The signature.
		/// </param>
		/// <returns>
		/// Always false.
		/// </returns>
		public bool Verify( FinContact aContact, FinSecureKey aKey, 
			FinOperationMode nOpMode, FinHash nHash, byte[] vbHash, byte[] vbSignature )
		{
			// verification is not supported
			return false;
		}

		/// <summary>
		/// Encrypts data. Not supported by this media.
		/// </summary>
		/// <param name="aContact">
		/// The active valid FinContact with the media agent.
		/// </param>
		/// <param name="aKey">
		/// The key to encrypt with.
		/// </param>
		/// <param name="nOpMode">
		/// The cipher operation mode.
		/// </param>
		/// <param name="vbData">
		/// The plaintext input.
		/// </param>
		/// <returns>
		/// Always null.
		/// </returns>
		public byte[] Encrypt( FinContact aContact, FinSecureKey aKey,
			FinOperationMode nOpMode, byte[] vbData )
		{
			// encryption is not supported
			return null;
		}

		/// <summary>
		/// Decrypts data with the given key.
		/// </summary>
		/// <param name="aContact">
		/// The active valid FinContact with the media agent.
		/// </param>
		/// <param name="aKey">
		/// The key to decrypt with.
		/// </param>
		/// <param name="nOpMode">
		/// The cipher operation mode.
		/// </param>
		/// <param name="vbCrypt">
		/// The cipher.
		/// </param>
		/// <returns>
		/// The plaintext output.
		/// </returns>
		public byte[] Decrypt( FinContact aContact, FinSecureKey aKey,
			FinOperationMode nOpMode, byte[] vbCrypt )
		{
			if ( aContact == null || aKey == null || vbCrypt == null )
				throw new ArgumentNullException();

			if ( aContact != m_aContact )
				throw new InvalidOperationException();

			if ( m_nState != FinSecurityMediaState.Authenticated )
				throw new InvalidOperationException();

			// As in SignHash, any key object passed is used.
			return aKey.Decrypt( nOpMode, vbCrypt );
		}


		/// <summary>
		/// Computes a salted RIPE-MD160 passphrase verify hash.
		/// </summary>
		/// <param name="sPassphrase">
		/// The passphrase to hash.
		/// </param>
		private string _ComputePassphraseVerifyHash( string sPassphrase )
		{
			// 32-byte salt, placeholder
			byte[] vbSalt = new byte[] {
				0x01,0x02,0x03,0x04,0x05,0x06,0x07,0x08,
				0x09,0x0A,0x0B,0x0C,0x0D,0x0E,0x0F,0x10,
				0x11,0x12,0x13,0x14,0x15,0x16,0x17,0x18,
				0x19,0x1A,0x1B,0x1C,0x1D,0x1E,0x1F,0x20
			};

			// The salt is fixed, so the same passphrase always gives the same Base64 string, which
			// is what Authenticate compares. It uses a different salt from _DerivePassKey, so the
			// stored string is not the hash the pass key is built from.
			byte[] vbHash = _ComputeHash( sPassphrase, vbSalt );

			return System.Convert.ToBase64String( vbHash, 0, vbHash.Length );
		}

		/// <summary>
		/// Derives a 32-byte key from a salted RIPE-MD160 passphrase hash to secure
		/// the keys saved in the contact.
		/// </summary>
		/// <param name="sPassphrase">
		/// The passphrase.
		/// </param>
		private byte[] _DerivePassKey( string sPassphrase )
		{
			// 32-byte salt, placeholder
			byte[] vbSalt = new byte[] {
				0x20,0x1F,0x1E,0x1D,0x1C,0x1B,0x1A,0x19,
				0x18,0x17,0x16,0x15,0x14,0x13,0x12,0x11,
				0x10,0x0F,0x0E,0x0D,0x0C,0x0B,0x0A,0x09,
				0x08,0x07,0x06,0x05,0x04,0x03,0x02,0x01
			};

			byte[] vbHash = _ComputeHash( sPassphrase, vbSalt );

			// output key, 32 bytes.
			byte[] vbKey = new byte[32];

			byte match = 0x00;
			int length = vbHash.Length;
			// Stretches the hash to 32 bytes: the index wraps with i % length, and each output
			// byte is the running XOR of the hash bytes so far. With a 20-byte hash h:
			// vbKey[0]=h[0], vbKey[1]=h[0]^h[1], vbKey[20]=(h[0]^...^h[19])^h[0]. Changing this
			// makes every stored key undecryptable.
			for ( int i = 0; i < 32; i++ )
			{
				match ^= vbHash[i % length];
				vbKey[i] = match;
			}

			return vbKey;
		}

		/// <summary>
		/// Computes a RIPE-MD160 hash over vbSalt followed by sPassphrase.
		/// </summary>
		/// <param name="sPassphrase">
		/// The passphrase.
		/// </param>
		/// <param name="vbSalt">
		/// The salt.
		/// </param>
		private byte[] _ComputeHash( string sPassphrase, byte[] vbSalt )
		{
			// convert passphrase string to Unicode
			byte[] vbChar = System.Text.Encoding.Unicode.GetBytes( sPassphrase );

			// The salt is fed before the passphrase bytes; changing that order or the UTF-16
			// little-endian encoding above changes every verify hash and pass key.
			CryRipeMD160 aHasher = new CryRipeMD160();
			// create the salted hash
			aHasher.HashCore( vbSalt );
			aHasher.HashCore( vbChar );
			byte[] vbHash = aHasher.HashFinal();

			return vbHash;
		}


		/// <summary>
		/// Stores the key of given type privately.
		/// </summary>
		/// <param name="nKeyType">
		/// The type of key to store.
		/// </param>
		private void _SetKey( FinSecureKeyType nKeyType, FinSecureKey aKey )
		{
			// Other key types are ignored without error.
			switch ( nKeyType )
			{
				case FinSecureKeyType.UserCipheringKey:
					m_aUserCipheringKey = aKey;
					break;
				case FinSecureKeyType.UserAuthenticationKey:
					m_aUserAuthenticationKey = aKey;
					break;
			}
		}

		/// <summary>
		/// Obtains a key: Either from the own private store for user keys,
		/// or from FinContact for bank keys.
		/// </summary>
		/// <param name="nKeyType">
		/// The type of key to obtain.
		/// </param>
		private FinSecureKey _GetKey( FinSecureKeyType nKeyType )
		{
			FinSecureKey aKey = null;
			// Any other key type yields null.
			switch ( nKeyType )
			{
				case FinSecureKeyType.UserAuthenticationKey:
					aKey = m_aUserAuthenticationKey;
					break;
				case FinSecureKeyType.UserCipheringKey:
					aKey = m_aUserCipheringKey;
					break;
				case FinSecureKeyType.BankAuthenticationKey:
					aKey = m_aContact.BankAuthenticationKey;
					break;
				case FinSecureKeyType.BankCipheringKey:
					aKey = m_aContact.BankCipheringKey;
					break;
			}

			return aKey;
		}

		/// <summary>
		/// Saves a key in the contact. The key is encrypted
		/// with the passphrase key.
		/// </summary>
		/// <param name="aKey">
		/// The key to save.
		/// </param>
		private void _SaveKey( FinSecureKey aKey )
		{
			// The whole blob goes through _PassKeyEncryptDecrypt, so its length must be a whole
			// number of AES blocks.
			byte[] vbData = aKey.ExportKeyBlob();
			// encrypt blob with session passphrase
			byte[] vbBlob = _PassKeyEncryptDecrypt( vbData, true );
			string keyName = _GetKeyName( aKey.KeyType );
			string serialized = System.Convert.ToBase64String( vbBlob, 0, vbBlob.Length );
			// write serialized key into contact.
			m_aContact[ keyName ] = serialized;
		}

		/// <summary>
		/// Retrieves a key from the contact. The key is decrypted
		/// with the passphrase key.
		/// </summary>
		/// <param name="nKeyType">
		/// The type of key to obtain.
		/// </param>
		private FinSecureKey _LoadKey( FinSecureKeyType nKeyType )
		{
			string keyName = _GetKeyName( nKeyType );
			string serialized = m_aContact[keyName];
			// A null entry means the key was never saved or was erased by _EraseKey.
			if ( serialized == null )
				return null;

			// get blob for key
			byte[] vbBlob = System.Convert.FromBase64String( serialized );
			// decrypt blob with session passphrase
			byte[] vbData = _PassKeyEncryptDecrypt( vbBlob, false );
			// The decrypted bytes are passed to ImportKeyBlob without further checks.
			return FinSecureKey.ImportKeyBlob( vbData );
		}

		/// <summary>
		/// Erase secure key from the contact.
		/// </summary>
		/// <param name="nKeyType">
		/// The type of key to erase.
		/// </param>
		private void _EraseKey( FinSecureKeyType nKeyType )
		{
			string keyName = _GetKeyName( nKeyType );
			// Null marks the entry as absent, which _LoadKey reads back as "no key".
			m_aContact[keyName] = null;
		}

		/// <summary>
		/// Returns the contact entry name for the given user key type.
		/// </summary>
		private static string _GetKeyName( FinSecureKeyType nKeyType )
		{
			// These names are the contact entries holding the encrypted keys; renaming them
			// orphans keys already stored.
			switch ( nKeyType )
			{
				case FinSecureKeyType.UserCipheringKey:
					return USERCIPHERINGKEYNAME;
				case FinSecureKeyType.UserAuthenticationKey:
					return USERAUTHENTICATIONKEYNAME;
				default:
					return null;
			}
		}

		/// <summary>
		/// Encrypt/Decrypt with 32-byte AES and m_vbPassKey 
		/// </summary>
		/// <param name="vbData">
		/// The data to xcrypt.
		/// </param>
		/// <param name="fEncrypt">
		/// True to encrypt, false to decrypt.
		/// </param>
		/// <returns>
		/// [De]Crypted data.
		/// </returns>
		private byte[] _PassKeyEncryptDecrypt( byte[] vbData, bool fEncrypt )
		{
			// create 32-byte AES
			CryAES aAES = new CryAES(32);
			// Requires m_vbPassKey, which is set from Create or a successful Authenticate until
			// Cancel.
			aAES.Initialize( m_vbPassKey, fEncrypt );
			// Output has the input's length and no padding is added, so vbData.Length must be a
			// multiple of BlockSize. Each block is processed on its own with the same key.
			byte[] vbOutput = new byte[vbData.Length];
			// encrypt blocksize by blocksize
			for ( int i = 0; i < vbData.Length; i += aAES.BlockSize )
				aAES.CryptBlock( vbData, i, vbOutput, i );
			return vbOutput;
		}


		private FinContact m_aContact;
		private FinSecurityMediaState m_nState;
		private string m_sSecurityMediaID;

		/// <summary>
		/// Key derived from the passphrase, used as AES key to protect the
		/// user keys saved in the contact.
		/// </summary>
		private byte[] m_vbPassKey;

		private FinSecureKey m_aUserCipheringKey;
		private FinSecureKey m_aUserAuthenticationKey;
	

		/// <summary>
		/// Bounds are inclusive and count UTF-16 code units (string.Length); the same bounds apply
		/// in Create, Authenticate and ChangePassphrase.
		/// </summary>
		private const int PASSPHRASEMINLENGTH = 0;
		private const int PASSPHRASEMAXLENGTH = 256;
		
		/// <summary>
		/// Entry names in the contact; renaming them makes earlier contacts unreadable, and
		/// Authenticate throws for a missing verify hash.
		/// </summary>
		private const string PASSPHRASEVERIFYHASHNAME = "PassphraseVerifyHash";
		private const string USERCIPHERINGKEYNAME = "UserCipheringKey";
		private const string USERAUTHENTICATIONKEYNAME = "UserAuthenticationKey";

	}
}
