/*
 * Lists the model's mandates and opens the tapped mandate in view mode. OnSetup builds a
 * MandatesView over the session model, subscribes to its Changed event and fills a
 * ViewMandatesListAdapter from it. Every later Changed event refills the items, the status line
 * and the empty text through _UpdateAdapter. OnTeardown unsubscribes from and disposes the model
 * view, then drops the adapter. After that, OnGetObject and item clicks have no adapter to read
 * until setup runs again.
 */
using Galvira.BotBanking.ListAdapters;
using Galvira.BankingViews;
using Galvira.FinModel;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;

namespace Galvira.BotBanking.Shared
    {
    //
    // Mandates View
    //
    public sealed class ViewMandates : ViewBase
        {
        //==================================================================================================
        #region Construction
        public ViewMandates(IMainActivityLegacy aMainActivity) : base(aMainActivity, ViewID.Mandates, Resource.Layout.viewmandates)
            {
            }
        #endregion
        //==================================================================================================
        #region ViewBase overrides
        //
        // Setup
        //
        protected override void OnSetup(global::Android.Views.ViewGroup aViewLayout)
            {
            // Setup model
            Model aModel = ModelSession.Singleton.Model;
            // The model view must exist before _UpdateAdapter runs, because the adapter is filled
            // from it.
            m_aModelView = new MandatesView(aModel);
            m_aModelView.Changed += ModelView_Changed;
            // Setup mandates
            m_aAdapter = new ViewMandatesListAdapter();
            SetListAdapter(m_aAdapter, false);
            // This is the first fill; after it, only Changed events refill the list.
            _UpdateAdapter();
            // Buttons
            EnableDeleteButton(false, false);
            }
        //
        // ModelView
        //
        public override IModelObjectView ModelView
            {
            get
                {
                return m_aModelView;
                }
            }
        //
        // Teardown
        //
        protected override void OnTeardown()
            {
            // Destroy model view
            if (m_aModelView != null)
                {
                // Unsubscribing first keeps the handler from running _UpdateAdapter against the
                // adapter, which is set to null below.
                m_aModelView.Changed -= ModelView_Changed;
                m_aModelView.Dispose();
                m_aModelView = null;
                }
            //
            m_aAdapter = null;
            }
        //
        // Object at position
        //
        protected override ModelObject OnGetObject(int nPosition)
            {
            // The position is resolved by the adapter that holds the mandates list.
            return m_aAdapter.GetObjectAt(nPosition);
            }
        //
        // Item click
        //
        protected override void OnListItemClick(int nPosition)
            {
            // The cast throws if the item at the position is not a Mandate; a null item is simply
            // ignored.
            Mandate aMandate = (Mandate)m_aAdapter.GetObjectAt(nPosition);
            if (aMandate != null)
                {
                MainActivity.Payments.ShowMandate(aMandate, global::Galvira.Forms.FormMode.View);
                }
            }
        #endregion
        //===========================================================================================
        #region Model observer
        private void ModelView_Changed(object sender, System.EventArgs e)
            {
            _UpdateAdapter();
            }
        #endregion
        #region Implementation
        private void _UpdateAdapter()
            {
            // The items are set first, then the status label and value, then the text shown when
            // the list is empty.
            m_aAdapter.SetItems(m_aModelView.GetObjects());
            //
            m_aAdapter.SetStatus(m_aModelView.StatusLabel, m_aModelView.StatusValueDisplayString);
            //
            SetEmptyText(m_aModelView.EmptyText);
            }
        #endregion
        //=====================================================

        //=====================================================
        #region Private members
        private MandatesView m_aModelView;
        private ViewMandatesListAdapter m_aAdapter;
        #endregion
        #region Controls
        #endregion
        }
    }
