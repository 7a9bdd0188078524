/*
 * Maps the check box component onto an Android CheckBox, which holds the checked state itself.
 * Changes to the widget, and to caption, style and enabled state, flow between the two.
 */
using Android.Widget;
using System;


namespace Galvira.Forms {

	public class FormCheckBoxComponentImpl:FormCheckBoxComponent {

		public FormCheckBoxComponentImpl(FormPanelImpl aForm, CheckBox aCheckBox)
			: base(aForm) {

			m_aCheckBox = aCheckBox;

			m_aCheckBox.CheckedChange += new EventHandler<CompoundButton.CheckedChangeEventArgs>(CheckBox_CheckedChange);
		}

		private void CheckBox_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e) {
			// User taps reach the component's change handling here; the Checked setter also calls
			// it directly.
			OnCheckedChanged(EventArgs.Empty);
		}

		public override bool Checked {
			get { return m_aCheckBox.Checked; }
			set {
				m_aCheckBox.Checked = value;
				OnCheckedChanged(EventArgs.Empty);
			}
		}

		protected override void OnCaptionChanged(EventArgs e) {
			// A null caption leaves the widget's existing text in place, but the size is always
			// reapplied.
			if (this.Caption != null)
				m_aCheckBox.Text = this.Caption;
			m_aCheckBox.TextSize = this.HeaderStyle ? FormPanelImpl.TEXTSIZE_HEADING : FormPanelImpl.TEXTSIZE_MEDIUM;
			base.OnCaptionChanged(e);
		}

		protected override void OnEnabledChanged(EventArgs e) {
			m_aCheckBox.Enabled = this.EffectiveEnabled;

			base.OnEnabledChanged(e);
		}

		private CheckBox m_aCheckBox;
	}

}
