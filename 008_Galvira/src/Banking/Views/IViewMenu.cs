/*
 * Contract for adding menu items with title, id, icon resource and listener, then updating them.
 */
namespace Galvira.Banking.Views
{
    using Android.Views;

    public interface IViewMenu
    {
        IMenuItem AddMenuItem(string sTitle, int nItemId, int nIconResID, IMenuItemOnMenuItemClickListener aMenuItemClickListener);

        void UpdateMenuItem(IMenuItem aMenuItem, string sTitle, int nIconResID);
    }
}
