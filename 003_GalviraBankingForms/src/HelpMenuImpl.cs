/*
 * Turns the help items built by the HelpMenu base into an app popup menu and supplies the
 * navigation and video actions those items call. CreateMenu stores the callback that NavigateTo
 * invokes, so it has to run before any navigation. Each menu item carries its help item as its
 * tag, and a click passes that item back to the base Execute.
 */
using Android.Content;
using Android.Views;
using Galvira.AppBase;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Forms;
using System;

namespace Galvira.BankingForms {

	#region HelpMenuImpl class

	public class HelpMenuImpl : HelpMenu {
		private Action<ViewID> m_fnNavigateView;

		/// <summary>
		/// AddHelpMenuGroup adds the MENUID_HELP item under MENUGROUP_HELP to an options menu.
		/// </summary>
		public const int MENUGROUP_HELP = 9;
		public const int MENUID_SHOP = 9001;
		public const int MENUID_HELP = 9002;


		public static void AddHelpMenuGroup(IMenu aMenu) {
			IMenuItem aMenuItem = aMenu.Add(MENUGROUP_HELP, MENUID_HELP, 0, HelpMenu.Caption);
			aMenuItem.SetIcon(Resource.Drawable.ic_help);
		}


		public HelpMenuImpl(Payments aPayments) : base(aPayments) {
		}


		public Galvira.BotUtil.BotMenu CreateMenu(Action<ViewID> fnNavigateView) {
			m_fnNavigateView = fnNavigateView;

			// Payments is cast to PaymentsImpl to reach the activity; any other Payments type
			// would throw InvalidCastException.
			var aActivity = ((PaymentsImpl)Payments).Activity;
			var aIconSource = new ToolIconSource(aActivity);
			var aBotMenu = new BotUtil.BotMenu(aActivity);

			foreach (var aItem in CreateHelpMenu()) {
				var aBotMenuItem = new BotUtil.BotMenuItem();

				// A name of "-" marks a divider, which gets no text, icon, tag or click handler.
				if (aItem.Name == "-") {
					aBotMenuItem.ItemType = BotUtil.BotMenuListItemType.Divider;
				}
				else {
					aBotMenuItem.Text = aItem.Name;
					aBotMenuItem.ImageDrawable = aIconSource.GetIcon(aItem.IconName);
					aBotMenuItem.TagObject = aItem;
					aBotMenuItem.Click += Item_Click;
				}
				aBotMenu.AddItem(aBotMenuItem);
			}
			return aBotMenu;
		}


		public override bool NavigateTo(ViewID nViewID) {
			// Always reports success, and the navigation itself is done by the callback given to
			// CreateMenu.
			m_fnNavigateView(nViewID);
			return true;
		}


		public override bool WatchYouTube(string sVideoID) {
			var aActivity = ((PaymentsImpl)Payments).Activity;

			HelpVideo.WatchYouTubeVideo(aActivity, sVideoID);
			return true;
		}


		// Event handlers...


		private void Item_Click(object aSender, BotMenuItemClickEventArgs e) {
			// The tag was set to the help item in CreateMenu, so it casts back to IHelpMenuItem.
			var aBotMenuItem = (BotUtil.BotMenuItem)aSender;

			Execute((IHelpMenuItem)aBotMenuItem.TagObject);
		}
	}

	#endregion
}
