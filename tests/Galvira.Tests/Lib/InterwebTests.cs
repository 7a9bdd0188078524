using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Galvira.Interweb;
using Galvira.Util;
using Xunit;

namespace Galvira.Tests.Lib
{
	public class InterwebTests : IDisposable
	{
		private HttpListener m_aListener = new HttpListener();
		private string m_sBaseUrl;

		/// <summary>
		/// A server on 127.0.0.1 that answers each request with what it received.
		/// </summary>
		public InterwebTests()
		{
			var aPort = new TcpListener(IPAddress.Loopback, 0);
			aPort.Start();
			int nPort = ((IPEndPoint)aPort.LocalEndpoint).Port;
			aPort.Stop();
			m_sBaseUrl = "http://127.0.0.1:" + nPort + "/";
			m_aListener.Prefixes.Add(m_sBaseUrl);
			m_aListener.Start();
			Task.Run(_Serve);
		}

		public void Dispose()
		{
			m_aListener.Close();
		}

		private async Task _Serve()
		{
			while (m_aListener.IsListening)
			{
				HttpListenerContext aContext;
				try { aContext = await m_aListener.GetContextAsync(); }
				catch (Exception) { return; }
				HttpListenerRequest aRequest = aContext.Request;
				HttpListenerResponse aResponse = aContext.Response;
				string sBody = new StreamReader(aRequest.InputStream, Encoding.UTF8).ReadToEnd();
				if (aRequest.Url.AbsolutePath == "/login")
				{
					aResponse.AppendCookie(new Cookie("session", "s42", "/"));
					aResponse.Redirect(m_sBaseUrl + "app/home");
				}
				else if (aRequest.Url.AbsolutePath == "/missing")
					aResponse.StatusCode = 404;
				aResponse.AddHeader("X-Echo", "yes");
				byte[] vb = Encoding.UTF8.GetBytes(aRequest.HttpMethod + " " + aRequest.Url.PathAndQuery + "|" + aRequest.ContentType
					+ "|" + sBody + "|" + aRequest.Headers["Cookie"] + "|" + aRequest.Headers["Authorization"] + "|" + aRequest.Headers["X-Test"]);
				aResponse.OutputStream.Write(vb, 0, vb.Length);
				aResponse.Close();
			}
		}

		private class TraceClient : HttpClient
		{
			public StringBuilder Trace = new StringBuilder();

			protected override void OnTraceLine(HttpClientTraceEventArgs aEventArgs)
			{
				Trace.AppendLine(aEventArgs.TraceText);
			}
		}

		[Fact]
		public void SessionKeepsCookiesLocationAndCredentials()
		{
			var aClient = new TraceClient();
			var aParams = new UrlQueryParams();
			aParams.Add("user", "max mü");
			aParams.Set("pin", "1");
			aParams.Set("pin", "12&3");
			aClient.HttpPostQuery(m_sBaseUrl + "login", aParams);
			Assert.Equal(m_sBaseUrl + "app/home", aClient.CurrentLocation);

			aClient.SetBearerAuthentication("tok");
			string sPage = aClient.HttpGet("list", aParams);
			Assert.Equal("GET /app/list?user=max%20m%C3%BC&pin=12%263|||session=s42|Bearer tok|", sPage);
			Assert.Contains("POST " + m_sBaseUrl + "login", aClient.Trace.ToString());
			Assert.Equal(200, aClient.LastHttpStatus);
		}

		[Fact]
		public void SendRequestCarriesHeadersBodyAndResponse()
		{
			var aClient = new HttpClient();
			aClient.SetCredentials("u", "p");
			var aRequest = new HttpRequest(m_sBaseUrl + "api", "PUT");
			aRequest.SetPostData(Encoding.UTF8.GetBytes("{\"a\":1}"), "application/json", "utf-8");
			aRequest.AddRequestHeader("X-Test", "1");
			aRequest.SetRequestHeader("X-Test", "2");
			aClient.HttpSendRequest(aRequest, true);

			Assert.Equal(200, aRequest.HttpStatus);
			Assert.Equal("yes", aRequest.GetResponseHeaderValue("X-Echo"));
			Assert.Equal("PUT /api|application/json; charset=utf-8|{\"a\":1}||Basic dTpw|2", Encoding.UTF8.GetString(aRequest.ResponseData));
		}

		[Fact]
		public void HttpErrorThrowsOnlyWhenAsked()
		{
			var aClient = new HttpClient();
			Assert.Throws<WebException>(() => aClient.HttpGet(m_sBaseUrl + "missing"));

			int nStatus;
			Assert.StartsWith("GET /missing", aClient.HttpGet(m_sBaseUrl + "missing", out nStatus));
			Assert.Equal(404, nStatus);

			aClient.ThrowOnHttpError = false;
			aClient.HttpPost(m_sBaseUrl + "missing", "text/plain", "x");
			Assert.Equal(404, aClient.LastHttpStatus);
		}
	}
}
