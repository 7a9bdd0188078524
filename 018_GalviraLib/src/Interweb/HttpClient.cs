using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using Galvira.Util;

namespace Galvira.Interweb
{
	/// <summary>
	/// HTTP client that keeps a session as a browser does: cookies, the current location that
	/// relative URLs resolve against, and the credentials. Every request of the Http* methods
	/// goes through the virtual HttpSendRequest.
	/// </summary>
	public class HttpClient
	{
		private CookieContainer m_aCookies = new CookieContainer();
		private Encoding m_aContentEncoding = new UTF8Encoding(false);
		private string m_sAuthorization;
		private string m_sCurrentLocation;
		private string m_sContentType;
		private string m_sRefresh;
		private int m_nLastHttpStatus;
		private int m_nTimeout = 100000;
		private bool m_fThrowOnHttpError = true;

		public HttpClient()
		{
		}

		/// <summary>
		/// aHttpClientImpl is a platform's own HTTP stack; here the client sends through .NET.
		/// </summary>
		public HttpClient(IHttpClientImpl aHttpClientImpl)
		{
		}

		/// <summary>
		/// Encoding of text bodies, sent and received.
		/// </summary>
		public Encoding ContentEncoding
		{
			get { return m_aContentEncoding; }
			set { m_aContentEncoding = value; }
		}

		/// <summary>
		/// Whether the Http* methods throw a WebException on an HTTP error status.
		/// </summary>
		public bool ThrowOnHttpError
		{
			get { return m_fThrowOnHttpError; }
			set { m_fThrowOnHttpError = value; }
		}

		/// <summary>
		/// Timeout of a request in milliseconds.
		/// </summary>
		public int Timeout
		{
			get { return m_nTimeout; }
			set { m_nTimeout = value; }
		}

		public string UserAgent
		{
			get { return "Mozilla/5.0 (Linux; Android 10) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0 Mobile Safari/537.36"; }
		}

		/// <summary>
		/// URL of the last response, after redirects; relative URLs resolve against it.
		/// </summary>
		public string CurrentLocation
		{
			get { return m_sCurrentLocation; }
		}

		/// <summary>
		/// Content type of the last response.
		/// </summary>
		public string ContentType
		{
			get { return m_sContentType; }
		}

		/// <summary>
		/// The Refresh header of the last response, or null.
		/// </summary>
		public string Refresh
		{
			get { return m_sRefresh; }
		}

		public int LastHttpStatus
		{
			get { return m_nLastHttpStatus; }
		}

		/// <summary>
		/// Basic authentication with every request.
		/// </summary>
		public void SetCredentials(string sUserName, string sPassword)
		{
			m_sAuthorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(sUserName + ":" + sPassword));
		}

		/// <summary>
		/// Bearer token with every request, in place of other credentials.
		/// </summary>
		public void SetBearerAuthentication(string sToken)
		{
			m_sAuthorization = "Bearer " + sToken;
		}

		// ----------------------------------------------------------------------------
		// Requests

		public string HttpGet(string sUrl)
		{
			return _GetString(_Send(sUrl, "GET", null, null, null, null, m_fThrowOnHttpError));
		}

		/// <summary>
		/// The page and its status; an HTTP error status does not throw.
		/// </summary>
		public string HttpGet(string sUrl, out int nHttpStatus)
		{
			HttpRequest aRequest = _Send(sUrl, "GET", null, null, null, null, false);
			nHttpStatus = aRequest.HttpStatus;
			return _GetString(aRequest);
		}

		/// <summary>
		/// GET with the parameters as the URL's query.
		/// </summary>
		public string HttpGet(string sUrl, UrlQueryParams aQueryParams)
		{
			return HttpGet(sUrl + (sUrl.IndexOf('?') < 0 ? "?" : "&") + aQueryParams.ToString());
		}

		public byte[] HttpGetRaw(string sUrl)
		{
			return _Send(sUrl, "GET", null, null, null, null, m_fThrowOnHttpError).ResponseData;
		}

		public XmlDocument HttpGetXml(string sUrl)
		{
			XmlDocument aDocument = new XmlDocument();
			aDocument.Load(new MemoryStream(HttpGetRaw(sUrl)));
			return aDocument;
		}

