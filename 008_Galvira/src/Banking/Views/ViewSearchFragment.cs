using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Runtime;

//
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.BankingForms;
using Galvira.Forms;

namespace Galvira.Banking.Views
{
	/// <summary>
	/// The Search View.
	/// </summary>
	public class ViewSearchFragment : ViewPaymtsBaseFragment
	{
		private Galvira.FinModel.SearchView m_aModelView;
		private Android.Widget.SearchView m_aSearchView;
		private ViewSearchListAdapter m_aAdapter;

		/// <summary>
		/// Initializes a new view.
		/// </summary>
		public ViewSearchFragment()
			: base(Resource.Layout.viewsearch_fragment)
		{
		}

		//
		// The model-view.
		//
		protected override IModelObjectView OnBankingCreateView(View aFragmentView, Bundle aSavedInstanceState)
		{
			m_aModelView = new Galvira.FinModel.SearchView(ModelSession.Singleton.Model, PaymtType.Search);
			m_aModelView.Changed += new EventHandler(ModelView_Changed);

			//
			// Find the search field and listen to its query events.
			//
			m_aSearchView = aFragmentView.FindViewById<Android.Widget.SearchView>(Resource.Id.viewsearch_search);
			// Both query events go through _UpdateSearch; typing asks for a delayed search,
			// submitting asks for an immediate one.
			m_aSearchView.QueryTextChange += SearchView_QueryTextChange;
			m_aSearchView.QueryTextSubmit += SearchView_QueryTextSubmit;

			//
			// Check if any categories are available.  If not, don't
			// show either a category name or category image.
			//
			int nLayoutResource = m_aModelView.Model.Categories.IsEmpty ?
				Resource.Layout.viewacct_stmtnoiconlistitem :
				Resource.Layout.viewacct_stmtlistitem;

			// The layout without an icon is chosen when the model has no categories, so rows show
			// neither a category name nor an image.
			m_aAdapter = new ViewSearchListAdapter(m_aModelView, CategoryIconSource, nLayoutResource);
			m_aAdapter.SetItems(m_aModelView.GetObjects());
			ListView.Adapter = m_aAdapter;

			SetEmptyText(m_aModelView.EmptyText);
					
			return m_aModelView;
		}

		//
		// Clean up.
		//
		protected override void OnBankingDestroyView()
		{
			if (m_aModelView != null)
			{
				m_aModelView.Changed -= new EventHandler(ModelView_Changed);
				m_aModelView.Dispose();
				m_aModelView = null;
			}

			if (m_aSearchView != null)
			{
				// The handlers are removed before the field is cleared, so a late query event
				// cannot reach the disposed model view.
				m_aSearchView.QueryTextChange -= SearchView_QueryTextChange;
				m_aSearchView.QueryTextSubmit -= SearchView_QueryTextSubmit;

				// Hides the keyboard that may still be open for the search field.
				BotUtil.Bot.HideSoftInput(Activity, m_aSearchView);
				m_aSearchView = null;
			}

			m_aAdapter = null;
		}

		//
		// A list item was selected.
		//
		protected override void OnBankingListViewItemClick(int nPosition)
		{
			// GetPaymtAt may return null. The cast assumes every entry in this list is an
			// AcctStmtEntry.
			Paymt aItem = m_aAdapter.GetPaymtAt(nPosition);

			if (aItem != null)
			{
				//
				// Load the item on the form.
				//
				Payments.ShowStmtEntry((AcctStmtEntry)aItem, FormMode.View, null);
			}
		}

		//
		// Return the item at nPosition.  Used for action mode.
		//
		protected override ModelObject OnBankingGetObjectAt(int nPosition)
		{
			//
			// Return the Paymt.
			//
			return m_aAdapter.GetPaymtAt(nPosition);
		}

		//
		// The Changed event when an action in the model view changes the model.
		//
		private void ModelView_Changed(object sender, EventArgs e)
		{
			//
			// Update the adapter with the items in the view.
			//
			m_aAdapter.SetItems(m_aModelView.GetObjects());

			SetEmptyText(m_aModelView.EmptyText);
		}

		//
		// Let the search happen.
		//
		private void SearchView_QueryTextSubmit(object sender, Android.Widget.SearchView.QueryTextSubmitEventArgs e)
		{
			_UpdateSearch(true);
		}

		//
		// Let the search happen after a delay.
		//
		private void SearchView_QueryTextChange(object sender, Android.Widget.SearchView.QueryTextChangeEventArgs e)
		{
			_UpdateSearch(false);
		}

		//
		// Perform the search.
		//
		private void _UpdateSearch(bool fImmediately)
		{
			// The query is trimmed first, so leading or trailing spaces do not become part of the
			// search text.
			string szSearch = Galvira.FinModel.Model.Trim(m_aSearchView.Query);
			m_aModelView.UpdateSearch(szSearch, fImmediately);
		}
	}
}
