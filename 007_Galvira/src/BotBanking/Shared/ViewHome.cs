/*
 * The home screen lists account choices and notifications from a HomeView through a
 * ViewHomeListAdapter, which calls back into this view through IViewHomeListAdapterCallback. Two
 * commands drive the chrome: CommandRundruf sets the send/receive button's label and enabled
 * state, and CommandCheckAll decides whether the FAB is visible. Tapping an account selects it in
 * the session and navigates on, while tapping a notification runs its action. The scroll position
 * is written to session state in OnTeardown and restored in OnShown, so it survives switching
 * views. The edit button is off; instead, OnEditList and the adapter's callback open a per-account
 * context menu.
 */
using System;
using Google.Android.Material.FloatingActionButton;
using Android.Content;
using Android.Views;
using Android.Widget;
using Galvira.FinModel;
using Galvira.BankingViews;
using Galvira.BankingForms;
using Galvira.BotUtil;
using Galvira.BotBanking.ListAdapters;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;
using IViewHomeListAdapterCallback = Galvira.BotBanking.ListAdapters.IViewHomeListAdapterCallback;

namespace Galvira.BotBanking.Shared
{
	//---------------------------------------------------------------------------
	public sealed class ViewHome : ViewBase, IViewHomeListAdapterCallback
	{
		#region Construction

		//-----------------------------------------------------------------------
		public ViewHome(IMainActivityLegacy aMainActivity)
			: base(aMainActivity, ViewID.Home, Resource.Layout.viewhome)
		{
		}

		#endregion

		#region Constants

		/// <summary>
		/// Session-state keys under which OnTeardown stores the scroll position and OnShown reads
		/// it back.
		/// </summary>
		private const string SESSIONSTATE_FIRSTVISIBLEPOS = "ViewHome_FirstVisiblePos";
		private const string SESSIONSTATE_TOPOFFSET = "ViewHome_TopOffset";

		//-----------------------------------------------------------------------
		#endregion

		#region Overrides

		//-----------------------------------------------------------------------
		protected override void OnSetup(ViewGroup aViewLayout)
		{
			// Cached because the commands and the HomeView are all built on the same model.
			m_aModel = ModelSession.Singleton.Model;

			// Hide EditButton in ViewBase, not useful for this very special EditMode
			this.EnableEdit(false);

			// Menu items
			AddSendReceiveMenuItem();
			// The remit item is added only when not in split view.
			if (!MainActivity.SplitView)
			{
				AddRemittMenuItem();
			}

			// Update Commands
			m_aRundrufCommand = new CommandRundruf(m_aModel, MainActivity.Banking);
			// The handler keeps the button in step with the command after setup.
			m_aRundrufCommand.EnabledChanged += new EventHandler(RundrufCommand_EnabledChanged);
			// Called once here, because EnabledChanged only reports later changes.
			_RefreshSendReceive();

			m_aCheckAllCommand = new CommandCheckAll(m_aModel);
			m_aCheckAllCommand.EnabledChanged += new EventHandler(CheckAllCommand_EnabledChanged);

			// View
			m_aHomeView = new HomeView(m_aModel);
			// HomeView_Changed updates the adapter and the empty text.
			m_aHomeView.Changed += new EventHandler<EventArgs>(HomeView_Changed);

			// Adapter
			m_aAdapter = new ViewHomeListAdapter(this, m_aHomeView);
			SetListAdapter(m_aAdapter, true);

			// Context menu
			m_aContextMenu = new ContextMenuHome(MainActivity.Payments, MainActivity.Banking);
			// ContextMenu_Activated handles the items chosen from the menu opened in
			// OpenAccountContextMenu.
			m_aContextMenu.Activated += new EventHandler<ModelContextMenu.ActivatedArgs>(ContextMenu_Activated);
		}

