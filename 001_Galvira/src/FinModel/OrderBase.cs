using System;
using System.IO;
using System.Text;
using System.Xml;

using Galvira.Util;

namespace Galvira.FinModel
{
	/// <summary>Base class for orders that can be sent to a <see cref="Outbox" />.</summary>
	public abstract class OrderBase : IPrintableObject
	{
		#region Public properties

		/// <summary>Ordering customer account to use for this order (read-write).</summary>
		public Acct OrderingCustAcct
		{
			get { return m_aOrderingCustAcct; }
			set { m_aOrderingCustAcct = value; }
		}
		#endregion
		#region Protected methods - Compose order

		/// <summary>Compose the visible order text, for viewing (overridden by derived class).</summary>
		/// <returns>The order text.</returns>
		protected abstract string CreateOrderText();

		/// <summary>Create the outbox order object.</summary>
		/// <param name="aOutbox">Outbox to which the order will be posted.</param>
		/// <param name="nOrderType">Type of order to post.</param>
		/// <returns>The order object.</returns>
		protected virtual OutboxOrder CreateOrder(Outbox aOutbox, OutboxOrderType nOrderType)
		{
			// The XML is built first; all orders share the ordering account OID, type and text set
			// here.
			XmlDocument aOrderXml = CreateOrderXml(nOrderType);
			OutboxOrder aOrder = new OutboxOrder(aOutbox.Model);
			// OrderingCustAcct must be set before creating an order, or this throws.
			aOrder.OrderAcctOID = m_aOrderingCustAcct.OID;
			aOrder.OrderType = nOrderType;
			aOrder.OrderText = CreateOrderText();
			aOrder.OrderData = aOrderXml.DocumentElement;
			return aOrder;
		}

		/// <summary>Create the outbox order XML (overridden by derived class for specific order type).</summary>
		/// <param name="nOrderType">Type of order to post.</param>
		/// <returns>The order XML as a document.</returns>
		protected virtual XmlDocument CreateOrderXml(OutboxOrderType nOrderType)
		{
			string sOrderTag = OutboxOrder.GetOrderTag(nOrderType);
			// The fragment writer of the derived class writes inside the root element named by the
			// order type.
			StringWriter aStringWriter = new StringWriter(new StringBuilder(2048));
			XmlTextWriter aXmlWriter = new XmlTextWriter(aStringWriter);
			aXmlWriter.WriteStartDocument();
			aXmlWriter.WriteStartElement(sOrderTag);

			CreateOrderXml(aXmlWriter, nOrderType);

			aXmlWriter.WriteEndElement();
			aXmlWriter.WriteEndDocument();
			aXmlWriter.Close();
			XmlDocument aOrderXml = new XmlDocument();
			// The text is reparsed so callers receive a DOM whose root is the order tag element.
			aOrderXml.LoadXml(aStringWriter.ToString());
			return aOrderXml;
		}

		/// <summary>Create the outbox order XML fragment (overridden by derived class for specific order type).</summary>
		/// <param name="aXmlWriter">Xml writer.</param>
		/// <param name="nOrderType">Type of order to post.</param>
		protected abstract void CreateOrderXml(XmlWriter aXmlWriter, OutboxOrderType nOrderType);

		/// <summary>Write the ordering customer bank as bank code country and bank code to xml writer.</summary>
		/// <param name="aXmlWriter">Xml writer.</param>
		protected void WriteOrderingCustAcctXml(XmlWriter aXmlWriter)
		{
			aXmlWriter.WriteStartElement("OrderingCustAcct");
			aXmlWriter.WriteElementString("AcctNo", m_aOrderingCustAcct.AcctNo);
			aXmlWriter.WriteStartElement("BankID");
			aXmlWriter.WriteElementString("CountryCode", m_aOrderingCustAcct.CountryCode);
			// BankCode is optional in the XML and left out when null, while CountryCode is always
			// written.
			if (m_aOrderingCustAcct.BankCode != null)
				aXmlWriter.WriteElementString("BankCode", m_aOrderingCustAcct.BankCode);
			aXmlWriter.WriteEndElement(); // BankID
			aXmlWriter.WriteEndElement(); // OrderingCustAcct
		}
		#endregion
		#region Public methods - Overridable

		/// <summary>Return true if this order can be saved for future submission.</summary>
		/// <param name="nOrderType">Type of order to post.</param>
		/// <returns>True if this order can be saved for future submission.</returns>
		public virtual bool CanSaveOrder(OutboxOrderType nOrderType)
		{
			return false;
		}

		/// <summary>Save this order for future submission, if <see cref="CanSaveOrder" /> permits it.</summary>
		/// <param name="nOrderType">Type of order to post.</param>
		public virtual void SaveOrder(OutboxOrderType nOrderType)
		{
		}

		/// <summary>Return true if this order can create a printable report.</summary>
		public virtual bool CanCreateReport
		{
			get { return true; }
		}

		/// <summary>Compose a report of this order as a <see cref="ModelDocument" />.</summary>
		/// <returns>The order report object (ModelDocument) for printing or preview.</returns>
		public virtual ModelDocument CreateReport()
		{
			// The report uses the model of the ordering account, which must be set.
			ModelDocument aReport = new ModelDocument(m_aOrderingCustAcct.Model);
			AddOrderingCustAcct(aReport);
			aReport.AddSubHeader(Txt.Get("OrderBase_OrderText"));
			aReport.AddMonospaceTextBlock(CreateOrderText());
			return aReport;
		}

		/// <summary>Add the ordering customer account info to the specified report.</summary>
		/// <param name="aReport">Report to which information should be added.</param>
		protected void AddOrderingCustAcct(ModelDocument aReport)
		{
			aReport.AddSubHeader(Txt.Get("OrderBase_OrderingCustAcct"));
			aReport.AddDictionaryEntry(Txt.Get("OrderBase_AcctName"), m_aOrderingCustAcct.AcctName);
			aReport.AddDictionaryEntry(Txt.Get("OrderBase_AcctIBAN"), m_aOrderingCustAcct.IBAN);
			aReport.AddDictionaryEntry(Txt.Get("OrderBase_AcctBIC"), m_aOrderingCustAcct.BIC);
		}
		#endregion

		#region Private member variables

		/// <value>Ordering customer account for this order.</value>
		private Acct m_aOrderingCustAcct;
		#endregion
	}
}
