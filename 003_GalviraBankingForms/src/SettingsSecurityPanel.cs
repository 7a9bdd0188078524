/*
 * Settings page for two security options: whether screenshots are allowed, and how long a screen
 * may sit idle before it locks. OnFormCreate builds a checkbox, a text line and a slider.
 * OnFormFillIn loads the stored values into them, and OnFormReadOut writes them back and passes
 * them to BotSecureActivity. The slider counts steps of TIMEOUT_MINSECONDS seconds, while the
 * stored timeout is in milliseconds and Int32.MaxValue means no lock. _UpdateTimeoutTextComponent
 * keeps the text line in step with the slider.
 */
using System;
using Android;
using Android.Content;
using Galvira.AppBase;
using Galvira.BotUtil;
using Galvira.Forms;

namespace Galvira.BankingForms
{
	public class SettingsSecurityPanel: BankingPanelImpl
		{
		private const int TIMEOUT_MINSECONDS = 10;
		private const int TIMEOUT_MAXSECONDS = 300;

		private FormCheckBoxComponent m_aScreenShotCheckBoxComp;
		private FormSeekBarComponent m_aTimeoutComponent;
        private FormStaticComponent m_aTimeoutStaticComponent;

		public SettingsSecurityPanel(global::Galvira.FinModel.Model aModel): base(aModel)
			{
			FormIconName = ICONNAME_PREFSSECURITY;
			FormTitle = Txt.Get("SettingsSecurityPanel_Title");
			}

		protected override void OnFormCreate()
			{
			AddHeader(Txt.Get("SettingsSecurityPanel_ScreenShotHeading"));
			AddSmallText(Txt.Get("SettingsSecurityPanel_ScreenShotBodyText"));
			m_aScreenShotCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("SettingsSecurityPanel_ScreenShotCheckBox"));

			AddHeader(Txt.Get("SettingsSecurityPanel_TimeoutHeading"));
			AddSmallText(Txt.Get("SettingsSecurityPanel_TimeoutBodyText"));
            m_aTimeoutStaticComponent = AddStaticComponent(null, string.Empty);
			m_aTimeoutComponent = AddSeekBarComponent(null);
			// Steps 1 to 30 mean 10 to 300 seconds. The top step, 31, is treated as "off" both
			// when reading out and when building the text.
			m_aTimeoutComponent.SetRange(1, 31);
			m_aTimeoutComponent.ValueChanged += TimeoutComponent_ValueChanged;
			m_aTimeoutComponent.Name = Txt.Get("SettingsSecurityPanel_TimeoutSliderName");
			}

		protected override void OnFormFillIn(object aObject)
			{
			m_aScreenShotCheckBoxComp.Checked = AppSettingsAndroid.ScreenShotEnabled;

			int nTimeout = App.Singleton.Settings.Timeout;
			// Converts milliseconds to slider steps, e.g. 60000 / 10 / 1000 = 6. The clamps below
			// pull out-of-range values into range, so a stored Int32.MaxValue lands on the maximum
			// step and shows as off.
			int nTimeoutMinutes = nTimeout / TIMEOUT_MINSECONDS / 1000;
			if (nTimeoutMinutes < m_aTimeoutComponent.MinValue) nTimeoutMinutes = m_aTimeoutComponent.MinValue;
			if (nTimeoutMinutes > m_aTimeoutComponent.MaxValue) nTimeoutMinutes = m_aTimeoutComponent.MaxValue;
			m_aTimeoutComponent.Value = nTimeoutMinutes;
			// Called directly because the ValueChanged handler ignores changes made while the form
			// is filling in.
			_UpdateTimeoutTextComponent();
			}

		protected override void OnFormReadOut(object aObject)
			{
			AppSettingsAndroid.ScreenShotEnabled = m_aScreenShotCheckBoxComp.Checked;

			int nTimeoutMinutes = m_aTimeoutComponent.Value;
			int nTimeout;
			if (nTimeoutMinutes == m_aTimeoutComponent.MaxValue)
				{
				nTimeout = Int32.MaxValue;
				}
			else
				{
				// E.g. step 6 gives 6 * 10 * 1000 = 60000 ms.
				nTimeout = nTimeoutMinutes * TIMEOUT_MINSECONDS * 1000;
				}
			App.Singleton.Settings.Timeout = nTimeout;

			// The open screens lock and hide themselves as saved
			BotSecureActivity.TimeoutMilliseconds = App.Singleton.Settings.Timeout;
			BotSecureActivity.ScreenShotEnabled = AppSettingsAndroid.ScreenShotEnabled;
			}

		void TimeoutComponent_ValueChanged(object sender, EventArgs e)
			{
			// During fill-in, the text is refreshed once at the end of OnFormFillIn instead.
			if (!FormFillingIn) _UpdateTimeoutTextComponent();
			}

		private void _UpdateTimeoutTextComponent()
			{
			int nVal = m_aTimeoutComponent.Value;
			if (nVal == m_aTimeoutComponent.MaxValue)
                {
                m_aTimeoutStaticComponent.Text = Txt.Get("SettingsSecurityPanel_TimeoutOff");
				return;
                }

			// Splits the step value into hours, minutes and seconds. E.g. step 9 is 90 seconds,
			// which becomes one minute and 30 seconds and is rendered as the singular-minute text
			// followed by the seconds text.
			int nSeconds = nVal * TIMEOUT_MINSECONDS;
			int nMinutes = 0;
			int nHours = 0;
			if (nSeconds >= 60)
				{
				nMinutes = nSeconds / 60;
				nSeconds = nSeconds % 60;
				}
			if (nMinutes >= 60)
				{
				nHours = nMinutes / 60;
				nMinutes = nMinutes % 60;
				}

			string szText = string.Empty;
			if (nHours > 1)
				szText += Txt.Format("SettingsSecurityPanel_TimeoutValueHH", nHours) + " ";
			else if (nHours == 1)
				szText += Txt.Get("SettingsSecurityPanel_TimeoutValueH1") + " ";
			if (nMinutes > 1)
				szText += Txt.Format("SettingsSecurityPanel_TimeoutValueMM", nMinutes) + " ";
			else if (nMinutes == 1)
				szText += Txt.Get("SettingsSecurityPanel_TimeoutValueM1") + " ";
			if (nSeconds > 0)
				szText += Txt.Format("SettingsSecurityPanel_TimeoutValueSS", nSeconds);

			m_aTimeoutStaticComponent.Text = szText;
			}
		}
	}
