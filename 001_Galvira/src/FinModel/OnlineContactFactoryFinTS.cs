using System;
using System.Text;
using Galvira.AppBase;
using Galvira.FinTS;
using Galvira.FinTS.Online;
using Galvira.FinBanks;
using FinBanksRdhVersionSet = Galvira.FinBanks.FinBanksRdhVersionSet;
using Galvira.Printing;
using Galvira.Sepa;
using Galvira.Util;


namespace Galvira.FinModel
{
	/// <summary>
	/// The FinTS version of a online contact factory.
	/// </summary>
	public class OnlineContactFactoryFinTS
		{

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="aModel">The application model.</param>
		public OnlineContactFactoryFinTS(Model aModel)
			{
			m_aModel = aModel;
			m_aContactFolder = new OnlineContactFolderFinTS(aModel);
			}


		/// <summary>
		/// The folder containing the contacts.
		/// </summary>
		public IFinContactFolder ContactFolder
			{
			get { return m_aContactFolder; }
			}

			
		/// <summary>
		/// Load all available contacts from the contact folder.
		/// </summary>
		public void LoadAllContacts()
			{
			// The factory keeps the model's contact list from here on, so this must run before
			// AddContact or GetContactFromKeyFile, which use it.
			m_vContacts = m_aModel.Contacts;

			foreach (FinContact aContact in m_aContactFolder)
				{
				// Folder entries with no name, or whose name is already in the list, are skipped,
				// so calling this again adds no duplicates.
				if ( aContact.ContactName != null 
				  && ! m_vContacts.Exists(aContact.ContactName) ) 
					{
					m_vContacts.AddContact( new OnlineContactFinTS(m_aModel, m_aContactFolder, aContact) );
					}
				}
			}


		/// <summary>
		/// Add an existing contact.
		/// </summary>
		/// <param name="aContact">The contact.</param>
		public void AddContact(OnlineContactFinTS aContact)
			{
			// A contact the list refuses is not written to the folder either, so list and folder
			// stay in step.
			if ( ! m_vContacts.AddContact(aContact) )
				{
				return;
				}

			m_aContactFolder.Add(aContact.FinContact);
			}


		/// <summary>
		/// Create a new contact from outside.
		/// </summary>
		/// <returns>The new contact.</returns>
		public OnlineContactFinTS NewContact()
			{
			FinContact aFinContact = new FinContact();
			OnlineContactFinTS aContact = new OnlineContactFinTS(m_aModel, m_aContactFolder, aFinContact);
			return aContact;
			}


		/// <summary>
		/// The wallet's contact for a FinTS contact the wizard set up, named after its bank.
		/// </summary>
		public OnlineContactFinTS NewContact(FinContact aFinContact)
			{
			OnlineContactFinTS aContact = new OnlineContactFinTS(m_aModel, m_aContactFolder, aFinContact);
			aContact.ContactName = m_vContacts.GetUniqueContactName(_GetBankName(aFinContact.BankCode));
			return aContact;
			}


		/// <summary>
		/// A PIN/TAN contact for the bank of sBankCode, at the bank's HTTPS server if its bank info
		/// names one.
		/// </summary>
		public FinContact CreateFinContact(string sBankCode, SepaBankInfo aBankInfo)
			{
			FinContact aFinContact = new FinContact();
			if (!String.IsNullOrEmpty(sBankCode))
				aFinContact.BankCode = sBankCode;
			aFinContact.FinTSVersion = FinContact.DEFAULTFINTSVERSION;
			string sCommAddress = (aBankInfo != null) ? aBankInfo.GetAttribute("FinCommAddressHTTP") : null;
			if (!String.IsNullOrEmpty(sCommAddress))
				{
				aFinContact.SetCommService(FinCommService.Https, sCommAddress);
				aFinContact.SetFilterFunction("MIM");
				}
			return aFinContact;
			}


