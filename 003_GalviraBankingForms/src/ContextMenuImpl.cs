/*
 * Turns a model context menu into a BotMenu with tool icons, skipping disabled items and merging
 * separators. Each entry keeps its model item in TagObject, and the shared click handler reads it
 * back and runs it on the selection carried in the click's Context.
 */
using System;

using Galvira.BotUtil;
using Galvira.FinModel;

using Android.App;

namespace Galvira.BankingForms
{

	public static class ContextMenuImpl
	{
		public static BotMenu CreateContextMenu(Activity aParentActivity, ModelContextMenu aContextMenu)
		{
			ToolIconSource aToolIconSource = new ToolIconSource(aParentActivity);
			BotMenu aBotMenu = new BotMenu(aParentActivity);
			bool fHasSeparator = false;
			foreach (ModelContextMenuItem aMenuItem in aContextMenu.Items)
			{
				if (aMenuItem.MenuItemType == BaseContextMenuItem.ItemType.Separator)
				{
					// A divider is recorded only when entries already exist, and it is added just
					// before the next enabled item. Example: [Sep, A, Sep, Sep, B, Sep] gives A,
					// divider, B.
					fHasSeparator = (aBotMenu.ItemCount > 0);
					continue;
				}
				if (!(aMenuItem.Enabled))
				{
					continue;
				}
				if (fHasSeparator)
				{
					aBotMenu.AddDivider();
					fHasSeparator = false;
				}
				BotMenuItem aBotMenuItem = new BotMenuItem();
				aBotMenuItem.Text = aMenuItem.Name;
				aBotMenuItem.ImageDrawable = aToolIconSource.GetIcon(aMenuItem.IconName);
				aBotMenuItem.TagObject = aMenuItem;
				aBotMenuItem.Click += ContextMenuItem_Click;
				aBotMenu.AddItem(aBotMenuItem);
			}
			return aBotMenu;
		}		

		static private void ContextMenuItem_Click(Object aSender, BotMenuItemClickEventArgs e)
		{
			BotMenuItem aBotMenuItem = (BotMenuItem)aSender;
			ModelContextMenuItem aMenuItem = (ModelContextMenuItem)aBotMenuItem.TagObject;
			// The click context must be a ModelObjectList, or this cast throws.
			ModelObjectList vSelection = (ModelObjectList)e.Context;
			aMenuItem.Execute(vSelection);
		}

	}

}
