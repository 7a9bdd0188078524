using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Galvira.FinModel
{
	/// <summary>
	/// Base of everything the model keeps in a file of the wallet container: Load names the
	/// file and reads it, Save writes it back under that name. The file holds either XML (read
	/// and written by OnReadXml/OnWriteXml) or a sequence of PersistBinData records (read by
	/// OnReadBin, written by OnWriteBin).
	/// </summary>
	public abstract class Persist
	{
		private Model m_aModel;
		private PersistFormat m_nFormat;
		private string m_sFilename;

		protected Persist(Model aModel, PersistFormat nFormat)
		{
			m_aModel = aModel;
			m_nFormat = nFormat;
		}

		public Model Model
		{
			get { return m_aModel; }
		}

		public PersistFormat Format
		{
			get { return m_nFormat; }
		}

		/// <summary>
		/// The file name inside the wallet, set by Load or SaveAs; null before.
		/// </summary>
		public string Filename
		{
			get { return m_sFilename; }
		}

		/// <summary>
		/// Names the file and reads it. A file that does not exist yet leaves the object empty and
		/// returns false; the name is kept, so the next Save creates the file.
		/// </summary>
		public bool Load(string sFilename)
		{
			m_sFilename = sFilename;
			Stream aStream = m_aModel.OpenFile(sFilename);
			if (aStream == null)
				return false;
			try {
				return ReadFrom(aStream);
			}
			finally {
				aStream.Close();
			}
		}

		/// <summary>
		/// Writes the file under the name given to Load; without a name nothing is written.
		/// </summary>
		public bool Save()
		{
			if (m_sFilename == null)
				return false;
			using (Stream aStream = m_aModel.CreateFile(m_sFilename, true)) {
				return WriteTo(aStream);
			}
		}

		public bool SaveAs(string sFilename)
		{
			m_sFilename = sFilename;
			return Save();
		}

		/// <summary>
		/// Deletes the file from the wallet; the object keeps its content but no longer has a file.
		/// </summary>
		public bool Delete()
		{
			if (m_sFilename == null)
				return false;
			m_aModel.DeleteFile(m_sFilename);
			m_sFilename = null;
			return true;
		}

		internal bool ReadFrom(Stream aStream)
		{
			switch (m_nFormat) {
			case PersistFormat.Xml:
				XmlReaderSettings aSettings = new XmlReaderSettings();
				aSettings.IgnoreWhitespace = true;
				aSettings.IgnoreComments = true;
				using (XmlReader aXmlReader = XmlReader.Create(aStream, aSettings)) {
					aXmlReader.MoveToContent();
					return OnReadXml(aXmlReader);
				}
			case PersistFormat.Bin:
				byte[] vbData = _ReadAll(aStream);
				int nOffset = 0;
				// Each record starts with its own gauge, so records follow each other without gaps.
				while (nOffset + 12 <= vbData.Length) {
					PersistBinData aBinData = new PersistBinData(vbData, nOffset, vbData.Length - nOffset);
					aBinData.OpenRead();
					bool fGoOn = OnReadBin(aBinData);
					aBinData.Close();
					nOffset += aBinData.Gauge;
					if (!fGoOn)
						break;
				}
				return OnFinishReadBin();
			default:
				return OnReadRaw(_ReadAll(aStream));
			}
		}

		internal bool WriteTo(Stream aStream)
		{
			switch (m_nFormat) {
			case PersistFormat.Xml:
				XmlWriterSettings aSettings = new XmlWriterSettings();
				aSettings.Encoding = new UTF8Encoding(false);
				aSettings.Indent = true;
				using (XmlWriter aXmlWriter = XmlWriter.Create(aStream, aSettings)) {
					aXmlWriter.WriteStartDocument();
					bool fResult = OnWriteXml(aXmlWriter);
					aXmlWriter.WriteEndDocument();
					return fResult;
				}
			case PersistFormat.Bin:
				return OnWriteBin(aStream);
			default:
				byte[] vbData = OnWriteRaw();
				if (vbData != null)
					aStream.Write(vbData, 0, vbData.Length);
				return vbData != null;
			}
		}

		/// <summary>
		/// Writes one PersistBinData record for a model object.
		/// </summary>
		internal static void WriteRecord(Stream aStream, ModelObject aObject)
		{
			PersistBinData aBinData = new PersistBinData();
			aBinData.OpenWrite();
			aObject.WriteBin(aBinData);
			aBinData.Close();
			aStream.Write(aBinData.Bytes, aBinData.Offset, aBinData.Gauge);
		}

		protected virtual bool OnReadXml(XmlReader aXmlReader)			{ return false; }
		protected virtual bool OnWriteXml(XmlWriter aXmlWriter)			{ return false; }
		protected virtual bool OnReadBin(PersistBinData aBinData)		{ return false; }
		protected virtual bool OnFinishReadBin()						{ return true; }
		protected virtual bool OnWriteBin(Stream aStream)				{ return false; }
		protected virtual bool OnReadRaw(byte[] vbData)					{ return false; }
		protected virtual byte[] OnWriteRaw()							{ return null; }

		private static byte[] _ReadAll(Stream aStream)
		{
			MemoryStream aMemory = new MemoryStream();
			aStream.CopyTo(aMemory);
			return aMemory.ToArray();
		}
	}


	/// <summary>
	/// Marks fields for the persistence code; Exclude keeps a field out of what is stored.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class PersistAttribute : Attribute
	{
		public SerializationMode Serialization { get; set; }
	}

	public enum SerializationMode
	{
		Include = 0,
		Exclude = 1
	}
}
