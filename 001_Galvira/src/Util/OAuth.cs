/*
 * Runs a three-step OAuth client flow whose progress is held in m_nState.
 * RequestTemporaryCredentials sends a request to the temporary-credential endpoint through a
 * shared WebClient. The completion handler reads the token and secret from the response body,
 * moves to TemporaryCredentials and raises Authorization. The caller then sends the user to
 * BuildAuthorizationUrl and calls RequestToken with the verifier, whose completion moves to
 * Authorized and raises Authorized. Authenticate adds the oauth_* parameters from the stored
 * credentials; only PLAINTEXT signing produces a signature, and other methods throw
 * NotSupportedException. GetTokenSecret and SetTokenSecret save and restore the final pair.
 * DropboxOAuth fixes the endpoints and reads the pair from a callback URL.
 */
using System;
using System.Net;
using System.ComponentModel;
using Galvira.Crypto;
using System.Text;

namespace Galvira.Util
{
    public class OAuth : IDisposable
    {
        public OAuth(string sClientIdentifier, string sClientSecret,
            string sTempCredReqEndPoint, string sResOwnerAuthEndPoint,
            string sTokenReqEndPoint, OAuthSignatureMethod nSignatureMethod)
        {
            m_sClientIdentifier = sClientIdentifier;
            m_sClientSecret = sClientSecret;
            m_sTempCredReqEndPoint = sTempCredReqEndPoint;
            m_sResOwnerAuthEndPoint = sResOwnerAuthEndPoint;
            m_sTokenReqEndPoint = sTokenReqEndPoint;
            m_nSignatureMethod = nSignatureMethod;

            // One WebClient serves both async requests, so its single completion handler must tell
            // them apart by m_nState.
            m_aWebClient = new WebClient();
            m_aWebClient.DownloadStringCompleted += WebClient_DownloadStringCompleted;
        }


        public void Dispose()
        {
            // The Disposed check makes repeated calls do nothing. The state is set directly, so
            // StateChanged is not raised here.
            if (m_nState != OAuthState.Disposed)
            {
                m_sClientIdentifier = null;
                m_sClientSecret = null;
                m_sTempCredReqEndPoint = null;
                m_sResOwnerAuthEndPoint = null;
                m_sTokenReqEndPoint = null;
                m_aWebClient.Dispose();
                m_aWebClient = null;
                m_nState = OAuthState.Disposed;
                m_sCredToken = null;
                m_sCredSecret = null;
                m_sCallbackUri = null;
            }
        }

        // Event when temporary credentials were requested and the authorization can be shown
        public event AsyncCompletedEventHandler Authorization;
        // Event when finally authorized and Token received
        public event AsyncCompletedEventHandler Authorized;
        // Event when State is changed
        public event EventHandler StateChanged;

        public OAuthState State
        {
            get { return m_nState; }
        }

        /// <summary>
        /// Reverses GetTokenSecret. For a token "t&amp;1" and secret "s", the saved form is
        /// "t%261&amp;s"; the split yields ["t%261","s"], and unescaping restores both. A null
        /// argument throws ArgumentNullException, and any count of unescaped '&amp;' other than one
        /// throws ArgumentException.
        /// </summary>
        public void SetTokenSecret(string sTokenSecret)
        {
            if (sTokenSecret == null)
                throw new ArgumentNullException();

            // Token and token secret are separated by &
            var vTokenSecret = sTokenSecret.Split('&');
            if ((vTokenSecret == null) || (vTokenSecret.Length != 2))
                throw new ArgumentException();

            m_sCredToken = Uri.UnescapeDataString(vTokenSecret[0]);
            m_sCredSecret = Uri.UnescapeDataString(vTokenSecret[1]);
            _SetState(OAuthState.Authorized);
        }

        public string GetTokenSecret()
        {
            // Only a completed authorization is exported; temporary credentials are never
            // returned.
            if (m_nState != OAuthState.Authorized)
                return null;
            var sToken = Uri.EscapeDataString(m_sCredToken);
            var sSecret = Uri.EscapeDataString(m_sCredSecret);
            var sTokenSecret = sToken + "&" + sSecret;
            return sTokenSecret;
        }

        // Deletes Temporary Credentials or Token Credentials from Client for new request
        public void DeleteTokenSecret()
        {
            m_sCredToken = null;
            m_sCredSecret = null;
            m_sCallbackUri = null;
            // Returns to Null and raises StateChanged, so listeners also see tokens deleted after
            // a failure or a 401.
            _SetState(OAuthState.Null);
        }

