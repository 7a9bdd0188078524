using System;
using System.Collections.Generic;
using System.IO;
using Galvira.Util;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.Mandate

	/// <summary>
	/// A SEPA direct debit mandate, made out of the statement entries that a creditor collected
	/// under one mandate reference. Only the user's name and category for it are stored; the
	/// figures come from the entries that Mandates.CollectStmtEntries hands it.
	/// </summary>
	public class Mandate : ModelObject
	{
		private string m_sCreditorId;
		private string m_sMandateId;
		private string m_sUserName;
		private string m_sUserCategory;
		private List<AcctStmtEntry> m_vEntries;		// oldest first; not stored

		internal Mandate(Model aModel, string sCreditorId, string sMandateId) : base(aModel)
		{
			m_sCreditorId = sCreditorId;
			m_sMandateId = sMandateId;
			m_vEntries = new List<AcctStmtEntry>();
		}

		/// <summary>
		/// Fields are read in the order WriteBin writes them.
		/// </summary>
		internal Mandate(Model aModel, PersistBinData aBinData) : base(aModel, aBinData)
		{
			m_sCreditorId = aBinData.ReadString();
			m_sMandateId = aBinData.ReadString();
			m_sUserName = aBinData.ReadString();
			m_sUserCategory = aBinData.ReadString();
			m_vEntries = new List<AcctStmtEntry>();
		}

		internal override void WriteBin(PersistBinData aBinData)
		{
			base.WriteBin(aBinData);
			aBinData.WriteString(m_sCreditorId);
			aBinData.WriteString(m_sMandateId);
			aBinData.WriteString(m_sUserName);
			aBinData.WriteString(m_sUserCategory);
		}

		#region Stored properties

		public string CreditorId
		{
			get { return m_sCreditorId; }
		}

		public string MandateId
		{
			get { return m_sMandateId; }
		}

		/// <summary>
		/// The name the user gave the creditor; null shows the payee name of the entries.
		/// </summary>
		public string UserName
		{
			get { return m_sUserName; }
			set { string s = Model.Trim(value); if (s != m_sUserName) { m_sUserName = s; SetDirty(true); } }
		}

		public string UserCategory
		{
			get { return m_sUserCategory; }
			set { if (value != m_sUserCategory) { m_sUserCategory = value; SetDirty(); Model.Categories.AutoAddCategory(value); } }
		}

		#endregion
		#region Figures of the collections

		public int TotalCount
		{
			get { return m_vEntries.Count; }
		}

		private AcctStmtEntry LastEntry
		{
			get { return (m_vEntries.Count > 0) ? m_vEntries[m_vEntries.Count - 1] : null; }
		}

		/// <summary>
		/// The account of the last collection.
		/// </summary>
		public Acct LastAcct
		{
			get { return LastEntry?.Acct; }
		}

		/// <summary>
		/// The amount of the last collection, as a positive value.
		/// </summary>
		public decimal LastAmount
		{
			get { return (LastEntry != null) ? Math.Abs(LastEntry.DecValue) : 0.00m; }
		}

		public DateTime LastCollectionDate
		{
			get { return (LastEntry != null) ? LastEntry.EntryDate.ToDateTime() : DateTime.MinValue; }
		}

		public override string CurrencyCode
		{
			get { return LastEntry?.CurrencyCode ?? ModelRegionInfo.DefaultCurrencyCode; }
		}

		public override int CurrencyDecimals
		{
			get { return ModelRegionInfo.GetCurrencyDecimals(CurrencyCode); }
		}

		public string StmtPayeeName
		{
			get { return LastEntry?.PayeePayerName; }
		}

		public string StmtPurpose
		{
			get { return LastEntry?.PaymtPurposeDisplayString; }
		}

		/// <summary>
		/// The months between two collections, from the span of all collections rounded to whole
		/// months; 0 while there are less than two.
		/// </summary>
		public int MonthPeriod
		{
			get {
				if (m_vEntries.Count < 2)
					return 0;
				DateTime tFirst = m_vEntries[0].EntryDate.ToDateTime();
				double dDays = (LastCollectionDate - tFirst).TotalDays;
				int nMonths = (int)Math.Round(dDays / (m_vEntries.Count - 1) / (365.25 / 12));
				return Math.Max(nMonths, 1);
			}
		}

		public string MonthPeriodDescription
		{
			get { return Txt.Format("Mandate_MonthPeriod", MonthPeriod); }
		}

		/// <summary>
		/// The amount per month: the mean of the collections spread over the month period.
		/// </summary>
		public decimal MonthAverage
		{
			get {
				int nMonthPeriod = MonthPeriod;
				if (nMonthPeriod == 0)
					return 0.00m;
				decimal dTotal = 0.00m;
				foreach (AcctStmtEntry aEntry in m_vEntries)
					dTotal += Math.Abs(aEntry.DecValue);
				return decimal.Round(dTotal / m_vEntries.Count / nMonthPeriod, CurrencyDecimals);
			}
		}

		/// <summary>
		/// No collection came for two periods (a single one: for a year).
		/// </summary>
		public bool Outdated
		{
			get {
				if (m_vEntries.Count == 0)
					return false;
				int nMonths = (MonthPeriod == 0) ? 12 : 2 * MonthPeriod;
				return LastCollectionDate.AddMonths(nMonths) < DateTime.Today;
			}
		}

		/// <summary>
		/// The mandate was last used on a hidden account.
		/// </summary>
		public bool Hidden
		{
			get { return LastAcct != null && (LastAcct.Flags & AcctFlags.Hide) != 0; }
		}

		#endregion
		#region ModelObject

		public override string Caption
		{
			get { return m_sUserName ?? StmtPayeeName ?? m_sMandateId; }
		}

		public override string ListSecondaryText
		{
			get { return StmtPurpose; }
		}

		public override bool IsGhost
		{
			get { return Outdated; }
		}

		/// <summary>
		/// The last collection took another amount than the one before.
		/// </summary>
		public override bool IsEmphasized
		{
			get {
				int nCount = m_vEntries.Count;
				return nCount >= 2 && Math.Abs(m_vEntries[nCount - 2].DecValue) != LastAmount;
			}
		}

		public override bool HasValue
		{
			get { return m_vEntries.Count > 0; }
		}

		public override decimal DecValue
		{
			get { return LastAmount; }
		}

		public override int CompareTo(object aObject)
		{
			Mandate aMandate = (Mandate)aObject;
			int nDiff = String.Compare(Caption, aMandate.Caption, StringComparison.CurrentCultureIgnoreCase);
			return (nDiff != 0) ? nDiff : OID.CompareTo(aMandate.OID);
		}

		#endregion
		#region Entries

		internal bool IsMandateOf(AcctStmtEntry aEntry)
		{
			return aEntry.MandateId == m_sMandateId && aEntry.CreditorId == m_sCreditorId;
		}

		internal void AddEntry(AcctStmtEntry aEntry)
		{
			int nIndex = m_vEntries.Count;
			while (nIndex > 0 && m_vEntries[nIndex - 1].EntryDate.CompareTo(aEntry.EntryDate) > 0)
				nIndex--;
			m_vEntries.Insert(nIndex, aEntry);
		}

		internal void ClearEntries()
		{
			m_vEntries.Clear();
		}

		#endregion
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.Mandates

	/// <summary>
	/// The direct debit mandates of the wallet. The views collect the statement entries into
	/// them while they are shown and remove them again when they close.
	/// </summary>
	public sealed class Mandates : ModelCollection
	{
		internal Mandates(Model aModel) : base(aModel, 42, PersistFormat.Bin)
		{
			Load("Mandates");
		}

		/// <summary>
		/// Hands every direct debit entry with creditor id and mandate reference to its mandate;
		/// a mandate not seen before is added.
		/// </summary>
		public void CollectStmtEntries()
		{
			BeginUpdate();
			RemoveStmtEntries();
			foreach (Acct aAcct in Model.Accts) {
				if (aAcct.Stmt == null)
					continue;
				foreach (AcctStmtEntry aEntry in aAcct.Stmt) {
					if (String.IsNullOrEmpty(aEntry.MandateId) || String.IsNullOrEmpty(aEntry.CreditorId) || !aEntry.Debit)
						continue;
					Mandate aMandate = _Find(aEntry);
					if (aMandate == null) {
						aMandate = new Mandate(Model, aEntry.CreditorId, aEntry.MandateId);
						InsertObject(aMandate);
					}
					aMandate.AddEntry(aEntry);
				}
			}
			// The captions of new mandates come from their entries.
			SetChanged(null, true);
			EndUpdate();
		}

		public void RemoveStmtEntries()
		{
			foreach (Mandate aMandate in this)
				aMandate.ClearEntries();
		}

		/// <summary>
		/// Removes the mandates that no statement entry uses any more.
		/// </summary>
		public void TrimMandates()
		{
			List<Mandate> vUnused = new List<Mandate>();
			foreach (Mandate aMandate in this) {
				if (aMandate.TotalCount == 0)
					vUnused.Add(aMandate);
			}
			if (vUnused.Count > 0)
				RemoveObjects(vUnused);
		}

		private Mandate _Find(AcctStmtEntry aEntry)
		{
			foreach (Mandate aMandate in this) {
				if (aMandate.IsMandateOf(aEntry))
					return aMandate;
			}
			return null;
		}

		protected override bool OnReadBin(PersistBinData aBinData)
		{
			LoadObject(new Mandate(Model, aBinData));
			return true;
		}
	}
}
