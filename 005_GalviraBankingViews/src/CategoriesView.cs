/*
 * Lists the model's categories as a view and refreshes it whenever the category collection reports
 * a change. It also prints the categories indented by depth and creates new categories with a
 * default name that is unique beneath an optional parent. The constructor subscribes to the
 * collection and fills the view at once. Dispose removes that subscription and drops the
 * reference, so a disposed view no longer reacts to category changes.
 */
using System;
using System.Collections.Generic;
using Galvira.FinModel;
using Galvira.Printing;

namespace Galvira.BankingViews
{
    // ---- CategoriesView class declaration ----------------------------------------
    // Master overview of expense/income categories of individual analysis units.

    public class CategoriesView : ModelObjectView<Category>
    {
        private Categories m_vCategories;

        public CategoriesView(Model aModel)
            : base(aModel, ViewID.Categories)
        {
            m_vCategories = aModel.Categories;
            m_vCategories.Changed += Categories_Changed;

            // Fills the view right after subscribing, so the first object list does not wait for a
            // change event.
            Refresh(null);
        }

        public override void Dispose()
        {
            if (m_vCategories != null)
            {
                m_vCategories.Changed -= Categories_Changed;
                m_vCategories = null;
            }
            base.Dispose();
        }

        public override string EmptyText
        {
            get { return Txt.Get("CategoriesView_Empty"); }
        }

        public override bool HasNewButton
        {
            get { return true; }
        }

        public override bool EnableNewButton
        {
            get { return true; }
        }

        // ---------------- Operations -------------------------

        public Category NewCategory(Category aParentCategory)
        {
            // A null parent yields a top-level name, because null is passed to CombineFullName as
            // the parent part.
            string sParentName = aParentCategory != null ? aParentCategory.FullName : null;
            string sName = Txt.Get("CategoriesView_NewCategoryName");
            string sFullName = Category.CombineFullName(sParentName, sName);
            string sFullName2 = sFullName;
            int nNo = 2;
            // Appends an increasing number to the base full name until FindCategory no longer
            // finds it. For example, if the base name and its " 2" variant already exist, the loop
            // tries " 3" and returns a category with that name.
            while (m_vCategories.FindCategory(sFullName2) != null)
            {
                sFullName2 = sFullName + " " + nNo;
                nNo++;
            }
            return new Category(Model, sFullName2);
        }

        public CategoryList GetCategoryList()
        {
            CategoryList vCategoryList = new CategoryList();
            foreach (Category aCategory in GetObjects())
            {
                vCategoryList.Add(aCategory);
            }
            return vCategoryList;
        }

        // ---------------- Categories data provider ---------------------

        protected override void OnProvideObjects(List<Category> vObjects)
        {
            foreach (Category aCategory in m_vCategories)
            {
                vObjects.Add(aCategory);
            }
        }

        protected override void OnFillReport(ModelDocument aReport, Category[] vObjects, bool fAllObjects)
        {
            foreach (Category aCategory in vObjects)
            {
                ReportTextBlock aTextBlock = new ReportTextBlock();
                // Each parent level adds 25 to the indent, so a category two levels deep is
                // indented by 50.
                aTextBlock.Indent = aCategory.ParentCount * 25;
                string sText = aCategory.ToString(0);
                // Categories whose text at level 0 is null or empty produce no snippet.
                if (!String.IsNullOrEmpty(sText))
                {
                    aTextBlock.Text = sText;
                    aReport.AddSnippet(aTextBlock);
                }
            }
        }

        // ---------------- Subscription handling ---------------------

        void Categories_Changed(object sender, EventArgs e)
        {
            Refresh(e);
        }
	}
}
