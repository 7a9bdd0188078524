/*
 * Models an account payment that the bank forwards to other banks, and tracks it from a local
 * draft through the outbox to a bank-advised entry. The state is a bit set: a main state, read
 * through the AcctPaymtState.All mask, plus flag bits such as BatchMaster, BatchSlave, Warning and
 * Delete. Most members read or rebuild this bit set. A local payment becomes an outbox order
 * through ValidateOrder, CanSubmitOrder and then SubmitOrder, which store the order's OID. The
 * outbox later reports progress through OutboxNotify, which moves the state on. Batch masters
 * reach their members through the parent collection, and Match scores how well another payment
 * fits this one.
 */
using System;
using System.Collections.Generic;

using Galvira.Util;
using Galvira.Swift;
using Galvira.Sepa;


namespace Galvira.FinModel
{
	//  an Order on which we rely on the bank for forwarding to other banks

 public class AcctPaymt : Paymt, ISubmitOrder
 {
	/// <summary>
	/// Main state combined with flag bits; every change made through State marks the object dirty.
	/// </summary>
	AcctPaymtState m_nState;

	/// <summary>
	/// The outbox and outlook references are not kept in the binary form. WriteBin stores zeros and
	/// the loading constructor discards them, so after a load both start at 0.
	/// </summary>
	[Persist(Serialization = SerializationMode.Exclude)]
	int m_nOutboxOID;

	[Persist(Serialization=SerializationMode.Exclude)]
	int m_nOutlookOID;

	/// <summary>
	/// OID of the batch this payment belongs to; Show uses it to look up a slave's master.
	/// </summary>
	int m_nBatchOID;

	AcctStmtEntryFlag m_nFlag;

	string m_sInitiatorName;

	SepaTriState m_nBtchBookg;

	string m_sUsedTAN;

	/// <summary>
	/// Standing order this payment was created from, if any. It is not persisted, and SubmitOrder
	/// advances its schedule once an order is posted.
	/// </summary>
	[Persist(Serialization=SerializationMode.Exclude)]
	AcctSto m_aOriginatingSto;


	/// <summary>
	/// Local payments start flagged OK when the model treats expected entries as already matched;
	/// other states keep the default flag.
	/// </summary>
	internal AcctPaymt(Model aModel, AcctPaymtState nState = AcctPaymtState.Local)
		: base(aModel)
	{
		m_nState = nState;
		if (nState == AcctPaymtState.Local)
		{
			if (aModel.FlagExpectedEntriesAsOK)
			{
				m_nFlag = AcctStmtEntryFlag.OK;
			}
		}
	}


	/// <summary>
	/// Chains to the Local constructor, so the flag rule above applies; the currency is taken from
	/// the account.
	/// </summary>
	public AcctPaymt(Acct aAcct, bool fDebit = true)
		: this(aAcct.Model)
	{
		this.Acct = aAcct;
		this.CurrencyCode = aAcct.Currency;
		this.Debit = fDebit;
	}

	/// <summary>
	/// Built from a booked statement entry, so it starts as AdvisedPaymt rather than Local, and the
	/// OK flag rule does not apply.
	/// </summary>
	internal AcctPaymt(AcctStmtEntry aNewEntry)
		: base(aNewEntry)
	{
		// transcribe the booking synopsis (candidate for an enquiry)
		m_nState = AcctPaymtState.AdvisedPaymt;
	}

	internal AcctPaymt(IPaymtTemplate aPaymtTemplate, PaymtClass nClass, bool fDebit)
		: base(aPaymtTemplate, nClass, fDebit)
	{
		m_nState = AcctPaymtState.Local;
		if (this.Model.FlagExpectedEntriesAsOK)
		{
			m_nFlag = AcctStmtEntryFlag.OK;
		}
	}


	/// <summary>
	/// Reads the fields in exactly the order WriteBin writes them after the base data. A change to
	/// one side must be mirrored in the other, or every later field is read shifted.
	/// </summary>
	internal AcctPaymt(Model aModel, Acct aAcct, PersistBinData aBinData)
		: base(aModel, aAcct, aBinData)
	{
		m_nState = (AcctPaymtState)aBinData.ReadInt32();
		// skip m_nOutboxOID
		aBinData.ReadInt32();
		// skip m_nOutlookOID
		aBinData.ReadInt32();
		m_nBatchOID = aBinData.ReadInt32();
		m_nFlag = (AcctStmtEntryFlag)aBinData.ReadInt32();
		m_sInitiatorName = aBinData.ReadString();
		m_nBtchBookg = (SepaTriState)aBinData.ReadByte();
		m_sUsedTAN = aBinData.ReadString();
	}

