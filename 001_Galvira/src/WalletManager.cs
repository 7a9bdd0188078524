using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Android.App;
using Android.OS;
using Galvira.AppBase;
using Galvira.Crypto;
using Galvira.Json;
using Galvira.SubFileSystem;
using Galvira.Util;

namespace Galvira.Cloud
{
	/// <summary>
	/// Represents a list of wallets.
	/// </summary>
	internal class WalletManager : IList<WalletInfo /*!*/>
	{
		/// <summary>
		/// The settings key of the cloud service.
		/// </summary>
		private const string SETTING_CLOUDSERVICE = "WalletManager_CloudService";

		/// <summary>
		/// The setting key of the last loaded wallet.
		/// </summary>
		private const string SETTING_LASTWALLET = "WalletManager_LastWallet";

		/// <summary>
		/// Whether all files can be shown, regardless of the Galvira wallet file format.
		/// </summary>
		private const string SETTING_SHOWALLFILES = "WalletManager_ShowAllFiles";

		/// <summary>
		/// Gets the application settings.
		/// </summary>
		private AppSettings m_aSettings;

		/// <summary>
		/// The delegate for delegating an action to the application's user interface thread.
		/// </summary>
		/// <param name="fnAction">The action to execute.</param>
		public delegate void InvokeAction(Action fnAction);

		/// <summary>
		/// The delegate for delegating an action to the application's user interface thread.
		/// </summary>
		private InvokeAction m_fnInvoker;

		/// <summary>
		/// The list of loaded wallet infos.
		/// </summary>
		private List<WalletInfo> m_vWalletList;

		/// <summary>
		/// The dictionary of loaded wallet modified times.
		/// </summary>
		private Dictionary<string /*!*/, DateTime /*!*/> m_vModifiedTimes;

		/// <summary>
		/// The file path of the wallet list file.
		/// </summary>
		private string m_sWalletListFilePath;

		/// <summary>
		/// The wallet manager of the app, created on first use.
		/// </summary>
		private static WalletManager g_aSingleton;

		#region --------  Cloud files  --------

		/// <summary>
		/// The optional cloud service.
		/// </summary>
		private ICloudService m_aCloud;

		/// <summary>
		/// The list of all files in cloud storage.
		/// </summary>
		private List<CloudFile /*!*/> m_vCloudFiles;

		/// <summary>
		/// The wallet info that is being synchronized with the cloud.
		/// </summary>
		private WalletInfo m_aCloudWalletInfo;

		#endregion

		#region --------  Events  --------

		/// <summary>
		/// Is raised asynchronously when any asynchronous operation has completed.
		/// </summary>
		public event EventHandler<AsyncCompletedEventArgs /*!*/> AsyncCompleted;

		/// <summary>
		/// Occurs when the wallet list has changed.
		/// </summary>
		public event EventHandler /*!*/ WalletListChanged;

		/// <summary>
		/// Occurs when the the authorization state of the cloud service has changed.
		/// </summary>
		public event EventHandler CloudAuthorizedChanged;

		/// <summary>
		/// Occurs when a PullFile operation has finished. The file may have been pulled or not. Check Cancelled and Error.
		/// </summary>
		public event EventHandler<AsyncCompletedEventArgs /*!*/> CloudPullCompleted;

		/// <summary>
		/// Occurs when a FindAllFiles operation has finished.
		/// </summary>
		public event EventHandler<AsyncCompletedEventArgs /*!*/> CloudFindAllFilesCompleted;

		#endregion

		#region --------  Construction  --------

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="fnInvoker">The delegate for delegating an action to the application's user interface thread.</param>
		public WalletManager(InvokeAction fnInvoker)
		{
			m_aSettings = App.Singleton.Settings;

			m_fnInvoker = fnInvoker;
			m_vWalletList = new List<WalletInfo>();
			m_vModifiedTimes = new Dictionary<string /*!*/, DateTime /*!*/>();
			m_sWalletListFilePath = Path.Combine(App.Singleton.AppDataPath, "WalletManager.json");

			//
			// Load modified times
			//

			_LoadModifiedTimes();

			//
			// Load, create and connect cloud service
			//

			ICloudService aCloud = null;
			string sCloudService = m_aSettings.GetValue(SETTING_CLOUDSERVICE);
			// A missing setting and "NONE" both mean no cloud service; if the factory returns null
			// the manager also runs without one.
			if (sCloudService != null && sCloudService != "NONE") {
				aCloud = CloudFactory.Create(sCloudService);
			}
			if (aCloud != null) {
				// Take over cloud service
				m_aCloud = aCloud;
				m_aCloud.StateChanged += Cloud_StateChanged;
				m_aCloud.FindAllFilesCompleted += Cloud_FindAllFilesCompleted;
				m_aCloud.PullFileCompleted += Cloud_PullFileCompleted;
				m_aCloud.PushFileCompleted += Cloud_PushFileCompleted;
				m_aCloud.DeleteFileCompleted += Cloud_DeleteFileCompleted;
				m_aCloud.CloudFilesChanged += Cloud_CloudFilesChanged;
			}

			// The cloud listing is still null here, so this first refresh lists only local files.
			RefreshWalletList();
		}

