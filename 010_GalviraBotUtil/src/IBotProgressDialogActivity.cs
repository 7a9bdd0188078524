namespace Galvira.BotUtil
{
	/// <summary>
	/// An activity that wants to hear when the user cancels its BotProgressDialog.
	/// </summary>
	public interface IBotProgressDialogActivity
	{
		void OnProgressDialogCancel();
	}
}
