/*
 * Builds a settings panel for the trace level and the maximum number of kept traces. The
 * selector's item index maps straight onto System.Diagnostics.TraceLevel, from Off to Verbose, so
 * the order of the labels matters. A seek bar from 0 to MAXTRACES_MAXIMUM picks the trace count,
 * and a label above it is rewritten on every change. On read-out both values go to LocalSettings,
 * and Model.Traces.DeleteTraces is called with the new maximum.
 */
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
    //========================================================================================
    /// <summary>
    /// Panel für Tracing-Einstellungen.
    /// </summary>
    public class SettingsTracingPanel : BankingPanelImpl
    {
        //----------------------------------------------------------------------------
        static SettingsTracingPanel()
        {
            // Order must match TraceLevel (Off=0, Error=1, Warning=2, Info=3, Verbose=4), because
            // selector indices are cast directly to and from the enum.
            g_vsTraceLevels = new string[] 
            {
                Txt.Get("SettingsTracingPanel_TraceLevelOff"),
                Txt.Get("SettingsTracingPanel_TraceLevelError"),
                Txt.Get("SettingsTracingPanel_TraceLevelWarning"),
                Txt.Get("SettingsTracingPanel_TraceLevelInfo"),
                Txt.Get("SettingsTracingPanel_TraceLevelVerbose")
            };
         }

        //----------------------------------------------------------------------------
        public SettingsTracingPanel(Model aModel)
            : base(aModel)
        {
            FormIconName = ICONNAME_PREFSTRACING;
            FormTitle = Txt.Get("SettingsTracingPanel_Title");
        }


        #region Overrides

        //----------------------------------------------------------------------------
        protected override void OnFormCreate()
        {
            AddHeader(Txt.Get("SettingsTracingPanel_Heading"));

            AddSmallText(Txt.Get("SettingsTracingPanel_BodyText"));

            m_aTraceLevelSelector = AddSelectorComponent(Txt.Get("SettingsTracingPanel_TraceLevel"));
            m_aTraceLevelSelector.Mandatory = true;
            // The labels were read once in the static constructor, so they keep the texts that
            // applied when the type was first used.
            m_aTraceLevelSelector.SetStrings(g_vsTraceLevels);

            m_aMaxTracesText = AddStaticComponent(Txt.Get("SettingsTracingPanel_MaxTracesSeekBarLabel"), null);

            m_aMaxTracesSeekBar = AddSeekBarComponent(string.Empty);
            // 0 is the lower end and maps to the "tracing off" text in _UpdateMaxTraces.
            m_aMaxTracesSeekBar.SetRange(0, MAXTRACES_MAXIMUM);
            m_aMaxTracesSeekBar.ValueChanged += (a, e) => { _UpdateMaxTraces(m_aMaxTracesSeekBar.Value); };
        }

        //----------------------------------------------------------------------------
        protected override void OnFormFillIn(object aObject)
        {
            System.Diagnostics.TraceLevel eTraceLevel = LocalSettings.TraceLevel;
            // Clamps stored values outside the enum range so the index stays within the five
            // labels; for example, a stored 7 becomes Verbose, index 4.
            if (eTraceLevel < System.Diagnostics.TraceLevel.Off)
            {
                eTraceLevel = System.Diagnostics.TraceLevel.Off;
            }
            if (eTraceLevel > System.Diagnostics.TraceLevel.Verbose)
            {
                eTraceLevel = System.Diagnostics.TraceLevel.Verbose;
            }
            m_aTraceLevelSelector.SelectedIndex = (int)eTraceLevel;

            m_aMaxTracesSeekBar.Value = LocalSettings.TracesMax;
            // The label is updated from the value read back from the seek bar after loading.
            _UpdateMaxTraces(m_aMaxTracesSeekBar.Value);
        }

        //----------------------------------------------------------------------------
        protected override void OnFormReadOut(object aObject)
        {
            // The selected index casts back to the enum under the same mapping used in
            // OnFormFillIn.
            LocalSettings.TraceLevel = (System.Diagnostics.TraceLevel)m_aTraceLevelSelector.SelectedIndex;
            LocalSettings.TracesMax = m_aMaxTracesSeekBar.Value;

            // Runs after TracesMax is saved, so the new limit is passed; for example, lowering
            // from 10 to 3 calls DeleteTraces(3).
            Model.Traces.DeleteTraces(LocalSettings.TracesMax);
        }
        #endregion


        #region Helper Functions

        //----------------------------------------------------------------------------
        private void _UpdateMaxTraces(int nMaxTraces)
        {
            string sText;

            // Negative values are treated as 0. 0 and 1 have their own texts, and larger counts
            // use a formatted text that includes the number.
            if (nMaxTraces < 0)
            {
                nMaxTraces = 0;
            }

            switch (nMaxTraces)
            {
                case 0:
                    sText = Txt.Get("SettingsTracingPanel_TracingOff");
                    break;

                case 1:
                    sText = Txt.Get("SettingsTracingPanel_TracingOne");
                    break;

                default:
                    // For example, 5 produces the "TracingMany" text formatted with 5.
                    sText = Txt.Format("SettingsTracingPanel_TracingMany", nMaxTraces);
                    break;
            }

            m_aMaxTracesText.Text = sText;
        }
        #endregion


        #region Private Variables

        FormSelectorComponent m_aTraceLevelSelector;
        FormStaticComponent m_aMaxTracesText;
        FormSeekBarComponent m_aMaxTracesSeekBar;

        static string[] g_vsTraceLevels;    // wird nur von OnFormCreate() genutzt!

        /// <summary>
        /// Upper end of the seek bar range.
        /// </summary>
        const int MAXTRACES_MAXIMUM = 10;
        #endregion
    }
}
