using System.Linq;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
	// Panel for configuring flag designators
	public class SettingsFlagsPanel : BankingPanelImpl
	{
		// Constructor
		public SettingsFlagsPanel(Model aModel) :
			base(aModel)
		{
			FormIconName = ICONNAME_PREFSFLAGS;
			FormTitle = Txt.Get("SettingsFlagsPanel_Title");
		}

		// Called by framework when panel is created
		protected override void OnFormCreate()
		{
			AddHeader(Txt.Get("SettingsFlagsPanel_Heading"));
			AddSmallText(Txt.Get("SettingsFlagsPanel_BodyText"));

			AcctStmtEntryFlag [] aFlags = AcctStmtEntryFlagConverter.GetAllValues();
			int nFlags = aFlags.Length;
			// One text box per flag, in the order GetAllValues returns; the Tag carries the flag
			// so later loops do not rely on that order.
			m_vFlagTextBoxes = new FormTextComponent[nFlags];
			for (int i = 0; i < nFlags; i++)
			{
				AcctStmtEntryFlag eFlag = aFlags[i];
				string sName = AcctStmtEntryFlagConverter.GetDefaultDescription(eFlag);

				FormTextComponent aTextBoxComp = AddTextComponent(sName);
				aTextBoxComp.Hint = sName;
				aTextBoxComp.Tag = eFlag;

				m_vFlagTextBoxes[i] = aTextBoxComp;
			}
		}

		// Called by framework when panel shall show the selected objects
		protected override void OnFormFillIn(object aObject)
		{
			foreach (FormTextComponent aTextBoxComp in m_vFlagTextBoxes)
			{
				AcctStmtEntryFlag eFlag = (AcctStmtEntryFlag) aTextBoxComp.Tag;
				string sDefaultDesc = AcctStmtEntryFlagConverter.GetDefaultDescription(eFlag);
				string sNewText = AcctStmtEntryFlagConverter.GetDescription(Model, eFlag);

				// NOTE: The default description is shown as hint only
				if (sNewText == sDefaultDesc)
					sNewText = null;

				aTextBoxComp.Text = sNewText;
			}
		}

		// Called by framework when panel is submitted and shall read values from the panel components
		protected override void OnFormReadOut(object aObject)
		{
			// Groups all flag description changes into one settings update.
			Model.Settings.BeginUpdate();

			foreach (FormTextComponent aTextBoxComp in m_vFlagTextBoxes)
			{
				AcctStmtEntryFlag eFlag = (AcctStmtEntryFlag) aTextBoxComp.Tag;
				string sDefaultDesc = AcctStmtEntryFlagConverter.GetDefaultDescription(eFlag);
				string sNewText = aTextBoxComp.Text;

				// NOTE: We don't store the default description in the settings
				if (sNewText == sDefaultDesc)
					sNewText = null;

				AcctStmtEntryFlagConverter.SetDescription(Model, eFlag, sNewText);
			}

			Model.Settings.EndUpdate();
		}


		// Text boxes for the flags
		FormTextComponent [] m_vFlagTextBoxes;
	}
}
