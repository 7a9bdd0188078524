/*
 * Drives the FinTS setup wizard: it picks the start panel and, after each panel, chooses the next
 * one from the panel number and the values that earlier panels stored in the shared wizard state.
 */
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.Swift;
using Galvira.FinModel;
using Galvira.FinTS;
using SecMediaType = Galvira.FinTS.FinSecurityMediaType;

namespace Galvira.BankingForms
{
	public sealed class NewFinWizard : NewWizard
	{
		private bool m_fOnboarding;

		public NewFinWizard(Model aModel, bool fOnboarding) : base(aModel, BankSearchMode.FinTS)
		{
			// Onboarding needs both the caller's request and a configured OEM single bank code.
			m_fOnboarding = fOnboarding && !string.IsNullOrEmpty(ModelOEM.OEMSingleBankCode);
		}

		public override string WizardTitle
		{
			get { return Txt.Get("NewFinWizard_Title"); }
		}

		public override int StartPanel
		{
			get { return m_fOnboarding ? (int)NewWizard.PanelNumber.FinOnboarding : (int)NewWizard.PanelNumber.NewBankPanel; }
		}

		public override int OnWizardNext(int nPanelNumber)
		{
			switch ((NewWizard.PanelNumber)nPanelNumber)
			{
				case NewWizard.PanelNumber.NewBankPanel:

					// A search text that is a valid German bank code becomes the bank code that
					// the start panel shows.
					if (Model.IsValidGermanBankCode(BankSearchText))
					{
						BankCode = BankSearchText;
					}

                    nPanelNumber = (int)NewWizard.PanelNumber.FinStart;
					break;

				case NewWizard.PanelNumber.FinStart:

					// The media type chosen on the start panel picks the branch. TAN creates the
					// FinTS contact right away and goes straight to the contact panel. The key
					// file and smart card routes pass through a setup panel first. Numbers not
					// matched are returned unchanged.
					switch (FinSecMediaType)
					{
						case SecMediaType.TanProcedure: 
							FinContact = CreateFinContact();
							PostAction = NewWizardPostAction.SyncNewContact;
							nPanelNumber = (int)NewWizard.PanelNumber.FinContactPanel; 
							break;

						case SecMediaType.KeyFile: 
							nPanelNumber = (int)NewWizard.PanelNumber.FinKeys; 
							break;

						case SecMediaType.KeyFileInt: 
							nPanelNumber = (int)NewWizard.PanelNumber.FinKeyFile; 
							break;

						case SecMediaType.SmartCard: 
							nPanelNumber = (int)NewWizard.PanelNumber.FinSmartCard; 
							break;
					}

					break;

				case NewWizard.PanelNumber.FinKeys:
				case NewWizard.PanelNumber.FinKeyFile:
				case NewWizard.PanelNumber.FinSmartCard: 
					nPanelNumber = (int)NewWizard.PanelNumber.FinContactPanel;
					break;

				case NewWizard.PanelNumber.FinContactPanel:
				case NewWizard.PanelNumber.FinOnboarding: 
					nPanelNumber = (int)NewWizard.PanelNumber._Finish; 
					break;
			}

			return nPanelNumber;
		}
	}
}
