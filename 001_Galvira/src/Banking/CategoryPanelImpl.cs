/*
 * Provides the parent picker for the category panel by showing a category picker dialog that
 * starts at the root pseudo-category.
 */
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.Banking
{
    public class CategoryPanelImpl : CategoryPanel
    {
        public CategoryPanelImpl(Categories vCategories) :
            base(vCategories)
        {
        }

        /// <summary>
        /// The dialog is created on the first call and reused after that, and its handler keeps the
        /// component passed on that first call. Choosing the root clears the parent field, and
        /// ShowPicker receives the field's current text.
        /// </summary>
        protected override void OnSelectParentCategory(Categories vCategories, FormComponent aCatParentCmp)
        {
            if (m_aCategoryPickerDialog == null)
            {
                m_aCategoryPickerDialog = new CategoryPickerDialog(Activity, vCategories, null, PseudoCategories.Root);
                m_aCategoryPickerDialog.CategorySelected +=
                (object sender2, CategorySelectedEventArgs e2) =>
                {
                    string sParentName = e2.CategoryFullName;
                    if (sParentName == Categories.RootCategoryFullName)
                    {
                        sParentName = null;
                    }
                    aCatParentCmp.Text = sParentName;
                };
            }
            m_aCategoryPickerDialog.ShowPicker(aCatParentCmp.Text);
        }

        private CategoryPickerDialog m_aCategoryPickerDialog;
    }
}
