/*
 * Provides the shared base for the tabs of an account screen, pairing each tab's list content with
 * its button in the tab bar. Subclasses supply the adapter, the model view, adding, send/receive
 * and item clicks, while this class gives defaults for the optional actions, deletion and value
 * totals. CreateTab builds the tab button and must run before RefreshTab and UpdateBadgeText,
 * which restyle it for the selected or unselected state and show the model view's badge text.
 * Clicking the button asks the owning ViewAcct to select this tab, and Dispose drops every view
 * reference the tab holds.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.FloatingActionButton;

using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.BankingViews;
using Galvira.BotUtil;
using Galvira.BankingForms;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;

namespace Galvira.BotBanking.Shared
{
    internal abstract class ViewAcctTabBase
    {
        public ViewAcctTabBase(ViewAcct aViewAcct, ViewID nViewID)
        {
            m_aViewAcct = aViewAcct;
            m_nViewID = nViewID;

            // Pull-to-refresh is the default way to trigger send/receive; a subclass can widen
            // this through SendReceiveOption.
            m_nSendReceiveOptions = SendReceiveOptions.PullToRefresh;
        }

        public virtual void Dispose()
        {
            // After this, members that go through m_aViewAcct, such as MainActivity, Activity or
            // IsSelected, throw if they are called.
            m_aViewAcct = null;

            m_nViewID = 0;
            m_aTabView = null;
            m_aTabImage = null;
            m_aTabBadgeTextView = null;
            m_aTabLabel = null;
            m_aBaseImage = null;
            m_aSelectedImage = null;
        }

        /// <summary>
        /// The values are bit flags and can be combined; PullToRefresh | MenuItem gives 3.
        /// </summary>
        [Flags]
        public enum SendReceiveOptions
        {
            None        = 0,
            PullToRefresh = 1,
            MenuItem    = 2
        }

        public abstract BaseAdapter Adapter { get; }

        public abstract IModelObjectView ModelView { get; }

        public abstract void Add();

        public abstract bool SendReceiveEnable { get; }
        public abstract string SendReceiveName { get; }
        public abstract void SendReceive();

        public abstract ModelObject GetListItem(int nPosition);
        public abstract void ListItemClick(int nPosition);

        public IMainActivityLegacy MainActivity { get { return m_aViewAcct.MainActivity; } }
        public Activity Activity { get { return m_aViewAcct.Activity; } }

        public CategoryIconSource CategoryIconSource
        {
            get
            {
                return m_aViewAcct.CategoryIconSource;
            }
        }

        public View TabView { get { return m_aTabView; } }
        public ViewAcct ViewAcct { get { return m_aViewAcct; } }

        public ViewID ViewID { get { return m_nViewID; } }

        /// <summary>
        /// Selection is read from the owning ViewAcct on every call rather than stored in the tab.
        /// </summary>
        public bool IsSelected { get { return m_aViewAcct.CurrentViewMode == m_nViewID; } }

        public virtual bool EnableAdd { get { return false; } }
        public virtual bool EnableSearch { get { return false; } }
        public virtual bool EnableFilter { get { return false; } }
        public virtual bool EnableHelp { get { return false; } }

        public SendReceiveOptions SendReceiveOption
        {
            get
            {
                return m_nSendReceiveOptions;
            }
            set
            {
                m_nSendReceiveOptions = value;
            }
        }

        public virtual void Help()
        {
        }

        public virtual void OnOpenDocument(Intent aIntent)
        {
        }

        public virtual void OnExportSelection(ModelObjectList vMobs)
        {
        }

        public virtual void SetupTabPage()
        {
        }

        public virtual void SetupFAB(FloatingActionButton aFAB)
        {
            // The add button is hidden completely (Gone, so it takes no space) whenever the
            // subclass does not enable adding.
            aFAB.Visibility = EnableAdd ? ViewStates.Visible : ViewStates.Gone;
            aFAB.SetImageResource(Resource.Drawable.ic_add);
        }

        public virtual void FABClick()
        {
            // By default the floating button does the same as the subclass's Add.
            Add();
        }

        public virtual void MenuItemClick(int nItemId)
        {
        }

        public virtual bool SearchTextChange(string sSearchText)
        {
            return false;
        }

        public virtual bool EnableDeleteItems(ModelObjectList vObjectList)
        {
            return true;
        }

        public virtual void DeleteItems(ModelObjectList vObjectList)
        {
            // The default delete passes the whole selection to the payments component; subclasses
            // route their own item types elsewhere.
            MainActivity.Payments.DeleteObjects(vObjectList, null, null);
        }

        public virtual decimal GetTotalValue(ModelObjectList vObjectList, string sCurrencyCode)
        {
            // Only Paymt items count and any other objects are skipped; a null list gives 0.
            // Example: two payments worth 10 and 5 plus one non-payment item sum to 15.
            decimal nTotalValue = 0;

            if (vObjectList != null)
            {
                for (int i = 0; i < vObjectList.Count; i++)
                {
                    Paymt aPaymt = vObjectList[i] as Paymt;
                    if (aPaymt != null)
                        nTotalValue += aPaymt.DecValueInCurrency(sCurrencyCode);
                }
            }

            return nTotalValue;
        }

        internal View CreateTab()
        {
            Context aContext = Activity;

            int nMinimumWidth = aContext.ScaleDP(80);
            int nHeight = aContext.ScaleDP(56);
            int nImageMarginTop = aContext.ScaleDP(8);
            int nBadgeMarginTop = aContext.ScaleDP(4);
            int nBadgeMarginRight = aContext.ScaleDP(16);
            int nLabelMarginBottom = aContext.ScaleDP(8);

            // The two icon sources are static, so they are built once from the first context and
            // theme colors seen and are then shared by every tab.
            if (g_aGrayViewIconSource == null)
                g_aGrayViewIconSource = new ViewIconSource(aContext, BotTheme.GetColor(aContext, g_nUnselectedTabColorAttr, false));

            if (g_aBlueViewIconSource == null)
                g_aBlueViewIconSource = new ViewIconSource(aContext, BotTheme.GetColor(aContext, g_nSelectedTabColorAttr, false));

            m_aBaseImage = g_aGrayViewIconSource.GetViewIcon(m_nViewID);
            m_aSelectedImage = g_aBlueViewIconSource.GetViewIcon(m_nViewID);

            // Width 0 with weight 1 lets all tabs in a horizontal row share its width equally,
            // while the minimum width of 80 dp keeps each tab usable.
            LinearLayout.LayoutParams controlLayout = new LinearLayout.LayoutParams(0, nHeight);
            controlLayout.Weight = 1;

            // The theme's selectableItemBackground attribute is resolved to a resource id so the
            // tab shows the standard touch feedback.
            int[] attrs = new int[] { Resource.Attribute.selectableItemBackground };
            TypedArray typedArray = aContext.ObtainStyledAttributes(attrs);
            int backgroundResource = typedArray.GetResourceId(0, 0);

            m_aTabView = new FrameLayout(aContext);
            m_aTabView.SetBackgroundResource(backgroundResource);
            m_aTabView.LayoutParameters = controlLayout;
            m_aTabView.SetMinimumWidth(nMinimumWidth);
            m_aTabView.Clickable = true;
            // The display name doubles as the accessibility description, since the tab itself is
            // only a container.
            m_aTabView.ContentDescription = ViewName.GetViewDisplayName(m_nViewID);

            m_aTabImage = new ImageView(aContext);

            m_aImageLayoutParams = new FrameLayout.LayoutParams(
                ViewGroup.LayoutParams.WrapContent, 
                ViewGroup.LayoutParams.WrapContent);
            m_aImageLayoutParams.SetMargins(0, nImageMarginTop, 0, 0);
            m_aImageLayoutParams.Gravity = GravityFlags.Top | GravityFlags.CenterHorizontal;
            m_aTabImage.LayoutParameters = m_aImageLayoutParams;

            m_aTabImage.SetImageDrawable(m_aBaseImage);
            m_aTabImage.SetScaleType(ImageView.ScaleType.Center);

            m_aTabBadgeTextView = new BotBadgeTextView(aContext);

            FrameLayout.LayoutParams aBadgeLayoutParams = new FrameLayout.LayoutParams(
                ViewGroup.LayoutParams.WrapContent,
                ViewGroup.LayoutParams.WrapContent);
            aBadgeLayoutParams.SetMargins(0, nBadgeMarginTop, nBadgeMarginRight, 0);
            aBadgeLayoutParams.Gravity = GravityFlags.Top | GravityFlags.Right;
            m_aTabBadgeTextView.LayoutParameters = aBadgeLayoutParams;
            // The badge stays hidden until UpdateBadgeText receives non-empty text.
            m_aTabBadgeTextView.Visibility = ViewStates.Gone;

            // For one specific OEM name the badge gets a red fill with a white border and white
            // text instead of its default colors.
            if (ModelOEM.OEMName == "OBDEVAN")
            {
                m_aTabBadgeTextView.BadgeColor = Color.Red;
                m_aTabBadgeTextView.BadgeBorderColor = Color.White;
                m_aTabBadgeTextView.SetTextColor(Color.White);
            }

            m_aTabLabel = new TextView(aContext);
            FrameLayout.LayoutParams aLabelLayoutParams = new FrameLayout.LayoutParams(
                nMinimumWidth,
                ViewGroup.LayoutParams.WrapContent);
            aLabelLayoutParams.SetMargins(0, 0, 0, nLabelMarginBottom);
            aLabelLayoutParams.Gravity = GravityFlags.Bottom | GravityFlags.CenterHorizontal;
            m_aTabLabel.LayoutParameters = aLabelLayoutParams;
            m_aTabLabel.SetTextSize(ComplexUnitType.Sp, 12);
            m_aTabLabel.Text = ViewName.GetViewDisplayName(m_nViewID);
            m_aTabLabel.Gravity = GravityFlags.CenterHorizontal;
            m_aTabLabel.SetSingleLine(true);
            m_aTabLabel.Ellipsize = TextUtils.TruncateAt.End;

            m_aTabView.AddView(m_aTabImage);
            m_aTabView.AddView(m_aTabBadgeTextView);
            m_aTabView.AddView(m_aTabLabel);

            // The click handler holds this tab, so the tab stays reachable from its view until the
            // view is discarded.
            m_aTabView.Click += delegate
            {
                m_aViewAcct.SelectTabPage(m_nViewID);
            };

            return m_aTabView;
        }

        /// <summary>
        /// This relies on the fields set in CreateTab; calling it before CreateTab, or after
        /// Dispose, fails on the null image view.
        /// </summary>
        internal virtual void RefreshTab(bool fSelected)
        {
            Context aContext = Activity;

            m_aTabImage.SetImageDrawable(fSelected ? m_aSelectedImage : m_aBaseImage);

            // The selected icon sits 2 dp higher (6 dp instead of 8 dp from the top), and the
            // shared layout params are reassigned so the new margin is applied.
            int nImageMarginTop = aContext.ScaleDP(fSelected ? 6 : 8);
            m_aImageLayoutParams.SetMargins(0, nImageMarginTop, 0, 0);
            m_aTabImage.LayoutParameters = m_aImageLayoutParams;

            Color aTextColor = BotTheme.GetColor(aContext, fSelected ? g_nSelectedTabColorAttr : g_nUnselectedTabColorAttr, false);
            m_aTabLabel.SetTextColor(aTextColor);

            // The badge text is re-read from the model view on every refresh, so the badge follows
            // the current model state.
            UpdateBadgeText(ModelView.BadgeText);
        }

        internal void UpdateBadgeText(string sText)
        {
            // This guard makes the call a no-op before CreateTab or after Dispose.
            if (m_aTabBadgeTextView != null)
            {
                m_aTabBadgeTextView.Text = sText;
                m_aTabBadgeTextView.Visibility = string.IsNullOrEmpty(sText) ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        /// <summary>
        /// Both values are theme attribute ids rather than colors; they are resolved against the
        /// context each time they are used.
        /// </summary>
        private static int g_nUnselectedTabColorAttr = Resource.Attribute.shinyColorTextSecondary;
        private static int g_nSelectedTabColorAttr = Bot.AttrColorAccent;

        private static ViewIconSource g_aGrayViewIconSource;
        private static ViewIconSource g_aBlueViewIconSource;

        private ViewAcct m_aViewAcct;

        private ViewID m_nViewID;
        private SendReceiveOptions m_nSendReceiveOptions;

        private FrameLayout m_aTabView;
        private FrameLayout.LayoutParams m_aImageLayoutParams;
        private ImageView m_aTabImage;
        private BotBadgeTextView m_aTabBadgeTextView;
        private TextView m_aTabLabel;

        private Drawable m_aBaseImage;
        private Drawable m_aSelectedImage;
    }
}
