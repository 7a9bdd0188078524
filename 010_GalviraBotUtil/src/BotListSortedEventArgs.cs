/*
 * Carries the start and end positions of an item moved by drag and drop, so a handler can reorder
 * its model data to match.
 */
using System;

using Android.Animation;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Galvira.BotUtil
{
	/// <summary>
    /// Event arguments: Model data sorted by drag & drop.
	/// </summary>
    public class BotListSortedEventArgs : System.EventArgs
    {
        /// <summary>
        /// The second argument becomes ToPosition.
        /// </summary>
        public BotListSortedEventArgs(int nFromPosition, int nTopPosition)
        {
            FromPosition = nFromPosition;
            ToPosition = nTopPosition;
        }
        public int FromPosition { get; set; }
        public int ToPosition { get; set; }
    }
}
