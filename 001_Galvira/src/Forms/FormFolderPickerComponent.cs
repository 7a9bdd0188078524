using System;
using System.IO;
using Android.Widget;
using Galvira.Util;

namespace Galvira.Forms
{
	/// <summary>
	/// A folder of the device, entered as its path; the path must name an existing folder.
	/// </summary>
	public class FormFolderPickerComponent : FormComponentImpl
	{
		private EditText m_aEditText;

		public FormFolderPickerComponent(FormPanelImpl aForm, EditText aEditText) : base(aForm)
		{
			m_aEditText = aEditText;
			m_aEditText.SetSingleLine(true);
			m_aEditText.TextChanged += (a, e) => Form.FormRevalidateComponents();
		}

		public string FolderPath
		{
			get { return GetText(); }
			set { Text = value; }
		}

		protected override string GetText()
		{
			string sPath = m_aEditText.Text?.Trim();
			return String.IsNullOrEmpty(sPath) ? null : sPath;
		}

		protected override void SetText(string sText)
		{
			m_aEditText.Text = sText ?? "";
		}

		public override bool Validate()
		{
			if (!base.Validate())
				return false;
			string sPath = GetText();
			if (sPath != null && !Directory.Exists(sPath))
			{
				ErrorText = Txt.Get("FormFolderPickerComponent_FolderNotFound");
				return false;
			}
			return true;
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			m_aEditText.Enabled = EffectiveEnabled;
			base.OnEnabledChanged(e);
		}
	}
}
