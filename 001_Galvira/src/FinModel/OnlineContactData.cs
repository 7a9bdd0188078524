/*
 * Holds one online contact's settings (name, bank code, user and customer IDs, PIN, internet
 * address, protocol, version) plus free-form named attributes, and persists them as XML through
 * the Persist base. Each setter normalizes the value and calls _Save only when it differs from the
 * stored one. _Save writes only once a filename, contact name, bank code and user ID are all
 * present. OnReadXml clears every field and reads optional elements in a fixed order. OnWriteXml
 * emits that same order and skips empty values.
 */
#region Using directives

using System;
using System.Xml;
using System.Collections;

using Galvira.Util;

#endregion

namespace Galvira.FinModel
{
	public class OnlineContactData : Persist
	{
		// ----- Fields -----
		//
		// Internals: These fields are set when the XML source is read.
		private string m_sContactName = null;
		private string m_sBankCode = null;
		private string m_sUserID = null;
		private string m_sCustomerID = null;
		private string m_sPin = null;
		private string m_sInternet = null;
		private OnlineContactProtocol m_nProtocol = OnlineContactProtocol.Undefined;
		private int m_nVersion = 0;
		/// <summary>
		/// Keys are XML element local names. Values set through SetAttribute are trimmed and never
		/// null, because a null value removes the key instead.
		/// </summary>
		private Hashtable/*<string,string>*/ m_vAttributes;

		/// <summary>
		/// Constructor of OnlineContactData.
		/// </summary>
		internal OnlineContactData(Model aModel) : base(aModel, PersistFormat.Xml)
		{
			m_vAttributes = new Hashtable();
		}


		internal string ContactName
		{
			get
			{
				return m_sContactName;
			}
			set
			{
				// The comparison uses the trimmed value, so assigning the same text with extra
				// surrounding spaces does not trigger a save.
				string sContactName = Model.Trim(value);
				if ( m_sContactName != sContactName )
				{
					m_sContactName = sContactName;
					_Save();
				}
			}
		}

		internal string BankCode
		{
			get
			{
				return m_sBankCode;
			}
			set
			{
				// The bank code is normalized with Model.Squeeze rather than Trim, unlike the
				// other string settings.
				string sBankCode = Model.Squeeze(value);
				if ( m_sBankCode != sBankCode )
				{
					m_sBankCode = sBankCode;
					_Save();
				}
			}
		}

		internal string UserID
		{
			get
			{
				return m_sUserID;
			}
			set
			{
				string sUserID = Model.Trim(value);
				if ( m_sUserID != sUserID )
				{
					m_sUserID = sUserID;
					_Save();
				}
			}
		}

		internal string CustomerID
		{
			get
			{
				return m_sCustomerID;
			}
			set
			{
				string sCustomerID = Model.Trim(value);
				if ( m_sCustomerID != sCustomerID )
				{
					m_sCustomerID = sCustomerID;
					_Save();
				}
			}
		}

		internal string Pin
		{
			get
			{
				return m_sPin; 
			}
			set
			{
				string sPin = Model.Trim(value);
				if ( m_sPin != sPin )
				{
					m_sPin = sPin; 
					_Save();
				}
			}
		}

		internal string Internet
		{
			get
			{
				return m_sInternet;
			}
			set
			{
				string sInternet = Model.Trim(value);
				if ( m_sInternet != sInternet )
				{
					m_sInternet = sInternet;
					_Save();
				}
			}
		}

		internal OnlineContactProtocol Protocol
		{
			get
			{
				return m_nProtocol;
			}
			set
			{
				// Protocol and Version are stored as given, without normalization.
				if ( m_nProtocol != value )
				{
					m_nProtocol = value;
					_Save();
				}
			}
		}

		internal int Version
		{
			get
			{
				return m_nVersion;
			}
			set
			{
				if ( m_nVersion != value )
				{
					m_nVersion = value;
					_Save();
				}
			}
		}

		internal string GetAttribute(string sName)
		{
			// The Hashtable indexer yields null for a missing key, so unknown names return null
			// rather than throwing.
			string sValue = (string)m_vAttributes[sName];
			return sValue;
		}

		internal void SetAttribute(string sName, string sValue)
		{
			sValue = Model.Trim(sValue);
			if ( sValue != null )
			{
				m_vAttributes[sName] = sValue;
			}
			else
			{
				m_vAttributes.Remove(sName);
			}
			// Unlike the property setters, this saves even when the value did not change.
			_Save();
		}

