using System.Xml;

namespace Galvira.FinTS
{
	/// <summary>
	/// A standing order: a remittance with its schedule and an optional interruption.
	/// </summary>
	public class FinSto : FinRemitt
	{
		public FinSto()
		{
		}

		public FinStoDetails Details
		{
			get { return m_aDetails; }
			set { m_aDetails = value; }
		}

		public FinStoInterruption Interruption
		{
			get { return m_aInterruption; }
			set { m_aInterruption = value; }
		}

		/// <summary>
		/// Writes the remittance and then the schedule (StandingOrder_Details).
		/// </summary>
		public override void WriteXml(XmlWriter aXmlWriter)
		{
			base.WriteXml(aXmlWriter);
			if (m_aDetails != null)
			{
				aXmlWriter.WriteStartElement("StandingOrder_Details");
				m_aDetails.WriteXml(aXmlWriter);
				aXmlWriter.WriteEndElement();
			}
		}

		public override void ReadXml(XmlReader aXmlReader)
		{
			base.ReadXml(aXmlReader);
			if (aXmlReader.IsStartElement("StandingOrder_Details"))
			{
				bool fIsEmpty = aXmlReader.IsEmptyElement;
				aXmlReader.ReadStartElement();
				m_aDetails = new FinStoDetails();
				if (!fIsEmpty)
				{
					m_aDetails.ReadXml(aXmlReader);
					aXmlReader.ReadEndElement();
				}
			}
		}

		private FinStoDetails m_aDetails;
		private FinStoInterruption m_aInterruption;
	}
}
