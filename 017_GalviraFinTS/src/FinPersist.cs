using System;
using System.IO;
using System.Xml;

namespace Galvira.FinTS
{
    /// <summary>Base class for persistable finance objects.</summary>
    public abstract class FinPersist
    {
        private string m_sXmlRootTag;

        /// <summary>Root tag of XML document.</summary>
        public string RootTag
        {
            get { return m_sXmlRootTag; }
        }

        /// <summary>Constructor.</summary>
        /// <param name="sXmlRootTag">Root tag of XML document</param>
        protected FinPersist(string sXmlRootTag)
        {
            m_sXmlRootTag = sXmlRootTag;
        }

        /// <summary>Saves to XML file.</summary>
        /// <param name="sFilename">name of XML file</param>
        /// <exception cref="System.IO.IOException">When an I/O error occurs.</exception>
        public void SaveAs(string sFilename)
        {
            if (sFilename == null)
            {
                throw new ArgumentNullException();
            }
            if (sFilename == "")
            {
                throw new ArgumentOutOfRangeException();
            }

            // FileMode.Create truncates an existing file, and FileShare.None keeps other readers
            // out until the write is finished.
            using (FileStream aFile = new FileStream(sFilename, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                Write(aFile);
            }
        }

        /// <summary>Loads from XML file.</summary>
        /// <param name="sFilename">name of XML file</param>
        /// <exception cref="System.IO.IOException">When an I/O error occurs.</exception>
        public void Load(string sFilename)
        {
            if (sFilename == null)
            {
                throw new ArgumentNullException();
            }
            if (sFilename == "")
            {
                throw new ArgumentOutOfRangeException();
            }

            // FileShare.Read lets others read the file while it loads, but not write to it.
            using (FileStream aFile = new FileStream(sFilename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Read(aFile);
            }
        }

        /// <summary>Writes to an output stream.</summary>
        /// <param name="aStream">output stream</param>
        /// <exception cref="System.IO.IOException">When an I/O error occurs.</exception>
        public void Write(Stream aStream)
        {
            if (aStream == null)
            {
                throw new ArgumentNullException();
            }
            if (!aStream.CanWrite)
            {
                throw new NotSupportedException();
            }
            // The XmlWriter is never disposed or closed; the flush at the end of WriteXmlDocument
            // is what pushes buffered output into the stream, which stays open for the caller.
            XmlWriter aXmlWriter = XmlWriter.Create(aStream);
            WriteXmlDocument(aXmlWriter);
        }

        /// <summary>Reads from an input stream.</summary>
        /// <param name="aStream">input stream</param>
        /// <exception cref="System.IO.IOException">When an I/O error occurs.</exception>
        public void Read(Stream aStream)
        {
            if (aStream == null)
            {
                throw new ArgumentNullException();
            }
            if (!aStream.CanRead)
            {
                throw new NotSupportedException();
            }

            // Comments, processing instructions and whitespace are skipped so that ReadXml in
            // subclasses sees only elements and can check the next tag directly with
            // IsStartElement.
            XmlReaderSettings oXmlReaderSettings = new XmlReaderSettings();
            oXmlReaderSettings.IgnoreComments = true;
            oXmlReaderSettings.IgnoreProcessingInstructions = true;
            oXmlReaderSettings.IgnoreWhitespace = true;
            XmlReader aXmlReader = XmlReader.Create(aStream, oXmlReaderSettings);
            ReadXmlDocument(aXmlReader);
        }

        /// <summary>Serializes to XML string.</summary>
        /// <returns>serialized XML string</returns>
        public string SaveXml()
        {
            return SaveXml(m_sXmlRootTag);
        }

        /// <summary>Serializes to XML string.</summary>
        /// <param name="sRootTag">XML root tag</param>
        /// <returns>serialized XML string</returns>
        public string SaveXml(string sRootTag)
        {
            // StringWriter reports UTF-16, so the XML declaration in the returned string names
            // utf-16 and not the encoding of any later file.
            StringWriter aStringWriter = new StringWriter();
            XmlWriter aXmlWriter = XmlWriter.Create(aStringWriter);
            WriteXmlDocument(aXmlWriter, sRootTag);
            // Both flushes must come before ToString, or buffered output from the XmlWriter would
            // be missing from the result.
            aXmlWriter.Flush();
            aStringWriter.Flush();
            return aStringWriter.ToString();
        }

        /// <summary>Serializes from XML string.</summary>
        /// <param name="sXml">XML string for serialization</param>
        public void LoadXml(string sXml)
        {
            if (sXml == null)
            {
                throw new ArgumentNullException();
            }
            StringReader aStringReader = new StringReader(sXml);
            XmlReaderSettings oXmlReaderSettings = new XmlReaderSettings();
            oXmlReaderSettings.IgnoreComments = true;
            oXmlReaderSettings.IgnoreProcessingInstructions = true;
            oXmlReaderSettings.IgnoreWhitespace = true;
            XmlReader aXmlReader = XmlReader.Create(aStringReader, oXmlReaderSettings);
            ReadXmlDocument(aXmlReader);
        }

        /// <summary>Serializes to XML document.</summary>
        public XmlDocument ToXml(string sRootTag)
        {
            string sXml = SaveXml(sRootTag);
            XmlDocument aXmlDocument = new XmlDocument();
            // This round trip through a string means ToXml costs a full serialize and reparse.
            aXmlDocument.LoadXml(sXml);
            return aXmlDocument;
        }

        /// <summary>Writes out as a valid XML document.</summary>
        /// <param name="aXmlWriter">XML writer</param>
        /// <remarks>Uses root tag specified at construction of this object.</remarks>
        public void WriteXmlDocument(XmlWriter aXmlWriter)
        {
            WriteXmlDocument(aXmlWriter, m_sXmlRootTag);
        }

        /// <summary>Writes out as a valid XML document.</summary>
        /// <param name="aXmlWriter">XML writer</param>
        /// <param name="sRootTag">root tag</param>
        public void WriteXmlDocument(XmlWriter aXmlWriter, string sRootTag)
        {
            // This writes exactly one root element wrapping everything from WriteXml, so the
            // output is a complete document and not a fragment.
            aXmlWriter.WriteStartDocument();
            aXmlWriter.WriteStartElement(sRootTag);
            WriteXml(aXmlWriter);
            aXmlWriter.WriteEndElement();
            aXmlWriter.WriteEndDocument();
            aXmlWriter.Flush();
        }

        /// <summary>Read from an XML document.</summary>
        /// <param name="aXmlReader">input XML reader</param>
        /// <returns>name of XML root tag</returns>
        public string ReadXmlDocument(XmlReader aXmlReader)
        {
            string sRootTag = null;
            // MoveToContent skips the declaration, so LocalName is the root tag. The root name is
            // returned but not checked against RootTag, so a document with any root tag is
            // accepted.
            aXmlReader.MoveToContent();
            sRootTag = aXmlReader.LocalName;
            bool fEmptyRoot = aXmlReader.IsEmptyElement;
            aXmlReader.ReadStartElement();
            ReadXml(aXmlReader);
            // ReadXml must consume every child, or ReadEndElement throws on the leftover content.
            if (!fEmptyRoot)
            {
                aXmlReader.ReadEndElement();
            }
            return sRootTag;
        }

        /// <summary>Writes out a single XML element.</summary>
        /// <param name="aXmlWriter">XML writer</param>
        /// <param name="sTag">tag of XML element</param>
        /// <param name="sValue">value of XML element</param>
        /// <remarks>This method recognizes the special characters as defined in 
        /// http://www.w3.org/TR/2006/REC-xml-20060816/ and writes appropriate character entities.</remarks>
        protected void WriteXmlElement(XmlWriter aXmlWriter, string sTag, string sValue)
        {
            // A null value writes no element at all, and ReadXmlElement then returns null for it,
            // so null round-trips. An empty string instead writes an empty element.
            if (sValue != null)
            {
                aXmlWriter.WriteElementString(sTag, sValue);
            }
        }

        /// <summary>Reads a single XML element.</summary>
        /// <param name="aXmlReader">XML reader</param>
        /// <param name="sTag">tag of XML element</param>
        /// <returns>value of XML element</returns>
        protected string ReadXmlElement(XmlReader aXmlReader, string sTag)
        {
            string sValue = null;
            // A missing or out-of-order tag yields null without advancing the reader, so optional
            // elements must be read in the order they were written.
            if (aXmlReader.IsStartElement(sTag))
            {
                sValue = aXmlReader.ReadElementContentAsString();
            }
            return sValue;
        }

        /// <summary>Writes out to an XML writer.</summary>
        /// <param name="aXmlWriter">XML writer</param>
        /// <exception cref="System.ArgumentNullException">When <paramref name="aXmlWriter"/> is null.</exception>
        /// <exception name="System.Xml.XmlException">When an error occurs with the XML stream.</exception>
        public abstract void WriteXml(XmlWriter aXmlWriter);

        /// <summary>Read from an XML reader.</summary>
        /// <param name="aXmlReader">XML reader</param>
        /// <exception cref="System.ArgumentNullException">When <paramref name="aXmlReader"/> is null.</exception>
        /// <exception name="System.Xml.XmlException">When an error occurs with the XML stream.</exception>
        public abstract void ReadXml(XmlReader aXmlReader);
    }
}
