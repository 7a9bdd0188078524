/*
 * Edits an AcctStmtFilter: OnFormCreate builds the components, adding the name, delete and search
 * fields only when the matching FilterPanelFeatures flag is set and the category and flag fields
 * only when ModelOEM allows them. OnFormFillIn copies a filter into the components, OnFormReadOut
 * copies them back, and OnFormAddObject saves a new filter through Model.Filters. Both fill-in and
 * read-out depend on the components made in OnFormCreate, and they skip the optional ones that are
 * still null. Event handlers keep the period selector and the date pickers in step, and likewise
 * the amount selector and the min/max amounts. m_fSetting and FormFillingIn stop those handlers
 * from reacting to the panel's own writes. The static arrays turn selector indexes into enum
 * values and back.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
    /// <summary>
    /// A BankingPanel containing components to set up and edit an account statement filter.
    /// </summary>
    public class FilterPanel : BankingPanelImpl
    {
        /// <summary>
        /// Parallel arrays: the selector shows description i, and _GetPeriodFilter/_SetPeriodFilter
        /// map index i to value i, so each value array and its description array must keep the same
        /// order and length.
        /// </summary>
        private static readonly AcctStmtFilterPeriod[] g_vnAllFilterPeriodValues;
        private static readonly string[] g_vsAllFilterPeriodDescriptions;
        private static readonly AcctStmtFilterAmount[] g_vnAllFilterAmountValues;
        private static readonly string[] g_vsAllFilterAmountDescriptions;
        private FormTextComponent m_aFilterNameTextBox;
        private FormButtonComponent m_aFilterDeleteButton;
        private FormTextComponent m_aSearchTextBox;
        private FormSelectorComponent m_aPeriodComp;
        private FormDateComponent m_aPeriodMinDateComp;
        private FormDateComponent m_aPeriodMaxDateComp;
        private FormSelectorComponent m_aAmountComp;
        private FormCalcPadComponent m_aAmountMinComp;
        private FormCalcPadComponent m_aAmountMaxComp;
        private CategoryComponent m_aCategoryComp;
        private FlagSelectorComponent m_aFlagSelectorComp;
        private FormSelectorComponent m_aTxTypeSelectorComp;
        /// <summary>
        /// Chooses which optional components OnFormCreate adds; the other methods null-check those
        /// fields instead of testing these flags again.
        /// </summary>
        private readonly FilterPanelFeatures m_nFeatures;
        /// <summary>
        /// Re-entrancy guard, true while a handler writes to a linked component, so the change
        /// events that write raises are ignored instead of undoing it.
        /// </summary>
        private bool m_fSetting;
        private CategoryList m_vCategories;
        private Category m_aAnyCategory;
        private Category m_aNeedCategory;

        /// <summary>
        /// Initializes the <see cref="FilterPanel"/> class.
        /// </summary>
        static FilterPanel()
        {
            // Runs once per type, before the first panel uses the arrays in OnFormCreate.
            g_vnAllFilterPeriodValues = AcctStmtFilterPeriodConverter.GetAllValues();
            g_vsAllFilterPeriodDescriptions = AcctStmtFilterPeriodConverter.GetAllDescriptions();
            g_vnAllFilterAmountValues = AcctStmtFilterAmountConverter.GetAllValues();
            g_vsAllFilterAmountDescriptions = AcctStmtFilterAmountConverter.GetAllDescriptions();
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="FilterPanel"/> class.
        /// </summary>
        /// <param name="aModel">The <see cref="Model"/> for which to create the panel.</param>
        public FilterPanel(Model aModel, FilterPanelFeatures nFeatures = FilterPanelFeatures.Default)
            : base(aModel)
        {
            m_nFeatures = nFeatures;
        }


        protected override void OnFormCreate()
        {
            FormTitle = Txt.Get("FilterPanel_FormTitle");

            // Chooses between giving each label to the component as its caption and passing null
            // so the label appears as a hint or pre-hint text instead.
            bool fUseIcons = true;
            if (m_nFeatures.HasFlag(FilterPanelFeatures.FilterName))
            {
                // Mandatory marks the name as required on the form, and each edit re-checks
                // whether the delete button can be enabled.
                m_aFilterNameTextBox = AddTextComponent((fUseIcons ? Txt.Get("FilterPanel_FilterNameLabel") : null));
                if (!fUseIcons)
                {
                    m_aFilterNameTextBox.Hint = Txt.Get("FilterPanel_FilterNameLabel");
                }
                m_aFilterNameTextBox.Mandatory = true;
                m_aFilterNameTextBox.TextChanged += FilterNameTextBox_TextChanged;
                // Starts hidden and disabled; OnFormFillIn decides visibility from the filter's
                // Parent and enablement from CanDeleteFilter.
                m_aFilterDeleteButton = AddButtonComponent(string.Empty, Txt.Get("FilterPanel_Delete"));
                m_aFilterDeleteButton.Enabled = false;
                m_aFilterDeleteButton.Visible = false;
                m_aFilterDeleteButton.Click += FilterDeleteButton_Click;
            }
            if (m_nFeatures.HasFlag(FilterPanelFeatures.Search))
            {
                AddHeader(Txt.Get("FilterPanel_SearchHeading"));
                m_aSearchTextBox = AddTextComponent(null);
            }
            AddHeader(Txt.Get("FilterPanel_PeriodHeading"));
            m_aPeriodComp = AddSelectorComponent(fUseIcons ? string.Empty : null);
            m_aPeriodComp.Mandatory = true;
            m_aPeriodComp.SetStrings(g_vsAllFilterPeriodDescriptions);
            m_aPeriodMinDateComp = AddDatePickerComponent(fUseIcons ? Txt.Get("FilterPanel_PeriodMinDate") : null);
            m_aPeriodMaxDateComp = AddDatePickerComponent(fUseIcons ? Txt.Get("FilterPanel_PeriodMaxDate") : null);
            AddHeader(Txt.Get("FilterPanel_AmountHeading"));
            m_aAmountComp = AddSelectorComponent(fUseIcons ? string.Empty : null);
            m_aAmountComp.Mandatory = true;
            m_aAmountComp.SetStrings(g_vsAllFilterAmountDescriptions);
            m_aAmountMinComp = AddCalcPadComponent(fUseIcons ? Txt.Get("FilterPanel_AmountMinLabel") : null);
            m_aAmountMinComp.NonZero = true;
            if (!fUseIcons)
            {
                m_aAmountMinComp.PreHintText = Txt.Get("FilterPanel_AmountMinLabel");
            }
            m_aAmountMaxComp = AddCalcPadComponent(fUseIcons ? Txt.Get("FilterPanel_AmountMaxLabel") : null);
            m_aAmountMaxComp.NonZero = true;
            if (!fUseIcons)
            {
                m_aAmountMaxComp.PreHintText = Txt.Get("FilterPanel_AmountMaxLabel");
            }
            if (!ModelOEM.NoCategories)
            {
                AddHeader(Txt.Get("FilterPanel_CatAndFlagHeading"));
                // Built in a fixed order: the "any" entry, then the Need entry, then stock
                // categories, then the model's own categories.
                m_vCategories = new CategoryList();
                m_aAnyCategory = new Category(Model, Txt.Get("FilterPanel_AnyCategory"));
                m_vCategories.Add(m_aAnyCategory);
                m_aNeedCategory = new Category(Model, Categories.NeedCategoryName);
                m_vCategories.Add(m_aNeedCategory);
                Model.Categories.FillStockCategories(m_vCategories);
                Model.Categories.FillCategories(m_vCategories);
                m_aCategoryComp = AddCategoryComponent(Txt.Get("FilterPanel_CategoryLabel"));
                m_aCategoryComp.Categories = m_vCategories;
                // With no category text set, as after filling in a filter whose Categories is
                // null, the hint shows the "any" text.
                m_aCategoryComp.Hint = Txt.Get("FilterPanel_AnyCategory");
                m_aCategoryComp.Editable = false;
            }
            if (!ModelOEM.NoAcctFlags)
            {
                m_aFlagSelectorComp = AddFlagSelectorComponent(fUseIcons ? Txt.Get("FilterPanel_FlagLabel") : null);
                // The ignore-choice text is passed as an extra item alongside the model's flags,
                // so the user can leave the flag unrestricted.
                m_aFlagSelectorComp.AllFlagItems = AcctStmtEntryFlagConverter.GetAllFlagItems(Model, Txt.Get("FilterPanel_IgnoreFlagChoice"));
            }
            m_aTxTypeSelectorComp = AddSelectorComponent(fUseIcons ? Txt.Get("FilterPanel_TxTypeLabel") : null);
            // Ten entries: index 0 is the "all" text and index i (1 to 9) is transaction code i,
            // so SelectedIndex maps directly to the AcctStmtEntryTranCode value.
            m_aTxTypeSelectorComp.SetStrings(_GetTxTypeTexts());
            m_aTxTypeSelectorComp.Mandatory = true;
            // Handlers are attached only after every linked component exists, because each handler
            // reads or writes its partner components.
            m_aPeriodComp.ItemSelected += PeriodComp_ItemSelected;
            m_aPeriodMinDateComp.DateChanged += PeriodDateComp_DateChanged;
            m_aPeriodMaxDateComp.DateChanged += PeriodDateComp_DateChanged;
            m_aAmountComp.ItemSelected += AmountComp_ItemSelected;
            m_aAmountMinComp.AmountChanged += AmountComp_AmountChanged;
            m_aAmountMaxComp.AmountChanged += AmountComp_AmountChanged;
        }


        /// <summary>
        /// Sets the contents of this panel according to a specified object.
        /// </summary>
        /// <param name="aObject">The <see cref="AcctStmtFilter"/> to fill in from.</param>
        protected override void OnFormFillIn(object aObject)
        {
            AcctStmtFilter aFilter = (AcctStmtFilter)aObject;
            if (m_aFilterNameTextBox != null)
            {
                m_aFilterNameTextBox.Text = aFilter.FilterName;
            }
            if (m_aFilterDeleteButton != null)
            {
                // Only a filter that already has a Parent can be deleted, so the button stays
                // hidden for a new filter, and it is enabled only when CanDeleteFilter returns
                // true for the name.
                m_aFilterDeleteButton.Visible = aFilter.Parent != null;
                m_aFilterDeleteButton.Enabled = Model.Filters.CanDeleteFilter(aFilter.FilterName);
            }
            if (m_aSearchTextBox != null)
            {
                m_aSearchTextBox.Text = aFilter.Search;
            }
            // Set inside fill-in, so FormFillingIn stops the selector and date handlers from
            // overwriting the stored dates with computed ones.
            _SetPeriodFilter(aFilter.Period);
            m_aPeriodMinDateComp.Date = aFilter.MinDate;
            // An upper bound of DateTime.MaxValue appears as DateTime.MinValue in the picker, the
            // same mapping PeriodComp_ItemSelected applies to computed dates.
            m_aPeriodMaxDateComp.Date = (aFilter.MaxDate == DateTime.MaxValue ? DateTime.MinValue : aFilter.MaxDate);
            _SetAmountFilter(aFilter.AmountFilter);
            m_aAmountMinComp.Amount = aFilter.MinAmount;
            m_aAmountMaxComp.Amount = aFilter.MaxAmount;
            if (m_aCategoryComp != null)
            {
                // See _GetCategoryFromFilter: only the first stored name is shown, and a null
                // entry appears as the Need category name.
                m_aCategoryComp.Text = _GetCategoryFromFilter(aFilter);
            }
            if (m_aFlagSelectorComp != null)
            {
                // The SelectedFlag setter turns a flag not found in AllFlagItems into -1.
                m_aFlagSelectorComp.SelectedFlag = aFilter.Flag;
            }
            // Relies on the index layout from _GetTxTypeTexts, e.g. transaction type 3 selects
            // index 3, which holds the text for code 3.
            m_aTxTypeSelectorComp.SelectedIndex = (int)aFilter.TransactionType;
        }

        /// <summary>
        /// Reads the contents of this panel into a specified object.
        /// </summary>
        /// <param name="aObject">The <see cref="AcctStmtFilter"/> to read out into.</param>
        protected override void OnFormReadOut(object aObject)
        {
            AcctStmtFilter aFilter = (AcctStmtFilter)aObject;
            // All property writes on the filter go between BeginUpdate and EndUpdate.
            aFilter.BeginUpdate();
            if (m_aFilterNameTextBox != null)
            {
                aFilter.FilterName = m_aFilterNameTextBox.Text;
            }
            if (m_aSearchTextBox != null)
            {
                aFilter.Search = m_aSearchTextBox.Text;
            }
            aFilter.Period = _GetPeriodFilter();
            aFilter.MinDate = m_aPeriodMinDateComp.Date;
            // The picker's value is written back unchanged, so a MinValue shown for an open upper
            // bound is stored as MinValue.
            aFilter.MaxDate = m_aPeriodMaxDateComp.Date;
            aFilter.AmountFilter = _GetAmountFilter();
            aFilter.MinAmount = m_aAmountMinComp.Amount;
            aFilter.MaxAmount = m_aAmountMaxComp.Amount;
            if (m_aCategoryComp != null)
            {
                // See _SetCategoryToFilter: the category text is turned back into the filter's
                // Categories array or category branch.
                _SetCategoryToFilter(aFilter, m_aCategoryComp.Text);
            }
            if (m_aFlagSelectorComp != null)
            {
                aFilter.Flag = m_aFlagSelectorComp.SelectedFlag;
            }
            // Inverse of the cast in OnFormFillIn: index 0 gives the enum value 0 and index i
            // gives code i.
            aFilter.TransactionType = (AcctStmtEntryTranCode)m_aTxTypeSelectorComp.SelectedIndex;
            aFilter.EndUpdate();
        }


        private void _SetCategoriesToFilter(AcctStmtFilter aFilter, Category[] vCategories)
        {
            if (vCategories == null)
            {
                aFilter.Categories = null;
                return;
            }
            List<string> vNames = new List<string>();
            foreach (Category aCategory in vCategories)
            {
                string sFullName = aCategory.FullName;
                if (sFullName == Categories.NeedCategoryName)
                {
                    vNames.Add(null);
                }
                else
                {
                    vNames.Add(sFullName);
                }
            }
            aFilter.Categories = vNames.ToArray();
        }


        /// <summary>
        /// Does whatever action is appropriate after a new object has been filled in and read out.
        /// </summary>
        /// <param name="aObject">The <see cref="T:Galvira.FinModel.ModelObject"/>.</param>
        protected override void OnFormAddObject(object aObject)
        {
            AcctStmtFilter aFilter = (AcctStmtFilter)aObject;
            Model.Filters.SaveFilter(aFilter);
        }


        /// <summary>
        /// Re-checks on every edit because whether a filter can be deleted depends on its name.
        /// </summary>
        private void FilterNameTextBox_TextChanged(object sender, EventArgs e)
        {
            if (m_aFilterDeleteButton != null)
            {
                string sFilterName = m_aFilterNameTextBox.Text;
                m_aFilterDeleteButton.Enabled = Model.Filters.CanDeleteFilter(sFilterName);
            }
        }


        private void FilterDeleteButton_Click(object sender, EventArgs e)
        {
            // CanDeleteFilter is tested again at click time instead of trusting the button's
            // Enabled state, and FormCancel is passed to DeleteFilter.
            string sFilterName = m_aFilterNameTextBox.Text;
            if (Model.Filters.CanDeleteFilter(sFilterName))
            {
                Payments.DeleteFilter(sFilterName, FormCancel);
            }
        }


        /// <summary>
        /// Picking a period fills in its date range, e.g. a period whose GetMaxDate yields
        /// DateTime.MaxValue puts DateTime.MinValue in the max picker.
        /// </summary>
        private void PeriodComp_ItemSelected(object sender, EventArgs e)
        {
            if (!FormFillingIn && !m_fSetting)
            {
                AcctStmtFilterPeriod nPeriod = _GetPeriodFilter();
                // The current picker dates are passed to the converter together with the selected
                // period.
                DateTime aMinDate = AcctStmtFilterPeriodConverter.GetMinDate(nPeriod, m_aPeriodMinDateComp.Date);
                DateTime aMaxDate = AcctStmtFilterPeriodConverter.GetMaxDate(nPeriod, m_aPeriodMaxDateComp.Date);
                if (aMaxDate == DateTime.MaxValue)
                {
                    aMaxDate = DateTime.MinValue;
                }

                // Without the guard, writing the dates would fire PeriodDateComp_DateChanged and
                // reset the selector to CustomDate, replacing the period the user just picked.
                m_fSetting = true;
                m_aPeriodMinDateComp.Date = aMinDate;
                m_aPeriodMaxDateComp.Date = aMaxDate;
                m_fSetting = false;
            }
        }


        /// <summary>
        /// Any date the user edits turns the period into CustomDate, since the dates no longer
        /// match a predefined period.
        /// </summary>
        private void PeriodDateComp_DateChanged(object sender, EventArgs e)
        {
            if (!FormFillingIn && !m_fSetting)
            {
                m_fSetting = true;
                _SetPeriodFilter(AcctStmtFilterPeriod.CustomDate);
                m_fSetting = false;
            }
        }


        /// <summary>
        /// Choosing All clears both limits to 0; any other choice leaves the typed amounts as they
        /// are.
        /// </summary>
        private void AmountComp_ItemSelected(object sender, EventArgs e)
        {
            if (!FormFillingIn && !m_fSetting)
            {
                AcctStmtFilterAmount nAmount = _GetAmountFilter();
                if (nAmount == AcctStmtFilterAmount.All)
                {
                    // Guard keeps the zeroing from firing AmountComp_AmountChanged, which would
                    // switch the selector from All to Custom.
                    m_fSetting = true;
                    m_aAmountMinComp.Amount = 0m;
                    m_aAmountMaxComp.Amount = 0m;
                    m_fSetting = false;
                }
            }
        }


        /// <summary>
        /// Typing an amount while the selector shows All switches it to Custom; if another choice
        /// is already selected, it stays.
        /// </summary>
        private void AmountComp_AmountChanged(object sender, EventArgs e)
        {
            if (!FormFillingIn && !m_fSetting)
            {
                AcctStmtFilterAmount nAmount = _GetAmountFilter();
                if (nAmount == AcctStmtFilterAmount.All)
                {
                    m_fSetting = true;
                    _SetAmountFilter(AcctStmtFilterAmount.Custom);
                    m_fSetting = false;
                }
            }
        }


        private void _SetPeriodFilter(AcctStmtFilterPeriod nPeriod)
        {
            // Array.IndexOf returns -1 for a value not in the array, which leaves no item
            // selected, and _GetPeriodFilter then reads that state as All.
            int nIndex = Array.IndexOf(g_vnAllFilterPeriodValues, nPeriod);
            m_aPeriodComp.SelectedIndex = nIndex;
        }


        private AcctStmtFilterPeriod _GetPeriodFilter()
        {
            int nIndex = m_aPeriodComp.SelectedIndex;
            // No selection (index -1) counts as All, so reading the selector never indexes out of
            // range.
            if (nIndex < 0)
            {
                return AcctStmtFilterPeriod.All;
            }
            return g_vnAllFilterPeriodValues[nIndex];
        }


        private void _SetAmountFilter(AcctStmtFilterAmount nAmount)
        {
            // Same mapping as _SetPeriodFilter: an unknown amount gives index -1, which
            // _GetAmountFilter reads as All.
            int nIndex = Array.IndexOf(g_vnAllFilterAmountValues, nAmount);
            m_aAmountComp.SelectedIndex = nIndex;
        }


        private AcctStmtFilterAmount _GetAmountFilter()
        {
            int nIndex = m_aAmountComp.SelectedIndex;
            if (nIndex < 0)
            {
                return AcctStmtFilterAmount.All;
            }
            return g_vnAllFilterAmountValues[nIndex];
        }


        private static string _GetCategoryFromFilter(AcctStmtFilter aFilter)
        {
            // A null Categories array returns null text, so the category component shows its "any"
            // hint.
            string[] vsCategories = aFilter.Categories;
            if (vsCategories == null)
            {
                return null;
            }
            if (vsCategories.Length == 0)
            {
                return "TODO";
            }
            // Only the first name is shown, and a null entry stands for the Need category, e.g.
            // {null} gives Categories.NeedCategoryName.
            return vsCategories[0] ?? Categories.NeedCategoryName;
        }


        private Category[] _GetCategoriesFromFilter(AcctStmtFilter aFilter)
        {
            string[] asCategoryNames = aFilter.Categories;
            if (asCategoryNames == null)
            {
                return new Category[] { m_aAnyCategory };
            }

            List<Category> vCategories = new List<Category>();
            foreach (string sCategoryName in asCategoryNames)
            {
                if (sCategoryName == null)
                {
                    vCategories.Add(m_aNeedCategory);
                }
                else
                {
                    int nIndex = m_vCategories.FindCategory(sCategoryName);
                    if (nIndex >= 0)
                    {
                        vCategories.Add(m_vCategories[nIndex]);
                    }
                }
            }
            return vCategories.ToArray();
        }


        private static void _SetCategoryToFilter(AcctStmtFilter aFilter, string sCategoryName)
        {
            // Empty text or the "any" text clears the restriction to a null Categories array, the
            // case _GetCategoryFromFilter maps back to null text.
            if (string.IsNullOrEmpty(sCategoryName) || sCategoryName == Txt.Get("FilterPanel_AnyCategory"))
            {
                aFilter.Categories = null;
                return;
            }
            if (sCategoryName == Categories.NeedCategoryName)
            {
                // A single null entry stands for the Need category, so {null} read back in
                // _GetCategoryFromFilter shows the Need name again.
                aFilter.Categories = new string[1];
                return;
            }
            // Any other name is stored through the filter's own SetCategoryBranch.
            aFilter.SetCategoryBranch(sCategoryName);
            return;
        }


        private static string[] _GetTxTypeTexts()
        {
            List<string> vsTexts = new List<string>();
            vsTexts.Add(Txt.Get("FilterPanel_TxTypeAll"));
            // Codes 1 to 9 follow the "all" entry, so each list index equals its transaction code.
            for (int i = 1; i < 10; i++)
            {
                vsTexts.Add(AcctStmtEntryHelper.GetTransactionText((AcctStmtEntryTranCode)i));
            }
            return vsTexts.ToArray();
        }
    }
}
