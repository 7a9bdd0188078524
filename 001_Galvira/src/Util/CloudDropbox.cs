/*
 * Implements ICloudService against Dropbox's version-1 REST API, using OAuth-signed requests sent
 * through one shared WebClient. The constructor restores an encrypted access token from app
 * settings, and every OAuth state change saves or deletes that token and maps the OAuth state onto
 * CloudState. Each public operation signs its URL, sets State to a matching busy value, then
 * starts an asynchronous WebClient call. The completion handler checks that State still names that
 * operation, parses the result, returns State to the OAuth-derived value and raises the matching
 * completed event. WebClient rejects a new call while it is busy, so a caller must wait for one
 * completed event before starting the next operation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Galvira.AppBase;
using Galvira.Crypto;
using Galvira.Json;

namespace Galvira.Util
{
	/// <summary>
	/// Dropbox representation of ICloudService
	/// </summary>
	public class CloudDropbox : ICloudService, IDisposable
	{
		// public constants
		public const string SERVICENAME = "Dropbox";

		/// <summary>
		/// Runs the OAuth handshake and signs each request; its state decides State whenever no
		/// operation is running.
		/// </summary>
		private DropboxOAuth						m_aOAuth;
		private WebClient							m_aWebClient;
		/// <summary>
		/// Current operation or authorization status; completion handlers read it to decide whether
		/// a callback belongs to them.
		/// </summary>
		private CloudState							m_nState;
		/// <summary>
		/// Set only when parsing a file listing throws, and shown by
		/// CloudFactory.GetCloudStatusText for the FindAllFilesFailed state.
		/// </summary>
		private string								m_sErrorText;

		// client secret cryption
		private CrySimpleCrypt						m_aCrypt;
		/// <summary>
		/// Store and key under which the encrypted token secret persists between runs; the key
		/// includes the client identifier, so each client identifier keeps its own token.
		/// </summary>
		private AppSettings							m_aSettings;
		private string								m_sSettingName;


		#region  Constructors

		/// <summary>
		/// The client secret doubles as the password for the stored token, so after the secret
		/// changes the stored value cannot be decrypted and the catch below drops it, leaving OAuth
		/// without a restored token.
		/// </summary>
		public CloudDropbox(string sClientIdentifier, string sClientSecret)
		{
			// user secret
			m_aOAuth = new DropboxOAuth(sClientIdentifier, sClientSecret);

			// web client
			m_aWebClient = new WebClient();

			// client secret cryption
			m_aCrypt = new CrySimpleCrypt();
			m_aCrypt.SetPassword(sClientSecret);
			m_aSettings = App.Singleton.Settings;
			m_sSettingName = "Dropbox_TokenSecret_" + sClientIdentifier;

			// Load Access token
			string sTokenSecret = m_aSettings.GetValue(m_sSettingName);
			if (sTokenSecret != null)
			{
				try
				{
					// decrypt
					sTokenSecret = m_aCrypt.Decrypt(sTokenSecret);
					m_aOAuth.SetTokenSecret(sTokenSecret);
				}
				catch (Exception)
				{
					// missing crypto support or changed ClientSecret => forget current Access token and start a new OAuth login 
				}
			}

			// notification of change in OAuth state
			m_aOAuth.StateChanged += this.OAuth_StateChanged;

			// web client events
			m_aWebClient.DownloadStringCompleted += WebClient_DownloadStringCompleted;
			// All completion handlers check m_nState first, so a late callback from an
			// operation that is no longer current is ignored.
			m_aWebClient.UploadDataCompleted += WebClient_UploadDataCompleted;
			m_aWebClient.UploadStringCompleted += WebClient_UploadStringCompleted;
			m_aWebClient.DownloadFileCompleted += WebClient_DownloadFileCompleted;

			// state
			m_nState = _StateFromOAuthState(m_aOAuth.State);
		}

		#endregion

		#region Cleanup

		/// <summary>
		/// A second call does nothing once State is Disposed. State is set last, so listeners see
		/// Disposed only after the fields are nulled, and no operation may be called after that.
		/// </summary>
		public virtual void Dispose()
		{
			if (m_nState != CloudState.Disposed)
			{
				// web client events
				m_aWebClient.DownloadStringCompleted -= WebClient_DownloadStringCompleted;
				m_aWebClient.UploadDataCompleted -= WebClient_UploadDataCompleted;
				m_aWebClient.UploadStringCompleted -= WebClient_UploadStringCompleted;
				m_aWebClient.DownloadFileCompleted -= WebClient_DownloadFileCompleted;
				m_aWebClient.Dispose();
				m_aWebClient = null;

				// cleanup OAuth connection
				m_aOAuth.StateChanged -= this.OAuth_StateChanged;
				m_aOAuth.Dispose();
				m_aOAuth = null;

				// cleanup settings access
				m_aCrypt = null;
				m_aSettings = null;
				m_sSettingName = null;

				//we are done
				State = CloudState.Disposed;
			}
		}

		#endregion

		#region Properties

		public string Name
		{
			get
			{
				return SERVICENAME;
			}
		}

		/// <summary>
		/// The setter raises StateChanged only when the value actually changes, so assigning the
		/// same state twice notifies once.
		/// </summary>
		public CloudState State
		{
			get
			{
				return m_nState;
			}
			private set
			{
				if (value != m_nState)
				{
					m_nState = value;
					OnStateChanged(EventArgs.Empty);
				}
			}
		}

		public string ErrorText
		{
			get
			{
				return m_sErrorText;
			}
		}

		public DropboxOAuth OAuth
		{
			get
			{
				return m_aOAuth;
			}
		}

		public bool SupportsDeleteFile
		{
			get
			{
				return true;
			}
		}
		#endregion

		#region Interface ICloudService
		public event EventHandler StateChanged;

		public event EventHandler<CloudFindAllFilesAsyncCompletedEventArgs> FindAllFilesCompleted;

		public event System.ComponentModel.AsyncCompletedEventHandler PullFileCompleted;

		public event EventHandler<CloudPushFileAsyncCompletedEventArgs> PushFileCompleted;

		public event System.ComponentModel.AsyncCompletedEventHandler DeleteFileCompleted;

		public event EventHandler<CloudFilesChangedEventArgs> CloudFilesChanged;

		/// <summary>
		/// A cancelled call still raises the WebClient completion event with Cancelled set, so the
		/// matching handler restores State and raises its completed event as usual.
		/// </summary>
		public void Cancel()
		{
			if (m_aWebClient.IsBusy)
			{
				m_aWebClient.CancelAsync();
			}
		}

		/// <summary>
		/// Lists the app's sandbox root folder: Authenticate adds the OAuth parameters to
		/// aUrlParams, which then become the query string. Always returns true, and the outcome
		/// arrives through FindAllFilesCompleted.
		/// </summary>
		public bool FindAllFiles()
		{
			UrlQueryParams aUrlParams = new UrlQueryParams();
			string sUrl = "https://api.dropbox.com/1/metadata/sandbox/";

			m_aOAuth.Authenticate("GET", sUrl, aUrlParams);

			// build request url
			UriBuilder aUriBuilder = new UriBuilder(sUrl);
			aUriBuilder.Query = aUrlParams.ToString();

			// State must be set before the call starts, because the completion handler ignores any
			// result while State is not FindingAllFiles.
			State = CloudState.FindingAllFiles;
			m_aWebClient.DownloadStringAsync(aUriBuilder.Uri);

			return true;
		}

		/// <summary>
		/// Only the file name is kept, so the file lands in the sandbox root under that name, and
		/// the whole file is read into memory before the upload starts.
		/// </summary>
		public void PushFile(string sLocalFilePath)
		{
			// get file name
			string sFileName = Path.GetFileName(sLocalFilePath);

			// add oauth parameters
			UrlQueryParams aUrlParams = new UrlQueryParams();
			// The name is percent-escaped as one path segment, e.g. "a b.txt" becomes "a%20b.txt",
			// and the signature is computed over this escaped URL.
			string sUrl = "https://api-content.dropbox.com/1/files_put/sandbox/" + Uri.EscapeDataString(sFileName);
			m_aOAuth.Authenticate("PUT", sUrl, aUrlParams);

			// build request url
			UriBuilder aUriBuilder = new UriBuilder(sUrl);
			aUriBuilder.Query = aUrlParams.ToString();

			State = CloudState.PushingFile;

			// upload data
			byte[] aData = File.ReadAllBytes(sLocalFilePath);
			m_aWebClient.UploadDataAsync(aUriBuilder.Uri, "PUT", aData);
		}

		/// <summary>
		/// Downloads into a fresh temp file and passes both paths as UserState, so the completion
		/// handler replaces the local file only after the download succeeds.
		/// </summary>
		public void PullFile(string sLocalFilePath)
		{
			// get file name
			string sFileName = Path.GetFileName(sLocalFilePath);

			// add oauth parameters
			UrlQueryParams aUrlParams = new UrlQueryParams();
			string sUrl = "https://api-content.dropbox.com/1/files/sandbox/" + Uri.EscapeDataString(sFileName);
			m_aOAuth.Authenticate("GET", sUrl, aUrlParams);

			// build request url
			UriBuilder aUriBuilder = new UriBuilder(sUrl);
			aUriBuilder.Query = aUrlParams.ToString();

			State = CloudState.PullingFile;

			// get temp file name
			string sTempFilePath = Path.GetTempFileName();

			m_aWebClient.DownloadFileAsync(aUriBuilder.Uri, sTempFilePath, new string[] { sTempFilePath, sLocalFilePath });
		}

		/// <summary>
		/// Unlike the file transfers, root and path go into the parameters instead of the URL path,
		/// so Authenticate signs them along with the OAuth values.
		/// </summary>
		public void DeleteFile(string sLocalFilePath)
		{
			// get file name
			string sFileName = Path.GetFileName(sLocalFilePath);

			// add parameters
			UrlQueryParams aUrlParams = new UrlQueryParams();
			string sUrl = "https://api.dropbox.com/1/fileops/delete";
			aUrlParams.Add("root", "sandbox");
			aUrlParams.Add("path", sFileName);
			m_aOAuth.Authenticate("POST", sUrl, aUrlParams);

			// build request url
			UriBuilder aUriBuilder = new UriBuilder(sUrl);
			aUriBuilder.Query = aUrlParams.ToString();

			State = CloudState.DeletingFile;
			// The request is sent as a POST with an empty body, matching the signed method.
			m_aWebClient.UploadStringAsync(aUriBuilder.Uri, "POST", "");
		}
		#endregion

		#region Events OAuth

		/// <summary>
		/// On Authorized the token secret is encrypted with the client-secret password and saved;
		/// on Null the saved value is removed, so the next construction finds no token. Other OAuth
		/// states leave the settings untouched. State is then recomputed, overwriting any busy
		/// value, so a completion that arrives afterwards is ignored by its handler.
		/// </summary>
		private void OAuth_StateChanged(object sender, EventArgs e)
		{
			OAuthState nOAuthState = m_aOAuth.State;
			switch (nOAuthState)
			{
				case OAuthState.Authorized:
					{
						// save Access token in settings
						string sTokenSecret = m_aOAuth.GetTokenSecret();

						// encrypt
						sTokenSecret = m_aCrypt.Encrypt(sTokenSecret);

						// save
						m_aSettings.SetValue(m_sSettingName, sTokenSecret);
					}
					break;

				case OAuthState.Null:
					{
						// no access token yet
						m_aSettings.DeleteValue(m_sSettingName);
					}
					break;
			}

			_UpdateStateFromOAuthState();
		}

		#endregion

		#region Events WebClient
		/// <summary>
		/// Dispatches on the current State; FindAllFiles uses DownloadStringAsync, so a listing
		/// result arrives here.
		/// </summary>
		void WebClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			switch (m_nState)
			{
				case CloudState.DeletingFile:
					_DeletingFileCompleted(e);
					break;

				case CloudState.FindingAllFiles:
					_FindingAllFilesCompleted(e);
					break;
			}
		}

		/// <summary>
		/// Completion of the POST sent by DeleteFile; the response body is not parsed, and
		/// listeners receive the raw WebClient arguments.
		/// </summary>
		void WebClient_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
		{
			if (m_nState != CloudState.DeletingFile)
				return;

			_UpdateStateFromOAuthState();
			OnDeleteFileCompleted(e);
		}

		/// <summary>
		/// CheckUnauthorizedError runs first; if it throws, or JSON parsing fails, that exception
		/// replaces the WebClient error in the event arguments. On success the response metadata
		/// becomes the pushed CloudFile; on cancel or error the CloudFile is null.
		/// </summary>
		void WebClient_UploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
		{
			if (m_nState != CloudState.PushingFile)
				return;

			CloudPushFileAsyncCompletedEventArgs e2 = null;
			CloudFile aCloudFile = null;
			try
			{
				// check for 401 error
				m_aOAuth.CheckUnauthorizedError(e);

				if (!e.Cancelled && e.Error == null && e.Result != null)
				{
					// get JSON result
					string sJson = Encoding.UTF8.GetString(e.Result);
					JsonValue aJsonValue = JsonValue.Parse(sJson);

					aCloudFile = _GetFileInfo(aJsonValue);
				}

				e2 = new CloudPushFileAsyncCompletedEventArgs(aCloudFile, e);
			}
			catch (Exception ex)
			{
				var e3 = new AsyncCompletedEventArgs(ex, false, e.UserState);
				e2 = new CloudPushFileAsyncCompletedEventArgs(null, e3);
			}

			_UpdateStateFromOAuthState();

			OnPushFileCompleted(e2);
		}

		/// <summary>
		/// Moves the temp file over the local path only on success, deleting the old local file
		/// first because File.Move fails when the destination exists. A failure in either step is
		/// reported as the event's error.
		/// </summary>
		void WebClient_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
		{
			if (m_nState != CloudState.PullingFile)
				return;

			try
			{
				// check for 401 error
				m_aOAuth.CheckUnauthorizedError(e);

				if (!e.Cancelled && e.Error == null)
				{
					string[] aFilePaths = (string[])e.UserState;
					string sTempFilePath = aFilePaths[0];
					string sLocalFilePath = aFilePaths[1];

					File.Delete(sLocalFilePath);
					File.Move(sTempFilePath, sLocalFilePath);
				}
			}
			catch (Exception ex)
			{
				e = new AsyncCompletedEventArgs(ex, false, e.UserState);
			}

			_UpdateStateFromOAuthState();
			OnPullFileCompleted(e);
		}
		#endregion

		#region Invoke Events

		protected virtual void OnStateChanged(EventArgs e)
		{
			if (StateChanged != null)
				StateChanged(this, e);
		}

		protected virtual void OnFindAllFilesCompleted(CloudFindAllFilesAsyncCompletedEventArgs e)
		{
			if (FindAllFilesCompleted != null)
				FindAllFilesCompleted(this, e);
		}

		protected virtual void OnPullFileCompleted(AsyncCompletedEventArgs e)
		{
			if (PullFileCompleted != null)
				PullFileCompleted(this, e);
		}

		protected virtual void OnPushFileCompleted(CloudPushFileAsyncCompletedEventArgs e)
		{
			if (PushFileCompleted != null)
				PushFileCompleted(this, e);
		}

		protected virtual void OnDeleteFileCompleted(AsyncCompletedEventArgs e)
		{
			if (DeleteFileCompleted != null)
				DeleteFileCompleted(this, e);
		}

		protected virtual void OnCloudFilesChanged(CloudFilesChangedEventArgs e)
		{
			if (CloudFilesChanged != null)
				CloudFilesChanged(this, e);
		}
		#endregion

		/// <summary>
		/// Called at the end of every operation so State falls back from its busy value to Null,
		/// Authorizing or Authorized.
		/// </summary>
		private void _UpdateStateFromOAuthState()
		{
			State = _StateFromOAuthState(m_aOAuth.State);
		}

		/// <summary>
		/// Folds the three handshake steps into Authorizing; any OAuth state not listed maps to
		/// Null.
		/// </summary>
		static private CloudState _StateFromOAuthState(OAuthState nOAuthState)
		{
			switch (nOAuthState)
			{
				case OAuthState.Null:
					return CloudState.Null;

				case OAuthState.RequestingTemporaryCredentials:
				case OAuthState.TemporaryCredentials:
				case OAuthState.RequestingToken:
					return CloudState.Authorizing;

				case OAuthState.Authorized:
					return CloudState.Authorized;

				default:
					return CloudState.Null;
			}
		}

		private void _DeletingFileCompleted(DownloadStringCompletedEventArgs e)
		{
			_UpdateStateFromOAuthState();
			OnDeleteFileCompleted(e);
		}

		/// <summary>
		/// Builds the list from the response's "contents" array and skips entries whose "is_dir" is
		/// true. A missing contents value or array yields an empty list, while cancellation or a
		/// transport error yields null. Any exception, including one from CheckUnauthorizedError,
		/// sets State to FindAllFilesFailed with its message as ErrorText, and that state stays
		/// until the next State assignment.
		/// </summary>
		private void _FindingAllFilesCompleted(DownloadStringCompletedEventArgs e)
		{
			CloudFindAllFilesAsyncCompletedEventArgs e2 = null;
			try
			{
				// check for 401 error
				m_aOAuth.CheckUnauthorizedError(e);

				if (!e.Cancelled && e.Error == null && e.Result != null)
				{
					List<CloudFile> aCloudFile = new List<CloudFile>();

					// parse JSON
					JsonValue aRoot = JsonValue.Parse(e.Result);
					JsonValue aContents = aRoot["contents"];
					if (aContents != null)
					{
						// get all files in directory
						JsonValue[] entries = aContents.ValueAsArray;
						if (entries != null)
						{
							foreach (JsonValue e3 in entries)
							{
								bool bIsDir = e3["is_dir"].ValueAsBoolean;
								if (!bIsDir)
								{
									CloudFile cf3 = _GetFileInfo(e3);

									aCloudFile.Add(cf3);
								}
							}
						}
					}
					e2 = new CloudFindAllFilesAsyncCompletedEventArgs(aCloudFile.ToArray(), e);
				}
				else
				{
					e2 = new CloudFindAllFilesAsyncCompletedEventArgs(null, e);
				}

				_UpdateStateFromOAuthState();
			}
			catch (Exception ex)
			{
				var e3 = new AsyncCompletedEventArgs(ex, false, e.UserState);
				e2 = new CloudFindAllFilesAsyncCompletedEventArgs(null, e3);

				State = CloudState.FindAllFilesFailed;
				m_sErrorText = ex.Message;
			}

			OnFindAllFilesCompleted(e2);
		}

		/// <summary>
		/// Keeps only the text after the last slash of "path", e.g. "/docs/a.txt" gives "a.txt"; a
		/// path with no slash is used whole, since LastIndexOf returns -1 and nI becomes 0. The
		/// byte count is cast to int.
		/// </summary>
		private static CloudFile _GetFileInfo(JsonValue aFileObject)
		{
			CloudFile cf2 = new CloudFile();
			string sPath = aFileObject["path"].ValueAsString;
			int nI = sPath.LastIndexOf('/') + 1;
			string sFileName = sPath.Substring(nI);
			cf2.FileName = sFileName;
			cf2.FileSize = (int)(aFileObject["bytes"].ValueAsNumber);
			cf2.Modified = _ParseDateTime(aFileObject["modified"].ValueAsString);
			cf2.RevisionID = aFileObject["rev"].ValueAsString;
			return cf2;
		}

		/// <summary>
		/// English month abbreviations in calendar order; an index plus one gives the month number.
		/// </summary>
		private static readonly string[] MONTHS = { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

		// Parse date (www, dd mmm yyyy hh:mm:ss +0000) into DateTime
		private static DateTime _ParseDateTime(string s)
		{
			if (s == null || s == "")
				return DateTime.MinValue;

			DateTime d = DateTime.MinValue;
			try
			{
				// Text that does not match returns DateTime.MinValue. For the month, "Aug" has
				// index 7 and gives month 8, while an unknown name gives 0, which makes the
				// DateTime constructor throw, and the catch again returns MinValue. The result is
				// marked as UTC.
				Regex aRegEx = new Regex(@"^\w\w\w,\s(\d\d?)\s(\w\w\w)\s(\d\d\d\d)\s(\d\d?):(\d\d):(\d\d)\s((\+|-)\d\d\d\d)$");
				Match m = aRegEx.Match(s);
				if (m.Success)
				{
					int nDay = int.Parse(m.Groups[1].Value);
					string sMonth = m.Groups[2].Value;
					int nYear = int.Parse(m.Groups[3].Value);
					int nHour = int.Parse(m.Groups[4].Value);
					int nMin = int.Parse(m.Groups[5].Value);
					int nSec = int.Parse(m.Groups[6].Value);
					string sTimeZone = m.Groups[7].Value;	// NOT USED

					// get Month based on month name
					int nMonth = Array.IndexOf(MONTHS, sMonth) + 1;

					d = new DateTime(nYear, nMonth, nDay, nHour, nMin, nSec, DateTimeKind.Utc);
				}
			}
			catch (Exception)
			{
			}

			return d;
		}
	}
}