		//-----------------------------------------------------------------------
		protected override void OnShown()
		{
			// Restore saved state if available
			int iFirstVisiblePosition =	ModelSession.Singleton.GetSessionStateInt(SESSIONSTATE_FIRSTVISIBLEPOS);
			// When both values are zero the list is left alone, which is already the top; a
			// position of 0 with an offset of -12 is still restored.
			int iTopOffset = ModelSession.Singleton.GetSessionStateInt(SESSIONSTATE_TOPOFFSET);
			if (iFirstVisiblePosition > 0 || iTopOffset != 0)
			{
				ListView.SetSelectionFromTop(iFirstVisiblePosition, iTopOffset);
			}
		}

		//-----------------------------------------------------------------------
		public override IModelObjectView ModelView
		{
			get
			{
				return m_aHomeView;
			}
		}

		//-----------------------------------------------------------------------
		protected override void OnTeardown()
		{
			// The adapter reference is dropped first, while the list itself is still read below to
			// capture the scroll position.
			m_aAdapter = null;

			if (m_aCheckAllCommand != null)
			{
				m_aCheckAllCommand.EnabledChanged -= new EventHandler(CheckAllCommand_EnabledChanged);
				m_aCheckAllCommand.Dispose();
				m_aCheckAllCommand = null;
			}

			if (m_aRundrufCommand != null)
			{
				m_aRundrufCommand.EnabledChanged -= new EventHandler(RundrufCommand_EnabledChanged);
				m_aRundrufCommand.Dispose();
				m_aRundrufCommand = null;
			}

			if (m_aHomeView != null)
			{
				m_aHomeView.Changed -= new EventHandler<EventArgs>(HomeView_Changed);
				m_aHomeView.Dispose();
				m_aHomeView = null;
			}

			// Explicitly save state when switching views
			// Get current scroll position
			View aChild = ListView.GetChildAt(0);
			// The offset is measured inside the padding: a first child at Top 14 with PaddingTop
			// 24 gives -10, which puts the row back 10 pixels above the padded top when
			// SetSelectionFromTop is called. An empty list gives 0.
			int iTopOffset = (aChild == null) ? 0 : aChild.Top - ListView.PaddingTop;
			int iFirstVisiblePosition = ListView.FirstVisiblePosition;

			// Save
			ModelSession.Singleton.SetSessionStateInt(SESSIONSTATE_TOPOFFSET, iTopOffset);
			ModelSession.Singleton.SetSessionStateInt(SESSIONSTATE_FIRSTVISIBLEPOS, iFirstVisiblePosition);
		}

		//-----------------------------------------------------------------------
		protected override void OnSetupFAB(FloatingActionButton aFAB)
		{
			// The FAB is visible only while the check-all command is enabled; its EnabledChanged
			// event re-runs this through SetupFAB.
			aFAB.Visibility = m_aCheckAllCommand.Enabled ? ViewStates.Visible : ViewStates.Gone;
		}

		//-----------------------------------------------------------------------
		protected override ModelObject OnGetObject(int nPosition)
		{
			// This can be null for rows that are not account choices, such as notifications.
			return m_aAdapter.GetAcctChoiceAt(nPosition);
		}

		//-----------------------------------------------------------------------
		protected override void OnAdd()
		{
			MainActivity.ShowNewAcct();
		}

		//-----------------------------------------------------------------------
		protected override void OnEditList(int nPosition)
		{
			AcctChoice oAcctChoice = m_aAdapter.GetAcctChoiceAt(nPosition);
			if (oAcctChoice == null)
			{
				return;
			}

			// An account opens its info, the edit-accounts entry opens the account editor, and
			// every other choice type opens the context menu.
			switch (oAcctChoice.ChoiceType)
			{
				case AcctChoiceType.Acct:
				{
					Acct oAcct = (Acct)oAcctChoice;
					MainActivity.Payments.ShowAcctInfo(oAcct);
				}
				break;
				
				case AcctChoiceType.EditAccts:
					MainActivity.ShowEditAccts();
				break;

				default:
					OpenAccountContextMenu(oAcctChoice);
					break;
			}
		}

		//-----------------------------------------------------------------------
		protected override void OnSendReceive()
		{
			m_aRundrufCommand.Execute();
		}

