/*
 * Runs the spooler folder wizard, which starts at the spooler folder panel and finishes after any
 * panel.
 */
using Galvira.Forms;
using Galvira.Swift;
using Galvira.FinModel;
using Galvira.FinTS;

namespace Galvira.BankingForms
{
	public sealed class NewSpoolerFolderWizard : NewWizard
	{
		public NewSpoolerFolderWizard(Model aModel) : base(aModel, BankSearchMode.EBICS)
		{
		}

		public override string WizardTitle
		{
			get { return Txt.Get("NewSpoolerFolderWizard_Title"); }
		}

		public override int StartPanel
		{
			get { return (int)NewWizard.PanelNumber.SpoolerFolder; }
		}

		/// <summary>
		/// Every panel number maps to _Finish, so the wizard has a single step.
		/// </summary>
		public override int OnWizardNext(int nPanelNumber)
		{
			switch ((NewWizard.PanelNumber)nPanelNumber)
			{
				default:
					nPanelNumber = (int)NewWizard.PanelNumber._Finish;
					break;
			}

			return nPanelNumber;
		}
	}
}