		/// <summary>
		/// Sets up a contact with new keys (RDH) for the bank of the bank info: its bank code, the
		/// bank's TCP server and the RDH version the keys allow.
		/// </summary>
		public void FixupContact(FinContact aFinContact, SepaBankInfo aBankInfo, IFinSecurityMedia aSecMedia)
			{
			if (aBankInfo != null)
				aFinContact.BankCode = aBankInfo.BankCode;
			_SetupNewFinContact(aFinContact, aSecMedia);
			string sCommAddress = (aBankInfo != null) ? aBankInfo.GetAttribute("FinCommAddressTCP") : null;
			if (!String.IsNullOrEmpty(sCommAddress))
				{
				aFinContact.SetCommService(FinCommService.TcpIp, sCommAddress);
				aFinContact.SetFilterFunction(null);
				}
			}


		/// <summary>
		/// The contact of a key file at sFilePath (opened with sPin): with fInternalize its keys
		/// are taken into the wallet, else the contact keeps using the file. Null with sErrorText
		/// when the file can't be read.
		/// </summary>
		public FinContact GetContactFromKeyFile(SepaBankInfo aBankInfo, string sFilePath, string sPin, FinSecurityMediaType nMediaType, bool fInternalize, ref string sErrorText)
			{
			if (fInternalize)
				{
				OnlineContactFinTS aContact = GetContactFromKeyFile(sFilePath, sPin, 0, out sErrorText);
				return (aContact != null) ? aContact.FinContact : null;
				}

			IFinSecurityMedia aKeyFile = FinSecurityMediaKeyFile.SelectKeyFile(sFilePath);
			if (aKeyFile == null)
				{
				sErrorText = Txt.Get("OnlineContactFactoryFinTS_NoKeyFile");
				return null;
				}
			try
				{
				FinAuthenticateResult aResult = aKeyFile.Authenticate(null, sPin);
				if (aResult != FinAuthenticateResult.Success)
					{
					sErrorText = FinUtil.GetAuthenticateResultMessage(aResult, nMediaType);
					return null;
					}
				FinContact aFinContact = aKeyFile.ObtainContact(0);
				if (aFinContact == null)
					{
					sErrorText = Txt.Get("OnlineContactFactoryFinTS_EmptyKeyFile");
					return null;
					}
				_SetupNewFinContact(aFinContact, aKeyFile);
				sErrorText = null;
				return aFinContact;
				}
			finally
				{
				aKeyFile.Release();
				}
			}


		private string _GetBankName(string sBankCode)
			{
			FinBanksFile aBanksFile = m_aModel.BanksFile;
			FinBanksInfo aBankInfo = (aBanksFile != null && sBankCode != null) ? aBanksFile.FindBank(sBankCode) : null;
			return (aBankInfo != null) ? aBankInfo.BankName : sBankCode;
			}


