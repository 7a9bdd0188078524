using System;
using System.Text;
using System.Xml;

using Galvira.Util;

namespace Galvira.FinModel
{
	/// <summary>Order message to bank.</summary>
	public class OrderCustMsg : OrderBase, ISubmitOrder
	{
		#region Public constants

		/// <value>Maximum length of subject text for an order.</value>
		public const int MAXSUBJECTLENGTH = 35;

		/// <value>Maximum length of body text for an order.</value>
		public const int MAXBODYTEXTLENGTH = 2048;
		#endregion
		#region Public properties

		/// <summary>Customer message subject (read-write).</summary>
		public string Subject
		{
			get { return m_sSubject; }
			// Values are trimmed on assignment; length limits in the constants are not enforced
			// here.
			set { string s = Model.Trim(value); m_sSubject = s; }
		}

		/// <summary>Customer message body (read-write).</summary>
		public string BodyText
		{
			get { return m_sBodyText; }
			set { string s = Model.Trim(value); m_sBodyText = s; }
		}
		#endregion
		#region Public interface (implements ISubmitOrder)

		/// <summary>If present, return an error message about the specified order on the form.</summary>
		/// <param name="nOrderType">Type of order to post.</param>
		/// <returns>Error message or null.</returns>
		public string ValidateOrder(OutboxOrderType nOrderType)
		{
			return null;
		}

		/// <summary>Return true if the specified order can be submitted.</summary>
		/// <param name="nOrderType">Type of order to post.</param>
		/// <returns>True if this order can be submitted.</returns>
		public bool CanSubmitOrder(OutboxOrderType nOrderType)
		{
			return true;
		}

		/// <summary>Submit this order to an outbox.</summary>
		/// <param name="aOutbox">Outbox to which the order will be posted.</param>
		/// <param name="nOrderType">Type of order to post.</param>
		/// <returns>The posted order.</returns>
		public OutboxOrder SubmitOrder(Outbox aOutbox, OutboxOrderType nOrderType)
		{
			OutboxOrder aOrder = CreateOrder(aOutbox, nOrderType);
			aOutbox.PostOrder(aOrder);
			return aOrder;
		}
		#endregion
		#region (overrides OrderBase) CreateOrderText - Compose order text
		/// <summary>Compose the visible order text, for viewing.</summary>
		/// <returns>The order text.</returns>
		protected override string CreateOrderText()
		{
			StringBuilder sOrderText = new StringBuilder(200);
			// Subject and body are joined by CRLF only when both are non-empty.
			if (m_sSubject != null && m_sSubject != "")
				sOrderText.Append(m_sSubject);
			if (m_sBodyText != null && m_sBodyText != "")
			{
				if (sOrderText.Length > 0)
					sOrderText.Append(Model.CRLF);
				sOrderText.Append(m_sBodyText);
			}
			return sOrderText.ToString();
		}
		#endregion
		#region (overrides OrderBase) CreateOrderXml - Create the outbox order XML
		/// <summary>Create the outbox order XML fragment.</summary>
		/// <param name="aXmlWriter">Xml writer.</param>
		/// <param name="nOrderType">Type of order to post.</param>
		protected override void CreateOrderXml(XmlWriter aXmlWriter, OutboxOrderType nOrderType)
		{
			WriteOrderingCustAcctXml(aXmlWriter);
			// PlainTextMsg is always written, even when the body is null, while Subject is written
			// only when present.
			aXmlWriter.WriteElementString("PlainTextMsg", m_sBodyText);
			if (m_sSubject != null)
				aXmlWriter.WriteElementString("Subject", m_sSubject);
		}
		#endregion

		#region Private member variables

		/// <value>Message subject value.</value>
		private string m_sSubject;

		/// <value>Message body value.</value>
		private string m_sBodyText;
		#endregion
	}
}