        // Requests temporary oAuth credentials from the server.
        // When the temporary credentials are received, the Authorization event fires.
        public virtual void RequestTemporaryCredentials(string sCallbackUri)
        {
            // The callback is stored before Authenticate so that it is sent as oauth_callback. Old
            // credentials are cleared so that no oauth_token is sent.
            m_sCallbackUri = sCallbackUri;

            m_sCredToken = null;
            m_sCredSecret = null;

            UrlQueryParams vParams = new UrlQueryParams();
            Authenticate("POST", m_sTempCredReqEndPoint, vParams);

            // Request temporary token
            UriBuilder aUriBuilder = new UriBuilder(m_sTempCredReqEndPoint);
            // Setting the query replaces any query already present on the endpoint.
            aUriBuilder.Query = vParams.ToString();
            // The state must change before the request starts, because the completion handler
            // ignores results in any other state.
            _SetState(OAuthState.RequestingTemporaryCredentials);
            m_aWebClient.DownloadStringAsync(aUriBuilder.Uri);
        }

        // Builds the URL where the user confirms the request.
        public virtual string BuildAuthorizationUrl()
        {
            // Valid only between receiving temporary credentials and requesting the token.
            if (m_nState != OAuthState.TemporaryCredentials)
                throw new InvalidOperationException();

            string sParams = "oauth_token=" + Uri.EscapeDataString(m_sCredToken);
            // The callback is appended only when the server did not confirm it; the completion
            // handler clears it on confirmation.
            if (m_sCallbackUri != null)
                sParams += "&oauth_callback=" + Uri.EscapeDataString(m_sCallbackUri);

            // Append additional params from Request Token
            UriBuilder aUriBuilder = new UriBuilder(m_sResOwnerAuthEndPoint);
            string uriParams = aUriBuilder.Query;

            // The Query getter includes the leading '?'. Substring(1) drops it before the text is
            // assigned back. An endpoint query "?a=1" thus becomes "a=1&oauth_token=...", while an
            // empty query or a lone "?" keeps only the OAuth parameters.
            if ((uriParams != null) && (uriParams.Length > 1))
                uriParams = uriParams.Substring(1) + "&" + sParams;
            else
                uriParams = sParams;

            aUriBuilder.Query = uriParams;

            return aUriBuilder.Uri.ToString();
        }

        /// <summary>
        /// Clearing the callback keeps oauth_callback out of this request. The temporary token and
        /// secret still held are sent as oauth_token and used for the signature.
        /// </summary>
        public void RequestToken(string sVerifier)
        {
            if (m_nState != OAuthState.TemporaryCredentials)
                throw new InvalidOperationException();

            m_sCallbackUri = null;

            UrlQueryParams vParams = new UrlQueryParams();
            if (sVerifier != null)
                vParams.Add("oauth_verifier", sVerifier);

            Authenticate("POST", m_sTokenReqEndPoint, vParams);

            UriBuilder aUriBuilder = new UriBuilder(m_sTokenReqEndPoint);
            aUriBuilder.Query = vParams.ToString();
            _SetState(OAuthState.RequestingToken);
            m_aWebClient.DownloadStringAsync(aUriBuilder.Uri);
        }

        // Sets mandatory Url parameters for: temporary credentials, obtain token and accessing
        // a restricted resource.
        public void Authenticate(string sHttpMethod, string sRequestUri,
            UrlQueryParams vParams)
        {
            if (m_sCallbackUri != null)
                vParams.Add("oauth_callback", m_sCallbackUri);

            vParams.Add("oauth_consumer_key", m_sClientIdentifier);
            if (m_sCredToken != null)
                vParams.Add("oauth_token", m_sCredToken);
            vParams.Add("oauth_signature_method",
                _GetSignatureMethodString(m_nSignatureMethod));

            // The switch below throws for every method other than PlainText, so only PlainText
            // requests complete, and they carry no timestamp or nonce.
            if (m_nSignatureMethod != OAuthSignatureMethod.PlainText)
            {
                vParams.Add("oauth_timestamp", "TODO");
                vParams.Add("oauth_nonce", "TODO");
            }

            string sSignature = null;
            switch (m_nSignatureMethod)
            {
                case OAuthSignatureMethod.PlainText:
                    {
                        // PLAINTEXT = percent-encoded({consumer_secret}&{token_secret})
                        var sConsumerSecret = UrlQueryParam.PercentEncode(m_sClientSecret);
                        var sTokenSecret = UrlQueryParam.PercentEncode(m_sCredSecret);
                        // For a consumer secret "abc" and token secret "def" the signature is
                        // "abc&def". The ampersand is always present, even while no token secret
                        // is held yet.
                        sSignature = sConsumerSecret + "&" + sTokenSecret;
                        break;
                    }
                default:
                    // Unsupported signature method!
                    throw new NotSupportedException();
            }

            vParams.Add("oauth_signature", sSignature);
        }