	internal override void WriteBin(PersistBinData aBinData)
	{
		base.WriteBin(aBinData);
		// The outbox and outlook OIDs are written as 0, so neither survives a save and load.
		aBinData.WriteInt32((int)m_nState);
		aBinData.WriteInt32(0);  // m_nOutboxOID
		aBinData.WriteInt32(0);  // m_nOutlookOID
		aBinData.WriteInt32(m_nBatchOID);
		aBinData.WriteInt32((int)m_nFlag);
		aBinData.WriteString(m_sInitiatorName);
		aBinData.WriteByte((byte)m_nBtchBookg);
		aBinData.WriteString(m_sUsedTAN);
	}

	//
	// Essential accessors

	public override bool IsLocal
	{
		// True when the Local bit is set, whatever flag bits sit beside it.
		get { return (m_nState & AcctPaymtState.Local) != 0; }
	}

	//
	// Other Accessors

	public override PaymtType Type
	{
		get { return Debit ? PaymtType.Expense : PaymtType.Income; }
	}

	public override bool IsEmphasized
	{
		get { return IsDue(SwiftDate.Now);  }
	}

	public bool IsDue(SwiftDate tDate)
	{
		// Only a non-slave, still local payment with a date can be due. A date of yesterday
		// checked against today gives true; a null date always gives false.
		if ((m_nState & AcctPaymtState.BatchSlave) == 0
			&& (m_nState & AcctPaymtState.Local) != 0
			&& !ScheduledDate.IsNull)
		{
			return ScheduledDate <= tDate;
		}
		else
		{
			return false;
		}
	}

	public override PaymtIcon Icon
	{
		get
		{
			PaymtIcon nIcon = PaymtIcon.Null;
			bool fBatch = (m_nState & AcctPaymtState.BatchMaster) != 0;
			bool fWarning = (m_nState & AcctPaymtState.Warning) != 0;

			// The main state picks the base icon, and BatchMaster switches it to the multiple
			// form. For example, OutboxRemitt with BatchMaster and without Warning gives
			// MultOutboxCollective with the sync overlay. States outside these cases keep Null.
			switch (m_nState & AcctPaymtState.All)
			{
				case AcctPaymtState.Local:
				{
					if (fBatch)
					{
						nIcon = PaymtIcon.MultPaymt;
					}
					else
					{
						nIcon = PaymtIcon.Paymt;
						// A local single payment whose class can no longer form an order gets a
						// warning overlay; an unclassified one does not.
						if (Class != PaymtClass.None
							&& !CanCreateOrder(Class))
						{
							nIcon |= PaymtIcon.OverlayWarn;
						}
					}
				}
				break;

				case AcctPaymtState.OutboxRemitt:
				case AcctPaymtState.OutboxCancelPostdatedRemitt:
				{
					nIcon = fBatch ? PaymtIcon.MultOutboxCollective : PaymtIcon.OutboxCollective;
					if (fWarning)
					{
						nIcon |= PaymtIcon.OverlayWarn;
					}
					else
					{
						nIcon |= PaymtIcon.OverlaySync;
					}
				}
				break;

				// A sent order shows the success overlay unless Warning has been set since.
				case AcctPaymtState.OutboxRemittSent:
				{
					nIcon = fBatch ? PaymtIcon.MultOutboxCollective : PaymtIcon.OutboxCollective;
					if (fWarning)
					{
						nIcon |= PaymtIcon.OverlayWarn;
					}
					else
					{
						nIcon |= PaymtIcon.OverlaySuccess;
					}
				}
				break;

				case AcctPaymtState.PostdatedRemitt:
				{
					nIcon = fBatch ? PaymtIcon.MultOutboxCollective : PaymtIcon.OutboxCollective;
					if (fWarning)
					{
						nIcon |= PaymtIcon.OverlayWarn;
					}
				}
				break;

				case AcctPaymtState.AdvisedPaymt:
				{
					nIcon = PaymtIcon.Book;
				}
				break;
			}
			return nIcon;
		}
	}


