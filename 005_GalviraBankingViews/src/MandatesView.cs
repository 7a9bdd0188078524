using System;
using System.Collections.Generic;
using Galvira.AppBase;
using Galvira.FinModel;

namespace Galvira.BankingViews
{
    /// <summary>
    /// Mandates model view for displaying a list of mandates.
    /// </summary>
    public class MandatesView : ModelObjectView<Mandate>
    {
        // class MandatesView

        private const string SETTING_MANDATESVIEW_SHOWHIDDEN = "MandatesView_ShowHidden";
        private const string SETTING_MANDATESVIEW_SHOWOUTDATED = "MandatesView_ShowOutdated";
        private const string SETTING_MANDATESVIEW_SHOWSINGLE = "MandatesView_ShowSingle";


        private Mandates m_vMandates;
        private bool m_fShowHidden;
        private bool m_fShowOutdated;
        private bool m_fShowSingle;


        /// <summary>
        /// Construct the mandates view.
        /// </summary>
        public MandatesView(Model aModel) : base(aModel, ViewID.Mandates)
        {
            m_vMandates = aModel.Mandates;
            // Statement entries must be collected before TrimMandates; Dispose removes them again.
            m_vMandates.CollectStmtEntries();
            m_vMandates.TrimMandates(); // after collecting statement entries

            m_vMandates.Changed += new EventHandler(Mandates_Changed);

            m_fShowHidden = Settings.GetBoolValue(SETTING_MANDATESVIEW_SHOWHIDDEN);
            m_fShowOutdated = Settings.GetBoolValue(SETTING_MANDATESVIEW_SHOWOUTDATED);
            m_fShowSingle = Settings.GetBoolValue(SETTING_MANDATESVIEW_SHOWSINGLE);

            Refresh();
        }


        /// <summary>
        /// Clean up.
        /// </summary>
        public override void Dispose()
        {
            if (m_vMandates != null)
            {
                m_vMandates.Changed -= new EventHandler(Mandates_Changed);
                // This undoes CollectStmtEntries from the constructor, so the mandates hold no
                // statement entries after the view is gone.
                m_vMandates.RemoveStmtEntries();
                m_vMandates = null;
            }

            base.Dispose();
        }


        /// <summary>
        /// Text for the empty table display.
        /// </summary>
        public override string EmptyText
        {
            get { return Txt.Get("MandatesView_Empty"); }
        }


        /// <summary>
        /// Gets or sets whether hidden mandates are displayed in the view.
        /// </summary>
        public bool ShowHidden
        {
            get { return m_fShowHidden; }

            set
            {
                if (value != m_fShowHidden)
                {
                    m_fShowHidden = value;
                    Settings.SetBoolValue(SETTING_MANDATESVIEW_SHOWHIDDEN, m_fShowHidden);
                    Refresh();
                }
            }
        }


        /// <summary>
        /// Gets or sets whether outdated mandates are displayed in the view.
        /// </summary>
        public bool ShowOutdated
        {
            get { return m_fShowOutdated; }

            set
            {
                if (value != m_fShowOutdated)
                {
                    m_fShowOutdated = value;
                    Settings.SetBoolValue(SETTING_MANDATESVIEW_SHOWOUTDATED, m_fShowOutdated);
                    Refresh();
                }
            }
        }


        /// <summary>
        /// Gets or sets whether mandates with only one transaction are displayed in the view.
        /// </summary>
        public bool ShowSingle
        {
            get { return m_fShowSingle; }

            set
            {
                if (value != m_fShowSingle)
                {
                    m_fShowSingle = value;
                    Settings.SetBoolValue(SETTING_MANDATESVIEW_SHOWSINGLE, m_fShowSingle);
                    Refresh();
                }
            }
        }


        /// <summary>
        /// Fill a collection of model objects to be displayed.
        /// </summary>
        /// <param name="vObjects">Cleared collection to add objects to.</param>
        /// <remarks>
        /// The guaranteed order of objects passed to this method is the current sort order.
        /// </remarks>
        protected override void OnProvideObjects(List<Mandate> vObjects)
        {
            foreach (Mandate aMandate in m_vMandates)
            {
                // apply filter to exclude hidden, outdated and single mandates
                if (!m_fShowHidden && aMandate.Hidden)
                    continue;

                if (!m_fShowOutdated && aMandate.Outdated)
                    continue;

                // TotalCount 0 or 1 counts as single, so mandates with no transactions are hidden
                // along with one-off ones.
                if (!m_fShowSingle && aMandate.TotalCount <= 1)
                    continue;

                vObjects.Add(aMandate);
            }
        }


        /// <summary>
        /// Fill the items view status (label, amount, currency).
        /// </summary>
        /// <param name="vObjects">Collection of items displayed in the view.</param>
        /// <param name="sStatusLabel">Label for the items view status.</param>
        /// <param name="nStatusValue">Value for the items view status.</param>
        /// <param name="sStatusCurrency">Currency Code for the items view status.</param>
        protected override void OnProvideStatus(ICollection<Mandate> vObjects,
                                                out string sStatusLabel, out decimal nStatusValue, out string sStatusCurrency)
        {
            sStatusCurrency = ModelRegionInfo.DefaultCurrencyCode;
            nStatusValue = 0.0m;

            foreach (Mandate aMandate in vObjects)
            {
                // sum the monthly average
                nStatusValue += aMandate.MonthAverage;
            }

            // This is the sum of the listed mandates' monthly averages. For example, 30 + 12.50
            // gives 42.50 in the default currency, labelled only if positive.
            if (nStatusValue > 0)
            {
                sStatusLabel = Txt.Get("MandatesView_StatusLabel");
            }
            else
            {
                sStatusLabel = null;
            }
        }


        // Event handlers

        private void Mandates_Changed(object sender, EventArgs e)
        {
            Refresh();
        }
    }
}