		/// <summary>
		/// The wallet manager of the app; it is created on first use and delegates to the main thread.
		/// </summary>
		public static WalletManager Singleton
		{
			get {
				if (g_aSingleton == null) {
					Handler aHandler = new Handler(Looper.MainLooper);
					g_aSingleton = new WalletManager((Action fnAction) => aHandler.Post(fnAction));
				}
				return g_aSingleton;
			}
		}

		/// <summary>
		/// Gets whether the wallet manager of the app has been created.
		/// </summary>
		public static bool IsCreated
		{
			get {
				return g_aSingleton != null;
			}
		}

		#endregion

		#region --------  Helpers  --------

		/// <summary>
		/// Gets whether the specified wallet name contains no illegal characters.
		/// </summary>
		/// <param name="sWalletName">The name to check.</param>
		/// <returns>Returns true if the name is valid, returns false otherwise.</returns>
		public static bool IsValidWalletName(string sWalletName)
		{
			char[] vInvalidFileNameChars = new char[] {
				'\0', '\u0001', '\u0002', '\u0003', '\u0004', '\u0005', '\u0006', '\u0007',
				'\u0008', '\t', '\n', '\u000B', '\u000C', '\r', '\u000E', '\u000F',
				'\u0010', '\u0011', '\u0012', '\u0013', '\u0014', '\u0015', '\u0016', '\u0017',
				'\u0018', '\u0019', '\u001A', '\u001B', '\u001C', '\u001D', '\u001E', '\u001F',
				'"', '<', '>', '|', '/', '\\', ':', '?', '*', '&'
			};
			// The set holds control characters and characters that are illegal or awkward in file
			// names; the name is only checked for these, not for length or emptiness.
			if (sWalletName.IndexOfAny(vInvalidFileNameChars) >= 0) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Gets an error message for the specified error code.
		/// </summary>
		public static string GetErrorMessage(SubFileResult nErrorCode)
		{
			switch (nErrorCode) {
			// Unknown codes and plain integrity or data failures all map to the general file I/O
			// message.
			default:												return Txt.Get("WalletManager_SubFileErrorFileIoError");
			case SubFileResult.ErrorNoFingerprintReader:			return Txt.Get("WalletManager_SubFileErrorNoFingerprintReader");
			case SubFileResult.ErrorUnknownFingerprint:				return Txt.Get("WalletManager_SubFileErrorUnknownFingerprint");
			case SubFileResult.ErrorInvalidToken:					return Txt.Get("WalletManager_SubFileErrorInvalidToken");
			case SubFileResult.ErrorFileNotExists:					return Txt.Get("WalletManager_SubFileErrorFileNotExists");
			case SubFileResult.ErrorIntegrityCheckFailedNeedsPassword:	return Txt.Get("WalletManager_SubFileErrorWrongPassword");
			case SubFileResult.ErrorIntegrityCheckFailed:			return Txt.Get("WalletManager_SubFileErrorFileIoError");
			case SubFileResult.ErrorCorruptedData:					return Txt.Get("WalletManager_SubFileErrorFileIoError");
			case SubFileResult.ErrorIdentityFileNotFound:			return Txt.Get("WalletManager_SubFileErrorNoSubFile");
			// NoError yields null so callers can treat a non-null result as an error.
			case SubFileResult.NoError:																return null;
			}
		}

		/// <summary>
		/// Gets the localized text of the password rating level.
		/// </summary>
		public static string GetPasswordRatingText(PasswordRating nRating)
		{
			string sLocalizedText = null;

			switch (nRating) {
			case PasswordRating.None:				sLocalizedText = Txt.Get("WalletManager_PasswordRatingNone");				break;
			case PasswordRating.Weak:				sLocalizedText = Txt.Get("WalletManager_PasswordRatingWeak");				break;
			case PasswordRating.Medium:				sLocalizedText = Txt.Get("WalletManager_PasswordRatingMedium");				break;
			case PasswordRating.Strong:				sLocalizedText = Txt.Get("WalletManager_PasswordRatingStrong");				break;
			case PasswordRating.VeryStrong:			sLocalizedText = Txt.Get("WalletManager_PasswordRatingVeryStrong");			break;
			}

			// A rating outside the listed values gives null.
			return sLocalizedText;
		}

		/// <summary>
		/// Rates the specified password; the message is the text of the rating, the recommendations tell how to make a good password.
		/// </summary>
		public WalletPasswordRating GetPasswordRating(string sPassword, out string sRecommendations, out string sMessage)
		{
			PasswordRating nRating = PasswordGenerator.GetRating(PasswordGenerator.GetStrength(sPassword, default(CipherAlgorithm)));
			sMessage = GetPasswordRatingText(nRating);
			sRecommendations = Application.Context.GetString(Resource.String.Password_Hint);
			return (WalletPasswordRating)nRating;
		}

		/// <summary>
		/// Gets the wallet info with the specified wallet file name, or returns null if not found.
		/// </summary>
		/// <param name="sFileName">The file name to find.</param>
		/// <returns>Returns the found wallet info instance, or returns null if not found.</returns>
		public WalletInfo FindWallet(string sFileName)
		{
			foreach (WalletInfo aWalletInfo in m_vWalletList) {
				// Note: The file system is NOT case-sensitive!
				if (string.Compare(sFileName, aWalletInfo.FileName, StringComparison.InvariantCultureIgnoreCase) == 0) {
					return aWalletInfo;
				}
			}

			return null;
		}

		/// <summary>
		/// Renames the wallet with the specified wallet info, to the specified file name.
		/// </summary>
		/// <param name="aWalletInfo">The wallet info to rename.</param>
		/// <param name="sNewFileName">The new file name to rename the file to.</param>
		/// <remarks>
		/// This operation does not refresh the cloud status of the file.
		/// </remarks>
		public void RenameWallet(WalletInfo /*!*/ aWalletInfo, string sNewFileName)
		{
			try {
				string sNewFilePath = Path.Combine(App.Singleton.MyDocumentsPath, sNewFileName);
				// File.Move throws if the target exists; any failure is swallowed and the wallet
				// info keeps its old path.
				File.Move(aWalletInfo.FilePath, sNewFilePath);
				aWalletInfo.FilePath = sNewFilePath;
				aWalletInfo.ModifiedTime = DateTime.UtcNow;
				RefreshWalletList();
			}
			catch {
			}
		}

		/// <summary>
		/// Returns whether the specified wallet info can be deleted from cloud.
		/// </summary>
		/// <param name="aWalletInfo">The wallet info to test.</param>
		/// <returns>Returns true if the wallet info can be deleted, returns false otherwise.</returns>
		public bool CanDeleteWalletFromCloud(WalletInfo /*!*/ aWalletInfo)
		{
			bool fCanDelete = false;

			if (CloudAuthorized && m_aCloud.SupportsDeleteFile) {
				switch (aWalletInfo.SyncState) {
				case WalletSyncState.InSync:
				case WalletSyncState.RemoteOutdated:
				case WalletSyncState.LocalOutdated:
				// A cloud-only wallet has no local copy to lose, so deleting its cloud file is
				// allowed as well.
				case WalletSyncState.RemoteOnly:				// Allow it too because it doesn't harm
					fCanDelete = true;
					break;
				}
			}

			return fCanDelete;
		}

		/// <summary>
		/// Deletes the specified wallet info from the list.
		/// </summary>
		/// <param name="aWalletInfo">The wallet info to remove.</param>
		/// <param name="fDeleteAlsoFromCloud">Whether to delete the file also from cloud, or only locally.</param>
		public void DeleteWallet(WalletInfo /*!*/ aWalletInfo, bool fDeleteAlsoFromCloud)
		{
			string sFilePath = aWalletInfo.FilePath;
			try {
				// Delete local file
				if (File.Exists(sFilePath)) {
					File.Delete(sFilePath);
				}

				// Also delete cloud file
				if (fDeleteAlsoFromCloud && CanDeleteWalletFromCloud(aWalletInfo)) {
					CloudFile aCloudFile = _FindCloudFile(aWalletInfo);
					if (aCloudFile != null) {
						m_vCloudFiles.Remove(aCloudFile);
					}
					m_aCloud.DeleteFile(sFilePath);
				}
				
				// The local file and list entry are removed even when the cloud delete is not
				// allowed; the file system work comes first so a failure leaves the entry in
				// place.
				m_vWalletList.Remove(aWalletInfo);
				_SaveModifiedTimes();
				OnWalletListChanged(EventArgs.Empty);
			}
			catch {
			}
		}

		/// <summary>
		/// Creates and returns a new empty wallet.
		/// </summary>
		/// <param name="sFileName">The file name of the wallet.</param>
		/// <param name="sPassword">The password of the wallet.</param>
		/// <returns>Returns the new created wallet instance, otherwise returns null.</returns>
		public WalletInfo CreateWallet(string sFileName, string sPassword)
		{
			string sFilePath = Path.Combine(App.Singleton.MyDocumentsPath, sFileName);
			WalletInfo aWalletInfo = new WalletInfo(this, sFilePath);
			SubFileResult nError = aWalletInfo.Create(sPassword);
			if (nError == SubFileResult.NoError) {
				// The list is kept sorted by _Insert, so BinarySearch finds an entry that compares
				// equal to the new wallet; that entry is updated in place instead of adding a
				// second one, so holders of the existing instance see the new path and time.
				int nIndex = m_vWalletList.BinarySearch(aWalletInfo);
				if (nIndex >= 0) {
					// Use existing wallet info if there is one
					WalletInfo aExistingWalletInfo = m_vWalletList[nIndex];
					aExistingWalletInfo.FilePath = aWalletInfo.FilePath;
					aExistingWalletInfo.ModifiedTime = aWalletInfo.ModifiedTime;
					aWalletInfo = aExistingWalletInfo;
				}
				else {
					_Insert(aWalletInfo);
				}
				OnWalletListChanged(EventArgs.Empty);
				return aWalletInfo;
			}

			return null;
		}

		/// <summary>
		/// Gets the wallet info of the default wallet to load.
		/// </summary>
		/// <returns>Returns the mark up instance of the default wallet to load. Returns null if no valid wallet is available.</returns>
		public WalletInfo GetDefaultWallet()
		{
			string sLastWallet = m_aSettings.GetValue(SETTING_LASTWALLET);

			WalletInfo aDefaultWallet = null;
			foreach (WalletInfo aWalletInfo in m_vWalletList) {
				if (aWalletInfo.IsWallet && aWalletInfo.IsAvailable) {
					// The last opened wallet wins if it is still a usable wallet; otherwise the
					// first usable wallet in sorted order is used, or null when none exists.
					if (sLastWallet != null && sLastWallet == aWalletInfo.FileName) {
						// Found last wallet that is still available
						aDefaultWallet = aWalletInfo;
						break;
					}
					else if (aDefaultWallet == null) {
						aDefaultWallet = aWalletInfo;
					}
				}
			}

			return aDefaultWallet;
		}

		/// <summary>
		/// Refresh the list of available wallets.
		/// </summary>
		public void RefreshWalletList()
		{
			// Any exception from the directory scan or the cloud matching is swallowed, leaving
			// the list partly updated rather than failing the caller.
			try {
				string sMyDocumentsPath = App.Singleton.MyDocumentsPath;

				// Refresh local files
				string[] vFilePaths = null;
				if (ShowAllFiles) {
					vFilePaths = Directory.GetFiles(sMyDocumentsPath);
				}
				else {
					vFilePaths = Directory.GetFiles(sMyDocumentsPath, "*.sub");
				}
				if (vFilePaths != null) {
					foreach (string sFilePath in vFilePaths) {
						// Lookup is by file name only, ignoring case, so a file already listed
						// from the cloud is not added a second time when it appears locally.
						WalletInfo aFoundWalletInfo = FindWallet(Path.GetFileName(sFilePath));
						if (aFoundWalletInfo == null) {
							aFoundWalletInfo = new WalletInfo(this, sFilePath);
							_Insert(aFoundWalletInfo);
						}
					}
				}

				// Update existing list
				foreach (WalletInfo aWalletInfo in m_vWalletList) {
					// This pass runs before cloud-only entries are added, so those new entries get
					// their CloudFile set directly below instead of here.
					CloudFile aOldCloudFile = aWalletInfo.CloudFile;
					CloudFile aNewCloudFile = _FindCloudFile(aWalletInfo);
					if (aOldCloudFile != null) {
						if (aNewCloudFile == null) {
							// Cloud file no longer exists, clear from the wallet info
							aWalletInfo.CloudFile = null;
						}
						else if (aNewCloudFile.FileSize != 0) {
							// Cloud file is still there, and has a valid file size
							aWalletInfo.CloudFile = aNewCloudFile;
						}
						else {
							// New cloud file doesn't yet have a file size, don't take it over
						}
					}
					else if (aNewCloudFile != null) {
						aWalletInfo.CloudFile = aNewCloudFile;
					}
				}

				// Refresh cloud files
				if (m_vCloudFiles != null) {
					foreach (CloudFile aCloudFile in m_vCloudFiles) {
						string sWalletFileName = aCloudFile.FileName;
						WalletInfo aWalletInfo = FindWallet(sWalletFileName);
						if (aWalletInfo == null) {
							aWalletInfo = new WalletInfo(this, Path.Combine(App.Singleton.MyDocumentsPath, sWalletFileName));
							aWalletInfo.CloudFile = aCloudFile;
							_Insert(aWalletInfo);
						}
					}
				}

				//
				// Remove wallets that are no longer available as local file or as cloud file
				//

				for (int i = 0; i < m_vWalletList.Count; ) {
					WalletInfo aExistingWalletInfo = m_vWalletList[i];
					// An entry stays while it exists either locally or in the cloud; a cloud-only
					// wallet has IsAvailable false but a CloudFile, so it is kept.
					if (!aExistingWalletInfo.IsAvailable && aExistingWalletInfo.CloudFile == null) {
						m_vWalletList.RemoveAt(i);
					}
					else {
						i++;
					}
				}
			}
			catch (Exception) {
			}

			// Raised even when the refresh threw, so listeners always redraw after a refresh
			// attempt.
			OnWalletListChanged(EventArgs.Empty);
		}

		#endregion

		#region --------  Settings  --------

		/// <summary>
		/// Gets or sets whether all file should be shown, regardless of the Galvira wallet file format.
		/// </summary>
		public bool ShowAllFiles
		{
			get {
				return false;
			}
			set {
				m_aSettings.SetBoolValue(SETTING_SHOWALLFILES, value);
				RefreshWalletList();
			}
		}

		#endregion

		#region --------  Connections  --------

		/// <summary>
		/// Connects the service used for authorizng and optional cloud storage.
		/// </summary>
		/// <param name="aCloud">The service used for authorizng and optional cloud storage.</param>
		public void ConnectCloud(ICloudService aCloud)
		{
			// Switching services first cancels any running operation and unhooks every handler, so
			// completions from the old service cannot change this list.
			if (aCloud != m_aCloud) {
				// Release existing cloud service
				if (m_aCloud != null) {
					CloudCancel();
					m_aCloud.StateChanged -= Cloud_StateChanged;
					m_aCloud.FindAllFilesCompleted -= Cloud_FindAllFilesCompleted;
					m_aCloud.PullFileCompleted -= Cloud_PullFileCompleted;
					m_aCloud.PushFileCompleted -= Cloud_PushFileCompleted;
					m_aCloud.DeleteFileCompleted -= Cloud_DeleteFileCompleted;
					m_aCloud.CloudFilesChanged -= Cloud_CloudFilesChanged;
					m_aCloud = null;
				}

				// Take over cloud service
				m_aCloud = aCloud;
				// The cached listing belongs to the previous service and is dropped whenever the
				// service changes, including a switch to none.
				m_vCloudFiles = null;
				if (m_aCloud != null) {
					m_aCloud.StateChanged += Cloud_StateChanged;
					m_aCloud.FindAllFilesCompleted += Cloud_FindAllFilesCompleted;
					m_aCloud.PullFileCompleted += Cloud_PullFileCompleted;
					m_aCloud.PushFileCompleted += Cloud_PushFileCompleted;
					m_aCloud.DeleteFileCompleted += Cloud_DeleteFileCompleted;
					m_aCloud.CloudFilesChanged += Cloud_CloudFilesChanged;
				}

				// The service name is stored so the constructor can recreate the same service on
				// the next start; "NONE" stands for no service.
				m_aSettings.SetValue(SETTING_CLOUDSERVICE, (m_aCloud != null) ? m_aCloud.Name : "NONE");
			}

			// Raised and refreshed even when the same service is passed again, so calling this
			// also forces a UI update.
			OnCloudAuthorizedChanged(EventArgs.Empty);
			RefreshWalletList();
		}

		/// <summary>
		/// Gets the service used for authorizng and optional cloud storage.
		/// </summary>
		public ICloudService Cloud
		{
			get {
				return m_aCloud;
			}
		}

		/// <summary>
		/// Gets whether cloud storage is available.
		/// </summary>
		public bool CloudAvailable
		{
			get {
				return (m_aCloud != null && m_aCloud.State != CloudState.None && m_aCloud.State != CloudState.Disposed);
			}
		}

		/// <summary>
		/// Gets whether cloud storage is authorized.
		/// </summary>
		public bool CloudAuthorized
		{
			get {
				return (m_aCloud != null && m_aCloud.State == CloudState.Authorized);
			}
		}

		/// <summary>
		/// Gets whether the cloud files list is available.
		/// </summary>
		public bool CloudHaveFileInfos
		{
			get {
				return (m_vCloudFiles != null);
			}
		}

		/// <summary>
		/// Starts an operation to find all cloud files.
		/// </summary>
		/// <returns>Returns true on success, otherwise returns false.</returns>
		public bool CloudStartFindAllFiles()
		{
			if (!CloudAuthorized) {
				return false;
			}

			try {
				return m_aCloud.FindAllFiles();
			}
			catch (Exception) {
				return false;
			}
		}

		/// <summary>
		/// Starts an operation to pull a file from cloud storage to local storage.
		/// </summary>
		/// <param name="aWalletInfo">The wallet info of the file to pull.</param>
		/// <returns>Returns true on success, otherwise returns false.</returns>
		public bool CloudStartPullFile(WalletInfo /*!*/ aWalletInfo)
		{
			if (!CloudAuthorized) {
				return false;
			}

			try {
				// The wallet is remembered before the call so the completion handler can find it;
				// it is cleared again if starting the pull throws.
				m_aCloudWalletInfo = aWalletInfo;
				m_aCloud.PullFile(aWalletInfo.FilePath);
				return true;
			}
			catch (Exception) {
				m_aCloudWalletInfo = null;
				return false;
			}
		}

		/// <summary>
		/// Starts an operation to push a file from local storage to cloud storage.
		/// </summary>
		/// <param name="aWalletInfo">The wallet info of the file to push.</param>
		/// <returns>Returns true on success, otherwise returns false.</returns>
		public bool CloudStartPushFile(WalletInfo /*!*/ aWalletInfo)
		{
			if (!CloudAuthorized) {
				return false;
			}

			try {
				// Same bookkeeping as for a pull: the pending wallet is set first and cleared when
				// the push cannot be started.
				m_aCloudWalletInfo = aWalletInfo;
				m_aCloud.PushFile(aWalletInfo.FilePath);
				return true;
			}
			catch (Exception) {
				m_aCloudWalletInfo = null;
				return false;
			}
		}

		/// <summary>
		/// Cancels an asynchronous operation if one is running.
		/// </summary>
		public void CloudCancel()
		{
			if (m_aCloud != null) {
				switch (m_aCloud.State) {
				case CloudState.Authorizing:
				case CloudState.FindingAllFiles:
				case CloudState.PushingFile:
				case CloudState.PullingFile:
				case CloudState.DeletingFile:
					m_aCloud.Cancel();
					break;
				}
			}
		}

		#endregion

		#region --------  Cloud events  --------

		/// <summary>
		/// Called when the state of the cloud service has changed.
		/// </summary>
		private void Cloud_StateChanged(object sender, EventArgs e)
		{
			// Cloud events may arrive on another thread; all handlers marshal through the invoker
			// so the list and events are only touched on the UI thread.
			m_fnInvoker(() => {
				// Forget the cloud files when the cloud service is disconnected
				if (m_aCloud.State == CloudState.None) {
					m_vCloudFiles = null;
					RefreshWalletList();
				}

				OnCloudAuthorizedChanged(EventArgs.Empty);
			});
		}

		/// <summary>
		/// Called when an asynchronous operation to find all files has completed.
		/// </summary>
		private void Cloud_FindAllFilesCompleted(object sender, CloudFindAllFilesAsyncCompletedEventArgs e)
		{
			m_fnInvoker(() => {
				//
				// Save stuff
				//

				CloudFile[] vCloudFiles = e.Files;
				// A null file array leaves m_vCloudFiles null, which CloudHaveFileInfos reports as
				// no cloud listing rather than an empty one.
				m_vCloudFiles = (vCloudFiles != null) ? new List<CloudFile /*!*/>(vCloudFiles) : null;
				RefreshWalletList();

				//
				// Fire Events
				//

				OnCloudFindAllFilesCompleted(e);
				OnAsyncCompleted(e);
			});
		}

		/// <summary>
		/// Called when an asynchronous operation to pull a file has completed.
		/// </summary>
		private void Cloud_PullFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			m_fnInvoker(() => {
				//
				// Save stuff
				//

				WalletInfo aWalletInfo = m_aCloudWalletInfo;
				m_aCloudWalletInfo = null;

				// Note: Store the modified time of the newly downloaded file
				if (!e.Cancelled && e.Error == null) {
					CloudFile aCloudFile = aWalletInfo.CloudFile;
					if (aCloudFile != null) {
						aWalletInfo.ModifiedTime = aCloudFile.Modified;
					}
					OnWalletListChanged(EventArgs.Empty);
				}

				//
				// Fire Events
				//

				if (!e.Cancelled && e.Error == null) {
					// The pulled wallet is passed as UserState so listeners know which file
					// arrived; this event is only raised on success, while AsyncCompleted is
					// raised in every case.
					OnCloudPullCompleted(new AsyncCompletedEventArgs(null, false, aWalletInfo));
				}
				OnAsyncCompleted(e);
			});
		}

