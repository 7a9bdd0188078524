using System;
using System.IO;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.AcctAlarm

	/// <summary>
	/// An alarm the user set on a payment or standing order of an account: at AlarmDateTime the
	/// app reminds of it with a notification (GetDisclosure). The alarm keeps the OID of its
	/// payment; it is stored with the account once it is added to Acct.Alarms.
	/// </summary>
	public class AcctAlarm : ModelObject
	{
		private int m_nPaymtOID;
		private DateTime m_tAlarmDateTime;
		private bool m_fEnabled;
		private Paymt m_aPaymt;			// found by m_nPaymtOID when first needed
		private Acct m_aAcct;

		public AcctAlarm(Paymt aPaymt) : base(aPaymt.Model)
		{
			m_aPaymt = aPaymt;
			m_nPaymtOID = aPaymt.OID;
			m_aAcct = aPaymt.Acct;
		}

		/// <summary>
		/// Fields are read in the order WriteBin writes them.
		/// </summary>
		internal AcctAlarm(Model aModel, Acct aAcct, PersistBinData aBinData) : base(aModel, aBinData)
		{
			m_aAcct = aAcct;
			m_nPaymtOID = aBinData.ReadInt32();
			m_tAlarmDateTime = aBinData.ReadDateTime();
			m_fEnabled = aBinData.ReadBool();
		}

		internal override void WriteBin(PersistBinData aBinData)
		{
			base.WriteBin(aBinData);
			aBinData.WriteInt32(m_nPaymtOID);
			aBinData.WriteDateTime(m_tAlarmDateTime);
			aBinData.WriteBool(m_fEnabled);
		}

		public Acct Acct
		{
			get { return m_aAcct; }
		}

		public int PaymtOID
		{
			get { return m_nPaymtOID; }
		}

		/// <summary>
		/// The payment or standing order of the alarm; null once it is gone.
		/// </summary>
		public Paymt Paymt
		{
			get {
				if (m_aPaymt == null && m_aAcct != null) {
					if (m_aAcct.Paymts != null)
						m_aPaymt = (Paymt)m_aAcct.Paymts.FindObject(m_nPaymtOID);
					if (m_aPaymt == null && m_aAcct.Stos != null)
						m_aPaymt = (Paymt)m_aAcct.Stos.FindObject(m_nPaymtOID);
				}
				return m_aPaymt;
			}
		}

		/// <summary>
		/// MinValue while no time is set.
		/// </summary>
		public DateTime AlarmDateTime
		{
			get { return m_tAlarmDateTime; }
			set { if (value != m_tAlarmDateTime) { m_tAlarmDateTime = value; SetDirty(true); } }
		}

		public bool IsEnabled
		{
			get { return m_fEnabled; }
			set { if (value != m_fEnabled) { m_fEnabled = value; SetDirty(); } }
		}

		/// <summary>
		/// The notification of the alarm: the payment's caption as title, its kind and date as
		/// text and its amount as value.
		/// </summary>
		public ModelDisclosure GetDisclosure()
		{
			Paymt aPaymt = Paymt;
			string sTitle = (aPaymt != null) ? aPaymt.Caption : null;
			string sText = null;
			string sValue = null;
			if (aPaymt != null) {
				sText = aPaymt.TypeCaption;
				if (!aPaymt.Date.IsNull)
					sText += " " + Model.FormatDate(aPaymt.Date);
				sValue = aPaymt.AmountDisplayString;
			}
			return new ModelDisclosure(OID, ModelDisclosures.GetWalletOID(Model.WalletFile), ModelDisclosureType.Alarm,
				ModelDisclosureActions.None, m_tAlarmDateTime, sTitle, sText, m_aAcct?.AcctName, sValue);
		}

		public override string Caption
		{
			get { return Paymt?.Caption ?? String.Empty; }
		}

		public override int CompareTo(object aObject)
		{
			AcctAlarm aAlarm = (AcctAlarm)aObject;
			int nDiff = m_tAlarmDateTime.CompareTo(aAlarm.m_tAlarmDateTime);
			return (nDiff != 0) ? nDiff : OID.CompareTo(aAlarm.OID);
		}

		internal void SetAcct(Acct aAcct)
		{
			m_aAcct = aAcct;
		}
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.AcctAlarms

	/// <summary>
	/// The alarms of an account, soonest first.
	/// </summary>
	public sealed class AcctAlarms : ModelCollection
	{
		private Acct m_aAcct;

		internal AcctAlarms(Model aModel, Acct aAcct) : base(aModel, 42, PersistFormat.Bin)
		{
			m_aAcct = aAcct;
			Load("Acct" + aAcct.OID.ToString() + Path.DirectorySeparatorChar + "Alarms");
		}

		public Acct Acct
		{
			get { return m_aAcct; }
		}

		public override int Add(ModelObject aObject)
		{
			((AcctAlarm)aObject).SetAcct(m_aAcct);
			return InsertObject(aObject);
		}

		/// <summary>
		/// The alarm of the given OID.
		/// </summary>
		public AcctAlarm FindAlarm(int nOID)
		{
			return FindObject(nOID) as AcctAlarm;
		}

		/// <summary>
		/// The alarm set on a payment or standing order.
		/// </summary>
		public AcctAlarm FindAlarm(ModelObject aPaymt)
		{
			foreach (AcctAlarm aAlarm in this) {
				if (aAlarm.PaymtOID == aPaymt.OID)
					return aAlarm;
			}
			return null;
		}

		protected override bool OnReadBin(PersistBinData aBinData)
		{
			LoadObject(new AcctAlarm(Model, m_aAcct, aBinData));
			return true;
		}
	}
}
