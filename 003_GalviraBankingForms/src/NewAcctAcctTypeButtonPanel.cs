/*
 * Shows one button per account type, and a tap chooses that type and submits the page at once, so
 * no right wizard button is offered. Every button is created up front and keyed by the type's
 * string form. Fill-in only toggles each button's visibility from the wizard's allowed types.
 */
using System;
using System.Collections.Generic;

using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Scraper;

namespace Galvira.BankingForms
{
    sealed class NewAcctAcctTypeButtonPanel : BankingPanelImpl
    {
        Dictionary<string, FormButtonComponent>
        m_vFormButtonComponent = new Dictionary<string, FormButtonComponent>();

        public NewAcctAcctTypeButtonPanel(Model aModel)
            : base(aModel)
        {
        }

        protected override void OnFormCreate()
        {
            AddHeader(Txt.Get("NewAcctAcctTypeButtonPanel_Header"));
            AddSmallText(Txt.Get("NewAcctAcctTypeButtonPanel_Intro"));

            // Walks the single-bit values 1, 2, 4 up to 64, seven in all. OnFormFillIn must use
            // the same range because it indexes the dictionary by the same keys.
            for (int i = 1; i < 128; i <<= 1)
            {
                AcctTypes nAcctType = (AcctTypes)(Byte)i;
                string sAcctType = AcctType.AcctTypeToString(nAcctType);

                FormButtonComponent aButtonComp = AddButtonComponent(null, NewAcctWizard.GetAcctTypeName(nAcctType));
                aButtonComp.Tag = sAcctType;
                aButtonComp.Click += FormButton_Click;

                // Dictionary.Add throws on a repeated key, so each type must map to a distinct
                // string.
                m_vFormButtonComponent.Add(sAcctType, aButtonComp);
            }
        }
        
        protected override void OnFormFillIn(Object aObject)
        {
            NewAcctWizard aWizard = (NewAcctWizard)aObject;

            for (int i = 1; i < 128; i <<= 1)
            {
                AcctTypes nAcctType = (AcctTypes)(Byte)i;

                bool bEnable = aWizard.AllowedAcctTypes.HasFlag(nAcctType);
                string sAcctType = AcctType.AcctTypeToString(nAcctType);

                FormButtonComponent aButtonComp = m_vFormButtonComponent[sAcctType];
                // Types that are not allowed are hidden rather than disabled.
                aButtonComp.Visible = bEnable;
            }
        }

        protected override void OnFormReadOut(Object aObject)
        {
        }

        public override FormWizardButton FormWizardRightButton
        {
            get
            {
                return FormWizardButton.None;
            }
        }

        private void FormButton_Click(object sender, EventArgs e)
        {
            FormButtonComponent aButtonComp = (FormButtonComponent)sender;
            NewAcctWizard aWizard = (NewAcctWizard)FormObject;

            // The tag holds the string form set in OnFormCreate and is converted back here.
            // OnFormReadOut stays empty because the choice is written before FormSubmit.
            string sAcctType = (string)aButtonComp.Tag;
            AcctTypes nAcctType = AcctType.AcctTypeFromString(sAcctType);

            aWizard.AcctType = nAcctType;
            FormSubmit();
        }
    }
}
