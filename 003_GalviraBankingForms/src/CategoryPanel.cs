using System;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms {
    //----------------------------------------------------------------------------------------------------------------------------- CategoryPanel
    /**
     *  Panel for editing category
     */
    public sealed class CategoryPanel : BankingPanelImpl {
        //::  Fields

        private Categories                      m_vCategories;

        private FormTextComponent               m_aCatNameCtrl;
        private CategoryComponent               m_aCatParentCtrl;
        private FormTextComponent               m_aCatDescCtrl;
        private CategoryIconSelectorComponent   m_aIconSelectorComp;
        private FormTextComponent               m_aCatRulesCtrl;
        
        private FormSelectorComponent           m_aBucketSelector;
        private FormSelectorComponent           m_aBudgetTimeSelector;
        private FormCalcPadComponent            m_aBudgetAmount;

        //::  Construction

        internal CategoryPanel(Model aModel) : base(aModel) {
            m_vCategories = aModel.Categories;
        }

        /**
         *  Called by the framework (via an overriden Panel method) to create the panel's components
         */
        protected override void OnFormCreate() {
            m_aCatNameCtrl = AddTextComponent(Txt.Get("CategoryPanel_NameLabel"));
            m_aCatNameCtrl.Mandatory = true;

            m_aCatParentCtrl = AddCategoryComponent(Txt.Get("CategoryPanel_ParentLabel"));
            // The hint shows the root category name, which _GetParentFullName treats the same as
            // an empty parent.
            m_aCatParentCtrl.Hint = FinModel.Categories.RootCategoryName;

            m_aCatDescCtrl = AddMultilineTextComponent(Txt.Get("CategoryPanel_DescriptionLabel"));

            m_aIconSelectorComp = AddCategoryIconSelectorComponent(Txt.Get("CategoryPanel_IconSelectorLabel"));
            m_aIconSelectorComp.Icons = CategoryIcons.AllIcons;

            m_aCatRulesCtrl = AddMultilineTextComponent(Txt.Get("CategoryPanel_RulesLabel"));
            m_aCatRulesCtrl.LostFocus += CatRulesCtrl_LostFocus;

            AddHeader(Txt.Get("CategoryPanel_BudgetSubHeader"));

            m_aBucketSelector = AddSelectorComponent(Txt.Get("CategoryPanel_BucketLabel"));
            m_aBucketSelector.SetItems(CategoryTotalsBucketConverter.GetAllDescriptions(), CategoryTotalsBucketConverter.GetAllCodes());
            m_aBucketSelector.Mandatory = true;
            m_aBucketSelector.ItemSelected += BucketSelector_ItemSelected;

            m_aBudgetTimeSelector = AddSelectorComponent(Txt.Get("CategoryPanel_BudgetTimeLabel"));
            m_aBudgetTimeSelector.SetItems(CategoryTotalsRangeConverter.GetAllBudgetTimeDescriptions(), 
                                            CategoryTotalsRangeConverter.GetAllBudgetTimeCodes());

            m_aBudgetAmount = AddCalcPadComponent(Txt.Get("CategoryPanel_BudgetAmountLabel"));
        }

        /**
         *  Called by the framework (via an overriden Panel method) whenever an object is displayed to the component collection.
         *  This method should read from the object members and display them in the form components of the form component
         *  collection with which the panel is associated.
         */
        protected override void OnFormFillIn(Object aObject) {
            var aCat = (Category)aObject;

            this.FormTitle = aCat.Caption;
            
            // The parent list is rebuilt each time an object is shown, so it matches the model's
            // current categories.
            m_aCatParentCtrl.Categories = m_vCategories.GetCategories(PseudoCategories.UserCategoriesMask, null, true);
            m_aCatParentCtrl.Text = aCat.ParentFullName;
            m_aCatNameCtrl.Text = aCat.Name;
            m_aCatDescCtrl.Text = aCat.Description;
            m_aIconSelectorComp.Text = aCat.IconName;
            m_aCatRulesCtrl.Text = aCat.Expression;
            
            m_aBucketSelector.SelectedObject = CategoryTotalsBucketConverter.ToCode(aCat.Bucket);
            m_aBudgetTimeSelector.SelectedObject = CategoryTotalsRangeConverter.ToCode(aCat.BudgetTime);
            m_aBudgetAmount.Amount = aCat.BudgetAmount;

            //Disable some components for stock categories
            if (aCat.StockCategory != StockCategory.None) {
                m_aCatParentCtrl.Enabled = false;
                m_aIconSelectorComp.Enabled = false;
                m_aBucketSelector.Enabled = false;
                // Stock categories hide the budget fields, and OnFormReadOut writes no bucket,
                // budget time or amount for them, so their stored budget values stay as they were.
                m_aBudgetTimeSelector.Visible = false;
                m_aBudgetAmount.Visible = false;
            } else {
                m_aCatParentCtrl.Enabled = true;
                m_aIconSelectorComp.Enabled = true;
                m_aBucketSelector.Enabled = true;
                BucketSelector_ItemSelected(m_aBucketSelector, EventArgs.Empty);
            }            
        }

        /**
         *  Called by the framework (via an overriden Panel method) whenever an object is taken from
         *  the form component collection.
         *  This method should read out data from the components and place it in the object members
         */
        protected override void OnFormReadOut(Object aObject) {
            var aCat = (Category)aObject;
            // Every change made here sits between BeginUpdate and EndUpdate on the model's
            // category list. An exception thrown before EndUpdate would leave that update
            // unclosed.
            aCat.Model.Categories.BeginUpdate();

            //NOTE-Problem:  Change full name before category is renamed!

            string sName = m_aCatNameCtrl.Text;
            // An empty parent or the root category name both mean no parent, so the full name is
            // just the category's own name.
            string sParent = _GetParentFullName();
            string sFullName;
            string sOldFullName = aCat.FullName;

            if (sParent != null) {
                // The ':' joins parent and child in a full name, e.g. parent "Home" and name
                // "Rent" give "Home:Rent". This is why OnFormValidate rejects names that contain
                // ':'.
                sFullName = sParent + ":" + sName;
            } else {
                sFullName = sName;
            }

            //Set full name
            if (sFullName != sOldFullName) {
                aCat.Model.Categories.ChangeCategoryFullName(aCat, sFullName);

            }

            aCat.Description = m_aCatDescCtrl.Text;
            aCat.Expression = m_aCatRulesCtrl.Text;
            

            //Apply the remaining components only for non-stock categories
            if (aCat.StockCategory == StockCategory.None) {
                aCat.IconName = m_aIconSelectorComp.Text;
                aCat.Bucket = CategoryTotalsBucketConverter.FromCode((string)m_aBucketSelector.SelectedObject);

                // Enabled is set only by BucketSelector_ItemSelected, so for the other buckets the
                // budget time is stored as Unknown and the amount as 0 rather than taken from the
                // hidden fields.
                if (m_aBudgetTimeSelector.Enabled) {
                    aCat.BudgetTime = CategoryTotalsRangeConverter.FromCode((string)m_aBudgetTimeSelector.SelectedObject);
                } else {
                    aCat.BudgetTime = CategoryTotalsRange.Unknown;
                }
                
                if (m_aBudgetAmount.Enabled) {
                    aCat.BudgetAmount = m_aBudgetAmount.Amount;
                } else {
                    aCat.BudgetAmount = 0m;
                }
            }

            aCat.Model.Categories.EndUpdate();
        }

        /**
         *  Called by the framework (via an overridden Panel method) before any changes are applied
         *  to the object or before an object is inserted. If the data in the form component
         *  collection is not valid the method should return an error-message string; when valid the
         *  method should return null.
         */
        protected override String OnFormValidate(Object aObject) {
            var aCat = (Category)aObject;
            string sError = null;

            string sName = m_aCatNameCtrl.Text;
            // A ':' in the name would split the category into an extra level once it is combined
            // with the parent.
            if (sName.IndexOf(':') >= 0) {
                sError = Txt.Get("CategoryPanel_ErrorInvalidName");
            } else {
                string sParent = _GetParentFullName();
                // This blocks moving a category under itself or under one of its own descendants,
                // which would make a loop. A new category with no full name yet cannot form a loop
                // and skips the check.
                if (aCat.FullName != null && sParent != null && Category.BelongsTo(aCat.FullName, sParent)) {
                    sError = Txt.Get("CategoryPanel_ErrorRecursion");
                } else {
                    // Validation builds the name with CombineFullName while OnFormReadOut joins it
                    // with ':' directly. Both must give the same string, or the duplicate check
                    // would test a different name from the one that gets saved.
                    string sFullName = Category.CombineFullName(sParent, sName);
                    Category chk = m_vCategories.FindCategory(sFullName);
                    // Finding the edited category itself under the target name is not a clash, so
                    // saving without a rename passes.
                    if (chk !=null && chk != aCat) {
                        sError = Txt.Get("CategoryPanel_ErrorDuplicateName");
                    }
                }
            }

            return sError;
        }

        /**
         * Called by the framework (via an overriden Panel method) whenever a new object created
         * by the panel has to be registered with the model
         */
        protected override void OnFormAddObject(Object aObject) {
            var aCat = (Category)aObject;
            m_vCategories.AddCategory(aCat);
        }

        //::  Events

        private void CatRulesCtrl_LostFocus(object sender, EventArgs e) {
            var sRules = m_aCatRulesCtrl.Text;
            // On losing focus the rules text is parsed and written back in CategoryRules' own
            // string form, so the user sees the rules as they will be stored.
            var aRules = new CategoryRules(sRules, 8);
            m_aCatRulesCtrl.Text = aRules.ToString();
        }

        private void BucketSelector_ItemSelected(object sender, EventArgs e) {
            var aBucket = CategoryTotalsBucketConverter.FromCode((string)m_aBucketSelector.SelectedObject);

            // Only the Expense bucket carries a budget. Any other bucket hides and disables the
            // budget time and amount.
            var bShow = aBucket == CategoryTotalsBucket.Expense;
            m_aBudgetTimeSelector.Enabled = bShow;
            m_aBudgetTimeSelector.Visible = bShow;
            m_aBudgetAmount.Enabled = bShow;
            m_aBudgetAmount.Visible = bShow;
        }

        //::  Implementation Functions

        private string _GetParentFullName() {
            string sParent = m_aCatParentCtrl.Text;
            if (sParent == String.Empty || sParent == FinModel.Categories.RootCategoryName) {
                sParent = null;
            }

            return sParent;
        }
    }//End of class
}//End of namespace
