/*
 * Supplies the category helper for the prepaid load form: it shows a category picker built from
 * the model's categories and writes the chosen full category name into the form's category field.
 */
using Galvira.Util;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.AppBase;
using Galvira.Forms;

namespace Galvira.Banking
{
    public class OrderPrepaidLoadPanelImpl : OrderPrepaidLoadPanel
    {
        //***********************************************************************
        // Constructor
        //***********************************************************************
        public OrderPrepaidLoadPanelImpl(Model aModel, Acct[] vOrderAccts) : base(vOrderAccts)
        {
            m_aModel = aModel;
        }

        //***********************************************************************
        // Abstract Implemented
        //***********************************************************************
        protected override void ShowCategoryHelper(FormTextComponent aCategoryTextComp)
        {
            // The dialog is created on first use and then reused. Its CategorySelected handler is
            // therefore attached only once and writes into the component passed on that first
            // call, which for this panel is always its category field.
            if (m_aCategoryPickerDialog == null) {
                m_aCategoryPickerDialog = new CategoryPickerDialog(Activity, m_aModel.Categories, null, PseudoCategories.Auto | PseudoCategories.Omit);
                m_aCategoryPickerDialog.CategorySelected += delegate (object sender2, CategorySelectedEventArgs e2) {
                    aCategoryTextComp.Text = e2.CategoryFullName;
                };
            }
            // The field's current text is passed to the picker each time it opens.
            m_aCategoryPickerDialog.ShowPicker(aCategoryTextComp.Text);
        }
 
        //***********************************************************************
        // Private
        //***********************************************************************
        private Model m_aModel;
        private CategoryPickerDialog m_aCategoryPickerDialog;
   }
}