	public override string TypeCaption
	{
		get
		{
			string sType;

			// A derived order type exists only for local payments on online accounts, and it wins
			// over every state-based caption.
			OutboxOrderType nOrderType = DeriveOrderType();
			if (nOrderType != OutboxOrderType.None)
			{
				sType = OutboxOrder.GetOrderTypeText(nOrderType);
			}
			else
			{
				// Default caption, kept whenever no case below replaces it, for instance when an
				// outbox order can no longer be found.
				sType = Txt.Get("AcctPaymt_Paymt");
				if ((m_nState & AcctPaymtState.BatchMaster) != 0)
				{
					switch (m_nState & AcctPaymtState.All)
					{
						case AcctPaymtState.Local:
						{
							sType = Debit
								? Txt.Get("AcctPaymt_BatchRemitt")
								: Txt.Get("AcctPaymt_BatchDirDeb");
						}
						break;

						case AcctPaymtState.OutboxRemitt:
						case AcctPaymtState.OutboxCancelPostdatedRemitt:
						case AcctPaymtState.OutboxRemittSent:
						{
							OutboxOrder aOrder = GetOutboxOrder();
							if (aOrder != null)
							{
								sType = aOrder.OrderTypeText;
							}
						}
						break;

						case AcctPaymtState.PostdatedRemitt:
						{
							sType = Debit
								? Txt.Get("AcctPaymt_BankPostdatedBatchRemitt")
								: Txt.Get("AcctPaymt_BankPostdatedBatchDirDeb");
						}
						break;

						case AcctPaymtState.AdvisedPaymt:
						{
							sType = Txt.Get("AcctPaymt_BankBatchRemitt");
						}
						break;
					}
				}
				else
				{
					switch (m_nState & AcctPaymtState.All)
					{
						case AcctPaymtState.Local:
						{
							// A local single payment shows its schema title when the model has a
							// schema for its class and direction.
							PaymtSchema aPaymtSchema = this.Model.PaymtSchemas.GetPaymtSchema(Class, Debit);
							if (aPaymtSchema != null)
							{
								sType = aPaymtSchema.DisplayTitle;
							}
						}
						break;

						case AcctPaymtState.OutboxRemitt:
						case AcctPaymtState.OutboxCancelPostdatedRemitt:
						case AcctPaymtState.OutboxRemittSent:
						{
							OutboxOrder aOrder = GetOutboxOrder();
							if (aOrder != null)
							{
								sType = aOrder.OrderTypeText;
							}
						}
						break;

						case AcctPaymtState.PostdatedRemitt:
						{
							sType = Debit
								? Txt.Get("AcctPaymt_BankPostdatedRemitt")
								: Txt.Get("AcctPaymt_BankPostdatedDirDeb");
						}
						break;

						case AcctPaymtState.AdvisedPaymt:
						{
							sType = Txt.Get("AcctPaymt_BankRemitt");
						}
						break;
					}
				}
			}
			return sType;
		}
	}

	public override ModelDocument CreateReport()
	{
		ModelDocument aReport = base.CreateReport();
		aReport.HeaderText = TypeCaption;

		AddReportScheduleDate(aReport);
		AddReportOutboxInfo(aReport);

		// A batch master lists its members after its own details.
		if ((this.State & AcctPaymtState.BatchMaster) != 0)
		{
			ModelObjectList aBatch = Paymts.GetBatch(this);
			if (aBatch != null && aBatch.Count > 0)
			{
				Paymt.AppendPaymtListReport(aReport, aBatch);
			}
		}
		return aReport;
	}

	protected override PaymtSchema GetReportSchema()
	{
		PaymtSchema aSchema = null;
		OutboxOrderType nOrderType = DeriveOrderType();
		// The order schema is used only when the account opens orders of the derived type.
		// Otherwise, or when no such schema exists, the base schema applies.
		if (this.Acct.OpensOrder(nOrderType))
		{
			aSchema = this.Model.PaymtSchemas.GetOrderSchema(nOrderType);
		}
		if (aSchema == null)
		{
			aSchema = base.GetReportSchema();
		}
		return aSchema;
	}

	protected void AddReportScheduleDate(ModelDocument aReport)
	{
		OutboxOrderType nOrderType = DeriveOrderType();
		// The schedule section appears only when the account does not open an order of the derived
		// type; a null date prints as empty text.
		if (!this.Acct.OpensOrder(nOrderType))
		{
			aReport.AddSubHeader(Txt.Get("AcctPaymt_ReportScheduleDateSubHeader"));
			SwiftDate tDateLocal = this.ScheduledDate;
			string sText = (tDateLocal.IsNull) ? string.Empty : tDateLocal.ToDateTime().ToLongDateString();
			aReport.AddDictionaryEntry(Txt.Get("AcctPaymt_ReportScheduleDateLabel"), sText);
		}
	}

