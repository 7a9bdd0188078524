/*
 * Settings panel for printing: a text size seek bar from 6 to 14 with a numeric label, an
 * automatic-size checkbox, and portrait/landscape selectors for tables and for forms. Fill-in
 * copies Model.Settings into the controls and read-out copies them back. The checkbox is the
 * inverse of PrintingTextSizeFixed, and each selector maps index 0 to portrait and index 1 to
 * landscape.
 */
using System;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms {
    public class SettingsPrintingPanel : BankingPanelImpl {

        ///
        /// Components which will be created in OnFormCreate and remain accessible thereafter
        ///
        FormStaticComponent m_aTextSizeStaticText;
        /// <summary>
        /// Its value is stored as PrintingTextSize; fill-in casts the setting to int.
        /// </summary>
        FormSeekBarComponent m_aTextSizeSeekBar;
        /// <summary>
        /// Checked means automatic size, stored as PrintingTextSizeFixed being false.
        /// </summary>
        FormCheckBoxComponent m_aTextSizeAutoCheckBox;

        FormSelectorComponent m_aTableOrientation;
        FormSelectorComponent m_aFormOrientation;


        ///
        /// <summary> Constructor </summary>
        ///
        public SettingsPrintingPanel(Model aModel) : base(aModel) {
            FormIconName = ICONNAME_PREFSPRINTING;
            FormTitle = Txt.Get("SettingsPrintingPanel_Title");
        }


        ///
        /// <summary> Create the controls </summary>
        ///
        protected override void OnFormCreate() {
            AddHeader(Txt.Get("SettingsPrintingPanel_TextSizeSubHeader"));
            AddSmallText(Txt.Get("SettingsPrintingPanel_TextSizeBodyText"));

            m_aTextSizeStaticText = AddStaticComponent(Txt.Get("SettingsPrintingPanel_TextSizeLabel"), null);
            m_aTextSizeSeekBar = AddSeekBarComponent(string.Empty);
            // Text size range 6 to 14 inclusive.
            m_aTextSizeSeekBar.SetRange(6, 14);
            m_aTextSizeSeekBar.Name = Txt.Get("SettingsPrintingPanel_TextSizeLabel");

            m_aTextSizeAutoCheckBox = AddCheckBoxComponent(string.Empty, Txt.Get("SettingsPrintingPanel_TextSizeAutoCheckBox"));

            AddHeader(Txt.Get("SettingsPrintingPanel_OrientationSubHeader"));
            AddSmallText(Txt.Get("SettingsPrintingPanel_OrientationBodyText"));

            m_aTableOrientation = AddSelectorComponent(Txt.Get("SettingsPrintingPanel_TableLabel"));
            // Index 0 is portrait and index 1 is landscape; fill-in and read-out depend on this
            // order.
            m_aTableOrientation.SetStrings(new string[] { Txt.Get("SettingsPrintingPanel_Portrait"), Txt.Get("SettingsPrintingPanel_Landscape") });
            m_aTableOrientation.Mandatory = true;

            m_aFormOrientation = AddSelectorComponent(Txt.Get("SettingsPrintingPanel_FormsLabel"));
            m_aFormOrientation.SetStrings(new string[] { Txt.Get("SettingsPrintingPanel_Portrait"), Txt.Get("SettingsPrintingPanel_Landscape") });
            m_aFormOrientation.Mandatory = true;

            // Attached only after every control is built, so the handler never sees a missing
            // label.
            m_aTextSizeSeekBar.ValueChanged += OnTextSizeUpDown_ValueChanged;
        }


        ///
        /// <summary> Fill in the controls </summary>
        ///
        protected override void OnFormFillIn(object aObject) {
            var aSettings = Model.Settings;
            m_aTextSizeSeekBar.Value = (int)aSettings.PrintingTextSize;
            m_aTextSizeAutoCheckBox.Checked = !aSettings.PrintingTextSizeFixed;
            m_aTableOrientation.SelectedIndex = aSettings.PrintingTableLandscape ? 1 : 0;
            m_aFormOrientation.SelectedIndex = aSettings.PrintingFormsLandscape ? 1 : 0;
            // The label is set explicitly here because the ValueChanged handler skips updates
            // while the form is filling in.
            _SetTextSizeStaticText();
        }


        ///
        /// <summary> Update data from the fields before saving changes </summary>
        ///
        protected override void OnFormReadOut(object aObject) {
            var aSettings = Model.Settings;
            aSettings.PrintingTextSize = m_aTextSizeSeekBar.Value;
            aSettings.PrintingTextSizeFixed = !m_aTextSizeAutoCheckBox.Checked;
            // Any index other than 0 counts as landscape.
            aSettings.PrintingTableLandscape = m_aTableOrientation.SelectedIndex != 0;
            aSettings.PrintingFormsLandscape = m_aFormOrientation.SelectedIndex != 0;
        }


        ///
        /// <summary> The seek bar has changed </summary>
        ///
        private void OnTextSizeUpDown_ValueChanged(object sender, EventArgs e) {
            // Ignored during fill-in; OnFormFillIn updates the label itself once all values are
            // set.
            if (!FormFillingIn) _SetTextSizeStaticText();
        }


        ///
        /// <summary> Put current value of the text size seek bar to the label </summary>
        ///
        private void _SetTextSizeStaticText() {
            int nCurrentTextSize = m_aTextSizeSeekBar.Value;

            // Shows the plain number; for example, a value of 10 shows "10".
            m_aTextSizeStaticText.Text = nCurrentTextSize.ToString();
        }


    }

}
