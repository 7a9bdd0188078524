using Galvira.FinModel;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Extra forms and commands a Tellalix build supplies to the shared banking forms.
	/// </summary>
	public interface IOEMValnoRiaForms
	{
		void ShowDepotanalyseForm( Payments aPayments );
		Command CreateDepotanalyseCommand( Model aModel, Payments aPayments );
		BankingPanelImpl CreateGiniSettingsPanel( Model aModel );
		void ShowDatennutzungForm( Payments aPayments );
		void ShowNachrichtForm( Payments aPayments );
	}
}
