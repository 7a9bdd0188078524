using System;
using System.Collections.Generic;

namespace Galvira.FinTS {
	/// <summary>
	/// Holds the security method parameters an institute announces
	/// in the HISHV segment.
	/// </summary>
	public class FinSecurityMethodParam
	{
		/// <summary>
		/// Constructs an instance associated with a HISHV parameter segment.
		/// </summary>
		/// <param name="aHISHV">
		/// The HISHV segment.
		/// </param>
		public FinSecurityMethodParam( FinSegment aHISHV )
		{
			if ( aHISHV == null )
				throw new ArgumentNullException();

			// Exact, case-sensitive comparison of the segment type.
			if ( aHISHV.Type != "HISHV" )
				throw new ArgumentException();

			m_aHISHV = aHISHV;

			// Initial capacity only; up to 9 codes times 9 versions, 81 profiles, can be added.
			List<FinSecurityProfile> li = new List<FinSecurityProfile>(1+9);
			// Elements 3 to 11 each hold one procedure: the code at position 1 and versions at
			// positions 2 to 10. The scan stops at the first element without a code.
			for ( int i = 3; i <= 3+8; i++ )
			{
				string sSecurityProcCode = m_aHISHV.GetStringElement(i,1);
				if ( sSecurityProcCode == null )
					break;

				for ( int j = 2; j <= 10; j++ )
				{
					int nSecurityProcVersion = m_aHISHV.GetIntegerElement(i,j);
					// A 0 ends the version list, so version 0 is never listed. Example: element 3
					// with RDH and versions 1, 2, 10 yields RDH-1, RDH-2 and RDH-10.
					if ( nSecurityProcVersion == 0 )
						break;

					// The FinSecurityProfile constructor throws for a code that is not three
					// characters or a version above 999, so a malformed segment makes this
					// constructor throw.
					li.Add( new FinSecurityProfile( sSecurityProcCode, nSecurityProcVersion ) );
				}
			}
			m_vProfiles = li.ToArray();
		}

		/// <summary>
		/// Returns a copy of the array of supported security profiles.
		/// </summary>
		public FinSecurityProfile[] SecurityProfiles { get { return (FinSecurityProfile[])m_vProfiles.Clone(); } }

		/// <summary>
		/// The underlying HISHV segment.
		/// </summary>
		public FinSegment HISHV { get { return m_aHISHV; } }

		/// <summary>
		/// True if the institute allows mixing of security profiles.
		/// </summary>
		public bool SecurityProfilesMixingAllowed { get { return m_aHISHV.GetBoolElement(2,1); } }

		/// <summary>
		/// Tells if the given security profile version has been announced
		/// as supported.
		/// </summary>
		/// <param name="sSecurityProcCode">
		/// The security procedure code.
		/// </param>
		/// <param name="nSecurityProcVersion">
		/// The security procedure version.
		/// </param>
		/// <returns>True if the version of the profile has been announced as supported.</returns>
		public bool IsSupported( string sSecurityProcCode, int nSecurityProcVersion )
		{
			if ( sSecurityProcCode == null )
				throw new ArgumentNullException();

			if ( sSecurityProcCode.Length != 3 )
				throw new ArgumentException();

			if ( nSecurityProcVersion < 0 || nSecurityProcVersion > 999 )
				throw new ArgumentOutOfRangeException();

			// Linear, exact and case-sensitive match; the argument checks mirror the
			// FinSecurityProfile constructor.
			for ( int i = 0; i < m_vProfiles.Length; i++ )
			{
				FinSecurityProfile aProfile = m_vProfiles[i];
				if ( aProfile.SecurityProcCode == sSecurityProcCode &&
					aProfile.SecurityProcVersion == nSecurityProcVersion )
					return true;
			}
			return false;
		}

		private FinSegment m_aHISHV;
		private FinSecurityProfile[] m_vProfiles;
	}


	/// <summary>
	/// Identifies a security procedure and its version, and maps it to the
	/// algorithms it uses.
	/// </summary>
	public class FinSecurityProfile
	{
		/// <summary>
		/// Constructs a new instance given a security procedure code,
		/// typically "DDV" or "RAH" or "RDH", and its version.
		/// </summary>
		/// <param name="sSecurityProcCode">
		/// The offered security procedure
		/// </param>
		/// <param name="nSecurityProcVersion">
		/// The security procedure version, between 0 and 999.
		/// </param>
		public FinSecurityProfile( string sSecurityProcCode, int nSecurityProcVersion )
		{
			if ( sSecurityProcCode == null )
				throw new ArgumentNullException();

			if ( sSecurityProcCode.Length != 3 )
				throw new ArgumentException();

			if ( nSecurityProcVersion < 0 || nSecurityProcVersion > 999 )
				throw new ArgumentOutOfRangeException();

			m_sSecurityProcCode = sSecurityProcCode;
			m_nSecurityProcVersion = nSecurityProcVersion;
		}


