/*
 * Base for a form check box field. The derived class stores the checked state, which is written to
 * the form as the text "true" or "false". Caption and HeaderStyle changes both go through
 * OnCaptionChanged, so a derived class can redraw the label.
 */
using System;


namespace Galvira.Forms {

	public abstract class FormCheckBoxComponent:FormComponentImpl {

		public FormCheckBoxComponent(FormPanelImpl aPanel)
			: base(aPanel) {
		}

		public abstract bool Checked { get; set; }
		public event EventHandler CheckedChanged;
		public event EventHandler CaptionChanged;

		public string Caption {
			get { return m_sCaption; }
			set {
				if (value != m_sCaption) {
					m_sCaption = value;
					OnCaptionChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// The check box heads a group of fields and is shown like a heading.
		/// </summary>
		public bool HeaderStyle {
			get { return m_fHeaderStyle; }
			set {
				if (value != m_fHeaderStyle) {
					m_fHeaderStyle = value;
					OnCaptionChanged(EventArgs.Empty);
				}
			}
		}

		protected sealed override string GetText() {
			return this.Checked ? "true" : "false";
		}

		protected sealed override void SetText(string sText) {
			// Only the exact text "true" checks the box. Null, empty text or any other spelling
			// clears it.
			this.Checked = (sText == "true");
		}

		public sealed override bool Validate() {
			// A check box never fails validation.
			return true;
		}

		protected virtual void OnCheckedChanged(EventArgs e) {
			// The form is revalidated before subscribers hear of the change.
			base.Form.FormRevalidateComponents();

			if (this.CheckedChanged != null)
				CheckedChanged(this, e);
		}

		protected virtual void OnCaptionChanged(EventArgs e) {
			if (this.CaptionChanged != null)
				CaptionChanged(this, e);
		}

		private string m_sCaption;
		private bool m_fHeaderStyle;
	}

}
