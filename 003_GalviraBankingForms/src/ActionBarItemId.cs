namespace Galvira.BankingForms
{
	/// <summary>
	/// The ids of the items the order fragments put in their action bar.
	/// </summary>
	public enum ActionBarItemId
	{
		OK = 1,
		Edit = 2,
	}
}
