using System;
using System.Collections.Generic;
using System.IO;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
	// ######################################################################
	// AcctAsset

	/// <summary>
	/// An asset of an asset account, such as a fixed-term deposit: amount, currency, the dates
	/// of deposit and expiry, and the interest.
	/// </summary>
	public class AcctAsset : ModelObject
	{
		private Acct m_aAcct;
		private string m_sAssetID;
		private string m_sDescription;
		private decimal m_dAmount;
		private string m_sCurrencyCode;
		private SwiftDate m_tDepositDate;
		private SwiftDate m_tExpiryDate;
		private decimal m_dInterestRate;
		private string m_sInterestMethod;

		public AcctAsset(Model aModel) : base(aModel)
		{
			m_sCurrencyCode = "EUR";
			m_tDepositDate = SwiftDate.Now;
			m_tExpiryDate = SwiftDate.NullDate;
		}

		public AcctAsset(Acct aAcct) : this(aAcct.Model)
		{
			m_aAcct = aAcct;
			m_sCurrencyCode = aAcct.Currency;
		}

		/// <summary>
		/// Fields are read in the order WriteBin writes them.
		/// </summary>
		internal AcctAsset(Model aModel, Acct aAcct, PersistBinData aBinData) : base(aModel, aBinData)
		{
			m_aAcct = aAcct;
			m_sAssetID = aBinData.ReadString();
			m_sDescription = aBinData.ReadString();
			m_dAmount = aBinData.ReadDecimal();
			m_sCurrencyCode = aBinData.ReadCode(3);
			m_tDepositDate = aBinData.ReadSwiftDate();
			m_tExpiryDate = aBinData.ReadSwiftDate();
			m_dInterestRate = aBinData.ReadDecimal();
			m_sInterestMethod = aBinData.ReadString();
		}

		internal override void WriteBin(PersistBinData aBinData)
		{
			base.WriteBin(aBinData);
			aBinData.WriteString(m_sAssetID);
			aBinData.WriteString(m_sDescription);
			aBinData.WriteDecimal(m_dAmount);
			aBinData.WriteCode(m_sCurrencyCode, 3);
			aBinData.WriteSwiftDate(m_tDepositDate);
			aBinData.WriteSwiftDate(m_tExpiryDate);
			aBinData.WriteDecimal(m_dInterestRate);
			aBinData.WriteString(m_sInterestMethod);
		}

		public Acct Acct
		{
			get { return m_aAcct; }
			set { m_aAcct = value; }
		}

		public string AssetID
		{
			get { return m_sAssetID; }
			set { if (value != m_sAssetID) { m_sAssetID = value; SetDirty(); } }
		}

		public string Description
		{
			get { return m_sDescription; }
			set { string s = Model.Trim(value); if (s != m_sDescription) { m_sDescription = s; SetDirty(true); } }
		}

		public decimal Amount
		{
			get { return m_dAmount; }
			set { if (value != m_dAmount) { m_dAmount = value; SetDirty(); } }
		}

		public override string CurrencyCode
		{
			get { return m_sCurrencyCode; }
			set { if (value != m_sCurrencyCode) { m_sCurrencyCode = value; SetDirty(); } }
		}

		public SwiftDate DepositDate
		{
			get { return m_tDepositDate; }
			set { if (value != m_tDepositDate) { m_tDepositDate = value; SetDirty(true); } }
		}

		public SwiftDate ExpiryDate
		{
			get { return m_tExpiryDate; }
			set { if (value != m_tExpiryDate) { m_tExpiryDate = value; SetDirty(); } }
		}

		public decimal InterestRate
		{
			get { return m_dInterestRate; }
			set { if (value != m_dInterestRate) { m_dInterestRate = value; SetDirty(); } }
		}

		public string InterestMethod
		{
			get { return m_sInterestMethod; }
			set { if (value != m_sInterestMethod) { m_sInterestMethod = value; SetDirty(); } }
		}

		public decimal AmountInCurrency(string sCurrencyCode)
		{
			return Model.ExchangeRates.Convert(m_sCurrencyCode, sCurrencyCode, m_dAmount);
		}

		/// <summary>
		/// An asset past its expiry date is shown greyed.
		/// </summary>
		public override bool IsGhost
		{
			get { return !m_tExpiryDate.IsNull && m_tExpiryDate < SwiftDate.Now; }
		}

		/// <summary>
		/// An asset that expires within the next 30 days is emphasized.
		/// </summary>
		public override bool IsEmphasized
		{
			get { return !m_tExpiryDate.IsNull && !IsGhost && m_tExpiryDate <= new SwiftDate(DateTime.Today.AddDays(30)); }
		}

		public override string ListPrimaryText
		{
			get { return Caption; }
		}

		public override int CurrencyDecimals
		{
			get { return Model.RegionInfo.GetCurrencyDecimals(m_sCurrencyCode); }
		}

		public override string Caption
		{
			get { return m_sDescription ?? m_sAssetID ?? Txt.Get("AcctAsset_DefaultCaption"); }
		}

		/// <summary>
		/// Assets are ordered by deposit date, then by OID.
		/// </summary>
		public override int CompareTo(object aObject)
		{
			AcctAsset aOther = (AcctAsset)aObject;
			int nResult = m_tDepositDate.CompareTo(aOther.m_tDepositDate);
			if (nResult == 0)
				nResult = OID.CompareTo(aOther.OID);
			return nResult;
		}

		public override object GetTableValue(string sColumnTag)
		{
			switch (sColumnTag) {
			case "Description":     return Caption;
			case "Amount":          return m_dAmount;
			case "CurrencyCode":    return m_sCurrencyCode;
			case "DepositDate":     return m_tDepositDate.IsNull ? DateTime.MinValue : m_tDepositDate.ToDateTime();
			case "ExpiryDate":      return m_tExpiryDate.IsNull ? DateTime.MinValue : m_tExpiryDate.ToDateTime();
			case "InterestRate":    return m_dInterestRate;
			}
			return base.GetTableValue(sColumnTag);
		}
	}


	// ######################################################################
	// AcctAssets

	/// <summary>
	/// The assets of an asset account.
	/// </summary>
	public sealed class AcctAssets : ModelCollection
	{
		private Acct m_aAcct;

		internal AcctAssets(Model aModel, Acct aAcct) : base(aModel, 42, PersistFormat.Bin)
		{
			m_aAcct = aAcct;
			Load("Acct" + aAcct.OID.ToString() + Path.DirectorySeparatorChar + "Assets");
		}

		public Acct Acct
		{
			get { return m_aAcct; }
		}

		public override int Add(ModelObject aObject)
		{
			((AcctAsset)aObject).Acct = m_aAcct;
			return InsertObject(aObject);
		}

		/// <summary>
		/// Replaces all assets by the ones just downloaded.
		/// </summary>
		public void Set(AcctAsset[] vAssets)
		{
			BeginUpdate();
			RemoveObjects(ToArray());
			foreach (AcctAsset aAsset in vAssets) {
				aAsset.Acct = m_aAcct;
				InsertObject(aAsset);
			}
			EndUpdate();
		}

		public decimal TotalAmount(string sCurrencyCode)
		{
			decimal dTotal = 0;
			foreach (AcctAsset aAsset in this)
				dTotal += aAsset.AmountInCurrency(sCurrencyCode);
			return dTotal;
		}

		public bool CanConvert(string sCurrencyCode)
		{
			foreach (AcctAsset aAsset in this)
				if (!Model.ExchangeRates.CanConvert(aAsset.CurrencyCode, sCurrencyCode))
					return false;
			return true;
		}

		protected override bool OnReadBin(PersistBinData aBinData)
		{
			LoadObject(new AcctAsset(Model, m_aAcct, aBinData));
			return true;
		}

		protected override void OnChanged(EventArgs aArgs)
		{
			base.OnChanged(aArgs);
			m_aAcct.OnContentChanged(EventArgs.Empty);
		}
	}
}