		protected override bool OnReadXml(XmlReader aXmlReader)
		{
			// Everything is reset first so that elements missing from the XML do not keep values
			// from an earlier read.
			m_sContactName = null; 
			m_sBankCode = null;
			m_sUserID = null;
			m_sCustomerID = null;
			m_sPin = null;
			m_sInternet = null;
			m_nProtocol = OnlineContactProtocol.Undefined;
			m_nVersion = 0;
			m_vAttributes.Clear();

			// Read the XML parameters.
			aXmlReader.ReadStartElement("Contact");
			// Each check matches only the current element, so known elements must appear in this
			// order. For example, if BankCode came before ContactName, BankCode would be read and
			// ContactName would fall through to the attribute loop below.
			if ( aXmlReader.IsStartElement("ContactName") )
			{
				m_sContactName = aXmlReader.ReadElementString();
			}
			if ( aXmlReader.IsStartElement("BankCode") )
			{
				m_sBankCode = aXmlReader.ReadElementString(); 
			}
			if ( aXmlReader.IsStartElement("UserID") )
			{
				m_sUserID = aXmlReader.ReadElementString();
			}
			if ( aXmlReader.IsStartElement("CustomerID") )
			{
				m_sCustomerID = aXmlReader.ReadElementString();
			}
			if ( aXmlReader.IsStartElement("Pin") )
			{
				m_sPin = aXmlReader.ReadElementString();
			}
			if ( aXmlReader.IsStartElement("Internet") )
			{
				m_sInternet = aXmlReader.ReadElementString();
			}
			if ( aXmlReader.IsStartElement("Protocol") )
			{
				// The protocol is stored as its integer value; XmlConvert.ToInt32 throws on text
				// that is not an integer.
				m_nProtocol = (OnlineContactProtocol)XmlConvert.ToInt32(aXmlReader.ReadElementString());
			}
			if ( aXmlReader.IsStartElement("Version") )
			{
				m_nVersion = XmlConvert.ToInt32(aXmlReader.ReadElementString());
			}
			// Any child elements left after the fixed ones become attributes, keyed by element
			// name. A repeated name keeps the last value.
			while ( aXmlReader.IsStartElement() )
			{
				string sName = aXmlReader.LocalName;
				string sValue = aXmlReader.ReadElementString();
				m_vAttributes[sName] = sValue;
			}
			aXmlReader.ReadEndElement();

			return true;
		}
		
		protected override bool OnWriteXml(XmlWriter aXmlWriter)
		{
			// Write the XML parameters.
			aXmlWriter.WriteStartElement("Contact");
			if ( m_sContactName != null )
			{
				aXmlWriter.WriteElementString("ContactName", m_sContactName);
			}
			if ( m_sBankCode != null )
			{
				aXmlWriter.WriteElementString("BankCode", m_sBankCode); 
			}
			if ( m_sUserID != null )
			{
				aXmlWriter.WriteElementString("UserID", m_sUserID);
			}
			if ( m_sCustomerID != null )
			{
				aXmlWriter.WriteElementString("CustomerID", m_sCustomerID);
			}
			if ( m_sPin != null )
			{
				aXmlWriter.WriteElementString("Pin", m_sPin);
			}
			if ( m_sInternet != null )
			{
				aXmlWriter.WriteElementString("Internet", m_sInternet);
			}
			// Undefined and a zero version are the defaults OnReadXml restores when the element is
			// absent, so omitting them loses nothing.
			if ( m_nProtocol != OnlineContactProtocol.Undefined ) 
			{
				aXmlWriter.WriteElementString("Protocol", XmlConvert.ToString((int)m_nProtocol));
			}
			if ( m_nVersion != 0) 
			{
				aXmlWriter.WriteElementString("Version", XmlConvert.ToString(m_nVersion));
			}
			// Hashtable enumeration order is not defined, so attribute elements may be written in
			// a different order each time.
			foreach ( DictionaryEntry aProperty in m_vAttributes )
			{
				aXmlWriter.WriteElementString((string)aProperty.Key, (string)aProperty.Value);
			}
			aXmlWriter.WriteEndElement();
			return true;
		}
		
		private void _Save()
		{
			// Saving waits until the contact has a file and its identifying fields, so setters
			// called while it is still being filled in do not write partial data.
			if ( Filename != null && m_sContactName != null && m_sBankCode != null && m_sUserID != null )
			{
				Save();
			}
		}

	}
}