		/// <summary>
		/// The security procedure code.
		/// </summary>
		public string SecurityProcCode { get { return m_sSecurityProcCode; } }

		/// <summary>
		/// The security procedure version.
		/// </summary>
		public int SecurityProcVersion { get { return m_nSecurityProcVersion; } }

		/// <summary>
		/// True if the security procedure is RDH or RAH.
		/// </summary>
		public bool IsRSA { get { return m_sSecurityProcCode == "RDH" || m_sSecurityProcCode == "RAH"; } }

		/// <summary>
		/// Returns the signature type, being either DDV or one of ISO9796_1, ISO9796_2, PKCS1, PSS.
		/// </summary>
		public FinOperationMode SignatureOperationMode
		{
			get
			{
				// Unknown codes and RSA versions outside 1 to 10 fall back to ISO9796_1.
				FinOperationMode nOpMode = FinOperationMode.ISO9796_1;
				if ( m_sSecurityProcCode == "DDV" )
					nOpMode = FinOperationMode.DDV;
				else if ( IsRSA )
				{
					if ( m_nSecurityProcVersion == 1 )
						nOpMode = FinOperationMode.ISO9796_1;
					else if ( m_nSecurityProcVersion == 2 )
						nOpMode = FinOperationMode.ISO9796_2;
					else if ( ( m_nSecurityProcVersion >= 3 && m_nSecurityProcVersion <= 6 ) || m_nSecurityProcVersion == 8 )
						nOpMode = FinOperationMode.PKCS1;
					else if ( m_nSecurityProcVersion == 7 || m_nSecurityProcVersion == 9 || m_nSecurityProcVersion == 10 )
						nOpMode = FinOperationMode.PSS;
				}

				return nOpMode;
			}
		}

		/// <summary>
		/// Returns the operation mode used for digital signatures.
		/// </summary>
		public FinOperationMode DigitalSignatureOperationMode
		{
			get
			{
				FinOperationMode nOpMode = FinOperationMode.ISO9796_1;
				if ( IsRSA )
				{
					// Only versions 3, 4, 6 and 7 differ from SignatureOperationMode; RDH-3 uses
					// PKCS1 there but ISO9796_2 here. Non-RSA codes, DDV included, get ISO9796_1.
					if ( m_nSecurityProcVersion == 3 )
						nOpMode = FinOperationMode.ISO9796_2;
					else if ( m_nSecurityProcVersion == 4 || m_nSecurityProcVersion == 6 )
						nOpMode = FinOperationMode.PKCS1;
					else if ( m_nSecurityProcVersion == 7 )
						nOpMode = FinOperationMode.PSS;
					else
						nOpMode = this.SignatureOperationMode;
				}
				return nOpMode;
			}
		}

		/// <summary>
		/// Returns the operation mode used for data cipher encryption.
		/// </summary>
		public FinOperationMode CipherOperationMode
		{
			get
			{
				FinOperationMode nOpMode = FinOperationMode.ZeroPad;
				if ( m_sSecurityProcCode == "DDV" )
					nOpMode = FinOperationMode.ZeroPad;
				else if ( IsRSA )
				{
					// RSA versions 0 and above 10 keep the ZeroPad default.
					if ( m_nSecurityProcVersion == 1 || m_nSecurityProcVersion == 2 || m_nSecurityProcVersion == 10 )
						nOpMode = FinOperationMode.ZeroPad;
					else if ( m_nSecurityProcVersion >= 3 && m_nSecurityProcVersion <= 9 )
						nOpMode = FinOperationMode.PKCS1;
				}
				return nOpMode;
			}
		}

		/// <summary>
		/// Returns the digest algorithm used for the signature operation mode.
		/// </summary>
		public FinHash SignatureHashAlgorithm
		{
			get
			{
				FinHash nHash = FinHash.RipeMD160;

				if ( m_sSecurityProcCode == "DDV" )
				{
					if ( m_nSecurityProcVersion == 2 )
						nHash = FinHash.Sha256;
					else
						nHash = FinHash.RipeMD160;
				}
				else if ( IsRSA )
				{
					// The checks rely on their order: 0 to 2 give RipeMD160 and 3 to 5 give Sha1.
					// Versions above 10 keep RipeMD160.
					if ( m_nSecurityProcVersion <= 2 )
						nHash = FinHash.RipeMD160;
					else if ( m_nSecurityProcVersion <= 5 )
						nHash = FinHash.Sha1;
					else if ( m_nSecurityProcVersion == 7 || m_nSecurityProcVersion == 9 || m_nSecurityProcVersion == 10 )
						nHash = FinHash.Sha256Sha256;
					else if ( m_nSecurityProcVersion == 6 || m_nSecurityProcVersion == 8 )
						nHash = FinHash.Sha256;
				}
				return nHash;
			}
		}

