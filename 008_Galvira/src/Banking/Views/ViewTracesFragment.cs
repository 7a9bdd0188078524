/*
 * Lists the session model's online traces and keeps that list in step with the model. Creating the
 * view builds a traces view, subscribes to its Changed event and fills a new adapter; each change
 * refills the adapter and empty text. Destroying the view unsubscribes and disposes it.
 */
namespace Galvira.Banking.Views
{
    using System;

    using Android.App;
    using Android.Net;
    using Android.OS;
    using Android.Support.V4.App;
    using Android.Support.Design.Widget;
    using Android.Support.V7.Widget;
    using Android.Views;
    using Android.Widget;

    using Galvira.BankingForms;
    using Galvira.FinModel;

    public class ViewTracesFragment : ViewBaseFragment
    {
        private OnlineTracesView m_aModelView;
        private ViewTracesListAdapter m_aAdapter;

        public ViewTracesFragment()
            : base(Resource.Layout.viewtraces_fragment)
        {
        }

        protected override IModelObjectView OnBankingCreateView(View aFragmentView, Bundle aSavedInstanceState)
        {
            m_aModelView = new OnlineTracesView(ModelSession.Singleton.Model);
            m_aModelView.Changed += ModelView_Changed;

            this.EnableActionMode(false);

            m_aAdapter = new ViewTracesListAdapter();
            this.ListView.Adapter = m_aAdapter;
            // Runs only after both the model view and the adapter are set, because the refresh
            // reads both.
            _RefreshListView();

            return m_aModelView;
        }

        protected override void OnBankingDestroyView()
        {
            if (m_aModelView != null)
            {
                // Detach first so a Changed event cannot refresh a list whose model view and
                // adapter are being cleared.
                m_aModelView.Changed -= ModelView_Changed;
                m_aModelView.Dispose();
                m_aModelView = null;
            }

            m_aAdapter = null;
        }

        protected override void OnBankingListViewItemClick(int nPosition)
        {
            // A null trace from the adapter ignores the click, so nothing opens.
            OnlineTrace aTrace = m_aAdapter.GetTraceAt(nPosition);
            if (aTrace != null)
            {
                OnlineTraceActivity.ShowTrace(this.Activity, aTrace);
            }
        }

        protected override ModelObject OnBankingGetObjectAt(int nPosition)
        {
            return m_aAdapter.GetTraceAt(nPosition);
        }

        private void ModelView_Changed(object sender, EventArgs e)
        {
            _RefreshListView();
        }

        private void _RefreshListView()
        {
            OnlineTrace[] aTraces = m_aModelView.GetObjects();
            m_aAdapter.SetItems(aTraces);

            // Text shown when the trace array has no items.
            SetEmptyText(m_aModelView.EmptyText);
        }
    }
}
