/*
 * Holds one saved filter over account statement entries and decides which entries pass it. Its
 * criteria are a period with optional dates, an amount range for debits, credits or both, a search
 * term, a set of entry flags kept as bits, a category list and a transaction type. The persistence
 * constructor reads the fields in exactly the order WriteBin writes them after the base data, so
 * the two must change together. Each setter, directly or through FlagBits, ignores an unchanged
 * value and otherwise calls SetDirty and OnChanged. PassesFilter tests the criteria in turn and
 * rejects an entry at the first one that fails.
 */
using System;
using System.Collections.Generic;

using Galvira.Util;

namespace Galvira.FinModel
{
	public class AcctStmtFilter : ModelObject
	{
		public event EventHandler Changed;
		/// <summary>
		/// Raised with Changed, naming the property that changed.
		/// </summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
	
		#region Constructors and Clone
		public AcctStmtFilter(Model aModel)
			: base(aModel)
		{
		}

		/// <summary>
		/// A category count of zero leaves the list null, which matches how a null list is written.
		/// A stored single space is read back as an empty category name.
		/// </summary>
		public AcctStmtFilter(Model aModel, PersistBinData aBinData)
			: base(aModel, aBinData)
		{
			m_sFilterName = aBinData.ReadString();
			m_nPeriod = (AcctStmtFilterPeriod) aBinData.ReadByte();
			m_tMinDate = aBinData.ReadDateTime();
			m_tMaxDate = aBinData.ReadDateTime();
			m_nAmountFilter = (AcctStmtFilterAmount) aBinData.ReadByte();
			m_nMinAmount = aBinData.ReadDecimal();
			m_nMaxAmount = aBinData.ReadDecimal();
			m_sSearch = aBinData.ReadString();
			m_nFlagBits = aBinData.ReadInt32();
			int nLength = aBinData.ReadInt32();
			if (nLength > 0)
			{
				m_vsCategories = new string[nLength];
				for (int i = 0; i < nLength; i++)
				{
					string s = aBinData.ReadString();
					if (s == " ")
					{
						s = string.Empty;
					}
					m_vsCategories[i] = s;
				}
			}
			m_nTranCode = (AcctStmtEntryTranCode) aBinData.ReadByte();
		}

		/// <summary>
		/// Empty category names are written as one space, which the reading constructor undoes. The
		/// transaction type goes last, written as a byte like the period and the amount kind.
		/// </summary>
		internal override void WriteBin(PersistBinData aBinData)
		{
			base.WriteBin (aBinData);

			aBinData.WriteString(m_sFilterName);
			aBinData.WriteByte((byte)m_nPeriod);
			aBinData.WriteDateTime(m_tMinDate);
			aBinData.WriteDateTime(m_tMaxDate);
			aBinData.WriteByte( (byte)m_nAmountFilter);
			aBinData.WriteDecimal(m_nMinAmount);
			aBinData.WriteDecimal(m_nMaxAmount);
			aBinData.WriteString(m_sSearch);
			aBinData.WriteInt32(m_nFlagBits);
			int nLength = m_vsCategories == null ? 0 : m_vsCategories.Length;
			aBinData.WriteInt32(nLength);
			for (int i = 0; i < nLength; i++)
			{
				string s = m_vsCategories[i];
				aBinData.WriteString(s == string.Empty ? " " : s);
			}
			aBinData.WriteByte((byte) m_nTranCode);
		}

		/// <summary>
		/// Fields are copied directly, so the clone raises no events and is not marked dirty. The
		/// category array is copied so that the two filters do not share it.
		/// </summary>
		public AcctStmtFilter Clone()
		{
			AcctStmtFilter aClone = new AcctStmtFilter(Model);

			aClone.m_sFilterName = m_sFilterName;
			aClone.m_nPeriod = m_nPeriod;
			aClone.m_tMinDate = m_tMinDate;
			aClone.m_tMaxDate = m_tMaxDate;
			aClone.m_nAmountFilter = m_nAmountFilter;
			aClone.m_nMinAmount = m_nMinAmount;
			aClone.m_nMaxAmount = m_nMaxAmount;
			aClone.m_sSearch = m_sSearch;
			aClone.m_nFlagBits = m_nFlagBits;
			if (m_vsCategories != null)
			{
				aClone.m_vsCategories = (string[]) m_vsCategories.Clone();
			}
			aClone.m_nTranCode = m_nTranCode;

			return aClone;
		}
		#endregion
		#region Public properties

