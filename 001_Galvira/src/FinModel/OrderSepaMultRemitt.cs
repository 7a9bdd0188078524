/*
 * Wraps a batch master payment and its slave payments as one SEPA multi-payment order for the
 * outbox. The constructor copies the master's batch settings into editable fields. It generates a
 * payment information ID when none exists, and reads the creditor, instrument and sequence fields
 * only for direct debits. SaveOrder writes those fields back to the master and updates the batch
 * purpose and slaves. SubmitOrder saves, builds and posts the outbox order, then marks the master
 * as submitted. The order text, the SEPA XML and the report are all built from the master payment,
 * these fields and the slave list.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

using Galvira.Sepa;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
	public class OrderSepaMultRemitt : OrderBase, ISubmitOrder
	{
		#region Construction
		public OrderSepaMultRemitt(AcctPaymt aMasterPaymt)
		{
			m_aMasterPaymt  = aMasterPaymt;
			// The slave list is whatever Paymts.GetBatch returns for the master; Count, the order
			// text, the report and SaveOrder's purpose update all read it.
			m_vSlavePaymts  = aMasterPaymt.Paymts.GetBatch(aMasterPaymt);

			// The order counts as a direct debit exactly when the master payment is not a debit,
			// and this flag decides which extra fields are copied, saved and reported.
			m_fDirDeb = !aMasterPaymt.Debit;

			this.OrderingCustAcct  = aMasterPaymt.Acct;
			m_sInitiatorName       = aMasterPaymt.InitiatorName;
			m_nBtchBookg           = aMasterPaymt.BatchBooking;
			m_sPmtInfId            = aMasterPaymt.PmtInfId;

			// Only a null ID is replaced; an empty or existing ID from the master is kept as it
			// is.
			if (m_sPmtInfId == null)
			{
				m_sPmtInfId = SepaUtil.GenerateIdentification("P");
			}

			m_tScheduleDate = m_aMasterPaymt.ScheduledDate;

			if (m_fDirDeb)
			{
				m_sCreditorID           = aMasterPaymt.CreditorId;
				m_sLocalInstrumentCode  = aMasterPaymt.LocalInstrumentCode;
				m_sSequenceType         = aMasterPaymt.SequenceType;
			}
		}
		#endregion

		#region Properties
		public AcctPaymt Paymt
		{
			get { return m_aMasterPaymt; }
		}

		public bool DirDeb
		{
			get { return m_fDirDeb; }
		}

		public int Count
		{
			get
			{
				if (m_vSlavePaymts != null)
					return m_vSlavePaymts.Count;

				return 0;
			}
		}

		/// <summary>
		/// Takes the master payment's amount as the batch total; the slave amounts are not summed
		/// here.
		/// </summary>
		public decimal AmountSum
		{
			get { return m_aMasterPaymt.Amount; }
		}

		public string InitiatorName
		{
			get { return m_sInitiatorName; }
			// Name and ID setters pass values through Model.Trim, while the instrument and
			// sequence setters store values unchanged.
			set { m_sInitiatorName = Model.Trim(value); }
		}

		public SepaTriState BatchBooking
		{
			get { return m_nBtchBookg; }
			set { m_nBtchBookg = value; }
		}

		public string PmtInfId
		{
			get { return m_sPmtInfId; }
			set { m_sPmtInfId = Model.Trim(value); }
		}

		public SwiftDate ScheduleDate
		{
			get { return m_tScheduleDate; }
			set { m_tScheduleDate = value; }
		}

		public string CreditorID
		{
			get { return m_sCreditorID; }
			set { m_sCreditorID = Model.Trim(value); }
		}

		public string LocalInstrumentCode
		{
			get { return m_sLocalInstrumentCode; }
			set { m_sLocalInstrumentCode = value; }
		}

		public string SequenceType
		{
			get { return m_sSequenceType; }
			set { m_sSequenceType = value; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Returns a localized error text when the ordering account's IBAN or BIC fails SEPA
		/// validation, and null when both pass; the order type is not consulted.
		/// </summary>
		public string ValidateOrder(OutboxOrderType nOrderType)
		{
			if (!SepaIBAN.IsValid(OrderingCustAcct.IBAN) || !SepaBIC.IsValid(OrderingCustAcct.BIC))
			{
				return Txt.Get("OrderSepaMultRemitt_NoSepaOrderAcct");
			}

			return null;
		}

		public override bool CanSaveOrder(OutboxOrderType nOrderType)
		{
			return true;
		}

		/// <summary>
		/// Writes the edited fields back inside one BeginUpdate/EndUpdate bracket, then refreshes
		/// the batch purpose from the slave count and pushes the batch to the slaves. Direct debit
		/// fields are written only for a direct debit, so a transfer keeps whatever the master
		/// already holds there.
		/// </summary>
		public override void SaveOrder(OutboxOrderType nOrderType)
		{
			m_aMasterPaymt.BeginUpdate();

			m_aMasterPaymt.PmtInfId         = m_sPmtInfId;
			m_aMasterPaymt.ScheduledDate    = m_tScheduleDate;
			m_aMasterPaymt.InitiatorName    = m_sInitiatorName;
			m_aMasterPaymt.BatchBooking     = m_nBtchBookg;

			if (m_fDirDeb)
			{
				m_aMasterPaymt.CreditorId           = m_sCreditorID;
				m_aMasterPaymt.LocalInstrumentCode  = m_sLocalInstrumentCode;
				m_aMasterPaymt.SequenceType         = m_sSequenceType;
			}

			m_aMasterPaymt.UpdateBatchPaymtPurpose(m_vSlavePaymts.Count);
			m_aMasterPaymt.UpdateBatchSlaves();

			m_aMasterPaymt.EndUpdate();
		}

		public bool CanSubmitOrder(OutboxOrderType nOrderType)
		{
			return true;
		}

		public OutboxOrder SubmitOrder(Outbox aOutbox, OutboxOrderType nOrderType)
		{
			// Saving first puts the edited fields into the master payment, which CreateOrderXml
			// reads when it builds the SEPA document.
			this.SaveOrder(nOrderType);

			OutboxOrder aOutboxOrder = this.CreateOrder(aOutbox, nOrderType);

			aOutboxOrder.OrderCurrency  = m_aMasterPaymt.CurrencyCode;
			aOutboxOrder.OrderAmount    = m_aMasterPaymt.Amount;

			// PostOrder purges outdated orders, stamps the entry time, marks the order active,
			// adds it and raises OrderPosted.
			aOutbox.PostOrder(aOutboxOrder);

			// Links the master to the posted order by its OID and flags it both as an outbox
			// remittance and as a batch master.
			m_aMasterPaymt.BeginUpdate();
			m_aMasterPaymt.OutboxOID  = aOutboxOrder.OID;
			m_aMasterPaymt.State      = AcctPaymtState.OutboxRemitt | AcctPaymtState.BatchMaster;
			m_aMasterPaymt.EndUpdate();

			return aOutboxOrder;
		}

		/// <summary>
		/// Builds the plain text summary as "label: value" lines ended by CRLF; with three slaves
		/// the count line ends in 3, and the schedule date line appears only when a date is set.
		/// </summary>
		protected override string CreateOrderText()
		{
			StringBuilder aBuff  = new StringBuilder(1000);
			Acct          aAcct  = m_aMasterPaymt.Acct;

			aBuff.Append(Txt.Get("OrderSepaMultRemitt_Count"));
			aBuff.Append(": ");
			aBuff.Append(m_vSlavePaymts.Count);
			aBuff.Append(Model.CRLF);

			aBuff.Append(Txt.Get("OrderSepaMultRemitt_TotalAmount"));
			aBuff.Append(": ");
			aBuff.Append(Model.FormatAmount(m_aMasterPaymt.Amount, 2));
			aBuff.Append(Model.CRLF);

			aBuff.Append(Txt.Get("OrderSepaMultRemitt_PmtInfId"));
			aBuff.Append(": ");
			aBuff.Append(m_sPmtInfId);
			aBuff.Append(Model.CRLF);

			if (!m_tScheduleDate.IsNull)
			{
				aBuff.Append(Txt.Get("OrderSepaMultRemitt_ScheduleDate"));
				aBuff.Append(": ");
				aBuff.Append(m_tScheduleDate.ToDateTime().ToShortDateString());
				aBuff.Append(Model.CRLF);
			}

			return aBuff.ToString();
		}

		/// <summary>
		/// Picks the SEPA format for the order type from the master payment, has the model build
		/// the document from the master, and writes it to the given writer.
		/// </summary>
		protected override void CreateOrderXml(XmlWriter aXmlWriter, OutboxOrderType nOrderType)
		{
			SepaWellKnownMessageInfos  nMsgInfo    = m_aMasterPaymt.ChooseSepaZkaFormat(nOrderType);
			SepaMessageInfo            aMsgInfo    = SepaMessageInfo.Create(nMsgInfo);
			SepaDocument               aDocument   = Model.CreateSepa(m_aMasterPaymt, aMsgInfo);

			aDocument.WriteXml(aXmlWriter);
		}

		/// <summary>
		/// Builds the report in sections: ordering account, summary, batch settings, a direct debit
		/// section only for direct debits, then the list of slave payments.
		/// </summary>
		public override ModelDocument CreateReport()
		{
			ModelDocument  aDocument  = new ModelDocument(OrderingCustAcct.Model);

			AddOrderingCustAcct(aDocument);

			aDocument.AddSubHeader(Txt.Get("OrderSepaMultRemitt_SummarySubHeader"));
			aDocument.AddDictionaryEntry(Txt.Get("OrderSepaMultRemitt_Count"), this.Count.ToString());
			aDocument.AddDictionaryEntry(Txt.Get("OrderSepaMultRemitt_TotalAmount"), OrderingCustAcct.Model.FormatCurrency(AmountSum, m_aMasterPaymt.CurrencyCode));

			aDocument.AddSubHeader(Txt.Get("OrderSepaMultRemitt_MultOrderSubHeader"));
			aDocument.AddDictionaryEntry(Txt.Get("OrderSepaMultRemitt_InitiatorName"), m_sInitiatorName);
			aDocument.AddDictionaryEntry(Txt.Get("OrderSepaMultRemitt_BtchBookg"), SepaBatchBookingConverter.GetDescription(m_nBtchBookg));
			aDocument.AddDictionaryEntry(Txt.Get("OrderSepaMultRemitt_PmtInfId"), m_sPmtInfId);

			if (!m_tScheduleDate.IsNull)
			{
				aDocument.AddDictionaryEntry(Txt.Get("OrderSepaMultRemitt_ScheduleDate"), m_tScheduleDate.ToDateTime().ToShortDateString());
			}

			if (m_fDirDeb)
			{
				aDocument.AddSubHeader(Txt.Get("OrderSepaMultRemitt_DirDebSubHeader"));
				aDocument.AddDictionaryEntry(Txt.Get("OrderSepaMultRemitt_CreditorID"), m_sCreditorID);
				aDocument.AddDictionaryEntry(Txt.Get("OrderSepaMultRemitt_LocalInstrumentCode"), SepaLocalInstrumentCodeConverter.GetDescription(m_sLocalInstrumentCode));
				aDocument.AddDictionaryEntry(Txt.Get("OrderSepaMultRemitt_SequenceType"), SepaSequenceTypeConverter.GetDescription(m_sSequenceType));
			}

			Galvira.FinModel.Paymt.AppendPaymtListReport(aDocument, m_vSlavePaymts);
			
			return aDocument;
		}
		#endregion

		#region Members
		AcctPaymt        m_aMasterPaymt;
		ModelObjectList  m_vSlavePaymts;

		bool         m_fDirDeb;
		string       m_sInitiatorName;
		SepaTriState m_nBtchBookg;
		string       m_sPmtInfId;
		SwiftDate    m_tScheduleDate;
		string       m_sCreditorID;
		string       m_sLocalInstrumentCode;
		string       m_sSequenceType;
		#endregion
	}
}
