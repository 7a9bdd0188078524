/*
 * Settings form that mirrors values held by the model, its settings object, the app-wide settings,
 * the main activity and ViewSettings. OnFormCreate builds the headed checkbox and seek bar layout
 * and wires the seek bars to refresh their labels. OnFormFillIn copies the stored values into the
 * controls and OnFormReadOut writes them back, so both methods must cover the same values. Three
 * stored flags are negative (DoNotAutoAddPayees, DoNotAutoAddAccts, SoundDisabled) and are
 * inverted in both directions so that each checkbox reads as an enabled option.
 */
using System;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.AppBase;

namespace Galvira.Banking
	{
	class SettingsFragment : FormPanelImpl
	{
		#region Constructors

		/// <summary>
		/// m_aSettings and m_aAppSettings are captured here, so the form edits the settings objects
		/// that exist at construction.
		/// </summary>
		public SettingsFragment(MainActivity aMainActivity, Model aModel)
		{
		m_aMainActivity = aMainActivity;
		m_aModel = aModel;
		m_aSettings = aModel.Settings;
		m_aAppSettings = App.Singleton.Settings;
		}
			
		#endregion


		#region Protected methods
		
		protected override void OnFormCreate()
			{
			FormAddHeading(Resource.String.Global_Settings_InputHandling);
			m_aAutocaseCheckBox = FormAddCheckBox(Resource.String.Global_Settings_AutoCapitalizeAfterSentence);
			m_aAutoAddPayeesCheckBox = FormAddCheckBox(Resource.String.Global_Settings_AutoAddPayees);
			
			FormAddHeading(Resource.String.Global_Settings_Startup);
			m_aRundrufOnStartCheckBox = FormAddCheckBox(Resource.String.Global_Settings_RundrufOnStart);
			
			FormAddHeading(Resource.String.Global_Settings_Exit);
			m_aConfirmExitCheckBox = FormAddCheckBox(Resource.String.Global_Settings_ConfirmExit);

			FormAddHeading(Resource.String.Global_Settings_Banking);
			m_aFlagExpectedEntriesAsOKCheckBox = FormAddCheckBox(Resource.String.Global_Settings_FlagExpectedEntriesAsOK);
			m_aFlagUnknownDebitsInRedCheckBox = FormAddCheckBox(Resource.String.Global_Settings_FlagUnknownDebitsAsOK);
			m_aFlagUnknownCreditsInGreenCheckBox = FormAddCheckBox(Resource.String.Global_Settings_FlagUnknownCreditsAsOK);
			
			FormAddHeading(Resource.String.Global_Settings_PaymentHandling);
			m_aSendImmediatelyCheckBox = FormAddCheckBox(Resource.String.Global_Settings_SendImmediately);
			
			FormAddHeading(Resource.String.Global_Settings_BeDevil);
			m_aAutoAddAcctsCheckBox = FormAddCheckBox(Resource.String.Global_Settings_AutoAddAccts);
			
			FormAddHeading(Resource.String.Acct_Overview);
			// The label starts with the bare resource text, and _UpdateSummaryLabels appends the
			// count once values are filled in.
			m_aSummaryPaymtsLabel = FormAddLabel(Resource.String.ViewSummary_DisplayEntriesNo, 8);
			m_aSummaryPaymtsSeekBar = FormAddSeekBar(20, 1);
			
			FormAddHeading(Resource.String.Global_Settings_Docket);
			FormAddLabel(Resource.String.Global_Settings_DocketNotImplementedYet, 8);
			m_aDocketCloseCheckBox = FormAddCheckBox(Resource.String.Global_Settings_AutoCloseOnCompleteOpenDocket);
			
			FormAddHeading(Resource.String.Global_Settings_OtherStuff);
			// The label starts empty, and its text only comes from _UpdateTimeoutLabel.
			m_aTimeoutLabel = FormAddLabel("", 8);
			m_aTimeoutSeekBar = FormAddSeekBar(30, 1);
			m_aScreenShotCheckBox = FormAddCheckBox(Resource.String.Global_Settings_GetAppScreenShotOnError);
			
			FormAddHeading(Resource.String.Global_Settings_Sound);
			m_aSoundEnabledCheckBox = FormAddCheckBox(Resource.String.Global_Settings_EnableSounds);

			// The labels follow the seek bars live, and the handlers are attached only after both
			// controls exist.
			m_aSummaryPaymtsSeekBar.ValueChanged += delegate {_UpdateSummaryLabels();};
			m_aTimeoutSeekBar.ValueChanged += delegate {_UpdateTimeoutLabel();};
			}

		protected override void OnFormFillIn(object aObject)
			{
			m_aAutocaseCheckBox.Checked = m_aModel.AutoCaps;
			m_aAutoAddPayeesCheckBox.Checked = !m_aModel.DoNotAutoAddPayees;
			
			m_aRundrufOnStartCheckBox.Checked = m_aModel.RundrufOnStart;
			
			m_aConfirmExitCheckBox.Checked = m_aMainActivity.ConfirmExit;

			m_aFlagExpectedEntriesAsOKCheckBox.Checked = m_aModel.FlagExpectedEntriesAsOK;
			m_aFlagUnknownDebitsInRedCheckBox.Checked = m_aModel.FlagUnknownDebitsInRed;
			m_aFlagUnknownCreditsInGreenCheckBox.Checked = m_aModel.FlagUnknownCreditsInGreen;
			
			m_aSendImmediatelyCheckBox.Checked = m_aSettings.OutboxSendImmediately;
			
			m_aAutoAddAcctsCheckBox.Checked = !m_aModel.DoNotAutoAddAccts;
			
			m_aSummaryPaymtsSeekBar.Value = ViewSettings.MaxSummaryEntries;

			m_aDocketCloseCheckBox.Checked = m_aModel.AutoCloseDocket;

			// The seek bar holds the timeout divided by 10000 with integer division: 30000 becomes
			// 3, and a stored 35000 also shows 3 and is saved back as 30000.
			m_aTimeoutSeekBar.Value = m_aAppSettings.Timeout / 10000;
			
			m_aScreenShotCheckBox.Checked = m_aMainActivity.ScreenShotEnabled;
			
			m_aSoundEnabledCheckBox.Checked = !m_aMainActivity.SoundDisabled;
			
			// Called directly so the labels show the loaded values without relying on ValueChanged
			// firing.
			_UpdateSummaryLabels();
			_UpdateTimeoutLabel();
			}
			
		/// <summary>
		/// Writes every control back whether or not the user changed it.
		/// </summary>
		protected override void OnFormReadOut(object aObject)
			{
			m_aModel.AutoCaps = m_aAutocaseCheckBox.Checked;
			m_aModel.DoNotAutoAddPayees = !m_aAutoAddPayeesCheckBox.Checked;
			
			m_aModel.RundrufOnStart = m_aRundrufOnStartCheckBox.Checked;
			
			m_aMainActivity.ConfirmExit = m_aConfirmExitCheckBox.Checked;
			
			m_aModel.FlagExpectedEntriesAsOK = m_aFlagExpectedEntriesAsOKCheckBox.Checked;
			m_aModel.FlagUnknownDebitsInRed = m_aFlagUnknownDebitsInRedCheckBox.Checked;
			m_aModel.FlagUnknownCreditsInGreen = m_aFlagUnknownCreditsInGreenCheckBox.Checked;

			m_aSettings.OutboxSendImmediately = m_aSendImmediatelyCheckBox.Checked;
			
			m_aModel.DoNotAutoAddAccts = !m_aAutoAddAcctsCheckBox.Checked;
			
			ViewSettings.MaxSummaryEntries = m_aSummaryPaymtsSeekBar.Value;

			m_aModel.AutoCloseDocket = m_aDocketCloseCheckBox.Checked;
			
			// Reverses the fill-in scaling, so a seek bar value of 3 stores 30000.
			m_aAppSettings.Timeout = m_aTimeoutSeekBar.Value * 10000;
			
			m_aMainActivity.ScreenShotEnabled = m_aScreenShotCheckBox.Checked;

			m_aMainActivity.SoundDisabled = !m_aSoundEnabledCheckBox.Checked;
			}
	
		#endregion


		#region Private methods
	
		/// <summary>
		/// Builds the resource text followed by a colon and the seek bar value; for example, a
		/// value of 8 adds ": 8".
		/// </summary>
		private void _UpdateSummaryLabels()
			{
			m_aSummaryPaymtsLabel.Text = GetString(Resource.String.ViewSummary_DisplayEntriesNo) + ": " + m_aSummaryPaymtsSeekBar.Value;			
			}

		private void _UpdateTimeoutLabel()
			{
			// The shown number is the seek bar value times 10, so 3 shows 30, while the stored
			// timeout is the value times 10000.
			m_aTimeoutLabel.Text = string.Format(GetString(Resource.String.Global_Settings_Timeout), m_aTimeoutSeekBar.Value * 10);
			}
			
		#endregion

			
		#region Fields
		
		private MainActivity m_aMainActivity;
		private Model m_aModel;
		private ModelSettings m_aSettings;
		private AppSettings m_aAppSettings;
		private FormCheckBoxComponent m_aAutocaseCheckBox;
		private FormCheckBoxComponent m_aAutoAddPayeesCheckBox;
		private FormCheckBoxComponent m_aRundrufOnStartCheckBox;
		private FormCheckBoxComponent m_aConfirmExitCheckBox;
		private FormCheckBoxComponent m_aFlagExpectedEntriesAsOKCheckBox;
		private FormCheckBoxComponent m_aFlagUnknownDebitsInRedCheckBox;
		private FormCheckBoxComponent m_aFlagUnknownCreditsInGreenCheckBox;
		private FormCheckBoxComponent m_aSendImmediatelyCheckBox;
		private FormCheckBoxComponent m_aAutoAddAcctsCheckBox;
		private Android.Widget.TextView m_aSummaryPaymtsLabel;
		private FormSeekBarComponent m_aSummaryPaymtsSeekBar;
		private FormCheckBoxComponent m_aDocketCloseCheckBox;
		private Android.Widget.TextView m_aTimeoutLabel;
		private FormSeekBarComponent m_aTimeoutSeekBar;
		private FormCheckBoxComponent m_aScreenShotCheckBox;
		private FormCheckBoxComponent m_aSoundEnabledCheckBox;

		#endregion

		}
	}