		/// <summary>
		/// Create a new contact from a "key file".
		/// </summary>
		/// <param name="sFilename">The filename, needs not contain directory component.</param>
		/// <param name="sPin">The password (PIN) protecting the file.</param>
		/// <param name="nIndex">The keyfile index (0-based).</param>
		/// <param name="sErrorText">Returns an error message.</param>
		/// <returns>The new contact or null.</returns>
		public OnlineContactFinTS GetContactFromKeyFile(string sFilename, string sPin, int nIndex, out string sErrorText)
			{
			// Both lookup failures give the same message, so the caller cannot tell a missing file
			// from one that could not be opened as a key file.
			string sFile = OnlineContacts.FindKeyFile(sFilename);
			if (sFile == null)
				{
				sErrorText = Txt.Get("OnlineContactFactoryFinTS_NoKeyFile");
				return null;
				}

			IFinSecurityMedia aKeyFile;
			aKeyFile = FinSecurityMediaKeyFile.SelectKeyFile(sFile);
			if (aKeyFile == null)
				{
				sErrorText = Txt.Get("OnlineContactFactoryFinTS_NoKeyFile");
				return null;
				}

			try
				{
				// open:
				FinAuthenticateResult aResult = aKeyFile.Authenticate(null, sPin);
				if (aResult != FinAuthenticateResult.Success)
					{
					sErrorText = FinUtil.GetAuthenticateResultMessage(aResult, FinSecurityMediaType.KeyFile);
					return null;
					}

				// obtain contact:
				FinContact aYourFinSecurity = aKeyFile.ObtainContact(nIndex);
				if (aYourFinSecurity == null)
					{
					sErrorText = Txt.Get("OnlineContactFactoryFinTS_EmptyKeyFile");
					return null;
					}

				// Setup runs while the key file is still open, because choosing the version may
				// read the encryption key from it.
				string sBankName = _SetupNewFinContact(aYourFinSecurity, aKeyFile);

				// form key file without disk:
				FinSecurityMediaVoid aNewMedia = new FinSecurityMediaVoid(aYourFinSecurity);
				aNewMedia.Create(null, null, sPin);

				// copy keys:
				FinSecureKey vKey;
				vKey = aKeyFile.ObtainKey(aYourFinSecurity, FinSecureKeyType.UserSignatureKey, 999, 999);
				if (vKey != null)
					{
					aNewMedia.StoreKey(aYourFinSecurity, vKey);
					}

				vKey = aKeyFile.ObtainKey(aYourFinSecurity, FinSecureKeyType.UserCipheringKey, 999, 999);
				if (vKey != null)
					{
					aNewMedia.StoreKey(aYourFinSecurity, vKey);
					}

				// change media:
				aYourFinSecurity.SetSecurityMedia(FinSecurityMediaType.None, null);
				aYourFinSecurity.SecurityMediaID = null;

				// release resources:
				aNewMedia.Release();

				// build contact:
				OnlineContactFinTS aContact = new OnlineContactFinTS(m_aModel, m_aContactFolder, aYourFinSecurity);
				// The bank name can be null when the bank is not in the bank list or no list is
				// loaded.
				aContact.ContactName = m_vContacts.GetUniqueContactName(sBankName);
				sErrorText = null;
				return aContact;
				}

			catch (Exception aException)
				{
				App.Singleton.Logging.Exception(aException, "GetContactFromKeyFile");
				sErrorText = Txt.Get("OnlineContactFactoryFinTS_BadKeyFile");
				return null;
				}

			finally
				{
				// Runs on every path, including early returns and exceptions, once the key file
				// has been selected.
				aKeyFile.Release();
				aKeyFile = null;
				}
			}


		/// <summary>
		/// Create a new contact with an RDH security media (file) - init mode.
		/// </summary>
		/// <param name="sBankCode">The bank code.</param>
		/// <param name="sPassword">The media password.</param>
		/// <returns>The new contact or null.</returns>
		public OnlineContactFinTS NewContactRDH(string sBankCode, string sPassword)
			{
			// form contact:
			FinContact aYourFinSecurity = new FinContact(null);
			aYourFinSecurity.BankCode = sBankCode;
			// The cast assumes a contact created with no media argument starts out with an
			// in-memory media.
			FinSecurityMediaVoid aSecMedia = (FinSecurityMediaVoid)aYourFinSecurity.SecurityMedia;

			// form key media:
			aSecMedia.Create(null, null, sPassword);

			// setup:
			string sBankName = _SetupNewFinContact(aYourFinSecurity, aSecMedia);

			// build contact:
			OnlineContactFinTS aContact = new OnlineContactFinTS(m_aModel, m_aContactFolder, aYourFinSecurity);
			aContact.ContactName = m_vContacts.GetUniqueContactName(sBankName);
			// A contact created here still has to send its keys to the bank, which is why the init
			// flag is set.
			aContact.SetNeedInitialisation(true);
			return aContact;
			}


