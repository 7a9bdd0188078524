using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Galvira.BankingViews;
using Galvira.BankingForms;
using Galvira.FinModel;
using Galvira.Sepa;
using Galvira.BotUtil;

namespace Galvira.BotBanking.ListAdapters
{
    /// <summary>
    /// Flags combine bitwise; each new value needs its own bit.
    /// </summary>
    [Flags]
    public enum ViewAcctAssetsListAdapterFlags
    {
        None           = 0x00,
        /// <summary>
        /// Adds a status row to the account assets list.
        /// </summary>
        WithStatusItem = 0x01,
        /// <summary>
        /// The items include the assets of portfolio accounts (the list shows the items it is given).
        /// </summary>
        IncludePortfolioAssets = 0x02,
    }
}
