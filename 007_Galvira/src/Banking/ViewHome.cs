/*
 * Builds the home screen. A HomeView feeds ViewHomeListAdapter with account choices and
 * notifications, next to a starter-license button, an empty-state text and button, a send/receive
 * action and a floating action button. CommandRundruf supplies the send/receive label and enabled
 * state and runs on send/receive. CommandCheckAll's Enabled decides whether the FAB is shown, and
 * it runs on FAB click. A row click either selects an account choice and opens the account view,
 * or acts on a notification's action. The list's scroll position is saved in session state at
 * teardown and restored when the view is shown.
 */
using System;

using Android.App;
using Android.OS;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Views.Animations;
using Android.Support.Design.Widget;

using Galvira.Android;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.BankingForms;

namespace Galvira.Banking
{
public sealed class ViewHome: ViewBase, IViewHomeListAdapterCallback
{
// public methods

    public
    ViewHome(IMainActivityLegacy aMainActivity): base(aMainActivity, ViewID.Home, Resource.Layout.viewhome)
    {
    }

// protected methods

    protected override void
    OnSetup(ViewGroup aViewLayout)
    {
        m_aModel = ModelSession.Singleton.Model;

        // For one OEM name, the toolbar shows a drawable looked up by name at runtime and clears
        // the title.
        if (ModelOEM.OEMName == "LAMPE")
        {
            var aToolbar = aViewLayout.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.actionbar);
            var nLogoResID = Activity.Resources.GetIdentifier("telrotec", "drawable", Activity.PackageName);
            aToolbar.SetLogo(nLogoResID);
            aToolbar.LogoDescription = "Example Private Bank";
            aToolbar.Title = null;
        }

        EnableEdit(false);
        AddSendReceiveMenuItem();

        // The remittance entry is added only when the view is not in split mode.
        if (!MainActivity.SplitView)
        {
            AddRemittMenuItem();
        }

        m_aStarterButton = aViewLayout.FindViewById<Button>(Resource.Id.viewhome_starterinfolabel);
        _RefreshStarterButton();

        // The command must exist before _RefreshSendReceive, which reads its Name and Enabled.
        m_aRundrufCommand = new CommandRundruf(m_aModel, MainActivity.Banking);
        m_aRundrufCommand.EnabledChanged += RundrufCommand_EnabledChanged;
        _RefreshSendReceive();

        m_aCheckAllCommand = new CommandCheckAll(m_aModel);
        m_aCheckAllCommand.EnabledChanged += CheckAllCommand_EnabledChanged;

        m_aEmptyText = aViewLayout.FindViewById<TextView>(Resource.Id.viewhome_emptytext);
        m_aEmptyButton = aViewLayout.FindViewById<Button>(Resource.Id.viewhome_emptybutton);

        // Manifest app parameters override the empty-state text and button label only when they
        // are non-empty.
        String sWelcomeText = App.Singleton.Manifest.GetAppParameter("OEM_WelcomeText");

        if (!String.IsNullOrEmpty(sWelcomeText))
        {
            m_aEmptyText.Text = sWelcomeText;
        }

        String sEmptyButton = App.Singleton.Manifest.GetAppParameter("OEM_WelcomeButton");

        if (!String.IsNullOrEmpty(sEmptyButton))
        {
            m_aEmptyButton.Text = sEmptyButton;
        }

        // The lambda captures sEmptyButton. With no custom label or no OEM bank code it opens
        // new-account setup; with both it opens HBCI contact setup.
        m_aEmptyButton.Click += (object sender, EventArgs e) =>
        {
           if (String.IsNullOrEmpty(sEmptyButton) || String.IsNullOrEmpty(ModelOEM.OEMBankCode))
           {
               MainActivity.ShowNewAcct();
           }
           else
           {
               MainActivity.ShowAddHbci();
           }
        };

        m_aHomeView = new HomeView(m_aModel);
        m_aHomeView.Changed += HomeView_Changed;

        // This view is passed as the adapter's IViewHomeListAdapterCallback, which supplies
        // highlighting, the account context menu and promo rows.
        m_aAdapter = new ViewHomeListAdapter(this, m_aHomeView, false);
        SetListAdapter(m_aAdapter, true);
    }

    protected override void
    OnShown()
    {
        int nListScrollPosition = ModelSession.Singleton.GetSessionStateInt(SESSIONSTATE_FIRSTVISIBLEPOS);
        int nListScrollOffset = ModelSession.Singleton.GetSessionStateInt(SESSIONSTATE_TOPOFFSET);

        // Position 0 with offset 0 is the top of the list, so no call is needed; a saved pair like
        // 5 and -40 becomes SetSelectionFromTop(5, -40).
        if (nListScrollPosition > 0 || nListScrollOffset != 0)
        {
            ListView.SetSelectionFromTop(nListScrollPosition, nListScrollOffset);
        }
    }

