using System;
using System.Collections.Generic;
using System.Xml;
using Galvira.Interweb;

namespace Galvira.EBICS
{
	/// <summary>
	/// Asks a host which EBICS versions it offers (HEV, which needs no keys): after Ping, the
	/// host's return code and versions.
	/// </summary>
	public sealed class EbicsPing
	{
		private const string NAMESPACE = "http://www.ebics.org/H000";

		public string HostID { get; set; }
		public string HostURL { get; set; }

		public EbicsReturnCode SystemReturnCode { get; private set; }
		public EbicsVersionInfo[] Versions { get; private set; }

		/// <summary>
		/// Sends the request; a host that cannot be reached, or an answer that is no HEV answer,
		/// throws.
		/// </summary>
		public void Ping()
		{
			SystemReturnCode = null;
			Versions = null;
			XmlDocument aRequest = new XmlDocument();
			XmlElement xRoot = aRequest.CreateElement("ebicsHEVRequest", NAMESPACE);
			aRequest.AppendChild(xRoot);
			XmlElement xHostID = aRequest.CreateElement("HostID", NAMESPACE);
			xHostID.InnerText = HostID;
			xRoot.AppendChild(xHostID);

			string sAnswer = new HttpClient().HttpPost(HostURL, "text/xml; charset=UTF-8", EbicsClient.ToXmlText(aRequest));
			XmlDocument aAnswer = new XmlDocument();
			aAnswer.LoadXml(sAnswer);
			XmlNamespaceManager aNamespaces = new XmlNamespaceManager(aAnswer.NameTable);
			aNamespaces.AddNamespace("h", NAMESPACE);
			XmlElement xCode = (XmlElement)aAnswer.SelectSingleNode("/h:ebicsHEVResponse/h:SystemReturnCode", aNamespaces);
			if (xCode == null)
				throw new EbicsException("No HEV answer.");
			SystemReturnCode = new EbicsReturnCode(xCode.SelectSingleNode("h:ReturnCode", aNamespaces)?.InnerText,
				xCode.SelectSingleNode("h:ReportText", aNamespaces)?.InnerText);
			List<EbicsVersionInfo> vVersions = new List<EbicsVersionInfo>();
			foreach (XmlElement xVersion in aAnswer.SelectNodes("/h:ebicsHEVResponse/h:VersionNumber", aNamespaces)) {
				EbicsVersion nVersion = EbicsVersionConverter.FromString(xVersion.GetAttribute("ProtocolVersion"));
				if (nVersion != EbicsVersion.Undefined)
					vVersions.Add(new EbicsVersionInfo(nVersion));
			}
			Versions = vVersions.ToArray();
		}
	}

	public class EbicsException : Exception
	{
		public EbicsException(string sMessage) : base(sMessage)
		{
		}
	}
}