		/// <summary>
		/// Setup a new FinTS contact.
		/// </summary>
		/// <param name="aFinContact">The contact.</param>
		/// <param name="aSecMedia">The security media.</param>
		/// <returns>The bank name.</returns>
		private string _SetupNewFinContact(FinContact aFinContact, IFinSecurityMedia aSecMedia)
			{
			// lookup bank:
			string sBankName = null;
			FinBanksServer aBanksServer = null;
			FinBanksFile aBanksFile = m_aModel.BanksFile;
			if (aBanksFile != null)
				{
				FinBanksInfo aBankInfo = aBanksFile.FindBank(aFinContact.BankCode);
				if (aBankInfo != null)
					{
					aBanksServer = aBankInfo.Server;
					sBankName = aBankInfo.BankName;
					}
				}

			// setup some info:
			if (aBanksServer != null)
				{
				// A FinTS version already set, as from a key file, is kept; only a missing one is
				// taken from the bank list.
				if (! aFinContact.HaveFinTSVersion)
					{
					aFinContact.FinTSVersion = aBanksServer.Version;
					}

				aFinContact.SetCommService(FinCommService.TcpIp, aBanksServer.TcpCommAddress, null);
				aFinContact.SetFilterFunction(null);
				}

			// A version already stored in the contact is kept; one is only chosen when none is
			// set.
			if (aFinContact.IsRDH && ! aFinContact.HaveSecurityProcVersion)
				{
				aFinContact.SecurityProcVersion = _ChooseRdhVersion(aFinContact, aFinContact.FinTSVersion, aSecMedia, aBanksServer);
				}

			return sBankName;
			}


		/// <summary>
		/// Find the probably best RDH version.
		/// </summary>
		/// <param name="aContact">The FinTS contact.</param>
		/// <param name="nFinTSVersion">The FinTS version.</param>
		/// <param name="aSecMedia">The security media.</param>
		/// <param name="aServerInfo">The server info.</param>
		/// <returns>The RDH version number.</returns>
		private static int _ChooseRdhVersion(FinContact aContact, int nFinTSVersion, IFinSecurityMedia aSecMedia, FinBanksServer aServerInfo)
			{
			// A null contact is accepted, and the media checks are then skipped; a contact that is
			// not RDH is rejected.
			if (aContact != null && ! aContact.IsRDH)
				{
				throw new ArgumentException( );
				}

			FinBanksRdhVersionSet vRdhSet = FinBanksRdhVersionSet.None;
			int nRdhVersion = 0;

			// Below FinTS version 300 only version 1 is used, and no media, key or server
			// information is consulted.
			if (nFinTSVersion < 300)
				{
				nRdhVersion = 1;
				}
			else
				{
				vRdhSet = FinBanksRdhVersionSet.All;

				// determine optimum version:
				if (aContact != null && aSecMedia != null)
					{
					// Each later step only ANDs more bits away, so the set can shrink but never
					// grow; the steps can be reordered without changing the result.
					vRdhSet &= (FinBanksRdhVersionSet)aSecMedia.GetSecurityProcVersionSet(aContact);
				
					FinSecureKey aEncKey = aSecMedia.ObtainKey(aContact, FinSecureKeyType.UserCipheringKey, 999, 999);
					if (aEncKey != null)
						{
						int nKeyLen = aEncKey.KeyLength;
						// Key lengths from 97 to 127 and above 512 match no branch, so the length
						// then leaves the set unchanged.
						if (nKeyLen <= 96)
							{
							vRdhSet &= FinBanksRdhVersionSet.RDH1;
							}
						else if (nKeyLen >= 128 && nKeyLen < 192)
							{
							vRdhSet &= FinBanksRdhVersionSet.RDH2 | FinBanksRdhVersionSet.RDH3 | FinBanksRdhVersionSet.RDH4 | FinBanksRdhVersionSet.RDH5;
							}
						else if (nKeyLen >= 192 && nKeyLen <= 256)
							{
							vRdhSet &= FinBanksRdhVersionSet.RDH2 | FinBanksRdhVersionSet.RDH3 | FinBanksRdhVersionSet.RDH4 | FinBanksRdhVersionSet.RDH5
								| FinBanksRdhVersionSet.RDH6 | FinBanksRdhVersionSet.RDH7 | FinBanksRdhVersionSet.RDH8 | FinBanksRdhVersionSet.RDH9 | FinBanksRdhVersionSet.RDH10;
							}
						else if (nKeyLen > 256 && nKeyLen <= 512)
							{
							vRdhSet &= FinBanksRdhVersionSet.RDH6 | FinBanksRdhVersionSet.RDH7 | FinBanksRdhVersionSet.RDH8 | FinBanksRdhVersionSet.RDH9 | FinBanksRdhVersionSet.RDH10;
							}

						// Certificate type 3 keeps versions 1, 3, 4, 6 and 7, and every other type
						// keeps 1, 2, 5, 8, 9 and 10, so the two groups never overlap.
						if (aEncKey.CertificateType == 3)
							{
							vRdhSet &= FinBanksRdhVersionSet.RDH1 | FinBanksRdhVersionSet.RDH3 | FinBanksRdhVersionSet.RDH4 | FinBanksRdhVersionSet.RDH6 | FinBanksRdhVersionSet.RDH7;
							}
						else
							{
							vRdhSet &= FinBanksRdhVersionSet.RDH1 | FinBanksRdhVersionSet.RDH2 | FinBanksRdhVersionSet.RDH5 | FinBanksRdhVersionSet.RDH8 | FinBanksRdhVersionSet.RDH9 | FinBanksRdhVersionSet.RDH10;
							}
						}

					// The media's maximum key length is applied even when no encryption key exists
					// yet, as with a freshly created media.
					int nMaxKeyLen = aSecMedia.MaxKeyLength;
					if (nMaxKeyLen < 128)
						{
						vRdhSet &= FinBanksRdhVersionSet.RDH1;
						}
					else if (nMaxKeyLen < 192)
						{
						vRdhSet &= FinBanksRdhVersionSet.RDH1 | FinBanksRdhVersionSet.RDH2 | FinBanksRdhVersionSet.RDH3 | FinBanksRdhVersionSet.RDH4 | FinBanksRdhVersionSet.RDH5;
						}
					}

				// limit to server selection:
				if (aServerInfo != null)
					{
					vRdhSet &= aServerInfo.RdhVersionSet;
					}

				// assume to choose highest version:
				for (int nBit=16; nBit>0; nBit--)
					{
					int nMask = 1 << (nBit - 1);
					if ((vRdhSet & (FinBanksRdhVersionSet)nMask) != 0)
						{
						nRdhVersion = nBit;
						break;
						}
					}

				// as fallback take the lowest version:
				if (nRdhVersion == 0)
					{
					nRdhVersion = 1;
					}
				}

			return nRdhVersion;
			}


