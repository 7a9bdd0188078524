namespace Galvira.BankingForms
{
	/// <summary>
	/// The sounds a docket plays while an online script runs (see OnlineBankingImpl.PlaySound).
	/// </summary>
	public enum OnlineDocketSound
	{
		None = 0,
		Ding,
		Finish,
		Error,
	}
}
