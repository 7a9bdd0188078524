/*
 * Android side of the banking form panel. It gives the shared BankingPanel base its platform
 * pieces: payment and online-banking helpers, a payment menu shown as a BotMenu, browser
 * launching, and icon lookup. GetDrawable tries several icon sources in a fixed order, creating
 * each on first use, before it falls back to the base image library. Components that start other
 * activities register through PayeeComponent or IbanComponent. OnActivityResult then uses the
 * request code to pass each result back to the right component, and a result from the accounts
 * screen refills the form.
 */
using System;

using AndroidX.AppCompat.App;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;

using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Sepa;

namespace Galvira.BankingForms
{
	public abstract class BankingPanelImpl : BankingPanel
	{
		/// <summary>
		/// Request codes passed to StartActivityForResult. Each must stay distinct because
		/// OnActivityResult switches on them, and any code not listed here goes to the base
		/// handler.
		/// </summary>
		public const int
			REQUESTCODE_IBANHELPERACTIVITY = 7076,
			REQUESTCODE_EDITACCTSACTIVITY  = 7077,
			REQUESTCODE_PAYEEGRABPHOTO = 7078,
			REQUESTCODE_PAYEEGRABQR = 7079;

		/// <summary>
		/// Photo and QR results reach the payee component only while it is registered here; if this
		/// is null, those results are dropped.
		/// </summary>
		private PayeeComponentImpl
			m_aPayeeComponent;
		/// <summary>
		/// IBAN helper results are forwarded only while this is set.
		/// </summary>
		private IbanComponentImpl
			m_aIbanComponent;

		/// <summary>
		/// Category components reach this shared instance by casting their form to
		/// BankingPanelImpl.
		/// </summary>
		private CategoryIconSource
			m_aCategoryIconSource;
		private PrefsIconSource
			m_aPrefsIconSource;
		private PaymtIconSource
			m_aPaymtIconSource;
		private ViewIconSource
			m_aViewIconSource;

		protected BankingPanelImpl(Model aModel) : base(aModel)
		{
			// The factory is assigned only while it is still null, so a factory set earlier is
			// kept.
			if (BankingComponentFactory == null)
			{
				BankingComponentFactory = new BankingComponentFactoryImpl();
			}

		}

		public PayeeComponentImpl PayeeComponent
		{
			get { return m_aPayeeComponent; }
			set { m_aPayeeComponent = value; }
		}

		public IbanComponentImpl IbanComponent
		{
			get { return m_aIbanComponent; }
			set { m_aIbanComponent = value; }
		}

		public CategoryIconSource CategoryIconSource
		{
			get
			{
				if (m_aCategoryIconSource == null)
				{
					// Built from Activity, so the first read needs the panel to have an activity
					// already.
					m_aCategoryIconSource = new CategoryIconSource(Activity);
				}
				return m_aCategoryIconSource;
			}
		}

		/// <summary>
		/// Opens the accounts screen; the form is filled in again when it returns.
		/// </summary>
		protected void ShowEditAccts()
		{
			Activity.StartActivityForResult(typeof(EditAcctsActivity), REQUESTCODE_EDITACCTSACTIVITY);
		}

		protected override Payments CreatePayments()
		{
			return new PaymentsImpl(Model, Activity);
		}

		protected override OnlineBanking CreateBanking()
		{
			return new OnlineBankingImpl(Activity);
		}

		protected override void ShowPaymtMenu(FormToolbarComponent aToolbarComponent, PaymtMenu aMenu)
		{
			BotMenu aBotMenu = CreatePaymtMenu(Activity, aMenu);
			// FormCancel closes the menu before the chosen item runs.
			aBotMenu.Choose((aSender, aClick) => {
				FormCancel(); // Close menu
				PaymtMenuItem aItem = aMenu.Items[aClick.Which];
				aItem.Execute();
			});
		}

