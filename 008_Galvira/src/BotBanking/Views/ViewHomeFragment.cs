/*
 * Builds a home list from a HomeView over the session model, using a ViewHomeListAdapter that
 * shows account choices, notifications and an add-account row, with this fragment as the adapter's
 * callback. Item clicks are checked in that order: an account choice is selected in the session
 * and opens its first supported view, a notification runs its action, and the add-account row
 * starts the new-account flow. A CommandCheckAll, given Activity.RunOnUiThread, drives the FAB.
 * Swipe refresh sends and receives for all accounts and is enabled only when Banking exists, is
 * idle and some account has IsRundrufAcct set. Changed and EnabledChanged keep adapter, refresh
 * and FAB current until OnBankingDestroyView unhooks and disposes both sources.
 */
namespace Galvira.BotBanking.Views
{

	using System;
	using System.Collections.Generic;

	using Android.App;
	using Android.Content;
	using Android.Net;
	using Android.OS;
	using Android.Text;
	using Android.Util;
	using Android.Views;
	using Android.Widget;

	using Galvira.AppBase;
	using Galvira.BankingForms;
	using Galvira.BankingViews;
	using Galvira.Forms;
	using Galvira.FinModel;

	using BotBanking.ListAdapters;

	using AppCompatActivity = AndroidX.AppCompat.App.AppCompatActivity;
	using IModelObjectView = Galvira.BankingViews.IModelObjectView;


	// ************************************************************************
	//## --BEGIN CLASS--
	// ************************************************************************
	public class ViewHomeFragment : ViewBaseFragment, ListAdapters.IViewHomeListAdapterCallback
	{
		// ========================================================================
		// Instance Variables
		// ========================================================================

		private HomeView m_aModelView;
		/// <summary>
		/// Created with Activity.RunOnUiThread; its Enabled flag alone decides the FAB state, and
		/// OnBankingDestroyView disposes it.
		/// </summary>
		private CommandCheckAll m_aCheckAllCommand;

		/// <summary>
		/// Created by the overridable OnCreateAdapter; answers the position lookups for account
		/// choices, notifications and the add-account row.
		/// </summary>
		private BotBanking.ListAdapters.ViewHomeListAdapter m_aAdapter;


		// ========================================================================
		// Constructors
		// ========================================================================

		// ------------------------------------------------------------------------
		//## --BEGIN CONSTRUCTOR--
		// ------------------------------------------------------------------------
		public ViewHomeFragment() : base(Resource.Layout.viewhome_fragment)
		{
		}
		//## --END CONSTRUCTOR--


		// ========================================================================
		// Event Handlers
		// ========================================================================

		private void ModelView_Changed(object sender, System.EventArgs e)
		{
			// Changed is subscribed before OnCreateAdapter runs in OnBankingCreateView and the
			// adapter is cleared on destroy, so it can be null here.
			if (m_aAdapter != null)
			{
				m_aAdapter.Update();
			}
			// The account list can change, and with it whether refresh and the check-all command
			// apply, so both are checked again after every change.
			_EnableRefresh();
			_EnableFAB();
		}

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		private void CheckAllCommand_EnabledChanged(object sender, System.EventArgs e)
		{
			// Only the FAB depends on this command; refresh is not touched.
			_EnableFAB();
		}
		//## --END METHOD--


		// ========================================================================
		// IViewHomeListAdapterCallback
		// ========================================================================

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		public bool HighlightSelectedAcctChoice { get { return false; } }

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		public void OpenAccountContextMenu(AcctChoice aAcct)
		{
			// Only choices of type Account are cast to Acct and shown; null or other choice types
			// are ignored.
			if (aAcct != null && aAcct.ChoiceType == AcctChoiceType.Account)
			{
				Payments.ShowAcctInfo((Acct)aAcct);
			}
		}
		//## --END METHOD--


