/*
 * Builds and binds the send/receive settings tab for one account, showing one checkbox per data
 * kind that both the account type and the product support. OnFormCreate adds only those checkboxes
 * and leaves the others null, so every later step checks for null before touching one.
 * OnFormFillIn copies the account's flags into the boxes, and OnFormReadOut writes the boxes back
 * into the account's flags and send/receive flags. The master checkbox and _EnableSendRecv work
 * together so that the data-kind boxes and the file schedule selector can only be edited while
 * send/receive is turned on.
 */
using System;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Settings / Send-Receive (Acct) tab for an <see cref="Acct"/> object.</summary>
	public sealed class AcctSettingsRundrufPanel : BankingPanelImpl
	{
		// Constructor methods

		/// <summary>
		/// Initialize a new instance of AcctSettingsRundrufPanel.</summary>
		/// <param name="aModel">
		/// Data Model in which this panel is displayed.</param>
		/// <param name="nAcctType">
		/// Required account type.</param>
		public AcctSettingsRundrufPanel (Model aModel, AcctTypes nAcctType) :
			base(aModel)
		{
			this.FormIconName = ICONNAME_PREFSRUNDRUF;
			this.FormTitle = Txt.Get("AcctSettingsRundrufPanel_TabTitle");
			// Kept for the life of the panel; OnFormCreate uses it to pick which checkboxes and
			// labels appear, and OnFormReadOut uses it to pick which flag each checked box stands
			// for.
			m_nAcctType = nAcctType;
		}

		// BankingPanelImpl methods

		/// <inheritdoc />
		protected override void OnFormCreate ()
		{
			// The master checkbox is always created, so later code uses it without a null check.
			m_aSendRecvCheckBoxComp = AddCheckBoxComponent(
				Txt.Get("AcctSettingsRundrufPanel_SendRecvLabel"),
				Txt.Get("AcctSettingsRundrufPanel_SendRecvCheckBox"));

			// Toggling the master box enables or disables every data-kind box and the schedule
			// selector at once.
			m_aSendRecvCheckBoxComp.CheckedChanged += (a, e) =>
				{
				_EnableSendRecv(m_aSendRecvCheckBoxComp.Checked);
				};

			AddSmallText(Txt.Get("AcctSettingsRundrufPanel_SendRecvInfo"));

			BeginCheckBoxGroup();

			// Only kinds in both sets get a checkbox. For example, if the account type supports
			// Balance and Statement but the product supports only Statement, only the statement
			// box is added.
			OnlineSendReceiveFlags nSendRecvFls = AcctType.GetSupportedAcctSendRecvFlags(m_nAcctType) &
				ModelOEM.SupportedSendReceiveFlags;

			if (nSendRecvFls.HasFlag(OnlineSendReceiveFlags.Balance))
				{
				// Securities accounts label this box as assets; OnFormReadOut matches this by
				// storing Assets instead of Balance for them.
				if (m_nAcctType == AcctTypes.SecuritiesAcct)
					m_aSendRecvBalCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("AcctSettingsRundrufPanel_SendRecvAssets"));
				else
					m_aSendRecvBalCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("AcctSettingsRundrufPanel_SendRecvBalance"));
				}

			if (nSendRecvFls.HasFlag(OnlineSendReceiveFlags.Statement))
				{
				if (m_nAcctType == AcctTypes.CreditCardAcct)
					m_aSendRecvStmtCheckBoxComp = AddCheckBoxComponent(null,
						Txt.Get("AcctSettingsRundrufPanel_SendRecvCreditCardStmt"));
				else if (m_nAcctType == AcctTypes.PayPalAcct)
					m_aSendRecvStmtCheckBoxComp = AddCheckBoxComponent(null,
						Txt.Get("AcctSettingsRundrufPanel_SendRecvPayPalStmt"));
				else
					m_aSendRecvStmtCheckBoxComp = AddCheckBoxComponent(null,
						Txt.Get("AcctSettingsRundrufPanel_SendRecvStmt"));
				}

			// The portfolio checkbox is stored in the statement field, so fill-in, read-out and
			// enabling all reach it through that field.
			if (nSendRecvFls.HasFlag(OnlineSendReceiveFlags.Portfolio))
				m_aSendRecvStmtCheckBoxComp = AddCheckBoxComponent(null,
					Txt.Get("AcctSettingsRundrufPanel_SendRecvPortf"));

			// Standing orders, payments, payees, files and pay checks also need the product not to
			// switch them off through its ModelOEM switch.
			if (!ModelOEM.NoAcctStos &&
				nSendRecvFls.HasFlag(OnlineSendReceiveFlags.Stos))
				m_aSendRecvStosCheckBoxComp = AddCheckBoxComponent(null,
					Txt.Get("AcctSettingsRundrufPanel_SendRecvStos"));

			if (!ModelOEM.NoAcctPaymts &&
				nSendRecvFls.HasFlag(OnlineSendReceiveFlags.Outbox))
				m_aSendRecvPaymtsCheckBoxComp = AddCheckBoxComponent(null,
					Txt.Get("AcctSettingsRundrufPanel_SendRecvPaymts"));

			if (!ModelOEM.NoPayees &&
				nSendRecvFls.HasFlag(OnlineSendReceiveFlags.Payees))
				m_aSendRecvPayeesCheckBoxComp = AddCheckBoxComponent(null,
					Txt.Get("AcctSettingsRundrufPanel_SendRecvPayees"));

			if (nSendRecvFls.HasFlag(OnlineSendReceiveFlags.AcctInfo))
				m_aSendRecvAcctInfoCheckBoxComp = AddCheckBoxComponent(null,
					Txt.Get("AcctSettingsRundrufPanel_SendRecvAcctInfo"));

			if (!ModelOEM.NoAcctFiles &&
				nSendRecvFls.HasFlag(OnlineSendReceiveFlags.FileFolder))
				m_aSendRecvFilesCheckBoxComp = AddCheckBoxComponent(null,
					Txt.Get("AcctSettingsRundrufPanel_SendRecvFiles"));

			if (!ModelOEM.NoAcctPayChecks &&
				nSendRecvFls.HasFlag(OnlineSendReceiveFlags.PayCheck))
				m_aSendRecvPayChecksCheckBoxComp = AddCheckBoxComponent(null,
					Txt.Get("AcctSettingsRundrufPanel_SendRecvPayChecks"));

			EndCheckBoxGroup();

			// The schedule selector and the acknowledgement box exist only when the files checkbox
			// exists, which lets later code read that checkbox through them without its own null
			// check.
			if (m_aSendRecvFilesCheckBoxComp != null)
				{
				AddSmallText(Txt.Get("AcctSettingsRundrufPanel_SendRecvFilesScheduleInfo"));

				m_aSendRecvFilesSelectorComp = AddSelectorComponent(Txt.Get("AcctSettingsRundrufPanel_SendRecvFilesScheduleLabel"));

				// The list position is the schedule: 0 always, 1 monthly, 2 weekly, matching both
				// switch statements below.
				m_aSendRecvFilesSelectorComp.SetStrings(g_vsFileSchedules);
				m_aSendRecvFilesSelectorComp.Mandatory = true;
				// Starts disabled; OnFormFillIn sets the real state through _EnableSendRecv.
				m_aSendRecvFilesSelectorComp.Enabled = false;

				// The selector is editable only while both the master box and the files box are
				// checked.
				m_aSendRecvFilesCheckBoxComp.CheckedChanged += (a, e) =>
					{
					m_aSendRecvFilesSelectorComp.Enabled = m_aSendRecvCheckBoxComp.Checked &&
						m_aSendRecvFilesCheckBoxComp.Checked;
					};

				AddSmallText(Txt.Get("AcctSettingsRundrufPanel_SendRecvAckFilesInfo"));

				m_aSendRecvFilesAckCheckBoxComp = AddCheckBoxComponent(string.Empty,
					Txt.Get("AcctSettingsRundrufPanel_SendRecvAckFiles"));
				}
		}

		/// <summary>
		/// Static array of possible settings for <c>FormSelectorComponent</c>.
		/// Must match order in <see cref="OnFormFillIn"/>. Is translatable.</summary>
		private static readonly string[] g_vsFileSchedules =
		{
			/* 0*/ Txt.Get("AcctSettingsRundrufPanel_FileScheduleAlways"),
			/* 1*/ Txt.Get("AcctSettingsRundrufPanel_FileScheduleMonthly"),
			/* 2*/ Txt.Get("AcctSettingsRundrufPanel_FileScheduleWeekly"),
		};

		/// <inheritdoc />
		protected override void OnFormFillIn (object aObject)
		{
			Acct aAcct = (Acct) aObject;
			// The stored flag is inverted: send/receive counts as on when NoSync is clear.
			bool fSendRecv = (aAcct.Flags & AcctFlags.NoSync) == 0;

			m_aSendRecvCheckBoxComp.Checked = fSendRecv;

			OnlineSendReceiveFlags nSendRecvFlags = aAcct.SendRecvFlags;

			if (m_aSendRecvBalCheckBoxComp != null)
				m_aSendRecvBalCheckBoxComp.Checked = (nSendRecvFlags & (OnlineSendReceiveFlags.Balance | OnlineSendReceiveFlags.Assets)) != 0;

			if (m_aSendRecvStmtCheckBoxComp != null)
				m_aSendRecvStmtCheckBoxComp.Checked = (nSendRecvFlags & (OnlineSendReceiveFlags.Statement | OnlineSendReceiveFlags.Portfolio)) != 0;

			if (m_aSendRecvStosCheckBoxComp != null)
				m_aSendRecvStosCheckBoxComp.Checked = nSendRecvFlags.HasFlag(OnlineSendReceiveFlags.Stos);

			if (m_aSendRecvPaymtsCheckBoxComp != null)
				m_aSendRecvPaymtsCheckBoxComp.Checked = nSendRecvFlags.HasFlag(OnlineSendReceiveFlags.Outbox);

			if (m_aSendRecvPayeesCheckBoxComp != null)
				m_aSendRecvPayeesCheckBoxComp.Checked = nSendRecvFlags.HasFlag(OnlineSendReceiveFlags.Payees);

			if (m_aSendRecvAcctInfoCheckBoxComp != null)
				m_aSendRecvAcctInfoCheckBoxComp.Checked = nSendRecvFlags.HasFlag(OnlineSendReceiveFlags.AcctInfo);

			if (m_aSendRecvFilesCheckBoxComp != null)
				m_aSendRecvFilesCheckBoxComp.Checked = nSendRecvFlags.HasFlag(OnlineSendReceiveFlags.FileFolder);

			if (m_aSendRecvPayChecksCheckBoxComp != null)
				m_aSendRecvPayChecksCheckBoxComp.Checked = nSendRecvFlags.HasFlag(OnlineSendReceiveFlags.PayCheck);

			// Sets the enabled state directly from the stored setting, so it matches the account
			// however the master box's Checked change was handled.
			_EnableSendRecv(fSendRecv);

			if (m_aSendRecvFilesSelectorComp != null)  // Sync Files box present?
				{
				// If the masked bits match none of the three schedules, the selector keeps its
				// current selection.
				switch (aAcct.Flags & AcctFlags.SendRecvFilesMask)
					{
				case AcctFlags.SendRecvFilesAlways: m_aSendRecvFilesSelectorComp.SelectedIndex = 0; break;
				case AcctFlags.SendRecvFilesMonthly: m_aSendRecvFilesSelectorComp.SelectedIndex = 1; break;
				case AcctFlags.SendRecvFilesWeekly: m_aSendRecvFilesSelectorComp.SelectedIndex = 2; break;
					}
				}

			if (m_aSendRecvFilesAckCheckBoxComp != null)
				m_aSendRecvFilesAckCheckBoxComp.Checked = !aAcct.Flags.HasFlag(AcctFlags.SendRecvFilesNoAck);
		}

		/// <inheritdoc />
		protected override void OnFormReadOut (object aObject)
		{
			Acct aAcct = (Acct) aObject;

			// All changes to the account are made between BeginUpdate and EndUpdate.
			aAcct.BeginUpdate();

			AcctFlags nFlags = aAcct.Flags;

			if (m_aSendRecvCheckBoxComp.Checked)
				nFlags &= ~AcctFlags.NoSync;  // clear sync-disabled flag
			else
				nFlags |= AcctFlags.NoSync;

			// Starts from zero, so the send/receive flags are fully replaced: bits for unchecked
			// boxes, and for kinds with no box on this panel, end up cleared.
			OnlineSendReceiveFlags nSendRecvFlags = 0;

			if (m_aSendRecvBalCheckBoxComp != null &&
				m_aSendRecvBalCheckBoxComp.Checked)
				{
				// Mirrors the label choice in OnFormCreate: securities accounts store Assets, all
				// others Balance.
				if (m_nAcctType == AcctTypes.SecuritiesAcct)
					nSendRecvFlags |= OnlineSendReceiveFlags.Assets;
				else
					nSendRecvFlags |= OnlineSendReceiveFlags.Balance;
				}

			if (m_aSendRecvStmtCheckBoxComp != null &&
				m_aSendRecvStmtCheckBoxComp.Checked)
				{
				// A checked box here is stored as Portfolio only for portfolio accounts and as
				// Statement for every other type.
				if (m_nAcctType == AcctTypes.PortfolioAcct)
					nSendRecvFlags |= OnlineSendReceiveFlags.Portfolio;
				else
					nSendRecvFlags |= OnlineSendReceiveFlags.Statement;
				}

			if (m_aSendRecvStosCheckBoxComp != null &&
				m_aSendRecvStosCheckBoxComp.Checked)
				nSendRecvFlags |= OnlineSendReceiveFlags.Stos;

			if (m_aSendRecvPaymtsCheckBoxComp != null &&
				m_aSendRecvPaymtsCheckBoxComp.Checked)
				nSendRecvFlags |= OnlineSendReceiveFlags.Outbox;

			if (m_aSendRecvPayeesCheckBoxComp != null &&
				m_aSendRecvPayeesCheckBoxComp.Checked)
				nSendRecvFlags |= OnlineSendReceiveFlags.Payees;

			if (m_aSendRecvAcctInfoCheckBoxComp != null &&
				m_aSendRecvAcctInfoCheckBoxComp.Checked)
				nSendRecvFlags |= OnlineSendReceiveFlags.AcctInfo;

			if (m_aSendRecvFilesCheckBoxComp != null &&
				m_aSendRecvFilesCheckBoxComp.Checked)
				nSendRecvFlags |= OnlineSendReceiveFlags.FileFolder;

			if (m_aSendRecvPayChecksCheckBoxComp != null &&
				m_aSendRecvPayChecksCheckBoxComp.Checked)
				nSendRecvFlags |= OnlineSendReceiveFlags.PayCheck;

			// "Sync" settings present?
			if (m_aSendRecvFilesSelectorComp != null)
				{
				// Clears all schedule bits first so exactly one schedule is set. If the index is
				// not 0, 1 or 2, the schedule bits stay cleared.
				nFlags &= ~AcctFlags.SendRecvFilesMask;

				switch (m_aSendRecvFilesSelectorComp.SelectedIndex)
					{
				case 0: nFlags |= AcctFlags.SendRecvFilesAlways; break;  // update always
				case 1: nFlags |= AcctFlags.SendRecvFilesMonthly; break;  // update monthly
				case 2: nFlags |= AcctFlags.SendRecvFilesWeekly; break;   // update weekly
					}
				}

			aAcct.SendRecvFlags = nSendRecvFlags;

			// When the acknowledgement box is absent, the NoAck flag is cleared rather than kept.
			if (m_aSendRecvFilesAckCheckBoxComp != null &&
				!m_aSendRecvFilesAckCheckBoxComp.Checked)
				nFlags |= AcctFlags.SendRecvFilesNoAck;
			else
				nFlags &= ~AcctFlags.SendRecvFilesNoAck;

			// Flags are collected in a local copy and written back once, after every bit has been
			// decided.
			aAcct.Flags = nFlags;

			aAcct.EndUpdate();
		}

		// Support methods

		private void _EnableSendRecv (bool fEnable)
		{
			if (m_aSendRecvBalCheckBoxComp != null)
				((FormComponent) m_aSendRecvBalCheckBoxComp).Enabled = fEnable;

			if (m_aSendRecvStmtCheckBoxComp != null)
				((FormComponent) m_aSendRecvStmtCheckBoxComp).Enabled = fEnable;

			if (m_aSendRecvStosCheckBoxComp != null)
				((FormComponent) m_aSendRecvStosCheckBoxComp).Enabled = fEnable;

			if (m_aSendRecvPaymtsCheckBoxComp != null)
				((FormComponent) m_aSendRecvPaymtsCheckBoxComp).Enabled = fEnable;

			if (m_aSendRecvPayeesCheckBoxComp != null)
				((FormComponent) m_aSendRecvPayeesCheckBoxComp).Enabled = fEnable;

			if (m_aSendRecvAcctInfoCheckBoxComp != null)
				((FormComponent) m_aSendRecvAcctInfoCheckBoxComp).Enabled = fEnable;

			if (m_aSendRecvPayChecksCheckBoxComp != null)
				((FormComponent) m_aSendRecvPayChecksCheckBoxComp).Enabled = fEnable;

			if (m_aSendRecvFilesCheckBoxComp != null)
				((FormComponent) m_aSendRecvFilesCheckBoxComp).Enabled = fEnable;

			// This selector exists only when the files checkbox does, so reading that checkbox
			// here is safe. It is enabled only if fEnable is true and the files box is checked.
			if (m_aSendRecvFilesSelectorComp != null)
				((FormComponent) m_aSendRecvFilesSelectorComp).Enabled = fEnable &&
					m_aSendRecvFilesCheckBoxComp.Checked;
		}

		// Data

		private AcctTypes m_nAcctType;
		/// <summary>
		/// Always created; it holds the account-wide send/receive switch that the other boxes
		/// depend on.
		/// </summary>
		private FormCheckBoxComponent m_aSendRecvCheckBoxComp;
		/// <summary>
		/// Each of the following checkbox fields stays null when its data kind is not offered for
		/// this account type or product.
		/// </summary>
		private FormCheckBoxComponent m_aSendRecvBalCheckBoxComp;
		private FormCheckBoxComponent m_aSendRecvStmtCheckBoxComp;
		private FormCheckBoxComponent m_aSendRecvStosCheckBoxComp;
		private FormCheckBoxComponent m_aSendRecvPaymtsCheckBoxComp;
		private FormCheckBoxComponent m_aSendRecvPayeesCheckBoxComp;
		private FormCheckBoxComponent m_aSendRecvAcctInfoCheckBoxComp;
		private FormCheckBoxComponent m_aSendRecvFilesCheckBoxComp;
		private FormCheckBoxComponent m_aSendRecvPayChecksCheckBoxComp;
		/// <summary>
		/// Created together with the files checkbox; its SelectedIndex is an index into
		/// g_vsFileSchedules.
		/// </summary>
		private FormSelectorComponent m_aSendRecvFilesSelectorComp;
		/// <summary>
		/// Created together with the files checkbox; checked means SendRecvFilesNoAck is clear.
		/// </summary>
		private FormCheckBoxComponent m_aSendRecvFilesAckCheckBoxComp;
	}
}
