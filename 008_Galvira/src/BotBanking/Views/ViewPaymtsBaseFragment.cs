/*
 * Base for payment list fragments that adds a pick-category item to the multi-select action bar.
 * While rows are checked, the action mode title shows the count and summed amount of the checked
 * payments. The ViewID passed in by a subclass decides whether the categorizer pseudo-category is
 * offered. Subclasses must call SetupContextBar to add the menu item; until they do, the field
 * stays null and enabling it is skipped.
 */
using System;
using Android.OS;
using Android.Views;

using Galvira.FinModel;
using Galvira.BankingForms;


using Resource = Galvira.BotBanking.Resource;

namespace Galvira.BotBanking.Views {
	// ViewPaymtsBaseFragment
	public abstract class ViewPaymtsBaseFragment : ViewBaseFragment {
	// Base

		public const int MENUID_ACTIONMODE_PICKCATEGORY = 100;

		protected ViewPaymtsBaseFragment(ViewID nViewID, int nLayoutResID)
			: base(nLayoutResID) {
			m_nViewID = nViewID;
			}

		protected void SetupContextBar() {
			m_aPickCategoryMenuItem = AddContextMenuItem(GetString(Resource.String.viewpaymtsbase_tool_category), MENUID_ACTIONMODE_PICKCATEGORY, Resource.Drawable.ic_menu_category);
			}

		/// <summary>
		/// Only the pick-category id is handled here; any other id falls through to the base.
		/// </summary>
		public override Boolean OnActionItemsClicked(ActionMode aActionMode, Int32[] vnItemPositions, Int32 nMenuItemID) {
			if(nMenuItemID == MENUID_ACTIONMODE_PICKCATEGORY) {
				ModelObjectList vMobs = GetObjects(vnItemPositions);
				_PickCategory(vMobs);

				return true;
				}

			return base.OnActionItemsClicked(aActionMode, vnItemPositions, nMenuItemID);
			}

		public override void OnItemCheckedStateChanged(ActionMode aActionMode, Int32 nPosition, Int64 nID, Boolean fChecked) {
			Decimal nAmount = 0;
			int nMaxDecimals = 0;

			ModelObjectList vMobs = GetCheckedObjects();
			Int32 nCheckCount = vMobs.Count;
			// The foreach casts each checked object to Paymt, so every checked object must be a
			// Paymt. The amount uses the largest CurrencyDecimals found: 1.50 with 2 decimals plus
			// 3 with 0 decimals gives a total of 4.5 formatted with 2 decimals.
			foreach(Paymt aPaymt in vMobs) {
				nAmount += aPaymt.DecValue;

				if(aPaymt.CurrencyDecimals > nMaxDecimals)
					nMaxDecimals = aPaymt.CurrencyDecimals;
				}

			aActionMode.Title = nCheckCount.ToString() + " / " + ModelAmount.FormatAmount(nAmount, nMaxDecimals);

			// Enable context menu items
			if(m_aPickCategoryMenuItem != null)
				m_aPickCategoryMenuItem.SetEnabled(nCheckCount > 0);
			}

		void _PickCategory(ModelObjectList vMobs) {
			String sCategory = null;
			String sCategorizerSuggest = null;
			ICategorizableObject aCategorizableObject = null;
			// A current category is preselected only when exactly one object is selected and it is
			// categorizable; with several objects selected nothing is preselected.
			if(vMobs.Count == 1) {
				aCategorizableObject = vMobs[0] as ICategorizableObject;
				sCategory = aCategorizableObject?.UserCategory;
				}

			PseudoCategories nPseudos = PseudoCategories.Suggested;
			// Only the Inbox view can offer a categorizer suggestion, and only for a single
			// statement entry. The categorizer pseudo-category is added when such a suggestion
			// exists or when several rows are selected.
			if(m_nViewID == ViewID.Inbox) {
				AcctStmtEntry aStmtEntry = aCategorizableObject as AcctStmtEntry;
				sCategorizerSuggest = aStmtEntry?.SuggestCategory();

				// Apply pseudo to categorizer
				if(sCategorizerSuggest != null || vMobs.Count > 1) {
					nPseudos |= PseudoCategories.Categorizer;
					}
				}

			// The chosen category is applied to every selected object before the action mode is
			// closed.
			CategoryPickerDialog.Show(Activity, ModelSession.Singleton.Model.Categories.GetCategories(nPseudos, sCategorizerSuggest, false), CategoryIconSource, sCategory, (ssender, e) => {
				FinModel.Util.SelectCategory(vMobs, e.Category);
				FinishActionMode();
				});
			}

		// Attributes
		ViewID m_nViewID;
		IMenuItem m_aPickCategoryMenuItem;
		}
	}