        // Cancels async. request for temporary credentials or request for OAuth Token
        public void Cancel()
        {
            // A cancelled request still reaches the completion handler with Cancelled set, which
            // takes the failure branch.
            m_aWebClient.CancelAsync();
        }

        // Check for an OAuth Unauthorized HTTP Error Code 401
        public bool CheckUnauthorizedError(AsyncCompletedEventArgs e)
        {
            // Only an HTTP protocol error with status 401 counts. Other errors, or no error,
            // return false and keep the credentials.
            if (e.Error != null)
            {
                var aWebException = e.Error as WebException;
                if ((aWebException != null) && (aWebException.Status == WebExceptionStatus.ProtocolError))
                {
                    var aWebResponse = (HttpWebResponse)aWebException.Response;
                    if (aWebResponse.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // This token is now invalid. Delete it.
                        DeleteTokenSecret();
                        return true;
                    }
                }
            }
            return false;
        }

        private void WebClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // IMPORTANT:
            // Don't assume just because this event happened that we're in the
            // correct state, because WebClient and HttpWebRequest don't behave
            // as expected when they are given multiple async requests.

            if ((m_nState != OAuthState.RequestingTemporaryCredentials) && (m_nState != OAuthState.RequestingToken))
                return;

            if (!e.Cancelled && (e.Error == null) && (e.Result != null))
            {
                // The response body is parsed as a query string of oauth_token and
                // oauth_token_secret.
                var vResult = new UrlQueryParams(e.Result);
                m_sCredToken = vResult.GetValue("oauth_token");
                m_sCredSecret = vResult.GetValue("oauth_token_secret");

                switch (m_nState)
                {
                    case OAuthState.RequestingTemporaryCredentials:
                        string sTokenConfirmed = vResult.GetValue("oauth_callback_confirmed");
                        // When the server confirms the callback it is not repeated in the
                        // authorization URL; otherwise BuildAuthorizationUrl appends it.
                        if (sTokenConfirmed == "true")
                            m_sCallbackUri = null;
                        // The state changes before the event fires, so a handler can call
                        // BuildAuthorizationUrl or RequestToken without hitting the state check.
                        _SetState(OAuthState.TemporaryCredentials);
                        OnAuthorization(e);
                        break;
                    case OAuthState.RequestingToken:
                        m_sCallbackUri = null;
                        _SetState(OAuthState.Authorized);
                        OnAuthorized(e);
                        break;
                }
            }
            else
            {
                // On error this token is invalid. It must be deleted!
                switch (m_nState)
                {
                    case OAuthState.RequestingTemporaryCredentials:
                        {
                            // DeleteTokenSecret drops the state to Null before the event is
                            // raised. Handlers therefore see Null together with the error or the
                            // cancellation in e.
                            DeleteTokenSecret();
                            OnAuthorization(e);
                            break;
                        }
                    case OAuthState.RequestingToken:
                        DeleteTokenSecret();
                        OnAuthorized(e);
                        break;
                }
            } // if Result
        }

        protected virtual void OnAuthorization(AsyncCompletedEventArgs e)
        {
            if (Authorization != null)
                Authorization(this, e);
        }

        protected virtual void OnAuthorized(AsyncCompletedEventArgs e)
        {
            if (Authorized != null)
                Authorized(this, e);
        }

        protected virtual void OnStateChanged(EventArgs e)
        {
            if (StateChanged != null)
                StateChanged(this, e);
        }

        private void _SetState(OAuthState nNewState)
        {
            // StateChanged is raised only on a real transition; setting the same state again does
            // nothing.
            if (nNewState != m_nState)
            {
                m_nState = nNewState;
                OnStateChanged(EventArgs.Empty);
            }
        }

        private static string _GetSignatureMethodString(OAuthSignatureMethod nSignatureMethod)
        {
            // An enum value outside the three cases returns null.
            string sSignatureMethod = null;
            switch (nSignatureMethod)
            {
                case OAuthSignatureMethod.PlainText:
                    sSignatureMethod = "PLAINTEXT";
                    break;
                case OAuthSignatureMethod.HMacSha1:
                    sSignatureMethod = "HMAC-SHA1";
                    break;
                case OAuthSignatureMethod.RsaSha1:
                    sSignatureMethod = "RSA-SHA1";
                    break;
            }
            return sSignatureMethod;
        }

