/*
 * Shows one checkbox that marks an account as the replenish account, with help text about why it
 * may be unavailable. Fill-in shows it checked only when the account flag is set and
 * ReplenishTasks reports active. Read-out writes the flag back and calls
 * ReplenishTasks.ActivateOrDeactivate. _UpdateReplenish disables and unchecks the box when the
 * contact is missing, uses a smart card, or has no credentials.
 */
using System;

using Galvira.BankingReplenish;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Panel for selecting a replenish account.
	/// </summary>
	public sealed class AcctSettingsReplenishPanel : BankingPanelImpl
	{
		#region Construction

		/// <summary>
		/// Create new instance.
		/// </summary>
		/// <param name="aModel">Model.</param>
		public AcctSettingsReplenishPanel(Model aModel)
			: base(aModel)
		{
			FormIconName = ICONNAME_PREFSREPLENISH;
			FormTitle = Txt.Get("AcctSettingsReplenishPanel_FormTitle");
		}

		/// <summary>
		/// Create wire-up form.
		/// </summary>
		protected override void OnFormCreate()
		{
			m_aReplenishHelpText = AddSmallText(Txt.Get("AcctSettingsReplenishPanel_HelpText"));
			m_aReplenishCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("AcctSettingsReplenishPanel_CheckBox"));

			m_aReplenishCheckBoxComp.CheckedChanged += ReplenishCheckBoxComp_CheckedChanged;
		}

		protected override void OnFormFillIn(object aObject)
		{
			Acct aAcct = (Acct)aObject;
			// If the flag is set but replenish tasks are inactive, the box shows unchecked, and
			// read-out would then clear the flag.
			m_aReplenishCheckBoxComp.Checked = aAcct.IsReplenishAcct && ReplenishTasks.IsActive(this.Model);
			_UpdateReplenish(aAcct);
		}

		protected override void OnFormReadOut(object aObject)
		{
			Acct aAcct = (Acct)aObject;
			AcctFlags iFlags = aAcct.Flags;

			// The flag is written from the checkbox state on every read-out, whether or not it was
			// toggled.
			if (m_aReplenishCheckBoxComp.Checked)
				iFlags |= AcctFlags.IsReplenishAcct;
			else
				iFlags &= ~AcctFlags.IsReplenishAcct;
			aAcct.Flags = iFlags;

			// m_fChanged is true once the checkbox has fired CheckedChanged on this panel.
			ReplenishTasks.ActivateOrDeactivate(this.Model, m_fChanged);
		}
		#endregion

		#region Event handling

		private void ReplenishCheckBoxComp_CheckedChanged(object sender, EventArgs e)
		{
			// Set before refreshing, so the flag is recorded even when _UpdateReplenish then
			// forces the box unchecked.
			m_fChanged = true;

			_UpdateReplenish((Acct)FormObject);
		}

		#endregion

		#region Internals

		private void _UpdateReplenish(Acct aAcct)
		{
			string sHelpText = null;
			bool fEnable = false;

			OnlineContact aContact = aAcct.Contact;
			if (aContact == null)
				sHelpText = Txt.Get("AcctSettingsReplenishPanel_NoContact");
			else if (aContact.SecurityMediaType == OnlineContactSecurityMediaType.ChipKarte)
				sHelpText = Txt.Get("AcctSettingsReplenishPanel_NoSmartCard");
			else
			{
				if (!aContact.HaveCredentials)
					sHelpText = Txt.Get("AcctSettingsReplenishPanel_NoPin");
				else
				{
					fEnable = true;

					// Example: an unchecked box with no active task, under a non-FinTS contact,
					// shows the no-task text followed by the stress warning, separated by a blank
					// line.
					if (!m_aReplenishCheckBoxComp.Checked && !ReplenishTasks.IsActive(this.Model))
						sHelpText = Txt.Get("AcctSettingsReplenishPanel_NoTask");

					if (!(aContact is OnlineContactFinTS) || aContact.SecurityMediaType != OnlineContactSecurityMediaType.PinTan)
					{
						if (sHelpText != null)
							sHelpText += Environment.NewLine + Environment.NewLine;
						sHelpText += Txt.Get("AcctSettingsReplenishPanel_StressWarning");
					}
				}
			}

			m_aReplenishHelpText.Text = sHelpText;
			m_aReplenishCheckBoxComp.Enabled = fEnable;
			if (!fEnable)
				m_aReplenishCheckBoxComp.Checked = false; // when contact causes to disable, uncheck checkbox.
		}

		#endregion

		#region Member variables

		FormComponent m_aReplenishHelpText;
		FormCheckBoxComponent m_aReplenishCheckBoxComp;
		/// <summary>
		/// Never reset once set, so it stays true for the rest of this panel's life.
		/// </summary>
		bool m_fChanged;      // whether Checked value has been changed

		#endregion
	}
}