		/// <summary>
		/// Returns the digest algorithm used for the digital signature operation mode.
		/// </summary>
		public FinHash DigitalSignatureHashAlgorithm
		{
			get
			{
				FinHash nHash = FinHash.RipeMD160;
				if ( IsRSA )
				{
					// RDH-3 gives RipeMD160 here but Sha1 from SignatureHashAlgorithm. Non-RSA
					// codes, DDV included, get RipeMD160.
					if ( m_nSecurityProcVersion == 3 )
						nHash = FinHash.RipeMD160;
					else if ( m_nSecurityProcVersion == 4 )
						nHash = FinHash.Sha1;
					else if ( m_nSecurityProcVersion == 6 || m_nSecurityProcVersion == 7 )
						nHash = FinHash.Sha256;
					else
						nHash = SignatureHashAlgorithm;
				}
				return nHash;
			}
		}

		/// <summary>
		/// Returns the cipher mode.
		/// </summary>
		public FinCipher CipherAlgorithm
		{
			get
			{
				FinCipher nCipher = FinCipher.None;
				// Depends only on the code, not on the version.
				if ( m_sSecurityProcCode == "RDH" ||
					m_sSecurityProcCode == "DDV" )
					nCipher = FinCipher.TwoKeyTripleDES;
				else if ( m_sSecurityProcCode == "RAH" )
					nCipher = FinCipher.AES256;
				return nCipher;
			}
		}

		/// <summary>
		/// Returns the minimum RSA key length, or 0 if not RSA.
		/// </summary>
		public int MinKeyLength
		{
			get
			{
				int nMinKeyLength = 0;
				if ( IsRSA )
				{
					// Versions 0 and above 10 give 0, the same as a non-RSA code.
					if ( m_nSecurityProcVersion == 1 )
						nMinKeyLength = 89;
					else if ( m_nSecurityProcVersion >= 2 && m_nSecurityProcVersion <= 5 )
						nMinKeyLength = 128;
					else if ( m_nSecurityProcVersion >= 6 && m_nSecurityProcVersion <= 10 )
						nMinKeyLength = 192;
				}
				return nMinKeyLength;
			}
		}

		/// <summary>
		/// Returns the maximum RSA key length, or 0 if not RSA.
		/// </summary>
		public int MaxKeyLength
		{
			get
			{
				int nMaxKeyLength = 0;
				if ( IsRSA )
				{
					if ( m_nSecurityProcVersion == 1 )
						nMaxKeyLength = 96;
					else if ( m_nSecurityProcVersion >= 2 && m_nSecurityProcVersion <= 5 )
						nMaxKeyLength = 256;
					else if ( m_nSecurityProcVersion >= 6 && m_nSecurityProcVersion <= 10 )
						nMaxKeyLength = 512;
				}
				return nMaxKeyLength;
			}
		}

		/// <summary>
		/// Gets the hash algorithm to compute key fingerprints for this security profile.
		/// </summary>
		public FinHash FingerprintHashAlgorithm
		{
			get
			{
				FinHash nHashAlgorithm = FinHash.None;
				if ( IsRSA )
				{
					// Every RSA version from 6 up, including those above 10, uses Sha256. DDV gets
					// None.
					if ( m_nSecurityProcVersion < 6 )
						nHashAlgorithm = FinHash.RipeMD160;
					else
						nHashAlgorithm = FinHash.Sha256;
				}
				else if ( m_sSecurityProcCode == "PIN" )
				{
					nHashAlgorithm = FinHash.RipeMD160;
				}
				return nHashAlgorithm;
			}
		}


		/// <summary>
		/// Returns a string representation of the FinSecurityProfile.
		/// </summary>
		/// <returns>
		/// FinSecurityProfile object String representation "{SecProc}-{SecProcVersion}".
		/// </returns>
		public override string ToString()
		{
			return string.Format( "{0}-{1}", m_sSecurityProcCode, m_nSecurityProcVersion );
		}

		/// <summary>
		/// Equals and GetHashCode use the same two fields, so equal profiles hash alike.
		/// </summary>
		public override bool Equals( object aObject )
		{
			FinSecurityProfile aSecurityProfile = aObject as FinSecurityProfile;
			return aSecurityProfile != null 
				&& m_sSecurityProcCode == aSecurityProfile.m_sSecurityProcCode
				&& m_nSecurityProcVersion == aSecurityProfile.m_nSecurityProcVersion;
		}

		public override int GetHashCode()
		{
			// The code is never null, because the constructor rejects null.
			return m_sSecurityProcCode.GetHashCode() ^ m_nSecurityProcVersion;
		}

		/// <summary>
		/// The security procedure code.
		/// </summary>
		private string m_sSecurityProcCode;

		/// <summary>
		/// The security procedure version.
		/// </summary>
		private int m_nSecurityProcVersion;

	}

}
