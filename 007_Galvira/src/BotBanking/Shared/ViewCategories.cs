/*
 * Shows the model's categories as a checkable list and routes editing, deletion and the clear,
 * apply and reset commands to MainActivity.Payments. OnSetup builds a CategoriesView over the
 * session model, subscribes to its Changed event and fills a CategoryListAdapter from it. After
 * that, ViewModel_Changed alone keeps the adapter, the empty text and the Clear item up to date.
 * Checking a row also checks all of its descendants, and unchecking a row unchecks its ancestors,
 * so a checked parent never has an unchecked child. OnTeardown unsubscribes and disposes the model
 * view before dropping the adapter and menu item.
 */
using System;
using Android.Views;
using Android.Widget;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.BankingForms;
using Galvira.BankingViews;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;

namespace Galvira.BotBanking.Shared
{
	//---------------------------------------------------------------------------
	public sealed class ViewCategories : ViewBase
	{
		#region Construction

		//-----------------------------------------------------------------------
		public ViewCategories(IMainActivityLegacy aMainActivity)
			: base(aMainActivity, ViewID.Categories, Resource.Layout.viewcategories)
		{
		}

		#endregion

		#region Overrides

		//-----------------------------------------------------------------------
		protected override void OnSetup(ViewGroup aViewLayout)
		{
			ModelSession oSession = ModelSession.Singleton;
			Model oModel = oSession.Model;
			
			// Cached so ViewModel_Changed can read IsEmpty without going back through the session.
			m_vCategories = oModel.Categories;
			m_aModelView = new CategoriesView(oModel);
			m_aModelView.Changed += new EventHandler<EventArgs>(ViewModel_Changed);

			// The adapter starts from the model view's current list; the icon source is this
			// view's CategoryIconSource and the third argument is null.
			m_aAdapter = new CategoryListAdapter(m_aModelView.GetCategoryList(), CategoryIconSource, null);
			SetListAdapter(m_aAdapter, false);
			SetEmptyText(m_aModelView.EmptyText);

			this.EnablePrint(true);

			// Menu
			m_aClearMenuItem = AddMenuItem(GetString(Resource.String.viewcategories_clearmenuitem), (int)ViewMenuItemID.viewcategories_clear, 0);
			// Clear is enabled only while the collection has entries; ViewModel_Changed
			// re-evaluates this after every change.
			m_aClearMenuItem.SetEnabled(!m_vCategories.IsEmpty);

			AddMenuItem(GetString(Resource.String.viewcategories_applymenuitem), (int)ViewMenuItemID.viewcategories_apply, 0);

			// The Reset item is added only when at least one catalog exists, and this is decided
			// once at setup, not on later changes.
			string[] rgCatalogs = m_vCategories.GetCatalogs();
			if (rgCatalogs != null && rgCatalogs.Length > 0)
			{
				AddMenuItem(GetString(Resource.String.viewcategories_resetmenuitem), (int)ViewMenuItemID.viewcategories_reset, 0);
			}
		}

		//-----------------------------------------------------------------------
		public override IModelObjectView ModelView
		{
			get
			{
				return m_aModelView;
			}
		}

		//-----------------------------------------------------------------------
		protected override void OnTeardown()
		{
			// Unsubscribe before Dispose and before the fields below are nulled, because
			// ViewModel_Changed dereferences m_aAdapter and m_aClearMenuItem and would throw on a
			// late event; removal with a new delegate works because delegates compare by target
			// and method.
			if (m_aModelView != null)
			{
				m_aModelView.Changed -= new EventHandler<EventArgs>(ViewModel_Changed);
				m_aModelView.Dispose();
				m_aModelView = null;
			}

			m_aAdapter = null;
			m_aClearMenuItem = null;
		}

		//-----------------------------------------------------------------------
		protected override ModelObject OnGetObject(int nPosition)
		{
			return m_aAdapter.GetCategoryAt(nPosition);
		}

		//-----------------------------------------------------------------------
		protected override void OnAdd()
		{
			_AddCategory();
		}

		//-----------------------------------------------------------------------
		protected override void OnDelete()
		{
			_DeleteCategories();
		}
		
		//-----------------------------------------------------------------------
		protected override void OnListItemClick(int nPosition)
		{
			// A null result means the position holds no category, so no form is opened.
			Category oCategory = m_aAdapter.GetCategoryAt(nPosition);
			if (oCategory != null)
			{
				MainActivity.Payments.ShowCategory(oCategory, FormMode.Change);
			}
		}

