/*
 * Sends FinTS messages to a bank over HTTP or HTTPS and returns the parsed reply. Connect only
 * checks and stores the URL and optional filter and marks the instance connected; no network
 * traffic happens until SendReceive, which requires a prior Connect. SendReceive writes the
 * request through the filter's output stream, POSTs it as text/plain, waits synchronously, and
 * reads the reply through the filter's input stream into a FinMessageBuffer. All instances share
 * one static HttpClient, and failures during the HTTP exchange surface as FinCommServiceException
 * with code ProtocolError.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Galvira.FinTS
{
	/// <summary>
	/// Class which is used to transport FinTS messages over a HTTP connection.
	/// </summary>
	public class FinCommServiceHttp : IFinCommService
	{
    FinCommServiceState m_nState;
    string m_sCommAddress;
    Uri m_aUrl;
    IFinFilter m_aFilter;
    /// <summary>
    /// Shared by every instance and thread, so its handler settings apply to all connections.
    /// </summary>
    static HttpClient g_aHttpClient;

    static FinCommServiceHttp()
    {
      HttpClientHandler aClientHandler = new HttpClientHandler();
      // Redirects are not followed, so a redirect status reaches SendReceive as a non-success code
      // and fails.
      if (aClientHandler.SupportsRedirectConfiguration)
        aClientHandler.AllowAutoRedirect = false;
      aClientHandler.UseCookies = false;   // Do not use cookies to distingiush between client side sessions
      g_aHttpClient = new HttpClient(aClientHandler);
      // This setting is process-wide and also affects other code in the process that relies on
      // ServicePointManager.
      ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
    }

    public string CommAddress
    {
      get { return m_sCommAddress; }
    }

    public string CommAddressSuffix
    {
      get { return null; }	// no support for this anymore
    }

    public FinCommServiceState State
    {
      get { return m_nState; }
    }

    public void Connect(string sCommAddress, string sCommAddressSuffix, IFinFilter aFilter)
    {
      if (sCommAddress == null)
				throw new ArgumentNullException();
      if (sCommAddress.Length == 0)
				throw new ArgumentOutOfRangeException();

			// A second Connect without Disconnect throws; after Disconnect the instance can
			// connect again.
			if (m_nState == FinCommServiceState.Connected)
        throw new System.InvalidOperationException("CommService instance is already connected.");

      try
      {
        m_aUrl = new Uri(sCommAddress);
      }
      catch (UriFormatException ex)
      {
        throw new FinCommServiceException(FinCommServiceExceptionCode.BadCommAddress, "Communications address is not a valid URL.", ex);
      }

      // On a bad scheme the URL is cleared and the state is left as it was.
      if (m_aUrl.Scheme != "http" && m_aUrl.Scheme != "https")
      {
        m_aUrl = null;
        throw new FinCommServiceException(FinCommServiceExceptionCode.BadCommAddress, "Only HTTP and HTTPS protocol schemes are allowed.");
      }

      m_sCommAddress = sCommAddress;
      m_aFilter = aFilter;
      m_nState = FinCommServiceState.Connected;
    }

    public void Disconnect()
    {
      m_nState = FinCommServiceState.Disconnected;
      m_aUrl = null;
      m_aFilter = null;
    }

    public FinMessageBuffer SendReceive(FinMessageBuffer aReqBuf, Action<string> fnAppendTrace)
    {
      if (aReqBuf == null)
				throw new ArgumentNullException();
      if (m_nState == FinCommServiceState.Disconnected)
				throw new System.InvalidOperationException("There is no established connection.");

      // serialize FinMessageBuffer to memory stream
      MemoryStream ms = new MemoryStream();

      Stream os = ms;
      if (m_aFilter != null)
        os = m_aFilter.OutputFilter(os);

      aReqBuf.Write(os);
      // Flush pushes any bytes held by the filter stream into ms before ToArray reads it.
      os.Flush();
      byte[] vReqBuf = ms.ToArray();

      ByteArrayContent content = new ByteArrayContent(vReqBuf);
      content.Headers.ContentType = new MediaTypeHeaderValue("text/plain");

      HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Post, m_aUrl);
      requestMessage.Content = content;
      requestMessage.Headers.ExpectContinue = false;     // to be compatible with HTTP 1.0
      requestMessage.Headers.UserAgent.Add(new ProductInfoHeaderValue("Mozilla", "5.0"));
      requestMessage.Headers.UserAgent.Add(new ProductInfoHeaderValue("(Galvira.FinTS.Core)"));

      Stream ins = null;

      try
      {
        // Blocks the calling thread until the response arrives; Result wraps failures in
        // AggregateException, so transport errors normally reach the general handler below rather
        // than the HttpRequestException one.
        Task<HttpResponseMessage> postTask = FinCommServiceHttp.g_aHttpClient.SendAsync(requestMessage);

        HttpResponseMessage responseMessage = postTask.Result;
        if (!responseMessage.IsSuccessStatusCode)
        {
          // Raised inside the try, so the general handler catches it and throws a new exception
          // with the same message.
          throw new FinCommServiceException(FinCommServiceExceptionCode.ProtocolError, ((int)responseMessage.StatusCode).ToString() + " " + responseMessage.ReasonPhrase);
        }

        Task<Stream> readTask = responseMessage.Content.ReadAsStreamAsync();
        ins = readTask.Result;

        if (m_aFilter != null)
          ins = m_aFilter.InputFilter(ins);

        FinMessageBuffer aRspBuf = FinMessageBuffer.Read(ins);

        return aRspBuf;
      }
      catch (HttpRequestException ex)
      {
        if (fnAppendTrace != null)
        {
          fnAppendTrace("---- HttpRequestException");
          fnAppendTrace(ex.ToString());
        }
        throw new FinCommServiceException(FinCommServiceExceptionCode.ProtocolError, ex.Message, ex);
      }
      catch (Exception ex)
      {
        if (fnAppendTrace != null)
        {
          fnAppendTrace("---- AggregateException");
          fnAppendTrace(ex.ToString());
        }
        // Walks to the innermost exception so the reported message is the root cause rather than
        // the wrapper text.
        while (ex.InnerException != null)
          ex = ex.InnerException;
        throw new FinCommServiceException(FinCommServiceExceptionCode.ProtocolError, ex.Message, ex);
      }
      finally
      {
        // Disposes the response stream, which is the filtered stream when a filter is set, whether
        // parsing succeeded or failed.
        if (ins != null)
        {
          ins.Dispose();
          ins = null;
        }
      }
    }
  }
}
