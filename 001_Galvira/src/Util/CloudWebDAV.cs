using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Galvira.AppBase;
using Galvira.Crypto;



namespace Galvira.Util
    {
   /// <summary>
   /// Implements WebDAV file sub-services. This class uses the async
   /// programming model from WebRequest.
   /// </summary>
   public class CloudWebDAV : ICloudService, IDisposable
      {
      //----------------------------------------
      // Constants
      //----------------------------------------

      const string SETTINGNAME_URL = "CloudWebDAV_URL";
      const string SETTINGNAME_USERNAME = "CloudWebDAV_UserName";
      const string SETTINGNAME_PASSWORD = "CloudWebDAV_Password";
      const string SETTINGNAME_DOMAIN = "CloudWebDAV_Domain";
      const string SETTINGNAME_IGNORESSL = "CloudWebDAV_IgnoreSsl";

      public const string SERVICENAME = "WebDAV";


      //----------------------------------------
      // Public events
      //----------------------------------------

      public event EventHandler StateChanged;
      public event EventHandler<CloudFindAllFilesAsyncCompletedEventArgs> FindAllFilesCompleted;
      public event AsyncCompletedEventHandler PullFileCompleted;
      public event EventHandler<CloudPushFileAsyncCompletedEventArgs> PushFileCompleted;
      public event AsyncCompletedEventHandler DeleteFileCompleted;
      public event EventHandler<CloudFilesChangedEventArgs> CloudFilesChanged;


      //----------------------------------------
      // Private fields
      //----------------------------------------

      CloudState m_nState;
      string m_sErrorText;

      HttpWebRequest m_aHttpRequest;
      bool m_fCancelled;

      RemoteCertificateValidationCallback m_fnCertificateValidationCallback;

      Uri m_aBaseUrl;
      bool m_fIgnoreSsl;
      NetworkCredential m_aCredential;
      CrySimpleCrypt m_aCrypt;
      AppSettings m_aSettings;


      //----------------------------------------
      // Shared constructor
      //----------------------------------------

      static CloudWebDAV()
         {
         // Process-wide setting: PUT bodies go out straight away instead of waiting for a 100
         // Continue reply. It affects every HttpWebRequest in the process, not just this class.
         ServicePointManager.Expect100Continue = false;
         }


      //----------------------------------------
      // Constructors
      //----------------------------------------

      /// <summary>
      /// Initializes a new instance of the <see cref="CloudWebDAV"/> class.
      /// </summary>
      public CloudWebDAV(
         string sSettingsPassword
         )
         {
         // Initialize our encryption for reading/writing credentials
         m_aCrypt = new CrySimpleCrypt();
         m_aCrypt.SetPassword(sSettingsPassword);

         // Read the cloud settings
         m_aSettings = App.Singleton.Settings;
         m_aBaseUrl = _MakeWebDAVUrl(_GetSettingsValue(SETTINGNAME_URL));
         // The ignore-SSL flag is stored as a plain bool, not encrypted.
         m_fIgnoreSsl = m_aSettings.GetBoolValue(SETTINGNAME_IGNORESSL, false);
         string sUserName = _GetSettingsValue(SETTINGNAME_USERNAME);
         string sPassword = _GetSettingsValue(SETTINGNAME_PASSWORD);
         string sDomain = _GetSettingsValue(SETTINGNAME_DOMAIN);
         m_aCredential = _MakeCredentials(sUserName, sPassword, sDomain);

         // Set our initial state
         m_nState = m_aBaseUrl != null ? CloudState.Authorized : CloudState.NotAuthorized;
         }

      #region IDisposable

      /// <summary>
      /// Releases unmanaged and - optionally - managed resources.
      /// </summary>
      public void Dispose()
         {
         // Repeated calls do nothing. The first call raises StateChanged once with Disposed.
         if (m_nState != CloudState.Disposed)
            {
            m_aBaseUrl = null;
            m_fIgnoreSsl = false;
            m_aCredential = null;
            m_aCrypt = null;
            m_aSettings = null;
            State = CloudState.Disposed;
            }
         }
      #endregion


      /// <summary>
      /// Stores the given credentials.
      /// </summary>
      public void StoreCredentials(
         string sURL,
         string sUserName,
         string sPassword,
         string sDomain,
         bool fIgnoreSsl
         )
         {
         // We'll save off the new values that the user entered
         m_aBaseUrl = _MakeWebDAVUrl(sURL);
         m_aCredential = _MakeCredentials(sUserName, sPassword, sDomain);
         m_fIgnoreSsl = fIgnoreSsl;

         // Save them into our persistent settings
         _SetSettingsValue(SETTINGNAME_URL, m_aBaseUrl != null ? m_aBaseUrl.AbsoluteUri : null);
         _SetSettingsValue(SETTINGNAME_USERNAME, sUserName);
         _SetSettingsValue(SETTINGNAME_PASSWORD, sPassword);
         _SetSettingsValue(SETTINGNAME_DOMAIN, sDomain);
         m_aSettings.SetBoolValue(SETTINGNAME_IGNORESSL, fIgnoreSsl);
         // Setting only a URL still counts as Authorized. Credentials are optional.
         State = m_aBaseUrl != null ? CloudState.Authorized : CloudState.NotAuthorized;
         }



      /// <summary>
      /// Gets the WebDAV cloud URL.
      /// </summary>
      public string URL
         {
         get
            {
            return m_aBaseUrl != null ? m_aBaseUrl.AbsoluteUri : null;
            }
         }

      /// <summary>
      /// Gets the WebDAV user name.
      /// </summary>
      public string UserName
         {
         get { return _GetSettingsValue(SETTINGNAME_USERNAME); }
         }

      /// <summary>
      /// Gets the WebDAV password.
      /// </summary>
      public string Password
         {
         get { return _GetSettingsValue(SETTINGNAME_PASSWORD); }
         }

      /// <summary>
      /// Gets the WebDAV domain.
      /// </summary>
      public string Domain
         {
         get { return _GetSettingsValue(SETTINGNAME_DOMAIN); }
         }

      /// <summary>
      /// Gets the Ignore SSL certificate flag.
      /// </summary>
      public bool IgnoreSsl
         {
         get { return m_fIgnoreSsl; }
         }


      //----------------------------------------
      // ICloudService property getters
      //----------------------------------------

      /// <summary>
      /// Gets the name of this cloud service.
      /// </summary>
      public string Name
         {
         get { return SERVICENAME; }
         }


      /// <summary>
      /// Gets the current state of our cloud service.
      /// </summary>
      public CloudState State
         {
         get
            {
            return m_nState;
            }
         private set
            {
            // StateChanged fires only on an actual change. For finished operations it is raised on
            // the thread running the response callback.
            if (value != m_nState)
               {
               m_nState = value;
               OnStateChanged(EventArgs.Empty);
               }
            }
         }


      /// <summary>
      /// Gets the error text from the last operation.
      /// </summary>
      public string ErrorText
         {
         get
            {
            return m_sErrorText;
            }
         }


      /// <summary>
      /// Gets a value indicating whether or not this service supports deletes.
      /// </summary>
      public bool SupportsDeleteFile
         {
         get
            {
            return true;
            }
         }


      //----------------------------------------
      // ICloudService methods
      //----------------------------------------

      /// <summary>
      /// Finds all the files in the Cloud folder.
      /// Results will be returned in a FindAllFilesCompleted event.
      /// </summary>
      /// <returns>Always returns true.</returns>
      public bool FindAllFiles()
         {
         State = CloudState.FindingAllFiles;

         // We do a Depth:1 PROPFIND, which tells the WebDAV server to just return a list of items,
         // with their properties, one level deep.
         m_aHttpRequest = _BeginHttpRequest(m_aBaseUrl, "PROPFIND");
         m_aHttpRequest.Headers.Set("Depth", "1");
         m_aHttpRequest.BeginGetResponse(_FindAllFilesCallback, null);

         return true;
         }


      private void _FindAllFilesCallback(
         IAsyncResult aResult
         )
         {
         var doc = new XmlDocument();
         // With no resolver, DTDs or external entities referenced in the server's XML are not
         // fetched.
         doc.XmlResolver = null;
         CloudFindAllFilesAsyncCompletedEventArgs oEventArgs = null;
         var nNewState = CloudState.Authorized;

         try
            {
            // Get the response, and read all the XML data out of it
            HttpWebResponse aHttpResponse = (HttpWebResponse)m_aHttpRequest.EndGetResponse(aResult);
            using (var stream = aHttpResponse.GetResponseStream())
               doc.Load(stream);

            // Generate the list of files from the PROPFIND
            var files = new List<CloudFile>();
            XmlElement root = doc.DocumentElement;
            // Matching uses the DAV: namespace URI, so the element prefix the server chooses
            // doesn't matter.
            for (XmlElement elResponse = root["response", "DAV:"]; elResponse != null; elResponse = XmlUtil.NextSibling(elResponse))
               {
               // Get the href - the first part of the WebDAV response
               XmlElement elHref = elResponse["href", "DAV:"];
               if (elHref == null)
                  continue;

               // Get the file name
               string sName = Uri.UnescapeDataString(elHref.InnerText);
               if (sName == null  ||  sName == "")
                  continue;

               // We want a file name relative to where we are.
               // WebDAV normally returns this as an absolute URI as the href.
               int nLastSlash = sName.LastIndexOf('/');
               if (nLastSlash == sName.Length-1)         // The last character is a slash - this is a collection
                  continue;        // Ignore collections
               if (nLastSlash >= 0)
                  sName = sName.Substring(nLastSlash+1);

               // Get the properties part of the WebDAV response
               XmlElement elPropstat = elResponse["propstat", "DAV:"];
               XmlElement elProp = elPropstat["prop", "DAV:"];
               if (elProp != null)
                  {
                  XmlElement el;

                  // Get any ETag
                  XmlElement elGetEtag = elProp["getetag", "DAV:"];

                  // Get the last modified time. We expect this in RFC 1123 format, which is
                  // how .NET and any sensible web server should always return it.
                  el = elProp["getlastmodified", "DAV:"];
                  // A response without getlastmodified is dropped entirely, even when it has an
                  // href.
                  if (el != null)
                     {
                     string sModified = el.InnerText;
                     DateTime dtModified;
                     // If parsing fails, dtModified stays default(DateTime). An RFC 1123 "GMT"
                     // value parses to local time, and ToUniversalTime converts it back.
                     DateTime.TryParse(sModified, out dtModified);

                     // Get the file length
                     XmlElement elGetContentLength = elProp["getcontentlength", "DAV:"];
                     string sLength = elGetContentLength != null ? elGetContentLength.InnerText : null;
                     // A missing length is passed as null and falls back to 0.
                     int nLength = Txt.TryParseInt32(sLength, 0);

                     // Save off this file data
                     var file = new CloudFile();
                     file.FileName = sName;
                     // The ETag text is kept as is, quotes included, and serves as the revision
                     // ID.
                     file.RevisionID = elGetEtag != null ? elGetEtag.InnerText : null;
                     file.Modified = dtModified.ToUniversalTime();
                     file.FileSize = nLength;
                     files.Add(file);
                     }
                  }
               }
            oEventArgs = new CloudFindAllFilesAsyncCompletedEventArgs(files.ToArray());
            }
         catch (Exception ex)
            {
            // Notify that we've encountered an error
            var asyncArgs = new AsyncCompletedEventArgs(ex, m_fCancelled, null);
            // On failure the file list is null, and the exception travels in the
            // AsyncCompletedEventArgs.
            oEventArgs = new CloudFindAllFilesAsyncCompletedEventArgs(null, asyncArgs);
            m_sErrorText = ex.Message;
            // Only find failures set ErrorText and a failed state. Push, pull and delete failures
            // return to Authorized.
            nNewState = CloudState.FindAllFilesFailed;
            }

         // Finish up
         _FinishHttpRequest(nNewState);
         OnFindAllFilesCompleted(oEventArgs);
         }


      /// <summary>
      /// Pushes the file from the given local path to the WebDAV server.
      /// Results will be returned in a PushFileCompleted event.
      /// </summary>
      public void PushFile(
         string sLocalFilePath
         )
         {
         State = CloudState.PushingFile;
         var pUrl = _MakeFileUrl(sLocalFilePath);

         // We do a PUT, which tells the WebDAV server to store the entire body under the given URL.
         m_aHttpRequest = _BeginHttpRequest(pUrl, "PUT");
         // The local path is handed on as AsyncState to both the send and the response callback.
         m_aHttpRequest.BeginGetRequestStream(_SendFileDataCallback, sLocalFilePath);
         }

      private void _SendFileDataCallback(
         IAsyncResult aResult
         )
         {
         string sLocalFilePath = (string)aResult.AsyncState;
         try
            {
            // Write the contents of the file to the stream
            using (Stream reqStream = m_aHttpRequest.EndGetRequestStream(aResult))
               {
               // The whole file is held in memory, and AllowWriteStreamBuffering buffers the body
               // again in the request.
               byte[] c_file = File.ReadAllBytes((string)aResult.AsyncState);
               reqStream.Write(c_file, 0, c_file.Length);
               }

            // Now get the HTTP response
            m_aHttpRequest.BeginGetResponse(_PushFileCallback, sLocalFilePath);
            }
         catch (Exception ex)
            {
            // Notify that we've encountered an error
            var asyncArgs = new AsyncCompletedEventArgs(ex, m_fCancelled, null);
            var oEventArgs = new CloudPushFileAsyncCompletedEventArgs(null, asyncArgs);

            // Finish up
            _FinishHttpRequest(CloudState.Authorized);
            OnPushFileCompleted(oEventArgs);
            return;
            }
         }

      private void _PushFileCallback(
         IAsyncResult aResult
         )
         {
         CloudPushFileAsyncCompletedEventArgs oEventArgs = null;
         CloudFile oFileInfo = null;

         try
            {
            // Get the response
            HttpWebResponse aHttpResponse = (HttpWebResponse)m_aHttpRequest.EndGetResponse(aResult);
            string sLocalFilePath = (string)aResult.AsyncState;

            // Get the server time of the upload. We expect this in RFC 1123 format, which is
            // how .NET and any sensible web server should always return it.
            string sDate = aHttpResponse.Headers["Date"];
            DateTime aDateTime;
            // A missing or unparsable Date header leaves default(DateTime). The recorded time is
            // the server's clock, not the local file's.
            DateTime.TryParse(sDate, out aDateTime);
            // The response is closed so its connection goes back to the pool.
            aHttpResponse.Close();


            // All done - send notification that we completed our put
            oFileInfo = new CloudFile();
            oFileInfo.FileName = Path.GetFileName(sLocalFilePath);
            oFileInfo.Modified = aDateTime.ToUniversalTime();
            oEventArgs = new CloudPushFileAsyncCompletedEventArgs(oFileInfo);
            }
         catch (Exception ex)
            {
            // Build our notification of completion
            var asyncArgs = new AsyncCompletedEventArgs(ex, m_fCancelled, null);
            oEventArgs = new CloudPushFileAsyncCompletedEventArgs(null, asyncArgs);
            }

         // Finish up
         _FinishHttpRequest(CloudState.Authorized);
         OnPushFileCompleted(oEventArgs);
         }


      /// <summary>
      /// Pulls the file with the file name of the given local path from the WebDAV server
      /// and writes it to that local path.
      /// Results will be returned in a PullFileCompleted event.
      /// </summary>
      public void PullFile(
         string sLocalFilePath
         )
         {
         State = CloudState.PullingFile;
         var pUrl = _MakeFileUrl(sLocalFilePath);

         // We do a GET, which tells the WebDAV server to return the contents of the specified resource.
         m_aHttpRequest = _BeginHttpRequest(pUrl, "GET");
         m_aHttpRequest.BeginGetResponse(_PullFileCallback, sLocalFilePath);
         }

      private void _PullFileCallback(
         IAsyncResult aResult
         )
         {
         AsyncCompletedEventArgs oEventArgs = null;

         try
            {
            // Get the response
            HttpWebResponse aHttpResponse = (HttpWebResponse)m_aHttpRequest.EndGetResponse(aResult);
            // ContentLength is -1 when the server sends no length. The size is only the starting
            // capacity, and the MemoryStream grows as needed.
            int nSize = (int)aHttpResponse.ContentLength;
            if (nSize <= 0)
               nSize = 128000;   // Can happen due to chunking

            // Read the file into a buffer
            var stream = new MemoryStream(nSize);
            using (Stream respStream = aHttpResponse.GetResponseStream())
               {
               var buffer = new Byte[128000];
               for (;;)
                  {
                  int nBytesRead = respStream.Read(buffer, 0, buffer.Length);
                  if (nBytesRead == 0)
                     break;
                  stream.Write(buffer, 0, nBytesRead);
                  }
               }
            stream.Flush();

            // Now write the buffer to the local file, after the download has completed.
            byte[] c_file = stream.GetBuffer();
            int nLength = (int)stream.Length;
            stream.Close();

            string sLocalFilePath = (string)aResult.AsyncState;
            // The local file is only created after the whole body has arrived. A failed download
            // leaves any existing file untouched.
            using (Stream outStream = File.Create(sLocalFilePath))
               outStream.Write(c_file, 0, nLength);

            // All done - send notification that we completed our get
            oEventArgs = new AsyncCompletedEventArgs(null, false, null);
            }
         catch (Exception ex)
            {
            // Notify that we've encountered an error
            oEventArgs = new AsyncCompletedEventArgs(ex, m_fCancelled, null);
            }

         // Finish up
         _FinishHttpRequest(CloudState.Authorized);
         OnPullFileCompleted(oEventArgs);
         }


      /// <summary>
      /// Sends a DELETE for the given file name in the Cloud folder.
      /// Results will be returned in a DeleteFileCompleted event.
      /// </summary>
      public void DeleteFile(
         string sLocalFilePath
         )
         {
         State = CloudState.DeletingFile;

         var pUrl = _MakeFileUrl(sLocalFilePath);

         // We do a DELETE, which tells the WebDAV server to delete the specified resource.
         m_aHttpRequest = _BeginHttpRequest(pUrl, "DELETE");
         m_aHttpRequest.BeginGetResponse(_DeleteFileCallback, sLocalFilePath);
         }

      private void _DeleteFileCallback(
         IAsyncResult aResult
         )
         {
         AsyncCompletedEventArgs oEventArgs = null;

         try
            {
            // Get the response. Since we don't need anything out of it we just
            // close it - but the EndGetResponse does have to be called!
            m_aHttpRequest.EndGetResponse(aResult).Close();

            // All done - send notification that we completed our delete
            oEventArgs = new AsyncCompletedEventArgs(null, false, null);
            }
         catch (Exception ex)
            {
            // Notify that we've encountered an error
            oEventArgs = new AsyncCompletedEventArgs(ex, m_fCancelled, null);
            }

         // Finish up
         _FinishHttpRequest(CloudState.Authorized);
         OnDeleteFileCompleted(oEventArgs);
         }


      /// <summary>
      /// The callback of the aborted request still runs, because EndGetResponse throws. It reports
      /// Cancelled as true since the flag is set before Abort.
      /// </summary>
      public void Cancel()
         {
         // With no request in flight there is nothing to abort, and the flag stays false.
         if (m_aHttpRequest != null)
            {
            m_fCancelled = true;
            m_aHttpRequest.Abort();
            }
         }


      //----------------------------------------
      // Event invocators
      //----------------------------------------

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


      //----------------------------------------
      // Session methods
      //----------------------------------------

      private string _GetSettingsValue(
         string sSettingsName
         )
         {
         // Values are stored encrypted with the settings password. Null means not set and is
         // returned without decrypting.
         string sValue = m_aSettings.GetValue(sSettingsName);
         if (sValue != null)
            sValue = m_aCrypt.Decrypt(sValue);
         return sValue;
         }




      private void _SetSettingsValue(
         string sSettingsName,
         string sValue
         )
         {
         // Null is stored as is, which clears the setting.
         if (sValue != null)
            sValue = m_aCrypt.Encrypt(sValue);
         m_aSettings.SetValue(sSettingsName, sValue);
         }


      private static NetworkCredential _MakeCredentials(
         string sUserName,
         string sPassword,
         string sDomain
         )
         {
         NetworkCredential pCredentials = null;

         // Credentials exist only when both user name and password are non-empty. Otherwise
         // requests go out with no credentials.
         if (sUserName != null && sUserName != "" && sPassword != null && sPassword != "")
            {
            if (sDomain != null && sDomain != "")
               pCredentials = new NetworkCredential(sUserName, sPassword, sDomain);
            else
               pCredentials = new NetworkCredential(sUserName, sPassword);
            }

         return pCredentials;
         }



      private HttpWebRequest _BeginHttpRequest(
         Uri aUrl,
         string sMethod
         )
         {
         // If we have the ignore SSL flag set, and we're calling an HTTPS: URL,
         // then we'll need to add our callback to allow us to ignore the certificate
         // issues - which may mean self-signed, expired, or whatever.
         if (m_fIgnoreSsl  &&  aUrl.Scheme == Uri.UriSchemeHttps)
            {
            // This callback sits on ServicePointManager and applies to the whole process. The same
            // delegate instance is kept in the field so _FinishHttpRequest removes exactly what
            // was added. The single request field means one operation runs at a time.
            m_fnCertificateValidationCallback = _IgnoreServerCertificate;
            ServicePointManager.ServerCertificateValidationCallback += m_fnCertificateValidationCallback;
            }

         // Construct the HttpWebRequest
         HttpWebRequest aHttpRequest = (HttpWebRequest)WebRequest.Create(aUrl);
         aHttpRequest.ProtocolVersion = HttpVersion.Version11;
         aHttpRequest.Method = sMethod;
         aHttpRequest.Credentials = m_aCredential;
         aHttpRequest.AllowWriteStreamBuffering = true;
         aHttpRequest.UserAgent = "Mozilla/5.0 (Galvira.WebDAV)";      // Some servers won't send to requests with no User-Agent, lots to work around there
         // Domain is read back from settings, decrypting each time, so it reflects the last
         // StoreCredentials call.
         aHttpRequest.PreAuthenticate = !String.IsNullOrEmpty(Domain);   // Pre-authenticate only when a domain is given, i.e. for NTLM authentication.

         return aHttpRequest;
         }


      private void _FinishHttpRequest(
         CloudState nNewState
         )
         {
         if (m_fnCertificateValidationCallback != null)
            {
            ServicePointManager.ServerCertificateValidationCallback -= m_fnCertificateValidationCallback;
            m_fnCertificateValidationCallback = null;
            }

         // The cancel flag is reset here so the next operation doesn't report itself as cancelled.
         m_aHttpRequest = null;
         m_fCancelled = false;
         State = nNewState;
         }


      /// <summary>
      /// Makes a well-formed base URL from the URL the user has provided,
      /// making sure it ends with a slash.
      /// </summary>
      private static Uri _MakeWebDAVUrl(
         string sUrl
         )
         {
         // A missing or empty URL yields null, which callers turn into CloudState.NotAuthorized.
         if (string.IsNullOrEmpty(sUrl))
            return null;

         // Make sure the ends with a slash
         if (!sUrl.EndsWith("/"))
            sUrl += "/";

         // Now make sure it has a well-formed URL.
         return new Uri(sUrl);
         }


      private Uri _MakeFileUrl(
         string sLocalFilePath
         )
         {
         // Create the URL from the base URL and file name
         string sFileName = Path.GetFileName(sLocalFilePath);
         try
            {
            // Only the file name is used, so "C:\data\a.txt" becomes "<base>/a.txt". A name that
            // can't form a Uri yields null.
            return new Uri(m_aBaseUrl, sFileName);
            }
         catch
            {
            return null;
            }
         }


      private bool _IgnoreServerCertificate(
         object aSender,
         X509Certificate aCertificate,
         X509Chain aChain,
         SslPolicyErrors nSslPolicyErrors
         )
         {
         // Certificate issues are only ignored for requests to our own WebDAV server
         var aRequest = aSender as WebRequest;
         // The field is read once, so the null check and the Host read see the same value even if
         // Dispose runs meanwhile.
         Uri aBaseUrl = m_aBaseUrl;
         // Only the host is compared, so scheme and port are not checked. While the callback is
         // registered, any request to that host in this process passes certificate validation.
         // Other hosts get the normal result.
         if (aRequest != null  &&  aBaseUrl != null  &&
             String.Equals(aRequest.RequestUri.Host, aBaseUrl.Host, StringComparison.OrdinalIgnoreCase))
            return true;
         return nSslPolicyErrors == SslPolicyErrors.None;
         }


      }
   }
