/*
 * Declares the kinds of rows a menu list shows: items, headers, dividers and gaps, with _Count
 * last so that its value (4) is the number of kinds.
 */
using Android.Content;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Support.V4.App;
using Java.IO;
using Java.Lang;
using Galvira.Util;
using Galvira.Forms;
using Galvira.FinModel;
using Task = System.Threading.Tasks.Task;

namespace Galvira.BotUtil
{
    ////////////////////////////////////////////////////////////////////////
    // BotUtil.BotMenuListItemType

    public enum BotMenuListItemType
    {
        Item, Header, Divider, Gap, _Count
    };
}