		/// <summary>
		/// Called when an asynchronous operation to push a file has completed.
		/// </summary>
		private void Cloud_PushFileCompleted(object sender, CloudPushFileAsyncCompletedEventArgs e)
		{
			m_fnInvoker(() => {
				//
				// Save stuff
				//

				WalletInfo aWalletInfo = m_aCloudWalletInfo;
				m_aCloudWalletInfo = null;

				// Note: Save cloud file from push
				if (!e.Cancelled && e.Error == null) {
					CloudFile aCloudFile = e.CloudFile;
					if (aCloudFile != null) {
						// The new cloud entry replaces any earlier one with the same name, keeping
						// a single cloud entry per file name.
						CloudFile aExistingCloudFile = _FindCloudFile(aWalletInfo);
						if (aExistingCloudFile != null) {
							m_vCloudFiles.Remove(aExistingCloudFile);
						}
						m_vCloudFiles.Add(aCloudFile);
						aWalletInfo.CloudFile = aCloudFile;
						aWalletInfo.ModifiedTime = aCloudFile.Modified;
					}
					OnWalletListChanged(EventArgs.Empty);
				}

				//
				// Fire Events
				//

				OnAsyncCompleted(e);
			});
		}

		/// <summary>
		/// Called when an asynchronous operation to delete a file has completed.
		/// </summary>
		private void Cloud_DeleteFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			m_fnInvoker(() => {
				// Save stuff
				if (!e.Cancelled && e.Error == null) {
					OnWalletListChanged(EventArgs.Empty);
				}
					
				// Fire Events
				OnAsyncCompleted(e);
			});
		}

