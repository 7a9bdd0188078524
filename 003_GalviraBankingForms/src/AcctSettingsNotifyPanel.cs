/*
 * Edits the notification settings of one account: the replenish flag, debit and credit amount
 * alerts, minimum and maximum balance alerts, and a spending limit. OnFormCreate builds every
 * component once, hidden or disabled where needed. Fill-in copies an account into the controls
 * through _FillIn, and read-out writes them back through _ReadOut inside a BeginUpdate/EndUpdate
 * pair. When built with an account selector, m_aSelectedAcct tracks the account on screen, and
 * switching accounts saves the edits to the previous one before loading the next. Which alert
 * groups appear depends on the account type and the OEM name. Warnings appear when system
 * notifications are off or the account's online contact is unsuitable.
 */
using System;

using Galvira.FinModel;
using Galvira.Forms;
using Galvira.FinModelClient;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Panel for the notification settings of an account.
	/// </summary>
	public sealed class AcctSettingsNotifyPanel : BankingPanelImpl
	{
		#region Construction

		/// <summary>
		/// Create new instance.
		/// </summary>
		/// <param name="aModel">Model.</param>
		/// <param name="fWithAcctSelector">True if account selector is shown for selecting an account.</param>
		public AcctSettingsNotifyPanel(Model aModel, bool fWithAcctSelector)
			: base(aModel)
		{
			// Read by OnFormCreate, fill-in and read-out. It decides whether the selector exists
			// and which account receives the values on read-out.
			m_fWithAcctSelector = fWithAcctSelector;

			FormIconName = ICONNAME_PREFSNOTIFY;
			FormTitle = Txt.Get("AcctSettingsNotifyPanel_FormTitle");
		}

		/// <summary>
		/// Create wire-up form.
		/// </summary>
		protected override void OnFormCreate()
		{
			// Both warnings start hidden. _FillIn decides their visibility per account.
			m_aNotificationsDisabledWarning = AddStaticComponent(null, Txt.Get("AcctSettingsNotifyPanel_NotificationsDisabledWarning"));
			m_aNotificationsDisabledWarning.IconName = "status_warn";
			m_aNotificationsDisabledWarning.TextSize = FormTextSize.Small;
			m_aNotificationsDisabledWarning.Visible = false;

			m_aBadContactWarning = AddStaticComponent(null, string.Empty);
			m_aBadContactWarning.IconName = "status_warn";
			m_aBadContactWarning.TextSize = FormTextSize.Small;
			m_aBadContactWarning.Visible = false;

			m_aWarningDivider = AddDivider();

			if (m_fWithAcctSelector)
			{
				m_aAcctSelector = AddAcctSelectorComponent();
				// The selector lists only accounts matching AcctTypes.CanDebit, and one must be
				// chosen.
				m_aAcctSelector.Accts = this.Model.Accts.GetAccts(AcctTypes.CanDebit);
				m_aAcctSelector.Mandatory = true;
				m_aAcctSelector.SelectedAcctChanged += AcctSelectorComp_SelectedAcctChanged;
			}

			m_aAcctEnabledCheckBox = AddCheckBoxComponent(null, Txt.Get("AcctSettingsNotifyPanel_AcctEnabledCheckBox"));

			m_aAmountDivider = AddDivider();

			m_aAmountCheckBox = AddCheckBoxComponent(null, Txt.Get("AcctSettingsNotifyPanel_AmountHeader"));
			m_aAmountCheckBox.HeaderStyle = true;
			// Each group header checkbox starts disabled. ReplenishCheckBoxComp_CheckedChanged is
			// the only place that enables them. _ReadOut skips disabled groups, so their stored
			// values on the account stay as they were.
			m_aAmountCheckBox.Enabled = false;
			m_aAmountHelpText = AddSmallText(string.Empty);

			m_aDebitMinAmountPad = AddCalcPadComponent(Txt.Get("AcctSettingsNotifyPanel_DebitMinAmountLabel"));
			m_aCreditMinAmountPad = AddCalcPadComponent(Txt.Get("AcctSettingsNotifyPanel_CreditMinAmountLabel"));

			m_aBalanceDivider = AddDivider();

			m_aBalanceCheckBox = AddCheckBoxComponent(null, Txt.Get("AcctSettingsNotifyPanel_BalanceHeader"));
			m_aBalanceCheckBox.HeaderStyle = true;
			m_aBalanceCheckBox.Enabled = false;
			m_aBalanceHelpText = AddSmallText(string.Empty);

			m_aMinBalancePad = AddDebitCreditCalcPadComponent(Txt.Get("AcctSettingsNotifyPanel_MinBalanceLabel"));
			m_aMaxBalancePad = AddDebitCreditCalcPadComponent(Txt.Get("AcctSettingsNotifyPanel_MaxBalanceLabel"));

			m_aSpendingDivider = AddDivider();

			m_aSpendingCheckBox = AddCheckBoxComponent(null, Txt.Get("AcctSettingsNotifyPanel_SpendingHeader"));
			m_aSpendingCheckBox.HeaderStyle = true;
			m_aSpendingCheckBox.Enabled = false;
			m_aSpendingHelpText = AddSmallText(string.Empty);

			m_aMaxSpendingPad = AddCalcPadComponent(Txt.Get("AcctSettingsNotifyPanel_MaxSpendingLabel"));
			m_aMaxSpendingPad.NonZero = true;

			AddSmallText(string.Empty);

			// Brings the help texts and pad visibility in line with the header checkboxes, which
			// are unchecked at this point.
			_UpdateAmountGroup(m_aAmountCheckBox.Checked);
			_UpdateBalanceGroup(m_aBalanceCheckBox.Checked);
			_UpdateSpendingGroup(m_aSpendingCheckBox.Checked);

			// Add event handlers
			m_aAcctEnabledCheckBox.CheckedChanged += ReplenishCheckBoxComp_CheckedChanged;
			m_aAmountCheckBox.CheckedChanged += AmountCheckBox_CheckedChanged;
			m_aBalanceCheckBox.CheckedChanged += BalanceCheckBox_CheckedChanged;
			m_aSpendingCheckBox.CheckedChanged += SpendingCheckBox_CheckedChanged;
		}

		protected override void OnFormFillIn(object aObject)
		{
			Acct aAcct = (Acct)aObject;
			// Without a selector the form object itself is the edited account, and m_aSelectedAcct
			// is not used.
			if (m_fWithAcctSelector)
			{
				this.m_aSelectedAcct = aAcct;
				m_aAcctSelector.SelectedAcct = aAcct;
			}
			_FillIn(aAcct);
		}

		protected override void OnFormReadOut(object aObject)
		{
			Acct aAcct;
			// With a selector, the values go to the account currently on screen. This can differ
			// from aObject once the user has switched accounts.
			if (m_fWithAcctSelector)
				aAcct = this.m_aSelectedAcct;
			else
				aAcct = (Acct)aObject;
			_ReadOut(aAcct);
		}
		#endregion

		#region Event handling

		/// <summary>
		/// Handles selected account changes in the account selector.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Even arguments.</param>
		private void AcctSelectorComp_SelectedAcctChanged(object sender, EventArgs e)
		{
			if (this.FormFillingIn) // ignore changes due to FillIn operation
				return;

			// Must run before m_aSelectedAcct and the group flags are replaced. The controls and
			// flags still describe the old account here, so its pending edits are saved instead of
			// lost.
			_ReadOut(m_aSelectedAcct);

			m_aSelectedAcct = m_aAcctSelector.SelectedAcct;
			_FillIn(m_aSelectedAcct);
		}

		private void ReplenishCheckBoxComp_CheckedChanged(object sender, EventArgs e)
		{
			// Checking restores each supported group's checkbox from the account's stored enabled
			// flag and makes it editable. Unchecking disables and clears every supported group.
			// Unsupported groups are left untouched.
			if (m_aAcctEnabledCheckBox.Checked)
			{
				// With a selector the restored flags come from the account being shown, otherwise
				// from the form object.
				Acct aAcct = m_fWithAcctSelector ? m_aSelectedAcct : (Acct)FormObject;

				if (m_fAmountNotifications)
				{
					m_aAmountCheckBox.Enabled = true;
					m_aAmountCheckBox.Checked = aAcct.NotifyDebitCreditEnabled;
				}

				if (m_fBalanceNotifications)
				{
					m_aBalanceCheckBox.Enabled = true;
					m_aBalanceCheckBox.Checked = aAcct.NotifyBalanceEnabled;
				}

				if (m_fSpendingNotifications)
				{
					m_aSpendingCheckBox.Enabled = true;
					m_aSpendingCheckBox.Checked = aAcct.NotifySpendingLimitEnabled;
				}
			}
			else
			{
				if (m_fAmountNotifications)
				{
					m_aAmountCheckBox.Enabled = false;
					m_aAmountCheckBox.Checked = false;
				}

				if (m_fBalanceNotifications)
				{
					m_aBalanceCheckBox.Enabled = false;
					m_aBalanceCheckBox.Checked = false;
				}

				if (m_fSpendingNotifications)
				{
					m_aSpendingCheckBox.Enabled = false;
					m_aSpendingCheckBox.Checked = false;
				}
			}
		}

		private void AmountCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			_UpdateAmountGroup(m_aAmountCheckBox.Checked);
		}

		private void BalanceCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			_UpdateBalanceGroup(m_aBalanceCheckBox.Checked);
		}

		private void SpendingCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			_UpdateSpendingGroup(m_aSpendingCheckBox.Checked);
		}
		#endregion

		#region Internals

		private void _FillIn(Acct aAcct)
		{
			AcctCurrencyInfo aCurrInfo = this.Model.RegionInfo.FindCurrency(aAcct.CurrencyCode);
			// Amount and balance alerts are offered for Giro and Deposit accounts (the model has no
			// credit or suspense accounts). Any other type hides all three groups.
			bool fGeneralAccess = (aAcct.AcctType & (AcctTypes.Giro | AcctTypes.Deposit)) != 0;

			// These flags must be set before _UpdateNotificationsVisibility, which reads them.
			// _ReadOut and the replenish handler also consult them for this account.
			m_fAmountNotifications = fGeneralAccess;
			m_fBalanceNotifications = fGeneralAccess;

			// Spending alerts also require ModelOEM.OEMName to equal this exact literal. For
			// example, a Giro account under any other OEM name shows the amount and balance groups
			// but not spending.
			m_fSpendingNotifications = fGeneralAccess && ModelOEM.OEMName == "VALNORIA";

			this._UpdateNotificationsVisibility();

			// Uses the application context, so the check reflects the app-wide notification
			// setting.
			m_aNotificationsDisabledWarning.Visible = !_AreNotificationsEnabled(Android.App.Application.Context);
			_UpdateContactWarning(aAcct);
			// The divider under the warnings shows whenever at least one of the two warnings is
			// visible.
			m_aWarningDivider.Visible = m_aNotificationsDisabledWarning.Visible || m_aBadContactWarning.Visible;
			m_aAcctEnabledCheckBox.Checked = aAcct.IsReplenishAcct;

			if (m_fAmountNotifications)
			{
				// A null currency lookup leaves the pads without a symbol. Pads of unsupported
				// groups are not refilled and stay hidden.
				m_aDebitMinAmountPad.CurrencySymbol = (aCurrInfo == null) ? null : aCurrInfo.SymbolOrCode;
				m_aDebitMinAmountPad.Amount = aAcct.NotifyMinDebit;
				m_aCreditMinAmountPad.CurrencySymbol = (aCurrInfo == null) ? null : aCurrInfo.SymbolOrCode;
				m_aCreditMinAmountPad.Amount = aAcct.NotifyMinCredit;
				// _UpdateNotificationsVisibility has just made the pads visible without regard to
				// the checkbox. This call hides them again when the group is unchecked.
				_UpdateAmountGroup(m_aAmountCheckBox.Checked);
			}

			if (m_fBalanceNotifications)
			{
				m_aMinBalancePad.CurrencySymbol = (aCurrInfo == null) ? null : aCurrInfo.SymbolOrCode;
				m_aMinBalancePad.Value = aAcct.NotifyMinBalance;
				m_aMaxBalancePad.CurrencySymbol = (aCurrInfo == null) ? null : aCurrInfo.SymbolOrCode;
				m_aMaxBalancePad.Value = aAcct.NotifyMaxBalance;
				_UpdateBalanceGroup(m_aBalanceCheckBox.Checked);
			}

			if (m_fSpendingNotifications)
			{
				m_aMaxSpendingPad.CurrencySymbol = (aCurrInfo == null) ? null : aCurrInfo.SymbolOrCode;
				m_aMaxSpendingPad.Amount = aAcct.NotifySpendingLimit;
				_UpdateSpendingGroup(m_aSpendingCheckBox.Checked);
			}
		}

		private void _ReadOut(Acct aAcct)
		{
			// All writes below are bracketed by BeginUpdate and EndUpdate on the account.
			aAcct.BeginUpdate();

			// Acct 'Is replenish account' flag
			AcctFlags iFlags = aAcct.Flags;
			if (m_aAcctEnabledCheckBox.Checked)
				iFlags |= AcctFlags.IsReplenishAcct;
			else
				iFlags &= ~AcctFlags.IsReplenishAcct;
			aAcct.Flags = iFlags;

			// Acct notification settings
			if (m_fAmountNotifications && m_aAmountCheckBox.Enabled)
			{
				if (m_aAmountCheckBox.Checked)
				{
					aAcct.NotifyDebitCreditEnabled = true;
					aAcct.NotifyMinDebit = m_aDebitMinAmountPad.Amount;
					aAcct.NotifyMinCredit = m_aCreditMinAmountPad.Amount;
				}
				else
					aAcct.NotifyDebitCreditEnabled = false;
			}

			if (m_fBalanceNotifications && m_aBalanceCheckBox.Enabled)
			{
				if (m_aBalanceCheckBox.Checked)
				{
					aAcct.NotifyBalanceEnabled = true;
					aAcct.NotifyMinBalance = m_aMinBalancePad.Value;
					aAcct.NotifyMaxBalance = m_aMaxBalancePad.Value;
				}
				else
					aAcct.NotifyBalanceEnabled = false;
			}

			if (m_fSpendingNotifications && m_aSpendingCheckBox.Enabled)
			{
				if (m_aSpendingCheckBox.Checked)
				{
					aAcct.NotifySpendingLimitEnabled = true;
					aAcct.NotifySpendingLimit = m_aMaxSpendingPad.Amount;
				}
				else
					aAcct.NotifySpendingLimitEnabled = false;
			}

			aAcct.EndUpdate();
		}


		/// <summary>
		/// Changes only the help text and pad visibility. The divider and header checkbox belong to
		/// _UpdateNotificationsVisibility.
		/// </summary>
		private void _UpdateAmountGroup(bool fActive)
		{
			m_aAmountHelpText.Text = fActive ? Txt.Get("AcctSettingsNotifyPanel_AmountActiveHelpText") :
											   Txt.Get("AcctSettingsNotifyPanel_AmountInactiveHelpText");
			m_aDebitMinAmountPad.Visible = fActive;
			m_aCreditMinAmountPad.Visible = fActive;
		}

		private void _UpdateBalanceGroup(bool fActive)
		{
			m_aBalanceHelpText.Text = fActive ? Txt.Get("AcctSettingsNotifyPanel_BalanceActiveHelpText") :
											    Txt.Get("AcctSettingsNotifyPanel_BalanceInactiveHelpText");
			m_aMinBalancePad.Visible = fActive;
			m_aMaxBalancePad.Visible = fActive;
		}

		private void _UpdateSpendingGroup(bool fActive)
		{
			m_aSpendingHelpText.Text = fActive ? Txt.Get("AcctSettingsNotifyPanel_SpendingActiveHelpText") :
												 Txt.Get("AcctSettingsNotifyPanel_SpendingInactiveHelpText");
			m_aMaxSpendingPad.Visible = fActive;
		}

		private void _UpdateContactWarning(Acct aAcct)
		{
			// The checks run in order, and the first one that matches sets its warning and
			// returns. Example: a FinTS contact with PinTan and stored credentials hides the
			// warning. A smart-card contact gets the smart-card text even without credentials. A
			// non-FinTS contact with credentials gets the stress warning.
			OnlineContact aContact = aAcct.Contact;

			if (aContact == null)
			{
				m_aBadContactWarning.Text = Txt.Get("AcctSettingsNotifyPanel_NoContact");
				m_aBadContactWarning.Visible = true;
				return;
			}

			if (aContact.SecurityMediaType == OnlineContactSecurityMediaType.ChipKarte)
			{
				m_aBadContactWarning.Text = Txt.Get("AcctSettingsNotifyPanel_NoSmartCard");
				m_aBadContactWarning.Visible = true;
				return;
			}

			if (!aContact.HaveCredentials)
			{
				m_aBadContactWarning.Text = Txt.Get("AcctSettingsNotifyPanel_NoPin");
				m_aBadContactWarning.Visible = true;
				return;
			}

			if (!(aContact is OnlineContactFinTS) || aContact.SecurityMediaType != OnlineContactSecurityMediaType.PinTan)
			{
				m_aBadContactWarning.Text = Txt.Get("AcctSettingsNotifyPanel_StressWarning");
				m_aBadContactWarning.Visible = true;
				return;
			}

			m_aBadContactWarning.Text = string.Empty;
			m_aBadContactWarning.Visible = false;
		}

		/// <summary>
		/// Changes the visibility of the components depending on supported notification features.
		/// </summary>
		/// <post>Notification components are showed or hidden</post>
		private void _UpdateNotificationsVisibility()
		{
			// The pads are shown for every supported group whatever its checkbox says. _FillIn
			// re-applies the per-group state afterwards.
			m_aAmountDivider.Visible = m_fAmountNotifications;
			m_aAmountCheckBox.Visible = m_fAmountNotifications;
			m_aAmountHelpText.Visible = m_fAmountNotifications;
			m_aDebitMinAmountPad.Visible = m_fAmountNotifications;
			m_aCreditMinAmountPad.Visible = m_fAmountNotifications;

			m_aBalanceDivider.Visible = m_fBalanceNotifications;
			m_aBalanceCheckBox.Visible = m_fBalanceNotifications;
			m_aBalanceHelpText.Visible = m_fBalanceNotifications;
			m_aMinBalancePad.Visible = m_fBalanceNotifications;
			m_aMaxBalancePad.Visible = m_fBalanceNotifications;

			m_aSpendingDivider.Visible = m_fSpendingNotifications;
			m_aSpendingCheckBox.Visible = m_fSpendingNotifications;
			m_aSpendingHelpText.Visible = m_fSpendingNotifications;
			m_aMaxSpendingPad.Visible = m_fSpendingNotifications;
		}

		/// <summary>
		/// Whether notifications can be displayed at all.
		/// </summary>
		/// <param name="aContext">Application context.</param>
		/// <returns>True if enabled, false otherwise.</returns>
		private static bool _AreNotificationsEnabled(Android.Content.Context aContext)
		{
			Android.Support.V4.App.NotificationManagerCompat aNotifyMan = Android.Support.V4.App.NotificationManagerCompat.From(aContext);
			// A null manager is treated as notifications being off, which shows the warning.
			if (aNotifyMan == null)
				return false;
			return aNotifyMan.AreNotificationsEnabled();
		}

		#endregion

		#region Member variables

		bool m_fWithAcctSelector;
		/// <summary>
		/// Set on fill-in and on each selector change. Used only when m_fWithAcctSelector is true.
		/// </summary>
		Acct m_aSelectedAcct;

		/// <summary>
		/// Whether each alert group applies to the account last filled in. Recomputed in _FillIn.
		/// </summary>
		bool m_fAmountNotifications;
		bool m_fBalanceNotifications;
		bool m_fSpendingNotifications;

		FormStaticComponent m_aNotificationsDisabledWarning;
		FormStaticComponent m_aBadContactWarning;
		FormComponent m_aWarningDivider;

		AcctSelectorComponent m_aAcctSelector;
		FormCheckBoxComponent m_aAcctEnabledCheckBox;

		FormComponent m_aAmountDivider;
		FormCheckBoxComponent m_aAmountCheckBox;
		FormComponent m_aAmountHelpText;
		FormCalcPadComponent m_aDebitMinAmountPad;
		FormCalcPadComponent m_aCreditMinAmountPad;

		FormComponent m_aBalanceDivider;
		FormCheckBoxComponent m_aBalanceCheckBox;
		FormComponent m_aBalanceHelpText;
		FormCalcPadComponent m_aMinBalancePad;
		FormCalcPadComponent m_aMaxBalancePad;

		FormComponent m_aSpendingDivider;
		FormCheckBoxComponent m_aSpendingCheckBox;
		FormComponent m_aSpendingHelpText;
		FormCalcPadComponent m_aMaxSpendingPad;

		#endregion
	}
}
