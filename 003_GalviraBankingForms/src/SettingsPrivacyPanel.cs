using System.Linq;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
	// Panel for configuring privacy settings
	public class SettingsPrivacyPanel : BankingPanelImpl
	{
		// Query whether privacy settings are available, i.e. a telemetry service is configured
		public static bool HasSettings
		{
			// The panel is meant to be offered only when a telemetry host name is configured; an
			// empty or null name means no privacy settings.
			get { return !string.IsNullOrEmpty(FinModelClient.FimTelemetryServiceConfig.HostName); }
		}

		// Constructor
		public SettingsPrivacyPanel(Model aModel) :
			base(aModel)
		{
			this.FormIconName = ICONNAME_PREFSPRIVACY;
			this.FormTitle = Txt.Get("SettingsPrivacyPanel_Title");
		}

		// Called by framework when panel is created
		protected override void OnFormCreate()
		{
			AddHeader(Txt.Get("SettingsPrivacyPanel_TelemetryHeading"));
			AddSmallText(Txt.Get("SettingsPrivacyPanel_TelemetryBodyText"));
			m_aTelemetryCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("SettingsPrivacyPanel_TelemetryCheckBox"));
		}

		// Called by framework when panel shall show the selected objects
		protected override void OnFormFillIn(object aObject)
		{
			// The setting is stored as "disabled", so the checkbox shows its inverse and read-out
			// inverts it back.
			m_aTelemetryCheckBoxComp.Checked = !LocalSettings.TelemetryDisabled;
		}

		// Called by framework when panel is submitted and shall read values from the panel components
		protected override void OnFormReadOut(object aObject)
		{
			LocalSettings.TelemetryDisabled = !m_aTelemetryCheckBoxComp.Checked;
		}


		// Telemetry enable/disable checkbox
		private FormCheckBoxComponent m_aTelemetryCheckBoxComp;
	}
}
