/*
 * Shows an account's pay checks as a read-only tab page: Add does nothing and EnableAdd is false,
 * so the base SetupFAB hides the add button. The constructor wires the pay checks model view and
 * its send/receive command to ViewAcct.RefreshTabPageContext and fills a payment list adapter.
 * Changed reloads the adapter and then asks for a context refresh. Dispose detaches both handlers
 * before disposing their sources.
 */
using System;

using Android.App;
using Android.Content;
using Android.Widget;

using Galvira.FinModel;
using Galvira.BankingForms;

namespace Galvira.Banking {
  internal class ViewAcctTabPayChecks: ViewAcctTabBase {
    #region Fields

    private AcctPayChecksView m_aModelView;
    private ICommand m_aSendReceiveCommand;
    private PaymtListAdapter m_aAdapter;

    #endregion

    #region Constructors

    public ViewAcctTabPayChecks(ViewAcct aViewAcct): base(aViewAcct, ViewID.PayChecks) {
      m_aModelView = new AcctPayChecksView(ModelSession.Singleton.Model);
      m_aModelView.Changed += ModelView_Changed;

      m_aSendReceiveCommand = m_aModelView.GetSendReceiveCommand(aViewAcct.MainActivity.Banking);
      m_aSendReceiveCommand.EnabledChanged += SendReceiveCommand_EnabledChanged;

      // Adds a send/receive menu item to the base's default pull-to-refresh.
      SendReceiveOption |= SendReceiveOptions.PullToRefresh |
        SendReceiveOptions.MenuItem;

      m_aAdapter = new PaymtListAdapter(m_aModelView, 0, true, false);
      m_aAdapter.SetItems(m_aModelView.GetObjects());
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// The null checks make a repeated call skip the model view and the command.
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
      get { return false; }
    }

    public override IModelObjectView ModelView {
      get { return m_aModelView; }
    }

    public override void Add() {
    }
    
    public override void SendReceive() {
      if(m_aSendReceiveCommand.Enabled)
        m_aSendReceiveCommand.Execute();
    }

    public override ModelObject GetListItem(int nPosition) {
      return m_aAdapter.GetPaymtAt(nPosition);
    }

    public override void ListItemClick(int nPosition) {
      // The as-cast skips a row whose payment is missing or is not a pay check.
      var aPayCheck = m_aAdapter.GetPaymtAt(nPosition) as AcctPayCheck;

      if(aPayCheck != null) {
        MainActivity.Payments.ShowPayCheck(aPayCheck);
      }
    }

    /// <summary>
    /// Unlike the base, which skips items that are not payments, this foreach cast needs every item
    /// to be an AcctPayCheck. A null list gives 0, and pay checks of 1200 and 800 in the currency
    /// give 2000.
    /// </summary>
    public override decimal GetTotalValue(ModelObjectList vObjectList, string sCurrencyCode) {
      decimal nTotal = 0;

      if(vObjectList != null) {
        foreach(AcctPayCheck aPayCheck in vObjectList) {
          nTotal += aPayCheck.DecValueInCurrency(sCurrencyCode);
        }
      }

      return nTotal;
    }

    #endregion

    #region EventHandlers

    void ModelView_Changed(object sender, EventArgs e) {
      m_aAdapter.SetItems(m_aModelView.GetObjects());
      ViewAcct.RefreshTabPageContext();
    }

    private void SendReceiveCommand_EnabledChanged(object sender, EventArgs e) {
      ViewAcct.RefreshTabPageContext();
    }

    #endregion
  }
}