		/// <summary>
		/// Compute the bank key fingerprint of an RDH contact.
		/// </summary>
		/// <param name="aContact">The contact.</param>
		/// <returns>The fingerprint as an upper-case hex string in two lines or null.</returns>
		public static string GetBankKeyFingerprint(OnlineContactFinTS aContact)
			{
			FinContact aFinContact = aContact.FinContact;
			if (aFinContact == null)
				{
				return null;
				}

			if (! aFinContact.IsRDH)
				{
				return null;
				}

			FinSecureKey aSigKey = aFinContact.GetBankKey(FinSecureKeyType.BankAuthenticationKey);
			FinSecureKey aEncKey = aFinContact.GetBankKey(FinSecureKeyType.BankCipheringKey);

			byte[] vFingerprint = null;
			// The encryption key is preferred, and the signature key is used only when no
			// encryption key is stored.
			if (aEncKey != null)
				{
				vFingerprint = aEncKey.ComputeFingerprint(aFinContact.FingerprintHashAlgorithm);
				}
			else if (aSigKey != null)
				{
				vFingerprint = aSigKey.ComputeFingerprint(aFinContact.FingerprintHashAlgorithm);
				}

			if (vFingerprint == null)
				{
				return null;
				}

			// Half the length per line gives two lines, for example 20 bytes as two rows of 10 hex
			// pairs.
			return _ToHex(vFingerprint, vFingerprint.Length / 2);
			}


