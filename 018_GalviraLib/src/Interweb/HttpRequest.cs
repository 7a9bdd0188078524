using System;
using System.Collections.Generic;

namespace Galvira.Interweb
{
	/// <summary>
	/// Name and value of an HTTP header.
	/// </summary>
	public class HttpHeader
	{
		public HttpHeader(string sName, string sValue)
		{
			Name = sName;
			Value = sValue;
		}

		public string Name { get; private set; }
		public string Value { get; private set; }
	}

	/// <summary>
	/// One HTTP request for HttpClient.HttpSendRequest, and its response once sent.
	/// </summary>
	public class HttpRequest
	{
		private List<HttpHeader> m_vRequestHeaders = new List<HttpHeader>();

		public HttpRequest(string sUrl, string sMethod, HttpHeader[] vRequestHeaders = null)
		{
			Url = sUrl;
			Method = sMethod;
			if (vRequestHeaders != null)
				m_vRequestHeaders.AddRange(vRequestHeaders);
		}

		public string Url { get; private set; }
		public string Method { get; private set; }

		/// <summary>
		/// The body to send, or null.
		/// </summary>
		public byte[] PostData { get; private set; }

		/// <summary>
		/// The content type of the body as SetPostData got it.
		/// </summary>
		public string PostContentType { get; private set; }

		/// <summary>
		/// The charset sent with the content type, or null.
		/// </summary>
		public string PostCharset { get; private set; }

		/// <summary>
		/// Status code of the response; 0 until sent or if no response came.
		/// </summary>
		public int HttpStatus { get; internal set; }

		/// <summary>
		/// Body of the response; null if it had none.
		/// </summary>
		public byte[] ResponseData { get; internal set; }

		internal System.Net.WebHeaderCollection ResponseHeaders { get; set; }

		internal List<HttpHeader> RequestHeaders
		{
			get { return m_vRequestHeaders; }
		}

		/// <summary>
		/// The body to send as sContentType; a charset, if given, is added to the content type.
		/// </summary>
		public void SetPostData(byte[] vbData, string sContentType, string sCharset = null)
		{
			PostData = vbData;
			PostContentType = sContentType;
			PostCharset = sCharset;
		}

		/// <summary>
		/// Sets the header, replacing any of that name.
		/// </summary>
		public void SetRequestHeader(string sName, string sValue)
		{
			m_vRequestHeaders.RemoveAll(aHeader => String.Equals(aHeader.Name, sName, StringComparison.OrdinalIgnoreCase));
			m_vRequestHeaders.Add(new HttpHeader(sName, sValue));
		}

		/// <summary>
		/// Adds the header beside any of that name.
		/// </summary>
		public void AddRequestHeader(string sName, string sValue)
		{
			m_vRequestHeaders.Add(new HttpHeader(sName, sValue));
		}

		/// <summary>
		/// The response header, or null if the response has none of that name.
		/// </summary>
		public string GetResponseHeaderValue(string sName)
		{
			return ResponseHeaders != null ? ResponseHeaders[sName] : null;
		}
	}

	/// <summary>
	/// A platform's own HTTP stack for HttpClient; without one the client sends through .NET.
	/// </summary>
	public interface IHttpClientImpl
	{
	}
}
