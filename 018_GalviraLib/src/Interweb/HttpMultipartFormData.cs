using System;
using System.IO;
using System.Text;

namespace Galvira.Interweb
{
	/// <summary>
	/// A multipart/form-data body: form fields and files.
	/// </summary>
	public class HttpMultipartFormData
	{
		private string m_sBoundary = "----GalviraFormBoundary" + Guid.NewGuid().ToString("N");
		private MemoryStream m_aData = new MemoryStream();

		/// <summary>
		/// "multipart/form-data; boundary=..."
		/// </summary>
		public string ContentType
		{
			get { return "multipart/form-data; boundary=" + m_sBoundary; }
		}

		public void Add(string sName, string sValue)
		{
			_Write("--" + m_sBoundary + "\r\nContent-Disposition: form-data; name=\"" + sName + "\"\r\n\r\n");
			_Write(sValue);
			_Write("\r\n");
		}

		public void Add(string sName, string sFileName, string sContentType, byte[] vbData)
		{
			_Write("--" + m_sBoundary + "\r\nContent-Disposition: form-data; name=\"" + sName + "\"; filename=\"" + sFileName
				+ "\"\r\nContent-Type: " + sContentType + "\r\n\r\n");
			m_aData.Write(vbData, 0, vbData.Length);
			_Write("\r\n");
		}

		/// <summary>
		/// The body with its closing boundary.
		/// </summary>
		public byte[] ToByteArray()
		{
			byte[] vbEnd = Encoding.UTF8.GetBytes("--" + m_sBoundary + "--\r\n");
			byte[] vbData = new byte[m_aData.Length + vbEnd.Length];
			m_aData.ToArray().CopyTo(vbData, 0);
			vbEnd.CopyTo(vbData, m_aData.Length);
			return vbData;
		}

		private void _Write(string s)
		{
			byte[] vb = Encoding.UTF8.GetBytes(s);
			m_aData.Write(vb, 0, vb.Length);
		}
	}
}
