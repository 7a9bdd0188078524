using System;
using System.Collections.Generic;

using Galvira.Util;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.InvoiceType

	public enum InvoiceType
	{
		Invoice = 0,        // an invoice to pay
		Receivable = 1      // a sales invoice the customer pays; may be dunned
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
	/// The levels rise in this order; a level below First charges no fee or interest.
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
	// Converters: the codes are the upper-case names; Unknown has no code.

	public static class InvoiceTypeConverter
	{
		public static string ToDisplayString(InvoiceType nType)
		{
			return Txt.Get("InvoiceType_" + nType.ToString());
		}
	}

	public static class InvoiceStateConverter
	{
		public static string ToCode(InvoiceState nState)
		{
			return (nState == InvoiceState.Unknown) ? null : nState.ToString().ToUpperInvariant();
		}

		public static InvoiceState FromCode(string sCode)
		{
			foreach (InvoiceState nState in Enum.GetValues(typeof(InvoiceState)))
				if (sCode != null && sCode == ToCode(nState))
					return nState;
			return InvoiceState.Unknown;
		}

		public static string ToDisplayString(InvoiceState nState)
		{
			return Txt.Get("InvoiceState_" + nState.ToString());
		}
	}

	public static class InvoiceDunningLevelConverter
	{
		public static string ToCode(InvoiceDunningLevel nLevel)
		{
			return (nLevel == InvoiceDunningLevel.Unknown) ? null : nLevel.ToString().ToUpperInvariant();
		}

		public static InvoiceDunningLevel FromCode(string sCode)
		{
			foreach (InvoiceDunningLevel nLevel in Enum.GetValues(typeof(InvoiceDunningLevel)))
				if (sCode != null && sCode == ToCode(nLevel))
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
	/// An invoice or a receivable: numbers, dates, amounts, state and dunning.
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
			m_sCurrencyCode = aBinData.ReadString();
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
			aBinData.WriteString(m_sCurrencyCode);
			aBinData.WriteDecimal(m_dAmount);
			aBinData.WriteDecimal(m_dAmountPaid);
			aBinData.WriteDateTime(m_tDunningDate);
			aBinData.WriteString(m_sDunningLevelCode);
			aBinData.WriteDecimal(m_dDunningCharge);
			aBinData.WriteDecimal(m_dDunningInterestPercent);
			aBinData.WriteString(m_sUserCategory);
		}

		#region Properties

		public InvoiceType InvoiceType { get { return m_nInvoiceType; } }

		public string InvoiceStateCode
		{
			get { return m_sInvoiceStateCode; }
			set { m_sInvoiceStateCode = value; SetDirty(); }
		}

		public InvoiceState InvoiceState { get { return InvoiceStateConverter.FromCode(m_sInvoiceStateCode); } }

		public string Name
		{
			get { return m_sName; }
			set { m_sName = Model.Trim(value); SetDirty(true); }
		}

		public string CustomerNumber
		{
			get { return m_sCustomerNumber; }
			set { m_sCustomerNumber = Model.Trim(value); SetDirty(); }
		}

		public string InvoiceNumber
		{
			get { return m_sInvoiceNumber; }
			set { m_sInvoiceNumber = Model.Trim(value); SetDirty(); }
		}

		public DateTime InvoiceDate
		{
			get { return m_tInvoiceDate; }
			set { m_tInvoiceDate = value; SetDirty(true); }
		}

		public DateTime DueDate
		{
			get { return m_tDueDate; }
			set { m_tDueDate = value; SetDirty(); }
		}

		public string CurrencyCode
		{
			get { return m_sCurrencyCode; }
			set { m_sCurrencyCode = value; SetDirty(); }
		}

		public decimal Amount
		{
			get { return m_dAmount; }
			set { m_dAmount = value; SetDirty(); }
		}

		public decimal AmountPaid
		{
			get { return m_dAmountPaid; }
			set { m_dAmountPaid = value; SetDirty(); }
		}

		public DateTime DunningDate
		{
			get { return m_tDunningDate; }
			set { m_tDunningDate = value; SetDirty(); }
		}

		public string DunningLevelCode
		{
			get { return m_sDunningLevelCode; }
			set { m_sDunningLevelCode = value; SetDirty(); }
		}

		public InvoiceDunningLevel DunningLevel { get { return InvoiceDunningLevelConverter.FromCode(m_sDunningLevelCode); } }

		public decimal DunningCharge
		{
			get { return m_dDunningCharge; }
			set { m_dDunningCharge = value; SetDirty(); }
		}

		public decimal DunningInterestPercent
		{
			get { return m_dDunningInterestPercent; }
			set { m_dDunningInterestPercent = value; SetDirty(); }
		}

		public string UserCategory
		{
			get { return m_sUserCategory; }
			set { m_sUserCategory = Model.Trim(value); SetDirty(); }
		}

		/// <summary>
		/// What is still to be paid: amount plus, from the first dunning level on, charge and
		/// interest up to the dunning date, less the amount paid (negative when overpaid).
		/// </summary>
		public decimal AmountOpen
		{
			get
			{
				decimal dDue = m_dAmount;
				if (DunningLevel >= InvoiceDunningLevel.First)
					dDue += m_dDunningCharge + ComputeInterestAmount(DetermineInDefaultDate(m_tInvoiceDate, m_tDueDate),
						m_tDunningDate, m_dAmount, m_dDunningInterestPercent, ModelRegionInfo.GetCurrencyDecimals(m_sCurrencyCode));
				return dDue - m_dAmountPaid;
			}
		}

		public override string Caption
		{
			get { return m_sName ?? m_sInvoiceNumber ?? String.Empty; }
		}

		/// <summary>
		/// Invoices are ordered by invoice date, then by OID.
		/// </summary>
		public override int CompareTo(object aObject)
		{
			Invoice aOther = (Invoice)aObject;
			int nResult = m_tInvoiceDate.CompareTo(aOther.m_tInvoiceDate);
			return (nResult != 0) ? nResult : OID.CompareTo(aOther.OID);
		}

		#endregion
		#region Dunning

		/// <summary>
		/// The day the customer is in default: the day after the due date, or 30 days after the
		/// invoice date when there is no due date.
		/// </summary>
		public static DateTime DetermineInDefaultDate(DateTime tInvoiceDate, DateTime tDueDate)
		{
			if (tDueDate != DateTime.MinValue)
				return tDueDate.AddDays(1);
			return tInvoiceDate.AddDays(30);
		}

		/// <summary>
		/// Simple interest of a yearly percent rate from the default date to the dunning date,
		/// counted in days of a 365-day year; none without a dunning date or before default.
		/// </summary>
		public static decimal ComputeInterestAmount(DateTime tInDefaultDate, DateTime tDunningDate, decimal dAmount,
			decimal dInterestPercent, int nDecimals)
		{
			if (tDunningDate == DateTime.MinValue || tDunningDate <= tInDefaultDate)
				return 0.0m;
			int nDays = (tDunningDate.Date - tInDefaultDate.Date).Days;
			return Math.Round(dAmount * dInterestPercent / 100.0m * nDays / 365.0m, nDecimals);
		}

		#endregion
	}

	/////////////////////////////////////////////////////////////////////////
	// FinModel.Invoices

	/// <summary>
	/// The invoices of the model.
	/// </summary>
	public sealed class Invoices : ModelCollection
	{
		internal Invoices(Model aModel) : base(aModel, 16, PersistFormat.Bin)
		{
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
			Invoice aInvoice = (Invoice)aObject;
			Model.Categories.AutoAddCategory(aInvoice.UserCategory);
			return InsertObject(aInvoice);
		}

		protected override bool OnReadBin(PersistBinData aBinData)
		{
			LoadObject(new Invoice(Model, aBinData));
			return true;
		}
	}
}
