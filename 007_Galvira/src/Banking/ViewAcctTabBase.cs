using System;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;

using Galvira.FinModel;
using Galvira.BankingForms;
using Galvira.BotUtil;

namespace Galvira.Banking {
  /// <summary>
  /// Abstract base of an account tab page that provides the tab view and
  /// the sendReceive options.
  /// </summary>
  internal abstract class ViewAcctTabBase {
    #region Options

    /// <summary>
    /// Flags can be combined; the base constructor sets PullToRefresh only.
    /// </summary>
    [Flags]
    public enum SendReceiveOptions {
      None = 0,
      PullToRefresh = 0x01,
      MenuItem = 0x02
    }

    #endregion

    #region Fields

    private ViewAcct m_aViewAcct;
    private ViewID m_nViewID;
    private SendReceiveOptions m_nSendReceiveOptions;

    private FrameLayout m_aTabView;
    private FrameLayout.LayoutParams m_aImageLayoutParams;
    private ImageView m_aTabImage;
    private TextView m_aTabBadgeTextView;
    private TextView m_aTabLabel;
    private Drawable m_aBaseImage;
    private Drawable m_aSelectedImage;
    private static ViewIconSource g_aGrayViewIconSource;
    private static ViewIconSource g_aBlueViewIconSource;

    #endregion

    #region Constructors

