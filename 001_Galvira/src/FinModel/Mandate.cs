using System;
using System.Collections.Generic;

using Galvira.Util;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.Mandate

	/// <summary>
	/// A SEPA direct-debit mandate: a creditor that collects from the wallet's accounts under one
	/// mandate reference. The user's name and category for it are stored; the figures come from
	/// the statement entries that Mandates.CollectStmtEntries hands it.
	/// </summary>
	public class Mandate : ModelObject
	{
		private string m_sCreditorId;
		private string m_sMandateId;
		private string m_sUserName;
		private string m_sUserCategory;
		private bool m_fHidden;

		// Collected statement entries, oldest first; not stored.
		private List<AcctStmtEntry> m_vStmtEntries = new List<AcctStmtEntry>();

		public Mandate(Model aModel, string sCreditorId, string sMandateId) : base(aModel)
		{
			m_sCreditorId = sCreditorId;
			m_sMandateId = sMandateId;
		}

		internal Mandate(Model aModel, PersistBinData aBinData) : base(aModel, aBinData)
		{
			m_sCreditorId = aBinData.ReadString();
			m_sMandateId = aBinData.ReadString();
			m_sUserName = aBinData.ReadString();
			m_sUserCategory = aBinData.ReadString();
			m_fHidden = aBinData.ReadBool();
		}

		internal override void WriteBin(PersistBinData aBinData)
		{
			base.WriteBin(aBinData);
			aBinData.WriteString(m_sCreditorId);
			aBinData.WriteString(m_sMandateId);
			aBinData.WriteString(m_sUserName);
			aBinData.WriteString(m_sUserCategory);
			aBinData.WriteBool(m_fHidden);
		}

		#region Stored properties

		public string CreditorId { get { return m_sCreditorId; } }
		public string MandateId { get { return m_sMandateId; } }

		public string UserName
		{
			get { return m_sUserName; }
			set { m_sUserName = Model.Trim(value); SetDirty(true); }
		}

		public string UserCategory
		{
			get { return m_sUserCategory; }
			set { m_sUserCategory = Model.Trim(value); Model.Categories.AutoAddCategory(m_sUserCategory); SetDirty(); }
		}

		public bool Hidden { get { return m_fHidden; } }

		#endregion
		#region Figures of the collected entries

		internal List<AcctStmtEntry> StmtEntries { get { return m_vStmtEntries; } }

		private AcctStmtEntry LastEntry { get { return (m_vStmtEntries.Count > 0) ? m_vStmtEntries[m_vStmtEntries.Count - 1] : null; } }

		public int TotalCount { get { return m_vStmtEntries.Count; } }
		public Acct LastAcct { get { return LastEntry?.Acct; } }
		public decimal LastAmount { get { return (LastEntry != null) ? Math.Abs(LastEntry.DecValue) : 0m; } }
		public DateTime LastCollectionDate { get { return (LastEntry != null) ? LastEntry.EntryDate.ToDateTime() : DateTime.MinValue; } }
		public string CurrencyCode { get { return LastEntry?.CurrencyCode ?? ModelRegionInfo.DefaultCurrencyCode; } }
		public string StmtPayeeName { get { return LastEntry?.PayeePayerName; } }
		public string StmtPurpose { get { return LastEntry?.PaymtPurposeDisplayString; } }

		/// <summary>
		/// Months between two collections: the average gap of the collected entries, rounded to
		/// 1, 2, 3, 6 or 12; 0 with fewer than two entries.
		/// </summary>
		public int MonthPeriod
		{
			get
			{
				int nCount = m_vStmtEntries.Count;
				if (nCount < 2)
					return 0;
				double dDays = (LastCollectionDate - m_vStmtEntries[0].EntryDate.ToDateTime()).TotalDays / (nCount - 1);
				double dMonths = dDays / 30.44;
				int nPeriod = 1;
				foreach (int nMonths in new int[] { 1, 2, 3, 6, 12 })
					if (Math.Abs(dMonths - nMonths) < Math.Abs(dMonths - nPeriod))
						nPeriod = nMonths;
				return nPeriod;
			}
		}

		public string MonthPeriodDescription
		{
			get { return Txt.Get("Mandate_MonthPeriod" + MonthPeriod.ToString()); }
		}

		/// <summary>
		/// The last amount spread over the months of the period.
		/// </summary>
		public decimal MonthAverage
		{
			get
			{
				int nPeriod = MonthPeriod;
				return (nPeriod == 0) ? 0m : Math.Round(LastAmount / nPeriod, CurrencyDecimals);
			}
		}

		/// <summary>
		/// Not collected for twice its period (a year and a month without a period).
		/// </summary>
		public bool Outdated
		{
			get
			{
				if (TotalCount == 0)
					return true;
				int nPeriod = MonthPeriod;
				return LastCollectionDate.AddMonths((nPeriod == 0) ? 13 : 2 * nPeriod) < DateTime.Today;
			}
		}

		public bool IsGhost { get { return m_fHidden || Outdated; } }
		public bool IsEmphasized { get { return false; } }

		public override int CurrencyDecimals { get { return ModelRegionInfo.GetCurrencyDecimals(CurrencyCode); } }

		#endregion

		public override string Caption
		{
			get { return m_sUserName ?? StmtPayeeName ?? m_sCreditorId ?? String.Empty; }
		}

		public override int CompareTo(object aObject)
		{
			Mandate aOther = (Mandate)aObject;
			int nResult = String.Compare(Caption, aOther.Caption, StringComparison.CurrentCultureIgnoreCase);
			return (nResult != 0) ? nResult : OID.CompareTo(aOther.OID);
		}

		internal bool IsMandate(string sCreditorId, string sMandateId)
		{
			return m_sCreditorId == sCreditorId && m_sMandateId == sMandateId;
		}
	}

	/////////////////////////////////////////////////////////////////////////
	// FinModel.Mandates

	/// <summary>
	/// The mandates under which creditors collect from the wallet's accounts.
	/// </summary>
	public sealed class Mandates : ModelCollection
	{
		internal Mandates(Model aModel) : base(aModel, 16, PersistFormat.Bin)
		{
		}

		/// <summary>
		/// Hands every direct debit of the statements, oldest first, to the mandate of its
		/// creditor and mandate reference; a mandate seen for the first time is added.
		/// </summary>
		public void CollectStmtEntries()
		{
			RemoveStmtEntries();
			List<AcctStmtEntry> vEntries = new List<AcctStmtEntry>();
			foreach (Acct aAcct in Model.Accts) {
				if (aAcct.Stmt == null)
					continue;
				foreach (AcctStmtEntry aEntry in aAcct.Stmt)
					if (aEntry.Debit && !String.IsNullOrEmpty(aEntry.MandateId) && !String.IsNullOrEmpty(aEntry.CreditorId))
						vEntries.Add(aEntry);
			}
			vEntries.Sort((a, b) => a.EntryDate.ToDateTime().CompareTo(b.EntryDate.ToDateTime()));

			BeginUpdate();
			foreach (AcctStmtEntry aEntry in vEntries) {
				Mandate aMandate = _Find(aEntry.CreditorId, aEntry.MandateId);
				if (aMandate == null) {
					aMandate = new Mandate(Model, aEntry.CreditorId, aEntry.MandateId);
					InsertObject(aMandate);
				}
				aMandate.StmtEntries.Add(aEntry);
			}
			EndUpdate();
		}

		/// <summary>
		/// Drops the mandates that have no collections and nothing the user gave them.
		/// </summary>
		public void TrimMandates()
		{
			List<Mandate> vRemove = new List<Mandate>();
			foreach (Mandate aMandate in this)
				if (aMandate.TotalCount == 0 && aMandate.UserName == null && aMandate.UserCategory == null)
					vRemove.Add(aMandate);
			if (vRemove.Count > 0)
				RemoveObjects(vRemove);
		}

		/// <summary>
		/// Lets go of the collected statement entries.
		/// </summary>
		public void RemoveStmtEntries()
		{
			foreach (Mandate aMandate in this)
				aMandate.StmtEntries.Clear();
		}

		private Mandate _Find(string sCreditorId, string sMandateId)
		{
			foreach (Mandate aMandate in this)
				if (aMandate.IsMandate(sCreditorId, sMandateId))
					return aMandate;
			return null;
		}

		protected override bool OnReadBin(PersistBinData aBinData)
		{
			LoadObject(new Mandate(Model, aBinData));
			return true;
		}
	}
}
