/*
 * Settings page for statement display: a balance-chart checkbox and, unless ModelOEM.NoCategories
 * is set, a categories checkbox, both mapped to ViewSettings. Fill-in and read-out copy values
 * between the boxes and ViewSettings, skipping any box that was not created.
 */
using Android;
using Android.Content;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
	public class SettingsStatementPanel: BankingPanelImpl
		{
		private FormCheckBoxComponent m_aBalanceChartEnabled;
		private FormCheckBoxComponent m_aShowCategoriesEnabled;

		public SettingsStatementPanel(global::Galvira.FinModel.Model aModel): base(aModel)
			{
			FormIconName = ICONNAME_PREFSSTATEMENT;
			FormTitle = Txt.Get("SettingsStatementPanel_Title");
			}

		protected override void OnFormCreate()
			{
			AddHeader(Txt.Get("SettingsStatementPanel_ChartHeader"));
			m_aBalanceChartEnabled = AddCheckBoxComponent(null, Txt.Get("SettingsStatementPanel_ChartEnabledLabel"));

			// When categories are turned off, m_aShowCategoriesEnabled stays null. The null checks
			// in OnFormFillIn and OnFormReadOut rely on this.
			if (!ModelOEM.NoCategories)
				{
				AddHeader(Txt.Get("SettingsStatementPanel_ShowCategoriesHeader"));
				m_aShowCategoriesEnabled = AddCheckBoxComponent(null, Txt.Get("SettingsStatementPanel_ShowCategoriesEnabledLabel"));
				}
			}

		protected override void OnFormFillIn(object aObject)
			{
			if (m_aBalanceChartEnabled != null)
				{
				m_aBalanceChartEnabled.Checked = ViewSettings.BalanceChartEnabled;
				}
			if (m_aShowCategoriesEnabled != null)
				{
				m_aShowCategoriesEnabled.Checked = ViewSettings.ShowCategories;
				}
			}

		protected override void OnFormReadOut(object aObject)
			{
			if (m_aBalanceChartEnabled != null)
				{
				ViewSettings.BalanceChartEnabled = m_aBalanceChartEnabled.Checked;
				}
			if (m_aShowCategoriesEnabled != null)
				{
				ViewSettings.ShowCategories = m_aShowCategoriesEnabled.Checked;
				}
			}
		}
	}
