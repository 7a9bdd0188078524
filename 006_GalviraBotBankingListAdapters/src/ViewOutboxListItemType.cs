/*
 * Defines the outbox list's row kinds as byte values; _Count follows the last real kind and so
 * evaluates to 2, the number of kinds.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.Views;
using Android.Text;
using Android.Util;
using Galvira.FinModel;
using Galvira.BankingForms;
using Galvira.BotUtil;

namespace Galvira.BotBanking.ListAdapters
{   
    public enum ViewOutboxListItemType : byte 
    {
              Object        = 0,
              Separator     = 1,

              _Count,
    };
}