        private string m_sClientIdentifier;
        private string m_sClientSecret;
        private string m_sTempCredReqEndPoint;
        private string m_sResOwnerAuthEndPoint;
        private string m_sTokenReqEndPoint;
        private OAuthSignatureMethod m_nSignatureMethod;

        private WebClient m_aWebClient;

        private OAuthState m_nState;
        /// <summary>
        /// Holds the temporary token after the first step and the final token after the second.
        /// </summary>
        private string m_sCredToken;
        private string m_sCredSecret;
        private string m_sCallbackUri;
    }


    /// <summary>
    /// Fixes the service's three endpoints and PLAINTEXT signing. It adds connect URLs built from
    /// the client identifier and a 32-bit value derived from the client secret.
    /// </summary>
    public class DropboxOAuth : OAuth
    {
        public DropboxOAuth(string sClientIdentifier, string sClientSecret)
            : base(
            sClientIdentifier, sClientSecret,
            "https://api.dropbox.com/1/oauth/request_token",
            "https://www.dropbox.com/1/oauth/authorize",
            "https://api.dropbox.com/1/oauth/access_token",
            OAuthSignatureMethod.PlainText)
        {
            // The base keeps its identifier private, so this class stores its own copy for the URL
            // builders.
            m_sClientIdentifier = sClientIdentifier;

            // Last four bytes of the SHA-1 hash of the client secret.
            var vData = Encoding.UTF8.GetBytes(sClientSecret);
            var aHash = new CrySHA1();
            aHash.HashCore(vData, 0, vData.Length);
            var vHash = aHash.HashFinal();
            int nLen = vHash.Length;
            // The last four hash bytes are packed big-endian into one uint. Bytes 0x12, 0x34,
            // 0xAB, 0x0F give 0x1234AB0F.
            m_nClientSecretHash = ((uint)vHash[nLen - 4] << 24)
                + ((uint)vHash[nLen - 3] << 16)
                + ((uint)vHash[nLen - 2] << 8)
                + (uint)vHash[nLen - 1];
        }


        // Dropbox Login app with oAuth Token/Secret: dbapi-1
        public string BuildDropboxConnectAppUrl()
        {
            // Open Dropbox app with token and secret
            string sUrl = String.Format("dbapi-1://1/connect?k={0}&s={1:X8}",
                m_sClientIdentifier, m_nClientSecretHash);
            return sUrl;
        }

        // Dropbox Login to oAuth authrorization screen with client/app token and secret.
        // Token / Secret returned to this app.
        public string BuildDropboxConnectUrl()
        {
            // Open Dropbox web page with token and secret
            string sUrl = String.Format("https://www.dropbox.com/1/connect_login?k={0}&s={1:X8}",
                m_sClientIdentifier, m_nClientSecretHash);
            return sUrl;
        }

        // After user has logged in to Dropbox app or oAuth page, this gets the token by secret.
        // Call this whenever user returns from oAuth login page.
        // Results:
        // No: User didn't authorize. Request another authorization.
        // Yes: User did authorize.
        public bool ProcessDropboxCallbackUrl(string sUrl)
        { 
            if ((sUrl == null) || (sUrl == ""))
                return false;

            try
            {
                var aUri = new Uri(sUrl);
                string sQuery = aUri.Query;
                if ((sQuery != null) && (sQuery != "") && (sQuery[0] == '?'))
                {
                    var nameValues = new UrlQueryParams(sQuery.Substring(1));
                    string sToken = nameValues.GetValue("oauth_token");
                    string sSecret = nameValues.GetValue("oauth_token_secret");

                    if ((sToken != null) && (sToken != "") && (sSecret != null) && (sSecret != ""))
                    {
                        SetDropboxTokenSecret(sToken, sSecret);
                        return true;
                    }
                }
            }
            catch
            { }

            return false;
        }

        /// <summary>
        /// Escaping first means a '&amp;' inside either value cannot add a third part to the split
        /// in SetTokenSecret, which would throw ArgumentException.
        /// </summary>
        public void SetDropboxTokenSecret(string sToken, string sSecret)
        {
            // Token and token secret are escaped, then separated by &
            sToken = Uri.EscapeDataString(sToken);
            sSecret = Uri.EscapeDataString(sSecret);
            SetTokenSecret(sToken + "&" + sSecret);
        }

        private string m_sClientIdentifier;
        private uint m_nClientSecretHash;
    }

}
