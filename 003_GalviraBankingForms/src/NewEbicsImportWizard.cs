using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.EBICS;

namespace Galvira.BankingForms
{
    // Wizard for new EBICS import wizards.
    //
    public sealed  class NewEbicsImportWizard : NewWizard
    {
        // Constructor
        //
        // The constructor for NewEbicsImportWizard.
        //
        // Parameters:
        // 	aModel						The model associated with the wizard.
        //
        public NewEbicsImportWizard(Model aModel, EbicsSecurityMediumType nSecurityMediumType) : base (aModel, BankSearchMode.EBICS)
        {
            m_nSecurityMediumType = nSecurityMediumType;
        }

        // WizardTitle
        //
        // Returns the title of the wizard.
        //
        public override string WizardTitle
        {
            get
            {
                return Txt.Get("NewEbicsImportWizard_Title");
            }
        }

        // StartPanel
        //
        // Returns the number of the first panel.
        //
        public override int StartPanel
        {
            get
            {
                // Setting the medium type here ties it to the wizard before the first panel is
                // shown.
                EbicsSecMediaType = m_nSecurityMediumType;
                // An unlisted medium type starts at the finish panel.
                var nPanel = PanelNumber._Finish;
                switch (m_nSecurityMediumType)
                {
                    case EbicsSecurityMediumType.STAFile:
                        nPanel = PanelNumber.EbicsKeyFilePanel;
                        break;
                    case EbicsSecurityMediumType.SmartCard:
                        nPanel = PanelNumber.EbicsSmartCardPanel;
                        break;
                    case EbicsSecurityMediumType.Keys:
                        nPanel = PanelNumber.EbicsKeysPanel;
                        break;
                }
                return (int)nPanel;
            }
        }

        // OnWizardNext
        //
        // Returns the number of the next panel to be displayed (or -1 to indicate
        // we are done).
        //
        // Parameters:
        // 	nPanel					The number of the current panel.
        //
        public override int OnWizardNext(int nPanelNumber)
        {
            // Every key source panel leads to the host panel, then user, then finish; -1 ends the
            // wizard.
            switch ((PanelNumber)nPanelNumber)
            {
                case PanelNumber.EbicsKeysPanel:
                case PanelNumber.EbicsKeyFilePanel:
                case PanelNumber.EbicsSmartCardPanel:
                    nPanelNumber = (int)PanelNumber.EbicsHostPanel;
                    break;
                case PanelNumber.EbicsHostPanel:
                    nPanelNumber = (int)PanelNumber.EbicsUserPanel;
                    break;
                case PanelNumber.EbicsUserPanel:
                    nPanelNumber = (int)PanelNumber.EbicsFinishPanel;
                    break;
                case PanelNumber.EbicsFinishPanel:
                    nPanelNumber = -1;
                    break;
            }
            // Numbers not listed are returned unchanged.
            return nPanelNumber;
        }

        private EbicsSecurityMediumType m_nSecurityMediumType;
    }
}
