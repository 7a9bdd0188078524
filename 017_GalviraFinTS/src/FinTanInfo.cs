using System.Xml;

namespace Galvira.FinTS
{
	/// <summary>
	/// What a two-step TAN order carries from one step to the next: the TAN media name and the
	/// order reference the bank returned with the challenge.
	/// </summary>
	public class FinTanInfo : FinPersist
	{
		public FinTanInfo()
			: base("FinTanInfo")
		{
		}

		public string TanMediaName
		{
			get { return m_sTanMediaName; }
			set { m_sTanMediaName = value; }
		}

		/// <summary>
		/// The order reference (Auftragsreferenz) from HITAN, sent back with TAN process 2.
		/// </summary>
		internal string OrderRef
		{
			get { return m_sOrderRef; }
			set { m_sOrderRef = value; }
		}

		public override void WriteXml(XmlWriter aXmlWriter)
		{
			// Both elements are always written, so that the enclosing element is never empty.
			aXmlWriter.WriteElementString("TanMediaName", m_sTanMediaName ?? "");
			aXmlWriter.WriteElementString("OrderRef", m_sOrderRef ?? "");
		}

		public override void ReadXml(XmlReader aXmlReader)
		{
			m_sTanMediaName = _NullIfEmpty(aXmlReader.ReadElementContentAsString("TanMediaName", ""));
			m_sOrderRef = _NullIfEmpty(aXmlReader.ReadElementContentAsString("OrderRef", ""));
		}

		private static string _NullIfEmpty(string s)
		{
			return (s == "") ? null : s;
		}

		private string m_sTanMediaName;
		private string m_sOrderRef;
	}
}
