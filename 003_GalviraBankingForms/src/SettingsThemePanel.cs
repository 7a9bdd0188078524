/*
 * Settings page with one dark-theme checkbox. It is backed by the DarkTheme property, which reads
 * and writes BotTheme.DarkLightThemeSetting and applies a change to the running activity.
 */
using Android;
using Android.App;
using AndroidX.AppCompat.App;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
	public class SettingsThemePanel: BankingPanelImpl
		{
		private FormCheckBoxComponent m_aDarkThemeCheckBox;

		public SettingsThemePanel(global::Galvira.FinModel.Model aModel): base(aModel)
			{
			FormIconName = ICONNAME_PREFSTHEME;
			FormTitle = Txt.Get("SettingsThemePanel_Title");
			}

		protected override void OnFormCreate()
			{
			AddHeader(Txt.Get("SettingsThemePanel_DarkThemeHeading"));
			AddSmallText(Txt.Get("SettingsThemePanel_DarkThemeBodyText"));
			m_aDarkThemeCheckBox = AddCheckBoxComponent(null, Txt.Get("SettingsThemePanel_DarkThemeCheckBox"));
			}

		protected override void OnFormFillIn(object aObject)
			{
			m_aDarkThemeCheckBox.Checked = DarkTheme;
			}

		protected override void OnFormReadOut(object aObject)
			{
			DarkTheme = m_aDarkThemeCheckBox.Checked;
			}

		private bool DarkTheme
			{
			get
				{
				// Only ModeNightYes reads as true; any other stored mode reads as false.
				return BotTheme.DarkLightThemeSetting == AppCompatDelegate.ModeNightYes;
				}
			set
				{
				var bCurValue = DarkTheme;
				// Acts only on a real change, so read-out with an unchanged box does not recreate
				// the activity. Leaving the box unchecked while some mode other than yes is stored
				// keeps that mode.
				if (value != bCurValue)
					{
					int nMode = value ? AppCompatDelegate.ModeNightYes : AppCompatDelegate.ModeNightNo;
					BotTheme.DarkLightThemeSetting = nMode;
					AppCompatDelegate.DefaultNightMode = nMode;
					Activity.Recreate();
					}
				}
			}
		}
	}
