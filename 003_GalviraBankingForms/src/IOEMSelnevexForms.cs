using Galvira.FinModel;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Selnevex hook: menu title plus items built from the model, online banking and payments.
	/// </summary>
	public interface IOEMSelnevexForms
	{
		string GetMenuTitle(); 
		IMainMenuItem[] CreateMenuItems( Model aModel, OnlineBanking aOnlineBanking, Payments aPayments );
	}
}
