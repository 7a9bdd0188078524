/*
 * Builds the help menu from the app manifest and carries out a chosen item by dispatching on its
 * URL scheme. CreateHelpMenu adds an item only for each manifest value that is set, grouping them
 * into video, traces, support and legal sections separated by dividers. Execute handles mail,
 * phone, in-app view and video items itself and opens any other URL as a web page. View and video
 * items go through the virtual NavigateTo and WatchYouTube, which return false here, so a subclass
 * must override them for those items to succeed.
 */
using System;
using System.Collections.Generic;
using Galvira.FinModel;
using Galvira.AppBase;
using Galvira.Forms;

namespace Galvira.BankingForms {
    public abstract class HelpMenu {
        /// <summary>
        /// Key characters a menu item can carry as its shortcut; within this class only KEYCHAR_F1
        /// is used, for the support-link item.
        /// </summary>
        public const char KEYCHAR_F1 = (char)0xf704;
        public const char KEYCHAR_F2 = (char)0xf705;
        public const char KEYCHAR_F3 = (char)0xf706;
        public const char KEYCHAR_F4 = (char)0xf707;
        public const char KEYCHAR_F5 = (char)0xf708;
        public const char KEYCHAR_F6 = (char)0xf709;
        public const char KEYCHAR_F7 = (char)0xf70A;
        public const char KEYCHAR_F8 = (char)0xf70B;
        public const char KEYCHAR_F9 = (char)0xf70C;
        public const char KEYCHAR_F10 = (char)0xf70D;
        //-------------------------------------------------------------------
        private const String APPPARAM_YOUTUBEVIDEOID = "YouTubeVideoID";
        //-------------------------------------------------------------------
        public const String ICONNAME_FAQ = "HelpHelp";
        public const String ICONNAME_IMPRINT = "HelpImprint";
        public const String ICONNAME_MANUAL = "HelpManual";
        public const String ICONNAME_PRIVACY = "HelpPrivacy";
        public const String ICONNAME_SUPPORTEMAIL = "HelpEmail";
        public const String ICONNAME_SUPPORTLINK = "HelpHelp";
        public const String ICONNAME_SUPPORTPHONE = "HelpHotline";
        public const String ICONNAME_TRACES = "HelpDebug";
        public const String ICONNAME_YOUTUBE = "HelpYouTube";
        //-------------------------------------------------------------------
        private Payments m_aPayments;
        //===================================================================
        public HelpMenu( Payments aPayments ) {
            // Kept for Execute, which uses it to send the support e-mail.
            m_aPayments = aPayments;
        }
        //===================================================================
        public static String Caption { 
            get {
                return Txt.Get( "HelpMenu_Caption" );
            }
        }
        //===================================================================
        public Payments Payments {
            get {
                return m_aPayments;
            }
        }
        //===================================================================
        public String HelpLink {
            // Falls back to the manual link only when the support link is null; an empty support
            // link is returned as is.
            get {
                AppManifest aManifest = App.Singleton.Manifest;
                return aManifest.AppSupportLink ?? aManifest.AppManualLink;
            }
        }
        //===================================================================
        public IHelpMenuItem[] CreateHelpMenu() {
            List<HelpMenuItem> vHelpMenuItems = new List<HelpMenuItem>();
            AppManifest aManifest = App.Singleton.Manifest;
            // Set by __AddDivider and consumed by the next __AddItem, so a divider is written only
            // when another item follows it.
            bool fAddDivider = false;
            //---------------------------------------------------------------
            void __AddItem( String sName, String sIconName, String sActionUrl, char chKeyChar ) {
                if( fAddDivider ) {
                    vHelpMenuItems.Add( HelpMenuItem.Divider );
                    fAddDivider = false;
                }
                vHelpMenuItems.Add( new HelpMenuItem( sName, sIconName, sActionUrl, chKeyChar ) );
            }
            //---------------------------------------------------------------
            void __AddDivider() {
                // With nothing added yet no divider is requested, so the menu never starts with
                // one. Repeated calls before the next item still yield a single divider. For
                // example, with no video ID the first call is ignored and the traces item comes
                // first.
                if( vHelpMenuItems.Count > 0 ) {
                    fAddDivider = true;
                }
            }
            //---------------------------------------------------------------
            String sVideoID = aManifest.GetAppParameter( APPPARAM_YOUTUBEVIDEOID );
            // The video item appears only when the manifest parameter is set; its URL is the video
            // ID behind a youtube: prefix.
            if( !String.IsNullOrEmpty( sVideoID ) ) {
                __AddItem( Txt.Get( "HelpMenu_YouTube" ), ICONNAME_YOUTUBE, "youtube:" + sVideoID, '\0' );
            }
            __AddDivider();
            // The traces item is added unconditionally, so every menu has at least one entry.
            __AddItem( Txt.Get( "HelpMenu_Traces" ), ICONNAME_TRACES, "view:ViewTraces", '\0' );
            __AddDivider();
            if( !String.IsNullOrEmpty( aManifest.AppSupportLink ) ) {
                // Only the support link gets the F1 shortcut; all other items pass '\0'.
                __AddItem( Txt.Get( "HelpMenu_Support" ), ICONNAME_SUPPORTLINK, aManifest.AppSupportLink, KEYCHAR_F1 );
            }
            if( !String.IsNullOrEmpty( aManifest.AppFAQLink ) ) {
                __AddItem( Txt.Get( "HelpMenu_FAQ" ), ICONNAME_SUPPORTLINK, aManifest.AppFAQLink, '\0' );
            }
            if( !String.IsNullOrEmpty( aManifest.AppManualLink ) ) {
                __AddItem( Txt.Get( "HelpMenu_Manual" ), ICONNAME_MANUAL, aManifest.AppManualLink, '\0' );
            }
            if( !String.IsNullOrEmpty( aManifest.AppSupportEMail ) ) {
                __AddItem( Txt.Get( "HelpMenu_SupportMail" ), ICONNAME_SUPPORTEMAIL, "mailto:" + aManifest.AppSupportEMail, '\0' );
            }
            if( !String.IsNullOrEmpty( aManifest.AppHotlinePhoneNumber ) ) {
                __AddItem( Txt.Get( "HelpMenu_Phone" ), ICONNAME_SUPPORTPHONE, "tel:" + aManifest.AppHotlinePhoneNumber, '\0' );
            }
            __AddDivider();
            if( !String.IsNullOrEmpty( aManifest.AppImprintLink ) ) {
                __AddItem( Txt.Get( "HelpMenu_Imprint" ), ICONNAME_IMPRINT, aManifest.AppImprintLink, '\0' );
            }
            if( !String.IsNullOrEmpty( aManifest.AppEulaLink ) ) {
                __AddItem( Txt.Get( "HelpMenu_Eula" ), ICONNAME_IMPRINT, aManifest.AppEulaLink, '\0' );
            }
            if( !String.IsNullOrEmpty( aManifest.AppPrivacyLink ) ) {
                __AddItem( Txt.Get( "HelpMenu_Privacy" ), ICONNAME_PRIVACY, aManifest.AppPrivacyLink, '\0' );
            }
            //---------------------------------------------------------------
            IHelpMenuItem[] vMenu = vHelpMenuItems.ToArray();
            return vMenu;
        }
        //===================================================================
        public virtual bool Execute( IHelpMenuItem aMenuItem ) {
            //---------------------------------------------------------------
            bool fSuccess = false;
            // The scheme picks the handler. The prefixes cut off below are the scheme plus its
            // colon, so "view:ViewTraces" becomes "ViewTraces" after Substring(5); "tel:" is four
            // characters and "youtube:" is eight.
            switch( aMenuItem.ActionUrl.Scheme ) {
            case "mailto":
                // The item's own address is not passed on; HelpSendSupportEMail receives null.
                m_aPayments.HelpSendSupportEMail( null );
                fSuccess = true;
                break;
            case "tel":
                fSuccess = App.Singleton.LaunchPhoneDialer( aMenuItem.ActionUrl.AbsoluteUri.Substring( 4 ) );
                break;
            case "view":
                ViewID nViewID = ViewName.GetViewID( aMenuItem.ActionUrl.AbsoluteUri.Substring( 5 ) );
                fSuccess = NavigateTo( nViewID );
                break;
            case "youtube":
                String sVideoID = aMenuItem.ActionUrl.AbsoluteUri.Substring( 8 );
                fSuccess = WatchYouTube( sVideoID );
                break;
            default:
                // Anything not matched above, such as an http or https link from the manifest, is
                // opened as a web page with its full URI.
                fSuccess = App.Singleton.LaunchWebPage( aMenuItem.ActionUrl.AbsoluteUri );
                break;
            }
            return fSuccess;
        }
        //===================================================================
        public virtual bool NavigateTo( ViewID nViewID ) {
            // Default for view items: false, so Execute reports failure unless a subclass
            // overrides this.
            return false;
        }
        //===================================================================
        public virtual bool WatchYouTube( String sVideoID ) {
            // Same default as NavigateTo, applied to video items.
            return false;
        }
    }
}