    /// <summary>
    /// The tab view itself is built later by CreateTab, so the tab widgets stay null until then.
    /// </summary>
    public ViewAcctTabBase(ViewAcct aViewAcct, ViewID nViewID) {
      m_aViewAcct = aViewAcct;
      m_nViewID = nViewID;
      m_nSendReceiveOptions = SendReceiveOptions.PullToRefresh;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Only references are cleared; subclasses release their own subscriptions first, then call
    /// this.
    /// </summary>
    public virtual void Dispose() {
      m_aViewAcct = null;
      m_nViewID = ViewID.None;
      m_aTabView = null;
      m_aTabImage = null;
      m_aTabBadgeTextView = null;
      m_aTabLabel = null;
      m_aBaseImage = null;
      m_aSelectedImage = null;
    }

    public abstract BaseAdapter Adapter {
      get;
    }

    public IMainActivityLegacy MainActivity {
      get {return m_aViewAcct.MainActivity;}
    }

    public Activity Activity {
      get {return m_aViewAcct.Activity;}
    }

    public CategoryIconSource CategoryIconSource {
      get {return m_aViewAcct.CategoryIconSource;}
    }

    public View TabView {
      get {return m_aTabView;}
    }

    public ViewAcct ViewAcct {
      get {return m_aViewAcct;}
    }

    public ViewID ViewID {
      get {return m_nViewID;}
    }

    /// <summary>
    /// Compares against the account view's current mode, so it is only meaningful while not
    /// disposed.
    /// </summary>
    public bool IsSelected {
      get {return m_aViewAcct.CurrentViewMode == m_nViewID;}
    }

    public abstract IModelObjectView ModelView {
      get;
    }

    public abstract void Add();

    public abstract bool SendReceiveEnable {
      get;
    }

    public abstract string SendReceiveName {
      get;
    }

    public abstract void SendReceive();

    public abstract ModelObject GetListItem(int nPosition);

    public abstract void ListItemClick(int nPosition);

    public virtual bool EnableAdd {
      get {return false;}
    }

    public virtual bool EnableSearch {
      get {return false;}
    }

    public virtual bool EnableFilter {
      get {return false;}
    }

    public virtual bool EnableHelp {
      get {return false;}
    }

    public SendReceiveOptions SendReceiveOption {
      get {return m_nSendReceiveOptions;}
      set {m_nSendReceiveOptions = value;}
    }

    
    public virtual void Help() {}

    public virtual void SetupTabPage() {}

    /// <summary>
    /// Visibility follows EnableAdd at setup time; callers must call this again when that value
    /// changes.
    /// </summary>
    public virtual void SetupFAB(FloatingActionButton aFAB) {
      aFAB.Visibility = EnableAdd ? ViewStates.Visible : ViewStates.Gone;
      aFAB.SetImageResource(Resource.Drawable.ic_add);
    }

    public virtual void FABClick() {Add();}

    public virtual void MenuItemClick(int nItemId) {}

    public virtual bool SearchTextChange(string sSearchText) {
      return false;
    }

    public virtual bool EnableDeleteItems(ModelObjectList vObjectList) {return true;}

    public virtual void DeleteItems(ModelObjectList vObjectList) {
      MainActivity.Payments.DeleteObjects(vObjectList, null, null);
    }

    /// <summary>
    /// Sums only entries that are Paymt; anything else adds nothing, and a null list gives 0.
    /// </summary>
    public virtual decimal GetTotalValue(ModelObjectList vObjectList, string sCurrencyCode) {
      decimal nTotal = 0;

      if(vObjectList != null) {
        for(int i1=0; i1<vObjectList.Count; ++i1) {
          var aPaymt = vObjectList[i1] as Paymt;
          if(aPaymt != null)
            nTotal += aPaymt.DecValueInCurrency(sCurrencyCode);
        }
      }

      return nTotal;
    }

    #endregion

    #region Internal Methods

    // creates the tab view
    internal View CreateTab() {
      var aContext = Activity;

      //The width of the tab, 80dp for bottom navigation view
      int nDefaultTabWidthDp = Bot.ScaleDP(aContext, 80.0f);;

      //56dp according to the bottom sheet guidelines.
      int nDefaultTabHeightDp = Bot.ScaleDP(aContext, 56);

      //The top margin of the image.
      int nDefaultImageVerticalMarginDp = Bot.ScaleDP(aContext, 8);

      //The vertical margin of the badge
      int nDefaultBadgeVerticalMarginDp = Bot.ScaleDP(aContext, 4);

      //The horizontal margin of the badge
      int nDefaultBadgeHorizontalMarginDp = Bot.ScaleDP(aContext, 16);

      // The margin from bottom of the label
      int nLabelBottomMargin = Bot.ScaleDP(aContext, 8);

      // create view icon sources
      if(g_aGrayViewIconSource == null) {
        // Icon sources are static and made once from the first context and theme colors; a later
        // theme change is not picked up.
        g_aGrayViewIconSource = new ViewIconSource(aContext, BotTheme.GetColor(
          aContext, 
          Resource.Attribute.shinyColorTextSecondary));
      }
      if(g_aBlueViewIconSource == null) {
        g_aBlueViewIconSource = new ViewIconSource(aContext, BotTheme.GetColor(
          aContext,
          Bot.AttrColorAccent));
      }

      //Create image and selected image drawables.
      m_aBaseImage = g_aGrayViewIconSource.GetViewIcon(m_nViewID);
      m_aSelectedImage = g_aBlueViewIconSource.GetViewIcon(m_nViewID);

      //Create parent view that will serve as the item container.
      var oParams = new LinearLayout.LayoutParams(      
        0, //Layout Width
        nDefaultTabHeightDp); //Layout Height
      // Width 0 with weight 1 splits the bar evenly among tabs; the minimum width keeps each at
      // least 80dp.
      oParams.Weight = 1;

      // Reads the theme's selectable background for the touch ripple; 0 is used if the attribute
      // is missing.
      TypedArray xTypedArray = aContext.ObtainStyledAttributes(new int[] {Resource.Attribute.selectableItemBackground} );
      int nResourceId = xTypedArray.GetResourceId(0, 0);
      
      m_aTabView = new FrameLayout(aContext);
      m_aTabView.SetBackgroundResource(nResourceId);
      m_aTabView.LayoutParameters = oParams;
      m_aTabView.SetMinimumWidth(nDefaultTabWidthDp);
      m_aTabView.Clickable = true;
      // Same display name as the label, so screen readers announce the tab.
      m_aTabView.ContentDescription = ViewName.GetViewDisplayName(m_nViewID);

      //Create image view.
      m_aTabImage = new ImageView(aContext);
      // Kept as a field because RefreshTab changes the top margin on selection.
      m_aImageLayoutParams = new FrameLayout.LayoutParams(
        ViewGroup.LayoutParams.WrapContent,
        ViewGroup.LayoutParams.WrapContent);

      //Give top margin to the image.
      m_aImageLayoutParams.SetMargins(0, nDefaultImageVerticalMarginDp, 0, 0);
      m_aImageLayoutParams.Gravity = GravityFlags.Top | GravityFlags.CenterHorizontal;
      m_aTabImage.LayoutParameters = m_aImageLayoutParams;

      //Set base image.
      m_aTabImage.SetImageDrawable(m_aBaseImage);
      m_aTabImage.SetScaleType(ImageView.ScaleType.Center);

      //Create notification badge.
      m_aTabBadgeTextView = new BotBadgeTextView(aContext);

      //Creates the layout parameters for the badge.
      FrameLayout.LayoutParams oBadgeLayoutParams = new FrameLayout.LayoutParams(
        ViewGroup.LayoutParams.WrapContent,
        ViewGroup.LayoutParams.WrapContent);
      
      //Applies the margins for the badge layout
      oBadgeLayoutParams.SetMargins(0, nDefaultBadgeVerticalMarginDp,
        nDefaultBadgeHorizontalMarginDp, 0);

      //Sets the gravity for the badge.
      oBadgeLayoutParams.Gravity = GravityFlags.Top | GravityFlags.Right;

      m_aTabBadgeTextView.LayoutParameters = oBadgeLayoutParams;
      // Hidden until UpdateBadgeText receives non-empty text.
      m_aTabBadgeTextView.Visibility = ViewStates.Gone;

      //Create label.
      m_aTabLabel = new TextView(aContext);
      
      //Labels bottom margin and positioning it above the bottom
      var oLabelParams = new FrameLayout.LayoutParams(
        nDefaultTabWidthDp,
        ViewGroup.LayoutParams.WrapContent);
      oLabelParams.SetMargins(0, 0, 0, nLabelBottomMargin);
      // Bottom-anchored, so the label sits below the image whatever the icon height.
      oLabelParams.Gravity = GravityFlags.Bottom | GravityFlags.Center;
      m_aTabLabel.LayoutParameters = oLabelParams;
      
      //Makes the font smaller and centers the font.
      m_aTabLabel.SetTextSize(Android.Util.ComplexUnitType.Sp, 12f);
      m_aTabLabel.Text = ViewName.GetViewDisplayName(m_nViewID);
      m_aTabLabel.Gravity = GravityFlags.CenterHorizontal;
        
      //limit label to 1 line and ellipsize
      m_aTabLabel.SetSingleLine(true);
      m_aTabLabel.Ellipsize = Android.Text.TextUtils.TruncateAt.End;

      //Add image and label to tab.
      m_aTabView.AddView(m_aTabImage);
      // Order of AddView sets z-order: the badge is added after the image so it draws over it.
      m_aTabView.AddView(m_aTabBadgeTextView);
      m_aTabView.AddView(m_aTabLabel);

      //Sets an event listener for when user taps the tab.
      m_aTabView.Click += (e, args) => {
        // The tap only asks the account view to switch; the visual change comes through
        // RefreshTab.
        m_aViewAcct.SelectTabPage(m_nViewID);
      };

      return m_aTabView;
    }

    //called when tab is selected or deselected.
    internal virtual void RefreshTab(bool fSelected) {
      var aActivity = Activity;
      
      //Set active image.
      m_aTabImage.SetImageDrawable(fSelected ? 
        m_aSelectedImage : m_aBaseImage);

      //Set the correct margin. Should be smaller if the item is active.
      int nMargin = Bot.ScaleDP(aActivity, fSelected ? 6 : 8);
            
      ((ViewGroup.MarginLayoutParams)m_aImageLayoutParams).SetMargins(0, nMargin, 0, 0);
      // Assigning the params again makes the view take up the changed margin.
      m_aTabImage.LayoutParameters = m_aImageLayoutParams;

      // Selected tabs use the accent color, others the secondary text color, matching the two icon
      // sources.
      Android.Graphics.Color oColor = BotTheme.GetColor(aActivity,
        fSelected ? Bot.AttrColorAccent : Resource.Attribute.shinyColorTextSecondary);

      //Sets the font color
      m_aTabLabel.SetTextColor(oColor);

      //Sets the badger text. 
      UpdateBadgeText(ModelView.BadgeText);
    }

    //called to update the badge text and its visibility
    internal void UpdateBadgeText(string sText) {
      // Null before CreateTab or after Dispose; then the call does nothing.
      if(m_aTabBadgeTextView != null) {
        m_aTabBadgeTextView.Text = sText;
        m_aTabBadgeTextView.Visibility = (string.IsNullOrEmpty(sText) ? ViewStates.Gone : ViewStates.Visible);
      }
    }
   
    #endregion
  }
}