	protected void AddReportOutboxInfo(ModelDocument aReport)
	{
		OutboxOrder aOrderInfo = GetOutboxOrder();
		if (aOrderInfo != null)
		{
			aReport.AddSubHeader(Txt.Get("AcctPaymt_ReportOutboxInfoResponseSubHeader"));
			aReport.AddDictionaryEntry(Txt.Get("AcctPaymt_ReportOutboxInfoStateLabel"), aOrderInfo.StateText);
			aReport.AddDictionaryEntry(Txt.Get("AcctPaymt_ReportOutboxExecutedDateTimeLabel"), (string)aOrderInfo.GetTableValue("ExecutedDateTime"));
			aReport.AddDictionaryEntry(Txt.Get("AcctPaymt_ReportOutboxInfoReferenceLabel"), aOrderInfo.OrderReference);
			aReport.AddDictionaryEntry(Txt.Get("AcctPaymt_ReportOutboxInfoResponeLabel"), string.Join(Environment.NewLine, aOrderInfo.ResponseTexts));
		}
	}

	//
	// Public accessors

	public new AcctPaymts Paymts
	{
		get { return (AcctPaymts)this.Parent; }
	}

	/// <summary>
	/// Listed on its own: the members of a batch are listed with their batch.
	/// </summary>
	public bool IsVisible
	{
		get { return (m_nState & AcctPaymtState.BatchSlave) == 0; }
	}

	public AcctPaymtState State
	{
		get { return m_nState; }
		// Assigns the whole bit set, so callers that must keep BatchMaster OR in the saved bit
		// themselves, as OutboxNotify does.
		set
		{
			if (value != m_nState)
			{
				m_nState = value;
				SetDirty(false);
			}
		}
	}

	public bool IsFailedOutboxRemitt
	{
		get
		{
			// Both bits must be present; OutboxRemitt alone or Warning alone gives false.
			AcctPaymtState nFailedOutboxState = AcctPaymtState.OutboxRemitt | AcctPaymtState.Warning;
			return (m_nState & nFailedOutboxState) == nFailedOutboxState;
		}
	}

	public OutboxOrderType DeriveOrderType()
	{
		// Non-local payments, and accounts that are missing or not online, never yield an order
		// type.
		if (!IsLocal
			|| this.Acct == null
			|| !this.Acct.IsOnlineAccount)
		{
			return OutboxOrderType.None;
		}

		OutboxOrderType nOrderType = OutboxOrderType.None;
		if ((m_nState & AcctPaymtState.BatchMaster) != 0)
		{
			// Batch masters map to the multiple order types and single payments to the single
			// ones; Debit selects transfer versus direct debit. DTAZV has only an outgoing form,
			// so a DTAZV credit stays None, as does any other class.
			switch (this.Class)
			{
				case PaymtClass.SEPA:
				{
					nOrderType = this.Debit
						? OutboxOrderType.SepaMultRemitt
						: OutboxOrderType.SepaMultDirDeb;
				}
				break;

				case PaymtClass.DTAUS:
				{
					nOrderType = this.Debit
						? OutboxOrderType.MultClassicalRemitt
						: OutboxOrderType.MultClassicalDirDeb;
				}
				break;

				case PaymtClass.DTAZV:
				{
					if (this.Debit)
					{
						nOrderType = OutboxOrderType.MultIntRemitt;
					}
				}
				break;
			}
		}
		else
		{
			switch (this.Class)
			{
				case PaymtClass.SEPA:
				{
					nOrderType = this.Debit
						? OutboxOrderType.SepaSingRemitt
						: OutboxOrderType.SepaSingDirDeb;
				}
				break;

				case PaymtClass.DTAUS:
				{
					nOrderType = this.Debit
						? OutboxOrderType.ClassicalRemitt
						: OutboxOrderType.ClassicalDirDeb;
				}
				break;

				case PaymtClass.DTAZV:
				{
					if (this.Debit)
					{
						nOrderType = OutboxOrderType.IntRemitt;
					}
				}
				break;
			}
		}
		return nOrderType;
	}

	public int OutboxOID
	{
		get { return m_nOutboxOID; }
		set
		{
			if (value != m_nOutboxOID)
			{
				m_nOutboxOID = value;
				SetDirty(false);
			}
		}
	}

	public OutboxOrder GetOutboxOrder()
	{
        OutboxOrder aOrder = null;
        // An OID of 0 means no outbox order, and FindOrder is not consulted; a nonzero OID whose
        // order is gone also yields null.
        if (m_nOutboxOID != 0)
        {
            aOrder = this.Model.Outbox.FindOrder(m_nOutboxOID);
        }
		return aOrder;
    }

