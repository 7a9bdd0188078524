/*
 * Category input made of an EditText, an icon ImageView and an accessory button that opens
 * CategoryPickerDialog; a pick is applied through SelectCategory. The icon source comes from the
 * hosting form, which must therefore be a BankingPanelImpl. Changes to enabled, editable, hint and
 * icon name in the base class are copied onto the views.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;

using Galvira.BotUtil;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{

	public class CategoryComponentImpl : CategoryComponent
	{
		private ImageView
			m_aImageView;
		private EditText
			m_aEditText;
		private ImageButton
			m_aAccessoryImageButton;

		private CategoryIconSource
			m_aCatIconSource;

		public CategoryComponentImpl(FormPanelImpl aForm, ImageView aImageView, EditText aEditText, ImageButton aAccessoryImageButton) : base(aForm)
		{
			m_aImageView = aImageView;
			m_aEditText = aEditText;
			m_aAccessoryImageButton = aAccessoryImageButton;

			// Throws InvalidCastException if the form is not a BankingPanelImpl.
			m_aCatIconSource = ((BankingPanelImpl)aForm).CategoryIconSource;

			m_aEditText.InputType = InputTypes.ClassText |
				InputTypes.TextFlagNoSuggestions |
				InputTypes.TextFlagCapWords;
			m_aEditText.SetSingleLine(true);
			SetupEditTextEvents(m_aEditText);

			m_aAccessoryImageButton.Click += AccessoryImageButton_Click;
			_UpdateViews();
		}

		/// <summary>
		/// The handler is removed before base disposal, and the field is nulled so a second Dispose
		/// skips this step.
		/// </summary>
		protected override void Dispose(bool fDisposing)
		{
			if (m_aAccessoryImageButton != null)
			{
				m_aAccessoryImageButton.Click -= AccessoryImageButton_Click;
				m_aAccessoryImageButton = null;
			}
			base.Dispose(fDisposing);
		}

		private void AccessoryImageButton_Click(Object sender, EventArgs e)
		{
			// Show Category list adapter dialog
			CategoryPickerDialog.Show(Form.Activity, Categories,
				m_aCatIconSource, Model.Trim(m_aEditText.Text),
				(sender2, e2) => {
				SelectCategory(e2.Category);
			});
		}

		protected override void SetInput(string sInputText)
		{
			SetEditTextInput(sInputText);
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			_UpdateViews();
			base.OnEnabledChanged(e);
		}

		protected override void OnHintChanged(EventArgs e)
		{
			m_aEditText.Hint = Hint;
			base.OnHintChanged(e);
		}

		protected override void OnCategoryIconNameChanged(EventArgs e)
		{
			string sIconName = CategoryIconName;
			m_aImageView.SetImageDrawable(m_aCatIconSource.GetIcon(sIconName));
			base.OnCategoryIconNameChanged(e);
		}

		protected override void OnEditableChanged(EventArgs e)
		{
			_UpdateViews();
			base.OnEditableChanged(e);
		}

		protected override void OnToolPickCategory(FormToolbarComponent aToolbarComponent)
		{
			// Since we don't have a toolbar on Android, just pass it on to the
			// event handler.
			AccessoryImageButton_Click(aToolbarComponent, EventArgs.Empty);
		}

		/// <summary>
		/// The text needs both enabled and editable, while the button needs only enabled. For
		/// example, an enabled field that is not editable shows read-only text and keeps the picker
		/// button visible.
		/// </summary>
		private void _UpdateViews()
		{
			bool fEnabled = EffectiveEnabled;
			bool fEditable = fEnabled && Editable;
			m_aEditText.Enabled = fEditable;
			m_aEditText.SetSelectAllOnFocus(fEditable);

			// Background drawable normally displayed by EditText.
			Activity aParentActivity = Form.Activity;
			// Without the usual edit background, read-only text looks like a plain label.
			Drawable aBackgroundDrawable = fEditable ? ContextCompat.GetDrawable(aParentActivity, Resource.Drawable.abc_edit_text_material) : null;
			m_aEditText.Background = aBackgroundDrawable;

			m_aAccessoryImageButton.Enabled = fEnabled;
			// Gone rather than Invisible, so the hidden button takes no space.
			m_aAccessoryImageButton.Visibility = fEnabled ? ViewStates.Visible : ViewStates.Gone;
		}

	}

}
