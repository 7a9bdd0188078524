/*
 * Lists the model's shared category collection for editing. Add and list clicks open a name form
 * through MainActivity, and in multiple choice mode a selection bar shows the checked count next
 * to a delete button. Checking a category also checks all its descendants, and unchecking one
 * unchecks all its ancestors, before the count and toolbar are updated. Delete and reset ask for
 * confirmation, then change the collection and trigger a model-collection refresh; reset refills
 * the collection by importing the Standard.tre app asset.
 */
using System;
using System.IO;
using Android.Content;
using Android.Views;
using Android.Widget;
using Galvira.AppBase;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.Banking
{
	/// <summary>
	/// ViewCategories.
	/// </summary>
	internal sealed class ViewCategories : ViewBase
	// ************************************************
	{
		// ========================================
		// internal
		#region Construction
	
		internal ViewCategories(MainActivity aMainActivity)
			: base(aMainActivity, ViewID.Categories, Resource.Layout.ViewCategories)
		 {
			 // Categories come from the activity's model rather than from an account, and the
			 // aAcct passed to OnSetup is not used.
			 m_vCategories = MainActivity.Model.Categories;
		 }

		#endregion

		// ========================================
		// ViewBase

		protected override void OnSetup(Acct aAcct, ViewGroup aViewLayout)
		{
			// Adding is enabled whatever account is selected.
			EnableAddButton(true);

			// Find controls.
			m_aNumberOfElementsTextView = aViewLayout.FindViewById<TextView>(Resource.Id.NumberOfElements);
			m_aDeleteImageButton = aViewLayout.FindViewById<ImageButton>(Resource.Id.DeleteButton);
			m_aDeleteImageButton.Click += DeleteImageButton_Click;
			m_aResetButton = aViewLayout.FindViewById<Button>(Resource.Id.ResetButton);
			m_aResetButton.Click += ResetButton_Click;
		}


		protected override void OnTeardown()
		{
			m_aAdapter = null;

			m_aNumberOfElementsTextView = null;
			m_aDeleteImageButton.Click -= DeleteImageButton_Click;
			m_aDeleteImageButton = null;
			m_aResetButton.Click -= ResetButton_Click;
			m_aResetButton = null;
		}


		protected override void OnRefresh(bool fFullRefresh)
		{
			// Update list.
			if (fFullRefresh)
			{
				// The adapter is only created on a full refresh, so a partial refresh relies on an
				// earlier full one having set m_aAdapter.
				m_aAdapter = new CategoryListAdapter(MainActivity.LayoutInflater, m_vCategories, Resource.Layout.ViewCategoriesListItem);
				SetListAdapter(m_aAdapter, null);
			}
			else
			{
				m_aAdapter.NotifyDataSetChanged();
			}
		}


		protected override ModelObject OnGetObject(int nPosition)
		{
			return m_aAdapter.GetCategoryAt(nPosition);
		}


		protected override void OnAdd()
		{
			_AddCategory();
		}


		protected override void OnPlusItemClick()
		{
			_AddCategory();
		}


		protected override void OnListItemClick(int nPosition)
		{
			Category aCategory = m_aAdapter.GetCategoryAt(nPosition);

			// The edit form works on the clicked category together with the whole collection, in
			// OkCancel mode, using the name-editing dialog layout.
			CategoryPanel aPanel = new CategoryPanelImpl(m_vCategories);
			MainActivity.ShowForm(6, aPanel,
					aCategory, GetString(Resource.String.CategoryEdit),
					FormMode.OkCancel, Resource.Layout.dialog_edit_name);
		}


		protected override void OnChoiceModeChanged(ChoiceMode nChoiceMode)
		{
			// Update UI.
			if (nChoiceMode == ChoiceMode.Multiple)
			{
				// Only entering multiple choice updates the bar and toolbar; nothing is reset on
				// leaving it.
				_UpdateSelectionBar();
				_UpdateContextToolbar();
			}
		}


		protected override void OnCheckedItemChanged(int nPosition)
		{
			// The cascade runs first, so the count and the delete button reflect the checks it
			// adds or removes.
			_UpdateChildCategories(nPosition);
			_UpdateSelectionBar();
			_UpdateContextToolbar();
		}


		// ========================================
		// internal

		// -----------------------------
		// Event handlers

		void DeleteImageButton_Click(object sender, EventArgs e)
		{
			_DeleteCategories();
		}

		void ResetButton_Click(object sender, EventArgs e)
		{
			_ResetCategories();
		}


		// -----------------------------
		// Categories

		private void _AddCategory()
		{
			// Creare category.
			Category vCategory = new Category(m_vCategories.Model, (string)null);
			
			// The new category starts without a name and is handed to the form in New mode.
			CategoryPanel aPanel = new CategoryPanelImpl(m_vCategories);
			MainActivity.ShowForm(5, aPanel,
					vCategory, GetString(Resource.String.CategoryNew),
					FormMode.New, Resource.Layout.dialog_edit_name);
		}


		private void _DeleteCategories()
		{
			ModelObjectList vCategories = GetCheckedObjects();

			// Check if nothing is selcted.
			if (vCategories == null || vCategories.Count == 0)
			{
				return;
			}


			// Confirm delete.
			BotDialogs.Confirm(MainActivity,
					Resource.String.CategoriesConfirmDelete, (object param0, Android.Content.DialogClickEventArgs param1) =>
					{
						// Delete all checked objects.
						foreach (Category vCategory in vCategories)
						{
							// This runs only when the dialog is confirmed, and deletes the checked
							// objects captured when delete was pressed.
							m_vCategories.DeleteCategory(vCategory);
						}

						MainActivity.Refresh(MainActivity.RefreshReason.ModelCollectionChanged);
					}
			);
		}


		private void _ResetCategories()
		{
			// Confirm reset.
			BotDialogs.Confirm(MainActivity,
					Resource.String.CategoriesConfirmReset, (object param0, Android.Content.DialogClickEventArgs param1) =>
					{
						// Clear categories.
						m_vCategories.Clear();

						// Reset categories.
						try
						{
							// The collection is already cleared before this import. Any exception
							// while opening or importing the asset is caught and ignored, leaving
							// whatever was imported so far, and the refresh below runs in either
							// case.
							using (Stream aStream = App.Singleton.OpenAsset("Standard.tre"))
							{
							   ImportExportTabCategories vImporter = new ImportExportTabCategories();
							   vImporter.ImportCategories(aStream, m_vCategories);
							}
						}
						catch
						{
						}
						
						MainActivity.Refresh(MainActivity.RefreshReason.ModelCollectionChanged);
					}
			);
		}

	   
		// -----------------------------
		// UI

		private void _UpdateSelectionBar()
		{
			// The checked count is passed both to pick the plural form and as its format argument.
			m_aNumberOfElementsTextView.Text
					= MainActivity.Resources.GetQuantityString(Resource.Plurals.TableElementCount, 
							GetCheckedItemCount(), GetCheckedItemCount());
		}


		private void _UpdateChildCategories(int nPosition)
		{
			// Negative positions are ignored.
			if (nPosition < 0 )
			{
				return;
			}

			// Get category at position
			Category aCategory = m_aAdapter.GetCategoryAt(nPosition);

			// A newly checked category checks its whole subtree, and a newly unchecked one
			// unchecks every ancestor, so no checked category keeps an unchecked descendant.
			if (aCategory != null)
			{
				// Check if category is being select or deselected
				if (GetChecked(nPosition) == true)
				{
					// Select all child nodes
					_RecursiveChilds(aCategory);
				}
				else
				{
					// Unselect all parent nodes
					_RecursiveParents(aCategory);
				}
			}
		}


		private void _RecursiveChilds(Category aCategory)
		{
			Category[] vCategories = aCategory.GetChildCategories();

			if (vCategories != null)
			{
				foreach (Category vCategory in vCategories)
				{
					// Descendants are handled depth first, so grandchildren are checked before
					// their own parent's entry.
					if (vCategory.GetChildCategories().Length > 0)
					{
						_RecursiveChilds(vCategory);
					}

					Categories vParent = (Categories)vCategory.Parent;

					if (vParent != null)
					{
						// The index within the parent Categories collection is used as the list
						// position, so this relies on that collection's order matching the
						// adapter's rows.
						SetChecked(vParent.IndexOf(vCategory), true);
					}
				}
			}
		}


		private void _RecursiveParents(Category aCategory)
		{
			// Example: unchecking C under B under A unchecks A, then B; C itself was already
			// unchecked by the user.
			Category vCategory = aCategory.GetParentCategory();

			if (vCategory != null)
			{
				// The recursion reaches the topmost ancestor first, so entries are unchecked from
				// the top down as it returns.
				if (vCategory.ParentCount > 0)
				{
					_RecursiveParents(vCategory);
				}

				Categories vParent = (Categories)vCategory.Parent;

				if (vParent != null)
				{
					SetChecked(vParent.IndexOf(vCategory), false);
				}
			}
		}


		private void _UpdateContextToolbar()
		{
			int nCheckedObject = GetCheckedItemCount();

			bool fAnyChecked = nCheckedObject > 0;

			// Delete is enabled only while at least one row is checked.
			EnableToolbarButton(m_aDeleteImageButton, fAnyChecked, true);
		}
		#region Members

		/// <summary>
		/// The model's shared collection; edits, deletes and resets all act on it directly.
		/// </summary>
		private Categories m_vCategories;

		private CategoryListAdapter m_aAdapter;

		private TextView m_aNumberOfElementsTextView;
		private ImageButton m_aDeleteImageButton;
		private Button m_aResetButton;

		#endregion
	}
}
