/*
 * Drives the home screen: a list of all accounts that can also contain an outbox warning row, a
 * drawer menu of navigation and tool entries, a double-check button, and a status line with the
 * total balance. The drawer menu is built once in the constructor and turned into a view in
 * OnGetDrawer. OnSetup and OnTeardown attach and detach handlers on the layout controls of each
 * setup. OnRefresh either rebuilds the ViewHomeListAdapter, keeping the first visible account in
 * view, or only notifies it. It then updates the send/receive and double-check buttons and the
 * balance. Row taps route by account type to the matching view, and context menu items act on the
 * account at the pressed position.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Galvira.AppBase;
using Galvira.BotUtil;
using Galvira.Crypto;
using Galvira.Forms;
using Galvira.FinModel;
using Net = Android.Net;

namespace Galvira.Banking
{
	/////////////////////////////////////////////////////////////////////////////
	// ViewHome

	/// <summary>ViewHome is the view that displays the accounts drawer list,
	/// and below it the object of the highlighted account in the drawer.</summary>
	internal sealed class ViewHome : ViewBase
	{
		/////////////////////////////////////////////////////////////////////////

		private Model m_aModel;

		/// <summary>
		/// Same collection as m_aModel.Accts, used for the balance total in _UpdateStatus.
		/// </summary>
		private Accts m_vAccts;


		private BotMenu m_aMenu;


		private ImageButton m_aDrawerButton;

		private ImageButton m_aDoubleCheckButton;

		private TextView m_aStatusValueTextView;


		private ViewHomeListAdapter m_aAdapter;

		/// <summary>
		/// Account shown as highlighted in the list; it is set through HighlightAcct and used as
		/// the fallback when OnRefresh restores the scroll position.
		/// </summary>
		private Acct m_aHightlightAcct;


		/// <summary>ViewHome is the view that displays the accounts drawer list,
		/// and below it the object of the highlighted account in the drawer.</summary>
		internal ViewHome(MainActivity aMainActivity)
			: base(aMainActivity, ViewID.Home, Resource.Layout.HomeView)
		{
			m_aModel = aMainActivity.Model;

			m_vAccts = m_aModel.Accts;


			// Create drawer menu
			m_aMenu = new BotMenu(aMainActivity);

			m_aMenu.AddHeader(Resource.String.Terms_App_Menu);
			m_aMenu.AddItem(Resource.String.Terms_Search, Resource.Drawable.ic_find, SearchItem_Click);
			m_aMenu.AddItem(Resource.String.Terms_Totals, Resource.Drawable.ic_report, TotalsItem_Click);
			m_aMenu.AddItem(Resource.String.Terms_Categories, Resource.Drawable.ic_info, CategoriesItem_Click);
			m_aMenu.AddItem(Resource.String.Terms_Payees, Resource.Drawable.ic_payee, PayeesItem_Click);

			m_aMenu.AddGap();

			m_aMenu.AddItem(Resource.String.Terms_Contacts, Resource.Drawable.ic_contact, ContactsItem_Click);
			m_aMenu.AddItem(Resource.String.Terms_TanList_Plural, Resource.Drawable.ic_tanlist, TanListsItem_Click);
			m_aMenu.AddItem(Resource.String.Terms_Outbox, Resource.Drawable.ic_credit, OutboxItem_Click);

			m_aMenu.AddDivider(Resource.String.Terms_Options);

			m_aMenu.AddItem(Resource.String.Terms_Edit_Accounts_For_Menu, 0, EditAcctsItem_Click);
			m_aMenu.AddItem(Resource.String.Terms_Settings_Menu, Resource.Drawable.ic_settings, SettingsItem_Click);

			m_aMenu.AddDivider(Resource.String.Terms_Import_Export);

			m_aMenu.AddItem(Resource.String.Terms_IbanHelper, 0, IbanHelperItem_Click);
			m_aMenu.AddItem(Resource.String.Terms_Import, 0, ImportItem_Click);
			m_aMenu.AddItem(Resource.String.Terms_Export, 0, ExportItem_Click);

			m_aMenu.AddDivider(Resource.String.Terms_Info);

			m_aMenu.AddItem(Resource.String.Terms_Traces, 0, TracesItem_Click);

			// The support mail, manual and FAQ entries appear only when the manifest provides the
			// value; their handlers read the same manifest fields again when clicked.
			AppManifest aManifest = App.Singleton.Manifest;
			if (aManifest.AppSupportEMail != null)
				m_aMenu.AddItem(Resource.String.Terms_Support_EMail, 0, MailItem_Click);
			if (aManifest.AppManualLink != null)
				m_aMenu.AddItem(Resource.String.Terms_Manual, 0, ManualItem_Click);
			if (aManifest.AppFAQLink != null)
				m_aMenu.AddItem(Resource.String.Terms_FAQ, 0, FAQItem_Click);

			m_aMenu.Close += Menu_Close;
		}


		protected override void OnSetup(Acct aAcct, ViewGroup aViewLayout)
		{
			EnableAddButton(true);


			// Setup view controls
			Button aStarterTextView = aViewLayout.FindViewById<Button>(Resource.Id.StarterTextView);
			
			// A null starter text hides the button entirely. Otherwise the button is shown and,
			// only when a shop link is set, opens that link on tap.
			string sStarterInfo = m_aModel.GetStarterInfoText();
			if (sStarterInfo != null) {
				aStarterTextView.Text = sStarterInfo;
				aStarterTextView.Visibility = ViewStates.Visible;
				string sPlayStoreLink = App.Singleton.Manifest.AppShopLink;
				if (!string.IsNullOrEmpty(sPlayStoreLink))
					aStarterTextView.Click += delegate (object sender, EventArgs e) {
						Intent intent = new Intent (Intent.ActionView, Net.Uri.Parse (sPlayStoreLink));
						MainActivity.StartActivity (intent);
					};
			} else {
				aStarterTextView.Visibility = ViewStates.Gone;
			}


			m_aDrawerButton = aViewLayout.FindViewById<ImageButton>(Resource.Id.DrawerButton);
			m_aDrawerButton.Click += DrawerButton_Click;

			m_aDoubleCheckButton = aViewLayout.FindViewById<ImageButton>(Resource.Id.DoubleCheckButton);
			m_aDoubleCheckButton.Click += DoubleCheckButton_Click;
			m_aDoubleCheckButton.LongClick += DoubleCheckButton_LongClick;

			m_aStatusValueTextView = aViewLayout.FindViewById<TextView>(Resource.Id.StatusValueTextView);
		}

		protected override View OnGetDrawer(Acct aAcct, ViewGroup aParentLayout)
		{
			// Build drawer view from menu
			View vDrawerView = m_aMenu.BuildDrawer(MainActivity, aParentLayout);
			// The drawer gets a width of 272 scaled by Bot.ScaleDP, the full parent height and
			// left gravity, so it opens from the left edge.
			vDrawerView.LayoutParameters =
				new DrawerLayout.LayoutParams(Bot.ScaleDP(vDrawerView.Context, 272d),
					ViewGroup.LayoutParams.MatchParent, (int)GravityFlags.Left);
			return vDrawerView;
		}

		protected override void OnTeardown()
		{
			// Removes the handlers added in OnSetup before dropping the references. The adapter is
			// dropped too, so the next OnRefresh builds a new one.
			m_aDrawerButton.Click -= DrawerButton_Click;
			m_aDrawerButton = null;

			m_aDoubleCheckButton.Click -= DoubleCheckButton_Click;
			m_aDoubleCheckButton.LongClick -= DoubleCheckButton_LongClick;
			m_aDoubleCheckButton = null;

			m_aStatusValueTextView = null;


			m_aAdapter = null;
		}

		protected override void OnRefresh(bool fFullRefresh)
		{
			// A full refresh, or the first refresh after setup when no adapter exists, rebuilds
			// the adapter; otherwise the existing adapter is only notified of changes.
			if (fFullRefresh || m_aAdapter == null) {
				// Save highlighted account
				Acct aHighlightedAcct = m_aHightlightAcct;
				// The highlighted account is the fallback. When an adapter exists and a first
				// visible position is known, the account at that position replaces it, even with
				// null when no account is at that row, in which case no position is restored.
				if (m_aAdapter != null) {
					int nFirstVisiblePosition = GetFirstVisiblePosition();
					if (nFirstVisiblePosition >= 0)
						aHighlightedAcct = m_aAdapter.GetAcctAt(nFirstVisiblePosition);
				}

				// Refresh view controls
				Acct[] vAccts = m_aModel.Accts.GetAccts(AcctTypes.All, true, true, OutboxOrderType.None);
				m_aAdapter = new ViewHomeListAdapter(this, m_aModel.Outbox, vAccts);
				this.SetListAdapter(m_aAdapter, null);

				// Highlight same account
				if (aHighlightedAcct != null) {
					int nPosition = m_aAdapter.GetPosition(aHighlightedAcct);
					if (nPosition >= 0)
						SetSelection(nPosition);
				}
			} else
				m_aAdapter.NotifyDataSetChanged();

			// These button states are updated on every refresh, not only on rebuilds. Send/receive
			// follows whether online accounts exist, and the double-check button is dimmed to
			// alpha 96 of 255 when disabled.
			EnableSendReceiveButton(m_aModel.HaveOnlineAccts(AcctTypes.All));

			bool fEnabled = m_aModel.Accts.EnableCheckAll;
			m_aDoubleCheckButton.Enabled = fEnabled;
			m_aDoubleCheckButton.SetAlpha(fEnabled ? 255 : 96);

			_UpdateStatus();
		}

		protected override ModelObject OnGetObject(int nPosition)
		{
			return m_aAdapter.GetAcctAt(nPosition);
		}

		protected override void OnAdd()
		{
			MainActivity.ShowNewAcct();
		}

		protected override void OnSendReceive()
		{
			OnlineBanking.SendReceiveAll(MainActivity);
		}

		protected override void OnListItemClick(int nPosition)
		{
			Acct aAcct = m_aAdapter.GetAcctAt(nPosition);
			if (aAcct != null) {
				// Type flags are tested in order: main account types, then portfolio, then assets.
				// An account with several of these bits goes to the first matching view, and an
				// account with none of them does nothing.
				if ((byte)(aAcct.AcctType & AcctTypes.MainAcctTypes) != 0) {
					MainActivity.NavigateTo(ViewID.Acct, aAcct);
					return;
				}
				if ((byte)(aAcct.AcctType & AcctTypes.Portfolio) != 0) {
					MainActivity.NavigateTo(ViewID.Portfolio, aAcct);
					return;
				}
				if ((byte)(aAcct.AcctType & AcctTypes.Assets) != 0) {
					MainActivity.NavigateTo(ViewID.Assets, aAcct);
					return;
				}
			} else if (m_aAdapter.IsOutboxWarningAt(nPosition)) {
				// A row without an account acts only when it is the outbox warning, and then sends
				// the model's whole outbox.
				OnlineBanking.SendOutbox(MainActivity, m_aModel.Outbox);
			}
		}

		protected override int OnGetContextMenuResourceID(int nPosition)
		{
			// The outbox warning row gets 0 instead of the HomeAcct menu resource.
			return m_aAdapter.IsOutboxWarningAt(nPosition) ? 0 : Resource.Menu.HomeAcct;
		}

		protected override void OnOpenContextMenu(IContextMenu aMenu, int nPosition)
		{
			Acct aAcct = m_aAdapter.GetAcctAt(nPosition);
			// Without an account at the position every item is disabled. The balance item also
			// needs a main account type, and the && keeps aAcct from being read when it is null.
			bool fSelected = (aAcct != null);
			if (fSelected)
				aMenu.SetHeaderTitle(aAcct.AcctName);

			IMenuItem aDeleteMenuItem = aMenu.FindItem(Resource.Id.DeleteAcctMenuItem);
			aDeleteMenuItem.SetEnabled(fSelected);
			IMenuItem aEditDetailsMenuItem = aMenu.FindItem(Resource.Id.EditAcctDetailsMenuItem);
			aEditDetailsMenuItem.SetEnabled(fSelected);
			IMenuItem aEditBalanceMenuItem = aMenu.FindItem(Resource.Id.EditAcctBalanceMenuItem);
			aEditBalanceMenuItem.SetEnabled(fSelected && (byte)(aAcct.AcctType & AcctTypes.MainAcctTypes) != 0);
			IMenuItem aAdjustingOptionsMenuItem = aMenu.FindItem(Resource.Id.AcctAdjustingOptionsMenuItem);
			aAdjustingOptionsMenuItem.SetEnabled(fSelected);
		}

		protected override bool OnContextItemSelected(IMenuItem aMenuItem, int nPosition)
		{
			Acct aAcct = m_aAdapter.GetAcctAt(nPosition);
			// If there is no account at the position, or the menu item id is unknown, the method
			// returns false to report the selection as unhandled.
			if (aAcct == null)
				return false;
			bool fHandled = false;

			switch (aMenuItem.ItemId) {
				
				// Context menu for view of home accounts
				case Resource.Id.DeleteAcctMenuItem:
					MainActivity.DeleteAcct(MainActivity, aAcct);
					fHandled = true;
					break;
				case Resource.Id.EditAcctDetailsMenuItem:
					MainActivity.ShowEditAcctDetails(aAcct);
					fHandled = true;
					break;
				case Resource.Id.EditAcctBalanceMenuItem:
					MainActivity.ShowEditAcctBalance(aAcct);
					fHandled = true;
					break;
				case Resource.Id.AcctAdjustingOptionsMenuItem:
					MainActivity.ShowEditAcctSettings(aAcct);
					fHandled = true;
					break;
			}

			return fHandled;
		}

		public Acct HighlightAcct
		{
			get { return m_aHightlightAcct; }
			set {
				// Assigning the same account does nothing. A change redraws the rows only if an
				// adapter exists, since before the first refresh there is nothing to redraw.
				if (value != m_aHightlightAcct) {
					m_aHightlightAcct = value;
					if (m_aAdapter != null)
						m_aAdapter.NotifyDataSetChanged();
				}
			}
		}


		/////////////////////////////////////////////////////////////////////////

		// Drawer Menu Click


		private void Menu_Close(object sender, EventArgs e)
		{
			CloseDrawer(false);
		}

		private void SearchItem_Click(object sender, EventArgs e)
		{
			MainActivity.NavigateTo(ViewID.SearchResult, null);
		}

		private void TotalsItem_Click(object sender, EventArgs e)
		{
			MainActivity.NavigateTo(ViewID.Totals, null);
		}

		private void ContactsItem_Click(object sender, EventArgs e)
		{
			MainActivity.NavigateTo(ViewID.Contacts, null);
		}

		private void OutboxItem_Click(object sender, EventArgs e)
		{
			MainActivity.NavigateTo(ViewID.Outbox, null);
		}

		private void PayeesItem_Click(object sender, EventArgs e)
		{
			MainActivity.NavigateTo(ViewID.Payees, null);
		}

		private void CategoriesItem_Click(object sender, EventArgs e)
		{
			MainActivity.NavigateTo(ViewID.Categories, null);
		}

		private void TanListsItem_Click(object sender, EventArgs e)
		{
			MainActivity.NavigateTo(ViewID.TanLists, null);
		}

		private void EditAcctsItem_Click(object sender, EventArgs e)
		{
			MainActivity.ShowEditAccts();
		}

		private void SettingsItem_Click(object sender, EventArgs e)
		{
			SettingsFragment aPanel = new SettingsFragment(MainActivity, m_aModel);
			// Unlike the import, export and IBAN helper forms, which use FormMode.Done, settings
			// are shown with OK and Cancel over the model itself.
			MainActivity.ShowForm(9, aPanel, m_aModel,
				GetString(Resource.String.Terms_Options), FormMode.OkCancel,
				Resource.Layout.FormView);
		}

		private void IbanHelperItem_Click(object sender, EventArgs e)
		{
			// Show IBAN helper form
			IbanHelperObject aIbanHelper = new IbanHelperObject();
			IbanHelperPanel aPanel = new IbanHelperPanel(m_aModel);
			// The IBAN helper form works on a new IbanHelperObject rather than on the model, so
			// each opening gets its own object.
			MainActivity.ShowForm(16, aPanel, aIbanHelper,
				GetString(Resource.String.Terms_IbanHelper), FormMode.Done,
				Resource.Layout.FormView);
		}

		private void ImportItem_Click(object sender, EventArgs e)
		{
			ImportPanel aPanel = new ImportPanel(m_aModel);
			MainActivity.ShowForm(11, aPanel, m_aModel,
				GetString(Resource.String.Terms_Import), FormMode.Done,
				Resource.Layout.FormView);
		}

		private void ExportItem_Click(object sender, EventArgs e)
		{
			ExportPanelImpl aPanel = new ExportPanelImpl(m_aModel);
			MainActivity.ShowForm(10, aPanel, m_aModel,
				GetString(Resource.String.Terms_Export), FormMode.Done,
				Resource.Layout.FormView);
		}


		private void DrawerButton_Click(object sender, EventArgs e)
		{
			OpenDrawer();
		}

		private void DoubleCheckButton_Click(object sender, EventArgs e)
		{
			// Confirm with user
			BotDialogs.Confirm(MainActivity, Resource.String.Title_Question_Double_Check,
				delegate(object param0, DialogClickEventArgs param1)
				{
					// Runs only after the user confirms, then requests a single collection-change
					// refresh.
					m_aModel.Accts.CheckAll();
					MainActivity.Refresh(MainActivity.RefreshReason.ModelCollectionChanged);
				});
		}

		private void DoubleCheckButton_LongClick(object sender, View.LongClickEventArgs e)
		{
			// A long press explains the button with a long toast instead of running the check.
			int nToastResourceId = Resource.String.Details_Double_Check_Info;
			Toast.MakeText(MainActivity, nToastResourceId, ToastLength.Long).Show();
		}


		private void ManualItem_Click(object sender, EventArgs e)
		{
			_OpenUrl(App.Singleton.Manifest.AppManualLink);
		}

		private void FAQItem_Click(object sender, EventArgs e)
		{
			_OpenUrl(App.Singleton.Manifest.AppFAQLink);
		}

		private void TracesItem_Click(object sender, EventArgs e)
		{
			MainActivity.NavigateTo(ViewID.Traces, null);
		}


		private void MailItem_Click(object sender, EventArgs e)
		{
			// Any exception from building or starting the mail intent is swallowed, for example
			// when no app handles ActionSend, so the tap then does nothing.
			try
			{
				Intent aEMailIntent = new Intent(Intent.ActionSend);
				aEMailIntent.SetType("plain/text");

				aEMailIntent.PutExtra(Intent.ExtraEmail,
					new string[] { App.Singleton.Manifest.AppSupportEMail } );
				aEMailIntent.PutExtra(Intent.ExtraSubject,
					string.Format(GetString(Resource.String.Terms_EMail_Subject_Format),
						App.Singleton.Manifest.AppFullName));
				aEMailIntent.PutExtra(Intent.ExtraText,
					GetString(Resource.String.Terms_EMail_Text));

				MainActivity.StartActivity(aEMailIntent);
			}
			catch
			{
			}
		}


		// Update & Close


		private void _UpdateStatus()
		{
			// Only balances in EUR are totaled and shown. For example, a total of -12.50 takes the
			// negative font color, while 0 or more takes the positive one.
			string sCurrency = "EUR";
			decimal mBalance = m_vAccts.TotalBalance(sCurrency);
			string sBalanceText = m_aModel.FormatCurrency(mBalance, sCurrency);
			int nColorResourceId = (mBalance >= 0m) ? Resource.Color.c_Balance_Positive_Font : Resource.Color.c_Balance_Negative_Font;

			m_aStatusValueTextView.Text = sBalanceText;
			m_aStatusValueTextView.SetTextColor(MainActivity.Resources.GetColor(nColorResourceId));
		}


		private void _OpenUrl(string sUrl)
		{
			// As with the mail entry, any exception from parsing the URL or starting the viewer is
			// caught and ignored.
			try
			{
				Intent aWebIntent = new Intent(Intent.ActionView, Net.Uri.Parse(sUrl));
				MainActivity.StartActivity(aWebIntent);
			}
			catch
			{
			}
		}
	}
}
