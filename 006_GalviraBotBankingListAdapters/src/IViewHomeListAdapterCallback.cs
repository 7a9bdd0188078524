/*
 * Declares two members an implementer supplies: a method that receives an AcctChoice for its
 * context menu, and a read-only flag on whether the selected AcctChoice is highlighted.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.BankingViews;
using Galvira.BankingForms;
using Galvira.Sepa;

namespace Galvira.BotBanking.ListAdapters
{   
    public interface IViewHomeListAdapterCallback
    {
        void OpenAccountContextMenu(AcctChoice aAcctChoice);
        bool HighlightSelectedAcctChoice { get; }
    }
}
