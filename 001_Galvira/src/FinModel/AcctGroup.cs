using System;
using System.Collections.Generic;
using Galvira.Util;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.AcctGroup

	/// <summary>
	/// A group of the account list. An account belongs to the group whose OID is its GroupOID.
	/// </summary>
	public class AcctGroup : AcctChoice
	{
		private string m_sName;
		private string m_sDescription;
		private bool m_fShowFirstAcctIcon;
		private bool m_fExcludeFromTotals;
		private bool m_fAnonymousGroup;
		private bool m_fCollapsed;

		public AcctGroup(Model aModel) : base(aModel)
		{
		}

		/// <summary>
		/// Fields are read in the order WriteBin writes them.
		/// </summary>
		internal AcctGroup(Model aModel, PersistBinData aBinData) : base(aModel, aBinData)
		{
			m_sName = aBinData.ReadString();
			m_sDescription = aBinData.ReadString();
			m_fShowFirstAcctIcon = aBinData.ReadBool();
			m_fExcludeFromTotals = aBinData.ReadBool();
			m_fAnonymousGroup = aBinData.ReadBool();
			m_fCollapsed = aBinData.ReadBool();
		}

		internal override void WriteBin(PersistBinData aBinData)
		{
			base.WriteBin(aBinData);
			aBinData.WriteString(m_sName);
			aBinData.WriteString(m_sDescription);
			aBinData.WriteBool(m_fShowFirstAcctIcon);
			aBinData.WriteBool(m_fExcludeFromTotals);
			aBinData.WriteBool(m_fAnonymousGroup);
			aBinData.WriteBool(m_fCollapsed);
		}

		public override AcctChoiceType ChoiceType
		{
			get { return AcctChoiceType.Group; }
		}

		/// <summary>
		/// The accounts of the group, in the order of the account list.
		/// </summary>
		public override Acct[] GetAccts()
		{
			List<Acct> vAccts = new List<Acct>();
			foreach (Acct aAcct in Model.Accts)
				if (aAcct.GroupOID == OID)
					vAccts.Add(aAcct);
			return vAccts.ToArray();
		}

		public int Count
		{
			get { return GetAccts().Length; }
		}

		public string Name
		{
			get { return m_sName; }
			set { string s = Model.Trim(value); if (s != m_sName) { m_sName = s; SetDirty(); } }
		}

		public string Description
		{
			get { return m_sDescription; }
			set { string s = Model.Trim(value); if (s != m_sDescription) { m_sDescription = s; SetDirty(); } }
		}

		public bool ShowFirstAcctIcon
		{
			get { return m_fShowFirstAcctIcon; }
			set { if (value != m_fShowFirstAcctIcon) { m_fShowFirstAcctIcon = value; SetDirty(); } }
		}

		public override bool ExcludeFromTotals
		{
			get { return m_fExcludeFromTotals; }
			set { if (value != m_fExcludeFromTotals) { m_fExcludeFromTotals = value; SetDirty(); } }
		}

		/// <summary>
		/// A group made automatically (e.g. by contact), shown without its own heading.
		/// </summary>
		public bool AnonymousGroup
		{
			get { return m_fAnonymousGroup; }
			set { if (value != m_fAnonymousGroup) { m_fAnonymousGroup = value; SetDirty(); } }
		}

		public bool IsCollapsible
		{
			get { return !m_fAnonymousGroup; }
		}

		public bool IsCollapsed
		{
			get { return m_fCollapsed; }
		}

		public void Collapse()
		{
			if (!m_fCollapsed && IsCollapsible) { m_fCollapsed = true; SetDirty(); }
		}

		public void Expand()
		{
			if (m_fCollapsed) { m_fCollapsed = false; SetDirty(); }
		}

		/// <summary>
		/// The icon of the first account, when the group shows it.
		/// </summary>
		public override string AcctIconName
		{
			get {
				Acct[] vAccts = GetAccts();
				return (m_fShowFirstAcctIcon && vAccts.Length > 0) ? vAccts[0].AcctIconName : "AcctGroup";
			}
		}

		public override string ListSecondaryText
		{
			get { return m_sDescription; }
		}

		public override string Caption
		{
			get { return m_sName ?? Txt.Get("AcctGroup_DefaultName"); }
		}

		/// <summary>
		/// Groups keep the order the user gives them.
		/// </summary>
		public override int CompareTo(object aObject)
		{
			return 0;
		}
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.AcctGroups

	/// <summary>
	/// The account groups of the model.
	/// </summary>
	public sealed class AcctGroups : ModelCollection
	{
		internal AcctGroups(Model aModel) : base(aModel, 42, PersistFormat.Bin)
		{
			Load("AcctGroups");
		}

		public AcctGroup[] GetGroups()
		{
			List<AcctGroup> vGroups = new List<AcctGroup>(Count);
			foreach (AcctGroup aGroup in this)
				vGroups.Add(aGroup);
			return vGroups.ToArray();
		}

		public AcctGroup FindGroup(int nOID)
		{
			return (AcctGroup)FindObject(nOID);
		}

		/// <summary>
		/// Removes a group; its accounts become ungrouped.
		/// </summary>
		public override void Remove(ModelObject aObject)
		{
			Accts aAccts = Model.Accts;
			aAccts.BeginUpdate();
			foreach (Acct aAcct in aAccts)
				if (aAcct.GroupOID == aObject.OID)
					aAcct.GroupOID = Model.INVALIDOID;
			aAccts.EndUpdate();
			RemoveObject(aObject);
		}

		public void MoveGroup(AcctGroup aGroup, int nNewIndex)
		{
			MoveObject(aGroup, nNewIndex);
		}

		/// <summary>
		/// Puts the accounts of each contact into a group of the contact's name; offline
		/// accounts are left ungrouped. Groups made this way before are replaced.
		/// </summary>
		public void GroupByContact()
		{
			BeginUpdate();
			Accts aAccts = Model.Accts;
			aAccts.BeginUpdate();
			foreach (Acct aAcct in aAccts)
				aAcct.GroupOID = Model.INVALIDOID;
			RemoveObjects(ToArray());
			Dictionary<string, AcctGroup> vByContact = new Dictionary<string, AcctGroup>();
			foreach (Acct aAcct in aAccts) {
				string sContact = aAcct.ContactName;
				if (sContact == null)
					continue;
				AcctGroup aGroup;
				if (!vByContact.TryGetValue(sContact, out aGroup)) {
					aGroup = new AcctGroup(Model);
					aGroup.Name = sContact;
					aGroup.ShowFirstAcctIcon = true;
					Add(aGroup);
					vByContact[sContact] = aGroup;
				}
				aAcct.GroupOID = aGroup.OID;
			}
			aAccts.EndUpdate();
			EndUpdate();
		}

		/// <summary>
		/// Puts the accounts into groups named by fnGroupName (null: no group). With fKeepOthers
		/// only the named accounts move and the other groups stay; else all groups are replaced.
		/// </summary>
		public void GroupBy(Func<Acct, string> fnGroupName, bool fKeepOthers)
		{
			BeginUpdate();
			Accts aAccts = Model.Accts;
			aAccts.BeginUpdate();
			if (!fKeepOthers) {
				foreach (Acct aAcct in aAccts)
					aAcct.GroupOID = Model.INVALIDOID;
				RemoveObjects(ToArray());
			}
			Dictionary<string, AcctGroup> vByName = new Dictionary<string, AcctGroup>();
			foreach (AcctGroup aGroup in this)
				vByName[aGroup.Name ?? ""] = aGroup;
			foreach (Acct aAcct in aAccts) {
				string sName = fnGroupName(aAcct);
				if (String.IsNullOrEmpty(sName))
					continue;
				AcctGroup aGroup;
				if (!vByName.TryGetValue(sName, out aGroup)) {
					aGroup = new AcctGroup(Model);
					aGroup.Name = sName;
					aGroup.ShowFirstAcctIcon = true;
					Add(aGroup);
					vByName[sName] = aGroup;
				}
				aAcct.GroupOID = aGroup.OID;
			}
			aAccts.EndUpdate();
			EndUpdate();
		}

		/// <summary>
		/// Fills the list with each group followed by its accounts, then the accounts of no group.
		/// </summary>
		public void AddGroupedAcctChoices(List<AcctChoice> vChoices, bool fIncludeHiddenAccts, bool fIncludeEmptyGroups, bool fIncludeCollapsedAccts)
		{
			foreach (AcctGroup aGroup in this) {
				List<Acct> vAccts = new List<Acct>();
				foreach (Acct aAcct in aGroup.GetAccts())
					if (fIncludeHiddenAccts || (aAcct.Flags & AcctFlags.Hide) == 0)
						vAccts.Add(aAcct);
				if (vAccts.Count == 0 && !fIncludeEmptyGroups)
					continue;
				if (!aGroup.AnonymousGroup)
					vChoices.Add(aGroup);
				if (!aGroup.IsCollapsed || fIncludeCollapsedAccts)
					vChoices.AddRange(vAccts);
			}
			foreach (Acct aAcct in Model.Accts) {
				if (aAcct.Group != null)
					continue;
				if (fIncludeHiddenAccts || (aAcct.Flags & AcctFlags.Hide) == 0)
					vChoices.Add(aAcct);
			}
		}

		protected override bool OnReadBin(PersistBinData aBinData)
		{
			LoadObject(new AcctGroup(Model, aBinData));
			return true;
		}
	}
}