		protected override void OpenBrowser(string sURL)
		{
			// Any exception from parsing the URL or starting the view intent is caught and
			// ignored, so the call simply does nothing if no app can handle the URL.
			try
			{
				Intent aIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(sURL));
				Activity.StartActivity(aIntent);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Each source is tried only while nothing has been found yet. Names with the account
		/// prefix go to account logos with the prefix stripped, and names with the view prefix go
		/// to report-view icons. Every non-empty name is then tried in full on settings icons and
		/// then payment icons. A null or empty name goes straight to the base image library.
		/// </summary>
		public override Android.Graphics.Drawables.Drawable GetDrawable(Context aContext, string sImageName)
		{
			Android.Graphics.Drawables.Drawable DRW = null;
			if (!string.IsNullOrEmpty(sImageName))
			{
				// Account Logo
				if (DRW == null && sImageName.StartsWith(ICONNAME_ACCTICONPREFIX))
				{
					DRW = AcctLogoSource.LoadCroppedIconDrawable(aContext, sImageName.Substring(ICONNAME_ACCTICONPREFIX.Length));
				}
				// Account Report Views
				if (DRW == null && sImageName.StartsWith(ICONNAME_VIEWICONPREFIX))
				{
					// The context of the first call creates the source, and later calls reuse it.
					if (m_aViewIconSource == null)
					{
						m_aViewIconSource = new ViewIconSource(aContext);
					}
					DRW = m_aViewIconSource.GetIcon(sImageName.Substring(ICONNAME_VIEWICONPREFIX.Length));
				}
				// Settings Icons
				if (DRW == null)
				{
					if (m_aPrefsIconSource == null)
					{
						m_aPrefsIconSource = new PrefsIconSource(aContext);
					}
					DRW = m_aPrefsIconSource.GetIcon(sImageName);
				}
				// Payment Method Icons
				if (DRW == null)
				{
					if (m_aPaymtIconSource == null)
					{
						m_aPaymtIconSource = new PaymtIconSource(aContext);
					}
					DRW = m_aPaymtIconSource.GetIcon(sImageName);
				}
			}
			// Image Library
			if (DRW == null)
			{
				DRW = base.GetDrawable(aContext, sImageName);
			}
			return DRW;
		}

		/// <summary>
		/// Maps toolbar icon names to drawable resources; any other name, null included, returns 0.
		/// </summary>
		public override int GetDrawableResID(string sImageName)
		{
			int nIconResID = 0;
			switch (sImageName)
			{
			case ICONNAME_TOOLCATEGORY:
				nIconResID = Resource.Drawable.ic_menu_category;
				break;
			case ICONNAME_TOOLFLAG:
				nIconResID = Resource.Drawable.ic_menu_flag;
				break;
			case ICONNAME_TOOLFLAGOK:
				nIconResID = Resource.Drawable.ic_flag_ok;
				break;
			case ICONNAME_TOOLNEWORDER:
				nIconResID = Resource.Drawable.ic_tool_neworder;
				break;
			case ICONNAME_TOOLSPLIT:
				nIconResID = Resource.Drawable.ic_menu_split;
				break;
			case ICONNAME_TOOLBATCH:
				nIconResID = Resource.Drawable.ic_tool_batch;
				break;
			case ICONNAME_TOOLALARM:
				nIconResID = Resource.Drawable.ic_menu_replenish;
				break;
			case ICONNAME_TOOLALARMOFF:
				nIconResID = Resource.Drawable.ic_menu_replenish_off;
				break;
			}
			return nIconResID;
		}

		/// <summary>
		/// Builds a new menu on each call. A non-empty title becomes the header, each DIVIDER item
		/// becomes a divider, and every other item becomes an entry showing its name and payment
		/// icon.
		/// </summary>
		static public BotMenu CreatePaymtMenu(Activity aParentActivity, PaymtMenu aPaymtMenu)
		{
			PaymtIconSource aPaymtIconSource = new PaymtIconSource(aParentActivity);
			BotMenu aBotMenu = new BotMenu(aParentActivity);
			if (!String.IsNullOrEmpty(aPaymtMenu.Title))
			{
				aBotMenu.AddHeader(aPaymtMenu.Title);
			}
			foreach (PaymtMenuItem aPaymtMenuItem in aPaymtMenu.Items)
			{
				if (aPaymtMenuItem.ItemType == PaymtMenuItemType.DIVIDER)
				{
					aBotMenu.AddDivider();
				}
				else {
					BotMenuItem aBotMenuItem = new BotMenuItem();
					aBotMenuItem.Text = aPaymtMenuItem.Name;
					aBotMenuItem.ImageDrawable = aPaymtIconSource.GetIcon(aPaymtMenuItem.IconName);
					// C# gives each foreach iteration its own variable, so each entry runs the
					// item it was built from.
					aBotMenuItem.Click += (a, e) => {
						aPaymtMenuItem.Execute();
					};
					aBotMenu.AddItem(aBotMenuItem);
				}
			}
			return aBotMenu;
		}

		public override void OnActivityResult(int nRequestCode, Result nResultCode, Intent aIntent)
		{
			switch (nRequestCode)
			{
			case REQUESTCODE_EDITACCTSACTIVITY:
				// Start over. ViewModel.UpdateValues could eventually also find
				// outside changes for the same ModelObject.
				FormFillIn(FormObject);
				break;

			case REQUESTCODE_IBANHELPERACTIVITY:
				if (m_aIbanComponent != null)
				{
					m_aIbanComponent.OnActivityResult(nResultCode, aIntent);
				}
				break;

			// Both codes go to the payee component, which also receives the request code so it can
			// tell photo results from QR results.
			case REQUESTCODE_PAYEEGRABPHOTO:
			case REQUESTCODE_PAYEEGRABQR:
				if (m_aPayeeComponent != null)
				{
					m_aPayeeComponent.OnActivityResult(nRequestCode, nResultCode, aIntent);
				}
				break;

			default:
				base.OnActivityResult(nRequestCode, nResultCode, aIntent);
				break;
			}
		}
	}

}
