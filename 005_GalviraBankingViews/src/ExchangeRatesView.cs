using System;
using System.Collections.Generic;
using Galvira.FinModel;

namespace Galvira.BankingViews
{
    /// <summary>
    /// Exchange rates model view for displaying a list of exchange rates.
    /// </summary>
    public class ExchangeRatesView : ModelObjectView<ExchangeRate>
    {
        // class ExchangeRatesView

        private ExchangeRates m_vExchangeRates;


        /// <summary>
        /// Construct the exchange rates view.
        /// </summary>
        public ExchangeRatesView(Model aModel)
            : base(aModel, ViewID.ExchangeRates)
        {
            // The view keeps this reference so Dispose can unsubscribe from the same collection it
            // attached to, even after the model field is cleared.
            m_vExchangeRates = aModel.ExchangeRates;
            m_vExchangeRates.Changed += new EventHandler(ExchangeRates_Changed);

            // Refresh must run after the Changed handler is attached, so a change between the two
            // cannot be missed, and after the base constructor has created the object list and
            // comparer.
            Refresh();
        }


        /// <summary>
        /// Clean up.
        /// </summary>
        public override void Dispose()
        {
            // The null check makes Dispose safe to call twice; the second call skips the
            // unsubscribe and goes straight to the base.
            if (m_vExchangeRates != null)
            {
                // A new delegate over the same target and method compares equal, so this removes
                // the handler added in the constructor.
                m_vExchangeRates.Changed -= new EventHandler(ExchangeRates_Changed);
                m_vExchangeRates = null;
            }

            base.Dispose();
        }


        /// <summary>
        /// Text for the empty table display.
        /// </summary>
        public override string EmptyText
        {
            get { return Txt.Get("ExchangeRatesView_Empty"); }
        }


        /// <summary>
        /// Get the item status label displayed in the list footer row.
        /// </summary>
        public override string StatusLabel
        {
            // DateTime.MinValue marks rates that were never downloaded; then both label and value
            // are null and the footer stays empty.
            get
            {
                // display the current exchange rates list date if it is available
                if (m_vExchangeRates.LastDownloadDateTime != DateTime.MinValue)
                    return Txt.Get("ExchangeRatesView_StatusLabel");

                return null;
            }
        }


        /// <summary>
        /// Get the item status value displayed in the list footer row.
        /// </summary>
        public override string StatusValueDisplayString
        {
            get
            {
                // display the current exchange rates list date if it is available
                if (m_vExchangeRates.LastDownloadDateTime != DateTime.MinValue)
                    return m_vExchangeRates.LastDownloadDateTime.ToShortDateString();

                return null;
            }
        }


        /// <summary>
        /// True if the model view has a compose/new button in the toolbar.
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
        /// Create a new exchange rate.
        /// </summary>
        public ExchangeRate NewExchangeRate()
        {
            // A new rate always starts with EUR as its currency code.
            return new ExchangeRate(Model);
        }


        /// <summary>
        /// Get the command object implementing the view's "download exchange rates" command.
        /// </summary>
        /// <param name="aOnlineBanking">OnlineBanking object to download the exchange rates with.</param>
        /// <returns>ICommand instance for the command.</returns>
        /// <remarks>
        /// Disabling of the command is reported by the command's Enabled property.
        /// </remarks>
        public ICommand GetDownloadExchangeRatesCommand(OnlineBanking aOnlineBanking)
        {
            // Each call creates a separate command instance; a null aOnlineBanking gives a command
            // whose Enabled is false.
            return new DownloadExchangeRatesCommand(Model, aOnlineBanking);
        }


        /// <summary>
        /// Fill a collection of model objects to be displayed.
        /// </summary>
        /// <param name="vObjects">Cleared collection to add objects to.</param>
        /// <remarks>
        /// The guaranteed order of objects passed to this method is the current sort order.
        /// </remarks>
        protected override void OnProvideObjects(List<ExchangeRate> vObjects)
        {
            foreach (ExchangeRate aRate in m_vExchangeRates) vObjects.Add(aRate);
        }


        // Event handlers

        private void ExchangeRates_Changed(object sender, EventArgs e)
        {
            Refresh(e);
        }


        // class DownloadExchangeRatesCommand

        private class DownloadExchangeRatesCommand : ICommand, IMainMenuItem
        {
            // Member Variables

            private Model m_aModel;
            private OnlineBanking m_aOnlineBanking;


            // Construction

            public DownloadExchangeRatesCommand(Model aModel, OnlineBanking aOnlineBanking)
            {
                m_aModel = aModel;
                m_aOnlineBanking = aOnlineBanking;
            }


            // ICommand

            public string Name
            {
                get { return Txt.Get("ExchangeRatesView_DownloadExchangeRatesName"); }
            }

            public string Description
            {
                get { return Txt.Get("ExchangeRatesView_DownloadExchangeRatesDescription"); }
            }

            public string IconName
            {
                get { return null; }
            }

            public char KeyChar
            {
                get { return '\0'; }
            }

            public bool Enabled
            {
                // Enabled becomes false once Dispose clears the OnlineBanking reference.
                get { return m_aOnlineBanking != null; }
            }

            public event EventHandler EnabledChanged;

            public bool Execute()
            {
                // Success means the download returned a non-null result. Callers must check
                // Enabled first, because a null OnlineBanking throws here.
                return m_aOnlineBanking.DownloadExchangeRates(m_aModel) != null;
            }

            public void Dispose()
            {
                // Clearing the reference first makes listeners that read Enabled inside
                // EnabledChanged see false.
                m_aOnlineBanking = null;

                if (EnabledChanged != null)
                    EnabledChanged(this, EventArgs.Empty);
            }
        }
    }
}