		/// <summary>
		/// POST of sData, encoded in ContentEncoding.
		/// </summary>
		public string HttpPost(string sUrl, string sContentType, string sData)
		{
			return _GetString(_Send(sUrl, "POST", m_aContentEncoding.GetBytes(sData), sContentType, null, null, m_fThrowOnHttpError));
		}

		/// <summary>
		/// POST of sData, encoded in sCharset, with further request headers.
		/// </summary>
		public string HttpPost(string sUrl, string sContentType, string sData, string sCharset, HttpHeader[] vHeaders)
		{
			byte[] vbData = Encoding.GetEncoding(sCharset).GetBytes(sData);
			if (sContentType.IndexOf("charset", StringComparison.OrdinalIgnoreCase) >= 0)
				sCharset = null;
			return _GetString(_Send(sUrl, "POST", vbData, sContentType, sCharset, vHeaders, m_fThrowOnHttpError));
		}

		/// <summary>
		/// POST of the parameters as a form.
		/// </summary>
		public string HttpPostQuery(string sUrl, UrlQueryParams aQueryParams)
		{
			return _GetString(_PostQuery(sUrl, aQueryParams));
		}

		public byte[] HttpPostQueryRaw(string sUrl, UrlQueryParams aQueryParams)
		{
			return _PostQuery(sUrl, aQueryParams).ResponseData;
		}

		public string HttpPostMultipartFormData(string sUrl, HttpMultipartFormData aFormData)
		{
			return _GetString(_Send(sUrl, "POST", aFormData.ToByteArray(), aFormData.ContentType, null, null, m_fThrowOnHttpError));
		}

		/// <summary>
		/// The parameters as the body of a form.
		/// </summary>
		public byte[] GetQueryData(UrlQueryParams aQueryParams)
		{
			return Encoding.ASCII.GetBytes(aQueryParams.ToString());
		}

		/// <summary>
		/// Sends aRequest with the session's cookies and credentials and stores the response in
		/// it. An HTTP error status throws a WebException if fThrowOnHttpError is set; a failed
		/// connection always throws.
		/// </summary>
		public virtual void HttpSendRequest(HttpRequest aRequest, bool fThrowOnHttpError)
		{
			HttpWebRequest aWebRequest = CreateRequest(aRequest.Url, aRequest.Method);
			foreach (HttpHeader aHeader in aRequest.RequestHeaders)
			{
				switch (aHeader.Name.ToLowerInvariant())
				{
				// These headers are properties of HttpWebRequest.
				case "accept": aWebRequest.Accept = aHeader.Value; break;
				case "content-type": aWebRequest.ContentType = aHeader.Value; break;
				case "user-agent": aWebRequest.UserAgent = aHeader.Value; break;
				case "referer": aWebRequest.Referer = aHeader.Value; break;
				default: aWebRequest.Headers.Add(aHeader.Name, aHeader.Value); break;
				}
			}
			if (aRequest.PostData != null)
			{
				string sContentType = aRequest.PostContentType;
				if (aRequest.PostCharset != null)
					sContentType += "; charset=" + aRequest.PostCharset;
				_WriteData(aWebRequest, aRequest.PostData, sContentType);
			}

			string sResponseType;
			WebHeaderCollection vHeaders;
			int nStatus;
			aRequest.ResponseData = _GetResponse(aWebRequest, out sResponseType, out vHeaders, out nStatus, fThrowOnHttpError);
			aRequest.HttpStatus = nStatus;
			aRequest.ResponseHeaders = vHeaders;
		}

		// ----------------------------------------------------------------------------
		// The steps of a request, for sessions that build their own

		/// <summary>
		/// A request for sUrl (relative to CurrentLocation) with the session's cookies, user
		/// agent, timeout and credentials.
		/// </summary>
		public HttpWebRequest CreateRequest(string sUrl, string sMethod)
		{
			Uri aUri = m_sCurrentLocation != null ? new Uri(new Uri(m_sCurrentLocation), sUrl) : new Uri(sUrl);
			HttpWebRequest aWebRequest = (HttpWebRequest)WebRequest.Create(aUri);
			aWebRequest.Method = sMethod;
			aWebRequest.CookieContainer = m_aCookies;
			aWebRequest.UserAgent = UserAgent;
			aWebRequest.Timeout = m_nTimeout;
			aWebRequest.AllowAutoRedirect = true;
			aWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
			if (m_sAuthorization != null)
				aWebRequest.Headers[HttpRequestHeader.Authorization] = m_sAuthorization;
			TraceLine(sMethod + " " + aUri);
			return aWebRequest;
		}

