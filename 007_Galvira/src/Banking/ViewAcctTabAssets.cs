/*
 * Shows an account's assets as one tab page of the account view. The constructor builds an assets
 * model view from the session model, gets its send/receive command and fills a list adapter with
 * the view's objects. The view's Changed event reloads the adapter, and both that event and the
 * command's EnabledChanged ask the owning ViewAcct to refresh the page context. Adding and tapping
 * an item open the asset in the payments forms, and deleting goes to the payments delete of
 * assets.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;

using Galvira.FinModel;
using Galvira.BankingForms;
using Galvira.BotBanking.Data;
using Galvira.Forms;
using Galvira.BotUtil;

namespace Galvira.Banking {
  internal class ViewAcctTabAssets: ViewAcctTabBase {
    #region Fields

    private AcctAssetsView m_aModelView;
    private ICommand m_aSendReceiveCommand;
    private ViewAcctAssetsListAdapter m_aAdapter;

    #endregion

    #region Constructors

    public ViewAcctTabAssets(ViewAcct aViewAcct): base(aViewAcct, ViewID.Assets) {
      m_aModelView = new AcctAssetsView(ModelSession.Singleton.Model);
      m_aModelView.Changed += ModelView_Changed;

      m_aSendReceiveCommand = m_aModelView.GetSendReceiveCommand(aViewAcct.MainActivity.Banking);
      m_aSendReceiveCommand.EnabledChanged += SendReceiveCommand_EnabledChanged;

      m_aAdapter = new ViewAcctAssetsListAdapter(m_aModelView, ViewAcctAssetsListAdapterFlags.ViewIcons);
      m_aAdapter.SetItems(m_aModelView.GetObjects());
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Each handler is detached before its source is disposed, so no event reaches a torn-down tab;
    /// the null checks and nulling make a second call skip these fields.
    /// </summary>
    public override void Dispose() {
      if(m_aModelView != null) {
        m_aModelView.Changed -= ModelView_Changed;
        m_aModelView.Dispose();
        m_aModelView = null;
      }
      if (m_aSendReceiveCommand != null) {
        m_aSendReceiveCommand.EnabledChanged -= SendReceiveCommand_EnabledChanged;
        m_aSendReceiveCommand.Dispose();
        m_aSendReceiveCommand = null;
      }
      m_aAdapter = null;
      base.Dispose();
    }

    public override BaseAdapter Adapter {
      get { return m_aAdapter; }
    }

    public override bool SendReceiveEnable {
      get { return m_aSendReceiveCommand.Enabled; }
    }

    public override string SendReceiveName {
      get { return m_aSendReceiveCommand.Name; }
    }

    public override bool EnableAdd {
      // The base SetupFAB shows the floating add button only when the model view reports offline
      // accounts.
      get { return m_aModelView.HaveOfflineAccts; }
    }

    public override IModelObjectView ModelView {
      get { return m_aModelView; }
    }

    public override void Add() {
      var aAsset = m_aModelView.NewAsset();

      MainActivity.Payments.ShowAsset(aAsset, FormMode.View);
    }

    public override void SendReceive() {
      // The Enabled check lets a pull-to-refresh or menu request arrive while the command is
      // disabled without running it.
      if(m_aSendReceiveCommand.Enabled)
        m_aSendReceiveCommand.Execute();
    }

    public override ModelObject GetListItem(int nPosition) {
      return m_aAdapter.GetAssetAt(nPosition);
    }

    public override void ListItemClick(int nPosition) {
      var aAsset = m_aAdapter.GetAssetAt(nPosition);
      if(aAsset != null)
        _EditAsset(aAsset);
    }

    public override void DeleteItems(ModelObjectList vObjectList) {
      MainActivity.Payments.DeleteAssets(vObjectList, null);
    }

    /// <summary>
    /// Sums each asset converted to the requested currency. A null list gives 0, and assets worth
    /// 100 and 25.50 in that currency give 125.50. The foreach cast requires every item to be an
    /// AcctAsset.
    /// </summary>
    public override decimal GetTotalValue(ModelObjectList vObjectList, string sCurrencyCode) {
      decimal nTotal = 0;

      if(vObjectList != null) {
        foreach(AcctAsset aAsset in vObjectList) {
          nTotal += aAsset.AmountInCurrency(sCurrencyCode);
        }
      }

      return nTotal;
    }

    #endregion

    #region Private methods

    private void _EditAsset(AcctAsset aAsset) {
      MainActivity.Payments.ShowAsset(aAsset, FormMode.View);
    }

    #endregion

    #region EventHandlers

    private void ModelView_Changed(object sender, EventArgs e) {
      m_aAdapter.SetItems(m_aModelView.GetObjects());
      ViewAcct.RefreshTabPageContext();
    }

    private void SendReceiveCommand_EnabledChanged(object sender, EventArgs e) {
      ViewAcct.RefreshTabPageContext();
    }

    #endregion
  }
}
