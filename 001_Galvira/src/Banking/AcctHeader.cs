using Android.App;
using Galvira.FinModel;

namespace Galvira.Banking
{
	/// <summary>
	/// The header of the account views: the account's icon, name and info line.
	/// </summary>
	internal static class AcctHeader
	{
		/// <summary>
		/// The drawable of the account's icon (its AcctIconName); the bank icon where the app has
		/// no drawable of that name.
		/// </summary>
		public static int GetIconResourceId(Acct aAcct)
		{
			int nResID = 0;
			if (aAcct != null && aAcct.AcctIconName != null)
				nResID = Application.Context.Resources.GetIdentifier(aAcct.AcctIconName, "drawable", Application.Context.PackageName);
			return (nResID != 0) ? nResID : Resource.Drawable.Bank_36x36;
		}
	}
}