		/// <summary>
		/// Called when the list of cloud files has changed due to an external update.
		/// </summary>
		private void Cloud_CloudFilesChanged(object sender, CloudFilesChangedEventArgs e)
		{
			m_fnInvoker(() => {
				// Save cloud file
				CloudFile[] vCloudFiles = e.Files;
				m_vCloudFiles = (vCloudFiles != null) ? new List<CloudFile /*!*/>(vCloudFiles) : null;
				RefreshWalletList();
			});
		}

		#endregion

		#region --------  Events  --------

		/// <summary>
		/// Is raised asynchronously when any asynchronous operation has completed.
		/// </summary>
		protected virtual void OnAsyncCompleted(AsyncCompletedEventArgs e)
		{
			if (AsyncCompleted != null) AsyncCompleted(this, e);
		}

		/// <summary>
		/// Raises the WalletListChanged event.
		/// </summary>
		internal virtual void OnWalletListChanged(EventArgs e)
		{
			if (WalletListChanged != null) WalletListChanged(this, e);
		}

		/// <summary>
		/// Raises the CloudAuthorizedChanged event.
		/// </summary>
		protected virtual void OnCloudAuthorizedChanged(EventArgs e)
		{
			if (CloudAuthorizedChanged != null) CloudAuthorizedChanged(this, e);
		}

