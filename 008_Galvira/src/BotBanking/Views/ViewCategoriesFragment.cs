/*
 * Shows the model session's categories in a multi-select list. A row click or the FAB opens a
 * category form through Payments, and three toolbar items clear, apply or reset categories.
 * Checking a category also checks its descendants, while unchecking it unchecks its ancestors. The
 * m_fSelfCheck flag stops the list's own check callbacks from recursing during those cascades.
 * When the model view reports a change, the adapter and empty text are refreshed.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Webkit;

using AndroidX.Fragment.App;
using AndroidX.AppCompat;
using AndroidX.AppCompat.Widget;

using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.Forms;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;

namespace Galvira.BotBanking.Views
{
	//--------------------------------------------------------------------------
	/// <summary>
	/// CategoriessView simple class
	/// </summary>
	public class ViewCategoriesFragment : ViewBaseFragment,
		AbsListView.IMultiChoiceModeListener, ActionMode.ICallback
	{
		/// <summary>
		/// These IDs are above the base's 1 to 3, so OnMenuItemClick passes them to
		/// OnBankingMenuItemClick rather than treating them as reload or help.
		/// </summary>
		private const int							MENUID_CLEAR		= 101;
		private const int							MENUID_APPLY		= 102;
		private const int							MENUID_RESET		= 103;

		//----------------------------------------------------------------------
		public ViewCategoriesFragment() : base(Resource.Layout.viewcategories_fragment)
		{
		}

		//======================================================================
		protected override IModelObjectView OnBankingCreateView(View aFragmentView,
			Bundle aSavedInstanceState)
		{
			// Kept here with its concrete type and also returned to the base, which makes the
			// base's delete and object lookup active.
			m_aModelView = new CategoriesView(ModelSession.Singleton.Model);
			m_aModelView.Changed += ModelView_Changed;

			// Create list adapter
			m_aAdapter = new CategoryListAdapter(m_aModelView.GetCategoryList(), CategoryIconSource, null);
			ListView.Adapter = m_aAdapter;
			// False leaves Print out of the action mode menu.
			EnableActionMode(false);

			SetEmptyText(m_aModelView.EmptyText);
			// An icon of 0 adds these items without an icon.
			AddMenuItem(GetString(Resource.String.viewcategories_clearmenuitem), MENUID_CLEAR, 0);
			AddMenuItem(GetString(Resource.String.viewcategories_applymenuitem), MENUID_APPLY, 0);
			AddMenuItem(GetString(Resource.String.viewcategories_resetmenuitem), MENUID_RESET, 0);
			return m_aModelView;
		}

		//----------------------------------------------------------------------
		protected override void OnBankingDestroyView()
		{
			// Unhooking before Dispose stops Changed from reaching a released adapter.
			if (m_aModelView != null)
			{
				m_aModelView.Changed -= ModelView_Changed;
				m_aModelView.Dispose();
				m_aModelView = null;
			}

			m_aAdapter = null;
		}

		//----------------------------------------------------------------------
		protected override void OnBankingListViewItemClick(int nPosition)
		{
			// Get clicked category
			Category aCategory = m_aAdapter.GetCategoryAt(nPosition);

			// The null check skips positions where the adapter returns no category.
			if (aCategory != null)
			{
				// Order display to view category
				Payments?.ShowCategory(aCategory, FormMode.Edit);
			}
		}

		//----------------------------------------------------------------------
		protected override void OnBankingFABClick()
		{
			// Create new category
			Category aCategory = m_aModelView.NewCategory(null);
			// Order display to add/edit category
			Payments?.ShowCategory(aCategory, FormMode.Edit);
		}

		//----------------------------------------------------------------------
		protected override bool OnBankingMenuItemClick(int nItemID)
		{
			// Unknown IDs return false, so the base reports them as not handled.
			switch (nItemID)
			{
				//--------------------------------------------------------------
				case MENUID_CLEAR:
					Payments?.DeleteAllCategories();
					return true;

				//--------------------------------------------------------------
				case MENUID_APPLY:
					Payments?.ApplyCategories();
					return true;

				//--------------------------------------------------------------
				case MENUID_RESET:
					Payments?.ResetCategories();
					return true;

				//--------------------------------------------------------------
				default:
					return false;
			}
		}

		//----------------------------------------------------------------------
		protected override ModelObject OnBankingGetObjectAt(int nPosition)
		{
			// Used by the base's GetObjects; this class's own delete builds its array from the
			// adapter directly.
			return m_aAdapter.GetCategoryAt(nPosition);
		}

		//----------------------------------------------------------------------
		public override bool OnDeleteItems(ActionMode aActionMode, int[] vnItemPositions)
		{
			// Build array of list items selected by user
			int nCount = vnItemPositions.Length;
			// One slot per checked position, filled in the same order.
			Category[] vSelectedCategories = new Category[nCount];

			for (int i = 0; i < nCount; i++)
			{
				vSelectedCategories[i] = m_aAdapter.GetCategoryAt(vnItemPositions[i]);
			}

			// Delete selected categories
			Payments?.DeleteCategories(vSelectedCategories, () => { aActionMode.Finish(); });
			// True is returned even when Payments is null. Otherwise the mode ends through the
			// callback given to DeleteCategories.
			return true;
		}

		//----------------------------------------------------------------------
		public override void OnItemCheckedStateChanged(ActionMode aActionMode,
			int nPosition, long nID, bool fChecked)
		{
			// The base updates the title with the checked count first.
			base.OnItemCheckedStateChanged(aActionMode, nPosition, nID, fChecked);

			// SetItemChecked inside the cascades fires this callback again. The flag makes those
			// nested calls only update the title.
			if (!m_fSelfCheck)
			{
				Category aCategory = m_aAdapter.GetCategoryAt(nPosition);
				if (aCategory != null)
				{
					// Set only for the cascade and reset right after, so the next user check
					// cascades again.
					m_fSelfCheck = true;
					if (fChecked)
					{
						// A checked parent category also checks all of its child
						// categories.
						 _RecursiveCheckChilds(aCategory);
					}
					else
					{
						// Order unselected parent categories to be unchecked...
						_RecursiveUncheckParents(aCategory);
					}
					m_fSelfCheck = false;
				}
			}
		}

		//======================================================================
		private void ModelView_Changed(object sender, EventArgs e)
		{
			// Update adapter
			m_aAdapter.SetCategories(m_aModelView.GetCategoryList());
			// The empty text is refreshed too, since the list may have become empty or filled.
			SetEmptyText(m_aModelView.EmptyText);
		}

		//----------------------------------------------------------------------
		private void _RecursiveCheckChilds(Category aCategory)
		{
			// Depth-first: a child's descendants are checked before the child itself.
			CategoryList aChildList = m_aAdapter.GetChildCategories(aCategory);
			if (aChildList != null)
			{
				foreach (Category aChild in aChildList)
				{
					// Recursive case
					if (m_aAdapter.HasChildCategories(aChild))
					{
						_RecursiveCheckChilds(aChild);
					}

					// Display result for user
					int nPos = m_aAdapter.GetCategoryPosition(aChild.FullName);
					// A negative position means the category is not in the adapter, so there is
					// nothing to check on screen.
					if (nPos >= 0)
					{
						ListView.SetItemChecked(nPos, true);
					}
				}
			}
		}

		//----------------------------------------------------------------------
		private void _RecursiveUncheckParents(Category aCategory)
		{
			// Uncheck parents recursively...
			Category aParent = aCategory.GetParentCategory();
			// Walks upward; ParentCount above zero means the parent has a parent of its own. For A
			// > B > C, unchecking C recurses from B to A, so A is unchecked first and then B.
			if (aParent != null)
			{
				// Recursive case
				if (aParent.ParentCount > 0)
				{
					_RecursiveUncheckParents(aParent);
				}

				// Display result for user
				int nPos = m_aAdapter.GetCategoryPosition(aParent.FullName);
				if (nPos >= 0)
				{
					ListView.SetItemChecked(nPos, false);
				}
			}
		}

		//======================================================================
		private	CategoryListAdapter			m_aAdapter				= null;

		private	CategoriesView				m_aModelView			= null;

		/// <summary>
		/// Guards against re-entry while the cascades call SetItemChecked.
		/// </summary>
		private bool						m_fSelfCheck			= false;
	}
}
