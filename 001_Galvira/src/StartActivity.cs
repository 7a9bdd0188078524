using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.Runtime;
using Android.Views;
using Android.Graphics;
using Android.Support.V4.App;
using Galvira.Util;
using Galvira.SubFS;
using Galvira.FinModel;
using Galvira.Banking;

namespace Galvira
{
    // Startup state
    enum StartActivityState
    {
        /// <summary>
        /// States of the startup screen.
        /// </summary>
        Splash, List, Error, WaitForUpload
    };

    // State of the local wallet and the one in the internet
    enum WalletSyncState {
        /// <summary>
        /// The first value is for no cloud wallet; Unknown is for a state not yet found out.
        /// </summary>
        NoCloud,
        LocalOnly,
        InSync,
        RemoteOutdated,
        LocalOutdated,
        RemoteOnly,
        Unknown
    }
}