		/// <summary>
		/// Raises the CloudPullCompleted event.
		/// </summary>
		protected virtual void OnCloudPullCompleted(AsyncCompletedEventArgs e)
		{
			if (CloudPullCompleted != null) CloudPullCompleted(this, e);
		}

		/// <summary>
		/// Raises the CloudFindAllFilesCompleted event.
		/// </summary>
		protected virtual void OnCloudFindAllFilesCompleted(AsyncCompletedEventArgs e)
		{
			if (CloudFindAllFilesCompleted != null) CloudFindAllFilesCompleted(this, e);
		}
		
		#endregion

		#region --------  Memory  --------

		/// <summary>
		/// Remembers the wallet that was last loaded.
		/// </summary>
		/// <param name="aWallet">The wallet that was last loaded.</param>
		internal void SetLastWallet(WalletInfo /*!*/ aWallet)
		{
			// A null file name is not stored, so the previous last-wallet setting stays.
			if (aWallet.FileName != null) {
				m_aSettings.SetValue(SETTING_LASTWALLET, aWallet.FileName);
			}
		}

		/// <summary>
		/// Gets the modified time of the specified wallet file. Returns DateTime.MinValue if unknown.
		/// </summary>
		/// <param name="sWalletFilePath">The file of the wallet for which to return the modified time.</param>
		/// <returns>Returns the last modification time of the specified wallet file.</returns>
		internal DateTime GetModifiedTime(string /*!*/ sWalletFilePath)
		{
			// DateTime.MinValue marks a file with no stored time.
			DateTime tModifiedTime = DateTime.MinValue;

			if (m_vModifiedTimes.ContainsKey(sWalletFilePath)) {
				tModifiedTime = m_vModifiedTimes[sWalletFilePath];
			}

			return tModifiedTime;
		}

