using System.Linq;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
	// Panel for configuring outbox settings
	public class SettingsOutboxPanel : BankingPanelImpl
	{
		// Constructor
		public SettingsOutboxPanel(Model aModel) :
			base(aModel)
		{
			FormIconName = ICONNAME_PREFSOUTBOX;
			FormTitle = Txt.Get("SettingsOutboxPanel_Title");
		}

		// Called by framework when panel is created
		protected override void OnFormCreate()
		{
			AddHeader(Txt.Get("SettingsOutboxPanel_Heading"));
			AddSmallText(Txt.Get("SettingsOutboxPanel_BodyText"));

			m_aSendImmediatelyCheckBox = AddCheckBoxComponent(null, Txt.Get("SettingsOutboxPanel_SendImmediatelyCheckBox"));
		}

		// Called by framework when panel shall show the selected objects
		protected override void OnFormFillIn(object aObject)
		{
			// A single boolean setting, mirrored directly by the checkbox with no conversion.
			m_aSendImmediatelyCheckBox.Checked = Model.Settings.OutboxSendImmediately;
		}

		// Called by framework when panel is submitted and shall read values from the panel components
		protected override void OnFormReadOut(object aObject)
		{
			Model.Settings.OutboxSendImmediately = m_aSendImmediatelyCheckBox.Checked;
		}


		// SendImmediately: "Send payment orders immediately after placing them in the outbox"
		private FormCheckBoxComponent m_aSendImmediatelyCheckBox;
	}
}
