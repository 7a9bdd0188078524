/*
 * Represents one wallet file on disk for a WalletManager: it reads the file's security flags and
 * GUID, opens the file by password or token, and compares it with a cloud copy. A cache made of
 * m_fChecked, m_nSecFlags and m_tFileGuid is filled when the file is selected or opened, and it is
 * reset when the path changes. Queries and token work use short-lived SubFile instances that are
 * selected and then closed. Create, Open and OpenWithToken instead keep their SubFile in
 * m_aSubFile until Close(fExpunge) releases it. Timestamps pass through the manager in UTC, and
 * token and close operations update the modified time only after SubFile.Close reports SUCCESS.
 */
using System;
using System.IO;

using Android.App;
using Galvira.AppBase;
using Galvira.SubFileSystem;
using Galvira.Util;

namespace Galvira.Cloud
{
    /// <summary>
    /// WalletInfo
    /// </summary>
    public sealed class WalletInfo : IComparable
    {
        /// <summary>
        /// Tolerance in seconds used by SyncState. Local and remote modified times that differ by
        /// no more than this count as in sync.
        /// </summary>
        private const int GLITCHSECONDS = 17;
        private WalletManager	m_aManager;
        private string			m_sFilePath;
        private CloudFile       m_aCloudFile;
        /// <summary>
        /// Marks m_nSecFlags and m_tFileGuid as read from the file. While it is false,
        /// NumericPassword and FileGuid call Check first.
        /// </summary>
        private bool			m_fChecked;
        private SubFileSecurityFlags m_nSecFlags;
        private Guid            m_tFileGuid;

        /// <summary>
        /// Non-null exactly while the wallet is open. It is set by Create or _OpenModel and cleared
        /// by Close.
        /// </summary>
        private SubFile         m_aSubFile;
        private AppSettings     m_aLocalSettings;

        internal WalletInfo(WalletManager aManager, string sFilePath)
        {
            m_aManager = aManager;
            m_sFilePath = sFilePath;
            // The default cache value means NumericPassword reads as false until the file has been
            // checked.
            m_nSecFlags = SubFileSecurityFlags.HAS_NO_NUMERIC_PASSWORD;
        }

        public static Boolean IsWalletFileName(string sFilePath)
        {
            if (String.IsNullOrEmpty(sFilePath))
                return false;
            string sExt = Path.GetExtension(sFilePath);
            // The match ignores case and looks only at the last extension. For example, "Home.SUB"
            // matches, but "Home.sub.bak" yields ".bak" and does not.
            return (String.Compare(sExt, ".sub", StringComparison.OrdinalIgnoreCase) == 0);
        }



        public string FileName
        {
            get { return Path.GetFileName(m_sFilePath); }
        }

        public string FilePath
        {
            get
            {
                return m_sFilePath;
            }
            internal set
            {
                // Changing the path makes the cached flags and GUID stale, so they are reset and
                // the next NumericPassword or FileGuid read checks the new file.
                m_sFilePath = value;
                m_fChecked = false;
                m_nSecFlags = SubFileSecurityFlags.HAS_NO_NUMERIC_PASSWORD;
                m_tFileGuid = Guid.Empty;
            }
        }

        public string WalletName
        {
            get
            {
                if (String.IsNullOrEmpty(m_sFilePath))
                    return null;
                // "/w/Home.sub" gives "Home". A non-wallet file such as "/w/notes.txt" keeps its
                // extension and gives "notes.txt".
                if (IsWalletFileName(m_sFilePath))
                    return Path.GetFileNameWithoutExtension(m_sFilePath);
                else
                    return Path.GetFileName(m_sFilePath);
            }
        }

        public DateTime ModifiedTime
        {
            get
            {
                return m_aManager.GetModifiedTime(m_sFilePath);
            }
            set
            {
                // The manager always receives UTC, whatever Kind the caller passes in.
                m_aManager.SetModifiedTime(m_sFilePath, value.ToUniversalTime());
            }
        }

        public Boolean IsAvailable
        {
            get
            {
                try
                {
                    // If any exception is thrown while testing the path, the file is reported as
                    // unavailable instead of the exception being passed on.
                    return (m_sFilePath != null && m_sFilePath != "" && File.Exists(m_sFilePath));
                }
                catch
                {
                    return (false);
                }
            }
        }

        public Boolean IsWallet
        {
            get
            {
                return (IsWalletFileName(m_sFilePath));
            }
        }