		/// <summary>
		/// Writes the parameters as the form body of aWebRequest.
		/// </summary>
		public void SetQueryData(HttpWebRequest aWebRequest, UrlQueryParams aQueryParams)
		{
			_WriteData(aWebRequest, GetQueryData(aQueryParams), "application/x-www-form-urlencoded");
		}

		/// <summary>
		/// The body of the response (null if empty) and its content type; an HTTP error status
		/// throws if ThrowOnHttpError is set.
		/// </summary>
		public byte[] GetResponse(HttpWebRequest aWebRequest, out string sContentType)
		{
			WebHeaderCollection vHeaders;
			int nStatus;
			return _GetResponse(aWebRequest, out sContentType, out vHeaders, out nStatus, m_fThrowOnHttpError);
		}

		// ----------------------------------------------------------------------------
		// Tracing

		/// <summary>
		/// Hands a line of trace text to OnTraceLine.
		/// </summary>
		protected void TraceLine(string sText)
		{
			OnTraceLine(new HttpClientTraceEventArgs(sText));
		}

		/// <summary>
		/// Receives the trace of requests and responses; sessions override it to log.
		/// </summary>
		protected virtual void OnTraceLine(HttpClientTraceEventArgs aEventArgs)
		{
		}

		// ----------------------------------------------------------------------------

		private HttpRequest _Send(string sUrl, string sMethod, byte[] vbData, string sContentType, string sCharset, HttpHeader[] vHeaders, bool fThrowOnHttpError)
		{
			HttpRequest aRequest = new HttpRequest(sUrl, sMethod, vHeaders);
			if (vbData != null)
				aRequest.SetPostData(vbData, sContentType, sCharset);
			HttpSendRequest(aRequest, fThrowOnHttpError);
			return aRequest;
		}

		private HttpRequest _PostQuery(string sUrl, UrlQueryParams aQueryParams)
		{
			return _Send(sUrl, "POST", GetQueryData(aQueryParams), "application/x-www-form-urlencoded", null, null, m_fThrowOnHttpError);
		}

		private string _GetString(HttpRequest aRequest)
		{
			return aRequest.ResponseData != null ? m_aContentEncoding.GetString(aRequest.ResponseData) : null;
		}

		private static void _WriteData(HttpWebRequest aWebRequest, byte[] vbData, string sContentType)
		{
			aWebRequest.ContentType = sContentType;
			aWebRequest.ContentLength = vbData.Length;
			using (Stream aStream = aWebRequest.GetRequestStream())
				aStream.Write(vbData, 0, vbData.Length);
		}

		private byte[] _GetResponse(HttpWebRequest aWebRequest, out string sContentType, out WebHeaderCollection vHeaders, out int nStatus, bool fThrowOnHttpError)
		{
			HttpWebResponse aResponse;
			try
			{
				aResponse = (HttpWebResponse)aWebRequest.GetResponse();
			}
			catch (WebException aException)
			{
				// An HTTP error status still has a response, which is kept unless the caller wants
				// the exception.
				aResponse = aException.Response as HttpWebResponse;
				if (aResponse == null || fThrowOnHttpError)
				{
					TraceLine(aException.Message);
					m_nLastHttpStatus = aResponse != null ? (int)aResponse.StatusCode : 0;
					if (aResponse != null)
						aResponse.Dispose();
					throw;
				}
			}

			using (aResponse)
			{
				MemoryStream aData = new MemoryStream();
				using (Stream aStream = aResponse.GetResponseStream())
					aStream.CopyTo(aData);

				nStatus = (int)aResponse.StatusCode;
				sContentType = aResponse.ContentType;
				vHeaders = aResponse.Headers;
				m_nLastHttpStatus = nStatus;
				m_sContentType = sContentType;
				m_sRefresh = aResponse.Headers["Refresh"];
				m_sCurrentLocation = aResponse.ResponseUri.ToString();
				TraceLine("HTTP " + nStatus + " " + sContentType);
				return aData.Length > 0 ? aData.ToArray() : null;
			}
		}
	}
}