		public string FilterName
		{
			get
			{
				// An unnamed filter shows the localized default name, which Caption and CompareTo
				// then use as well.
				return m_sFilterName ?? Txt.Get("AcctStmtFilter_DefaultFilterName");
			}
			set
			{
				string s = Model.Trim(value);
				if (s != m_sFilterName)
				{
					m_sFilterName = s;
					// FilterName is the only setter here that passes true to SetDirty.
					SetDirty(true);
					OnChanged(EventArgs.Empty);
				}
			}
		}

		public AcctStmtFilterPeriod Period
		{
			get
			{
				return m_nPeriod;
			}
			set
			{
				if (value != m_nPeriod)
				{
					m_nPeriod = value;
					SetDirty(false);
					OnChanged(EventArgs.Empty);
				}
			}
		}

		public string PeriodText
		{
			get
			{
				string s = null;
				// Period values not listed here give null.
				switch (m_nPeriod)
				{
				case AcctStmtFilterPeriod.Null:
					s = Txt.Get("AcctStmtFilter_PeriodNull");
					break;
				case AcctStmtFilterPeriod.Specified:
					// DateTime.MinValue marks a date as unset. With neither date set, the text is
					// the same as for no period.
					if (m_tMinDate != DateTime.MinValue && m_tMaxDate != DateTime.MinValue )
					{
						s = Txt.Format("AcctStmtFilter_PeriodSpecified", m_tMinDate.ToShortDateString(), m_tMaxDate.ToShortDateString());
					}
					else if (m_tMinDate != DateTime.MinValue && m_tMaxDate == DateTime.MinValue)
					{
						s = Txt.Format("AcctStmtFilter_PeriodSpecifiedFrom", m_tMinDate.ToShortDateString());
					}
					else if (m_tMinDate == DateTime.MinValue && m_tMaxDate != DateTime.MinValue)
					{
						s = Txt.Format("AcctStmtFilter_PeriodSpecifiedTo", m_tMaxDate.ToShortDateString());
					}
					else
					{
						s = Txt.Get("AcctStmtFilter_PeriodNull");
					}
					break;
				case AcctStmtFilterPeriod.CurrentMonth:
				case AcctStmtFilterPeriod.PreviousMonth:
					s = AcctStmtFilterPeriodConverter.GetMonthName(m_nPeriod) + " " + AcctStmtFilterPeriodConverter.GetYear(m_nPeriod);
					break;
				case AcctStmtFilterPeriod.CurrentYear:
				case AcctStmtFilterPeriod.PreviousYear:
					s = Txt.Format("AcctStmtFilter_PeriodYear", AcctStmtFilterPeriodConverter.GetYear(m_nPeriod));
					break;
				case AcctStmtFilterPeriod.CurrentQuarter:
				case AcctStmtFilterPeriod.PreviousQuarter:
					s = Txt.Format("AcctStmtFilter_PeriodQuarter", AcctStmtFilterPeriodConverter.GetQuarter(m_nPeriod), AcctStmtFilterPeriodConverter.GetYear(m_nPeriod));
					break;
				}
				
				return s;
			}
		}

		/// <summary>
		/// The amount criterion as a filter chip shows it: the kind of entries and the range, e.g.
		/// "Debits 10.00 – 50.00" (no upper end when the maximum is 0).
		/// </summary>
		public string AmountText
		{
			get
			{
				// Only exactly IncludeDebit or exactly IncludeCredit get their own text. Both
				// together, and None, get the text for both. A maximum of 0 is the value
				// PassesFilter treats as no upper limit.
				string sKind = Txt.Get(m_nAmountFilter == AcctStmtFilterAmount.IncludeDebit ? "AcctStmtFilter_AmountDebit" :
					m_nAmountFilter == AcctStmtFilterAmount.IncludeCredit ? "AcctStmtFilter_AmountCredit" : "AcctStmtFilter_AmountBoth");
				return sKind + " " + ModelAmount.FormatAmount(m_nMinAmount, 2) + " – " + (m_nMaxAmount != 0 ? ModelAmount.FormatAmount(m_nMaxAmount, 2) : "");
			}
		}

