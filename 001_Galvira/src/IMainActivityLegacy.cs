using Galvira.BankingForms;
using Galvira.FinModel;

namespace Galvira
{
	/// <summary>
	/// What the views of the main screen use of the main activity that shows them.
	/// </summary>
	public interface IMainActivityLegacy
	{
		Payments Payments { get; }
		OnlineBanking Banking { get; }
		bool SplitView { get; }

		void NavigateTo(ViewID nViewID);
		void UpdateNavigationMenu();
		void ShowNewAcct();
		void ShowEditAccts();
		void ShowNewFinWizard();
		void ShowNewEbicsWizard();
		void ShowImportEbics();
		void ShowTrace(OnlineTrace aTrace);
		void ExecuteNotificationAction(ModelNotification aNotification);
		void OpenDocument(bool fAllowMultiple, params string[] vsMimeTypes);
	}
}
