/*
 * Reads a manifest-style XML stream element by element while keeping a running hash over what it
 * reads. The hash is seeded with a salt, then gets the UTF-16 bytes of the name and content of
 * each element read through ReadElementString. Attributes, start and end tags and skipped elements
 * are not included. EnforceHash finishes the hash, Base64-encodes it and compares it with the text
 * of the next Hash element, whose own content is not hashed.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;

namespace Galvira.AppBase
{
	internal class AppXmlReader
	{
		private XmlReader m_aXmlReader;
		private Galvira.Util.Hash m_aMD;

		internal AppXmlReader(Stream aStream, byte[] vbHashSalt)
		{
			try
			{
				XmlReaderSettings aSettings = new XmlReaderSettings();
				aSettings.IgnoreWhitespace = true;
				aSettings.IgnoreComments = true;
				// Closing this reader also closes the stream.
				aSettings.CloseInput = true;

				m_aXmlReader = XmlReader.Create(aStream, aSettings);

				m_aMD = new Galvira.Util.Hash();

				m_aMD.HashCore(vbHashSalt);

				m_aXmlReader.MoveToContent();
			}
			catch
			{
				// Releases the XmlReader before passing the error on.
				Close();
				throw;
			}
		}

		internal void Close()
		{
			if (m_aXmlReader != null)
			{
				m_aXmlReader.Close();
				m_aXmlReader = null;
			}
		}

		internal string GetAttribute(string sAttrName)
		{
			return m_aXmlReader.GetAttribute(sAttrName);
		}

		internal void Skip()
		{
			m_aXmlReader.Skip();
		}

		internal bool IsStartElement(string sElementName)
		{
			return m_aXmlReader.IsStartElement(sElementName);
		}

		internal void ReadStartElement(string sElementName)
		{
			m_aXmlReader.ReadStartElement(sElementName);
		}

		internal void ReadStartElement()
		{
			m_aXmlReader.ReadStartElement();
		}

		internal void ReadEndElement()
		{
			m_aXmlReader.ReadEndElement();
		}

		internal string ReadElementString(string sElementName, bool fMandatory)
		{
			string sString = null; // erstmal ohne Wert

			if (m_aXmlReader.IsStartElement(sElementName))
			{
				sString = m_aXmlReader.ReadElementContentAsString();
				m_aMD.HashCore(Encoding.Unicode.GetBytes(sElementName));
				// Name and content both enter the hash, in that order, so moving text from one
				// element to its neighbour changes the result.
				m_aMD.HashCore(Encoding.Unicode.GetBytes(sString));
			}
			else if (fMandatory)
				throw new XmlException("AppXmlReader: Mandatory element missing!", null);

			return sString;
		}

		internal bool ReadElementBool(string sElementName, bool fMandatory)
		{
			string sString = ReadElementString(sElementName, fMandatory);
			if (sString == null)
				return false; // nicht angegeben -> nicht übernehmen

			// XmlConvert accepts "true", "false", "1" and "0"; any other text throws.
			return XmlConvert.ToBoolean(sString);
		}

		internal string ComputeHash()
		{
			byte[] vbHash = m_aMD.HashFinal();

			// this string must be contained between <Hash></Hash> in the manifest file!
			string sHash = Convert.ToBase64String(vbHash, 0, vbHash.Length);

			return sHash;
		}

		internal string ReadHash()
		{
			// Throws XmlException unless the current element is Hash with no namespace.
			string sHash =m_aXmlReader.ReadElementContentAsString("Hash", String.Empty);

			return sHash;
		}

		internal void EnforceHash()
		{
			// Computed first, because ReadHash consumes the Hash element without adding it to the
			// hash.
			string sHashComputed = ComputeHash();
			string sHash = ReadHash();

			if (sHashComputed != sHash)
				throw new XmlException("AppXmlReader: Invalid Hash value!", null);
		}
	}
}
