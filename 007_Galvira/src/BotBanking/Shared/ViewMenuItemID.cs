namespace Galvira.BotBanking.Shared
{
	/// <summary>
	/// The views' own toolbar menu items, with the ids ViewBase gives them.
	/// </summary>
	internal enum ViewMenuItemID
	{
		viewcontacts_addhbci = ViewBase.MENUID_ADDHBCI,
		viewcontacts_addebics = ViewBase.MENUID_ADDEBICS,
		viewcontacts_importebics = ViewBase.MENUID_IMPORTEBICS,
		viewinvoices_showall = ViewBase.MENUID_SHOWALLINVOICES,
		viewcategories_clear = ViewBase.MENIID_CLEAR,
		viewcategories_apply = ViewBase.MENIID_APPLY,
		viewcategories_reset = ViewBase.MENIID_RESET
	}
}
