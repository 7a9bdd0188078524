using System;
using System.Collections.Generic;
using Galvira.FinModel;

namespace Galvira.BankingViews
{
    /// <summary>
    /// Home model view for displaying an account selection list.
    /// </summary>
    public class HomeView : ModelObjectView<AcctChoice>
    {
        // class HomeView

        private ModelSession m_aModelSession;
        private Accts m_vAccts;
        private AcctGroups m_vGroups;
        private ModelNotifications m_vNotifications;
        private bool m_fViewSettings;
        private string m_sFilterText;


        /// <summary>
        /// Construct the home view.
        /// </summary>
        public HomeView(Model aModel)
            : base(aModel, ViewID.Home)
        {
            // attach event handlers
            m_aModelSession = ModelSession.Singleton;
            // Account selection changes trigger a refresh. Dispose reaches the model through the
            // session to unsubscribe, so the session must still point at this same model.
            m_aModelSession.SelectedAcctsChanged += new EventHandler<ModelSessionSelectionChangeEventArgs>(ModelSession_SelectedAcctsChanged);

            m_vAccts = aModel.Accts;

            // if nogroups OEM option, display all accounts even if account groups exist
            if (!ModelOEM.NoGroups)
                m_vGroups = aModel.Groups;

            aModel.Changed += new EventHandler(Model_Changed);

            m_vNotifications = aModel.Notifications;
            m_vNotifications.Changed += new EventHandler(Notifications_Changed);

            // This flag records the static ViewSettings subscription, so Dispose removes it
            // exactly once.
            m_fViewSettings = true;
            ViewSettings.Changed += new ViewSettingsChangedEventHandler(ViewSettings_Changed);

            Refresh();
        }


        /// <summary>
        /// Clean up.
        /// </summary>
        public override void Dispose()
        {
            if (m_aModelSession != null)
            {
                m_aModelSession.SelectedAcctsChanged -= new EventHandler<ModelSessionSelectionChangeEventArgs>(ModelSession_SelectedAcctsChanged);
                // This unsubscribes through the session's Model rather than aModel; both must be
                // the same instance, or the handler stays attached.
                m_aModelSession.Model.Changed -= new EventHandler(Model_Changed);

                m_aModelSession = null;
            }

            if (m_vNotifications != null)
            {
                m_vNotifications.Changed -= new EventHandler(Notifications_Changed);
                m_vNotifications = null;
            }

            if (m_fViewSettings)
            {
                ViewSettings.Changed -= new ViewSettingsChangedEventHandler(ViewSettings_Changed);
                m_fViewSettings = false;
            }

            base.Dispose();
        }


        /// <summary>
        /// Text for the empty table display.
        /// </summary>
        public override string EmptyText
        {
            get
            {
                // account summary is currently empty
                return Txt.Get("HomeView_Empty");
            }
        }


        /// <summary>
        /// Snapshot array of current notifications.
        /// </summary>
        public ModelNotification[] Notifications
        {
            get
            {
                ModelNotifications vNotifications = Model.Notifications;
                // This is a copy, so callers can iterate it while notifications change. An empty
                // collection gives a zero-length array.
                ModelNotification[] vSnapshot = new ModelNotification[vNotifications.Count];
                vNotifications.CopyTo(vSnapshot, 0);

                return vSnapshot;
            }
        }


        /// <summary>
        /// Filter text for filtering by account name, account number, object name and other properties.
        /// </summary>
        public string FilterText
        {
            get { return m_sFilterText; }

            set
            {
                // The trimmed value is stored and compared, so input that differs only in
                // surrounding whitespace does not trigger a refresh.
                string sTrimmed = Model.Trim(value);

                if (sTrimmed != m_sFilterText)
                {
                    m_sFilterText = sTrimmed;

                    Refresh();
                }
            }
        }


        /// <summary>
        /// Format an account balance as string for displaying in an account summary.
        /// </summary>
        public string FormatBalance(decimal nBalance, string sCurrencyCode)
        {
            ModelAmount aBalor = new ModelAmount(nBalance, sCurrencyCode);

            string sBalance = ViewSettings.OldStyleAmounts ?
                                aBalor.AmountString :
                                aBalor.RoundedAmountString;

            if (ViewSettings.PrefixCurrency)
            {
                // A non-breaking space keeps the symbol and amount on one line, for example "€
                // 1,234" or "1,234 €".
                sBalance = aBalor.CurrencySymbolOrCode + "\u00A0" + sBalance;
            }
            else
            {
                sBalance = sBalance + "\u00A0" + aBalor.CurrencySymbolOrCode;
            }

            return sBalance;
        }


