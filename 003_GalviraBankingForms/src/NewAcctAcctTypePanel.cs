/*
 * Lets the user pick an account type from a list box that holds only the wizard's allowed types.
 * Selecting an entry submits the page immediately through ItemSelected, and the Next button also
 * remains available. Read-out converts the selected item's string back to the type and stores it
 * in the wizard.
 */
using System;
using System.Collections.Generic;

using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Scraper;

namespace Galvira.BankingForms
{
    sealed class NewAcctAcctTypePanel : BankingPanelImpl
    {
        FormListBoxComponent
        m_aAcctTypeListBox;

        public NewAcctAcctTypePanel(Model aModel)
            : base(aModel)
        {
        }

        protected override void OnFormCreate()
        {
            AddHeader(Txt.Get("NewAcctAcctTypePanel_Header"));
            AddSmallText(Txt.Get("NewAcctAcctTypePanel_Intro"));

            m_aAcctTypeListBox = AddListBoxComponent(null);
            m_aAcctTypeListBox.Flags = FormSelectorComponentFlags.ImmediateSelect;
            m_aAcctTypeListBox.Mandatory = true;
            m_aAcctTypeListBox.ItemSelected += AcctTypeListBox_ItemSelected;
        }

        protected override void OnFormFillIn(Object aObject)
        {
            NewAcctWizard aWizard = (NewAcctWizard)aObject;

            List<FormSelectorItem> vAcctTypeItems = new List<FormSelectorItem>();
            // Stays 0 when the wizard's current type is not among the allowed ones, so the first
            // listed item is preselected.
            int nSelectedIndex = 0;

            for (int i = 1; i < 128; i <<= 1)
            {
                AcctTypes nAcctType = (AcctTypes)(Byte)i;

                if (aWizard.AllowedAcctTypes.HasFlag(nAcctType))
                {
                    // The item's object is the type's string form, which OnFormReadOut reads back.
                    FormSelectorItem aItem = new FormSelectorItem(AcctType.AcctTypeToString(nAcctType),
                        NewAcctWizard.GetAcctTypeName(nAcctType),
                        null, ICONNAME_ACCTICONPREFIX + AcctIcon.GetAcctTypeIconName(nAcctType),
                        null);

                    if (nAcctType == aWizard.AcctType)
                    {
                        // The index counts listed items, not bit positions: with allowed bits 1, 4
                        // and 16 and a current type of 16, the item lands at index 2.
                        nSelectedIndex = vAcctTypeItems.Count;
                    }

                    vAcctTypeItems.Add(aItem);
                }
            }

            m_aAcctTypeListBox.Items = vAcctTypeItems.ToArray();
            m_aAcctTypeListBox.SelectedIndex = nSelectedIndex;
        }

        protected override void OnFormReadOut(Object aObject)
        {
            NewAcctWizard aWizard = (NewAcctWizard)aObject;

            FormSelectorItem aItem = m_aAcctTypeListBox.SelectedItem;
            // With no selection the wizard's account type is left unchanged.
            if (aItem != null)
            {
                string sAcctType = (string)aItem.Object;
                AcctTypes nAcctType = AcctType.AcctTypeFromString(sAcctType);
                aWizard.AcctType = nAcctType;
            }
        }

        public override FormWizardButton FormWizardRightButton
        {
            get
            {
                return FormWizardButton.Next;
            }
        }

        private void AcctTypeListBox_ItemSelected(object sender, FormSelectorIndexEventArgs e)
        {
            FormSubmit();
        }
    }
}
