using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using Galvira.Crypto;
namespace Galvira.FinTS
{
	/// <summary>
	/// Information about a FinTS server and the user who is accessing it.
	/// </summary>
	/// <remarks>
	/// You must specify information about the HBCI server and the user.
	/// This is done through the <see cref="BankCode"/> and <see cref="UserID"/> properties,
	/// and some others, which are different for each connection type.
	/// </remarks>
	/// <threadsafety instance="false"/>
	public sealed class FinContact : FinPersist
	{
		private Guid m_tContactGuid;
		private String m_sContactName;
		private String m_sCountryCode;
		private String m_sBankCode;
		private String m_sUserID;
		private String m_sDefaultCustID;

		private int m_nFinTSVersion;
		private FinBankParamData m_aBPD;
		private FinUserParamData m_aUPD;
		private String[] m_vsAllowedSecurityFunctions;
		private FinTanBuilder m_aTanBuilder;
		private FinSepaAcctInfoBuilder m_aSepaAcctInfoBuilder;

		private String m_sCustSysID; // CustSysID of this contact's FinTS client, might be null
		private int m_nCustSysStat = 1; // CustSysIDReqStat (0=separate, 1=one for whole device), default 1
		private long m_nSignatureID = _NextSignatureID();
		private bool m_fLoadedSignatureID;

		private IFinSecurityMedia m_aSecurityMedia;
		private FinSecurityMediaType m_nSecurityMediaType;
		private String m_sSecurityMediaID; // null means, let the security media choose
		private String m_sSecurityMediaClassName;

		private String m_sSecurityProcCode; // e.g. "PIN", "RDH", "RAH", "DDV", default "PIN"
		private int m_nSecurityProcVersion; // default depends on security function
		private int m_nSecurityFunction; // e.g. 1=RDH/RAH, 2=DDV, 999=one-step, default depends on security procedure
		private int m_nDynSecurityFunction; // security function depending on security procedure, 0 means not initialized
		private String m_sTanProcedure; // TAN procedure this user will actually use

		private int m_nPublicUserKeyNumber; // needed for INIT message (RSA only)
		private int m_nPublicUserKeyVersion; // needed for INIT message (RSA only)
		private byte[] m_vbPublicUserKeyExponent;
		private byte[] m_vbPublicUserKeyModulus;
		private byte[] m_vbPublicUserKeyFingerprint;

		private FinSecureKey m_aBankCipheringKey;
		private FinSecureKey m_aBankAuthenticationKey;
		private String m_sPIN; // PIN for cached session

		private IFinContactFolder m_aContactFolder; // the folder that contains this contact
		private int m_nSuspendUpdateCount; // suspend update call count
		private bool m_fUpdate;

		/// <summary>
		/// Default FinTS message version to use if no value is explicitly specified.
		/// </summary>
		public const int DEFAULTFINTSVERSION = 300;

		/// <summary>
		/// Constructs an empty contact object.
		/// </summary>
		public FinContact ()
			: base ("FinContact")
		{
			m_tContactGuid = CryUtil.GenerateGuid ();
		}

		/// <summary>
		/// Constructs a contact for PIN/TAN communication.
		/// </summary>
		/// <param name="sCommAddress">The HBCI / FinTS communication address -- URL or something else.</param>
		/// <param name="nFinTSVersion">FinTS version to communicate with the bank, or 0 for default</param>
		/// <param name="sTanProcedure">TAN procedure to use, or <c>null</c></param>
		/// <param name="sBankCode">Bank Code (Bankleitzahl or BLZ, max. 30 chars) for HBCI access</param>
		/// <param name="sUserID">User ID (Kundennummer, max. 30 chars) for HBCI access</param>
		/// <exception cref="ArgumentException"><paramref name="sCommAddress"/> 
		/// or <paramref name="sBankCode"/> or <paramref name="sUserID"/> 
		/// is zero length or <paramref name="sBankCode"/> or <paramref name="sUserID"/> 
		/// is too long.</exception>
		/// <exception cref="ArgumentNullException">Parameter <paramref name="sCommAddress"/> 
		/// or <paramref name="sBankCode"/> or <paramref name="sUserID"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="nFinTSVersion"/> is negative or greater than 999.</exception>
		public FinContact (String sCommAddress, int nFinTSVersion, String sTanProcedure, String sBankCode, String sUserID)
			: base ("FinContact")
		{
			if (sCommAddress == null || sBankCode == null || sUserID == null)
				throw new ArgumentNullException ();
			if (sCommAddress == "" || sBankCode == "" || sBankCode.Length > 30 || sUserID == "" || sUserID.Length > 30)
				throw new ArgumentException ();
			if (nFinTSVersion < 0 || nFinTSVersion > 999)
				throw new ArgumentOutOfRangeException ();
			m_tContactGuid = CryUtil.GenerateGuid ();
			m_sCountryCode = "280";
			m_sBankCode = sBankCode;
			m_sUserID = sUserID;
			m_nFinTSVersion = nFinTSVersion;
			m_sTanProcedure = sTanProcedure;
			SetCommService (FinCommService.Https, sCommAddress, null);
			SetFilterFunction ("MIM");
		}

		/// <summary>
		/// Constructs a contact with specified security media.
		/// </summary>
		/// <param name="aSecurityMedia">The security media containing information about the user. Has to be an instance of
		/// an <see cref="IFinSecurityMedia"/> derived class that provides information about the user
		/// according to one of the supported security procedures. If <c>null</c>, a
		/// <see cref="FinSecurityMediaVoid"/> instance is used.</param>
		public FinContact (IFinSecurityMedia aSecurityMedia)
			: base ("FinContact")
		{
			// The void media is created before the GUID is generated and receives a contact whose
			// fields are not yet fully set.
			if (aSecurityMedia == null)
				aSecurityMedia = new FinSecurityMediaVoid (this);
			m_tContactGuid = CryUtil.GenerateGuid ();
			Type aSecurityMediaType = aSecurityMedia.GetType ();
			m_aSecurityMedia = aSecurityMedia;
			m_nSecurityMediaType = aSecurityMedia.SecurityMediaType;
			m_sSecurityMediaID = aSecurityMedia.SecurityMediaID;
			m_sSecurityMediaClassName = aSecurityMediaType.FullName;

			// Determine security information about security procedure used
			FinSecurityProfile[] vaProfiles = aSecurityMedia.SecurityProfiles;

			// If there is only 1 entry, we know exactly what we have
			if (vaProfiles.Length == 1)
			{
				m_sSecurityProcCode = vaProfiles[0].SecurityProcCode;
				m_nSecurityProcVersion = vaProfiles[0].SecurityProcVersion;
				// DDV contacts default to a separate customer system ID (0). Every other code
				// defaults to 1, where one ID serves the whole device.
				m_nCustSysStat = (m_sSecurityProcCode == "DDV") ? 0 : 1;
			}
		}

		/// <summary>
		/// Gets the persistent globally unique contact identifier.
		/// </summary>
		/// <value>The GUID that uniquely identifies this contact.</value>
		/// <remarks>
		/// <para>This is the value of the <c>ContactGuid</c> element.</para>
		/// </remarks>
		public Guid ContactGuid
		{
			get { return m_tContactGuid; }
		}

		/// <summary>
		/// Gets or sets the name of the contact.
		/// </summary>
		/// <value>The name of the contact (e.g. &quot;XYZ Bank&quot;).</value>
		/// <exception cref="ArgumentException">Value is zero length.</exception>
		/// <remarks>
		/// <para>This is the value of the <c>ContactName</c> element.</para>
		/// </remarks>
		public String ContactName
		{
			get
			{
				return m_sContactName;
			}
			set
			{
				if (value == "")
					throw new ArgumentException ();
				if (m_sContactName != value)
				{
					m_sContactName = value;
					Update ();
				}
			}
		}

		/// <summary>
		/// Gets or sets the three-digit country code, e.g. 280 for Germany.
		/// </summary>
		/// <value>Country code according to ISO-3166.</value>
		/// <exception cref="ArgumentOutOfRangeException">Country code is not <c>null</c> and is not
		/// exactly three digits.</exception>
		/// <remarks>
		/// <para>This is the value of the <c>CountryCode</c> element.</para>
		/// <para>This is normally &quot;280&quot; for &quot;Germany&quot;.</para>
		/// </remarks>
		public String CountryCode
		{
			get
			{
				// A null country code is stored as null but read as "280", and it is not written
				// to XML.
				return (m_sCountryCode != null) ? (m_sCountryCode) : "280";
			}
			set
			{
				if (value != null)
				{
					if (value.Length != 3 || value[0] < '0' || value[0] > '9'
						|| value[1] < '0' || value[1] > '9'
						|| value[2] < '0' || value[2] > '9'
						)
						throw new ArgumentOutOfRangeException ();
				}
				if (value != m_sCountryCode)
				{
					m_sCountryCode = value;
					_ResetContact ();
				}
			}
		}

		/// <summary>
		/// Gets or sets the bank code used in all HBCI messages.
		/// </summary>
		/// <value>Unique identification of the recipient, e.g. BLZ, BIC.</value>
		/// <exception cref="ArgumentOutOfRangeException">Value is zero lengh or greater than 30 digits.</exception>
		/// <remarks>
		/// <para>This is the value of the <c>BankCode</c> element.</para>
		/// </remarks>
		public String BankCode
		{
			get
			{
				return m_sBankCode;
			}
			set
			{
				if (value != null)
				{
					if (value.Length == 0 || value.Length > 30)
						throw new ArgumentOutOfRangeException ();
				}
				if (value != m_sBankCode)
				{
					m_sBankCode = value;
					_ResetContact ();
				}
			}
		}

		internal bool IsSparkasse
		{
			get
			{
				// Requires an eight-digit code with '5' in the fourth position, and excludes one
				// specific code.
				return (m_sBankCode != null
					&& m_sBankCode.Length == 8
					&& FinUtil.IsDigits (m_sBankCode)
					&& m_sBankCode[3] == '5'
					&& m_sBankCode != "60050101"
					);
			}
		}

		/// <summary>
		/// Gets or sets the user identifier used in all HBCI messages.
		/// </summary>
		/// <value>Account number for the user at that bank.</value>
		/// <exception cref="ArgumentOutOfRangeException">Value is zero lengh or greater than 30 digits.</exception>
		/// <remarks>
		/// <para>This is the value of the <c>UserID</c> element.</para>
		/// </remarks>
		public String UserID
		{
			get
			{
				return m_sUserID;
			}
			set
			{
				if (value != null)
				{
					if (value.Length == 0 || value.Length > 30)
						throw new ArgumentOutOfRangeException ();
				}
				if (value != m_sUserID)
				{
					m_sUserID = value;
					_ResetContact ();
				}
			}
		}

		/// <summary>
		/// Gets or sets the customer identifier used in all HBCI messages.
		/// </summary>
		/// <value>Identifier for this user at the bank (not the BLZ or KTO).</value>
		/// <exception cref="ArgumentOutOfRangeException">Value is zero lengh or greater than 30 digits.</exception>
		/// <remarks>
		/// <para>This is the value of the <c>DefaultCustID</c> element.</para>
		/// </remarks>
		public String DefaultCustID
		{
			get
			{
				return m_sDefaultCustID;
			}
			set
			{
				if (value != null)
				{
					if (value.Length == 0 || value.Length > 30)
						throw new ArgumentOutOfRangeException ();
				}
				if (value != m_sDefaultCustID)
				{
					m_sDefaultCustID = value;
					Update ();
				}
			}
		}

