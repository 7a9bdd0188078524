/*
 * Abstract text field for entering a category by its full name, which keeps a category icon name
 * in step with the typed text. Each text change and each new category list reruns the icon lookup:
 * a matching category gives its effective icon, unmatched non-null text gives "default", and null
 * gives null. Property setters raise their change events only on a real change, and derived
 * classes supply the category picker through OnToolPickCategory.
 */
using System;

using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	abstract public class CategoryComponent : FormTextBaseComponent
	{
		#region Events

		public	event EventHandler						CategoriesChanged;
		public	event EventHandler						CategoryIconNameChanged;
		public	event EventHandler						EditableChanged;

		#endregion

		#region Private Fields

		private CategoryList	m_vCategories;
		private bool			m_fEditable = true;

		private string			m_sCategoryIconName;

		#endregion

		#region CategoryComponent implementation

		protected CategoryComponent(FormPanelImpl aParentFormPanel)
			:
			base(aParentFormPanel)
		{
		}

		/// <summary>
		/// Assigning a different list raises CategoriesChanged first and then recomputes the icon,
		/// which may in turn raise CategoryIconNameChanged.
		/// </summary>
		public CategoryList Categories
		{
			get
			{
				return m_vCategories;
			}
			set
			{
				if (value != m_vCategories)
				{
					m_vCategories = value;
					OnCategoriesChanged(EventArgs.Empty);

					_UpdateIcon();
				}
			}
		}

		public string CategoryIconName
		{
			get
			{
				return m_sCategoryIconName;
			}
			set
			{
				if (value != m_sCategoryIconName)
				{
					m_sCategoryIconName = value;
					OnCategoryIconNameChanged(EventArgs.Empty);
				}
			}
		}

		public bool Editable
		{
			get
			{
				return m_fEditable;
			}
			set
			{
				if (value != m_fEditable)
				{
					m_fEditable = value;
					OnEditableChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Public entry point that forwards to the derived class's picker.
		/// </summary>
		public void ToolPickCategory(FormToolbarComponent aToolbarComponent)
		{
			OnToolPickCategory(aToolbarComponent);
		}

		abstract protected void OnToolPickCategory(FormToolbarComponent aToolbarComponent);

		/// <summary>
		/// Returns null when no list is set or the name is not found in it.
		/// </summary>
		protected Category FindCategory(string sFullName)
		{
			Category		aCategory = null;

			if (m_vCategories != null)
			{
				int				iIndex = m_vCategories.FindCategory(sFullName);

				if (iIndex >= 0)
				{
					aCategory = m_vCategories[iIndex];
				}
			}

			return aCategory;
		}

		protected void SelectCategory(Category aCategory)
		{
			Text = aCategory?.FullName;
		}

		#endregion

		#region FormTextBaseComponent implementation
		
		/// <summary>
		/// The icon is updated before the base handling runs, so TextChanged handlers already see
		/// the new CategoryIconName.
		/// </summary>
		protected override void OnTextChanged(EventArgs e)
		{
			_UpdateIcon();

			base.OnTextChanged(e);
		}

		#endregion

		#region Protected Methods
		
		protected virtual void OnCategoriesChanged(EventArgs e)
		{
			CategoriesChanged?.Invoke(this, e);
		}

		protected virtual void OnCategoryIconNameChanged(EventArgs e)
		{
			CategoryIconNameChanged?.Invoke(this, e);
		}

		protected virtual void OnEditableChanged(EventArgs e)
		{
			EditableChanged?.Invoke(this, e);
		}

		#endregion

		#region Private Methods

		private void _UpdateIcon()
		{
			string			sText = Model.Trim(Text);
			Category		aCategory = FindCategory(sText);

			if (aCategory != null)
			{
				CategoryIconName = aCategory.EffectiveIconName;
			}
			else
			{
				CategoryIconName = (sText != null) ? "default" : null;
			}
		}

		#endregion
	}
}
