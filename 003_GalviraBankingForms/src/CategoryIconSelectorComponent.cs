/*
 * Abstract form component that holds a list of category icons and one selected icon, and exposes
 * the selection as text through the icon name. Changing either the list or the selection raises
 * its event and asks the form to revalidate its components.
 */
using System;

using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	abstract public class CategoryIconSelectorComponent : FormComponentImpl
	{
		#region Events

		public	event EventHandler						IconsChanged;
		public	event EventHandler						SelectedIconChanged;

		#endregion

		#region Private Fields

		private CategoryIcon[]				m_vIcons;
		private CategoryIcon				m_aSelectedIcon;

		#endregion

		#region CategoryIconSelectorComponent implementation

		protected CategoryIconSelectorComponent(FormPanelImpl aPanel)
			:
			base(aPanel)
		{
		}

		public override string Text
		{
			get
			{
				if (m_aSelectedIcon == null)
				{
					return null;
				}

				return m_aSelectedIcon.IconName;
			}
			set
			{
				// Null text or a name not found in Icons clears the selection; if several icons
				// share a name, the first match is taken.
				CategoryIcon		aFindIcon = null;

				if (value != null)
				{
					foreach (CategoryIcon aIcon in this.Icons)
					{
						if (aIcon.IconName == value)
						{
							aFindIcon = aIcon;
							break;
						}
					}
				}

				SelectedIcon = aFindIcon;
			}
		}

		public CategoryIcon SelectedIcon
		{
			get
			{
				return m_aSelectedIcon;
			}
			set
			{
				if (value != m_aSelectedIcon)
				{
					m_aSelectedIcon = value;
					OnSelectedIconChanged(EventArgs.Empty);

					Form.FormRevalidateComponents();
				}
			}
		}

		public CategoryIcon[] Icons
		{
			get
			{
				// Never returns null, so the Text setter can loop over it before any list is set.
				return m_vIcons ?? new CategoryIcon[0];
			}
			set
			{
				// A new list does not reset SelectedIcon.
				if (value != m_vIcons)
				{
					m_vIcons = value;
					OnIconsChanged(EventArgs.Empty);

					Form.FormRevalidateComponents();
				}
			}
		}

		#endregion

		#region Protected Methods
		
		protected virtual void OnIconsChanged(EventArgs e)
		{
			IconsChanged?.Invoke(this, e);
		}

		protected virtual void OnSelectedIconChanged(EventArgs e)
		{
			SelectedIconChanged?.Invoke(this, e);
		}

		#endregion
	}
}