        public Boolean NumericPassword
        {
            get
            {
                if (!m_fChecked)
                    Check();
                // The flag is inverted: the property is true only when the HAS_NO_NUMERIC_PASSWORD
                // bit is clear.
                return (((int)m_nSecFlags & (int)SubFileSecurityFlags.HAS_NO_NUMERIC_PASSWORD) == 0);
            }
            set
            {
                // The cached flags are edited first. m_fChecked is left unchanged, so if it is
                // false, the next read calls Check and reloads the flags from the file.
                if (value)
                    m_nSecFlags &= ~SubFileSecurityFlags.HAS_NO_NUMERIC_PASSWORD;
                else
                    m_nSecFlags |= SubFileSecurityFlags.HAS_NO_NUMERIC_PASSWORD;

                // The flags are written to the file only if it exists and can be selected. The
                // wallet-list change event fires in every case.
                if (IsAvailable)
                {
                    using (SubFile aFile = new SubFile())
                    {
                        SubFileResult nResult = aFile.Select(m_sFilePath);
                        if (nResult == SubFileResult.SUCCESS)
                        {
                            aFile.SecurityFlags = m_nSecFlags;
                            aFile.Close();
                        }
                    }
                }

                m_aManager.OnWalletListChanged(EventArgs.Empty);
            }
        }

        public Guid FileGuid
        {
            get
            {
                if (!m_fChecked)
                    Check();
                return (m_tFileGuid);
            }
        }

        /// <summary>
        /// Check
        /// </summary>
        /// <returns>SubFileResult</returns>
        public SubFileResult Check()
        {
            // While the wallet is open, the cache was filled when it was opened, so no second
            // SubFile is selected.
            if (m_aSubFile != null)
                return (SubFileResult.SUCCESS);

            // On any failure below, m_fChecked stays false, so every later NumericPassword or
            // FileGuid read tries Check again.
            m_fChecked = false;
            m_nSecFlags = SubFileSecurityFlags.HAS_NO_NUMERIC_PASSWORD;
            m_tFileGuid = Guid.Empty;

            if (m_sFilePath == null || m_sFilePath == "")
                return (SubFileResult.FILE_NOT_SPECIFIED);
            // A missing file gives the same result as an empty path.
            if (!File.Exists(m_sFilePath))
                return (SubFileResult.FILE_NOT_SPECIFIED);

            SubFileResult nResult = SubFileResult.SUCCESS;

            using (SubFile aFile = new SubFile())
            {
                nResult = aFile.Select(m_sFilePath);
                if (nResult == SubFileResult.SUCCESS)
                {
                    m_fChecked = true;
                    m_nSecFlags = aFile.SecurityFlags;
                    m_tFileGuid = aFile.FileGuid;

                    aFile.Close();
                }
            }

            return (nResult);
        }

        /// <summary>
        /// Create
        /// </summary>
        /// <returns>SubFileResult</returns>
        public SubFileResult Create(string sPassword)
        {
            SubFile aFile = new SubFile();
            // The wallet is created with no security flags, so a new wallet reads as having a
            // numeric password until the flags change.
            SubFileResult nResult = aFile.Create(m_sFilePath, 512, sPassword, 0, OEM.WALLETTYPEGUID, SubFileSecurityFlags.NONE, SubFileCipher.AES_CTR_HMAC);
            if (nResult == SubFileResult.SUCCESS)
            {
                // On success the file stays open and is owned here until Close; the model is
                // created on it when the main activity starts (CloudGlue).
                m_aSubFile = aFile;

                m_fChecked = true;
                m_nSecFlags = aFile.SecurityFlags;
                m_tFileGuid = aFile.FileGuid;

                m_aManager.SetLastWallet(this);
            }
            else
                aFile.Close();

            return (nResult);
        }

        /// <summary>
        /// Open
        /// </summary>
        /// <returns>SubFileResult</returns>
        public SubFileResult Open(string sPassword)
        {
            SubFile aFile = new SubFile();

            SubFileResult nResult = aFile.Select(m_sFilePath);
            if (nResult != SubFileResult.SUCCESS)
                return (nResult);

            // Select only locates the file. Open with the password is the step that must succeed
            // before the SubFile is kept through _OpenModel.
            nResult = aFile.Open(sPassword);
            if (nResult == SubFileResult.SUCCESS)
                _OpenModel(aFile);
            else
                aFile.Close();
            return (nResult);
        }


