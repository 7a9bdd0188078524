using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Galvira.AppBase;
using Galvira.Util;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.Category

	/// <summary>
	/// A booking category. Its full name is the path of names from the top category, joined by
	/// ':' (e.g. "Car:Fuel"). The expression holds the keywords by which entries are suggested
	/// into it.
	/// </summary>
	public class Category : ModelObject
	{
		public const char SEPARATOR = ':';

		private string m_sFullName;
		private string m_sDescription;
		private string m_sExpression;
		private CategoryTotalsBucket m_nBucket;
		private decimal m_dBudgetAmount;
		private CategoryTotalsRange m_nBudgetTime;
		private string m_sIconName;
		private bool m_fExpanded;

		public Category(Model aModel, string sFullName) : base(aModel)
		{
			m_sFullName = _Normalize(sFullName);
			m_nBucket = CategoryTotalsBucket.Auto;
			m_nBudgetTime = CategoryTotalsRange.Month;
		}

		/// <summary>
		/// Fields are read in the order WriteBin writes them.
		/// </summary>
		internal Category(Model aModel, PersistBinData aBinData) : base(aModel, aBinData)
		{
			m_sFullName = aBinData.ReadString();
			m_sDescription = aBinData.ReadString();
			m_sExpression = aBinData.ReadString();
			m_nBucket = (CategoryTotalsBucket)aBinData.ReadByte();
			m_dBudgetAmount = aBinData.ReadDecimal();
			m_nBudgetTime = (CategoryTotalsRange)aBinData.ReadByte();
			m_sIconName = aBinData.ReadString();
		}

		internal override void WriteBin(PersistBinData aBinData)
		{
			base.WriteBin(aBinData);
			aBinData.WriteString(m_sFullName);
			aBinData.WriteString(m_sDescription);
			aBinData.WriteString(m_sExpression);
			aBinData.WriteByte((byte)m_nBucket);
			aBinData.WriteDecimal(m_dBudgetAmount);
			aBinData.WriteByte((byte)m_nBudgetTime);
			aBinData.WriteString(m_sIconName);
		}

		#region Names

		public string FullName
		{
			get { return m_sFullName; }
		}

		/// <summary>
		/// The last part of the full name.
		/// </summary>
		public string Name
		{
			get {
				int nIndex = m_sFullName.LastIndexOf(SEPARATOR);
				return (nIndex < 0) ? m_sFullName : m_sFullName.Substring(nIndex + 1);
			}
		}

		public string ParentFullName
		{
			get { return GetParentFullName(m_sFullName); }
		}

		internal void SetFullName(string sFullName)
		{
			string s = _Normalize(sFullName);
			if (s != m_sFullName) { m_sFullName = s; SetDirty(); }
		}

		/// <summary>
		/// Which of the app's own categories this is; None for the person's categories.
		/// </summary>
		public StockCategory StockCategory
		{
			get { return (m_sFullName == Categories.ReclassCategoryFullName) ? StockCategory.Reclass : StockCategory.None; }
		}

		/// <summary>
		/// The number of categories above this one; 0 for a top category.
		/// </summary>
		public int ParentCount
		{
			get {
				int nCount = 0;
				foreach (char c in m_sFullName)
					if (c == SEPARATOR) nCount++;
				return nCount;
			}
		}

		public Category GetParentCategory()
		{
			string sParent = ParentFullName;
			return (sParent == null) ? null : Model.Categories.FindCategory(sParent);
		}

		public Category[] GetChildCategories()
		{
			List<Category> vChildren = new List<Category>();
			foreach (Category aCategory in Model.Categories)
				if (aCategory.ParentFullName == m_sFullName)
					vChildren.Add(aCategory);
			return vChildren.ToArray();
		}

		public static string GetParentFullName(string sFullName)
		{
			if (sFullName == null)
				return null;
			int nIndex = sFullName.LastIndexOf(SEPARATOR);
			return (nIndex < 0) ? null : sFullName.Substring(0, nIndex);
		}

		public static string CombineFullName(string sParentFullName, string sName)
		{
			return String.IsNullOrEmpty(sParentFullName) ? sName : sParentFullName + SEPARATOR + sName;
		}

		/// <summary>
		/// Whether a category is the given one or lies below it.
		/// </summary>
		public static bool BelongsTo(string sFullName, string sParentFullName)
		{
			if (sFullName == null || sParentFullName == null)
				return false;
			return sFullName == sParentFullName || sFullName.StartsWith(sParentFullName + SEPARATOR);
		}

		#endregion
		#region Properties

		public string Description
		{
			get { return m_sDescription; }
			set { string s = Model.Trim(value); if (s != m_sDescription) { m_sDescription = s; SetDirty(); } }
		}

		/// <summary>
		/// The keywords of the category, separated by blanks, commas, semicolons or '|'.
		/// </summary>
		public string Expression
		{
			get { return m_sExpression; }
			set {
				string s = Model.Trim(value);
				if (s != m_sExpression) {
					m_sExpression = s;
					Categories.NewCategorizerVersion();
					SetDirty();
				}
			}
		}

		public CategoryTotalsBucket Bucket
		{
			get { return m_nBucket; }
			set { if (value != m_nBucket) { m_nBucket = value; SetDirty(); } }
		}

		public decimal BudgetAmount
		{
			get { return m_dBudgetAmount; }
			set { if (value != m_dBudgetAmount) { m_dBudgetAmount = value; SetDirty(); } }
		}

		public CategoryTotalsRange BudgetTime
		{
			get { return m_nBudgetTime; }
			set { if (value != m_nBudgetTime) { m_nBudgetTime = value; SetDirty(); } }
		}

		public string IconName
		{
			get { return m_sIconName; }
			set { if (value != m_sIconName) { m_sIconName = value; SetDirty(); } }
		}

		/// <summary>
		/// The icon of the category, else of the nearest category above that has one.
		/// </summary>
		public string EffectiveIconName
		{
			get {
				for (Category aCategory = this; aCategory != null; aCategory = aCategory.GetParentCategory())
					if (aCategory.m_sIconName != null)
						return aCategory.m_sIconName;
				return null;
			}
		}

		/// <summary>
		/// The budget for the period of the totals: the budget per budget time, scaled to the
		/// number of months of a period of whole months (a monthly budget of 100 gives 300 for a
		/// quarter), else to the number of days of the period.
		/// </summary>
		public decimal GetBudgetAmount(CategoryTotals aTotals)
		{
			if (m_dBudgetAmount == 0 || aTotals.Range == CategoryTotalsRange.All)
				return 0;
			if (aTotals.Range == m_nBudgetTime)
				return m_dBudgetAmount;
			int nMonths = _MonthsOf(m_nBudgetTime);
			DateTime tStart = aTotals.StartDate;
			int nPeriodMonths = (aTotals.EndDate.Year - tStart.Year) * 12 + aTotals.EndDate.Month - tStart.Month;
			if (nMonths > 0 && tStart.Day == 1 && nPeriodMonths > 0 && tStart.AddMonths(nPeriodMonths) == aTotals.EndDate)
				return decimal.Round(m_dBudgetAmount * nPeriodMonths / nMonths, 2);
			double dDays = (aTotals.EndDate - aTotals.StartDate).TotalDays;
			return decimal.Round(m_dBudgetAmount * (decimal)(dDays / _DaysOf(m_nBudgetTime)), 2);
		}

		private static int _MonthsOf(CategoryTotalsRange nRange)
		{
			switch (nRange) {
			case CategoryTotalsRange.Month:		return 1;
			case CategoryTotalsRange.Quarter:	return 3;
			case CategoryTotalsRange.Year:		return 12;
			default:							return 0;
			}
		}

		private static double _DaysOf(CategoryTotalsRange nRange)
		{
			switch (nRange) {
			case CategoryTotalsRange.Day:		return 1;
			case CategoryTotalsRange.Week:		return 7;
			case CategoryTotalsRange.Quarter:	return 365.25 / 4;
			case CategoryTotalsRange.Year:		return 365.25;
			default:							return 365.25 / 12;
			}
		}

		public bool IsExpanded
		{
			get { return m_fExpanded; }
		}

		public void ToggleExpanded()
		{
			m_fExpanded = !m_fExpanded;
		}

		#endregion

		/// <summary>
		/// The name indented by two blanks per level.
		/// </summary>
		public string ToString(int nIndent)
		{
			return new string(' ', 2 * nIndent * ParentCount) + Name;
		}

		public override string ToString()
		{
			return m_sFullName;
		}

		public override string Caption
		{
			get { return Name; }
		}

		/// <summary>
		/// Categories are ordered part by part of their full names, so each category comes right
		/// before the ones below it.
		/// </summary>
		public override int CompareTo(object aObject)
		{
			Category aOther = (Category)aObject;
			string[] vs1 = m_sFullName.Split(SEPARATOR);
			string[] vs2 = aOther.m_sFullName.Split(SEPARATOR);
			for (int i = 0; i < vs1.Length && i < vs2.Length; i++) {
				int n = String.Compare(vs1[i], vs2[i], StringComparison.CurrentCultureIgnoreCase);
				if (n != 0)
					return n;
			}
			return vs1.Length.CompareTo(vs2.Length);
		}

		public override object GetTableValue(string sColumnTag)
		{
			switch (sColumnTag) {
			case "Category":        return m_sFullName;
			case "Description":     return m_sDescription;
			case "Expression":      return m_sExpression;
			case "BudgetAmount":    return m_dBudgetAmount;
			}
			return base.GetTableValue(sColumnTag);
		}

		/// <summary>
		/// How many keywords of the expression are among the tokens.
		/// </summary>
		internal int Match(List<string> vsTokens)
		{
			if (m_sExpression == null)
				return 0;
			int nScore = 0;
			foreach (string sKeyword in m_sExpression.Split(new char[] { ' ', ',', ';', '|', '\t' }, StringSplitOptions.RemoveEmptyEntries)) {
				string sKey = sKeyword.ToUpperInvariant();
				bool fPrefix = sKey.EndsWith("*");
				if (fPrefix)
					sKey = sKey.TrimEnd('*');
				if (sKey.Length == 0)
					continue;
				foreach (string sToken in vsTokens) {
					if (fPrefix ? sToken.StartsWith(sKey) : sToken == sKey) {
						nScore++;
						break;
					}
				}
			}
			return nScore;
		}

		private static string _Normalize(string sFullName)
		{
			if (sFullName == null)
				return String.Empty;
			string[] vsParts = sFullName.Split(SEPARATOR);
			for (int i = 0; i < vsParts.Length; i++)
				vsParts[i] = vsParts[i].Trim();
			return String.Join(SEPARATOR.ToString(), vsParts);
		}
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.StockCategory

	/// <summary>
	/// The categories the app makes itself, which keep their place and budget.
	/// </summary>
	public enum StockCategory
	{
		None, Reclass
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.CategoryRule

	/// <summary>
	/// Breaks texts into the keywords against which category expressions are matched.
	/// </summary>
	public static class CategoryRule
	{
		/// <summary>
		/// Adds the words of the text (letters and digits, at least two characters) in upper case,
		/// each once.
		/// </summary>
		public static void ExtractKeywords(string sText, List<string> vsTokens)
		{
			if (sText == null)
				return;
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i <= sText.Length; i++) {
				char c = (i < sText.Length) ? sText[i] : ' ';
				if (Char.IsLetterOrDigit(c)) {
					sb.Append(Char.ToUpperInvariant(c));
				} else if (sb.Length > 0) {
					string sToken = sb.ToString();
					if (sToken.Length >= 2 && !vsTokens.Contains(sToken))
						vsTokens.Add(sToken);
					sb.Length = 0;
				}
			}
		}
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.CategoryList

	/// <summary>
	/// A list of categories, as the category pickers show them.
	/// </summary>
	public class CategoryList : IEnumerable
	{
		private List<Category> m_vCategories;

		public CategoryList()
		{
			m_vCategories = new List<Category>();
		}

		public CategoryList(IEnumerable vCategories) : this()
		{
			foreach (Category aCategory in vCategories)
				m_vCategories.Add(aCategory);
		}

		public int Count
		{
			get { return m_vCategories.Count; }
		}

		public Category this[int nIndex]
		{
			get { return m_vCategories[nIndex]; }
		}

		public void Add(Category aCategory)
		{
			m_vCategories.Add(aCategory);
		}

		/// <summary>
		/// The index of the category with this full name, or -1.
		/// </summary>
		public int FindCategory(string sFullName)
		{
			for (int i = 0; i < m_vCategories.Count; i++)
				if (m_vCategories[i].FullName == sFullName)
					return i;
			return -1;
		}

		public bool HasChildCategories(Category aParent)
		{
			foreach (Category aCategory in m_vCategories)
				if (aCategory.ParentFullName == aParent.FullName)
					return true;
			return false;
		}

		public CategoryList GetChildCategories(Category aParent)
		{
			CategoryList vChildren = new CategoryList();
			foreach (Category aCategory in m_vCategories)
				if (aCategory.ParentFullName == aParent.FullName)
					vChildren.Add(aCategory);
			return vChildren;
		}

		/// <summary>
		/// The categories that are visible: top categories and those whose parents are all
		/// expanded.
		/// </summary>
		public CategoryList GetExpanded()
		{
			CategoryList vExpanded = new CategoryList();
			foreach (Category aCategory in m_vCategories) {
				bool fVisible = true;
				for (Category aParent = aCategory.GetParentCategory(); aParent != null; aParent = aParent.GetParentCategory()) {
					if (!aParent.IsExpanded) {
						fVisible = false;
						break;
					}
				}
				if (fVisible)
					vExpanded.Add(aCategory);
			}
			return vExpanded;
		}

		public IEnumerator GetEnumerator()
		{
			return m_vCategories.GetEnumerator();
		}
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.CategoryIcon

	/// <summary>
	/// An icon that can be given to a category.
	/// </summary>
	public class CategoryIcon
	{
		public CategoryIcon(string sIconName, string sCategoryName, object aImage)
		{
			IconName = sIconName;
			CategoryName = sCategoryName;
			Image = aImage;
		}

		public string IconName { get; private set; }
		public string CategoryName { get; private set; }
		public object Image { get; private set; }
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.CategoryTotalsBucketConverter

	public static class CategoryTotalsBucketConverter
	{
		public static string ToCode(CategoryTotalsBucket nBucket)
		{
			switch (nBucket) {
			case CategoryTotalsBucket.Exclude:	return "Exclude";
			case CategoryTotalsBucket.Income:	return "Income";
			case CategoryTotalsBucket.Expense:	return "Expense";
			default:							return "Auto";
			}
		}

		/// <summary>
		/// The bucket of a code, case ignored; an unknown code gives Auto.
		/// </summary>
		public static CategoryTotalsBucket FromCode(string sCode)
		{
			switch ((sCode ?? "").Trim().ToLowerInvariant()) {
			case "exclude":		return CategoryTotalsBucket.Exclude;
			case "income":		return CategoryTotalsBucket.Income;
			case "expense":		return CategoryTotalsBucket.Expense;
			default:			return CategoryTotalsBucket.Auto;
			}
		}

		public static string GetDescription(CategoryTotalsBucket nBucket)
		{
			return Txt.Get("CategoryTotalsBucket_" + ToCode(nBucket));
		}

		public static CategoryTotalsBucket[] GetAllValues()
		{
			return new CategoryTotalsBucket[] {
				CategoryTotalsBucket.Auto, CategoryTotalsBucket.Income, CategoryTotalsBucket.Expense, CategoryTotalsBucket.Exclude
			};
		}

		public static string[] GetAllCodes()
		{
			CategoryTotalsBucket[] vValues = GetAllValues();
			string[] vsCodes = new string[vValues.Length];
			for (int i = 0; i < vValues.Length; i++)
				vsCodes[i] = ToCode(vValues[i]);
			return vsCodes;
		}

		public static string[] GetAllDescriptions()
		{
			CategoryTotalsBucket[] vValues = GetAllValues();
			string[] vsDescriptions = new string[vValues.Length];
			for (int i = 0; i < vValues.Length; i++)
				vsDescriptions[i] = GetDescription(vValues[i]);
			return vsDescriptions;
		}
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.Categories

	/// <summary>
	/// The categories of the model.
	/// </summary>
	public sealed class Categories : ModelCollection
	{
		private static int g_nCategorizerVersion = 1;

		internal Categories(Model aModel) : base(aModel, 200, PersistFormat.Bin)
		{
		}

		/// <summary>
		/// The categories the totals lists show expanded.
		/// </summary>
		public CategoryExpansion Expansion { get; } = new CategoryExpansion();

		#region Pseudo categories

		/// <summary>
		/// The name shown for entries whose category is suggested automatically (no user
		/// category).
		/// </summary>
		public static string AutoCategoryFullName
		{
			get { return Txt.Get("Categories_AutoCategory"); }
		}

		/// <summary>
		/// The name shown for entries left out of categories on purpose (empty user category).
		/// </summary>
		public static string OmitCategoryFullName
		{
			get { return Txt.Get("Categories_OmitCategory"); }
		}

		public static string NeedCategoryName
		{
			get { return Txt.Get("Categories_NeedCategory"); }
		}

		public static string NeedCategoryFullName
		{
			get { return NeedCategoryName; }
		}

		public static string RootCategoryName
		{
			get { return Txt.Get("Categories_RootCategory"); }
		}

		public static string RootCategoryFullName
		{
			get { return RootCategoryName; }
		}

		/// <summary>
		/// The category of reclassifications between the wallet's own accounts.
		/// </summary>
		public static string ReclassCategoryFullName
		{
			get { return Txt.Get("Categories_ReclassCategory"); }
		}

		/// <summary>
		/// Changes whenever the rules of the categories change, so cached suggestions are made
		/// again.
		/// </summary>
		public static int CategorizerVersion
		{
			get { return g_nCategorizerVersion; }
		}

		internal static void NewCategorizerVersion()
		{
			System.Threading.Interlocked.Increment(ref g_nCategorizerVersion);
		}

		public static string FormatCategoryForGrid(string sCategory)
		{
			if (sCategory == null)
				return AutoCategoryFullName;
			if (sCategory.Length == 0)
				return OmitCategoryFullName;
			return sCategory.Replace(Category.SEPARATOR.ToString(), " › ");
		}

		#endregion
		#region Access

		public Category FindCategory(string sFullName)
		{
			if (String.IsNullOrEmpty(sFullName))
				return null;
			foreach (Category aCategory in this)
				if (String.Compare(aCategory.FullName, sFullName, true) == 0)
					return aCategory;
			return null;
		}

		public int IndexOf(Category aCategory)
		{
			return base.IndexOf(aCategory);
		}

		/// <summary>
		/// The categories with the pseudo categories asked for in front, then the suggested
		/// category (its callers pass the entry's suggestion, or null); fRecursive includes the
		/// deeper levels.
		/// </summary>
		public CategoryList GetCategories(PseudoCategories nPseudo, string sSuggestedFullName, bool fRecursive = false)
		{
			CategoryList vList = new CategoryList();
			if ((nPseudo & PseudoCategories.Auto) != 0)
				vList.Add(new Category(Model, AutoCategoryFullName));
			if ((nPseudo & PseudoCategories.Omit) != 0)
				vList.Add(new Category(Model, OmitCategoryFullName));
			if ((nPseudo & PseudoCategories.Need) != 0)
				vList.Add(new Category(Model, NeedCategoryFullName));
			if ((nPseudo & PseudoCategories.Root) != 0)
				vList.Add(new Category(Model, RootCategoryFullName));
			Category aSuggested = FindCategory(sSuggestedFullName);
			if (aSuggested != null)
				vList.Add(aSuggested);
			foreach (Category aCategory in this) {
				if (aCategory != aSuggested && (fRecursive || aCategory.ParentCount == 0))
					vList.Add(aCategory);
			}
			return vList;
		}

		/// <summary>
		/// Adds the app's own categories (the reclass category) that the wallet does not hold yet,
		/// so a list offers them before FillCategories adds the wallet's.
		/// </summary>
		public void FillStockCategories(CategoryList vList)
		{
			if (FindCategory(ReclassCategoryFullName) == null)
				vList.Add(new Category(Model, ReclassCategoryFullName));
		}

		/// <summary>
		/// The budgets for the period of the totals; a budget below a category with a budget counts
		/// in that one.
		/// </summary>
		public decimal GetTotalBudgetAmount(CategoryTotals aTotals)
		{
			decimal dTotal = 0.00m;
			foreach (Category aCategory in this) {
				Category aParent = aCategory.GetParentCategory();
				while (aParent != null && aParent.BudgetAmount == 0.00m)
					aParent = aParent.GetParentCategory();
				if (aParent == null)
					dTotal += aCategory.GetBudgetAmount(aTotals);
			}
			return dTotal;
		}

		public void FillCategories(CategoryList vList)
		{
			foreach (Category aCategory in this)
				vList.Add(aCategory);
		}

		/// <summary>
		/// The category whose keywords match most of the tokens; null when none matches.
		/// </summary>
		public Category FindMatch(List<string> vsTokens)
		{
			Category aBest = null;
			int nBestScore = 0;
			foreach (Category aCategory in this) {
				int nScore = aCategory.Match(vsTokens);
				if (nScore > nBestScore) {
					aBest = aCategory;
					nBestScore = nScore;
				}
			}
			return aBest;
		}

		public Category SuggestCategory(string[] vsTexts)
		{
			List<string> vsTokens = new List<string>();
			foreach (string sText in vsTexts)
				CategoryRule.ExtractKeywords(sText, vsTokens);
			return FindMatch(vsTokens);
		}

		#endregion
		#region Changes

		/// <summary>
		/// Adds a category and the categories above it that are missing; an existing category of
		/// that name takes over description, expression and bucket.
		/// </summary>
		public void AddCategory(Category aCategory)
		{
			BeginUpdate();
			AutoAddCategory(aCategory.ParentFullName);
			Category aExisting = FindCategory(aCategory.FullName);
			if (aExisting == null) {
				InsertObject(aCategory);
			} else {
				aExisting.Description = aCategory.Description;
				aExisting.Expression = aCategory.Expression;
				aExisting.Bucket = aCategory.Bucket;
			}
			EndUpdate();
			NewCategorizerVersion();
		}

		/// <summary>
		/// Gives a category a new full name; the categories below it move along, and the
		/// statement entries, payments and standing orders that name one of them follow.
		/// </summary>
		public void ChangeCategoryFullName(Category aCategory, string sFullName)
		{
			string sOldFullName = aCategory.FullName;
			BeginUpdate();
			if (IndexOf(aCategory) >= 0) {
				foreach (Category aOther in ToArray())
					if (aOther != aCategory && Category.BelongsTo(aOther.FullName, sOldFullName))
						aOther.SetFullName(sFullName + aOther.FullName.Substring(sOldFullName.Length));
			}
			aCategory.SetFullName(sFullName);
			if (!String.IsNullOrEmpty(sOldFullName)) {
				foreach (Acct aAcct in Model.Accts) {
					foreach (ModelCollection vPaymts in new ModelCollection[] { aAcct.Stmt, aAcct.Paymts, aAcct.Stos }) {
						if (vPaymts == null)
							continue;
						foreach (ModelObject aObject in vPaymts) {
							Paymt aPaymt = aObject as Paymt;
							if (aPaymt != null && Category.BelongsTo(aPaymt.UserCategory, sOldFullName))
								aPaymt.UserCategory = aCategory.FullName + aPaymt.UserCategory.Substring(sOldFullName.Length);
						}
					}
				}
			}
			EndUpdate();
			NewCategorizerVersion();
		}

		/// <summary>
		/// Makes sure a category of this full name exists, with the ones above it. Pseudo and
		/// empty names are not added.
		/// </summary>
		public void AutoAddCategory(string sFullName)
		{
			if (String.IsNullOrEmpty(sFullName) || sFullName == AutoCategoryFullName || sFullName == OmitCategoryFullName ||
				sFullName == NeedCategoryFullName || sFullName == RootCategoryFullName)
				return;
			if (FindCategory(sFullName) != null)
				return;
			BeginUpdate();
			AutoAddCategory(Category.GetParentFullName(sFullName));
			InsertObject(new Category(Model, sFullName));
			EndUpdate();
		}

		public void AutoAddReclassCategory()
		{
			AutoAddCategory(ReclassCategoryFullName);
		}

		/// <summary>
		/// Deletes a category and the ones below it.
		/// </summary>
		public void DeleteCategory(Category aCategory)
		{
			BeginUpdate();
			List<ModelObject> vDelete = new List<ModelObject>();
			foreach (Category aOther in this)
				if (Category.BelongsTo(aOther.FullName, aCategory.FullName))
					vDelete.Add(aOther);
			RemoveObjects(vDelete);
			EndUpdate();
			NewCategorizerVersion();
		}

		public void Clear()
		{
			RemoveObjects(ToArray());
			NewCategorizerVersion();
		}

		/// <summary>
		/// The category catalogs the app ships (its "*.tre" assets).
		/// </summary>
		public string[] GetCatalogs()
		{
			using (Stream aStream = App.Singleton.OpenAsset(STANDARDCATALOG)) {
				return (aStream == null) ? new string[0] : new string[] { STANDARDCATALOG };
			}
		}

		/// <summary>
		/// Replaces all categories by the standard catalog.
		/// </summary>
		public void ResetStandardCatalog()
		{
			BeginUpdate();
			Clear();
			using (Stream aStream = App.Singleton.OpenAsset(STANDARDCATALOG)) {
				if (aStream != null)
					new ImportExportTabCategories().ImportCategories(aStream, this);
			}
			EndUpdate();
		}

		#endregion

		protected override bool OnReadBin(PersistBinData aBinData)
		{
			LoadObject(new Category(Model, aBinData));
			return true;
		}

		private const string STANDARDCATALOG = "Standard.tre";
	}
}
