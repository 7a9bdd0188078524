/*
 * Declares what a list of account objects asks of its controller, mostly by row position: the
 * row's object, clicks, the context menu and its choices, the total of the selected rows, and
 * their deletion.
 */
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using Galvira.Util;
using Galvira.FinModel;

namespace Galvira.Banking
{
    interface IViewAcctListController
    {
        ModelObject GetObjectAt(int nPosition);
        void PlusItemClick(Acct aAcct);
        void ListItemClick(int nPosition);
        void OpenContextMenu(IContextMenu aMenu, int nPosition);
        bool ContextItemSelected(IMenuItem aMenuItem, int nPosition);
        decimal ContextTotalValue(List<int> vnPositions);
        void DeleteItems(ModelCollection vModelCollection, List<int> vnPositions);
    }
}