        /// <summary>
        /// OpenWithToken
        /// </summary>
        /// <param name="sTokenUsageID">token usage id</param>
        /// <param name="vbToken">token</param>
        /// <returns>SubFileResult</returns>
        public SubFileResult OpenWithToken(string sTokenUsageID, byte[] vbToken)
        {
            SubFile aFile = new SubFile();

            SubFileResult nResult = aFile.Select(m_sFilePath);
            if (nResult != SubFileResult.SUCCESS)
                return (nResult);

            // Same path as Open, but the file is unlocked with a token previously issued under
            // sTokenUsageID instead of a password.
            nResult = aFile.OpenWithToken(vbToken, sTokenUsageID);
            if (nResult == SubFileResult.SUCCESS)
                _OpenModel(aFile);
            else
                aFile.Close();
            return (nResult);
        }


        /// <summary>
        /// IssueToken
        /// </summary>
        /// <param name="sTokenUsageID"> token usage ID</param>
        /// <returns>SubFileResult</returns>
        public SubFileResult IssueToken(string sPassword, string sTokenUsageID, out byte[] vbToken)
        {
            // The token stays null unless the password open succeeds.
            vbToken = null;

            SubFile aFile = new SubFile();

            SubFileResult nResult = aFile.Select(m_sFilePath);
            if (nResult != SubFileResult.SUCCESS)
                return (nResult);

            nResult = aFile.Open(sPassword);
            if (nResult == SubFileResult.SUCCESS)
            {
                vbToken = aFile.IssueToken(sTokenUsageID);
            }

            // The file is closed whether or not the open succeeded. The modified time is stamped
            // only when the close reports SUCCESS. The return value is the open result, not the
            // close result.
            var nCloseResult = aFile.Close();
            if (nCloseResult == SubFileCloseResult.SUCCESS)
                this.ModifiedTime = DateTime.UtcNow;

            return (nResult);
        }


        /// <summary>
        /// RevokeToken
        /// </summary>
        /// <param name="sTokenUsageID"> token usage ID</param>
        /// <returns>SubFileResult</returns>
        public SubFileResult RevokeToken(string sPassword, string sTokenUsageID)
        {
            SubFile aFile = new SubFile();

            SubFileResult nResult = aFile.Select(m_sFilePath);
            if (nResult != SubFileResult.SUCCESS)
                return (nResult);

            nResult = aFile.Open(sPassword);
            if (nResult == SubFileResult.SUCCESS)
            {
                // Revokes the file's tokens after a password open; the close and timestamp logic
                // matches IssueToken.
                aFile.RevokeTokens();
            }

            var nCloseResult = aFile.Close();
            if (nCloseResult == SubFileCloseResult.SUCCESS)
                this.ModifiedTime = DateTime.UtcNow;

            return (nResult);
        }


        /// <summary>
        /// HasToken
        /// </summary>
        public Boolean HasToken()
        {
            SubFile aFile = new SubFile();

            Boolean fHasToken = false;

            SubFileResult nResult = aFile.Select(m_sFilePath);
            if (nResult == SubFileResult.SUCCESS)
            {
                // Only Select is used, with no Open, so no password is needed. The method returns
                // false if the file cannot be selected.
                fHasToken = aFile.HaveTokens();
                aFile.Close();
            }

            return (fHasToken);
        }

        /// <summary>
        /// Close
        /// </summary>
        /// <returns>whether file was updated</returns>
        public Boolean Close(Boolean fExpunge)
        {
            Boolean fUpdated = false;
            if (m_aSubFile != null)
            {
                // The model is closed before the SubFile so it can work with the still-open file,
                // and fExpunge is passed to it.
                Main.CloseModel(m_aSubFile, fExpunge);
                SubFileCloseResult nResult = m_aSubFile.Close();

                if (nResult == SubFileCloseResult.SUCCESS)
                {
                    this.ModifiedTime = DateTime.UtcNow;
                    fUpdated = true;
                }

                // The wallet counts as closed even when the SubFile close does not report SUCCESS.
                // In that case the method returns false and the modified time is unchanged.
                m_aSubFile = null;
            }
            return (fUpdated);
        }

