/*
 * Enumerates four payment-list row kinds as the integers 0 to 3, with Prefix0 taking the value
 * after Status.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;
using Galvira.FinModel;
using Android.Views;
using Galvira.BankingForms;

namespace Galvira.BotBanking.ListAdapters
{   
    public enum PaymtListItemType : int
    {
        Paymt       = 0,
        Separator   = 1,
        Status      = 2,

        Prefix0     = 3,
    }
}
