/*
 * Backs the assets tab of an account screen. It owns an AcctAssetsView over the session model, a
 * send/receive command taken from that view, and a list adapter fed from the view's objects. When
 * the view raises Changed, the adapter is reloaded and the host ViewAcct refreshes the tab page
 * context; a change in the command's enabled state only triggers that refresh. Dispose detaches
 * both handlers before disposing the view and command, then lets the base clear its tab
 * references.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.TextField;

using Galvira.FinModel;
using Galvira.BotUtil;
using Galvira.BankingViews;
using Galvira.BotBanking.ListAdapters;
using AcctAssetsView = Galvira.BankingViews.AcctAssetsView;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;

namespace Galvira.BotBanking.Shared
{
    internal class ViewAcctTabAssets : ViewAcctTabBase
    {
        public ViewAcctTabAssets(ViewAcct aViewAcct) 
            : base(aViewAcct, ViewID.Asset)
        {
            // The view and command are created here and released only in Dispose, so every
            // override below expects Dispose not to have run yet.
            m_aModelView = new AcctAssetsView(ModelSession.Singleton.Model);
            m_aModelView.Changed += ModelView_Changed;

            m_aSendReceiveCommand = m_aModelView.GetSendReceiveCommand(aViewAcct.MainActivity.Banking);
            m_aSendReceiveCommand.EnabledChanged += SendReceiveCommand_EnabledChanged;

            // The adapter is filled once here; after that, ModelView_Changed is the only path that
            // reloads its items.
            m_aAdapter = new ViewAcctAssetsListAdapter(m_aModelView, ViewAcctAssetsListAdapterFlags.IncludePortfolioAssets);
            m_aAdapter.SetItems(m_aModelView.GetObjects());
        }

        private void ModelView_Changed(object sender, EventArgs e)
        {
            // The items are reloaded before the context refresh so the refreshed page reflects the
            // current list.
            m_aAdapter.SetItems(m_aModelView.GetObjects());

            ViewAcct.RefreshTabPageContext();
        }

        private void SendReceiveCommand_EnabledChanged(object sender, EventArgs e)
        {
            ViewAcct.RefreshTabPageContext();
        }

        public override void Dispose()
        {
            if (m_aModelView != null)
            {
                m_aModelView.Changed -= ModelView_Changed;
                m_aModelView.Dispose();
                m_aModelView = null;
            }

            if (m_aSendReceiveCommand != null)
            {
                m_aSendReceiveCommand.EnabledChanged -= SendReceiveCommand_EnabledChanged;
                m_aSendReceiveCommand.Dispose();
                m_aSendReceiveCommand = null;
            }

            m_aAdapter = null;

            base.Dispose();
        }

        public override BaseAdapter Adapter { get { return m_aAdapter; } }

        public override bool SendReceiveEnable { get { return m_aSendReceiveCommand.Enabled; } }
        public override string SendReceiveName { get { return m_aSendReceiveCommand.Name; } }

        public override bool EnableAdd { get { return m_aModelView.EnableNewButton; } }

        public override IModelObjectView ModelView { get { return m_aModelView; } }

        /// <summary>
        /// A new asset is created through the view and opened in the same modify form that
        /// ListItemClick uses for existing assets.
        /// </summary>
        public override void Add()
        {
            AcctAsset aAsset = m_aModelView.NewAsset();

            MainActivity.Payments.ShowAsset(aAsset, Forms.FormMode.Modify);
        }

        public override void SendReceive()
        {
            // Execute runs only while the command reports itself enabled; otherwise the call does
            // nothing.
            if (m_aSendReceiveCommand.Enabled)
                m_aSendReceiveCommand.Execute();
        }

        public override ModelObject GetListItem(int nPosition)
        {
            return m_aAdapter.GetAssetAt(nPosition);
        }

        public override void ListItemClick(int nPosition)
        {
            AcctAsset aAsset = m_aAdapter.GetAssetAt(nPosition);
            // A position with no asset gives null from the adapter and is ignored, so no form
            // opens.
            if (aAsset != null)
                _EditAsset(aAsset);
        }

        public override void DeleteItems(ModelObjectList vObjectList)
        {
            MainActivity.Payments.DeleteAssets(vObjectList, null);
        }

        public override decimal GetTotalValue(ModelObjectList vObjectList, string sCurrencyCode)
        {
            decimal nTotalValue = 0;

            if (vObjectList != null)
            {
                // Every item must be an AcctAsset because foreach casts each element, and a null
                // list returns 0. Example: assets worth 100 and 25.50 in the requested currency
                // sum to 125.50.
                foreach (AcctAsset aAsset in vObjectList)
                {
                    nTotalValue += aAsset.AmountInCurrency(sCurrencyCode);
                }
            }

            return nTotalValue;
        }

        private void _EditAsset(AcctAsset aAsset)
        {
            MainActivity.Payments.ShowAsset(aAsset, Forms.FormMode.Modify);
        }

        private AcctAssetsView m_aModelView;
        private ICommand m_aSendReceiveCommand;
        private ViewAcctAssetsListAdapter m_aAdapter;
    }
}
