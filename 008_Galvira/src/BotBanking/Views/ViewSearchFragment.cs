/*
 * Runs a free-text search over standard payments. Text events from the Android SearchView widget
 * pass a trimmed query to the model-side SearchView: typing requests an update with fImmediately
 * false, and submitting requests one with true. The model view's Changed event refills the adapter
 * and empty text. Category picking and the checked-amount title come from the base class.
 */
using System;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;

using Galvira.BankingViews;
using Galvira.BotBanking.ListAdapters;
using Galvira.FinModel;
using Galvira.BankingForms;

using Galvira.BotUtil;
using Galvira.Forms;

using Resource = Galvira.BotBanking.Resource;
using SearchView = Android.Widget.SearchView;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;
using ViewSearchListAdapter = Galvira.BotBanking.ListAdapters.ViewSearchListAdapter;

namespace Galvira.BotBanking.Views {
	//
	// ViewSearchFragment
	//
	public class ViewSearchFragment : ViewPaymtsBaseFragment {
	//
	// Base
	//

		public ViewSearchFragment()
			: base(ViewID.Search, Resource.Layout.viewsearch_fragment) {
			}

		protected override IModelObjectView OnBankingCreateView(View aFragmentView, Bundle aSavedInstanceState) {
			// Create view
			m_aModelView = new Galvira.BankingViews.SearchView(ModelSession.Singleton.Model, PaymtType.Standard);
			m_aModelView.Changed += new EventHandler<EventArgs>(ModelView_Changed);

			// Create UI
			m_aSearchView = aFragmentView.FindViewById<SearchView>(Resource.Id.viewsearch_search);
			m_aSearchView.QueryTextChange += new EventHandler<SearchView.QueryTextChangeEventArgs>(SearchView_QueryTextChange);
			m_aSearchView.QueryTextSubmit += new EventHandler<SearchView.QueryTextSubmitEventArgs>(SearchView_QueryTextSubmit);

			// Create adapter
			bool fWithCategories = !m_aModelView.Model.Categories.IsEmpty;
			// The row layout is chosen once at creation: the icon layout when the model has
			// categories, otherwise the layout without icons.
			int nListItemLayout = fWithCategories ? Resource.Layout.viewacct_stmtlistitem : Resource.Layout.viewacct_stmtnoiconlistitem;
			m_aAdapter = new ViewSearchListAdapter(m_aModelView, CategoryIconSource, nListItemLayout);
			m_aAdapter.SetItems(m_aModelView.GetObjects());
			ListView.Adapter = m_aAdapter;
			SetEmptyText(m_aModelView.EmptyText);

			// Done
			return m_aModelView;
			}

		protected override void OnBankingDestroyView() {
			if(m_aModelView != null) {
				m_aModelView.Changed -= new EventHandler<EventArgs>(ModelView_Changed);

				m_aModelView.Dispose();
				m_aModelView = null;
				}

			if(m_aSearchView != null) {
				m_aSearchView.QueryTextChange -= new EventHandler<SearchView.QueryTextChangeEventArgs>(SearchView_QueryTextChange);
				m_aSearchView.QueryTextSubmit -= new EventHandler<SearchView.QueryTextSubmitEventArgs>(SearchView_QueryTextSubmit);

				// Hides the soft keyboard tied to the search box before the reference is dropped.
				Bot.HideSoftInput(Activity, m_aSearchView);
				m_aSearchView = null;
				}

			m_aAdapter = null;
			}

		protected override void OnBankingListViewItemClick(int nPosition) {
			Paymt aPaymt = m_aAdapter.GetPaymtAt(nPosition);

			if(aPaymt != null)
				Payments.ShowStmtEntry((AcctStmtEntry)aPaymt, FormMode.View, null);
			}

		protected override ModelObject OnBankingGetObjectAt(int nPosition) {
			return m_aAdapter.GetPaymtAt(nPosition);
			}

		// Events
		void ModelView_Changed(Object sender, EventArgs e) {
			m_aAdapter.SetItems(m_aModelView.GetObjects());

			SetEmptyText(m_aModelView.EmptyText);
			}

		void SearchView_QueryTextSubmit(object sender, SearchView.QueryTextSubmitEventArgs e) {
			_UpdateSearch(true);
			}

		void SearchView_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e) {
			_UpdateSearch(false);
			}

		// Operations
		void _UpdateSearch(bool fImmediately) {
			// The query is trimmed before it reaches the model view.
			String sSearchText = Model.Trim(m_aSearchView.Query);

			m_aModelView.UpdateSearch(sSearchText, fImmediately);
			}

		// Attributes
		Galvira.BankingViews.SearchView m_aModelView;
		SearchView m_aSearchView;
		ViewSearchListAdapter m_aAdapter;
		}
	}
