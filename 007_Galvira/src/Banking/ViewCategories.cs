/*
 * Shows the model's categories as a checkable list and sends add, edit, delete, clear and reset
 * actions to the main activity's Payments handler. OnSetup builds a CategoriesView over the model
 * and a CategoryListAdapter over a CategoryList made from the categories. Each time the view
 * raises Changed, the adapter gets a new CategoryList, and the empty text and the Clear menu item
 * are refreshed. Checking a row also checks every descendant listed, and unchecking a row unchecks
 * every listed ancestor. OnTeardown unsubscribes from and disposes the model view.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Content.Res;
using Android.Views;
using Android.Widget;

using Galvira.FinModel;
using Galvira.Forms;
using Galvira.BankingForms;
using Galvira.Android;

namespace Galvira.Banking
{
public sealed class ViewCategories: ViewBase
{
// public methods

    public
    ViewCategories(IMainActivityLegacy aMainActivity): base(aMainActivity, ViewID.Categories, Resource.Layout.viewcategories)
    {
    }

    protected override void
    OnSetup(ViewGroup aViewLayout)
    {
        Model aModel;

        aModel = ModelSession.Singleton.Model;
        // Kept as a field because ViewModel_Changed and the menu state rebuild from this same
        // collection later.
        m_vCategories = aModel.Categories;

        m_aModelView = new CategoriesView(aModel);
        m_aModelView.Changed += ViewModel_Changed;

        // The adapter takes its own CategoryList wrapper, so later model changes reach it only
        // through SetCategories in ViewModel_Changed.
        m_aAdapter = new CategoryListAdapter(new CategoryList(m_vCategories), CategoryIconSource, null);
        SetListAdapter(m_aAdapter);
        SetEmptyText(m_aModelView.EmptyText);

        EnablePrint(true);

        m_aClearMenuItem = AddMenuItem(GetString(Resource.String.viewcategories_clearmenuitem), MENUITEM_CLEAR, 0);
        // Clear starts disabled on an empty collection; ViewModel_Changed re-evaluates it after
        // each change.
        m_aClearMenuItem.SetEnabled(!m_vCategories.IsEmpty);

        String[] asCatalogs = m_vCategories.GetCatalogs();

        // A Reset item is added only when GetCatalogs returns a non-empty array; null or zero
        // length adds none, and this is not checked again on later changes.
        if (asCatalogs != null && asCatalogs.Length > 0)
        {
            AddMenuItem(GetString(Resource.String.viewcategories_resetmenuitem), MENUITEM_RESET, 0);
        }
    }

    public override IModelObjectView
    ModelView
    {
        get { return m_aModelView; }
    }

    protected override void
    OnTeardown()
    {
        if (m_aModelView != null)
        {
            m_aModelView.Changed -= ViewModel_Changed;
            m_aModelView.Dispose();
            m_aModelView = null;
        }

        m_aAdapter = null;
        m_aClearMenuItem = null;
    }

    protected override ModelObject
    OnGetObject(int nPosition)
    {
        return m_aAdapter.GetCategoryAt(nPosition);
    }

    protected override void
    OnAdd()
    {
        _AddCategory();
    }

    protected override void
    OnDelete()
    {
        _DeleteCategories();
    }

    protected override void
    OnListItemClick(int nPosition)
    {
        Category aCategory = m_aAdapter.GetCategoryAt(nPosition);

        if (aCategory != null)
        {
            MainActivity.Payments.ShowCategory(aCategory, FormMode.Edit);
        }
    }

    protected override void
    OnCheckedItemChanged(int nPosition)
    {
        // Positions outside the adapter skip the cascade, but the base handler below still runs
        // for them.
        if (nPosition >= 0 && nPosition < m_aAdapter.Count)
        {
            bool fChecked = GetChecked(nPosition);
            Category vSelectedCategory = m_aAdapter.GetCategoryAt(nPosition);

            if (vSelectedCategory != null)
            {
                if (fChecked)
                {
                    // A check spreads down to the children and an uncheck spreads up to the
                    // parents.
                    _RecursiveCheckChilds(vSelectedCategory);
                }
                else
                {
                    _RecursiveUncheckParents(vSelectedCategory);
                }
            }
        }

        base.OnCheckedItemChanged(nPosition);
    }

    protected override void
    OnMenuItemClick(int nItemId)
    {
        switch (nItemId)
        {
        case MENUITEM_CLEAR:
            _DeleteAllCategories();
            break;

        case MENUITEM_RESET:
            _ResetCategories();
            break;
        }
    }

    private void
    ViewModel_Changed(Object sender, EventArgs e)
    {
        // A new CategoryList is built from the live collection on every change.
        m_aAdapter.SetCategories(new CategoryList(m_vCategories));
        SetEmptyText(m_aModelView.EmptyText);
        m_aClearMenuItem.SetEnabled(!m_vCategories.IsEmpty);
    }

    private void
    _AddCategory()
    {
        // Creates a Category with PseudoCategories.None for the model and opens it in the edit
        // form; nothing is inserted into the list here.
        Category aCategory = new Category(m_vCategories.Model, PseudoCategories.None);

        MainActivity.Payments.ShowCategory(aCategory, FormMode.Edit);
    }

    private void 
    _DeleteCategories()
    {
        ModelObjectList aCheckedObjects = GetCheckedObjects();

        if (aCheckedObjects != null && aCheckedObjects.Count != 0)
        {
            // The lambda that unchecks every row is handed to DeleteCategories to run as its
            // callback.
            MainActivity.Payments.DeleteCategories(aCheckedObjects.ToTypedArray<Category>(), () => CheckAll(false));
        }
    }

    private void
    _DeleteAllCategories()
    {
        MainActivity.Payments.DeleteAllCategories();
    }

    private void
    _ResetCategories()
    {
        MainActivity.Payments.ResetCategories();
    }

    private void
    _RecursiveCheckChilds(Category aCategory)
    {
        // Depth first: grandchildren are checked before their parent child row. For A > B > C,
        // checking A recurses into B, checks C, then checks B.
        CategoryList categorylist = m_aAdapter.GetChildCategories(aCategory);

        if (categorylist != null)
        {
            foreach (Category childCategory in categorylist)
            {
                if (m_aAdapter.HasChildCategories(childCategory))
                {
                    _RecursiveCheckChilds(childCategory);
                }

                int nCategoryPos = m_aAdapter.GetCategoryPosition(childCategory.FullName);
                // Rows are found by FullName; a negative position means the category is not in the
                // list, so it is skipped.
                if (nCategoryPos >= 0)
                {
                    SetChecked(nCategoryPos, true);
                }
            }
        }
    }

    private void
    _RecursiveUncheckParents(Category aCategory)
    {
        // Recursion reaches the top ancestor before any SetChecked call, so ancestors are
        // unchecked from the root down. For A > B > C, unchecking C recurses from B up to A,
        // unchecks A, then unchecks B.
        Category parentCategory = aCategory.GetParentCategory();
        if (parentCategory != null)
        {
            // ParentCount of zero means the parent is a top-level category, which ends the
            // recursion.
            if (parentCategory.ParentCount > 0)
            {
                _RecursiveUncheckParents(parentCategory);
            }

            int nParentPos = m_aAdapter.GetCategoryPosition(parentCategory.FullName);

            if (nParentPos >= 0)
            {
                 SetChecked(nParentPos, false);
            }
        }
    }

// private fields

    private CategoriesView        m_aModelView;
    private Categories            m_vCategories;
    private CategoryListAdapter   m_aAdapter;
    private IMenuItem             m_aClearMenuItem;

    /// <summary>
    /// Menu item ids that OnMenuItemClick switches on.
    /// </summary>
    private const int             MENUITEM_CLEAR = 100;
    private const int             MENUITEM_RESET = 101;

} // ViewCategories
} // Galvira.Banking