        /// <summary>
        /// Format an account summary item as string for displaying in an account summary.
        /// </summary>
        public string FormatSummaryValue(AcctSummaryItem aSummaryItem)
        {
            decimal nValue = aSummaryItem.Value;
            string sCurrency = aSummaryItem.CurrencyCode;

            // Decimal.MinValue marks an item with no value, shown as an empty string rather than a
            // number.
            if (nValue == Decimal.MinValue)
                return String.Empty;
            else if (aSummaryItem.Balance)
                return FormatBalance(nValue, sCurrency);
            else
                return ModelAmount.FormatCurrency(nValue, sCurrency);
        }


        /// <summary>
        /// Fill account summary items displayed on the home screen.
        /// </summary>
        /// <param name="vObjects">Cleared collection to add account choices to.</param>
        protected override void OnProvideObjects(List<AcctChoice> vObjects)
        {
            List<AcctChoice> aGroupedAccts = new List<AcctChoice>();

            // if nogroups OEM option, display all accounts even if account groups exist
            if (ModelOEM.NoGroups)
            {
                aGroupedAccts.AddRange(m_vAccts.GetAccts(
                    AcctTypes.All,                  // nAcctTypes
                    true,                           // fOnline
                    true));                         // fOffline
            }
            else
            {
                // The three false flags leave out hidden, closed and empty groups.
                m_vGroups.AddGroupedAcctChoices(aGroupedAccts,
                    false,      // fIncludeHidden
                    false,      // fIncludeClosed
                    false);     // fIncludeEmpty
            }

            // only add the "All accounts" summary item if there is at least one account
            if (aGroupedAccts.Count > 0)
                aGroupedAccts.Insert(0, m_aModelSession.AllAcctsChoice); // "All accounts" summary item

            // if a filter is active, filter for accounts and other matching objects
            if (m_sFilterText != null)
            {
                List<AcctChoice> aFilteredAccts = new List<AcctChoice>();

                foreach (AcctChoice aChoice in aGroupedAccts)
                {
                    // Only plain accounts are tested against the filter; group headers and the
                    // "All accounts" item always stay, even when no account matches.
                    if (aChoice.ChoiceType != AcctChoiceType.Acct ||
                       ((Acct)aChoice).ContainsText(m_sFilterText))
                    {
                        aFilteredAccts.Add(aChoice);
                    }
                }

                aGroupedAccts = aFilteredAccts;
            }

            // OnSortObjects is empty, so this grouped order is the order shown unless a sort
            // column comparer is active.
            vObjects.AddRange(aGroupedAccts);
        }


        /// <summary>
        /// None of the balance items are sortable.
        /// </summary>
        protected override void OnSortObjects(List<AcctChoice> vObjects)
        {
        }


        // Event handlers for refresh

        private void ModelSession_SelectedAcctsChanged(object sender, EventArgs e)
        {
            Refresh(e);
        }

        private void Model_Changed(object sender, EventArgs e)
        {
            Refresh(e);
        }

        private void Accts_ContentChanged(object sender, EventArgs e)
        {
            Refresh(e);
        }

        private void Groups_Changed(object sender, EventArgs e)
        {
            Refresh(e);
        }

        private void ExchangeRates_Changed(object sender, EventArgs e)
        {
            Refresh(e);
        }

        private void Notifications_Changed(object sender, EventArgs e)
        {
            Refresh(e);
        }

        private void ViewSettings_Changed(object sender, ViewSettingsChangedEventArgs e)
        {
            string sSetting = e.Setting;

            // Only amount-format and summary-length settings affect this view; other settings
            // changes are ignored to avoid needless refreshes.
            if (sSetting == "ViewSettings_AmountFlags" ||
                sSetting == "ViewSettings_AmountFormat" ||
                sSetting == "MaxSummaryEntries")
            {
                Refresh(e);
            }
        }
    }
}