    public override IModelObjectView
    ModelView
    {
        get { return m_aHomeView; }
    }

    protected override void
    OnTeardown()
    {
        m_aAdapter = null;

        if (m_aCheckAllCommand != null)
        {
            m_aCheckAllCommand.EnabledChanged -= CheckAllCommand_EnabledChanged;
            m_aCheckAllCommand.Dispose();
            m_aCheckAllCommand = null;
        }

        if (m_aRundrufCommand != null)
        {
            m_aRundrufCommand.EnabledChanged -= RundrufCommand_EnabledChanged;
            m_aRundrufCommand.Dispose();
            m_aRundrufCommand = null;
        }

        if (m_aHomeView != null)
        {
            m_aHomeView.Changed -= HomeView_Changed;
            m_aHomeView.Dispose();
            m_aHomeView = null;
        }

        m_aEmptyText = null;
        m_aEmptyButton = null;

        // The offset is the first visible child's Top minus the list's top padding. A row scrolled
        // 30 pixels above a padding of 8 has Top -22 and gives -30. An empty list has no child and
        // gives 0.
        View aFirstVisibleView = ListView.GetChildAt(0);
        int nScrollOffset = aFirstVisibleView == null ? 0 : aFirstVisibleView.Top - ListView.PaddingTop;
        int nScrollPosition = ListView.FirstVisiblePosition;

        ModelSession.Singleton.SetSessionStateInt(SESSIONSTATE_TOPOFFSET, nScrollOffset);
        ModelSession.Singleton.SetSessionStateInt(SESSIONSTATE_FIRSTVISIBLEPOS, nScrollPosition);
    }

    protected override void
    OnSetupFAB(FloatingActionButton aFAB)
    {
        // Runs again through SetupFAB whenever CheckAllCommand raises EnabledChanged.
        aFAB.Visibility = m_aCheckAllCommand.Enabled ? ViewStates.Visible : ViewStates.Gone;
    }

    protected override ModelObject
    OnGetObject(int nPosition)
    {
        return m_aAdapter.GetAcctChoiceAt(nPosition);
    }

    protected override void
    OnAdd()
    {
        MainActivity.ShowNewAcct();
    }

    protected override void
    OnEditList(int nPosition)
    {
        AcctChoice aAcctChoice = m_aAdapter.GetAcctChoiceAt(nPosition);

        // A position with no account choice, such as a notification row, falls back to the account
        // editing screen.
        if (aAcctChoice == null)
        {
            MainActivity.ShowEditAccts();

            return;
        }

        // Choice types not listed here do nothing.
        switch (aAcctChoice.ChoiceType)
        {
        case AcctChoiceType.Market:
            MainActivity.ShowEditAccts();
            break;

        case AcctChoiceType.MarketSet:
            MainActivity.ShowAcctHub((Acct)aAcctChoice);
            break;

        case AcctChoiceType.Group:
            MainActivity.Payments.ShowGroup((AcctGroup)aAcctChoice, FormMode.Edit);
            break;
        }
    }

    protected override void
    OnSendReceive()
    {
        m_aRundrufCommand.Execute();
    }

    protected override void
    OnListItemClick(int nPosition)
    {
        // An account choice is checked first; only when the row has none is it treated as a
        // notification, and a row with neither is ignored.
        AcctChoice aAcctChoice = m_aAdapter.GetAcctChoiceAt(nPosition);

        if (aAcctChoice != null)
        {
            ModelSession.Singleton.SelectAcctChoice(aAcctChoice);

            MainActivity.NavigateTo(ViewID.Account);

            return;
        }

        ModelNotification aNotification = m_aAdapter.GetNotificationAt(nPosition);

        if (aNotification != null)
        {
            switch (aNotification.Action)
            {
            case ModelNotificationAction.SENDORDERBOX:
                // ModelOEM.NoOrders turns off the three order-related actions: send, show outbox
                // and sign.
                if (ModelOEM.NoOrders) break;
                MainActivity?.Banking?.SendOutbox();
                break;

            case ModelNotificationAction.SHOWOUTBOX:
                if (ModelOEM.NoOrders) break;
                MainActivity?.NavigateTo(ViewID.Outbox);
                break;

            case ModelNotificationAction.SHOWPORTFITEM:
                // The type of Context depends on the action: a portfolio item here, a URL string
                // for OPENURL, and a payment array for SIGNORDERBOX.
                AcctPortfItem vPortfolioItem = (AcctPortfItem)aNotification.Context;
                MainActivity?.Payments?.ShowPortfItem(vPortfolioItem, FormMode.Edit);
                break;

            case ModelNotificationAction.OPENURL:
                String sUrl = (String)aNotification.Context;
                _OpenUrl(sUrl);
                break;

            case ModelNotificationAction.SIGNORDERBOX:
                if (ModelOEM.NoOrders) break;
                AcctPaymt[] avPaymts = (AcctPaymt[])aNotification.Context;
                // The payments are turned into outbox orders with BulkSubmitOrder, and those
                // orders are sent.
                OutboxOrder[] avOrders = BulkOrders.BulkSubmitOrder(avPaymts);
                MainActivity?.Banking?.SendOrders(avOrders);
                break;

            case ModelNotificationAction.EXPANDGIRO:
                // All accounts are selected before the popup view opens.
                ModelSession.Singleton.SelectAllAccts();
                MainActivity?.NavigateTo(ViewID.TranPopup);
                break;

            case ModelNotificationAction.EXPANDPORTF:
                ModelSession.Singleton.SelectAllAccts();
                MainActivity?.NavigateTo(ViewID.PortfPopup);
                break;

            default:
                // Any other action is left to the notification itself.
                aNotification.Activate();
                break;
            }

            return;
        }
    }

