/*
 * Shows the model's categories as a checkable list. Tapping a row opens that category, the
 * floating button opens a new one, and two menu items clear or reset all categories. A
 * CategoriesView over the shared model raises Changed, and the handler rebuilds the adapter's
 * category list and the empty text. Deleting goes through Payments with the selected categories.
 * Checking a row also checks all its descendants, and unchecking it unchecks all its ancestors,
 * with a flag keeping those programmatic checks from cascading again.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using Galvira.BankingForms;
using Galvira.FinModel;

namespace Galvira.Banking.Views
{
    public class ViewCategoriesFragment :
        ViewBaseFragment,
        AbsListView.IMultiChoiceModeListener
    {
        #region Constants

        /// <summary>
        /// Ids above the base class's VIEWBASE value so they do not clash with the base menu ids.
        /// </summary>
        private const int MENUID_CLEAR = 101;
        private const int MENUID_RESET = 102;

        #endregion
        #region Members

        private CategoriesView m_aModelView;
        private CategoryListAdapter m_aAdapter;

        /// <summary>
        /// Set while the helpers call SetItemChecked, which re-enters OnItemCheckedStateChanged.
        /// </summary>
        private bool m_fSelfCheck; // prevent recursion in OnItemCheckedStateChanged

        #endregion
        #region Constructors

        public ViewCategoriesFragment()
            : base(Resource.Layout.viewcategories_fragment)
        {
        }

        #endregion
        #region Methods - Overrides

        protected override IModelObjectView OnBankingCreateView(View aFragmentView, Bundle aSavedInstanceState)
        {
            // The model view's Changed event is unsubscribed and the view disposed in
            // OnBankingDestroyView.
            m_aModelView = new CategoriesView(ModelSession.Singleton.Model);
            m_aModelView.Changed += ModelView_Changed;
            m_aAdapter = new CategoryListAdapter(new CategoryList(m_aModelView.Model.Categories), this.CategoryIconSource);
            this.ListView.Adapter = m_aAdapter;

            // Enables multi-select without a print item; the menu items below are added with no
            // icon (0).
            EnableActionMode(false);
            this.SetEmptyText(m_aModelView.EmptyText);

            this.AddMenuItem(GetString(Resource.String.viewcategories_clearmenuitem), MENUID_CLEAR, 0);
            this.AddMenuItem(GetString(Resource.String.viewcategories_resetmenuitem), MENUID_RESET, 0);

            return m_aModelView;
        }

        protected override void OnBankingDestroyView()
        {
            if (m_aModelView != null)
            {
                m_aModelView.Changed -= ModelView_Changed;
                m_aModelView.Dispose();
                m_aModelView = null;
            }
            m_aAdapter = null;
        }

        /// <summary>
        /// Positions that the adapter maps to no category are ignored.
        /// </summary>
        protected override void OnBankingListViewItemClick(int nPosition)
        {
            // see which category element was selected
            Category aSelectedCategory = m_aAdapter.GetCategoryAt(nPosition);
            if (aSelectedCategory != null)
            {
                Payments?.ShowCategory(aSelectedCategory, FormMode.View);
            }
        }

        protected override void OnBankingFABClick()
        {
            Category aNewCategory = new Category(ModelSession.Singleton.Model, 0 /* no pseudo category for this */);
            // The new category is shown in view mode, the same as an existing one.
            Payments?.ShowCategory(aNewCategory, FormMode.View);
        }

        protected override bool OnBankingMenuItemClick(int nItemID)
        {
            switch (nItemID)
            {
                case MENUID_CLEAR:
                    Payments?.DeleteAllCategories();
                    return true;
                case MENUID_RESET:
                    Payments?.ResetCategories();
                    return true;
                default:
                    return false;
            }
        }

        protected override ModelObject OnBankingGetObjectAt(int nPosition)
        {
            return m_aAdapter.GetCategoryAt(nPosition);
        }

        /// <summary>
        /// Builds a Category array from the adapter instead of going through GetObjects. The action
        /// mode is finished from the callback given to DeleteCategories; if Payments is null
        /// nothing happens, but true is still returned.
        /// </summary>
        public override bool OnDeleteItems(ActionMode aActionMode, int[] vnItemPositions)
        {
            int nCount = vnItemPositions.Length;
            Category[] vSelectedCategories = new Category[nCount];
            for (int i = 0; i < nCount; i++)
            {
                vSelectedCategories[i] = m_aAdapter.GetCategoryAt(vnItemPositions[i]);
            }

            Payments?.DeleteCategories(vSelectedCategories, () =>
            {
                // leave action mode after deletions
                aActionMode.Finish();
            });

            return true;
        }

        public override void OnItemCheckedStateChanged(ActionMode aActionMode, int nPosition, long nID, bool fChecked)
        {
            // first call base implementation
            base.OnItemCheckedStateChanged(aActionMode, nPosition, nID, fChecked);

            // Nested calls raised by the helpers' SetItemChecked skip this block, so only the row
            // the user changed triggers propagation.
            if (!m_fSelfCheck)
            {
                // now also process tree check logic

                // get selected Category from adapter
                Category aCategory = m_aAdapter.GetCategoryAt(nPosition);
                if (aCategory != null)
                {
                    m_fSelfCheck = true;

                    // checking checks all child nodes, unchecking unchecks all parent nodes
                    if (fChecked)
                    {
                        _RecursiveCheckChilds(aCategory);
                    }
                    else
                    {
                        _RecursiveUncheckParents(aCategory);
                    }

                    m_fSelfCheck = false;
                }
            }
        }

        #endregion
        #region EventHandlers

        /// <summary>
        /// Rebuilds the list from the shared model, not from the sender, and refreshes the empty
        /// text.
        /// </summary>
        void ModelView_Changed(object sender, EventArgs e)
        {
            m_aAdapter.SetCategories(new CategoryList(ModelSession.Singleton.Model.Categories));
            SetEmptyText(m_aModelView.EmptyText);
        }

        #endregion
        #region Helpers

        /// <summary>
        /// Depth-first: a child with children of its own has its subtree checked before it is
        /// checked itself. Rows are found by FullName, and a name with no row (position below 0) is
        /// skipped.
        /// </summary>
        private void _RecursiveCheckChilds( Category aCategory )
        {
            // get child categories
            CategoryList aChildCategoryList = m_aAdapter.GetChildCategories( aCategory );
            if ( aChildCategoryList != null )
            {
                foreach ( Category aChildCategory in aChildCategoryList )
                {
                    // recursive
                    if ( m_aAdapter.HasChildCategories( aChildCategory ) )
                    {
                        _RecursiveCheckChilds( aChildCategory );
                    }

                    // obtain position of category by category name
                    int nPosition = m_aAdapter.GetCategoryPosition( aChildCategory.FullName );
                    if ( nPosition >= 0 )
                    {
                        // check item
                        this.ListView.SetItemChecked( nPosition, true );
                    }
                }
            }
        }

        /// <summary>
        /// Recurses before unchecking, so the top-most ancestor is unchecked first and the direct
        /// parent last; a category without a parent changes nothing.
        /// </summary>
        private void _RecursiveUncheckParents(Category aCategory)
        {
            // get parent category
            Category aParentCategory = aCategory.GetParentCategory();
            if (aParentCategory != null)
            {
                // recursive
                if (aParentCategory.ParentCount > 0)
                {
                    _RecursiveUncheckParents(aParentCategory);
                }

                // obtain position of category by category name
                int nPosition = m_aAdapter.GetCategoryPosition(aParentCategory.FullName);
                if (nPosition >= 0)
                {
                    // uncheck item
                    this.ListView.SetItemChecked(nPosition, false);
                }
            }
        }

        #endregion
    }
}