    public int OutlookOID
	{
		get { return m_nOutlookOID; }
		set
		{
			if (value != m_nOutlookOID)
			{
				m_nOutlookOID = value;
				SetDirty(false);
			}
		}
	}

	internal int BatchOID
	{
		get { return m_nBatchOID; }
		set
		{
			if (value != m_nBatchOID)
			{
				m_nBatchOID = value;
				SetDirty(false);
			}
		}
	}

	public AcctStmtEntryFlag Flag
	{
		get { return m_nFlag; }
		set
		{
			if (value != m_nFlag)
			{
				m_nFlag = value;
				SetDirty(false);
			}
		}
	}

	public string InitiatorName
	{
		get { return m_sInitiatorName; }
		set
		{
			// The value is normalised before the comparison, so an assignment that differs only in
			// what Model.Trim removes does not mark the object dirty.
			string sNorm = Model.Trim(value);
			if (m_sInitiatorName != sNorm)
			{
				m_sInitiatorName = sNorm;
				SetDirty(false);
			}
		}
	}

	public SepaTriState BatchBooking
	{
		get { return m_nBtchBookg; }
		set
		{
			if (value !=  m_nBtchBookg)
			{
				m_nBtchBookg = value;
				SetDirty(false);
			}
		}
	}

	public string UsedTAN
	{
		get { return m_sUsedTAN; }
		set
		{
			string sNorm = Model.Trim(value);
			if (sNorm != m_sUsedTAN)
			{
				m_sUsedTAN = sNorm;
				SetDirty(false);
			}
		}
	}

	internal AcctSto OriginatingSto
	{
		get { return m_aOriginatingSto; }
		set { m_aOriginatingSto = value; }
	}

