using System;
using System.Collections;
using System.Collections.Generic;
using Galvira.Util;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.InvoiceType

	public enum InvoiceType
	{
		Invoice = 0,			// an invoice to pay
		Receivable = 1			// an invoice the user sent, to be paid to him (with dunning)
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.InvoiceState

	public enum InvoiceState
	{
		Unknown = 0,
		Open,
		Overdue,
		Paid
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.InvoiceDunningLevel

	/// <summary>
	/// The levels in their order; charges and interest apply from First on.
	/// </summary>
	public enum InvoiceDunningLevel
	{
		Unknown = 0,
		Gentle,
		First,
		Second,
		Third,
		Final
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.InvoiceTypeConverter

	public static class InvoiceTypeConverter
	{
		public static string ToDisplayString(InvoiceType nType)
		{
			return Txt.Get("InvoiceType_" + nType.ToString());
		}
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.InvoiceStateConverter

	/// <summary>
	/// The codes stored in the invoices: OPEN, OVERDUE, PAID; Unknown has none.
	/// </summary>
	public static class InvoiceStateConverter
	{
		public static string ToCode(InvoiceState nState)
		{
			return (nState == InvoiceState.Unknown) ? null : nState.ToString().ToUpperInvariant();
		}

		public static InvoiceState FromCode(string sCode)
		{
			InvoiceState nState;
			if (sCode != null && Enum.TryParse(sCode, true, out nState))
				return nState;
			return InvoiceState.Unknown;
		}

		public static string ToDisplayString(InvoiceState nState)
		{
			return Txt.Get("InvoiceState_" + nState.ToString());
		}
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.InvoiceDunningLevelConverter

	/// <summary>
	/// The codes stored in the invoices: GENTLE, FIRST, SECOND, THIRD, FINAL; Unknown has none.
	/// </summary>
	public static class InvoiceDunningLevelConverter
	{
		public static string ToCode(InvoiceDunningLevel nLevel)
		{
			return (nLevel == InvoiceDunningLevel.Unknown) ? null : nLevel.ToString().ToUpperInvariant();
		}

		public static InvoiceDunningLevel FromCode(string sCode)
		{
			InvoiceDunningLevel nLevel;
			if (sCode != null && Enum.TryParse(sCode, true, out nLevel))
				return nLevel;
			return InvoiceDunningLevel.Unknown;
		}

		public static string ToDisplayString(InvoiceDunningLevel nLevel)
		{
			return Txt.Get("InvoiceDunningLevel_" + nLevel.ToString());
		}
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.Invoice

	/// <summary>
	/// An invoice to pay or a receivable: party, numbers, dates, amount and amount paid, state,
	/// and for receivables the dunning (level, date, charge and default interest).
	/// </summary>
	public class Invoice : ModelObject
	{
		private InvoiceType m_nInvoiceType;
		private string m_sInvoiceStateCode;
		private string m_sName;
		private string m_sCustomerNumber;
		private string m_sInvoiceNumber;
		private DateTime m_tInvoiceDate;
		private DateTime m_tDueDate;
		private string m_sCurrencyCode;
		private decimal m_dAmount;
		private decimal m_dAmountPaid;
		private DateTime m_tDunningDate;
		private string m_sDunningLevelCode;
		private decimal m_dDunningCharge;
		private decimal m_dDunningInterestPercent;
		private string m_sUserCategory;

		/// <summary>
		/// A new open invoice of today; it is stored once it is added to Model.Invoices.
		/// </summary>
		public Invoice(Model aModel, InvoiceType nInvoiceType) : base(aModel)
		{
			m_nInvoiceType = nInvoiceType;
			m_sInvoiceStateCode = InvoiceStateConverter.ToCode(InvoiceState.Open);
			m_tInvoiceDate = DateTime.Today;
			m_sCurrencyCode = ModelRegionInfo.DefaultCurrencyCode;
		}

		/// <summary>
		/// Fields are read in the order WriteBin writes them.
		/// </summary>
		internal Invoice(Model aModel, PersistBinData aBinData) : base(aModel, aBinData)
		{
			m_nInvoiceType = (InvoiceType)aBinData.ReadInt32();
			m_sInvoiceStateCode = aBinData.ReadString();
			m_sName = aBinData.ReadString();
			m_sCustomerNumber = aBinData.ReadString();
			m_sInvoiceNumber = aBinData.ReadString();
			m_tInvoiceDate = aBinData.ReadDateTime();
			m_tDueDate = aBinData.ReadDateTime();
			m_sCurrencyCode = aBinData.ReadCode(3);
			m_dAmount = aBinData.ReadDecimal();
			m_dAmountPaid = aBinData.ReadDecimal();
			m_tDunningDate = aBinData.ReadDateTime();
			m_sDunningLevelCode = aBinData.ReadString();
			m_dDunningCharge = aBinData.ReadDecimal();
			m_dDunningInterestPercent = aBinData.ReadDecimal();
			m_sUserCategory = aBinData.ReadString();
		}

		internal override void WriteBin(PersistBinData aBinData)
		{
			base.WriteBin(aBinData);
			aBinData.WriteInt32((int)m_nInvoiceType);
			aBinData.WriteString(m_sInvoiceStateCode);
			aBinData.WriteString(m_sName);
			aBinData.WriteString(m_sCustomerNumber);
			aBinData.WriteString(m_sInvoiceNumber);
			aBinData.WriteDateTime(m_tInvoiceDate);
			aBinData.WriteDateTime(m_tDueDate);
			aBinData.WriteCode(m_sCurrencyCode, 3);
			aBinData.WriteDecimal(m_dAmount);
			aBinData.WriteDecimal(m_dAmountPaid);
			aBinData.WriteDateTime(m_tDunningDate);
			aBinData.WriteString(m_sDunningLevelCode);
			aBinData.WriteDecimal(m_dDunningCharge);
			aBinData.WriteDecimal(m_dDunningInterestPercent);
			aBinData.WriteString(m_sUserCategory);
		}

		#region Properties

		public InvoiceType InvoiceType
		{
			get { return m_nInvoiceType; }
		}

		public string InvoiceStateCode
		{
			get { return m_sInvoiceStateCode; }
			set { _Set(ref m_sInvoiceStateCode, value, false); }
		}

		public InvoiceState InvoiceState
		{
			get { return InvoiceStateConverter.FromCode(m_sInvoiceStateCode); }
		}

		public string Name
		{
			get { return m_sName; }
			set { _Set(ref m_sName, Model.Trim(value), true); }
		}

		public string CustomerNumber
		{
			get { return m_sCustomerNumber; }
			set { _Set(ref m_sCustomerNumber, Model.Trim(value), false); }
		}

		public string InvoiceNumber
		{
			get { return m_sInvoiceNumber; }
			set { _Set(ref m_sInvoiceNumber, Model.Trim(value), true); }
		}

		public DateTime InvoiceDate
		{
			get { return m_tInvoiceDate; }
			set { if (value != m_tInvoiceDate) { m_tInvoiceDate = value; SetDirty(true); } }
		}

		public DateTime DueDate
		{
			get { return m_tDueDate; }
			set { if (value != m_tDueDate) { m_tDueDate = value; SetDirty(); } }
		}

		public override string CurrencyCode
		{
			get { return m_sCurrencyCode; }
			set { string s = Model.Trim(value)?.ToUpper(); if (s != m_sCurrencyCode) { m_sCurrencyCode = s; SetDirty(); } }
		}

		public decimal Amount
		{
			get { return m_dAmount; }
			set { if (value != m_dAmount) { m_dAmount = value; SetDirty(); } }
		}

		public decimal AmountPaid
		{
			get { return m_dAmountPaid; }
			set { if (value != m_dAmountPaid) { m_dAmountPaid = value; SetDirty(); } }
		}

		public DateTime DunningDate
		{
			get { return m_tDunningDate; }
			set { if (value != m_tDunningDate) { m_tDunningDate = value; SetDirty(); } }
		}

		public string DunningLevelCode
		{
			get { return m_sDunningLevelCode; }
			set { _Set(ref m_sDunningLevelCode, value, false); }
		}

		public InvoiceDunningLevel DunningLevel
		{
			get { return InvoiceDunningLevelConverter.FromCode(m_sDunningLevelCode); }
		}

		public decimal DunningCharge
		{
			get { return m_dDunningCharge; }
			set { if (value != m_dDunningCharge) { m_dDunningCharge = value; SetDirty(); } }
		}

		public decimal DunningInterestPercent
		{
			get { return m_dDunningInterestPercent; }
			set { if (value != m_dDunningInterestPercent) { m_dDunningInterestPercent = value; SetDirty(); } }
		}

		public string UserCategory
		{
			get { return m_sUserCategory; }
			set { if (value != m_sUserCategory) { m_sUserCategory = value; SetDirty(); Model.Categories.AutoAddCategory(value); } }
		}

		/// <summary>
		/// The amount due (with dunning charge and default interest of a receivable from the
		/// First level on) less the amount paid; 0 when nothing is due.
		/// </summary>
		public decimal AmountOpen
		{
			get {
				decimal dAmountDue = m_dAmount;
				if (m_nInvoiceType == InvoiceType.Receivable && DunningLevel >= InvoiceDunningLevel.First) {
					dAmountDue += m_dDunningCharge;
					dAmountDue += ComputeInterestAmount(DetermineInDefaultDate(m_tInvoiceDate, m_tDueDate), m_tDunningDate,
						m_dAmount, m_dDunningInterestPercent, CurrencyDecimals);
				}
				return (dAmountDue > 0.00m) ? dAmountDue - m_dAmountPaid : 0.00m;
			}
		}

		#endregion
		#region Dunning

		/// <summary>
		/// The day the debtor is in default: the day after the due date, else 30 days after the
		/// invoice date; MinValue without either.
		/// </summary>
		public static DateTime DetermineInDefaultDate(DateTime tInvoiceDate, DateTime tDueDate)
		{
			if (tDueDate != DateTime.MinValue)
				return tDueDate.Date.AddDays(1);
			if (tInvoiceDate != DateTime.MinValue)
				return tInvoiceDate.Date.AddDays(30);
			return DateTime.MinValue;
		}

		/// <summary>
		/// Simple interest of dPercent a year on dAmount from tFrom up to tTo (365 days a year),
		/// rounded to nDecimals; 0 without both dates or for no days.
		/// </summary>
		public static decimal ComputeInterestAmount(DateTime tFrom, DateTime tTo, decimal dAmount, decimal dPercent, int nDecimals)
		{
			if (tFrom == DateTime.MinValue || tTo == DateTime.MinValue || tTo <= tFrom)
				return 0.00m;
			int nDays = (tTo.Date - tFrom.Date).Days;
			return decimal.Round(dAmount * dPercent / 100.00m * nDays / 365.00m, nDecimals, MidpointRounding.AwayFromZero);
		}

		#endregion
		#region ModelObject

		public override int CurrencyDecimals
		{
			get { return ModelRegionInfo.GetCurrencyDecimals(m_sCurrencyCode); }
		}

		public override string Caption
		{
			get { return m_sName ?? m_sInvoiceNumber ?? String.Empty; }
		}

		public override string ListSecondaryText
		{
			get {
				string sDate = (m_tInvoiceDate != DateTime.MinValue) ? Model.FormatDate(m_tInvoiceDate) : null;
				return (m_sInvoiceNumber != null && sDate != null) ? m_sInvoiceNumber + ", " + sDate : m_sInvoiceNumber ?? sDate;
			}
		}

		public override bool IsGhost
		{
			get { return InvoiceState == InvoiceState.Paid; }
		}

		public override bool IsEmphasized
		{
			get { return InvoiceState == InvoiceState.Overdue; }
		}

		public override bool HasValue
		{
			get { return true; }
		}

		public override decimal DecValue
		{
			get { return AmountOpen; }
		}

		/// <summary>
		/// The newest invoices first.
		/// </summary>
		public override int CompareTo(object aObject)
		{
			Invoice aInvoice = (Invoice)aObject;
			int nDiff = aInvoice.m_tInvoiceDate.CompareTo(m_tInvoiceDate);
			if (nDiff == 0)
				nDiff = String.Compare(m_sInvoiceNumber, aInvoice.m_sInvoiceNumber, StringComparison.CurrentCultureIgnoreCase);
			return (nDiff != 0) ? nDiff : OID.CompareTo(aInvoice.OID);
		}

		#endregion

		private void _Set(ref string sField, string sValue, bool fNeedSort)
		{
			if (sValue != sField) {
				sField = sValue;
				SetDirty(fNeedSort);
			}
		}
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.Invoices

	public sealed class Invoices : ModelCollection
	{
		internal Invoices(Model aModel) : base(aModel, 42, PersistFormat.Bin)
		{
			Load("Invoices");
		}

		public Invoice[] GetInvoices()
		{
			List<Invoice> vInvoices = new List<Invoice>(Count);
			foreach (Invoice aInvoice in this)
				vInvoices.Add(aInvoice);
			return vInvoices.ToArray();
		}

		public override int Add(ModelObject aObject)
		{
			Model.Categories.AutoAddCategory(((Invoice)aObject).UserCategory);
			return InsertObject(aObject);
		}

		public void RemoveList(IList vInvoices)
		{
			RemoveObjects(vInvoices);
		}

		protected override bool OnReadBin(PersistBinData aBinData)
		{
			LoadObject(new Invoice(Model, aBinData));
			return true;
		}
	}
}
