/*
 * Builds menus of payment actions and sends the chosen action on to a Payments object. Each static
 * Create method constructs a PaymtMenu, fills it through a private builder that checks OEM flags,
 * available accounts and supported order types, and returns it. Every PaymtMenuItem keeps a
 * reference to its menu, so PaymtMenuItem.Execute calls back into PaymtMenu.Execute, which picks
 * the edit, selection or new path depending on which constructor fields were set. Dividers are
 * deferred: a builder only asks for one, and it is inserted just before the next real item, so the
 * private builders never produce a leading divider, a trailing divider or two dividers in a row.
 */
using System.Collections.Generic;

using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
  /// <summary>
  /// Menu to create and process payment items.
  /// </summary>
  public class PaymtMenu
  {
    private Payments           m_aPayments;
    private OnlineBanking      m_aBanking;
    /// <summary>
    /// Set only by the first constructor. When it is not null, Execute takes the edit path, and the
    /// context menu may offer a statement entry item.
    /// </summary>
    private IPaymtTemplate     m_aPaymt;

    /// <summary>
    /// Set only by the second constructor. When it is not null and no template is set, Execute
    /// takes the selection path.
    /// </summary>
    private ModelObjectList    m_vSelectedPaymts;

    private string             m_sTitle;

    /// <summary>
    /// A pending divider request. It is set by _AddDivider and used up by the next call to
    /// _AddMenuItem.
    /// </summary>
    private bool               m_fAddDivider = false;

    private List<PaymtMenuItem> m_vMenuItems = null;

    /// <summary>
    /// Paymts tool/context menu with new item and existing item.
    /// </summary>
    public PaymtMenu(Payments aParentPayments, IPaymtTemplate aPaymt = null, string sTitle = null)
    {
      m_aPayments = aParentPayments;

      m_aPaymt    = aPaymt;
      m_sTitle    = sTitle;

      m_vMenuItems = new List<PaymtMenuItem>();
    }

    /// <summary>
    /// Paymts tool/context menu for selected existing items.
    /// </summary>
    public PaymtMenu(Payments aParentPayments, OnlineBanking aBanking, ModelObjectList vSelectedPaymts, string sTitle = null)
    {
      m_aPayments = aParentPayments;

      m_aBanking  = aBanking;
      m_vSelectedPaymts    = vSelectedPaymts;
      m_sTitle    = sTitle;

      m_vMenuItems = new List<PaymtMenuItem>();
    }


    /// <summary>
    /// Appends the item directly. It neither inserts nor clears a pending divider, unlike the
    /// private _AddMenuItem.
    /// </summary>
    public void AddMenuItem(PaymtMenuItem aMenuItem)
    {
      m_vMenuItems.Add(aMenuItem);
    }


    public static PaymtMenu CreateToolbar(Payments aPayments)
    {
      PaymtMenu aMenu = new PaymtMenu(aPayments);

      aMenu._CreateToolbar();

      return aMenu;
    }

    /// <summary>
    /// HaveOrderMenu
    /// </summary>
    public static bool HaveOrderMenu(Payments aPayments)
    {
      if (ModelOEM.NoOrders || ModelOEM.PayCheck)
        return false;

      // Order menu has tools for remitt tools
      //
      PaymtMenuItemType[] vnTools = ToolbarSettings.GetToolbarTools(aPayments, true);

      bool fHaveOrderMenu = (vnTools != null) && (vnTools.Length != 0);

      return fHaveOrderMenu;
    }

    public static PaymtMenu CreateOrderMenu(Payments aPayments)
    {
      PaymtMenu aMenu = new PaymtMenu(aPayments);

      aMenu._CreateOrderMenu();

      return aMenu;
    }

    public static bool HaveContextNewMenu(Payments aPayments)
    {
      // Builds a throwaway menu without a template just to test whether it would be empty. The
      // statement entry item needs a template, so it never counts toward this answer.
      PaymtMenu aMenu = new PaymtMenu(aPayments);

      aMenu._CreateContextNewMenu();

      return !aMenu.IsEmpty;
    }

    public static PaymtMenu CreateContextNewMenu(Payments aPayments, IPaymtTemplate aPaymt)
    {
      PaymtMenu aMenu = new PaymtMenu(aPayments, aPaymt);

      aMenu._CreateContextNewMenu();

      return aMenu;
    }


    public static PaymtMenu CreatePaymentsNewMenu(Payments aPayments)
    {
      PaymtMenu aMenu = new PaymtMenu(aPayments);

      aMenu._CreatePaymentsNewMenu();

      return aMenu;
    }

    public static PaymtMenu CreateStandingOrdersNewMenu(Payments aPayments) 
    {
      PaymtMenu aMenu = new PaymtMenu(aPayments);

      aMenu._CreateStandingOrdersNewMenu();

      return aMenu;
    }

    public static PaymtMenu CreateOutlookNewMenu(Payments aPayments)
    { 
      PaymtMenu aMenu = new PaymtMenu(aPayments);

      aMenu._CreateOutlookNewMenu();

      return aMenu;
    }


    public static PaymtMenu CreateBatchPaymtsMenu(Payments    aPayments, 
                                                  OnlineBanking aBanking, 
                                                  ModelObjectList vSelectedPaymts)
    {
      PaymtMenu aMenu = new PaymtMenu(aPayments, aBanking, vSelectedPaymts);

      aMenu._CreateBatchPaymtsMenu();

      // Returns null instead of an empty menu, so callers must check for null. Dividers are only
      // inserted before a real item, so a count above zero means at least one real item.
      return (aMenu.m_vMenuItems.Count > 0) ? aMenu : null;
    }


    public string Title
    {
      get { return m_sTitle; }
    }

    public PaymtMenuItem[] Items
    {
      get { return m_vMenuItems.ToArray(); }
    }

    public bool IsEmpty
    {
      // Counts dividers as items too. With the private builders, though, a divider only ever comes
      // before a real item.
      get { return m_vMenuItems == null || m_vMenuItems.Count == 0; }
    }


    /// <summary>
    /// The order of the checks decides the path: a template wins over a selection, and with neither
    /// the item is created from scratch.
    /// </summary>
    internal void Execute(PaymtMenuItemType nPaymtType)
    {
      if (m_aPaymt != null)
      {
        this.ExecuteEdit(nPaymtType);

        return;
      }

      if (m_vSelectedPaymts != null)
      {
        this.ExecuteSelection(nPaymtType);

        return;
      }

      this.ExecuteNew(nPaymtType);
    }


    internal void ExecuteNew(PaymtMenuItemType nPaymtType)
    {
      // Every new item uses the session's first account. Some types share a handler: REMITTCLASSIC
      // opens the same SEPA remittance as SEPAREMITT, and REMITTWORLD the same international
      // remittance as INTREMITT, while the photo and QR types ignore the account. Types without a
      // case, such as PAYEE or DIVIDER, do nothing here.
      Acct aAcct = ModelSession.Singleton.FirstAcct;

      switch (nPaymtType)
      {
        case PaymtMenuItemType.PAYMTEXPENSE:       m_aPayments.NewAcctPaymt(aAcct, true );          break;
        case PaymtMenuItemType.PAYMTINCOME:        m_aPayments.NewAcctPaymt(aAcct, false);          break;

        case PaymtMenuItemType.STOEXPENSE:         m_aPayments.NewAcctSto(aAcct, true );            break;
        case PaymtMenuItemType.STOINCOME:          m_aPayments.NewAcctSto(aAcct, false);            break;

        case PaymtMenuItemType.SEPAREMITT:         m_aPayments.NewSepaRemitt(aAcct);                break;
        case PaymtMenuItemType.SETUPSTANDINGORDER: m_aPayments.SetupStandingOrder(aAcct);           break;

        case PaymtMenuItemType.SEPADIRDEB:         m_aPayments.NewSepaDirDeb(aAcct);                break;
        case PaymtMenuItemType.SETUPSTANDINGDIRDEB: m_aPayments.SetupStandingDirDeb(aAcct);          break;
        
        case PaymtMenuItemType.INTREMITT:          m_aPayments.NewIntRemitt(aAcct);                 break;

        case PaymtMenuItemType.REMITTSHINY:        m_aPayments.NewShinyRemitt(aAcct);               break;
        case PaymtMenuItemType.REMITTRECLASS:      m_aPayments.NewReclass(aAcct);                   break;
        case PaymtMenuItemType.REMITTINSTPAYMT:    m_aPayments.NewInstPaymt(aAcct);                 break;
        case PaymtMenuItemType.REMITTPREPAIDLOAD:  m_aPayments.NewPrepaidLoad(aAcct);               break;
        case PaymtMenuItemType.REMITTCUSTMSG:      m_aPayments.NewCustMsg(aAcct);                   break;
        case PaymtMenuItemType.REMITTCLASSIC:      m_aPayments.NewSepaRemitt(aAcct);                break;
        case PaymtMenuItemType.REMITTSWISS:        m_aPayments.NewSwissCH01Remitt(aAcct);           break;
        case PaymtMenuItemType.REMITTWORLD:        m_aPayments.NewIntRemitt(aAcct);                 break;
        case PaymtMenuItemType.REMITTPHOTO:        m_aPayments.StartGrabPhoto();                    break;
        case PaymtMenuItemType.REMITTQR:           m_aPayments.StartGrabQR();                       break;
      }
    }

    internal void ExecuteEdit(PaymtMenuItemType nPaymtType)
    {
      // Each case passes the template to the matching Payments method. Types without a case, for
      // example REMITTRECLASS or REMITTPHOTO, do nothing on this path.
      switch (nPaymtType)
      {
        case PaymtMenuItemType.STMTENTRY:          m_aPayments.NewStmtEntry(m_aPaymt);                      break;
        case PaymtMenuItemType.PAYMTEXPENSE:       m_aPayments.NewAcctPaymt(m_aPaymt, 0, true );            break;
        case PaymtMenuItemType.PAYMTINCOME:        m_aPayments.NewAcctPaymt(m_aPaymt, 0, false);            break;
        case PaymtMenuItemType.STOEXPENSE:         m_aPayments.NewAcctSto  (m_aPaymt, 0, true );            break;
        case PaymtMenuItemType.STOINCOME:          m_aPayments.NewAcctSto  (m_aPaymt, 0, false);            break;

        case PaymtMenuItemType.PAYEE:              
          // The new payee, or below the new payer, is built from the template and opened in New
          // mode rather than saved straight away.
          Payee aPayee = new Payee(m_aPayments.Model, m_aPaymt, PayeeTypes.Payee);
          m_aPayments.ShowPayeeAsPayee(aPayee, FormMode.New);
          break;

        case PaymtMenuItemType.PAYER:
          Payee aPayer = new Payee(m_aPayments.Model, m_aPaymt, PayeeTypes.Payer);
          m_aPayments.ShowPayeeAsPayer(aPayer, FormMode.New);
          break;

        case PaymtMenuItemType.SEPAREMITT:           m_aPayments.NewSepaRemitt(m_aPaymt);               break;
        case PaymtMenuItemType.SETUPSTANDINGORDER:   m_aPayments.SetupStandingOrder(m_aPaymt);          break;

        case PaymtMenuItemType.SEPADIRDEB:           m_aPayments.NewSepaDirDeb(m_aPaymt);               break;
        case PaymtMenuItemType.SETUPSTANDINGDIRDEB:  m_aPayments.SetupStandingDirDeb(m_aPaymt);         break;

        case PaymtMenuItemType.INTREMITT:       m_aPayments.NewIntRemitt(m_aPaymt);                     break;

        case PaymtMenuItemType.REMITTSHINY:        m_aPayments.NewShinyRemitt(m_aPaymt);                break;
        case PaymtMenuItemType.REMITTINSTPAYMT:    m_aPayments.NewInstPaymt(m_aPaymt);                  break;
        case PaymtMenuItemType.REMITTCLASSIC:      m_aPayments.NewSepaRemitt(m_aPaymt);                 break;
      }
    }

    internal void ExecuteSelection(PaymtMenuItemType nPaymtType)
    {
      // Only the three batch actions act here, each on the whole selection; any other type is
      // ignored.
      switch (nPaymtType)
      {
        case PaymtMenuItemType.BREAKBATCH:        m_aPayments.BreakBatch(m_vSelectedPaymts, null);      break;
        case PaymtMenuItemType.SENDBATCH:         m_aPayments.SendBatch(m_vSelectedPaymts);             break;
        case PaymtMenuItemType.BULKSUBMIT:        m_aPayments.BulkSubmit(m_vSelectedPaymts, m_aBanking); break;
      }
    }


    private void _CreateToolbar()
    {
      // The same tool query as _CreateOrderMenu, but with false instead of the true the order menu
      // passes, and without setting a title.
      PaymtMenuItemType[] vnPaymtTypes = ToolbarSettings.GetToolbarTools(m_aPayments, false);

      foreach (PaymtMenuItemType nPaymtType in vnPaymtTypes)
      {
        this._AddMenuItem(nPaymtType);
      }
    }

    private void _CreateOrderMenu()
    {
      // Sets the order menu's title here, since the factory passes none to the constructor.
      m_sTitle = Txt.Get("PaymtMenu_RemittMenuTitle");

      PaymtMenuItemType[] vnPaymtTypes = ToolbarSettings.GetToolbarTools(m_aPayments, true);

      foreach (PaymtMenuItemType nPaymtType in vnPaymtTypes)
      {
        this._AddMenuItem(nPaymtType);
      }
    }


    private void _CreateContextNewMenu()
    {
      Model aModel = m_aPayments.Model;
      
      // Add payee, payer
      //
      if (!ModelOEM.NoPayees)
        this._AddMenuItem(PaymtMenuItemType.PAYEE);

      if (!ModelOEM.NoPayers)
        this._AddMenuItem(PaymtMenuItemType.PAYER);

      // Statement entry needs offline statement accounts and a template. When the template's
      // account is online, its name changes from the default set in the PaymtMenuItem constructor
      // to the counter-entry text.
      if (!ModelOEM.NoOffline && aModel.HaveOfflineAccts(AcctTypes.Stmt) && m_aPaymt != null)
      {
        PaymtMenuItem aMenuItem = new PaymtMenuItem(this, PaymtMenuItemType.STMTENTRY);

        aMenuItem.Name = (m_aPaymt.Acct != null && m_aPaymt.Acct.IsOnlineAccount) ? Txt.Get("PaymtMenu_CounterStmtEntry") : Txt.Get("PaymtMenu_StmtEntry");

        this._AddMenuItem(aMenuItem);
      }

      // A divider request between groups. It only shows up if items came before it and at least
      // one later item is added.
      this._AddDivider();

      // Add paymt, sto
      //
      bool fHavePaymtAccts = !ModelOEM.NoAcctPaymts && aModel.HaveAccts(AcctTypes.Paymts);
      bool fHaveStoAccts   = !ModelOEM.NoAcctStos   && aModel.HaveAccts(AcctTypes.Paymts);

      if (fHavePaymtAccts) 
      {
        this._AddMenuItem(PaymtMenuItemType.PAYMTEXPENSE);
        this._AddMenuItem(PaymtMenuItemType.PAYMTINCOME);
      }

      if (fHaveStoAccts) 
      {
        this._AddMenuItem(PaymtMenuItemType.STOEXPENSE);
        this._AddMenuItem(PaymtMenuItemType.STOINCOME);
      }

      this._AddDivider();

      // Add remitt tools
      //
      if (m_aPayments.SupportsOrder(OutboxOrderType.SepaSingRemitt       )) this._AddMenuItem(PaymtMenuItemType.SEPAREMITT        );
      if (m_aPayments.SupportsOrder(OutboxOrderType.InstPaymt        )) this._AddMenuItem(PaymtMenuItemType.REMITTINSTPAYMT   );

      if (m_aPayments.SupportsOrder(OutboxOrderType.SepaSetupStandingOrder)) this._AddMenuItem(PaymtMenuItemType.SETUPSTANDINGORDER);

      // Direct debit items need the OEM flag to allow direct debits, and each one also needs its
      // own order type to be supported.
      if (!(ModelOEM.NoDirDeb))
      {
        if (m_aPayments.SupportsOrder(OutboxOrderType.SepaSingDirDeb      )) this._AddMenuItem(PaymtMenuItemType.SEPADIRDEB       );
        if (m_aPayments.SupportsOrder(OutboxOrderType.SepaSetupStandingDirDeb)) this._AddMenuItem(PaymtMenuItemType.SETUPSTANDINGDIRDEB);
      }

      if (m_aPayments.SupportsOrder(OutboxOrderType.IntRemitt        )) this._AddMenuItem(PaymtMenuItemType.INTREMITT         );
    }

    private void _CreatePaymentsNewMenu()
    {
      // Unlike the context menu, this menu adds SEPAREMITT without a SupportsOrder check once
      // remittances are supported at all. It also adds the account payment items without checking
      // that payment accounts exist.
      bool fHaveRemitts = m_aPayments.SupportsRemitt();

      if (fHaveRemitts)
      {
        this._AddMenuItem(PaymtMenuItemType.SEPAREMITT);

        if (!ModelOEM.NoDirDeb && m_aPayments.SupportsOrder(OutboxOrderType.SepaSingDirDeb)) 
        {
          this._AddMenuItem(PaymtMenuItemType.SEPADIRDEB);
        }

        if (m_aPayments.SupportsOrder(OutboxOrderType.IntRemitt)) 
        {
          this._AddMenuItem(PaymtMenuItemType.INTREMITT );
        }
      }

      this._AddDivider();

      if (!ModelOEM.NoAcctPaymts)
      {
        this._AddMenuItem(PaymtMenuItemType.PAYMTEXPENSE);
        this._AddMenuItem(PaymtMenuItemType.PAYMTINCOME);
      }
    }

    private void _CreateStandingOrdersNewMenu()
    {
      // The standing direct debit is offered only inside the standing order group, so it is hidden
      // whenever standing orders are not supported.
      bool fHaveOrders = m_aPayments.SupportsOrder(OutboxOrderType.SepaSetupStandingOrder);

      if (fHaveOrders)
      {
        this._AddMenuItem(PaymtMenuItemType.SETUPSTANDINGORDER);

        if (!ModelOEM.NoDirDeb && m_aPayments.SupportsOrder(OutboxOrderType.SepaSetupStandingDirDeb))
        {
          this._AddMenuItem(PaymtMenuItemType.SETUPSTANDINGDIRDEB);
        }
      }

      this._AddDivider();

      if (!ModelOEM.NoAcctStos)
      {
        this._AddMenuItem(PaymtMenuItemType.STOEXPENSE);
        this._AddMenuItem(PaymtMenuItemType.STOINCOME);
      }
    }

    private void _CreateOutlookNewMenu()
    {
      Model aModel = m_aPayments.Model;

      bool fHavePaymtAccts = !ModelOEM.NoAcctPaymts && aModel.HaveAccts(AcctTypes.Paymts);
      // The same account checks as the context menu, but with no payee, remittance or divider
      // items.
      bool fHaveStoAccts   = !ModelOEM.NoAcctStos   && aModel.HaveAccts(AcctTypes.Paymts);

      if (fHavePaymtAccts) 
      {
        this._AddMenuItem(PaymtMenuItemType.PAYMTEXPENSE);
        this._AddMenuItem(PaymtMenuItemType.PAYMTINCOME);
      }

      if (fHaveStoAccts) 
      {
        this._AddMenuItem(PaymtMenuItemType.STOEXPENSE);
        this._AddMenuItem(PaymtMenuItemType.STOINCOME);
      }
    }


    private void _CreateBatchPaymtsMenu()
    {
      // With a null or empty selection no item is added, so CreateBatchPaymtsMenu returns null.
      if (m_vSelectedPaymts == null || m_vSelectedPaymts.Count == 0) return;

      // The cast requires the first selected object to be an AcctPaymt, or it throws
      // InvalidCastException.
      AcctPaymt aAcctPaymt = (AcctPaymt) m_vSelectedPaymts[0];

      // Breaking a batch is offered only when exactly one item is selected and the BatchMaster bit
      // is set in its state.
      if (m_vSelectedPaymts.Count == 1 && (aAcctPaymt.State & AcctPaymtState.BatchMaster) != 0) 
      {
        this._AddMenuItem(PaymtMenuItemType.BREAKBATCH);
      }

      // Try to create batch order from selected paymts
      //
      OutboxOrderType nOrderType = BatchOrders.CanObtainBatchOrder(m_vSelectedPaymts);

      if (nOrderType != OutboxOrderType.None) 
      {
        PaymtMenuItem aSendBatchMenuItem = new PaymtMenuItem(this, PaymtMenuItemType.SENDBATCH);

        // Replaces the default name, which is the multiple-remittance text, with the text of the
        // batch order type the selection can actually form.
        aSendBatchMenuItem.Name = OutboxOrder.GetOrderTypeText(nOrderType);

        this._AddMenuItem(aSendBatchMenuItem);
      }

      // This divider appears only if a break or send item was added and bulk submit follows.
      this._AddDivider();


      // Check if bulk submit is possible
      //
      if (BulkOrders.CanBulkSubmitOrder(m_vSelectedPaymts)) 
      {
        this._AddMenuItem(PaymtMenuItemType.BULKSUBMIT);
      }
    }


    private void _AddMenuItem(PaymtMenuItemType nType)
    {
      PaymtMenuItem aMenuItem = new PaymtMenuItem(this, nType);

      this._AddMenuItem(aMenuItem);
    }

    /// <summary>
    /// Inserts any pending divider first and clears the flag, so several divider requests in a row
    /// produce only one divider.
    /// </summary>
    private void _AddMenuItem(PaymtMenuItem aMenuItem)
    {
      if (m_fAddDivider) 
      {
        PaymtMenuItem aDividerMenuItem = new PaymtMenuItem(this, PaymtMenuItemType.DIVIDER);
        
        this.AddMenuItem(aDividerMenuItem);
  
        m_fAddDivider = false;
      }

      this.AddMenuItem(aMenuItem);
    }

    private void _AddDivider()
    {
      // Ignored while the menu is still empty, which keeps a menu from starting with a divider.
      if (m_vMenuItems.Count > 0) m_fAddDivider = true;
    }
  }



  /// <summary>
  /// Paymt tool/context menu item.
  /// </summary>
  public class PaymtMenuItem : IMainMenuItem
  {
    /// <summary>
    /// The owning menu. Execute routes through it, so the menu's template or selection decides what
    /// the item does.
    /// </summary>
    PaymtMenu          m_aMenu;

    PaymtMenuItemType  m_nType;

    string             m_sName;
    string             m_sDescription;
    string             m_sIconName;

    char               m_chKeyChar;
    

    /// <summary>
    /// Fills in default name, icon and shortcut key by type. DIVIDER and types below 100 with no
    /// case keep a null name and icon, and the key stays '\0' unless set.
    /// </summary>
    public PaymtMenuItem(PaymtMenu aMenu, PaymtMenuItemType nType)
    {
      m_aMenu     = aMenu;
      m_nType     = nType;

      // Set defaults
      //
      switch (nType)
      {
        case PaymtMenuItemType.PAYEE:             m_sName = Txt.Get("PaymtMenu_Payee");     m_sIconName = "Payee";            break;
        case PaymtMenuItemType.PAYER:             m_sName = Txt.Get("PaymtMenu_Payer");     m_sIconName = "Payer";            break;

        case PaymtMenuItemType.STMTENTRY:         m_sName = Txt.Get("PaymtMenu_StmtEntry"); m_sIconName = "Book";             break;

        case PaymtMenuItemType.PAYMTEXPENSE:      m_sName = Txt.Get("PaymtMenu_PaymtExpense"   );  m_sIconName = "Paymt";     m_chKeyChar = 'Z';   break;
        case PaymtMenuItemType.PAYMTINCOME:       m_sName = Txt.Get("PaymtMenu_PaymtIncome"    );  m_sIconName = "Paymt";     m_chKeyChar = 'G';   break;

        case PaymtMenuItemType.STOEXPENSE:        m_sName = Txt.Get("PaymtMenu_StoExpense" );      m_sIconName = "Paymt";     break;
        case PaymtMenuItemType.STOINCOME:         m_sName = Txt.Get("PaymtMenu_StoIncome"  );      m_sIconName = "Paymt";     break;

        case PaymtMenuItemType.SEPAREMITT:        m_sName = OutboxOrder.GetOrderTypeText(OutboxOrderType.SepaSingRemitt        );  m_sIconName = "Remitt";      m_chKeyChar = 'U'; break; 
        case PaymtMenuItemType.SETUPSTANDINGORDER:  m_sName = OutboxOrder.GetOrderTypeText(OutboxOrderType.SepaSetupStandingOrder);  m_sIconName = "RemittSto";  m_chKeyChar = 'D'; break;

        case PaymtMenuItemType.SEPADIRDEB:                 m_sName = OutboxOrder.GetOrderTypeText(OutboxOrderType.SepaSingDirDeb);                    m_sIconName = "DirDeb";         m_chKeyChar = 'L'; break;
        case PaymtMenuItemType.SETUPSTANDINGDIRDEB:        m_sName = OutboxOrder.GetOrderTypeText(OutboxOrderType.SepaSetupStandingDirDeb);           m_sIconName = "DirDebSto";    break;
        
        case PaymtMenuItemType.INTREMITT:         m_sName = OutboxOrder.GetOrderTypeText(OutboxOrderType.IntRemitt         );  m_sIconName = "IntRemitt"; break; 

        case PaymtMenuItemType.BREAKBATCH:        m_sName = Txt.Get("PaymtMenu_BreakBatch");                   break;
        case PaymtMenuItemType.SENDBATCH:         m_sName = OutboxOrder.GetOrderTypeText(OutboxOrderType.SepaMultRemitt);     break;
        case PaymtMenuItemType.BULKSUBMIT:        m_sName = Txt.Get("PaymtMenu_BulkSubmit");                   break;

        case PaymtMenuItemType.DIVIDER:  break;

        default: 
          // Values of 100 or more encode a RemittTool as the value minus 100; for example, type
          // 103 becomes RemittTool 3, and caption, icon and key all come from RemittToolName.
          if ((int) nType >= 100)
          {
            RemittTool nRemittTool = (RemittTool) ((int) nType - 100);

            m_sName     = RemittToolName.GetCaption(nRemittTool);
            m_sIconName = RemittToolName.GetIconName(nRemittTool);
            m_chKeyChar = RemittToolName.GetKeyChar(nRemittTool);
          }
          break;
      }
    }
    

    public PaymtMenuItemType ItemType
    {
      get { return m_nType; }
    }
   
    public string Name
    {
      get { return m_sName; }
      internal set { m_sName = value; }
    }

    /// <summary>
    /// The constructor never sets it, so it stays null unless assigned through the internal setter.
    /// </summary>
    public string Description
    {
      get { return m_sDescription; }
      internal set { m_sDescription = value; }
    }
   
    public string IconName
    {
      get { return m_sIconName; }
      internal set { m_sIconName = value; }
    }

    public char KeyChar
    {
      get { return m_chKeyChar; }
      internal set { m_chKeyChar = value; }
    }

    /// <summary>
    /// Items are always reported as enabled. Whether an action is available is decided when the
    /// menu is built, not here.
    /// </summary>
    public bool Enabled
    {
      get { return true; }
    }


    /// <summary>
    /// Returns true even when the owning menu's dispatch has no case for this type and nothing
    /// happens.
    /// </summary>
    public bool Execute()
    {
      m_aMenu.Execute(m_nType);

      return true;
    }
  }
}
