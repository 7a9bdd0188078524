/*
 * Runs wallet replenishment in the background and keeps its settings. The interval and the
 * business-hours switch live in application settings. Each wallet's activation token, last-attempt
 * time and timeline live in that wallet's LocalSettings. Activate issues a token from the wallet
 * file and stores it as hex, and IsActive checks that copy against the wallet file, deleting it
 * when they differ. ActiveWallets gathers the valid wallets with the least recently tried first,
 * and Replenish then records the attempt, opens each wallet with its token, runs an unattended
 * send/receive script, waits for it, returns the unread count and closes the wallet.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Galvira.FinModel;
using Galvira.Crypto;
using Galvira.Cloud;
using Galvira.SubFileSystem;
using Galvira.AppBase;

namespace Galvira.BankingReplenish
{
    /// <summary>
    /// Helper class to manage background replenishment of wallets.
    /// </summary>
    public static class ReplenishTasks
    {
        /// <summary>
        /// Interval constants in seconds. Half an hour is both the default and the smallest
        /// interval, and the hour multiples act as thresholds in GetInterval.
        /// </summary>
        private const int      SECONDS_HALFHOUR = 1800;
        private const int      SECONDS_HOUR = 3600;
        private const int      SECONDS_TWOHOURS = 2*SECONDS_HOUR;
        private const int      SECONDS_THREEHOURS = 3*SECONDS_HOUR;
        private const int      SECONDS_FOURHOURS = 4*SECONDS_HOUR;

        /// <summary>
        /// Keys in the application-wide settings, as opposed to the per-wallet LocalSettings keys
        /// below.
        /// </summary>
        private const string   SETTING_REPLENISHINTERVALSECONDS             = "ReplenishIntervalSeconds";
        private const string   SETTING_REPLENISHBUSINESSHOURSONLY           = "ReplenishBusinessHoursOnly";
        /// <summary>
        /// Usage id passed to IssueToken and RetrieveToken; Replenish passes the same text as a
        /// literal to OpenWithToken.
        /// </summary>
        private const string   TOKENUSAGEID                                = "REPLENISH";

        /// <summary>
        /// Per-wallet LocalSettings keys: the hex-encoded token, the time of the last attempt, and
        /// the pipe-separated timeline.
        /// </summary>
        private const string   REPLENISHTOKEN               = "ReplenishToken";
        private const string   REPLENISHLASTATTEMPT         = "ReplenishLastAttempt";
        private const string   REPLENISHTIMELINE            = "ReplenishTimeline";
        /// <summary>
        /// Maximum number of timestamps kept in the timeline; _UpdateTimeline drops any older ones.
        /// </summary>
        private const int      MAXTIMELINE                  = 24;


        /// <summary>
        /// Runs once, before any member of the class is first used, so the key is removed at that
        /// point.
        /// </summary>
        static ReplenishTasks()
        {
            // remove obsolete setting from earlier builds
            App.Singleton.Settings.DeleteValue(@"ReplenishTasks_AllTasks");
        }


        //
        // service properties
        //
        public static int IntervalSeconds
        {
            // Falls back to 1800 when the setting is absent; a stored value is returned as is,
            // without being snapped again.
            get
            {
                return App.Singleton.Settings.GetIntValue(SETTING_REPLENISHINTERVALSECONDS, SECONDS_HALFHOUR);
            }
            set
            {
                // Snaps any value down to one of the five intervals before storing it, e.g. 5000
                // becomes TwoHours and is saved as 7200. Anything below 3600, including zero or
                // negative values, is saved as 1800.
                ReplenishInterval   nInterval = GetInterval(value);
                int                 nSeconds = GetSeconds(nInterval);

                App.Singleton.Settings.SetIntValue(SETTING_REPLENISHINTERVALSECONDS, nSeconds);
            }
        }

        /// <summary>
        /// Rounds down to the largest interval not above the input by testing thresholds from
        /// largest to smallest; e.g. 10799 is below 10800, so it yields TwoHours.
        /// </summary>
        public static ReplenishInterval GetInterval(int nIntervalSeconds)
        {
            if (nIntervalSeconds >= SECONDS_FOURHOURS)
                return ReplenishInterval.FourHours;
            else
                if (nIntervalSeconds >= SECONDS_THREEHOURS)
                return ReplenishInterval.ThreeHours;
            else
                    if (nIntervalSeconds >= SECONDS_TWOHOURS)
                return ReplenishInterval.TwoHours;
            else
                        if (nIntervalSeconds >= SECONDS_HOUR)
                return ReplenishInterval.Hour;
            else
                return ReplenishInterval.HalfHour;
        }

        /// <summary>
        /// Inverse of GetInterval. Any value outside the named cases, such as an out-of-range cast,
        /// gets the half-hour default.
        /// </summary>
        public static int GetSeconds(ReplenishInterval nInterval)
        {
            switch (nInterval)
            {
                case ReplenishInterval.FourHours:
                    return SECONDS_FOURHOURS;
                case ReplenishInterval.ThreeHours:
                    return SECONDS_THREEHOURS;
                case ReplenishInterval.TwoHours:
                    return SECONDS_TWOHOURS;
                case ReplenishInterval.Hour:                
                    return SECONDS_HOUR;
                default:
                    return SECONDS_HALFHOUR;
            }
        }

        public static bool BusinessHoursOnly
        {
            get
            {
                return App.Singleton.Settings.GetBoolValue(SETTING_REPLENISHBUSINESSHOURSONLY);
            }
            set
            {
                App.Singleton.Settings.SetBoolValue(SETTING_REPLENISHBUSINESSHOURSONLY, value);
            }
        }

        public static bool IsBusinessHour
        {
            get
            {
                // Uses local time. Hours 8 through 17 count, so 17:59 is inside and 18:00 is
                // outside, and the day must also pass IsBankBusinessDay.
                DateTime    tNow = DateTime.Now;

                // inside bank open days?
                return PaymtLimits.IsBankBusinessDay(tNow)
                    && tNow.Hour >= 8 && tNow.Hour < 18;
            }
        }

        public static int Count
        {
            get
            {
                // Rebuilds and validates the whole list on each call, so every read is a full scan
                // and may delete mismatched tokens.
                return ActiveWallets.Length;
            }
        }

        public static WalletInfo[] ActiveWallets
        {
            get
            {
                // Returns an empty array, not null, when no WalletManager exists.
                List<WalletInfo> aWalletInfoList = new List<WalletInfo>();

                // get WalletManager content
                WalletManager     aWalletManager = WalletManager.Singleton;
                if (aWalletManager == null) 
                {
                    App.Singleton.Logging.Message(@"Replenish: No WalletManager available!");
                }
                else
                {
                    // collect all Wallets
                    foreach (WalletInfo aWalletInfo in aWalletManager)
                    {
                        // IsActive can delete a stale token as a side effect, so building this
                        // list may change wallet settings.
                        if (IsActive(aWalletInfo))
                            aWalletInfoList.Add(aWalletInfo);
                    }

                    // sort by last attempt => open least recent wallet first 
                    aWalletInfoList.Sort(delegate(WalletInfo a, WalletInfo b)
                                {
                                    // Ascending order puts the wallet that has waited longest
                                    // first. Activate deletes this value, so a freshly activated
                                    // wallet sorts by whatever GetDateTimeValue returns for a
                                    // missing key.
                                    DateTime    tA = a.LocalSettings.GetDateTimeValue(REPLENISHLASTATTEMPT);
                                    DateTime    tB = b.LocalSettings.GetDateTimeValue(REPLENISHLASTATTEMPT);

                                    return tA.CompareTo(tB);
                                }
                            );
                }

                return aWalletInfoList.ToArray();
            }
        }


        //
        // public methods
        //
        public static void ActivateOrDeactivate(Model aModel, bool fEnforce)
        {
            // do we need Replenish?
            Acct[]                  aRepAccts = aModel.GetReplenishAccts();

            // do we have securities to update online?
            Acct[]                  aPfAccts = aModel.Accts.GetAccts(AcctTypes.Portfolio, true, false);
            // Portfolio accounts only count toward activation when a stock info service is
            // available.
            IStockInfoService       iSIS = aModel.GetStockInfoService();

            bool                    fActivate = (aRepAccts.Length > 0 || (aPfAccts.Length > 0 && iSIS != null));
            // Without fEnforce, this call can only deactivate. For example, with fEnforce false
            // and fActivate true nothing happens, so an existing token is not reissued on each
            // call.
            if (fEnforce || !fActivate)
                Activate(aModel, fActivate);
        }

        // set up replenish for wallet
        public static void Activate(Model aModel, bool fActivate)
        {
            // find WalletInfo for Model
            WalletInfo      aWalletInfo = _FindWalletInfo(aModel);

            // A model whose wallet file is not known to the WalletManager is only logged.
            if (aWalletInfo == null)
            {
                App.Singleton.Logging.Message(@"Activate: No WalletInfo found!");
                return;
            }

            Activate(aWalletInfo, fActivate);
        }

        // set up replenish for wallet
        public static void Activate(WalletInfo aWalletInfo, bool fActivate)
        {
            if (fActivate)
            {
                // Activation always issues a fresh token, which replaces any earlier local copy;
                // IsActive later compares this copy with RetrieveToken.
                byte[]      aToken = aWalletInfo.WalletFile.IssueToken(TOKENUSAGEID);
                aWalletInfo.LocalSettings.SetValue(REPLENISHTOKEN, CryUtil.HexFromByteArray(aToken));
            }
            else
            {
                aWalletInfo.LocalSettings.DeleteValue(REPLENISHTOKEN);
            }
            // Clearing the last attempt in both branches resets the wallet's place in the
            // ActiveWallets order. Flush persists the change immediately.
            aWalletInfo.LocalSettings.DeleteValue(REPLENISHLASTATTEMPT);
            aWalletInfo.LocalSettings.Flush();
        }

        // disable replenish for all wallets
        public static void DeactivateAll()
        {
            // Iterates a snapshot array, so deleting tokens inside the loop does not disturb the
            // enumeration.
            foreach (WalletInfo aWalletInfo in ActiveWallets)
                Activate(aWalletInfo, false);
        }

        // check replenish token for wallet
        public static bool IsActive(Model aModel)
        {
            // find WalletInfo for Model
            WalletInfo      aWalletInfo = _FindWalletInfo(aModel);

            if (aWalletInfo == null)
            {
                App.Singleton.Logging.Message(@"IsActive: No WalletInfo found!");
                return false;
            }

            return IsActive(aWalletInfo);
        }


        // check replenish token for wallet
        public static bool IsActive(WalletInfo aWalletInfo)
        {
            string      sToken = aWalletInfo.LocalSettings.GetValue(REPLENISHTOKEN);

            // missing or empty token => not active
            if (string.IsNullOrEmpty(sToken))
                return false;

            // sanity check replenish token with wallet one
            byte[]      aFileToken = CryUtil.HexToByteArray(sToken);
            // When the wallet file is null, the check is skipped and any non-empty stored token
            // counts as active.
            SubFile     aWalletFile = aWalletInfo.WalletFile;
            if (aWalletFile != null)
            {
                byte[]          aWalletToken = aWalletFile.RetrieveToken(TOKENUSAGEID);
                // The wallet no longer holds a token for this usage, so the local copy is dropped
                // and persisted. Later checks then stop at the empty-token test.
                if (aWalletToken == null)
                {
                    aWalletInfo.LocalSettings.DeleteValue(REPLENISHTOKEN);
                    aWalletInfo.LocalSettings.Flush();
                    return false;
                }

                // compare token to expected content => discard if not equal
                if (!CryUtil.CompareBytes(aFileToken, aWalletToken))
                {
                    // A mismatched copy is removed the same way, so the wallet stays inactive
                    // until Activate issues a new token.
                    aWalletInfo.LocalSettings.DeleteValue(REPLENISHTOKEN);
                    aWalletInfo.LocalSettings.Flush();
                    return false;
                }
            }

            // active if we get here
            return true;
        }

        // replenish all active wallets
        public static int ReplenishActiveWallets(OnlineReplenishNewDisclosure fnNewDisclosure)
        {
            // enough time?
            if (BusinessHoursOnly && !IsBusinessHour)
                return -1;

            // process all active wallets
            WalletInfo[]    aWalletInfoArray = ActiveWallets;
            // Only positive results are summed, so the -1 from a skipped or failed wallet does not
            // lower the total.
            int             nReplenishUnread = 0;
            foreach (WalletInfo aWalletInfo in aWalletInfoArray)
            {
                // Replenish checks business hours again for each wallet, so a run that crosses
                // 18:00 returns -1 for the remaining wallets.
                int                 nAmount = Replenish(aWalletInfo, fnNewDisclosure);
                if (nAmount > 0)
                    nReplenishUnread += nAmount;
            }

            // return number of new transactions
            return nReplenishUnread;
        }

        // replenish wallet
        public static int Replenish(WalletInfo aWalletInfo, OnlineReplenishNewDisclosure fnNewDisclosure)
        {
            // enough time?
            if (BusinessHoursOnly && !IsBusinessHour)
                return -1;

            // wallet available?
            if (aWalletInfo == null || !aWalletInfo.IsWallet || !aWalletInfo.IsAvailable || aWalletInfo.InUse)
                return -1;

            // get current time
            DateTime        tNow = DateTime.Now;

            // update timeline first
            _UpdateTimeline(aWalletInfo, tNow);

            // save the time we tried for next time decisions
            aWalletInfo.LocalSettings.SetDateTimeValue(REPLENISHLASTATTEMPT, tNow);
            // Timeline and last attempt are saved before the wallet is opened, so a failed attempt
            // still counts and moves the wallet to the back of the order.
            aWalletInfo.LocalSettings.Flush();

            // replenish content, report unread count
            int             nReplenishUnread = -1;
            // Stays -1 if opening throws, the script throws, or no script is returned.
            Model           aModel = null;
            try
            {
                // fetch token from settings
                byte[]          aToken = CryUtil.HexToByteArray(aWalletInfo.LocalSettings.GetValue(REPLENISHTOKEN));

                // open with token
                var             eError = aWalletInfo.OpenWithToken(@"REPLENISH", aToken);
                // A failed open is turned into an exception so that the shared catch logs it and
                // the finally still closes the wallet.
                if (eError != SubFileResult.Success)
                    throw new ApplicationException(@"Failed to open file.");

                // preload wallet
                aModel = new Model(aWalletInfo.WalletFile, null, false);
                aModel.Unattended = true;
                // A null script means nothing ran, and the result stays -1.
                OnlineScript    aOnlineScript = new OnlineBankingUnattended(aModel).SendReceiveReplenish(fnNewDisclosure);
                if (aOnlineScript != null)
                {
                    // wait until all is done
                    aOnlineScript.AwaitScript();

                    // report unread number
                    nReplenishUnread = aModel.UnreadCount;
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown; callers only see -1.
                App.Singleton.Logging.Exception(e, @"ReplenishTasks.Replenish()");
            }
            finally
            {
                // allow others to open
                if (aWalletInfo != null)
                {
                    // Close runs even after a failed open. Setting the parameter to null only
                    // affects this local copy.
                    aWalletInfo.Close(false);
                    aWalletInfo = null;
                }
            }

            // return result
            return nReplenishUnread;
        }


        // retrieve last Timestamps
        public static DateTime[] GetTimeline(Model aModel)
        {
            // Returns null when the model's wallet is not found; otherwise returns the timestamps
            // newest first.
            WalletInfo      aWalletInfo = _FindWalletInfo(aModel);
            return (aWalletInfo != null) ?
                                _GetTimeline(aWalletInfo).ToArray()
                            : null;
        }


        //
        // private methods
        //
        private static List<DateTime> _GetTimeline(WalletInfo aWalletInfo)
        {
            List<DateTime>      aTimeline = new List<DateTime>();
            string              sTimeline = aWalletInfo.LocalSettings.GetValue(REPLENISHTIMELINE);

            if (!string.IsNullOrEmpty(sTimeline))
            {
                // Each entry must match the "u" format, or ParseExact throws, and nothing in this
                // method catches it.
                string[]        aLines = sTimeline.Split('|');

                foreach (string sTime in aLines)
                {
                    DateTime    tTimestamp = DateTime.ParseExact(sTime, "u", null);
                    aTimeline.Add(tTimestamp);
                }
            }       
            // Sorting and then reversing gives newest first, and _UpdateTimeline relies on that
            // when it trims the tail.
            aTimeline.Sort();
            aTimeline.Reverse();
            return aTimeline;
        }

        private static void _UpdateTimeline(WalletInfo aWalletInfo, DateTime tTimestamp)
        {
            List<DateTime>      aTimeline = _GetTimeline(aWalletInfo);

            // The new time goes in front and only the first 24 are kept; e.g. 24 stored plus 1 new
            // gives 25, and RemoveRange(24, 1) drops the oldest.
            aTimeline.Insert(0, tTimestamp);
            int                 nCount = aTimeline.Count;
            if (nCount > MAXTIMELINE)
                aTimeline.RemoveRange(MAXTIMELINE, nCount - MAXTIMELINE);

            // update timeline
            StringBuilder       bLines = new StringBuilder();

            foreach (DateTime td in aTimeline)
            {
                if (bLines.Length > 0)
                    bLines.Append('|');
                // The "u" format drops fractional seconds and appends 'Z' without converting local
                // time, and it contains no '|', so the string splits back cleanly.
                string              sTime = td.ToString("u");
                bLines.Append(sTime);
            }

            // Not flushed here; Replenish flushes after it also sets the last-attempt time.
            aWalletInfo.LocalSettings.SetValue(REPLENISHTIMELINE, bLines.ToString());
        }


        /// <summary>
        /// Matches by reference identity. The casts to object force a reference comparison even if
        /// SubFile overloads ==.
        /// </summary>
        private static WalletInfo _FindWalletInfo(Model aModel)
        {
            // find WalletInfo for Model
            SubFile         aSubFile = aModel.WalletFile;

            // When there is no WalletManager, the method logs and returns null, and every caller
            // treats that as "not found".
            WalletManager   aWalletManager = WalletManager.Singleton;
            if (aWalletManager == null)
            {
                App.Singleton.Logging.Message(@"Replenish: No WalletManager available!");
                return null;
            }

            // search for corresponding WalletInfo object
            foreach (WalletInfo aWalletInfo in aWalletManager)
                if ((object)aSubFile == (object)aWalletInfo.WalletFile)
                    return aWalletInfo;

            // failed if we get here
            return null;
        }

    }

    /// <summary>
    /// The replenish periods offered in the settings, in the order of their descriptions.
    /// </summary>
    public enum ReplenishInterval
    {
        /// <summary>
        /// Values run from 0 to 4, shortest to longest. GetSeconds maps each name to its seconds,
        /// and GetInterval maps seconds back down to a name.
        /// </summary>
        HalfHour,
        Hour,
        TwoHours,
        ThreeHours,
        FourHours
    }
}