	public bool Show
	{
		get
		{
			// A batch slave is shown on its own only when its master cannot be found, and never
			// when it has no parent collection. IsVisible, by contrast, hides every slave.
			if ((m_nState & AcctPaymtState.BatchSlave) != 0)
			{
				if (Paymts != null)
				{
					AcctPaymt aMaster = Paymts.FindBatchMaster(m_nBatchOID);
					return aMaster == null;
				}
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// The number of payments in the batch this payment is master of.
	/// </summary>
	public int BatchSlaveCount
	{
		get { return (Paymts != null) ? Paymts.GetBatch(this).Count : 0; }
	}

	public void UpdateBatchPaymtPurpose(int nCount)
	{
		this.PaymtPurpose = CreateBatchPaymtPurpose(nCount);
	}

	/// <summary>
	/// Copies the batch settings to the slaves and returns how many there are.
	/// </summary>
	public int UpdateBatchSlaves()
	{
		// Only the fields shared by a whole batch are copied to each member.
		ModelObjectList aBatch = Paymts.GetBatch(this);
		foreach (AcctPaymt aSlave in aBatch)
		{
			aSlave.PmtInfId = this.PmtInfId;
			aSlave.ScheduledDate = this.ScheduledDate;

			aSlave.InitiatorName = this.InitiatorName;
			aSlave.BatchBooking = this.BatchBooking;

			// A SEPA master with Debit false is a direct debit, so its creditor id, local
			// instrument and sequence type are copied as well.
			if (Class == PaymtClass.SEPA && !Debit)
			{
				aSlave.CreditorId = CreditorId;
				aSlave.LocalInstrumentCode = LocalInstrumentCode;
				aSlave.SequenceType = SequenceType;
			}
		}
		return aBatch.Count;
	}

	// ISubmitOrder interface

	public string ValidateOrder(OutboxOrderType nOrderType)
	{
		// The order type decides which payment class to check; classes other than SEPA and DTAZV
		// pass unchecked. Null means valid; any string is the error text, with SEPA errors joined
		// one per line.
		PaymtClass nPaymtClass = OutboxOrder.GetOrderPaymtClass(nOrderType);
		List<string> aErrors = new List<string>();
		switch (nPaymtClass)
		{
			case PaymtClass.SEPA:
			{
				if (!(CanCreateSepa(true, aErrors)))
				{
					return String.Join(Environment.NewLine, aErrors.ToArray());
				}
				break;
			}

			case PaymtClass.DTAZV:
			{
				if (String.IsNullOrEmpty(this.PayeePayerBankCode)
					&& String.IsNullOrEmpty(this.PayeePayerBankAddress))
				{
					return Txt.Get("AcctPaymt_ErrorNeedPayeeBankCodeOrAddress");
				}
				if (!(CanCreateFinIntRemitt()))
				{
					return "Error";
				}
				break;
			}
		}
		return null;
	}

	public bool CanSaveOrder(OutboxOrderType nOrderType)
	{
		// Only single SEPA transfers, single SEPA debits and international transfers can be saved
		// without being submitted.
		switch (nOrderType)
		{
			case OutboxOrderType.SepaSingRemitt:
			case OutboxOrderType.SepaSingDirDeb:
			case OutboxOrderType.IntRemitt:
				return true;
		}
		return false;
	}

	public void SaveOrder(OutboxOrderType nOrderType)
	{
		// The class is set inside an update; the payment is then added to its account's collection
		// if it has no parent yet.
		BeginUpdate();
		this.Class = OutboxOrder.GetOrderPaymtClass(nOrderType);
		EndUpdate();
		if (this.Parent == null)
		{
			this.Acct.Paymts.Add(this);
		}
	}
	
	public bool CanSubmitOrder(OutboxOrderType nOrderType)
	{
		// An account that does not support the type rules it out; with no account, only the type
		// list below decides.
		if (this.Acct != null && !this.Acct.SupportsOrder(nOrderType))
		{
			return false;
		}

		switch (nOrderType)
		{
			case OutboxOrderType.IntRemitt:
			case OutboxOrderType.SepaSingRemitt:
			case OutboxOrderType.SepaSingDirDeb:

			case OutboxOrderType.CancelPostdatedSingRemitt:
			case OutboxOrderType.SepaCancelPostdatedSingRemitt:
			case OutboxOrderType.SepaCancelPostdatedSingDirDeb:

			case OutboxOrderType.Reclassification:
			case OutboxOrderType.SepaReclassification:
				return true;
		}
		return false;
	}

	public OutboxOrder SubmitOrder(Outbox aOutbox, OutboxOrderType nOrderType)
	{
		// SaveOrder runs first so the payment has its class and a parent before the order is
		// built.
		SaveOrder(nOrderType);
		BeginUpdate();
		switch (nOrderType)
		{
			case OutboxOrderType.IntRemitt:
			case OutboxOrderType.Reclassification:
			case OutboxOrderType.SepaReclassification:
			{
				// forced execution (or rather response) of these "immediate exec" orders
				this.ScheduledDate = SwiftDate.Now;
			}
			break;

			case OutboxOrderType.SepaSingRemitt:
			{
				// a date in the past is moved to today
				if (this.ScheduledDate < SwiftDate.Now)
				{
					this.ScheduledDate = SwiftDate.Now;
				}
			}
			break;

			case OutboxOrderType.SepaSingDirDeb:
			{
				// a date in the past is moved to today
				if (this.ScheduledDate < SwiftDate.Now)
				{
					this.ScheduledDate = SwiftDate.Now;
				}
			}
			break;
		}
		OutboxOrder aOrder = CreateOrder(nOrderType);
		// A payment that makes no valid order stays saved, and null tells that nothing was posted.
		if (aOrder == null)
		{
			EndUpdate();
			return null;
		}
		this.Model.Outbox.PostOrder(aOrder);
		// The stored OID links this payment to its outbox entry; GetOutboxOrder, RepairOutboxState
		// and OutboxNotify rely on it.
		OutboxOID = aOrder.OID;
		// State is assigned whole, so no other bits carry over. Cancellation orders get their own
		// state so that a later deletion or failure can be told apart from that of a plain
		// transfer.
		switch (nOrderType)
		{
			case OutboxOrderType.IntRemitt:
			case OutboxOrderType.Reclassification:
			case OutboxOrderType.SepaReclassification:
			case OutboxOrderType.SepaSingRemitt:
			case OutboxOrderType.SepaSingDirDeb:
			{
				this.State = AcctPaymtState.OutboxRemitt;
			}
			break;

			case OutboxOrderType.CancelPostdatedSingRemitt:
			case OutboxOrderType.SepaCancelPostdatedSingRemitt:
			case OutboxOrderType.SepaCancelPostdatedSingDirDeb:
			{
				this.State = AcctPaymtState.OutboxCancelPostdatedRemitt;
			}
			break;

			default:
			{
				this.State = AcctPaymtState.OutboxRemitt;
			}
			break;
		}
		EndUpdate();
		// A submitted order takes the role of the order in the bank system.  Hence the 
		// source STO is deemed to be successfully executed. (This causes the schedule to
		// jump to the next occurrence, if forever.)
		if (m_aOriginatingSto != null)
		{
			m_aOriginatingSto.BumpSchedule();
		}
		return aOrder;
	}

	public void OutboxNotify(OutboxOrder aOrder)
	{
		BeginUpdate();
		// Both parts are captured before any change, so the BatchMaster bit can be put back into
		// the whole states assigned below.
		AcctPaymtState nBatchMaster = m_nState & AcctPaymtState.BatchMaster;
		AcctPaymtState nInOutboxState = m_nState & AcctPaymtState.All;
		switch (aOrder.State)
		{
			case OutboxOrderState.Active:
			{
				// no attempt was made to send the order to the bank, so the warning
				// and any used TAN are cleared
				this.State &= ~AcctPaymtState.Warning;
				this.UsedTAN = null;
			}
			break;

			case OutboxOrderState.Failed:
			{
				switch (nInOutboxState)
				{
					case AcctPaymtState.OutboxRemitt:
					{
						// an attempt was made to connect to bank, may or may not have been
						// successful (Mind the case with automatic retry) but at least a TAN
						// was found. For purposes of the UI, we say that the submission has
						// failed and needs to be checked
						this.UsedTAN = aOrder.UsedTAN;
						this.State |= AcctPaymtState.Warning;
					}
					break;

					case AcctPaymtState.OutboxCancelPostdatedRemitt:
					{
						// the cancellation did not make it to the bank: we must keep this info and show it
						// as a custom state warning ("cancel execution failed")
						this.State |= AcctPaymtState.Warning;
					}
					break;

					case AcctPaymtState.Local:
					{
						// A payment still Local when its order fails is marked with the Delete bit
						// rather than reset.
						this.State |= AcctPaymtState.Delete;
					}
					break;
				}
			}
			break;

			case OutboxOrderState.Sending:
			{
				switch (nInOutboxState)
				{
					case AcctPaymtState.OutboxRemitt:
					case AcctPaymtState.OutboxCancelPostdatedRemitt:
					{
						// set the warning state meaning that the actual action is unknown and should be checked
						this.State |= AcctPaymtState.Warning;
					}
					break;
				}
			}
			break;

			// the order was deleted from the Outbox
			case OutboxOrderState.Deleted:
			{
				// The link is dropped first; an OutboxRemitt payment then returns to Local and
				// keeps BatchMaster.
				this.OutboxOID = 0;

				switch (nInOutboxState)
				{
					case AcctPaymtState.OutboxRemitt:
					{
						this.State = AcctPaymtState.Local | nBatchMaster;
					}
					break;

					case AcctPaymtState.OutboxCancelPostdatedRemitt:
					{
						// the item in the "Outbox" was an order to cancel an already-known
						// postdated order, which thus stays in its postdated state
						this.State = AcctPaymtState.PostdatedRemitt | nBatchMaster;
					}
					break;

					case AcctPaymtState.Local:
					{
						// As with a failure, a still Local payment whose order is deleted gets the
						// Delete bit.
						this.State |= AcctPaymtState.Delete;
					}
					break;
				}
			}
			break;

			case OutboxOrderState.Succeeded:
			case OutboxOrderState.SucceededInfo:
			case OutboxOrderState.SucceededWarning:
			{
				// Other main states ignore success notices.
				switch (nInOutboxState)
				{
					// the bank's acceptance cancels any unsuccessful prior submission
					case AcctPaymtState.OutboxRemitt:
					{
						// however, the order has not reached its execution date yet, so it still
						// needs to be shown in the states of "sended to bank account" and "to 
						// be executed on ..."  
						this.OrderID = aOrder.OrderID;
						this.UsedTAN = aOrder.UsedTAN;
						this.State = AcctPaymtState.OutboxRemittSent | nBatchMaster;
					}
					break;
					case AcctPaymtState.OutboxCancelPostdatedRemitt:
					{
						// After successful submission, the order ceases to exist in the bank system
						this.OutboxOID = 0;

						this.OrderID = null;

						this.State = AcctPaymtState.Local | nBatchMaster;
					}
					break;
				}
			}
			break;
		}
		EndUpdate();
	}

	protected override string OnGetDefaultPaymtText()
	{
		string sText = TypeCaption;

		// Any bit of either submitted state is enough to append the outbox order's state text.
		AcctPaymtState nSubmittedStates = AcctPaymtState.OutboxRemitt | AcctPaymtState.OutboxRemittSent;
		if ((m_nState & nSubmittedStates) != 0)
		{
			OutboxOrder aOrder = GetOutboxOrder();
			if (aOrder != null)
			{
				sText = sText + " (" + aOrder.StateText + ")";
			}
		}

		// This is an equality test, not a bit test: a Local payment with any flag bit, such as
		// BatchMaster, gets no prepared suffix.
		if (m_nState == AcctPaymtState.Local
			&& this.Class != PaymtClass.None)
		{
			sText = sText + " (" + Txt.Get("AcctPaymt_Prepared") + ")";
		}

		return sText;
	}

	internal void RepairOutboxState()
	{
		// Clears an OID whose order no longer exists in the outbox and falls back the way
		// OutboxNotify does for a deletion; states not listed keep their main state.
		if (m_nOutboxOID != 0)
		{
			OutboxOrder aOrder = GetOutboxOrder();
			if (aOrder == null)
			{
				OutboxOID = 0;
				AcctPaymtState nBatchMaster = m_nState & AcctPaymtState.BatchMaster;
				switch (m_nState & AcctPaymtState.All)
				{
					case AcctPaymtState.OutboxRemitt:
					case AcctPaymtState._NOTIMPLEMENTED_OutboxPostdatedRemitt:
					{
						this.State = AcctPaymtState.Local | nBatchMaster;
					}
					break;

					case AcctPaymtState.OutboxCancelPostdatedRemitt:
					{
						this.State = AcctPaymtState.PostdatedRemitt | nBatchMaster;
					}
					break;
				}
			}
		}
	}

	public override int Match(Paymt aPaymt)
	{
		// A zero base score ends matching; otherwise each extra piece of evidence adds 100. For
		// example, a base of 7 with the used TAN found in the purpose gives 107.
		int nItemMatches = base.Match(aPaymt);
		if (nItemMatches == 0)
		{
			// fail in any of the details matching
			return 0;
		}

		string sPurposeNorm = Model.TextDigest(aPaymt.PaymtPurpose.Join(""));
		if (sPurposeNorm != null)
		{
			string sUsedTANNorm = Model.TextDigest(m_sUsedTAN);
			// The TAN counts only when its digest keeps the raw TAN's length and occurs in the
			// purpose digest.
			if (sUsedTANNorm != null
				&& (m_sUsedTAN != null && sUsedTANNorm.Length == m_sUsedTAN.Length
					&& sPurposeNorm.Contains(sUsedTANNorm)))
			{
				nItemMatches += 100;
			}
		}

		if ((m_nState & AcctPaymtState.BatchMaster) != 0)
		{
			if (sPurposeNorm != null)
			{
				ModelObjectList aBatchList = Paymts.GetBatch(this);
				if (aBatchList != null && aBatchList.Count > 0)
				{
					string sPurposeCount;
					// For a master with 3 members, each count phrase ending in 3 that appears in
					// the purpose digest adds 100, so the two phrases together can add 200.
					sPurposeCount = Model.TextDigest("Anzahl" + aBatchList.Count);  // $locale
					if (sPurposeNorm.Contains(sPurposeCount))
					{
						nItemMatches += 100;
					}
					sPurposeCount = Model.TextDigest("Anzahl Sammlerposten:" + aBatchList.Count);  // $locale 
					if (sPurposeNorm.Contains(sPurposeCount))
					{
						nItemMatches += 100;
					}
				}
			}

			// Payment information ids are compared without leading zeros. If they do not match
			// exactly, the digest of this id is searched for in the purpose, but only when it has
			// at least 4 characters.
			string sPmtInfIdtrim = _TrimPmtInfId(this.PmtInfId);
			if (sPmtInfIdtrim != null)
			{
				if (sPmtInfIdtrim == _TrimPmtInfId(aPaymt.PmtInfId))
				{
					nItemMatches += 100;
				}
				else if (sPurposeNorm != null)
				{
					// in case it is hidden within the purpose
					sPmtInfIdtrim = Model.TextDigest(sPmtInfIdtrim);
					if (sPmtInfIdtrim != null && sPmtInfIdtrim.Length >= 4 && sPurposeNorm.Contains(sPmtInfIdtrim))
					{
						nItemMatches += 100;
					}
				}
			}
		}
		return nItemMatches;
	}

	private static string _TrimPmtInfId(string sPmtInfId)
	{
		if (sPmtInfId == null)
		{
			return null;
		}
		// For example, "000123" becomes "123" before Model.Trim is applied.
		return Model.Trim(sPmtInfId.TrimStart(new char[] { '0' }));
	}
 }

}