		/// <summary>
		/// Generate a report for the ini letter, comprising the key exponent, modulus, ID, version.
		/// </summary>
		/// <param name="aContact">The contact.</param>
		/// <returns>The ini letter document or null.</returns>
		public static ReportDocument GenerateIniLetter(OnlineContactFinTS aContact)
			{
			FinContact aFinContact = aContact.FinContact;
			if (aFinContact == null)
				{
				return null;
				}

			if (! aFinContact.IsRDH)
				{
				return null;
				}

			byte[] vExponent = aFinContact.PublicUserKeyExponent;
			byte[] vModulus = aFinContact.PublicUserKeyModulus;
			byte[] vFingerprint = aFinContact.PublicUserKeyFingerprint;
			int nKeyVersion = aFinContact.PublicUserKeyVersion;
			int nKeyNumber = aFinContact.PublicUserKeyNumber;

			// The letter is only built once the user key exists, and null means there is nothing
			// yet to print.
			if (vExponent == null || vModulus == null || vFingerprint == null)
				{
				return null;
				}

			ReportDocument aDoc = new ReportDocument( );
			aDoc.DefaultFont = new ReportFont(ReportFontFamily.Serif, 10, ReportFontStyle.Regular);
			aDoc.FooterText = App.Singleton.Manifest.AppFullName + " " + App.Singleton.Manifest.AppVersion + "\t\t" +  DateTime.Now.ToString( );

			// header:
			ReportTextBlock aBlock1 = new ReportTextBlock( );
			aBlock1.Font = new ReportFont(ReportFontFamily.Serif, 16, ReportFontStyle.Bold);
			aBlock1.Text = Txt.Get("OnlineContactFactoryFinTS_IniLetterHeader");
			aDoc.AddSnippet(aBlock1);

			ReportDictionary aDict = new ReportDictionary( );
			aDict.TopMargin = 20;
			aDict.TermWidth = 150;
			aDict.AddItem( Txt.Get("OnlineContactFactoryFinTS_IniLetterBankCode"), aContact.BankCode );
			aDict.AddItem( Txt.Get("OnlineContactFactoryFinTS_IniLetterUserID"), aContact.UserID );
			// Key number and version are zero-padded to three digits, so 2 prints as "002".
			aDict.AddItem( Txt.Get("OnlineContactFactoryFinTS_IniLetterKeyNumber"), nKeyNumber.ToString("D3") );
			aDict.AddItem( Txt.Get("OnlineContactFactoryFinTS_IniLetterKeyVersion"), nKeyVersion.ToString("D3") );
			aDict.AddItem( Txt.Get("OnlineContactFactoryFinTS_IniLetterSecProfile"), aFinContact.SecurityProfile.ToString( ) );
			aDoc.AddSnippet(aDict);

			// public key:
			ReportTextBlock aBlock2 = new ReportTextBlock( );
			aBlock2.TopMargin = 20;
			aBlock2.Font = new ReportFont(ReportFontFamily.Serif, 14, ReportFontStyle.Bold);
			aBlock2.Text = Txt.Get("OnlineContactFactoryFinTS_IniLetterPubKey");
			aDoc.AddSnippet(aBlock2);

			ReportFont aBin;

			int nColumns;
			// Moduli longer than 256 bytes get 32 bytes per line in a smaller font so the lines
			// fit on the page.
			if (vModulus.Length > 256)
				{
				aBin = new ReportFont(ReportFontFamily.Monospace, 6, ReportFontStyle.Regular);
				nColumns = 32;
				}
			else
				{
				aBin = new ReportFont(ReportFontFamily.Monospace, 12, ReportFontStyle.Regular);
				nColumns = 16;
				}


			// key exponent:
			ReportTextBlock aBlock5 = new ReportTextBlock( );
			aBlock5.TopMargin = 10;
			aBlock5.Font = new ReportFont(ReportFontFamily.Serif, 12, ReportFontStyle.Bold);
			aBlock5.Text = Txt.Get("OnlineContactFactoryFinTS_IniLetterExponent");
			aDoc.AddSnippet(aBlock5);

			ReportTextBlock aBlock6 = new ReportTextBlock( );
			aBlock6.Indent = 28;
			aBlock6.Font = aBin;
			aBlock6.Text = _ToHex(vExponent, nColumns);
			aDoc.AddSnippet(aBlock6);

			// modulus:
			ReportTextBlock aBlock3 = new ReportTextBlock( );
			aBlock3.TopMargin = aBlock5.TopMargin;
			aBlock3.Font = aBlock5.Font;
			aBlock3.Text = Txt.Get("OnlineContactFactoryFinTS_IniLetterModulus");
			aDoc.AddSnippet(aBlock3);

			ReportTextBlock aBlock4 = new ReportTextBlock( );
			aBlock4.Indent = aBlock6.Indent;
			aBlock4.Font = aBin;
			aBlock4.Text = _ToHex(vModulus, nColumns);
			aDoc.AddSnippet(aBlock4);

			// fingerprint:
			ReportTextBlock aBlock7 = new ReportTextBlock( );
			aBlock7.TopMargin = aBlock5.TopMargin;
			aBlock7.Font = aBlock5.Font;
			aBlock7.Text = Txt.Get("OnlineContactFactoryFinTS_IniLetterFingerprint");
			aDoc.AddSnippet(aBlock7);

			ReportTextBlock aBlock8 = new ReportTextBlock( );
			aBlock8.Indent = aBlock6.Indent;
			aBlock8.Font = new ReportFont(ReportFontFamily.Monospace, 12, ReportFontStyle.Regular);
			// The fingerprint always uses two lines and its own 12-point font, whatever the
			// modulus length.
			aBlock8.Text = _ToHex(vFingerprint, vFingerprint.Length / 2);
			aDoc.AddSnippet(aBlock8);

			// commitment
			ReportTextBlock aBlock9 = new ReportTextBlock( );
			aBlock9.TopMargin = 20;
			aBlock9.Text = Txt.Get("OnlineContactFactoryFinTS_IniLetterCommitment");
			aDoc.AddSnippet(aBlock9);

			ReportDictionary aDict2 = new ReportDictionary( );
			aDict2.TopMargin = 60;
			aDict2.TermWidth = 200;
			aDict2.AddItem( new string('_', 30), new string('_', 30) );
			aDict2.AddItem( Txt.Get("OnlineContactFactoryFinTS_IniLetterPlaceDate"), Txt.Get("OnlineContactFactoryFinTS_IniLetterSignature") );
			aDoc.AddSnippet(aDict2);

			// help:
			ReportTextBlock aBlock10 = new ReportTextBlock( );
			aBlock10.TopMargin = 20;
			aBlock10.Text = Txt.Get("OnlineContactFactoryFinTS_IniLetterHelp");
			aDoc.AddSnippet(aBlock10);

			return aDoc;
			}


		/// <summary>
		/// Convert a byte array to a hex string, broken into lines.
		/// </summary>
		/// <param name="vb">The byte array.</param>
		/// <param name="nColumns">The number of bytes per line.</param>
		/// <returns>The hex string.</returns>
		private static string _ToHex(byte[] vb, int nColumns)
			{
			StringBuilder sb = new StringBuilder(256);
			for (int i=0; i<vb.Length; i++)
				{
				sb.Append( vb[i].ToString("X2") );
				// No separator follows the last byte, so the text never ends with a space or line
				// break.
				if ( (i + 1) < vb.Length )
					{
					// After every nColumns bytes a line break replaces the space; nColumns must be
					// above zero.
					if ( ((i + 1) % nColumns) == 0 )
						{
						sb.Append(Environment.NewLine);
						}
					else
						{
						sb.Append(' ');
						}
					}
				}

			return sb.ToString( );
			}


		private Model m_aModel;
		private OnlineContacts m_vContacts;
		private IFinContactFolder m_aContactFolder;
		}

	}
