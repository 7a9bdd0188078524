/*
 * Declares adding a menu item with its click listener, and updating an existing item's title and
 * icon.
 */
using Android.Views;

namespace Galvira.BotBanking.Views
{
    public interface IViewMenu
    {
        IMenuItem AddMenuItem(string sTitle, int nItemId, int nIconResID, IMenuItemOnMenuItemClickListener aMenuItemClickListener);
        void UpdateMenuItem(IMenuItem aMenuItem, string sTitle, int nIconResID);
    }
}
