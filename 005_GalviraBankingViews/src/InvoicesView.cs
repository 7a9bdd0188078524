using System;
using System.Collections.Generic;
using Galvira.AppBase;
using Galvira.FinModel;

namespace Galvira.BankingViews
{
    /// <summary>
    /// Invoices model view for displaying a list of invoices.
    /// </summary>
    public class InvoicesView : ModelObjectView<Invoice>
    {
        // class InvoicesView

        private const string SETTING_INVOICESVIEW_SHOWALL = "InvoicesView_ShowAll";


        private Invoices m_vInvoices;
        private bool m_fShowAll;
        private string m_sTextFilter;


        /// <summary>
        /// Construct the invoice view.
        /// </summary>
        public InvoicesView(Model aModel) : base(aModel, ViewID.Invoices)
        {
            m_vInvoices = aModel.Invoices;
            m_vInvoices.Changed += new EventHandler(Invoices_Changed);

            // get show closed invoices setting from settings store
            m_fShowAll = Settings.GetBoolValue(SETTING_INVOICESVIEW_SHOWALL);

            Refresh();
        }


        /// <summary>
        /// Clean up.
        /// </summary>
        public override void Dispose()
        {
            if (m_vInvoices != null)
            {
                m_vInvoices.Changed -= new EventHandler(Invoices_Changed);
                m_vInvoices = null;
            }

            base.Dispose();
        }


        /// <summary>
        /// True if the invoice view has a compose/new button in the toolbar.
        /// </summary>
        public override bool HasNewButton
        {
            get { return true; }
        }


        /// <summary>
        /// True if the NewButton is currently enabled.
        /// </summary>
        public override bool EnableNewButton
        {
            get { return true; }
        }


        /// <summary>
        /// Text for the empty table display.
        /// </summary>
        public override string EmptyText
        {
            get
            {
                // no invoices exists at all
                if (m_vInvoices.IsEmpty)
                    return Txt.Get("InvoicesView_Empty");

                // some filter was applied
                if (!String.IsNullOrEmpty(m_sTextFilter))
                    return Txt.Get("InvoicesView_EmptyNoFilterResult");

                // display all is off and no open invoices exist
                return Txt.Get("InvoicesView_NoneOpen");
            }
        }


        /// <summary>
        /// Gets or sets whether paid invoices are listed.
        /// </summary>
        public bool ShowAll
        {
            get { return m_fShowAll; }

            set
            {
                if (value != m_fShowAll)
                {
                    m_fShowAll = value;
                    // The setting is written only when the value actually changes, together with
                    // the refresh.
                    Settings.SetBoolValue(SETTING_INVOICESVIEW_SHOWALL, value);
                    Refresh();
                }
            }
        }


        /// <summary>
        /// Gets or sets text to filter invoices for.
        /// </summary>
        public string TextFilter
        {
            get { return m_sTextFilter; }

            set
            {
                string sTrimmed = Model.Trim(value);

                if (sTrimmed != m_sTextFilter)
                {
                    m_sTextFilter = sTrimmed;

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
        protected override void OnProvideObjects(List<Invoice> vObjects)
        {
            // get lowercase filter text
            string sFilter = null;

            // Null invoice fields never match, and the comparison is case-insensitive because both
            // sides are lowercased.
            bool __MatchFilter(string sInvoiceText)
            {
                return sInvoiceText != null && sInvoiceText.ToLowerInvariant().Contains(sFilter);
            }


            // check whether an invoice number or customer name filter applies
            if (!String.IsNullOrEmpty(m_sTextFilter))
                sFilter = Model.Trim(m_sTextFilter.ToLowerInvariant());

            // fill list of invoices
            foreach (Invoice aInvoice in m_vInvoices)
            {
                // The state check runs before the text filter, so with ShowAll off a matching paid
                // invoice is still excluded.
                if (!m_fShowAll && aInvoice.InvoiceState != InvoiceState.Open)
                    continue;

                if (sFilter != null)
                {
                    // filter on various invoice properties
                    if (__MatchFilter(aInvoice.InvoiceNumber) ||
                        __MatchFilter(aInvoice.CustomerNumber) ||
                        __MatchFilter(aInvoice.Name))
                    {
                        vObjects.Add(aInvoice);
                    }
                }
                else
                {
                    vObjects.Add(aInvoice);
                }
            }
        }


        /// <summary>
        /// Fill the items view status (label, amount, currency).
        /// </summary>
        /// <param name="vObjects">Collection of items displayed in the view.</param>
        /// <param name="sStatusLabel">Label for the items view status.</param>
        /// <param name="nStatusValue">Value for the items view status.</param>
        /// <param name="sStatusCurrency">Currency Code for the items view status.</param>
        protected override void OnProvideStatus(ICollection<Invoice> vObjects,
                                                out string sStatusLabel, out decimal nStatusValue, out string sStatusCurrency)
        {
            sStatusLabel = null;
            nStatusValue = 0.0m;
            // The footer total is in the default currency. For example, 100 USD open converts at
            // the current rate before it is added.
            sStatusCurrency = ModelRegionInfo.DefaultCurrencyCode;

            foreach (Invoice aInvoice in vObjects)
            {
                decimal nBalance = Model.ExchangeRates.Convert(aInvoice.CurrencyCode, sStatusCurrency, aInvoice.AmountOpen);

                nStatusValue += nBalance;
            }

            // The label appears only for a positive total, so the base StatusValueDisplayString
            // hides the footer when the total is zero or negative.
            if (nStatusValue > 0)
                sStatusLabel = Txt.Get("InvoicesView_StatusLabel");
        }


        // Event handlers

        private void Invoices_Changed(object sender, EventArgs e)
        {
            Refresh();
        }
    }
}
