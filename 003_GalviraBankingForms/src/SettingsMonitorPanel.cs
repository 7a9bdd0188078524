/*
 * Lets the user choose the start page, stored under the "StartView" key of the view settings. The
 * selector's values are the strings "ViewMonitor" and "ViewHome". These strings are written
 * unchanged on read-out and matched again on fill-in.
 */
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Swift;
using Galvira.BotUtil;

namespace Galvira.BankingForms
  {
	public class SettingsMonitorPanel : BankingPanelImpl
	  {
		private FormSelectorComponent			m_aStartPageSelector;

		public SettingsMonitorPanel(Model aModel) : base(aModel)
		  {
			FormIconName = BankingPanel.ICONNAME_PREFSMONITOR;
			FormTitle = Txt.Get("SettingsMonitorPanel_Title");
		  }

		protected override void OnFormCreate()
		  {
            this.AddHeader(Txt.Get("SettingsMonitorPanel_StartPageHeader"));
			this.AddSmallText(Txt.Get("SettingsMonitorPanel_StartPageBodyText"));

            m_aStartPageSelector = this.AddSelectorComponent(null);
			m_aStartPageSelector.SetItems(new string[] { Txt.Get("SettingsMonitorPanel_StartPageMonitor"), Txt.Get("SettingsMonitorPanel_StartPageHome") }, new object[] { "ViewMonitor", "ViewHome" });
			m_aStartPageSelector.Mandatory = true;
		  }

		protected override void OnFormFillIn(object aObject)
		  {
			string				sStartView = ViewSettings.Settings.GetValue("StartView");
			// When nothing is stored yet, the monitor page is preselected.
			m_aStartPageSelector.SelectedObject = (sStartView == null) ? "ViewMonitor" : sStartView;
		  }

		protected override void OnFormReadOut(object aObject)
		  {
			// The cast expects one of the two string values given to SetItems.
			ViewSettings.Settings.SetValue("StartView", (string)m_aStartPageSelector.SelectedObject);
		  }
	  }
  }