		/// <summary>
		/// Sets the modified time of the specified wallet file.
		/// </summary>
		/// <param name="sWalletFilePath">The file of the wallet for which to set the modified time.</param>
		/// <param name="tModifiedTime">The last modification time of the specified wallet file.</param>
		internal void SetModifiedTime(string /*!*/ sWalletFilePath, DateTime tModifiedTime)
		{
			DateTime tOldModifiedTime = GetModifiedTime(sWalletFilePath);
			// Times are kept in UTC so comparison with stored values is not shifted by the local
			// time zone; the file is rewritten only when the time actually changes.
			tModifiedTime = tModifiedTime.ToUniversalTime();
			if (tModifiedTime != tOldModifiedTime) {
				m_vModifiedTimes[sWalletFilePath] = tModifiedTime;
				_SaveModifiedTimes();
			}
		}

		#endregion

		#region --------  Helpers  --------

		/// <summary>
		/// Inserts a new wallet.
		/// </summary>
		/// <param name="aWalletInfo">The wallet info to insert in sorted order.</param>
		private void _Insert(WalletInfo /*!*/ aWalletInfo)
		{
			int nIndex = m_vWalletList.BinarySearch(aWalletInfo);
			if (nIndex < 0) {
				// BinarySearch returns the bitwise complement of the insertion point when the item
				// is missing, so ~nIndex keeps the list sorted; an item that already compares
				// equal is not added again, which keeps one entry per position in the sort order.
				m_vWalletList.Insert(~nIndex, aWalletInfo);
			}
		}