        public Boolean ChangePassword(string sNewPassword)
        {
            // Works only on an open wallet and returns false otherwise.
            if (m_aSubFile == null)
                return (false);

            // The cache is cleared before the change because the numeric-password flag is reset to
            // NONE; it is then refilled from the open file.
            m_fChecked = false;
            m_nSecFlags = SubFileSecurityFlags.HAS_NO_NUMERIC_PASSWORD;
            m_tFileGuid = Guid.Empty;

            SubFileResult nResult = m_aSubFile.ChangePassword(sNewPassword, 0, SubFileSecurityFlags.NONE);
            // The cache is refilled from the open file whether or not the change succeeded.
            m_fChecked = true;
            m_nSecFlags = m_aSubFile.SecurityFlags;
            m_tFileGuid = m_aSubFile.FileGuid;
            return (nResult == SubFileResult.SUCCESS);
        }

        /// <summary>
        /// The wallet file while the wallet is open, else null.
        /// </summary>
        public SubFile WalletFile
        {
            get { return (m_aSubFile); }
        }

        /// <summary>
        /// Whether the wallet is open.
        /// </summary>
        public Boolean InUse
        {
            get { return (m_aSubFile != null); }
        }

        /// <summary>
        /// The name of the wallet's biometric key.
        /// </summary>
        public string TouchKeyName
        {
            // Built from the file name alone, so it follows the file through a rename but not
            // through a change of folder.
            get { return ("TouchKey_" + FileName); }
        }

        /// <summary>
        /// The settings this device keeps for the wallet (not in the wallet file).
        /// </summary>
        internal AppSettings LocalSettings
        {
            get
            {
                // Created lazily on first use and keyed by "Wallet_" plus the file name, so
                // wallets with the same file name in different folders share one store.
                if (m_aLocalSettings == null)
                    m_aLocalSettings = new AppSettingsAndroid(Application.Context, "Wallet_" + FileName);
                return (m_aLocalSettings);
            }
        }

        public CloudFile CloudFile
        {
            get { return (m_aCloudFile); }
            set { m_aCloudFile = value; }
        }

        public WalletSyncState SyncState
        {
            get
            {
                WalletSyncState eState = WalletSyncState.Unknown;

                // Checks run in order: without a cloud the state is NoCloud, and without cloud
                // file information it is Unknown. Only then are the local and remote files
                // compared.
                if (!m_aManager.CloudAvailable)
                {
                    return (eState = WalletSyncState.NoCloud);
                }

                if (!m_aManager.CloudHaveFileInfos)
                    return (eState = WalletSyncState.Unknown);

                bool fAvailable = IsAvailable;
                if (m_aCloudFile != null)
                {
                    if (fAvailable)
                    {
                        DateTime tModifiedTimeLocal = ModifiedTime;
                        DateTime tModifiedTimeRemote = m_aCloudFile.Modified;
                        double fDiff = (tModifiedTimeRemote - tModifiedTimeLocal).TotalSeconds;
                        // Example: if the remote copy is 10 seconds newer, the state is InSync. If
                        // it is 30 seconds newer, the state is LocalOutdated. If it is 30 seconds
                        // older, the state is RemoteOutdated.
                        if (Math.Abs(fDiff) <= GLITCHSECONDS)
                            eState = WalletSyncState.InSync;
                        else if (tModifiedTimeLocal < tModifiedTimeRemote)
                            eState = WalletSyncState.LocalOutdated;
                        else if (tModifiedTimeLocal > tModifiedTimeRemote)
                            eState = WalletSyncState.RemoteOutdated;
                    }
                    else
                        eState = WalletSyncState.RemoteOnly;
                }
                else
                {
                    // A wallet that exists neither locally nor remotely stays Unknown.
                    if (fAvailable)
                        eState = WalletSyncState.LocalOnly;
                }

                return (eState);
            }
        }

        public override string ToString()
        {
            string sName = WalletName;
            // Keeps ToString from returning null when no path is set.
            return (sName == null ? "" : sName);
        }


        private void _OpenModel(SubFile aSubFile)
        {
            // Takes ownership of the opened SubFile, refreshes the cache from it and records this
            // wallet as the manager's last wallet, as Create does on success.
            m_aSubFile = aSubFile;

            m_fChecked = true;
            m_nSecFlags = aSubFile.SecurityFlags;
            m_tFileGuid = aSubFile.FileGuid;

            m_aManager.SetLastWallet(this);
        }

        public Int32 CompareTo(Object aObject)
        {
            WalletInfo aWallet = (WalletInfo)aObject;

            // Files with the .sub extension sort before other files. Within each group, names are
            // compared with invariant culture, ignoring case.
            if (IsWallet && !aWallet.IsWallet)
                return (-1);

            if (!IsWallet && aWallet.IsWallet)
                return (1);

            return (String.Compare(this.WalletName, aWallet.WalletName, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