    protected override void
    OnFABClick()
    {
        if (m_aCheckAllCommand.Enabled)
        {
            m_aCheckAllCommand.Execute();
        }
    }

    public bool
    HighlightSelectedAcctChoice
    {
        // The selected choice is highlighted only in split view.
        get { return MainActivity.SplitView; }
    }

    public void
    OpenAccountContextMenu(Acct aAcct)
    {
        MainActivity.ShowAcctHub(aAcct);
    }

    public int
    PromoCount
    {
        // With a count of zero and a null view, the adapter gets no promo rows from this callback.
        get { return 0; }
    }

    public View
    GetPromoView(ViewGroup aParentView, int nPosition)
    {
        return null;
    }

// event handlers

    private void
    HomeView_Changed(Object sender, EventArgs e)
    {
        _RefreshListView();
    }

    private void
    CheckAllCommand_EnabledChanged(object sender, EventArgs e)
    {
        SetupFAB();
    }

    private void
    RundrufCommand_EnabledChanged(object sender, EventArgs e)
    {
        _RefreshSendReceive();
    }

// misc private methods

    private void
    _RefreshStarterButton()
    {
        if (m_aStarterButton != null)
        {
            String sText = ModelLicense.Singleton.StarterInfoText;

            // A null StarterInfoText hides the button; any other text shows it.
            if (sText != null)
            {
                m_aStarterButton.Text = sText;
                m_aStarterButton.Visibility = ViewStates.Visible;

                String sPlayStoreLink = App.Singleton.Manifest.AppShopLink;

                // The click opens the shop link through an ACTION_VIEW intent, and is wired only
                // when the manifest has a non-empty link.
                if (!String.IsNullOrEmpty(sPlayStoreLink))
                {
                    m_aStarterButton.Click += (object sender, EventArgs e) =>
                    {
                        Intent aIntent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(sPlayStoreLink));
                        Activity.StartActivity(aIntent);
                    };
                }
            }
            else
            {
                m_aStarterButton.Visibility = ViewStates.Gone;
            }
        }
    }

    private void
    _RefreshListView()
    {
        m_aAdapter.Update();
        SetEmptyText("");
    }

    private void
    _RefreshSendReceive()
    {
        EnableSendReceive(m_aRundrufCommand.Name, m_aRundrufCommand.Enabled);
    }

    private void
    _OpenUrl(String sUrl)
    {
        // Any exception from parsing the URL or starting the activity, for example when no app can
        // handle the intent, is logged and not rethrown.
        try
        {
            Intent aIntent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(sUrl));
            Activity.StartActivity(aIntent);

            return;
        }
        catch (System.Exception e)
        {
            App.Singleton.Logging.Exception(e, "_OpenUrl()");
        }
    }

// private fields

    private Model                 m_aModel;
    private Button                m_aStarterButton;

    private HomeView              m_aHomeView;
    private CommandCheckAll       m_aCheckAllCommand;
    private CommandRundruf        m_aRundrufCommand;
    private ViewHomeListAdapter   m_aAdapter;
    private TextView              m_aEmptyText;
    private Button                m_aEmptyButton;

    /// <summary>
    /// Session-state keys for the saved list position; OnTeardown writes them and OnShown reads
    /// them.
    /// </summary>
    private const String          SESSIONSTATE_FIRSTVISIBLEPOS = "ViewHome_FirstVisiblePos";
    private const String          SESSIONSTATE_TOPOFFSET = "ViewHome_TopOffset";

} // ViewHome
} // Galvira.Banking
