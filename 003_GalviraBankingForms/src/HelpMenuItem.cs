/*
 * Menu entry carrying a name, an icon, an optional shortcut key and an action URL that
 * HelpMenu.Execute dispatches on. The shared Divider entry is named "-" and has no icon and no
 * URL.
 */
using System;
using Galvira.FinModel;

namespace Galvira.BankingForms {
    //=======================================================================
    public class HelpMenuItem : BaseMenuItem, IHelpMenuItem, IBaseMenuItem {
        //===================================================================
        public static HelpMenuItem Divider = new HelpMenuItem( "-", null, null );
        //-------------------------------------------------------------------
        private Uri m_aActionUrl;
        //===================================================================
        public HelpMenuItem( String sName, String sIconName, String sActionUrl, char chKeyChar = '\0' ) :
            base( sName, null, sIconName, chKeyChar ) {
            // An empty or null action leaves ActionUrl null. Any other string must parse as an
            // absolute URI, or the Uri constructor throws.
            if( !String.IsNullOrEmpty( sActionUrl ) ) {
                m_aActionUrl = new Uri( sActionUrl );
            }
        }
        //===================================================================
        public Uri ActionUrl {
            get {
                return m_aActionUrl;
            }
        }
    }
}