		internal void InternalSetUserID (String sUserID, String sDefaultCustID=null)
		{
			m_sUserID = sUserID;
			m_sDefaultCustID = sDefaultCustID;
			Update ();
		}

		/// <summary>
		/// Gets or sets the version identifier used in all FinTS messages.
		/// </summary>
		/// <value>FinTS version (0 - 999), where 0 means the default version.</value>
		/// <exception cref="ArgumentOutOfRangeException">Value is negative or greater than 999.</exception>
		/// <remarks>
		/// <para>This is the value of the <c>FinTSVersion</c> element.</para>
		/// </remarks>
		public int FinTSVersion
		{
			get
			{
				// A stored 0 means "use the default", and the value written to XML is the raw one,
				// so the 0 is kept on save.
				return (m_nFinTSVersion != 0) ? m_nFinTSVersion : DEFAULTFINTSVERSION;
			}
			set
			{
				if (value < 0 || value > 999)
					throw new ArgumentOutOfRangeException ();
				if (value != m_nFinTSVersion)
				{
					m_nFinTSVersion = value;
					_ResetContact ();
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether a FinTS version has been explicitly set.
		/// </summary>
		public bool HaveFinTSVersion
		{
			get
			{
				return m_nFinTSVersion != 0;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this contact supports PIN entry outside the app.
		/// </summary>
		/// <remarks>
		/// <para>This just stores the value in the serialized object, without actually doing anything
		/// with it. A client application would have to evaluate this value and set the <see
		/// cref="IFinSecurityMedia.UserInterfaceHandler"/> property accordingly.</para>
		/// <para>Stored as the <c>EnableSecurePinEntry</c> element.</para>
		/// </remarks>
		public bool EnableSecurePinEntry
		{
			get
			{
				// Secure PIN entry counts as enabled unless it has been explicitly stored as
				// false.
				bool f = true;
				String sEnabled = _GetElement ("EnableSecurePinEntry");
				if (sEnabled != null)
					f = XmlConvert.ToBoolean (sEnabled);
				return f;
			}
			set
			{
				_SetElement ("EnableSecurePinEntry", XmlConvert.ToString (value));
				Update ();
			}
		}

		/// <summary>
		/// Gets the security media object for this user.
		/// </summary>
		/// <value>A <see cref="IFinSecurityMedia"/> instance for the user.</value>
		public IFinSecurityMedia SecurityMedia
		{
			get
			{
				if (m_aSecurityMedia == null)
				{
					switch (m_nSecurityMediaType)
					{
						case FinSecurityMediaType.Void:
							m_aSecurityMedia = new FinSecurityMediaVoid(this);
							break;
						case FinSecurityMediaType.KeyFile:
							// Unknown class names give null, and so does a media type that is not
							// handled, so callers have to be ready for a null media.
							m_aSecurityMedia = _CreateKeyFileSecurityMediaClass (m_sSecurityMediaClassName);
							break;
						case FinSecurityMediaType.SmartCard:
							m_aSecurityMedia = _CreateSmartCardSecurityMediaClass (m_sSecurityMediaClassName);
							break;
					}
				}
				return m_aSecurityMedia;
			}
		}

		/// <summary>
		/// Gets the security media type for this user.
		/// </summary>
		/// <value>Type of the security media, e.g. <see cref="FinSecurityMediaType.KeyFile"/> .</value>
		public FinSecurityMediaType SecurityMediaType
		{
			get
			{
				return m_nSecurityMediaType;
			}
		}

		/// <summary>
		/// Gets or sets the index or number of the specific key file or smart card.
		/// </summary>
		/// <value>The index or number of the security media.</value>
		public String SecurityMediaID
		{
			get
			{
				return m_sSecurityMediaID;
			}
			set
			{
				if (value != m_sSecurityMediaID)
				{
					m_sSecurityMediaID = value;
					Update ();
				}
			}
		}

		/// <summary>
		/// Gets the .NET Framework security profile class name for the current security media type.
		/// </summary>
		public String SecurityMediaClassName
		{
			get
			{
				return m_sSecurityMediaClassName;
			}
		}

		/// <summary>
		/// Sets the security medium for this contact.
		/// </summary>
		/// <param name="nSecurityMediaType">Security media type.</param>
		/// <param name="sSecurityMediaClassName">Name of the security media class to instantiate when accessing the media.</param>
		public void SetSecurityMedia (FinSecurityMediaType nSecurityMediaType, String sSecurityMediaClassName)
		{
			m_aSecurityMedia = null;
			m_nSecurityMediaType = nSecurityMediaType;
			m_sSecurityMediaClassName = sSecurityMediaClassName;
			Update ();
		}

		/// <summary>
		/// Ensure that the correct security media is selected for this contact.
		/// </summary>
		/// <returns>The result of the operation.</returns>
		/// <remarks>
		/// <para>If there is no security media, this does nothing and returns <see
		/// cref="FinAuthenticateResult.Success"/>.</para>
		/// </remarks>
		public FinAuthenticateResult SelectSecurityMedia ()
		{
			FinAuthenticateResult nResult = FinAuthenticateResult.Success;

			if (m_nSecurityMediaType != FinSecurityMediaType.None)
			{
				IFinSecurityMedia aSecurityMedia = this.SecurityMedia;
				if (aSecurityMedia == null)
					return FinAuthenticateResult.NoSecurityMedia;
				if (aSecurityMedia.State == FinSecurityMediaState.None
					|| aSecurityMedia.State == FinSecurityMediaState.Error)
					nResult = aSecurityMedia.Select (m_sSecurityMediaID);
			}

			return nResult;
		}

		/// <summary>
		/// Select a specific security medium, and passphrase later if needed.
		/// </summary>
		/// <param name="sSecurityMediaID">The serial number or index of the security media.</param>
		/// <returns>The result of the operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sSecurityMediaID"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException"><paramref name="sSecurityMediaID"/> is zero length.</exception>
		/// <exception cref="InvalidOperationException">No security media has been specified
		/// with the constructor or <see cref="SetSecurityMedia"/>.</exception>
		public FinAuthenticateResult SelectSecurityMedia (String sSecurityMediaID)
		{
			if (sSecurityMediaID == null)
				throw new ArgumentNullException ();
			if (sSecurityMediaID == "")
				throw new ArgumentException ();
			if (m_nSecurityMediaType == FinSecurityMediaType.None)
				throw new InvalidOperationException ();
			FinAuthenticateResult nResult = FinAuthenticateResult.Success;
			IFinSecurityMedia aSecurityMedia = this.SecurityMedia;
			if (aSecurityMedia == null)
				return FinAuthenticateResult.NoSecurityMedia;

			// Select security media if not already selected
			if (aSecurityMedia.State == FinSecurityMediaState.None
				|| aSecurityMedia.State == FinSecurityMediaState.Error)
			{
				nResult = aSecurityMedia.Select (sSecurityMediaID);
			}
			return nResult;
		}

		/// <summary>
		/// Authenticates a user with a specific security media.
		/// </summary>
		/// <param name="sPassphrase">Secret passphrase for authentication.</param>
		/// <returns>The result of the operation.</returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="sPassphrase"/> is <c>null</c>.
		/// </exception>
		/// <remarks>
		/// <para>The <paramref name="sPassphrase"/> parameter must be &quot;&quot; (empty string)
		/// if <see cref="SecurityMedia"/> is <see cref="FinSecurityMediaVoid"/>.</para>
		/// </remarks>
		public FinAuthenticateResult Authenticate (String sPassphrase)
		{
			if (sPassphrase == null)
				throw new ArgumentNullException ();
			if (m_nSecurityMediaType == FinSecurityMediaType.None)
				return FinAuthenticateResult.Success;

			FinAuthenticateResult nResult = FinAuthenticateResult.Success;
			IFinSecurityMedia aSecurityMedia = this.SecurityMedia;
			if (aSecurityMedia == null)
				return FinAuthenticateResult.NoSecurityMedia;

			// Select security media if not already selected
			if (aSecurityMedia.State == FinSecurityMediaState.None
				|| aSecurityMedia.State == FinSecurityMediaState.Error)
			{
				nResult = aSecurityMedia.Select (m_sSecurityMediaID);
				if (nResult != FinAuthenticateResult.Success)
					return nResult;
			}

			// Authenticate if not already authenticated
			if (aSecurityMedia.State == FinSecurityMediaState.Selected)
			{
				String sUserName = _GetElement ("UserName");
				nResult = aSecurityMedia.Authenticate (sUserName, sPassphrase);
				if (nResult != FinAuthenticateResult.Success)
					return nResult;
			}

			// If this is an RSA user and we don't know the public user key fingerprint yet, try to get it now.
			// This is needed for the INIT message.
			if (this.IsRSA && m_vbPublicUserKeyFingerprint == null)
			{
				FinSecureKey aKey = aSecurityMedia.ObtainKey (this, FinSecureKeyType.UserAuthenticationKey, 999, 999); // any version
				if (aKey != null)
					this.UpdatePublicUserKey (aKey);
			}

			return nResult;
		}

		/// <summary>
		/// Gets a value whether this user has indicated that he wants to enter his PIN outside the app.
		/// </summary>
		public bool CanAuthenticateSecure ()
		{
			if (!this.EnableSecurePinEntry)
				return false; // this user has disabled secure PIN entry

			if (m_nSecurityMediaType != FinSecurityMediaType.SmartCard)
				return false; // secure PIN entry requires chip card

			IFinSecurityMedia aSecurityMedia = this.SecurityMedia;
			if (aSecurityMedia == null)
				return false; // need to instantiate smart card class

			return aSecurityMedia.CanAuthenticateSecure ();
		}

		/// <summary>
		/// Authenticates a user with a specific security media, using a secure PIN entry method.
		/// </summary>
		/// <returns>The result of the operation, or <see cref="FinAuthenticateResult.AuthenticateSecureNotSupported"/>
		/// if secure PIN entry is not possible in this configuration.</returns>
		public FinAuthenticateResult AuthenticateSecure ()
		{
			FinAuthenticateResult nResult = FinAuthenticateResult.Success;

			// If user disabled secure PIN entry, fail immediately
			if (!this.EnableSecurePinEntry)
				return FinAuthenticateResult.AuthenticateSecureNotSupported;
			// If no security media, simply succeed
			if (m_nSecurityMediaType == FinSecurityMediaType.None)
				return FinAuthenticateResult.Success;

			// For all media types other than chip card, secure PIN entry is not possible at all
			if (m_nSecurityMediaType != FinSecurityMediaType.SmartCard)
				return FinAuthenticateResult.AuthenticateSecureNotSupported;

			// Get proper instance of security media
			IFinSecurityMedia aSecurityMedia = this.SecurityMedia;

			// Select security media if not already selected
			if (aSecurityMedia.State == FinSecurityMediaState.None
				|| aSecurityMedia.State == FinSecurityMediaState.Error)
			{
				nResult = aSecurityMedia.Select (m_sSecurityMediaID);
				if (nResult != FinAuthenticateResult.Success)
					return nResult;
			}

			// Authenticate if not already authenticated
			if (aSecurityMedia.State == FinSecurityMediaState.Selected)
				nResult = aSecurityMedia.AuthenticateSecure ();

			// If this is an RSA user and we don't know the public user key fingerprint yet, try to get it now.
			// This is needed for the INIT message.
			if (nResult == FinAuthenticateResult.Success
				&& this.IsRSA && m_vbPublicUserKeyFingerprint == null)
			{
				FinSecureKey aKey = aSecurityMedia.ObtainKey (this, FinSecureKeyType.UserAuthenticationKey, 999, 999); // any version
				if (aKey != null)
					this.UpdatePublicUserKey (aKey);
			}

			return nResult;
		}

		/// <summary>
		/// Writes key information into a file for key export.
		/// </summary>
		/// <param name="sFilename">File name to write to.</param>
		/// <param name="sPassword">Password for file.</param>
		/// <returns>The result of the operation.</returns>
		public FinAuthenticateResult ExportKeys (String sFilename, String sPassword)
		{
			if (sFilename == null || sPassword == null)
				throw new ArgumentNullException ();
			if (sFilename == "")
				throw new ArgumentException ();
			if (m_nSecurityMediaType != FinSecurityMediaType.Void
				&& m_nSecurityMediaType != FinSecurityMediaType.KeyFile)
				throw new InvalidOperationException ();
			if (!this.IsRSA)
				throw new InvalidOperationException ();

			IFinSecurityMedia aSecurityMedia = null;
			FinSecurityMediaRDH2 aNewMedia = null;

			try
			{
				aSecurityMedia = this.SecurityMedia;
				if (aSecurityMedia == null)
					return FinAuthenticateResult.NoSecurityMedia;

				// The export password also serves as the passphrase for the current media, so it
				// must unlock both.
				FinAuthenticateResult nResult = this.Authenticate (sPassword);
				if (nResult != FinAuthenticateResult.Success)
					return nResult;

				aNewMedia = new FinSecurityMediaRDH2 (this.SecurityProfile);
				aNewMedia.Create (sFilename, null, sPassword);
				aNewMedia.StoreContact (FinContactFlags.None, this);

				// Export user cipher key
				FinSecureKey aKey = aSecurityMedia.ObtainKey (this, FinSecureKeyType.UserCipheringKey, 999, 999); // any version
				if (aKey != null)
					aNewMedia.StoreKey (this, aKey);

				// Export user authentication key
				aKey = aSecurityMedia.ObtainKey (this, FinSecureKeyType.UserAuthenticationKey, 999, 999); // any version
				if (aKey != null)
					aNewMedia.StoreKey (this, aKey);

				// Export bank cipher key
				aKey = aSecurityMedia.ObtainKey (this, FinSecureKeyType.BankCipheringKey, 999, 999); // any version
				if (aKey != null)
					aNewMedia.StoreKey (this, aKey);

				// Export bank authentication key
				aKey = aSecurityMedia.ObtainKey (this, FinSecureKeyType.BankAuthenticationKey, 999, 999); // any version
				if (aKey != null)
					aNewMedia.StoreKey (this, aKey);
			}
			finally
			{
				if (aNewMedia != null)
					aNewMedia.Release ();
				// The finally block always releases the session, including on success, so the user
				// has to authenticate again afterwards.
				this.Release ();
			}

			return FinAuthenticateResult.Success;
		}

		/// <summary>
		/// Releases any cached session resources for the user.
		/// </summary>
		public void Release ()
		{
			if (m_aSecurityMedia != null)
				m_aSecurityMedia.Release ();
		}

		/// <summary>
		/// Gets or sets the code of the contact's security procedure (e.g. RDH, RAH).
		/// </summary>
		/// <value>The security procedure code to use with this contact, defaults to &quot;PIN&quot;.</value>
		/// <exception cref="ArgumentNullException"><paramref name="value"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException"><paramref name="value"/> is not three characters.</exception>
		/// <remarks>
		/// <para>This is the value of the <c>SecurityProcCode</c> element.</para>
		/// <para>You should set the value to the correct FinTS security procedure code for the expected
		/// security media, e.g. &quot;RDH&quot;, &quot;RAH&quot; or &quot;DDV&quot;.</para>
		/// </remarks>
		public String SecurityProcCode
		{
			get
			{
				return (m_sSecurityProcCode != null) ? m_sSecurityProcCode : "PIN";
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException ();
				if (value.Length != 3)
					throw new ArgumentException ();
				if (value != m_sSecurityProcCode)
				{
					m_sSecurityProcCode = value;
					m_nDynSecurityFunction = 0;
					Update ();
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether a security procedure code has been explicitly set.
		/// </summary>
		public bool HaveSecurityProcCode
		{
			get
			{
				return m_sSecurityProcCode != null;
			}
		}

		/// <summary>
		/// Gets a version number for the contact's security procedure.
		/// </summary>
		/// <value>Indicates the version of the security procedure.</value>
		/// <exception cref="ArgumentOutOfRangeException">Value is negative or greater than 999.</exception>
		/// <remarks>
		/// <para>This is the value from/to the <c>SecurityProcVersion</c> element.</para>
		/// </remarks>
		public int SecurityProcVersion
		{
			get
			{
				// When the code is RDH, RAH or DDV, the version is derived without looking at
				// SecurityFunction. This keeps the two getters from calling each other in a loop
				// for those codes.
				if (m_nSecurityProcVersion != 0)
					return m_nSecurityProcVersion; // return explicitly set value
				// Provide a value that is implied by the security procedure used (HBCI 2.2 7.2.1.1)
				int nVersion = 0; // invalid value to be corrected below
				String sProcCode = m_sSecurityProcCode;
				if (sProcCode == "RDH" || sProcCode == "RAH" || sProcCode == "DDV")
				{
					nVersion = 1;
				}
				else
				{
					int nFunction = this.SecurityFunction;
					// Example: for security function 921 (a TAN procedure), the derived version is
					// 2. For 999, or any value outside 900 to 997, it is 1.
					if (nFunction >= 900 && nFunction <= 997)
						nVersion = 2; // TAN procedure
					else
						nVersion = 1; // other security procedure
				}
				return nVersion;
			}
			set
			{
				if (value < 0 || value > 999)
					throw new ArgumentOutOfRangeException ();
				if (value != m_nSecurityProcVersion)
				{
					m_nSecurityProcVersion = value;
					m_nDynSecurityFunction = 0;
					Update ();
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether a security procedure version has been explicitly set.
		/// </summary>
		public bool HaveSecurityProcVersion
		{
			get
			{
				return m_nSecurityProcVersion != 0;
			}
		}

		/// <summary>
		/// Gets the security profile object for this contact.
		/// </summary>
		/// <value>The security profile from the SecurityProcCode and SecurityProcVersion properties.</value>
		public FinSecurityProfile SecurityProfile
		{
			get
			{
				return new FinSecurityProfile (this.SecurityProcCode, this.SecurityProcVersion);
			}
		}

		/// <summary>
		/// Gets a value indicating whether this profile uses RDH security.
		/// </summary>
		/// <remarks>
		/// Returns true if <c>SecurityProcCode</c> is &quot;RDH&quot;.
		/// </remarks>
		public bool IsRDH
		{
			get
			{
				return m_sSecurityProcCode == "RDH";
			}
		}

		/// <summary>
		/// Gets a value indicating whether this profile uses RAH security.
		/// </summary>
		/// <remarks>
		/// Returns true if <c>SecurityProcCode</c> is &quot;RAH&quot;.
		/// </remarks>
		public bool IsRAH
		{
			get
			{
				return m_sSecurityProcCode == "RAH";
			}
		}

		/// <summary>
		/// Gets a value indicating whether this profile uses RSA security.
		/// </summary>
		/// <remarks>
		/// Returns true if <c>SecurityProcCode</c> is &quot;RDH&quot; or &quot;RAH&quot;.
		/// </remarks>
		public bool IsRSA
		{
			get
			{
				return m_sSecurityProcCode == "RDH"
					|| m_sSecurityProcCode == "RAH";
			}
		}

		/// <summary>
		/// Gets a value indicating whether this profile uses DDV security.
		/// </summary>
		/// <remarks>
		/// Returns true if <c>SecurityProcCode</c> is &quot;DDV&quot;.
		/// </remarks>
		public bool IsDDV
		{
			get
			{
				return m_sSecurityProcCode == "DDV";
			}
		}

		/// <summary>
		/// Gets a value indicating whether this security profile uses PIN/TAN security.
		/// </summary>
		/// <remarks>
		/// <para>Returns true if <c>SecurityProcCode</c> is &quot;PIN&quot; or <c>SecurityProcCode</c>
		/// is null and the <see cref="SecurityMediaType"/> is <see cref="FinSecurityMediaType.None"/>.</para>
		/// </remarks>
		public bool IsPinTan
		{
			get
			{
				if (m_sSecurityProcCode != null)
					return m_sSecurityProcCode == "PIN";
				else
					return m_nSecurityMediaType == FinSecurityMediaType.None;
			}
		}

		/// <summary>
		/// Gets or sets the numeric identifier for the contact's TAN procedure.
		/// </summary>
		/// <value>The &quot;Sicherheitsfunktion, kodiert&quot; value.</value>
		/// <exception cref="ArgumentOutOfRangeException">Value is negative or greater than 999.</exception>
		/// <remarks>
		/// <para>If no value has been set explicitly, the value is derived from the security procedure:
		/// 1 for RDH or RAH, 2 for DDV, and otherwise the security function of the selected
		/// <see cref="TanProcedure"/>, or 999.</para>
		/// </remarks>
		public int SecurityFunction
		{
			get
			{
				if (m_nSecurityFunction != 0)
					return m_nSecurityFunction; // return explicitly set value
				// The derived value is cached in m_nDynSecurityFunction until a setter, a BPD
				// change or a reset puts it back to 0. Any code that changes what the derivation
				// depends on must clear this cache.
				if (m_nDynSecurityFunction == 0)
				{
					// Provide a value that is implied by the security procedure used (HBCI 2.2 7.2.1.1 table)
					if (this.IsRSA)
					{
						m_nDynSecurityFunction = 1; // 1 Sicherheitsfunktion, kodiert
					}
					else if (this.IsDDV)
					{
						m_nDynSecurityFunction = 2; // 2 Sicherheitsfunktion, kodiert
					}
					else
					{
						// If no TAN procedure is set, or none of the allowed procedures matches
						// its technical identification, the value stays at 999.
						m_nDynSecurityFunction = 999; // 999

						// Dynamically select PIN/TAN procedure
						if (!String.IsNullOrEmpty (m_sTanProcedure))
						{
							FinTanProcInfo[] vaTanProcs = FinTanProcInfo.GetAllowedTanProcs (this);
							for (int i = 0; i < vaTanProcs.Length; i++)
							{
								// The technical identification is compared without regard to case.
								if (String.Compare (vaTanProcs[i].TechnicalIdentification, m_sTanProcedure, StringComparison.OrdinalIgnoreCase) == 0)
								{
									m_nDynSecurityFunction = vaTanProcs[i].SecurityFunction;
									break;
								}
							}
						}
					}
				}
				return m_nDynSecurityFunction;
			}
			set
			{
				if (value < 0 || value > 999)
					throw new ArgumentOutOfRangeException ();

				if (value != m_nSecurityFunction)
				{
					// An explicit security function and a TAN procedure exclude each other, so
					// setting the function clears the stored TAN procedure.
					m_sTanProcedure = null;
					m_nSecurityFunction = value;
					m_nDynSecurityFunction = 0;
					Update ();
				}
			}
		}

		/// <summary>
		/// Gets or sets the TAN procedure the user will use.
		/// </summary>
		/// <value>The technical identifier string of the selected <c>TanProcedure</c>.</value>
		/// <remarks>
		/// The value will be dynamically filled from the <see cref="SecurityFunction"/> value if this
		/// has not be set. In turn, the <see cref="SecurityFunction"/> will be dynamically set if
		/// this has not been initialized.
		/// </remarks>
		public String TanProcedure
		{
			get
			{
				// Only values from 900 to 997 refer to TAN procedures. The name is looked up from
				// the BPD through the TAN builder and is never stored back in the field.
				if (m_sTanProcedure == null && m_nSecurityFunction >= 900 && m_nSecurityFunction <= 997)
				{ // security function refers to a TAN procedure
					FinTanBuilder aTanBuilder = this.TanBuilder;
					if (aTanBuilder != null && aTanBuilder.IsSupported)
					{
						FinTanProcessParameters aTanPP = aTanBuilder.FindTanProcessParameters (m_nSecurityFunction);
						if (aTanPP != null)
							return aTanPP.TechnicalIdentification;
					}
				}
				return m_sTanProcedure;
			}
			set
			{
				if (value != m_sTanProcedure)
				{
					m_sTanProcedure = value;
					m_nSecurityFunction = 0; // mutually exclusive with TAN procedure
					m_nDynSecurityFunction = 0; // will set this as soon as value is requested
					Update ();
				}
			}
		}

		/// <summary>
		/// Gets or sets the name of the TAN media that TAN signatures are sent from.
		/// </summary>
		/// <value>The device name, to be entered by the user once.</value>
		/// <remarks>
		/// <para>Stored as the <c>TanMediaName</c> element.</para>
		/// <para>The default value for new contacts is null.</para>
		/// </remarks>
		public String TanMediaName
		{
			get
			{
				return _GetElement ("TanMediaName");
			}
			set
			{
				_SetElement ("TanMediaName", value);
				Update ();
			}
		}

		/// <summary>
		/// Gets the TAN media of the user as the bank listed them last (HKTAB), or null.
		/// </summary>
		public FinTanMedia[] TanMedias
		{
			get;
			internal set;
		}

		/// <summary>
		/// Gets the minimum length of PIN or passphrase that can be specified for this contact.
		/// </summary>
		/// <value>The minumum number of characters for a passphrase on the current security media.</value>
		public int PassphraseMinLength
		{
			get
			{
				if (this.IsPinTan)
				{
					// For this bank code, the length limits are fixed and the BPD is ignored.
					if (m_sBankCode == "70020270")
						return 1;

					if (m_aBPD != null)
						return m_aBPD.MinLenPin;

					return 1;
				}
				else
				{
					// With no media instantiated, the minimum is 0 and the maximum is 256.
					if (m_aSecurityMedia != null)
						return m_aSecurityMedia.PassphraseMinLength;
					else
						return 0;
				}
			}
		}

		/// <summary>
		/// Gets the maximum length of PIN or passphrase that can be specified for this contact.
		/// </summary>
		/// <value>The maximum number of characters for a passphrase on the current security media.</value>
		public int PassphraseMaxLength
		{
			get
			{
				if (this.IsPinTan)
				{
					bool fIsTestDriveSigned = false;
					bool fIsCommerzbankTestBed = false;
					bool fIsIngDibaTestBed = false;
					String sCommAddress = this.CommAddress;
					if (sCommAddress != null)
					{
						// These test systems are recognised from the address and get fixed maximum
						// lengths that take precedence over the BPD.
						fIsTestDriveSigned = sCommAddress.Contains (".s-fints-pt-") && m_sBankCode != "12030000";
						fIsCommerzbankTestBed = (sCommAddress == "https://fints.bankingonline.de/fints/FinTs30PinTanHttpGate");
						fIsIngDibaTestBed = (sCommAddress.StartsWith ("https://fints.ing-diba.de/fints"));
					}

					if (m_sBankCode == "70020270")
						return 99;

					if (fIsTestDriveSigned)
						return 5;
					if (fIsCommerzbankTestBed)
						return 6;
					if (fIsIngDibaTestBed)
						return 10;

					if (m_aBPD != null)
						return m_aBPD.MaxLenPin;

					return 99;
				}
				else
				{
					if (m_aSecurityMedia != null)
						return m_aSecurityMedia.PassphraseMaxLength;
					else
						return 256;
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the passphrase contains numeric digits only.
		/// </summary>
		/// <value>True if the passphrase can contain digits only.</value>
		public bool PassphraseNumeric
		{
			get
			{
				return m_aSecurityMedia != null
					&& (m_aSecurityMedia.PassphraseFlags & FinSecurityMediaPassphraseFlags.Numeric) != 0;
			}
		}

		/// <summary>
		/// Gets a digit sequence that uniquely identifies the key pair for this contact.
		/// </summary>
		/// <value>The user's public authentication key number.</value>
		public int PublicUserKeyNumber
		{
			get
			{
				return m_nPublicUserKeyNumber;
			}
		}

		/// <summary>
		/// Gets a version identifier for the contact's public authentication key.
		/// </summary>
		/// <value>The user's public authentication key version.</value>
		public int PublicUserKeyVersion
		{
			get
			{
				return m_nPublicUserKeyVersion;
			}
		}

		/// <summary>
		/// Gets the exponent part of the RSA user public key.
		/// </summary>
		/// <value>Byte array containing the exponent.</value>
		public byte[] PublicUserKeyExponent
		{
			get
			{
				return m_vbPublicUserKeyExponent;
			}
		}

		/// <summary>
		/// Gets the modulus part of the RSA user public key.
		/// </summary>
		/// <value>Byte array containing the modulus.</value>
		public byte[] PublicUserKeyModulus
		{
			get
			{
				return m_vbPublicUserKeyModulus;
			}
		}

		/// <summary>
		/// Gets the public user key fingerprint.
		/// </summary>
		/// <value>The fingerprint of the user's RDH/RAH public keys.</value>
		public byte[] PublicUserKeyFingerprint
		{
			get
			{
				return m_vbPublicUserKeyFingerprint;
			}
		}

		/// <summary>
		/// Update user key fingerprint after key change.
		/// </summary>
		/// <param name="aKey">FinSecureKey instance representing the key.</param>
		internal void UpdatePublicUserKey (FinSecureKey aKey)
		{
			m_nPublicUserKeyNumber = aKey.KeyNumber;
			m_nPublicUserKeyVersion = aKey.KeyVersion;
			m_vbPublicUserKeyExponent = aKey.GetPublicExponent ();
			m_vbPublicUserKeyModulus = aKey.GetPublicModulus ();
			m_vbPublicUserKeyFingerprint = aKey.ComputeFingerprint (this.FingerprintHashAlgorithm);
			Update ();
		}

		/// <summary>
		/// Gets or sets algorithm for computing bank key fingerprint.
		/// </summary>
		/// <value>The hash algorithm used for bank key fingerprint.</value>
		/// <remarks>
		/// <para>Defaults to the fingerprint hash algorithm of the <see cref="SecurityProfile"/>.</para>
		/// </remarks>
		public FinHash FingerprintHashAlgorithm
		{
			get
			{
				FinHash nHashAlgorithm = this.SecurityProfile.FingerprintHashAlgorithm;

				String sHashAlgorithm = _GetElement ("BankKeyHashAlg");
				if (sHashAlgorithm != null)
					nHashAlgorithm = (FinHash) FinUtil.TryParseInt32 (sHashAlgorithm, (int) nHashAlgorithm);

				return nHashAlgorithm;
			}
			set
			{
				_SetElement ("BankKeyHashAlg", ((int) value).ToString ());
				Update ();
			}
		}

		/// <summary>
		/// Gets or sets the bank public key fingerprint.
		/// </summary>
		/// <value>The fingerprint of the bank's RDH/RAH public keys.</value>
		public byte[] BankKeyFingerprint
		{
			get
			{
				return _GetBinaryElement ("BankKeyHash");
			}
			set
			{
				_SetBinaryElement ("BankKeyHash", value);
				Update ();
			}
		}

		/// <summary>
		/// Gets the user's cached copy of a bank key (key found or null).
		/// </summary>
		/// <param name="nKeyType">The type of bank key to retrieve.</param>
		/// <returns>The bank key.</returns>
		/// <exception cref="ArgumentException"><paramref name="nKeyType"/> is an invalid key type.</exception>
		/// <remarks>
		/// <para>Bank keys are obtained during the Init handshake of an HBCI dialog. They are
		/// cached here for later use.</para>
		/// </remarks>
		public FinSecureKey GetBankKey (FinSecureKeyType nKeyType)
		{
			switch (nKeyType)
			{
				case FinSecureKeyType.BankCipheringKey:
					_GetBankKey (ref m_aBankCipheringKey, nKeyType);
					return m_aBankCipheringKey;
				case FinSecureKeyType.BankAuthenticationKey:
					_GetBankKey (ref m_aBankAuthenticationKey, nKeyType);
					return m_aBankAuthenticationKey;
			}
			throw new ArgumentException ();
		}

		internal FinSecureKey BankCipheringKey
		{
			get
			{
				return m_aBankCipheringKey;
			}
		}

		internal FinSecureKey BankAuthenticationKey
		{
			get
			{
				return m_aBankAuthenticationKey;
			}
		}

		private void _GetBankKey (ref FinSecureKey aBankKey, FinSecureKeyType nKeyType)
		{
			// A missing cached key is loaded from the media only after the media has been
			// authenticated. Otherwise null is returned and nothing is read from the media.
			if (aBankKey == null && m_aSecurityMedia != null && m_aSecurityMedia.State == FinSecurityMediaState.Authenticated)
			{
				aBankKey = m_aSecurityMedia.ObtainKey (this, nKeyType, 999, 999); // version irrelevant
				if (aBankKey != null)
					Update ();
			}
		}

		/// <summary>
		/// Saves specified bank key in user settings and, if possible, on the security media.
		/// </summary>
		/// <param name="aBankKey">FinSecureKey instance of bank key to save.</param>
		/// <remarks>
		/// <para>Bank keys are obtained during the Init handshake of an HBCI dialog. They are
		/// cached here for later use.</para>
		/// </remarks>
		public void PutBankKey (FinSecureKey aBankKey)
		{
			if (aBankKey == null)
				throw new ArgumentNullException ();

			// Save bank key in memory
			switch (aBankKey.KeyType)
			{
				case FinSecureKeyType.BankCipheringKey:
					m_aBankCipheringKey = aBankKey;
					break;
				case FinSecureKeyType.BankAuthenticationKey:
					m_aBankAuthenticationKey = aBankKey;
					break;
				default:
					throw new ArgumentException ();
			}
			Update ();

			// Save bank key on security media (optional)
			if (m_aSecurityMedia != null && m_aSecurityMedia.State == FinSecurityMediaState.Authenticated
				&& (m_aSecurityMedia.Capabilities & FinSecurityMediaCaps.CanStoreBankKeys) != 0)
			{
				try
				{
					m_aSecurityMedia.StoreKey (this, aBankKey);
				}
				catch (NotSupportedException) // card does not like creating new objects
				{
				}
			}
		}

		/// <summary>
		/// Activate bank signature keys that are in during-activation state.
		/// </summary>
		/// <remarks>
		/// <para>Sets all cached bank keys, and those stored on the security media if possible,
		/// to <see cref="FinSecureKeyState.Active"/>.</para>
		/// </remarks>
		public void ActivateBankKeys ()
		{
			bool fDirty = false;

			// Optional -- may not roll keys on cached bank keys
			if (m_aBankCipheringKey != null && (m_aBankCipheringKey.KeyState != FinSecureKeyState.Active))
				fDirty = true;
			if (m_aBankAuthenticationKey != null && (m_aBankAuthenticationKey.KeyState != FinSecureKeyState.Active))
				fDirty = true;

			// Optional -- may not roll keys on key file
			if (m_aSecurityMedia != null && m_aSecurityMedia.State == FinSecurityMediaState.Authenticated
				&& (m_aSecurityMedia.Capabilities & FinSecurityMediaCaps.CanStoreBankKeys) != 0)
			{
				try
				{
					if (m_aBankCipheringKey != null)
						m_aSecurityMedia.ElevateKey (this, m_aBankCipheringKey, FinSecureKeyState.Active);
					if (m_aBankAuthenticationKey != null)
						m_aSecurityMedia.ElevateKey (this, m_aBankAuthenticationKey, FinSecureKeyState.Active);
				}
				catch { }
			}

			// Change cached keys AFTER changing persistent keys in key file above
			if (fDirty)
			{
				if (m_aBankCipheringKey != null)
					m_aBankCipheringKey.KeyState = FinSecureKeyState.Active;
				if (m_aBankAuthenticationKey != null)
					m_aBankAuthenticationKey.KeyState = FinSecureKeyState.Active;
				Update ();
			}
		}

		/// <summary>
		/// Delete cached and persistent bank keys.
		/// </summary>
		public void DeleteBankKeys ()
		{
			// Optional -- may not delete keys on key file
			if (m_aSecurityMedia != null && m_aSecurityMedia.State == FinSecurityMediaState.Authenticated
				&& (m_aSecurityMedia.Capabilities & FinSecurityMediaCaps.CanStoreBankKeys) != 0)
			{
				try
				{
					FinSecureKey aKey = m_aSecurityMedia.ObtainKey (this, FinSecureKeyType.BankCipheringKey, 999, 999); // any version
					if (aKey != null)
						m_aSecurityMedia.EraseKey (this, aKey);
					aKey = m_aSecurityMedia.ObtainKey (this, FinSecureKeyType.BankAuthenticationKey, 999, 999); // any version
					if (aKey != null)
						m_aSecurityMedia.EraseKey (this, aKey);
				}
				catch { }
			}

			bool fDirty = false;
			if (m_aBankCipheringKey != null)
			{
				m_aBankCipheringKey = null;
				fDirty = true;
			}
			if (m_aBankAuthenticationKey != null)
			{
				m_aBankAuthenticationKey = null;
				fDirty = true;
			}
			if (fDirty)
			{
				Update ();
			}
		}

		/// <summary>
		/// Gets or sets the PIN that is used in this dialog.
		/// </summary>
		/// <value>The dialog PIN to use.</value>
		/// <remarks>
		/// <para>The PIN value is not written by <see cref="WriteXml"/>.</para>
		/// </remarks>
		public String PIN
		{
			internal get
			{
				return m_sPIN;
			}
			// The PIN is kept in memory only, and neither WriteXml nor the element dictionary
			// stores it.
			set
			{
				m_sPIN = value;
			}
		}

		/// <summary>
		/// Gets or sets a value that controls use of a device-defined customer system ID.
		/// </summary>
		/// <value>0 for separate customer system ID, 1 (default) for one customer system ID for the whole device.</value>
		/// <exception cref="ArgumentOutOfRangeException">Value is not 0 or 1.</exception>
		/// <remarks>
		/// <para>This is the value of the <c>CustSysStat</c> element.</para>
		/// </remarks>
		public int CustSysStat
		{
			get
			{
				return m_nCustSysStat;
			}
			set
			{
				// Values are from the FinTS specification's codelist
				if (value != 0 && value != 1)
					throw new ArgumentOutOfRangeException ();

				if (value != m_nCustSysStat)
				{
					m_nCustSysStat = value;
					Update ();
				}
			}
		}

		/// <summary>
		/// Gets or sets a contact-specific customer system identifier.
		/// </summary>
		/// <value>Identifier for this user in this context.</value>
		/// <exception cref="ArgumentOutOfRangeException">Value is zero lengh or greater than 30 digits.</exception>
		/// <remarks>
		/// <para>This is the value of the <c>CustSysID</c> element.</para>
		/// </remarks>
		public String CustSysID
		{
			get
			{
				return m_sCustSysID;
			}
			set
			{
				if (value != null)
				{
					if (value.Length == 0 || value.Length > 30)
						throw new ArgumentOutOfRangeException ();
				}
				if (value != m_sCustSysID)
				{
					m_sCustSysID = value;
					Update ();
				}
			}
		}

		/// <summary>
		/// Gets a value that indicates whether this instance still needs a customer system ID.
		/// </summary>
		public bool NeedCustSysID
		{
			get
			{
				// With status 0 (a separate ID per contact), no ID is ever needed. With status 1,
				// an ID is needed until a non-empty one is set.
				return m_nCustSysStat != 0 && (String.IsNullOrEmpty (m_sCustSysID));
			}
		}

		/// <summary>
		/// Gets a counter that is increased with every signed message.
		/// </summary>
		/// <value>The next signature ID to be used for this contact.</value>
		public long SignatureID
		{
			get
			{
				return m_nSignatureID;
			}
		}

		/// <summary>
		/// Gets a value that indicates whether this instance is synchronized with the bank.
		/// </summary>
		public bool IsSynchronised
		{
			get
			{
				return !this.NeedCustSysID && m_aBPD != null;
			}
		}

		/// <summary>
		/// Bump up the signature counter for this contact.
		/// </summary>
		internal void CountSignature ()
		{
			// Bump up signature ID, but never below the time-based value
			long nNumber = _NextSignatureID ();
			// The counter always takes the larger of the time-based value and the previous value
			// plus one, so it strictly increases even when the clock runs backwards or several
			// signatures fall within the same second. Example: a stored value of 500000 with a
			// current time value of 400000 gives 500001.
			m_nSignatureID = Math.Max (nNumber, m_nSignatureID + 1);
			// The folder is only notified once a counter loaded from storage exists. A counter
			// derived purely from the clock can be recomputed, so there is no need to persist it
			// on every signature.
			if (m_fLoadedSignatureID)
				Update ();
		}

		/// <summary>
		/// Resets the synchronization state with the bank, clearing the CustSysID and renewing the SignatureID.
		/// </summary>
		public void ResetCustSysID ()
		{
			m_sCustSysID = null;
			m_nSignatureID = _NextSignatureID ();
			m_fLoadedSignatureID = false;
			Update ();
		}

		/// <summary>
		/// Gets or sets the bank parameter data object associated with this contact.
		/// </summary>
		/// <value>FinBankParamData object that contains information about the bank.
		/// This may be null if no bank information has been obtained yet.</value>
		public FinBankParamData BPD
		{
			get
			{
				return m_aBPD;
			}
			set
			{
				// Old and new BPD are compared through their serialized Base64 form, so a
				// different instance with the same content does not trigger an update.
				String sOldBPD = _GetBPDElement (m_aBPD);
				String sNewBPD = _GetBPDElement (value);
				if (sOldBPD != sNewBPD)
				{
					_SetBPD (value);
					Update ();
				}
			}
		}

		/// <summary>
		/// Gets the version of the bank parameter data, or 0 if not cached.
		/// </summary>
		/// <value>The BPD version for the given contact, or 0 if no BPD cached.</value>
		public int BPDVersion
		{
			get
			{
				if (m_aBPD == null || m_aBPD.IsEmpty)
					return 0;
				return m_aBPD.Version;
			}
		}

		/// <summary>
		/// Gets or sets the user parameter data object associated with this contact and user.
		/// </summary>
		/// <value>FinUserParamData object that contains information about the user.
		/// This may be null if no user information has been obtained yet.</value>
		public FinUserParamData UPD
		{
			get
			{
				return m_aUPD;
			}
			set
			{
				// UPD is compared the same way as BPD, by serialized content.
				String sOldUPD = _GetUPDElement (m_aUPD);
				String sNewUPD = _GetUPDElement (value);
				if (sOldUPD != sNewUPD)
				{
					_SetUPD (value);
					Update ();
				}
			}
		}

		/// <summary>
		/// Gets the version of the user parameter data, or 0 if not cached.
		/// </summary>
		/// <value>The UPD version for the given contact and user, or 0 if no UPD cached.</value>
		public int UPDVersion
		{
			get
			{
				if (m_aUPD == null || m_aUPD.IsEmpty)
					return 0;
				return m_aUPD.Version;
			}
		}

		/// <summary>
		/// Gets or sets an array of security functions codes allowed by the last TAN process query from the bank.
		/// </summary>
		/// <value>An array of Sicherheitsfunktion, kodiert strings.</value>
		public String[] AllowedSecurityFunctions
		{
			get
			{
				return m_vsAllowedSecurityFunctions;
			}
			set
			{
				if (value != m_vsAllowedSecurityFunctions)
				{
					// When both arrays have the same length, they are compared element by element,
					// and the folder is notified only if some entry differs. A difference in
					// length, or a change to or from null, always notifies.
					if (value != null && m_vsAllowedSecurityFunctions != null
						&& value.Length == m_vsAllowedSecurityFunctions.Length)
					{
						for (int i = 0; i < value.Length; i++)
						{
							if (value[i] != m_vsAllowedSecurityFunctions[i])
							{
								m_vsAllowedSecurityFunctions = value;
								Update ();
								break;
							}
						}
					}
					else
					{
						m_vsAllowedSecurityFunctions = value;
						Update ();
					}
				}
			}
		}

		/// <summary>
		/// Determines whether the given security function code is allowed according to the last TAN process list.
		/// </summary>
		/// <param name="nSecurityFunction">Numeric security function code to test.</param>
		/// <returns>Whether the specified security function code is permitted (true is the default).</returns>
		public bool IsAllowedSecurityFunction (int nSecurityFunction)
		{
			if (m_vsAllowedSecurityFunctions == null)
				return true; // if no list of allowed functions is known, assume everything is allowed

			for (int i = 0; i < m_vsAllowedSecurityFunctions.Length; i++)
			{
				// Entries that do not parse become -1, so they never match a valid security
				// function.
				int nAllowedSecurityFunction = FinUtil.TryParseInt32 (m_vsAllowedSecurityFunctions[i], -1);
				if (nAllowedSecurityFunction == nSecurityFunction)
					return true; // found allowed security function
			}
			return false;
		}

		/// <summary>
		/// Gets a helper class for building the INFO segment for TAN process negotiation.
		/// </summary>
		/// <value>A FinTanBuilder instance owned by the FinContact instance.</value>
		public FinTanBuilder TanBuilder
		{
			get
			{
				// Builders are created lazily and only once a BPD exists. _SetBPD and
				// _ResetContact drop them so they are rebuilt from the current BPD.
				if (m_aTanBuilder == null && m_aBPD != null)
					m_aTanBuilder = new FinTanBuilder (this);
				return m_aTanBuilder;
			}
		}

		/// <summary>
		/// Gets a helper class for building the INFO segment needed to correctly retrieve SEPA
		/// account information.
		/// </summary>
		/// <value>A FinSepaAcctInfoBuilder instance owned by the FinContact instance.</value>
		public FinSepaAcctInfoBuilder SepaAcctInfoBuilder
		{
			get
			{
				if (m_aSepaAcctInfoBuilder == null && m_aBPD != null)
					m_aSepaAcctInfoBuilder = new FinSepaAcctInfoBuilder (this);
				return m_aSepaAcctInfoBuilder;
			}
		}

		/// <summary>
		/// Gets or sets the IFinContactFolder class this contact belongs to.
		/// </summary>
		/// <value>The IFinContactFolder instance that contains this contact.</value>
		public IFinContactFolder ContactFolder
		{
			get
			{
				return m_aContactFolder;
			}
			set
			{
				m_aContactFolder = value;
			}
		}

		/// <summary>
		/// Changes the HBCI communication service and address used with this contact.
		/// </summary>
		/// <param name="nCommService">The service type used to communicate with the bank.</param>
		/// <param name="sCommAddress">The communication address for the bank.</param>
		/// <param name="sCommAddressSuffix">The service-specific address suffix. Not used.</param>
		public void SetCommService (FinCommService nCommService, String sCommAddress, String sCommAddressSuffix = null)
		{
			// An unchanged service and address return early, so setting them again does not reset
			// the contact and lose its BPD, UPD or customer system ID.
			if (nCommService == this.CommService && sCommAddress == this.CommAddress)
				return;
			_SetElement ("CommService", ((int) nCommService).ToString ());
			_SetElement ("CommAddress", sCommAddress);
			// The suffix and class elements are always cleared, because this contact only supports
			// the built-in services.
			_SetElement ("CommAddressSuffix", null);
			_SetElement ("CommServiceClassName", null);
			_SetElement ("CommServiceAssemblyName", null);
			_ResetContact ();
		}

		/// <summary>
		/// Gets the service type used to communicate with the bank.
		/// </summary>
		/// <value>The <see cref="FinCommService"/> enumeration value of the service to use.</value>
		public FinCommService CommService
		{
			get
			{
				FinCommService nCommService = FinCommService.Https;
				String sCommService = _GetElement ("CommService");
				if (sCommService != null)
					nCommService = (FinCommService) FinUtil.TryParseInt32 (sCommService, (int) FinCommService.Https);
				return nCommService;
			}
		}

		/// <summary>
		/// Gets the communication address used to contact the bank.
		/// </summary>
		/// <value>The service-specific communication address of the bank, e.g. URL.</value>
		public String CommAddress
		{
			get
			{
				return _GetElement ("CommAddress");
			}
		}

		/// <summary>
		/// Gets the service-specific address suffix for this contact.
		/// </summary>
		/// <value>Always <c>null</c>, the contact uses the service default.</value>
		public String CommAddressSuffix
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Create an instance of one of the built-in comm services.
		/// </summary>
		public IFinCommService CreateCommService ()
		{
			switch (this.CommService)
			{
				case FinCommService.TcpIp:
					return new FinCommServiceTcp ();
				case FinCommService.Https:
					return new FinCommServiceHttp ();
				default:
					return null;
			}
		}

		/// <summary>
		/// Changes the HBCI filter function to use.
		/// </summary>
		/// <param name="sFilterFunction">New filter function name, or <c>null</c> for no filter.</param>
		/// <remarks>
		/// <para>&quot;MIM&quot; is the built-in Base64 filter function.</para>
		/// </remarks>
		public void SetFilterFunction (String sFilterFunction)
		{
			if (sFilterFunction != null)
			{
				_SetElement ("FilterFunction", sFilterFunction);
				_SetElement ("FilterFunctionVersion", "1");
			}
			else
			{
				_SetElement ("FilterFunction", null);
				_SetElement ("FilterFunctionVersion", null);
			}
			Update ();
		}

		/// <summary>
		/// Gets the HBCI filter function to use in dialogs.
		/// </summary>
		/// <value>The filter function name, e.g. &quot;MIM&quot;.</value>
		public String FilterFunction
		{
			get
			{
				return _GetElement ("FilterFunction");
			}
		}

		/// <summary>
		/// Gets the version of the filter function used.
		/// </summary>
		/// <value>An integer greater than 0 that identifies the filter function to use, typically 1.</value>
		public int FilterFunctionVersion
		{
			get
			{
				int nVersion = 1; // default version when elements are not found
				String sVersion = _GetElement ("FilterFunctionVersion");
				if (sVersion != null)
					nVersion = FinUtil.TryParseInt32 (sVersion, 1);
				return nVersion;
			}
		}

		/// <summary>
		/// Create an instance of one of the built-in filter functions.
		/// </summary>
		/// <returns>Instance of the filter object.</returns>
		public IFinFilter CreateFilter ()
		{
			String sFilterFunction = this.FilterFunction;
			if (sFilterFunction == "MIM")
				return new FinFilterBase64 ();
			return null; // null is no filter
		}

		/// <summary>
		/// Gets or set generic element value.
		/// </summary>
		/// <param name="sElementName">Name of the element to get or set.</param>
		/// <returns>Element value, or <c>null</c> if not known.</returns>
		/// <remarks>
		/// <para>For standard element names, specific properties are defined on <see cref="FinContact"/>.</para>
		/// <para>For setting element values, just use the same string value that
		/// would be i the XML element node.</para>
		/// </remarks>
		public String this[String sElementName]
		{
			get
			{
				if (sElementName == null)
					throw new ArgumentNullException ();
				switch (sElementName)
				{
					case "ContactGuid":
						return this.ContactGuid.ToString ();
					case "ContactName":
						return this.ContactName;
					case "CountryCode":
						return this.CountryCode;
					case "BankCode":
						return this.BankCode;
					case "UserID":
						return this.UserID;
					case "DefaultCustID":
						return this.DefaultCustID;
					case "FinTSVersion":
						return this.FinTSVersion.ToString ();
					case "SecurityMediaType":
						return ((int) this.SecurityMediaType).ToString ();
					case "SecurityMediaID":
						return this.SecurityMediaID;
					case "SecurityMediaClassName":
						return this.SecurityMediaClassName;
					case "SecurityProcCode":
						return this.SecurityProcCode;
					case "SecurityProcVersion":
						return this.SecurityProcVersion.ToString ();
					case "SecurityFunction":
						return this.SecurityFunction.ToString ();
					case "TanProcedure":
						return this.TanProcedure;
					case "CustSysStat":
						return this.CustSysStat.ToString ();
					case "CustSysID":
						return this.CustSysID;
					case "SignatureID":
						return this.SignatureID.ToString ();
					default:
						return _GetElement (sElementName);
				}
			}
			set
			{
				if (sElementName == null)
					throw new ArgumentNullException ();
				// The GUID is read-only through the indexer.
				if (sElementName == "ContactGuid")
					throw new ArgumentException ();
				// An empty string is treated like null, so properties that reject "" can still be
				// cleared through the indexer.
				String sElementValue = value;
				if (sElementValue == "")
					sElementValue = null;
				try
				{
					switch (sElementName)
					{
						case "ContactName":
							this.ContactName = sElementValue;
							break;
						case "CountryCode":
							this.CountryCode = sElementValue;
							break;
						case "BankCode":
							this.BankCode = sElementValue;
							break;
						case "UserID":
							this.UserID = sElementValue;
							break;
						case "DefaultCustID":
							this.DefaultCustID = sElementValue;
							break;
						case "FinTSVersion":
							this.FinTSVersion = FinUtil.TryParseInt32 (sElementValue, FinContact.DEFAULTFINTSVERSION);
							break;
						case "SecurityMediaID":
							this.SecurityMediaID = sElementValue;
							break;
						case "SecurityProcCode":
							this.SecurityProcCode = sElementValue;
							break;
						case "SecurityProcVersion":
							this.SecurityProcVersion = FinUtil.TryParseInt32 (sElementValue, 1);
							break;
						case "SecurityFunction":
							this.SecurityFunction = FinUtil.TryParseInt32 (sElementValue, 0);
							break;
						case "TanProcedure":
							this.TanProcedure = sElementValue;
							break;
						case "CustSysStat":
							this.CustSysStat = FinUtil.TryParseInt32 (sElementValue, 1);
							break;
						case "CustSysID":
							this.CustSysID = sElementValue;
							break;
						default:
							{
								String sOldValue = _GetElement (sElementName);
								if (sElementValue != sOldValue)
								{
									_SetElement(sElementName, sElementValue);
									Update();
								}
							}
							break;
					}
				}
				catch (FormatException)
				{
					throw new ArgumentOutOfRangeException ();
				}
				catch (OverflowException)
				{
					throw new ArgumentOutOfRangeException ();
				}
			}
		}

		/// <summary>
		/// Gets an integer value from the contact's element list.
		/// </summary>
		/// <param name="sElementName">Name of the element to get.</param>
		/// <param name="nDefaultValue">Value to return if element not found or not an integer.</param>
		/// <returns>Integer element value, or <paramref name="nDefaultValue"/>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sElementName"/> is <c>null</c>.</exception>
		public int GetInteger (String sElementName, int nDefaultValue)
		{
			if (sElementName == null)
				throw new ArgumentNullException ();
			// Reading goes through the indexer, so named properties return their defaults or
			// derived values, such as 300 for FinTSVersion, instead of raw stored elements.
			String sElementValue = this[sElementName];
			return FinUtil.TryParseInt32 (sElementValue, nDefaultValue);
		}

		/// <summary>
		/// Sets an integer value in the contact's element list.
		/// </summary>
		/// <param name="sElementName">Name of the element to set.</param>
		/// <param name="nValue">Integer value of the element to set.</param>
		/// <exception cref="ArgumentNullException"><paramref name="sElementName"/> is <c>null</c>.</exception>
		public void SetInteger (String sElementName, int nValue)
		{
			if (sElementName == null)
				throw new ArgumentNullException ();
			this[sElementName] = nValue.ToString ();
		}

		/// <summary>
		/// Save the properties of the current object to an XmlWriter.
		/// </summary>
		/// <param name="aXmlWriter">XmlWriter instance to write to.</param>
		/// <remarks>
		/// <para>Properties are saved as child elements to the object's Xml element.</para>
		/// </remarks>
		public override void WriteXml (XmlWriter aXmlWriter)
		{
			if (aXmlWriter == null)
				throw new ArgumentNullException ();
			// The GUID is written first because ReadXml expects it as the first child. Without it,
			// a new GUID is generated on load.
			aXmlWriter.WriteElementString ("ContactGuid", m_tContactGuid.ToString ());

			if (m_sContactName != null)
				aXmlWriter.WriteElementString ("ContactName", m_sContactName);

			if (m_sCountryCode != null)
				aXmlWriter.WriteElementString ("CountryCode", m_sCountryCode);
			if (m_sBankCode != null)
				aXmlWriter.WriteElementString ("BankCode", m_sBankCode);
			if (m_sUserID != null)
				aXmlWriter.WriteElementString ("UserID", m_sUserID);
			if (m_sDefaultCustID != null)
				aXmlWriter.WriteElementString ("DefaultCustID", m_sDefaultCustID);
			aXmlWriter.WriteElementString ("FinTSVersion", m_nFinTSVersion.ToString ());

			aXmlWriter.WriteElementString ("CustSysStat", m_nCustSysStat.ToString ());
			// This element is written even when the ID is null, producing an empty element. On
			// load, the empty content is turned back into null.
			aXmlWriter.WriteElementString ("CustSysID", m_sCustSysID);
			aXmlWriter.WriteElementString ("SignatureID", m_nSignatureID.ToString ());

			if (m_nSecurityFunction != 0)
				aXmlWriter.WriteElementString ("SecurityFunction", m_nSecurityFunction.ToString ());
			if (m_sTanProcedure != null) // TAN process the user has selected, only for PIN/TAN
				aXmlWriter.WriteElementString ("TanProcedure", m_sTanProcedure);

			if (m_vsAllowedSecurityFunctions != null)
			{
				for (int i = 0; i < m_vsAllowedSecurityFunctions.Length; i++)
					aXmlWriter.WriteElementString ("AllowedSecurityFunction", m_vsAllowedSecurityFunctions[i]);
			}

			if (m_sSecurityProcCode != null)
				aXmlWriter.WriteElementString ("SecurityProcCode", m_sSecurityProcCode);
			aXmlWriter.WriteElementString ("SecurityProcVersion", m_nSecurityProcVersion.ToString ());

			aXmlWriter.WriteElementString ("SecurityMediaType", ((int) m_nSecurityMediaType).ToString ());
			if (m_sSecurityMediaID != null)
				aXmlWriter.WriteElementString ("SecurityMediaID", m_sSecurityMediaID);
			if (m_sSecurityMediaClassName != null)
				aXmlWriter.WriteElementString ("SecurityMediaClassName", m_sSecurityMediaClassName);

			// Only RSA bank keys are written out, as INKEY segments. Any other kind of cached bank
			// key is lost on save and must be fetched again.
			if (m_aBankAuthenticationKey != null && m_aBankAuthenticationKey.IsRSA)
			{
				FinSegment aSegment = m_aBankAuthenticationKey.GenerateINKEY (FinOperationMode.None);
				aXmlWriter.WriteElementString ("BankAuthenticationKey", _SegmentToBase64 (aSegment));
			}
			if (m_aBankCipheringKey != null && m_aBankCipheringKey.IsRSA)
			{
				FinSegment aSegment = m_aBankCipheringKey.GenerateINKEY (FinOperationMode.None);
				aXmlWriter.WriteElementString ("BankCipheringKey", _SegmentToBase64 (aSegment));
			}

			if (m_vbPublicUserKeyFingerprint != null)
			{
				aXmlWriter.WriteElementString ("PublicUserKeyNumber", m_nPublicUserKeyNumber.ToString());
				aXmlWriter.WriteElementString ("PublicUserKeyVersion", m_nPublicUserKeyVersion.ToString());
				if (m_vbPublicUserKeyExponent != null)
					aXmlWriter.WriteElementString ("PublicUserKeyExponent", Convert.ToBase64String (m_vbPublicUserKeyExponent));
				if (m_vbPublicUserKeyModulus != null)
					aXmlWriter.WriteElementString ("PublicUserKeyModulus", Convert.ToBase64String (m_vbPublicUserKeyModulus));
				aXmlWriter.WriteElementString ("PublicUserKeyFingerprint", Convert.ToBase64String (m_vbPublicUserKeyFingerprint));
			}

			// Generic elements are written after the named fields, and the BPD and UPD come last.
			// Because _GetElement skips empty values, only non-empty entries are stored.
			foreach (KeyValuePair<String, String> pair in m_aElements)
				aXmlWriter.WriteElementString (pair.Key, pair.Value);

			if (m_aBPD != null && !m_aBPD.IsEmpty)
				aXmlWriter.WriteElementString ("BankParamData", _GetBPDElement (m_aBPD));
			if (m_aUPD != null && !m_aUPD.IsEmpty)
				aXmlWriter.WriteElementString ("UserParamData", _GetUPDElement (m_aUPD));
		}

		/// <summary>
		/// Load the properties of the current object from an XmlReader.
		/// </summary>
		/// <param name="aXmlReader">XmlReader instance to read from.</param>
		/// <remarks>
		/// <para>Properties are found from simple child elements of the object's node.</para>
		/// </remarks>
		public override void ReadXml (XmlReader aXmlReader)
		{
			try
			{
				// A file without a leading ContactGuid element gets a new identity, so anything
				// that refers to the old GUID no longer matches.
				if (aXmlReader.IsStartElement ("ContactGuid"))
					m_tContactGuid = new Guid (aXmlReader.ReadElementContentAsString ());
				else
					m_tContactGuid = CryUtil.GenerateGuid ();

				List<String> vsAllowedSecurityFunctions = new List<String> ();
				// Every child element up to the parent's end tag is consumed.
				// ReadElementContentAsString and Read both advance past the current element, so
				// each pass of the loop moves forward.
				while (aXmlReader.NodeType != XmlNodeType.EndElement)
				{
					String sElementName = aXmlReader.Name;
					String sElementValue = null;
					// An empty element carries no value, and it is skipped without calling
					// _LoadElement. As a result, the matching field keeps whatever value it
					// already had.
					if (aXmlReader.IsEmptyElement)
					{ // empty element
						aXmlReader.Read ();
					}
					else
					{
						sElementValue = aXmlReader.ReadElementContentAsString ();
						if (sElementValue == "")
							sElementValue = null;
						if (sElementName == "AllowedSecurityFunction")
							vsAllowedSecurityFunctions.Add (sElementValue);
						else
							_LoadElement (sElementName, sElementValue);
					}
				}

				// Update AllowedSecurityFunctions
				if (vsAllowedSecurityFunctions.Count > 0)
					m_vsAllowedSecurityFunctions = vsAllowedSecurityFunctions.ToArray ();
			}
			catch (ArgumentException ex)
			{
				// ArgumentExceptions raised while parsing are rethrown as XmlException, so callers
				// see a single load-failure type. FormatException is not wrapped this way.
				throw new XmlException (null, ex);
			}
		}

		/// <summary>
		/// Save a specific known element value into a local variable.
		/// </summary>
		/// <param name="sElementName">Name of the element to save.</param>
		/// <param name="sElementValue">XML string value for the element to save.</param>
		private void _LoadElement (String sElementName, String sElementValue)
		{
			switch (sElementName)
			{
				case "ContactName":
					m_sContactName = sElementValue;
					break;
				case "CountryCode":
					m_sCountryCode = sElementValue;
					break;
				case "BankCode":
					m_sBankCode = sElementValue;
					break;
				case "UserID":
					m_sUserID = sElementValue;
					break;
				case "DefaultCustID":
					m_sDefaultCustID = sElementValue;
					break;
				case "FinTSVersion":
					m_nFinTSVersion = FinUtil.TryParseInt32 (sElementValue, FinContact.DEFAULTFINTSVERSION);
					break;
				case "SecurityMediaType":
					m_nSecurityMediaType = (FinSecurityMediaType) FinUtil.TryParseInt32 (sElementValue, (int) FinSecurityMediaType.None);
					break;
				case "SecurityMediaID":
					m_sSecurityMediaID = sElementValue;
					break;
				case "SecurityMediaClassName":
					m_sSecurityMediaClassName = sElementValue;
					break;
				case "SecurityProcCode":
					m_sSecurityProcCode = sElementValue;
					break;
				case "SecurityProcVersion":
					m_nSecurityProcVersion = FinUtil.TryParseInt32 (sElementValue, 1);
					break;
				case "SecurityFunction":
					m_nSecurityFunction = FinUtil.TryParseInt32 (sElementValue, 0);
					break;
				case "TanProcedure":
					m_sTanProcedure = sElementValue;
					break;
				case "CustSysStat":
					m_nCustSysStat = FinUtil.TryParseInt32 (sElementValue, 1);
					break;
				case "CustSysID":
					m_sCustSysID = sElementValue;
					break;
				case "SignatureID":
					{
						// A missing or malformed value throws here instead of falling back to a
						// default. A FormatException escapes the catch in ReadXml, because that
						// catch only handles ArgumentException.
						long nNumber = Int64.Parse (sElementValue);
						// The stored value is adopted only when it is larger than the time-based
						// value set by the field initializer. This stops an old saved counter from
						// moving the signature ID backwards.
						if (nNumber > m_nSignatureID)
						{ // new value wins over value computed in constructor
							m_nSignatureID = nNumber;
							m_fLoadedSignatureID = true;
						}
					}
					break;
				case "BankParamData":
					_SetBPDElement (sElementValue);
					break;
				case "UserParamData":
					_SetUPDElement (sElementValue);
					break;
				case "PublicUserKeyNumber":
					m_nPublicUserKeyNumber = FinUtil.TryParseInt32 (sElementValue, 0);
					break;
				case "PublicUserKeyVersion":
					m_nPublicUserKeyVersion = FinUtil.TryParseInt32 (sElementValue, 0);
					break;
				case "PublicUserKeyExponent":
					m_vbPublicUserKeyExponent = _Base64ToBytes (sElementValue);
					break;
				case "PublicUserKeyModulus":
					m_vbPublicUserKeyModulus = _Base64ToBytes (sElementValue);
					break;
				case "PublicUserKeyFingerprint":
					m_vbPublicUserKeyFingerprint = _Base64ToBytes (sElementValue);
					break;
				case "BankCipheringKey":
					{
						FinSegment aSegment = _Base64ToSegment (sElementValue);
						// Keys saved as HIISA segments carry no activation state of their own, so
						// they are marked Active once parsed. INKEY segments keep the state that
						// was parsed from them.
						if (aSegment.Type == "HIISA")
						{ // stored as HIISA segment instead of INKEY
							m_aBankCipheringKey = FinSecureKey.ParseHIISA (aSegment);
							m_aBankCipheringKey.KeyState = FinSecureKeyState.Active;
						}
						else
						{
							m_aBankCipheringKey = FinSecureKey.ParseINKEY (aSegment);
						}
					}
					break;
				case "BankAuthenticationKey":
					{
						FinSegment aSegment = _Base64ToSegment (sElementValue);
						if (aSegment.Type == "HIISA")
						{ // stored as HIISA segment instead of INKEY
							m_aBankAuthenticationKey = FinSecureKey.ParseHIISA (aSegment);
							m_aBankAuthenticationKey.KeyState = FinSecureKeyState.Active;
						}
						else
						{
							m_aBankAuthenticationKey = FinSecureKey.ParseINKEY (aSegment);
						}
					}
					break;
				default:
					_SetElement (sElementName, sElementValue);
					break;
			}
		}

		/// <summary>
		/// Gets a short description of the instance.
		/// </summary>
		/// <returns>String description of the instance.</returns>
		public override String ToString ()
		{
			if (m_sContactName != null)
				return m_sContactName;
			else
				return m_sBankCode + ":" + m_sUserID;
		}

		/// <summary>
		/// Suspends notifications of the contact folder until you call EndUpdate.
		/// </summary>
		/// <seealso cref="EndUpdate"/>
		public void BeginUpdate ()
		{
			m_nSuspendUpdateCount++;
		}

		/// <summary>
		/// Reenables the Update method.
		/// </summary>
		/// <seealso cref="BeginUpdate"/>
		public void EndUpdate ()
		{
			m_nSuspendUpdateCount--;
			// Notification happens only when the outermost EndUpdate brings the count back to zero
			// and some change was recorded while updates were suspended. Unbalanced calls drive
			// the count negative, and after that notifications are only deferred.
			if (m_aContactFolder != null && m_fUpdate && m_nSuspendUpdateCount == 0)
			{
				m_aContactFolder.Update (this);
				m_fUpdate = false;
			}
		}

		/// <summary>
		/// Notify contact folder that data has changed and may need to be saved.
		/// </summary>
		internal void Update ()
		{
			if (m_aContactFolder != null)
			{
				// While updates are suspended, the change is only recorded. EndUpdate sends the
				// single deferred notification.
				if (m_nSuspendUpdateCount == 0)
				{
					m_aContactFolder.Update (this);
				}
				else
				{
					m_fUpdate = true;
				}
			}
		}

		/// <summary>
		/// Gets the HBCI persistence element with the specified value, empty if not found.
		/// </summary>
		/// <param name="sFieldName">The XML element name for the element to get.</param>
		/// <returns>The string value of the element, or null if not found.</returns>
		private String _GetElement (String sFieldName)
		{
			String sValue = null;
			// A present but empty value is reported as null, the same as a missing element.
			if (m_aElements.TryGetValue(sFieldName, out sValue))
				if (!String.IsNullOrEmpty (sValue))
					return sValue;
			return null;
		}

		/// <summary>
		/// Stores the specified string value in the HBCI persistence element specified.
		/// </summary>
		/// <param name="sFieldName">The XML element name for the element to set.</param>
		/// <param name="sFieldValue">The string value to set for that element.</param>
		private void _SetElement (String sFieldName, String sFieldValue)
		{
			// Setting null or "" removes the element, so absent and empty are never stored as two
			// different states.
			if (!String.IsNullOrEmpty (sFieldValue))
			{
				if (m_aElements.ContainsKey (sFieldName))
					m_aElements[sFieldName] = sFieldValue;
				else
					m_aElements.Add (sFieldName, sFieldValue);
			}
			else
				m_aElements.Remove (sFieldName);
		}

		/// <summary>
		/// Return bank data in serialized form.
		/// </summary>
		/// <param name="aBPD">The BPD to convert to a Base64 string.</param>
		/// <returns>Base64 string of the BPD, or null.</returns>
		private static String _GetBPDElement (FinBankParamData aBPD)
		{
			if (aBPD == null)
				return null;
			MemoryStream aBufferStream = new MemoryStream ();
			aBPD.Write (aBufferStream);
			byte[] avBuffer = aBufferStream.ToArray ();
			String sBankData = Convert.ToBase64String (avBuffer, 0, avBuffer.Length);
			return sBankData;
		}

		/// <summary>
		/// Restore bank parameter data from serialized form.
		/// </summary>
		/// <param name="sBase64Data">Serialized form of BPD.</param>
		private void _SetBPDElement (String sBase64Data)
		{
			Byte[] avBuffer = Convert.FromBase64String (sBase64Data);
			MemoryStream aBufferStream = new MemoryStream (avBuffer);
			_SetBPD (FinBankParamData.Read (aBufferStream));
		}

		/// <summary>
		/// Store all bank parameter information.
		/// </summary>
		/// <param name="aBPD">FinBankParamData that describes the contact.</param>
		private void _SetBPD (FinBankParamData aBPD)
		{
			m_aBPD = aBPD;

			// Need to look up more information these are built from BPD
			m_aTanBuilder = null;
			m_aSepaAcctInfoBuilder = null;

			// The derived security function depends on the TAN procedures taken from the BPD, so
			// the cached value is invalidated here along with the builders.
			m_nDynSecurityFunction = 0;
		}

		/// <summary>
		/// Return user parameter data in serialized form.
		/// </summary>
		/// <param name="aUPD">The UPD to convert to a Base64 string.</param>
		/// <returns>Base64 string of the UPD, or null.</returns>
		private static String _GetUPDElement (FinUserParamData aUPD)
		{
			if (aUPD == null)
				return null;
			MemoryStream aBufferStream = new MemoryStream ();
			aUPD.Write (aBufferStream);
			byte[] avBuffer = aBufferStream.ToArray ();
			String sUserData = Convert.ToBase64String (avBuffer, 0, avBuffer.Length);
			return sUserData;
		}

		/// <summary>
		/// Restore user parameter data from serialized form.
		/// </summary>
		/// <param name="sBase64Data">Serialized form of UPD.</param>
		private void _SetUPDElement (String sBase64Data)
		{
			Byte[] avBuffer = Convert.FromBase64String (sBase64Data);
			MemoryStream aBufferStream = new MemoryStream (avBuffer);
			m_aUPD = FinUserParamData.Read (aBufferStream);
		}

		/// <summary>
		/// Store all user parameter information.
		/// </summary>
		/// <param name="aUPD">FinUserParamData that describes the contact.</param>
		private void _SetUPD (FinUserParamData aUPD)
		{
			m_aUPD = aUPD;
		}

		/// <summary>
		/// Generate serialized bytes from the specified segment.
		/// </summary>
		/// <param name="aSegment">FinSegment containing segment bytes.</param>
		/// <returns>String containing Base 64 of segment bytes.</returns>
		private static String _SegmentToBase64 (FinSegment aSegment)
		{
			FinSegmentBuffer aSegmentBuffer = aSegment.GenerateBytes ();
			return Convert.ToBase64String (aSegmentBuffer.Bytes, aSegmentBuffer.Offset, aSegmentBuffer.Length);
		}

		/// <summary>
		/// Generate segment from its serialized bytes.
		/// </summary>
		/// <param name="sBase64Data">String containing serialized segment bytes.</param>
		/// <returns>FinSegment instance for the segment.</returns>
		private static FinSegment _Base64ToSegment (String sBase64Data)
		{
			Byte[] avBuffer = Convert.FromBase64String (sBase64Data);
			FinSegment aSegment = new FinSegment ();
			aSegment.ParseBytes (avBuffer, 0, avBuffer.Length);
			return aSegment;
		}

		/// <summary>
		/// Convert a base-64-encoded string into binary data.
		/// </summary>
		/// <param name="sBase64">String value that is the encoded byte array, or null.</param>
		/// <returns>Byte array for the decoded string value, or null on error.</returns>
		private static byte[] _Base64ToBytes (String sBase64)
		{
			byte[] vb = null;
			// Decode errors yield null, so a corrupt key or fingerprint in storage reads as "not
			// known" instead of failing the load.
			if (!String.IsNullOrEmpty (sBase64))
			{
				try
				{
					vb = Convert.FromBase64String (sBase64);
				}
				catch
				{ // ignore conversion errors
				}
			}
			return vb;
		}

		/// <summary>
		/// Extract a byte array from an XML element.
		/// </summary>
		/// <param name="sElementName">The name of the element to retrieve.</param>
		/// <returns>Element contents byte array or null if element is not found.</returns>
		private byte[] _GetBinaryElement (String sElementName)
		{
			String sValue = _GetElement (sElementName);
			return _Base64ToBytes (sValue);
		}

		/// <summary>
		/// Serialize a byte array into an XML element.
		/// </summary>
		/// <param name="sElementName">The name of the element to set.</param>
		/// <param name="vb">Byte array containing desired element string content.</param>
		private void _SetBinaryElement (String sElementName, byte[] vb)
		{
			if (vb != null)
				_SetElement (sElementName, Convert.ToBase64String (vb, 0, vb.Length));
			else
				_SetElement (sElementName, null);
		}

		/// <summary>
		/// Create an instance of a known .NET security media type from type name.
		/// </summary>
		/// <param name="sClassName">Class name of the security media instance to create.</param>
		/// <returns>An IFinSecurityMedia instances, or null.</returns>
		private static IFinSecurityMedia _CreateKeyFileSecurityMediaClass (String sClassName)
		{
			IFinSecurityMedia aSecurityMedia = null;
			switch (sClassName)
			{
				case "Galvira.FinTS.FinSecurityMediaALF":
					aSecurityMedia = new FinSecurityMediaALF ();
					break;
				case "Galvira.FinTS.FinSecurityMediaFST":
					aSecurityMedia = new FinSecurityMediaFST ();
					break;
				case "Galvira.FinTS.FinSecurityMediaRDH":
					aSecurityMedia = new FinSecurityMediaRDH ();
					break;
				case "Galvira.FinTS.FinSecurityMediaRDH2":
					aSecurityMedia = new FinSecurityMediaRDH2 ();
					break;
				case "Galvira.FinTS.FinSecurityMediaSIZ":
					aSecurityMedia = new FinSecurityMediaSIZ ();
					break;
			}
			return aSecurityMedia;
		}

		/// <summary>
		/// Create an instance of a known .NET smart card type from type name.
		/// </summary>
		/// <param name="sClassName">Class name of the security media instance to create.</param>
		/// <returns>An IFinSecurityMedia instances, or null.</returns>
		private static IFinSecurityMedia _CreateSmartCardSecurityMediaClass (String sClassName)
		{
			AssemblyName assemblyName = new AssemblyName ("Galvira.FinTS.SmartCard");
			Assembly assembly = Assembly.Load (assemblyName);
			// CreateInstance returns null for an unknown name, and the "as" cast gives null for a
			// type that does not implement the interface.
			object obj = assembly.CreateInstance (sClassName);
			return obj as IFinSecurityMedia;
		}

		/// <summary>
		/// Resets all persistent storage tied to a particular security profile.
		/// </summary>
		private void _ResetContact ()
		{
			// Clearing the customer system ID, the BPD and the UPD forces the next dialog to
			// synchronize again with the bank. The signature counter restarts from the clock.
			m_sCustSysID = null;
			m_nSignatureID = _NextSignatureID ();
			m_fLoadedSignatureID = false;
			m_aBPD = null;
			m_aUPD = null;
			m_nDynSecurityFunction = 0;
			m_vsAllowedSecurityFunctions = null;
			m_aTanBuilder = null;
			m_aSepaAcctInfoBuilder = null;
			Update ();
		}

		/// <summary>
		/// Return a new signature ID value.
		/// </summary>
		/// <returns>New signature ID.</returns>
		private static long _NextSignatureID ()
		{
			// Number of seconds since 2012-01-01
			DateTime aZero = new DateTime (2012, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			// Seconds elapsed since the fixed UTC epoch, so a freshly created or reset contact
			// starts above any counter it could have used earlier, as long as at most one
			// signature was sent per second. For example, exactly one day after the epoch this
			// returns 86400.
			long nNumber = (long) (DateTime.UtcNow - aZero).TotalSeconds;
			return nNumber;
		}

		private Dictionary<String,String> m_aElements = new Dictionary<String,String>(); // dictionary with all FinTS elements
		/// <summary>
		/// The largest possible signature ID value.
		/// </summary>
		public const long MAXSIGNATUREID = 9999999999999999;
	}
}
