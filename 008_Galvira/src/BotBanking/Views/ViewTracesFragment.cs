/*
 * Lists the model's online traces and opens a tapped trace through the main activity.
 * OnlineTracesView supplies the trace array, and each of its Changed events reloads the list
 * adapter and the empty-list text. The view is created and subscribed when the fragment view is
 * built, and unsubscribed and disposed when it is destroyed. Action mode is turned off for this
 * list.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using Galvira.BankingViews;
using Galvira.BankingForms;
using Galvira.BotBanking.ListAdapters;
using Galvira.FinModel;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;
using ViewTracesListAdapter = Galvira.BotBanking.ListAdapters.ViewTracesListAdapter;

namespace Galvira.BotBanking.Views
{
    public class ViewTracesFragment : ViewBaseFragment
    {
        /// <summary>
        /// Source of the traces and the empty text; returned as this fragment's model view.
        /// </summary>
        private OnlineTracesView m_aModelView;
        
        private ViewTracesListAdapter m_aAdapter;

        //--------------------------------------------------------------------------
        public ViewTracesFragment() : base(Resource.Layout.viewtraces_fragment)
        {
        }

        //--------------------------------------------------------------------------
        protected override IModelObjectView OnBankingCreateView(View aFragmentView, Bundle aSavedInstanceState)
        {
            m_aModelView = new OnlineTracesView(ModelSession.Singleton.Model);
            m_aModelView.Changed += ModelView_Changed;

            // Turns action mode off for this list.
            EnableActionMode(false);

            m_aAdapter = new ViewTracesListAdapter();
            // The adapter is attached once and then refilled in place by _RefreshListView.
            ListView.Adapter = m_aAdapter;

            _RefreshListView();

            return m_aModelView;
        }

        //--------------------------------------------------------------------------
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

        //--------------------------------------------------------------------------
        protected override void OnBankingListViewItemClick(int nPosition)
        {
            // A position with no trace behind it is ignored.
            OnlineTrace aTrace = m_aAdapter.GetTraceAt(nPosition);
            
            if (aTrace != null)
            {
                MainActivity.ShowTrace(aTrace);
            }
        }

        //-------------------------------------------------
        protected override ModelObject OnBankingGetObjectAt(int nPosition)
        {
            // Uses the same position lookup as the click handler.
            return m_aAdapter.GetTraceAt(nPosition);
        }

        //--------------------------------------------------
        //  Event Handlers

        //--------------------------------------------------------------------------
        private void ModelView_Changed(object sender, EventArgs e)
        {
            _RefreshListView();
        }

        //--------------------------------------------------
        //  Private Methods

        //--------------------------------------------------------------------------
        private void _RefreshListView()
        {
            // Replaces the adapter's whole item set with the current traces and shows the view's
            // empty text when there are none.
            OnlineTrace[] aTraces = m_aModelView.GetObjects();
            m_aAdapter.SetItems(aTraces);
            SetEmptyText(m_aModelView.EmptyText);
        }
    }
}
