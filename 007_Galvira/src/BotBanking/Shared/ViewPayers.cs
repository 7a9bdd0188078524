/*
 * Lists payers with search, print, add and delete, and starts a SEPA multiple direct debit from
 * the checked payers. OnSetup builds a PayersView over the session model, fills a
 * ModelObjectListAdapter from it and wires up the multiple-direct-debit button. Changed events
 * refill the list. Each selection change enables the button only when
 * OrderMultPayerDirDeb.CanCreateOrderMultDirDeb accepts the checked set. OnTeardown unsubscribes
 * from and disposes the model view, drops the adapter and unhooks the button.
 */
using System;

using Google.Android.Material.Button;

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
    // Payers View
    //
    // Keep track of the changes
    //
    public sealed class ViewPayers : ViewBase
        {
        //==================================================================================================
        #region Construction
        public ViewPayers(IMainActivityLegacy aMainActivity) : base(aMainActivity, ViewID.Payers, Resource.Layout.viewpayers)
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
            m_aModelView = new PayersView(aModel);
            m_aModelView.Changed += ModelView_Changed;
            //
            m_aAdapter = new ModelObjectListAdapter(0, 0);
            m_aAdapter.SetItems(m_aModelView.GetObjects());
            SetListAdapter(m_aAdapter, false);
            // Besides the items, this also sets the text shown when the list is empty.
            _UpdateAdapter();
            // Print button
            EnableSearch(true);
            EnablePrint(true);
            // Button
            m_aMultDirDebButton = aViewLayout.FindViewById<MaterialButton>(Resource.Id.viewpayers_multdirdebbutton);
            // This handler is removed in OnTeardown.
            m_aMultDirDebButton.Click += MultDirDebButton_Click;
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
            // Button
            if (m_aMultDirDebButton != null)
                {
                // Unhooking the handler means a click can no longer reach this view after
                // teardown.
                m_aMultDirDebButton.Click -= MultDirDebButton_Click;
                m_aMultDirDebButton = null;
                }
            }
        //
        // Object at position
        //
        protected override ModelObject OnGetObject(int nPosition)
            {
            // The adapter is null after teardown, so this holds only between setup and teardown.
            return m_aAdapter.GetObjectAt(nPosition);
            }
        //
        // Add button
        //
        protected override void OnAdd()
            {
            // New payers are created as Debtor payees and opened in the payer form in View mode.
            MainActivity.Payments.ShowPayeeAsPayer(new Payee(m_aModelView.Model, PayeeTypes.Debtor), FormMode.View);
            }
        //
        // Delete Button
        //
        protected override void OnDelete()
            {
            // If no payer is checked, the delete does nothing.
            ModelObjectList aCheckedPayers = GetCheckedObjects();
            if (aCheckedPayers == null || aCheckedPayers.Count == 0)
                {
                return;
                }
            MainActivity.Payments.DeletePayers(aCheckedPayers, null);
            }
        //
        // Item click
        //
        protected override void OnListItemClick(int nPosition)
            {
            // Only Payee objects open the form; `is` is false for null, so an empty position does
            // nothing.
            ModelObject aObj = m_aAdapter.GetObjectAt(nPosition);
            if (aObj is Payee)
                {
                MainActivity.Payments.ShowPayeeAsPayer(aObj as Payee, FormMode.View);
                }
            }
        //
        // Search text changed
        //
        protected override bool OnSearchTextChange(string sSearchText)
            {
            // Only the filter is set here; the list itself is refilled through ModelView_Changed.
            m_aModelView.PayerFilter = sSearchText;
            return true;
            }
        //
        // Change Buttons
        //
        protected override void OnUpdateSelectionContext()
            {
            ModelObjectList aCheckedPayers = GetCheckedObjects();
            // The checked list passed in may be null or empty; CanCreateOrderMultDirDeb alone
            // decides whether the button is enabled.
            EnableToolbarButton(m_aMultDirDebButton, OrderMultPayerDirDeb.CanCreateOrderMultDirDeb(aCheckedPayers), true);
            }
        #endregion
        //===========================================================================================
        #region Model observer
        private void ModelView_Changed(object sender, EventArgs e)
            {
            _UpdateAdapter();
            }
        #endregion
        #region Button handler
        //
        // Multiple direct debit button
        //
        private void MultDirDebButton_Click(object sender, System.EventArgs e)
            {
            // The checked set is read again at click time; if it is null or empty, nothing
            // happens.
            ModelObjectList aCheckedIBAN = GetCheckedObjects();
            if (aCheckedIBAN != null && aCheckedIBAN.Count > 0)
                {
                // The debit is created for the checked payers against the session's FirstAcct.
                MainActivity.Payments.NewSepaMultDirDeb(aCheckedIBAN, ModelSession.Singleton.FirstAcct);
                // The checks are cleared afterwards, so the next selection starts empty.
                CheckAll(false);
                }
            }
        #endregion

        //=====================================================

        //=====================================================
        #region Private members
        private PayersView m_aModelView;
        private ModelObjectListAdapter m_aAdapter;
        private MaterialButton m_aMultDirDebButton;
        #endregion
        #region Implementation
        private void _UpdateAdapter()
            {
            // The items are set first, then the text shown when the list is empty.
            m_aAdapter.SetItems(m_aModelView.GetObjects());
            SetEmptyText(m_aModelView.EmptyText);
            }
        #endregion
        }
    }