		/// <summary>
		/// Finds the CloudFile for the specified WalletInfo instance.
		/// </summary>
		/// <param name="aWallet">The WalletInfo instance for which to find the CloudFile instance.</param>
		/// <returns>Returns the found CloudFile instance, or returns null if there is no such file.</returns>
		private CloudFile _FindCloudFile(WalletInfo aWallet)
		{
			CloudFile aCloudFile = null;
			if (m_vCloudFiles != null && aWallet != null) {
				string sWalletFileName = aWallet.FileName;
				aCloudFile = m_vCloudFiles.Find((CloudFile aFile) => {
					return (string.Compare(sWalletFileName, aFile.FileName, StringComparison.InvariantCultureIgnoreCase) == 0);
				});
			}

			return aCloudFile;
		}

		/// <summary>
		/// Stores the wallet modified times as a JSON file.
		/// </summary>
		private void _SaveModifiedTimes()
		{
			try {
				JsonValue aModifiedTimesObject = new JsonValue(JsonType.Object);
				foreach (KeyValuePair<string, DateTime> kvp in m_vModifiedTimes) {
					string sFilePath = kvp.Key;
					DateTime tModifiedTime = kvp.Value;
					// Entries whose files no longer exist are left out of the saved file, so
					// deleted or renamed wallets drop out on the next load.
					if (File.Exists(sFilePath)) {
						// The format has whole seconds with a literal Z, so sub-second parts are
						// lost; 2020-05-01 08:30:15.7 is saved as "2020-05-01T08:30:15Z".
						string sModifiedTime = kvp.Value.ToString("yyyy-MM-ddTHH:mm:ssZ");
						aModifiedTimesObject[kvp.Key] = new JsonValue(JsonType.String, sModifiedTime);
					}
				}

				_WriteAllText(m_sWalletListFilePath, aModifiedTimesObject.ToString());
			}
			catch (Exception) {
			}
		}

