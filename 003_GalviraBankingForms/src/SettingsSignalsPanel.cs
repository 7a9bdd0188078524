/*
 * Settings page with one checkbox for sound signals. The box shows the inverse of
 * LocalSettings.SoundDisabled, so a checked box stores false and an unchecked one stores true.
 */
using Android;
using Android.Content;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
	public class SettingsSignalsPanel: BankingPanelImpl
		{
		private FormCheckBoxComponent m_aSoundEnabledCheckBox;

		public SettingsSignalsPanel(global::Galvira.FinModel.Model aModel): base(aModel)
			{
			FormIconName = ICONNAME_PREFSSOUNDS;
			FormTitle = Txt.Get("SettingsSignalsPanel_Title");
			}

		protected override void OnFormCreate()
			{
			AddHeader(Txt.Get("SettingsSignalsPanel_SoundHeading"));
			AddSmallText(Txt.Get("SettingsSignalsPanel_SoundBodyText"));
			m_aSoundEnabledCheckBox = AddCheckBoxComponent(null, Txt.Get("SettingsSignalsPanel_SoundEnabledCheckbox"));
			}

		protected override void OnFormFillIn(object aObject)
			{
			m_aSoundEnabledCheckBox.Checked = !LocalSettings.SoundDisabled;
			}

		protected override void OnFormReadOut(object aObject)
			{
			// Inverted again on the way back, so the stored flag keeps its meaning of disabled.
			LocalSettings.SoundDisabled = !m_aSoundEnabledCheckBox.Checked;
			}
		}
	}