		/// <summary>
		/// The categories, the flags and the transaction type of the filter as the chips show them.
		/// </summary>
		public string CategoriesText
		{
			get { return (m_vsCategories == null) ? null : String.Join(", ", m_vsCategories); }
		}

		public string FlagText
		{
			// Joins the flag descriptions in bit order; the result is null when no bit is set.
			get { return (Flags == null) ? null : String.Join(", ", Array.ConvertAll(Flags, AcctStmtEntryFlagConverter.GetDescription)); }
		}

		public string TransactionTypeText
		{
			get { return AcctStmtEntryHelper.GetTransactionText(m_nTranCode); }
		}

		public DateTime MinDate
		{
			get
			{
				// The getter returns what the converter makes of the period and the stored date.
				// The setter compares with, and stores, only the raw field.
				return AcctStmtFilterPeriodConverter.GetMinDate(m_nPeriod, m_tMinDate);
			}
		
			set
			{
				if (value != m_tMinDate)
				{
					m_tMinDate = value;
					SetDirty(false);
					OnChanged(EventArgs.Empty);
				}
			}
		}

		public DateTime MaxDate
		{
			get
			{
				// An unset maximum is widened to DateTime.MaxValue before the converter sees it.
				return AcctStmtFilterPeriodConverter.GetMaxDate(m_nPeriod, m_tMaxDate == DateTime.MinValue ? DateTime.MaxValue: m_tMaxDate);
			}

			set
			{
				if (value != m_tMaxDate)
				{
					m_tMaxDate = value;
					SetDirty(false);
					OnChanged(EventArgs.Empty);
				}
			}
		}

		public AcctStmtFilterAmount AmountFilter
		{
			get
			{
				return m_nAmountFilter;
			}
			set
			{
				if (value != m_nAmountFilter )
				{
					m_nAmountFilter = value;
					SetDirty(false);
					OnChanged(EventArgs.Empty);
				}
			}
		}

		public decimal MinAmount
		{
			get
			{
				// With no amount criterion, both bounds read as 0. The stored bounds are kept,
				// though, and return when AmountFilter is set again.
				if (m_nAmountFilter == AcctStmtFilterAmount.None)
				{
					return 0;
				}
				return m_nMinAmount;
			}
			set
			{
				if (value != m_nMinAmount)
				{
					m_nMinAmount = value;
					SetDirty(false);
					OnChanged(EventArgs.Empty);
				}
			}
		}

		public decimal MaxAmount
		{
			get
			{
				if (m_nAmountFilter == AcctStmtFilterAmount.None)
				{
					return 0;
				}
				return m_nMaxAmount;
			}
			set
			{
				if (value != m_nMaxAmount)
				{
					m_nMaxAmount = value;
					SetDirty(false);
					OnChanged(EventArgs.Empty);
				}
			}
		}

		public string Search
		{
			get
			{
				return m_sSearch;
			}
			set
			{
				string s = Model.Trim(value);
				if (s != m_sSearch)
				{
					m_sSearch = s;
					SetDirty(false);
					OnChanged(EventArgs.Empty);
				}
			}
		}

		public AcctStmtEntryFlag[] Flags
		{
			get
			{
				// Bit i stands for the flag with value i, and only bits 0 to 7 are read. No bits
				// gives null rather than an empty array. Example: FlagBits 5 gives the flags with
				// values 0 and 2.
				if (m_nFlagBits == 0)
				{
					return null;
				}
				List<AcctStmtEntryFlag> aFlags = new List<AcctStmtEntryFlag>(8);
				for (int i = 0; i < 8; i++)
				{
					if (((1 << i) & m_nFlagBits) != 0)
					{
						aFlags.Add( (AcctStmtEntryFlag) i);
					}
				}
				return aFlags.ToArray();
			}
			set
			{
				int i = 0;
				if (value != null)
				{
					// A null or empty array clears all bits. Going through FlagBits keeps the
					// change check and the events in one place.
					foreach (AcctStmtEntryFlag nFlag in value)
					{
						i |= (1 << (int) nFlag);
					}
				}
				FlagBits = i;
			}
		}