		// ========================================================================
		// Methods
		// ========================================================================

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override IModelObjectView OnBankingCreateView(View aFragmentView, Bundle aSavedInstanceState)
		{
			m_aModelView = new HomeView(ModelSession.Singleton.Model);
			m_aModelView.Changed += ModelView_Changed;

			// Activity must be non-null here, because its RunOnUiThread method is passed to the
			// command.
			m_aCheckAllCommand = new CommandCheckAll(m_aModelView.Model, Activity.RunOnUiThread);
			m_aCheckAllCommand.EnabledChanged += CheckAllCommand_EnabledChanged;

			// Create list adapter
			m_aAdapter = OnCreateAdapter(m_aModelView);
			// No items are pushed here; the adapter is built from the model view and refreshed by
			// Update on each Changed event.
			ListView.Adapter = m_aAdapter;

			// List our refresh command
			AddRefreshMenuItem(GetText(Resource.String.viewhome_refresh));

			// Sets the starting state of refresh and FAB, because both handlers run only when
			// their events fire.
			_EnableRefresh();
			_EnableFAB();

			return m_aModelView;
		}

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override void OnBankingDestroyView()
		{
			if (m_aModelView != null)
			{
				m_aModelView.Changed -= ModelView_Changed;
				m_aModelView.Dispose();
				m_aModelView = null;
			}
			if (m_aCheckAllCommand != null)
			{
				m_aCheckAllCommand.EnabledChanged -= CheckAllCommand_EnabledChanged;
				m_aCheckAllCommand.Dispose();
				m_aCheckAllCommand = null;
			}
			m_aAdapter = null;
		}
		//## --END METHOD--

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override ModelObject OnBankingGetObjectAt(int nPosition)
		{
			// Returns null for every position; clicks look up account choices and notifications
			// through the adapter's own methods.
			return null;
		}
		//## --END METHOD--

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override void OnBankingInProgressChanged(bool fInProgress)
		{
			// Refresh depends on Banking.InProgress, so it is checked again on every change; the
			// flag argument itself is not used.
			_EnableRefresh();
		}
		//## --END METHOD--


		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override void OnBankingListViewItemClick(int nPosition)
		{
			// Check whether an acct choice is got hit
			AcctChoice aAcctChoice = m_aAdapter.GetAcctChoiceAt(nPosition);
			// Account choices come first: when the row is one, the notification and add-account
			// checks are skipped.
			if (aAcctChoice != null)
			{
				// Switch to view for this acct
				ModelSession.Singleton.SelectAcctChoice(aAcctChoice);

				#region View Monitor
				// If buying a view monitor, go directly to notifications
				if (ModelOEM.HasOEMOption("VIEWMONITOR"))
				{
					// With this OEM option the choice is still selected above, but navigation goes
					// to notifications instead of an account view.
					NavigateTo(ViewID.ViewNotifications, true);
					return;
				}
				#endregion
				#region Automatically display first view

				// Navigate to first subview for selected acct choice
				ViewID nViews = aAcctChoice.SupportedViews;
				// SupportedViews is a flag set, and the first match in the order statement,
				// portfolio, assets wins; for example, a choice with AcctPortf and AcctAssets set
				// opens the portfolio view.
				if ((nViews & ViewID.AcctStmt) != 0)
				{
					NavigateTo(ViewID.AcctStmt, true);
					return;
				}
				if ((nViews & ViewID.AcctPortf) != 0)
				{
					NavigateTo(ViewID.AcctPortf, true);
					return;
				}
				if ((nViews & ViewID.AcctAssets) != 0)
				{
					NavigateTo(ViewID.AcctAssets, true);
					return;
				}
		#endregion

				// If none of the three views is supported, the choice stays selected but no
				// navigation happens.
				return;
			}

			// Check whether a notification row was hit, and if so, check the notification action
			ModelNotification aNote = m_aAdapter.GetNotificationAt(nPosition);
			if (aNote != null)
			{
				// Each case casts ActionContext to its own type (ViewID, AcctPortfItem, string,
				// AcctPaymt array or SupaUrlRequest), so the context must match the action or the
				// cast throws.
				switch (aNote.Action)
				{
					#region ResendOrders
					case ModelNotificationAction.SendOutbox:
						{
							// With NoOrders set, tapping this notification does nothing.
							if (!ModelOEM.NoOrders)
							{
								// Resend orders in outbox
								Banking?.SendOutbox(m_aModelView.Model.Outbox);
							}
							break;
						}
					#endregion
					#region ShowView
					case ModelNotificationAction.ShowView:
						{
							// If the target is any of the AcctInfoViews flags, all accounts are
							// selected before navigating.
							ViewID nViewID = (ViewID)aNote.ActionContext;
							if ((nViewID & ViewID.AcctInfoViews) != 0)
							{
								ModelSession.Singleton.SelectAllAccts();
							}
							NavigateTo(nViewID, true);
							return;
						}
					#endregion
					#region ShowPortfItem
					case ModelNotificationAction.ShowPortfItem:
						{
							AcctPortfItem aPortfItem = (AcctPortfItem)aNote.ActionContext;
                            Payments?.ShowPortfItem(aPortfItem, FormMode.Detail);
							return;
						}
					#endregion
					#region OpenUrl
					case ModelNotificationAction.OpenUrl:
						{
							// Open URL
							string sUrl = (string)aNote.ActionContext;
							_OpenUrl(sUrl);
							break;
						}
					#endregion
					#region SendBulkPayment
					case ModelNotificationAction.ExecuteBulkOrder:
						{
							// Bulk orders are built and sent only when neither NoOrders nor
							// PayCheck is set; BulkSubmitOrder turns the payments into outbox
							// orders for SendOrders.
							if (!ModelOEM.NoOrders && !ModelOEM.PayCheck)
							{
								// Create and send bulk payments to the server
								AcctPaymt[] vPaymts = ((AcctPaymt[])aNote.ActionContext);
								OutboxOrder[] vOrders = BulkOrders.BulkSubmitOrder(m_aModelView.Model, vPaymts);
								Banking?.SendOrders(vOrders);
							}
							break;
						}
					#endregion
					#region AddAcct
				case ModelNotificationAction.ShowNewAcctWizard:
					{
						// Start an activity for adding a new asset
						MainActivity?.ShowNewAcct();
						return;
					}
					#endregion
					#region AddSecAcct
					case ModelNotificationAction.ShowNewFinWizard:
						{
							// Start an activity for adding a new securities account
							MainActivity?.ShowNewFinWizard();
							return;
						}
					#endregion
					#region AddEBICS
					case ModelNotificationAction.ShowNewEbicsWizard:
						{
							// Start an activity for adding a new EBICS account
							MainActivity?.ShowNewEbicsWizard();
							return;
						}
					#endregion
					#region AddOnboarding
					case ModelNotificationAction.ShowOnboardingWizard:
						{
							// Start an activity for onboarding a new securities account
							MainActivity?.ShowOnboarding();
							return;
						}
					#endregion
					#region Add TAN Generator
					case ModelNotificationAction.NavigateUrlRequest:
						{
							// Show the URL request for adding a TAN generator
							SupaUrlRequest aUrlRequest = (SupaUrlRequest)aNote.ActionContext;
							Payments?.ShowUrlRequest(aUrlRequest);
							break;
						}
					#endregion
					// Actions without their own case here are passed to the notification's
					// Activate.
					default:
						{
                            aNote.Activate();
							break;
						}
				}
				// Every notification row ends its handling here, whether its case returned early
				// or broke out.
				return;
			}

			// Check whether the add acct row is hit
			if (m_aAdapter.IsAddAcctAt(nPosition))
			{
				// Start an activity for adding a new asset
				MainActivity.ShowNewAcct();
				return;
			}
		}
		//## --END METHOD--

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override void OnBankingSwipeRefresh()
		{
			// Sends and receives for all accounts with no extra flags; nothing starts when Banking
			// is null.
			Banking?.SendReceiveAll(m_aModelView.Model, OnlineSendReceiveFlags.None);
		}
		//## --END METHOD--

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override void OnBankingFABClick()
		{
			// Execute runs only while the command reports Enabled, even if the FAB was tapped.
			if (m_aCheckAllCommand.Enabled)
			{
				m_aCheckAllCommand.Execute();
			}
		}
		//## --END METHOD--


		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected virtual BotBanking.ListAdapters.ViewHomeListAdapter OnCreateAdapter(HomeView aModelView)
		{
			// Virtual, so a subclass can return its own adapter; the adapter receives this
			// fragment as callback along with the model view.
			return new BotBanking.ListAdapters.ViewHomeListAdapter(this, aModelView);
		}
		//## --END METHOD--

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		private void _EnableRefresh()
		{
			// If banking is busy, disable refresh
			if (Banking == null || Banking.InProgress)
			{
				// Refresh is off when Banking is null or busy, whatever the accounts are.
				EnableRefresh(false);
				return;
			}

			// Enable refresh for rundruf accounts
			bool fEnabled = false;
			// Refresh turns on as soon as one account has IsRundrufAcct set, and the loop stops
			// there; with no such account, or no accounts at all, it stays off.
			foreach (Acct aAcct in m_aModelView.Model.Accts)
			{
				if (aAcct.IsRundrufAcct)
				{
					fEnabled = true;
					break;
				}
			}
			EnableRefresh(fEnabled);
		}
		//## --END METHOD--

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		private void _EnableFAB()
		{
			// The FAB simply follows the command's Enabled flag.
			EnableFAB(m_aCheckAllCommand.Enabled);
		}
		//## --END METHOD--

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		private void _OpenUrl(string sUrl)
		{
			// Failures from Uri.Parse or StartActivity, such as no app able to handle the intent,
			// are logged and not rethrown, so a bad URL leaves the home list as it is.
			try
			{
				Intent aWebIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(sUrl));
				Activity.StartActivity(aWebIntent);
			}
			catch (System.Exception et)
			{
				App.Singleton.Logging.Exception(et, "_OpenUrl()");
			}
		}
		//## --END METHOD--

	}
	// ************************************************************************
	//## --END CLASS--
	// ************************************************************************

}
