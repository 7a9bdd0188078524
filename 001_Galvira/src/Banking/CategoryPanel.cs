/*
 * Builds a form for one category (name, parent, description, rule expression and budget settings),
 * fills it from a Category, validates the input and writes it back. The full name is the parent's
 * full name and the name joined by a colon, and an empty parent field or the root name means top
 * level. Validation rejects colons in the name, a disallowed parent and duplicate full names.
 * Read-out renames through the Categories collection before updating the other properties, and new
 * categories are added through OnFormAddObject.
 */
using System;

using Galvira.Util;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.Banking
{
    public abstract class CategoryPanel : FormPanelImpl
    {
        // Basic pane for creating and editing a single category.

        public CategoryPanel(Categories vCategories)
        {
            m_vCategories = vCategories;
        }

        protected override void OnFormCreate()
        {
            m_aCatNameCtrl = AddTextComponent(Txt.Get("CategoryPanel_NameLabel"),
                FormTextInputMode.Text, FormAccessory.None);
            m_aCatNameCtrl.Mandatory = true;
            m_aCatParentCtrl = AddTextComponent(Txt.Get("CategoryPanel_ParentLabel"),
                FormTextInputMode.Text, FormAccessory.DropDown);
            // The drop-down accessory opens the subclass's parent picker, which writes the chosen
            // full name into this text field.
            m_aCatParentCtrl.AccessoryClick += new EventHandler(CatParentCtrl_AccessoryClick);
            m_aCatDescCtrl = AddMultilineTextComponent(Txt.Get("CategoryPanel_DescriptionLabel"));
            m_aCatRulesCtrl = AddMultilineTextComponent(Txt.Get("CategoryPanel_RulesLabel"));

            AddHeader(Txt.Get("CategoryPanel_BudgetSubHeader"));

            m_aBucketSelector = AddSelectorComponent(Txt.Get("CategoryPanel_BucketLabel"));
            // Descriptions are shown and codes are kept as the items, so SelectedItem holds a code
            // that the converter translates in fill-in and read-out.
            m_aBucketSelector.SetItems(CategoryTotalsBucketConverter.GetAllDescriptions(),
                CategoryTotalsBucketConverter.GetAllCodes());
            m_aBucketSelector.Mandatory = true;
            m_aBucketSelector.ItemSelected += new EventHandler(BucketSelector_ItemSelected);

            m_aBudgetTimeSelector = AddSelectorComponent(Txt.Get("CategoryPanel_BudgetTimeLabel"));
            m_aBudgetTimeSelector.SetItems(CategoryTotalsRangeConverter.GetAllBudgetTimeDescriptions(),
                CategoryTotalsRangeConverter.GetAllBudgetTimeCodes());
            m_aBudgetAmount = AddCalcPadComponent(Txt.Get("CategoryPanel_BudgetAmountLabel"));
        }

        protected override void OnFormFillIn(object aObject)
        {
            Category aCategory = (Category)aObject;
            m_aCatParentCtrl.Text = aCategory.ParentFullName;
            m_aCatNameCtrl.Text = aCategory.Name;
            m_aCatDescCtrl.Text = aCategory.Description;
            m_aCatRulesCtrl.Text = aCategory.Expression;
            m_aBucketSelector.SelectedItem = CategoryTotalsBucketConverter.ToCode(aCategory.Bucket);
            m_aBudgetTimeSelector.SelectedItem = CategoryTotalsRangeConverter.ToCode(aCategory.BudgetTime);
            m_aBudgetAmount.Amount = aCategory.BudgetAmount;
        }

        protected override void OnFormReadOut(object aObject)
        {
            Category aCategory = (Category)aObject;
            string sName = m_aCatNameCtrl.Text;
            string sParentName = _GetParentFullName();
            string sNewFullName;
            string sOldFullName = aCategory.FullName;
            if (sParentName != null)
            {
                // For example, parent "Home" and name "Rent" give "Home:Rent", while an empty
                // parent gives just "Rent".
                sNewFullName = sParentName + ':' + sName;
            }
            else
            {
                sNewFullName = sName;
            }

            if (sNewFullName != sOldFullName)
            {
                // Renaming goes through the collection, outside BeginUpdate, and happens only when
                // the full name differs.
                aCategory.Model.Categories.ChangeCategoryFullName(aCategory, sNewFullName);
            }
            aCategory.BeginUpdate();
            aCategory.Description = m_aCatDescCtrl.Text;
            aCategory.Expression = m_aCatRulesCtrl.Text;
            aCategory.Bucket = CategoryTotalsBucketConverter.FromCode((string)m_aBucketSelector.SelectedItem);
            aCategory.BudgetTime = CategoryTotalsRangeConverter.FromCode((string)m_aBudgetTimeSelector.SelectedItem);
            aCategory.BudgetAmount = m_aBudgetAmount.Amount;
            aCategory.EndUpdate();
        }

        protected override string OnFormValidate(object aObject)
        {
            Category aThis = (Category)aObject;
            string sError = null;
            string sName = m_aCatNameCtrl.Text;
            // A colon in the name would be read as a level separator in the full name.
            if (sName.IndexOf(':') >= 0)
            {
                sError = Txt.Get("CategoryPanel_ErrorInvalidName");
            }
            else
            {
                string sParentName = _GetParentFullName();
                // Rejects a parent for which Category.BelongsTo holds against this category's
                // current full name, reported as a recursion error.
                if (sParentName != null && Category.BelongsTo(aThis.FullName, sParentName))
                {
                    sError = Txt.Get("CategoryPanel_ErrorRecursion");
                }
                else
                {
                    string sFullName = Category.CombineFullName(sParentName, sName);
                    Category aCategory = m_vCategories.FindCategory(sFullName);
                    // The reference comparison keeps the edited category from clashing with itself
                    // when its full name is unchanged. Returns null when every check passes.
                    if (aCategory != null && (object)aCategory != (object)aThis)
                    {
                        sError = Txt.Get("CategoryPanel_ErrorDuplicateName");
                    }
                }
            }
            return sError;
        }

        protected abstract void OnSelectParentCategory(Categories vCategories, FormComponent aCatParentCmp);

        protected override void OnFormAddObject(object aObject)
        {
            Category aCategory = (Category)aObject;
            m_vCategories.AddCategory(aCategory);
        }

        private void CatParentCtrl_AccessoryClick(object sender, EventArgs e)
        {
            OnSelectParentCategory(m_vCategories, m_aCatParentCtrl);
        }

        private void BucketSelector_ItemSelected(object sender, EventArgs e)
        {
            CategoryTotalsBucket nBucket = CategoryTotalsBucketConverter.FromCode((string)m_aBucketSelector.SelectedItem);
            // Budget period and amount can be edited only for the None and Expense buckets; any
            // other bucket disables both controls.
            bool fEnabled = (nBucket == CategoryTotalsBucket.None || nBucket == CategoryTotalsBucket.Expense);
            m_aBudgetTimeSelector.Enabled = fEnabled;
            m_aBudgetAmount.Enabled = fEnabled;
        }

        private string _GetParentFullName()
        {
            string sParentName = m_aCatParentCtrl.Text;
            // Empty text and the root's full name both mean no parent, returned as null.
            if (sParentName == string.Empty || sParentName == Categories.RootCategoryFullName)
            {
                sParentName = null;
            }
            return sParentName;
        }

        private Categories m_vCategories;
        private FormTextComponent m_aCatParentCtrl;
        private FormTextComponent m_aCatNameCtrl;
        private FormTextComponent m_aCatDescCtrl;
        private FormTextComponent m_aCatRulesCtrl;
        private FormSelectorComponent m_aBucketSelector;
        private FormSelectorComponent m_aBudgetTimeSelector;
        private FormCalcPadComponent m_aBudgetAmount;
    }
}