		//-----------------------------------------------------------------------
		protected override void OnListItemClick(int nPosition)
		{
			AcctChoice oAcctChoice = m_aAdapter.GetAcctChoiceAt(nPosition);
			if (oAcctChoice != null)
			{
				// The choice is stored in the session before navigating, so the target view can
				// pick it up; PayCheck builds go to PayCheck, others to Payments.
				ModelSession.Singleton.SelectAcctChoice(oAcctChoice);
				MainActivity.NavigateTo(ModelOEM.PayCheck ? ViewID.PayCheck : ViewID.Payments);
			}
			else
			{
				// A row without an account choice is tried as a notification.
				ModelNotification oNotification = m_aAdapter.GetNotificationAt(nPosition);
				if (oNotification != null)
				{
					MainActivity.ExecuteNotificationAction(oNotification);
				}
			}
		}

		//-----------------------------------------------------------------------
		protected override void OnFABClick()
		{
			// A tap while the command is disabled does nothing.
			if (m_aCheckAllCommand.Enabled)
			{
				m_aCheckAllCommand.Execute();
			}
		}

		//-----------------------------------------------------------------------
		#endregion

		#region IViewHomeListAdapterCallback

		//-----------------------------------------------------------------------
		public bool HighlightSelectedAcctChoice
		{
			get
			{
				// Rows are highlighted only in split view, where the selected account stays
				// visible next to the list.
				return MainActivity.SplitView;
			}
		}

		//-----------------------------------------------------------------------
		public void OpenAccountContextMenu(AcctChoice aAcctChoice)
		{
			if (aAcctChoice != null)
			{
				// Enabled states are refreshed for this single-item selection before the menu is
				// built, so its entries match this choice.
				ModelObjectList rgModelObjects = new ModelObjectList(aAcctChoice);
				m_aContextMenu.RefreshEnabledStates(rgModelObjects);

				BotMenu oBotMenu = ContextMenuImpl.CreateContextMenu(Activity, m_aContextMenu);
				oBotMenu.Choose(rgModelObjects);
			}
		}

		//-----------------------------------------------------------------------
		#endregion

		#region ContextMenu

		//-----------------------------------------------------------------------
		private void ContextMenu_Activated(object sender, ModelContextMenu.ActivatedArgs e)
		{
			string sID = e.MenuItem.ID;

			// Only the HomeAccountList entry is handled here; other IDs are ignored.
			if (sID == "HomeAccountList")
			{
				// Edit
				MainActivity.ShowEditAccts();
			}
		}

		//-----------------------------------------------------------------------
		#endregion

		#region Model Events

		//-----------------------------------------------------------------------
		private void HomeView_Changed(object sender, EventArgs e)
		{
			_RefreshListView();
		}

		//-----------------------------------------------------------------------
		private void CheckAllCommand_EnabledChanged(object sender, EventArgs e)
		{
			SetupFAB();
		}

		//-----------------------------------------------------------------------
		private void RundrufCommand_EnabledChanged(object sender, EventArgs e)
		{
			_RefreshSendReceive();
		}

		//-----------------------------------------------------------------------
		#endregion

		#region Implementation Refresh Methods

		//-----------------------------------------------------------------------
		private void _RefreshListView()
		{
			// The adapter reads from the HomeView it was given, so Update needs no arguments.
			m_aAdapter.Update();
			SetEmptyText(m_aHomeView.EmptyText);
		}

		//-----------------------------------------------------------------------
		private void _RefreshSendReceive()
		{
			// Both the label and the enabled state come from the command, so the button follows
			// it.
			EnableSendReceive(m_aRundrufCommand.Name, m_aRundrufCommand.Enabled);
		}

		//-----------------------------------------------------------------------
		#endregion

		#region Fields

		private Model					m_aModel = null;
		/// <summary>
		/// The view, both commands and the context menu are created in OnSetup; OnTeardown disposes
		/// the view and the commands.
		/// </summary>
		private HomeView				m_aHomeView = null;
		private CommandCheckAll			m_aCheckAllCommand = null;
		private CommandRundruf			m_aRundrufCommand = null;
		private ModelContextMenu		m_aContextMenu = null;
		private ViewHomeListAdapter		m_aAdapter = null;

		#endregion
	}
}
