/*
 * Lists the model's payees with search, print, add and delete, and sends each row tap either to an
 * action row or to the payee form. OnSetup builds a PayeesView over the session model and a
 * PayeeListAdapter from the model's payees and the view's payee types. The view's Changed event
 * refills the adapter, and search text is written to the view's PayeeFilter. OnTeardown
 * unsubscribes from and disposes the model view, then drops the adapter.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.BotUtil;
using Galvira.BotBanking.Shared;
using Galvira.FinModel;
using Galvira.Forms;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;

namespace Galvira.BotBanking.Shared
    {
    //
    // Payees View
    //
    // Keep track of the changes
    //
    public sealed class ViewPayees : ViewBase
        {
        //==================================================================================================
        #region Construction
        public ViewPayees(IMainActivityLegacy aMainActivity) : base(aMainActivity, ViewID.Payees, Resource.Layout.viewpayees)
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
            m_aModelView = new PayeesView(aModel);
            m_aModelView.Changed += ModelView_Changed;
            //
            m_aAdapter = new PayeeListAdapter(this, ModelSession.Singleton.Model.Payees, m_aModelView.PayeeTypes, PayeeListAdapterFlags.OmitAll);
            SetListAdapter(m_aAdapter, false);
            // This is the first fill; later fills come from ModelView_Changed.
            _UpdateAdapter();
            // Print button
            EnableSearch(true);
            EnablePrint(true);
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
                // Unsubscribing first keeps _UpdateAdapter from running against the adapter, which
                // is set to null below.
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
            // The adapter decides what a position holds, so a row that is not a payee may return
            // null here.
            return m_aAdapter.GetPayeeAt(nPosition);
            }
        //
        // Add button
        //
        protected override void OnAdd()
            {
            // A new Party payee on the view's model is opened in the payee form in View mode.
            MainActivity.Payments.ShowPayeeAsPayee(new Payee(m_aModelView.Model, PayeeTypes.Party), FormMode.View);
            }
        //
        // Delete Button
        //
        protected override void OnDelete()
            {
            ModelObjectList aCheckedPayees = GetCheckedObjects();
            // If no payee is checked, the delete does nothing.
            if (aCheckedPayees == null || aCheckedPayees.Count == 0)
                {
                return;
                }
            MainActivity.Payments.DeletePayees(aCheckedPayees, null);
            }
        //
        // Item click
        //
        protected override void OnListItemClick(int nPosition)
            {
            // The adapter's action decides the kind of row. Add, QRScan and Camera start those
            // flows, and any other value is treated as a payee row.
            PayeeListAdapterFlags nItem = m_aAdapter.GetActionAt(nPosition);
            switch (nItem)
                {
                case PayeeListAdapterFlags.Add:
                    {
                    // An Add row behaves exactly like the Add button.
                    OnAdd();
                    break;
                    }
                case PayeeListAdapterFlags.QRScan:
                    {
                    MainActivity.Payments.StartGrabPayeeQR();
                    break;
                    }
                case PayeeListAdapterFlags.Camera:
                    {
                    MainActivity.Payments.StartGrabPayeePhoto();
                    break;
                    }
                default:
                    {
                    // A null payee at the position is ignored.
                    Payee aPayee = m_aAdapter.GetPayeeAt(nPosition);
                    if (aPayee != null)
                        {
                        MainActivity.Payments.ShowPayeeAsPayee(aPayee, FormMode.View);
                        }
                    break;
                    }
                }
            }
        //
        // Search text changed
        //
        protected override bool OnSearchTextChange(string sSearchText)
            {
            // Only the filter is set here; the list itself is refilled through ModelView_Changed.
            m_aModelView.PayeeFilter = sSearchText;
            return true;
            }
        #endregion
        //===========================================================================================
        #region Model observer
        private void ModelView_Changed(object sender, EventArgs e)
            {
            _UpdateAdapter();
            }
        #endregion
        #region Implementation
        private void _UpdateAdapter()
            {
            // The payees are set first, then the text shown when the list is empty.
            m_aAdapter.SetPayees(m_aModelView.GetObjects());
            SetEmptyText(m_aModelView.EmptyText);
            }
        #endregion
        //=====================================================

        //=====================================================
        #region Private members
        private PayeesView m_aModelView;
        private PayeeListAdapter m_aAdapter;
        #endregion
        #region Controls
        #endregion
        }
    }