		//-----------------------------------------------------------------------
		protected override void OnCheckedItemChanged(int nPosition)
		{
			// Out-of-range positions skip the hierarchy cascade but are still passed on to the
			// base class below.
			if (nPosition >= 0 && nPosition < m_aAdapter.Count)
			{
				bool bChecked = GetChecked(nPosition);
				Category oCategory = m_aAdapter.GetCategoryAt(nPosition);
				if (oCategory != null)
				{
					// Example with A above B above C: checking A checks B and C, while unchecking
					// C unchecks B and then A.
					if (bChecked)
					{
						_RecursiveCheckChilds(oCategory);
					}
					else
					{
						_RecursiveUncheckParents(oCategory);
					}
				}
			}

			// Always runs, whether or not the cascade ran, so the base class sees every change.
			base.OnCheckedItemChanged(nPosition);
		}

		//-----------------------------------------------------------------------
		protected override void OnMenuItemClick(int nItemId)
		{
			// IDs that match none of the three cases are ignored and not passed to the base class.
			switch ((ViewMenuItemID)nItemId)
			{
				case ViewMenuItemID.viewcategories_clear:
					MainActivity.Payments.DeleteAllCategories();
					break;

				case ViewMenuItemID.viewcategories_apply:
					MainActivity.Payments.ApplyCategories();
					break;

				case ViewMenuItemID.viewcategories_reset:
					MainActivity.Payments.ResetCategories();
					break;
			}
		}

		//-----------------------------------------------------------------------
		#endregion

		#region Model Events

		//-----------------------------------------------------------------------
		private void ViewModel_Changed(object sender, EventArgs e)
		{
			// The list, the empty text and the Clear item's enabled state are refreshed together,
			// so they always reflect the same model state.
			m_aAdapter.SetCategories(m_aModelView.GetCategoryList());
			SetEmptyText(m_aModelView.EmptyText);
			m_aClearMenuItem.SetEnabled(!m_vCategories.IsEmpty);
		}

		//-----------------------------------------------------------------------
		#endregion

		#region Implementation

		//-----------------------------------------------------------------------
		private void _AddCategory()
		{
			// The model view creates the category and it is opened straight away in a Change-mode
			// form.
			Category aCategory = m_aModelView.NewCategory(null);
			MainActivity.Payments.ShowCategory(aCategory, FormMode.Change);
		}

		//-----------------------------------------------------------------------
		private void _DeleteCategories()
		{
			ModelObjectList aModelObjectList = GetCheckedObjects();
			// With nothing checked there is nothing to delete, so the call returns before reaching
			// Payments.
			if (aModelObjectList == null || aModelObjectList.Count == 0)
			{
				return;
			}

			// The checks are cleared only in the callback, so they stay set until DeleteCategories
			// invokes it.
			MainActivity.Payments.DeleteCategories
				(
				aModelObjectList.ToTypedArray<Category>(),
				() => { CheckAll(false); }
				);
		}

		//-----------------------------------------------------------------------
		private void _RecursiveCheckChilds(Category aCategory)
		{
			// Depth-first: a child's own descendants are checked before the child itself, and rows
			// are found by FullName.
			CategoryList aChildCategories = m_aAdapter.GetChildCategories(aCategory);
			if (aChildCategories != null)
			{
				foreach (Category oChildCategory in aChildCategories)
				{
					if (m_aAdapter.HasChildCategories(oChildCategory))
					{
						_RecursiveCheckChilds(oChildCategory);
					}

					int iPos = m_aAdapter.GetCategoryPosition(oChildCategory.FullName);
					// A category missing from the adapter (position below zero) is not checked,
					// but its descendants were already visited above.
					if (iPos >= 0)
					{
						SetChecked(iPos, true);
					}
				}
			}
		}

		//-----------------------------------------------------------------------
		private void _RecursiveUncheckParents(Category aCategory)
		{
			// Recursion goes up first, so the topmost ancestor is unchecked before the nearer
			// ones; it stops when a parent reports ParentCount of zero.
			Category oParentCategory = aCategory.GetParentCategory();
			if (oParentCategory != null)
			{
				if (oParentCategory.ParentCount > 0)
				{
					_RecursiveUncheckParents(oParentCategory);
				}

				int iPos = m_aAdapter.GetCategoryPosition(oParentCategory.FullName);
				if (iPos >= 0)
				{
					SetChecked(iPos, false);
				}
			}
		}

		//-----------------------------------------------------------------------
		#endregion

		#region Fields

		private CategoriesView		m_aModelView = null;

		/// <summary>
		/// Source of the IsEmpty flag for the Clear item and of the catalog list that decides
		/// whether Reset is offered.
		/// </summary>
		private Categories 			m_vCategories = null;
		private CategoryListAdapter m_aAdapter = null;
		private IMenuItem			m_aClearMenuItem = null;

		#endregion
	}
}