		public AcctStmtEntryFlag Flag
		{
			get
			{
				if (m_nFlagBits == 0)
				{
					return AcctStmtEntryFlag._Undefined;
				}
				// Returns the flag of the lowest set bit, so when several flags are set the others
				// are not reported.
				for (int i = 0; i < 8; i++)
				{
					if (((1 << i) & m_nFlagBits) != 0)
					{
						return (AcctStmtEntryFlag) i;
					}
				}
				return AcctStmtEntryFlag._Undefined;
			}
			set
			{
				int i = 0;
				// _Undefined clears every bit; any other flag replaces the whole set with that
				// single flag.
				if (value != AcctStmtEntryFlag._Undefined )
				{
					i = (1 << (int) value);
				}
				FlagBits = i;
			}
		}

		public int FlagBits
		{
			get
			{
				return m_nFlagBits;
			}
			set
			{
				if (value != m_nFlagBits)
				{
					m_nFlagBits = value;
					SetDirty(false);
					OnChanged(EventArgs.Empty);
				}
			}
		}

		public string[] Categories
		{
			get
			{
				return m_vsCategories;
			}
			set
			{
				// An empty array is stored as null, so the list is either null or non-empty.
				// CompletePeriod and PassesFilter rely on this when they test for null.
				string[] vsCategories = (value != null && value.Length == 0) ? null : value;
				if (vsCategories != m_vsCategories)
				{
					// check for change
					if (vsCategories != null && m_vsCategories != null && vsCategories.Length == m_vsCategories.Length)
					{
						// Arrays of the same length with the same names in the same order count as
						// no change: the old array is kept and no event is raised. Otherwise the
						// caller's array itself is stored, and the getter returns that same array.
						bool fChanged = false;
						for (int i = 0; i < vsCategories.Length; i++)
						{
							if (vsCategories[i] != m_vsCategories[i])
							{
								fChanged = true;
								break;
							}
						}
						if (!fChanged)
						{
							return;
						}
					}
					m_vsCategories = vsCategories;
					SetDirty(false);
					OnChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Filters the category and the categories below it.
		/// </summary>
		public void SetCategoryBranch(string sCategoryFullName)
		{
			// The branch name comes first, followed by every model category for which BelongsTo
			// holds. The exact name is skipped in the loop so that it is not listed twice.
			List<string> vsCategories = new List<string>();
			vsCategories.Add(sCategoryFullName);
			foreach (Category aCategory in Model.Categories)
				if (aCategory.FullName != sCategoryFullName && Category.BelongsTo(aCategory.FullName, sCategoryFullName))
					vsCategories.Add(aCategory.FullName);
			Categories = vsCategories.ToArray();
		}

		public AcctStmtEntryTranCode TransactionType
		{
			get
			{
				return m_nTranCode;
			}
			set
			{
				if (value != m_nTranCode)
				{
					m_nTranCode = value;
					SetDirty(false);
					OnChanged(EventArgs.Empty);
				}
			}
		}
		
		public bool CompletePeriod
		{
			get
			{
				// True when no criterion other than the period is set; Other as the transaction
				// type means no restriction.
				return m_nAmountFilter == AcctStmtFilterAmount.None
					&& m_sSearch == null
					&& m_nFlagBits == 0
					&& m_vsCategories == null
					&& m_nTranCode == AcctStmtEntryTranCode.Other;
			}
		}

		/// <summary>
		/// Nothing restricts the entries: the filter passes every one.
		/// </summary>
		public bool IsNullFilter
		{
			get { return m_nPeriod == AcctStmtFilterPeriod.Null && CompletePeriod; }
		}

		/// <summary>
		/// Only one of the named periods (this month, last year …) restricts the entries.
		/// </summary>
		public bool IsPresetFilter
		{
			// This relies on the enum declaring the named periods after Specified.
			get { return m_nPeriod > AcctStmtFilterPeriod.Specified && CompletePeriod; }
		}

		#endregion
		#region Public methods
		public bool PassesFilter(AcctStmtEntry aEntry)
		{
			// Dates are checked only when a period is set. MinDate and MaxDate are read through
			// the converter, and a bound equal to DateTime.MinValue is ignored.
			if (m_nPeriod != AcctStmtFilterPeriod.Null)
			{
				DateTime tDate = aEntry.Date.ToDateTime();
				if (this.MinDate != DateTime.MinValue && tDate < this.MinDate)
				{
					return false;
				}
				if (this.MaxDate != DateTime.MinValue && tDate > this.MaxDate)
				{
					return false;
				}
			}
			if (m_nAmountFilter != AcctStmtFilterAmount.None)
			{
				// An entry's side must be included in AmountFilter before its amount is compared.
				// Example: with credits included, a minimum of 10 and a maximum of 0, a credit of
				// 5 fails and a credit of 500 passes.
				bool fDebit = aEntry.Debit;
				decimal nAmount = aEntry.Amount;
				if (fDebit)
				{
					if ((m_nAmountFilter & AcctStmtFilterAmount.IncludeDebit) != 0)
					{
						if (nAmount < m_nMinAmount || (m_nMaxAmount != 0 && nAmount > m_nMaxAmount))
						{
							return false;
						}
					}
					else
					{
						return false;
					}
				}
				else
				{
					if ((m_nAmountFilter & AcctStmtFilterAmount.IncludeCredit) != 0)
					{
						if (nAmount < m_nMinAmount || (m_nMaxAmount != 0 && nAmount > m_nMaxAmount))
						{
							return false;
						}
					}
					else
					{
						return false;
					}
				}
			}
			if (m_sSearch != null)
			{
				if (!aEntry.MatchSearchTerm(m_sSearch))
				{
					return false;
				}
			}
			if (m_nFlagBits != 0)
			{
				// Shift binds tighter than &, so this tests the entry's single flag bit against
				// the set. With bits 5, an entry with flag 2 passes (4 & 5 = 4) and one with flag
				// 1 fails (2 & 5 = 0).
				if ( (1 << (int) aEntry.Flag & m_nFlagBits) == 0)
				{
					return false;
				}
			}
			if (m_vsCategories != null)
			{
				string sAutoCategory = aEntry.AutoCategory;
				// This is an exact, case-sensitive match of the entry's automatic category.
				// Categories below a listed one match only if they are listed too, as
				// SetCategoryBranch arranges.
				int i = Array.IndexOf(m_vsCategories, sAutoCategory);
				if (i < 0)
				{
					return false;
				}

			}
			// Other stands for no restriction, so this filter cannot select only entries of type
			// Other.
			if (m_nTranCode != AcctStmtEntryTranCode.Other)
			{
				if (aEntry.TransactionCode != m_nTranCode)
				{
					return false;
				}
			}
			return true;
		}

		#endregion
		#region protected

		/// <summary>
		/// CallerMemberName fills in the calling setter's name, so changes made through Flags or
		/// Flag are reported as FlagBits. Changed is raised before PropertyChanged.
		/// </summary>
		protected virtual void OnChanged(EventArgs aArgs, [System.Runtime.CompilerServices.CallerMemberName] string sProperty = null)
		{
			if (Changed != null)
			{
				Changed(this, aArgs);
			}
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(sProperty));
			}
		}

		#endregion

		#region Caption and CompareTo
		public override string Caption
		{
			get
			{
				return this.FilterName;
			}
		}

		public override int CompareTo(object aObject)
		{
			// Throws for an argument that is not an AcctStmtFilter. Names compare
			// culture-sensitively through string.CompareTo, and the default name is compared like
			// any other.
			AcctStmtFilter aOther = (AcctStmtFilter) aObject;

			return this.FilterName.CompareTo(aOther.FilterName);
		}


		#endregion

		private string m_sFilterName;
		private AcctStmtFilterPeriod m_nPeriod;
		/// <summary>
		/// DateTime.MinValue means no date is set.
		/// </summary>
		private DateTime m_tMinDate;
		private DateTime m_tMaxDate;
		private AcctStmtFilterAmount m_nAmountFilter;
		private decimal m_nMinAmount;
		/// <summary>
		/// 0 means no upper limit.
		/// </summary>
		private decimal m_nMaxAmount;
		private string m_sSearch;
		/// <summary>
		/// Bit i set means entries with flag value i pass.
		/// </summary>
		private int m_nFlagBits;
		/// <summary>
		/// Null when no category restricts the entries; the setter and the reading constructor
		/// never leave it empty.
		/// </summary>
		private string[] m_vsCategories;
		/// <summary>
		/// Other means no restriction.
		/// </summary>
		private AcctStmtEntryTranCode m_nTranCode;
	}
}