		/// <summary>
		/// Restores the wallet modified times from a JSON file.
		/// </summary>
		private void _LoadModifiedTimes()
		{
			try {
				if (File.Exists(m_sWalletListFilePath)) {
					string sAllText = _ReadAllText(m_sWalletListFilePath);
					JsonValue aModifiedTimesObject = JsonValue.Parse(sAllText);
					IDictionary<string /*!*/, JsonValue /*!*/> vObject = aModifiedTimesObject.ValueAsObject;
					foreach (KeyValuePair<string, JsonValue> kvp in vObject) {
						string sFilePath = kvp.Key;
						string sModifiedTime = kvp.Value.ValueAsString;
						// Parsing uses the same pattern as saving; a bad entry throws and the
						// remaining entries are not loaded.
						DateTime tModifiedTime = DateTime.ParseExact(sModifiedTime, "yyyy-MM-ddTHH:mm:ssZ", null);
						m_vModifiedTimes[sFilePath] = tModifiedTime.ToUniversalTime();
					}
				}
			}
			catch (Exception) {
			}
		}

		/// <summary>
		/// Reads the specified file and returns its contents as a string.
		/// </summary>
		/// <param name="sFilePath">The file to read.</param>
		/// <returns>Returns the file contents.</returns>
		private static string _ReadAllText(string /*!*/ sFilePath)
		{
			using (StreamReader aFile = File.OpenText(sFilePath)) {
				return aFile.ReadToEnd();
			}
		}

		/// <summary>
		/// Writes the specified string to the specified file.
		/// </summary>
		/// <param name="sFilePath">The file to write.</param>
		/// <param name="sAllText">The text to write into the file.</param>
		private static void _WriteAllText(string /*!*/ sFilePath, string /*!*/ sAllText)
		{
			using (StreamWriter aFile = File.CreateText(sFilePath)) {
				aFile.Write(sAllText);
			}
		}

		#endregion

		#region --------  IList<WalletInfo> implementation  --------

		/// <summary>
		/// IList method.
		/// </summary>
		public int IndexOf(WalletInfo /*!*/ aItem)
		{
			return m_vWalletList.IndexOf(aItem);
		}

		/// <summary>
		/// IList method.
		/// </summary>
		public void Insert(int nIndex, WalletInfo /*!*/ aItem)
		{
			// The list is read-only to callers; entries change only through the manager's own
			// methods so sorting and file state stay in step.
			throw new NotSupportedException();
		}

		/// <summary>
		/// IList method.
		/// </summary>
		public void RemoveAt(int nIndex)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// IList method.
		/// </summary>
		public WalletInfo this[int nIndex]
		{
			get {
				return m_vWalletList[nIndex];
			}
			set {
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// IList method.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return m_vWalletList.GetEnumerator();
		}

		/// <summary>
		/// ICollection<WalletInfo> method.
		/// </summary>
		public void Add(WalletInfo /*!*/ aItem)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// ICollection<WalletInfo> method.
		/// </summary>
		public void Clear()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// ICollection<WalletInfo> method.
		/// </summary>
		public bool Contains(WalletInfo /*!*/ aItem)
		{
			return m_vWalletList.Contains(aItem);
		}

		/// <summary>
		/// ICollection<WalletInfo> method.
		/// </summary>
		public void CopyTo(WalletInfo /*!*/[] /*!*/ vArray, int nArrayIndex)
		{
			m_vWalletList.CopyTo(vArray, nArrayIndex);
		}

		/// <summary>
		/// ICollection<WalletInfo> method.
		/// </summary>
		public int Count
		{
			get {
				return m_vWalletList.Count;
			}
		}

		/// <summary>
		/// ICollection<WalletInfo> method.
		/// </summary>
		public bool IsReadOnly
		{
			get {
				// Reports read-only because every mutating collection member throws
				// NotSupportedException.
				return true;
			}
		}

		/// <summary>
		/// ICollection<WalletInfo> method.
		/// </summary>
		public bool Remove(WalletInfo /*!*/ aItem)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Gets the enumerator.
		/// </summary>
		System.Collections.Generic.IEnumerator<WalletInfo /*!*/> System.Collections.Generic.IEnumerable<WalletInfo /*!*/>.GetEnumerator()
		{
			return m_vWalletList.GetEnumerator();
		}

		#endregion
	}
}
