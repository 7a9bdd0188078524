/*
 * Builds the home screen's context menu for accounts and account groups and defines each of its
 * items. Each item decides in EndEnabledIteration whether it applies. All items except the account
 * list need exactly one selected object of the right type. OnActivated checks the selection again.
 * Items that open account or group forms, refresh, hide or delete first ask
 * Payments.BankingInProgress with the shared OnlineBanking instance, and they do nothing while
 * banking runs. Most items call the base OnActivated after their action; collapse, expand and
 * settings call it first.
 */
using System;
using Galvira.FinModel;
using Galvira.BankingForms;
using Galvira.Forms;

namespace Galvira.BankingViews
{
	public class ContextMenuHome : ModelContextMenu
	{
		/// <summary>
		/// Both base arguments are null. Items are added in display order, and the dividers split
		/// them into copy, online, account-dialog, group and list/hide/delete sections.
		/// </summary>
		public ContextMenuHome(Payments aPayments, OnlineBanking aOnlineBanking) : base(null, null)
		{
			AddMenuItem(new ContextMenuItemHomeCopyIBAN(aPayments));
			AddMenuItem(new ContextMenuItemHomeCopyBIC(aPayments));
			AddDivider();

			AddMenuItem(new ContextMenuItemHomeRefresh(aPayments, aOnlineBanking));
			AddMenuItem(new ContextMenuItemHomeReplenish(aPayments, aOnlineBanking));
			AddDivider();

			AddMenuItem(new ContextMenuItemHomeInfo(aPayments));
			AddMenuItem(new ContextMenuItemHomeDetails(aPayments, aOnlineBanking));
			AddMenuItem(new ContextMenuItemHomeSettings(aPayments, aOnlineBanking));
			AddMenuItem(new ContextMenuItemHomeBalance(aPayments, aOnlineBanking));
			AddDivider();

			AddMenuItem(new ContextMenuItemHomeGroupEdit(aPayments, aOnlineBanking));
			AddMenuItem(new ContextMenuItemHomeGroupBreak(aPayments, aOnlineBanking));
			AddMenuItem(new ContextMenuItemHomeGroupCollapse());
			AddMenuItem(new ContextMenuItemHomeGroupExpand());
			AddDivider();

			AddMenuItem(new ContextMenuItemHomeAccountList());
			AddMenuItem(new ContextMenuItemHomeHide(aPayments, aOnlineBanking));
			AddMenuItem(new ContextMenuItemHomeDelete(aPayments, aOnlineBanking));
		}
	}

	public class ContextMenuItemHomeAccountList : ModelContextMenuItem
	{
		public const string MENUITEMID = "HomeAccountList";

		public ContextMenuItemHomeAccountList() : base(MENUITEMID)
		{
			Name = Txt.Get("ContextMenuItemHomeAccountList_Title");
			OpensDialog = true;
		}

		public override void EndEnabledIteration(ModelObjectList vSelectedItems)
		{
			base.EndEnabledIteration(vSelectedItems);

			// This item is enabled regardless of the selection, including an empty one.
			Enabled = true;
		}

		public override void OnActivated(ModelObjectList vSelectedItems)
		{
			// Activation only runs the base behaviour; this class adds no action of its own.
			base.OnActivated(vSelectedItems);
		}
	}

	public class ContextMenuItemHomeBalance : ModelContextMenuItem
	{
		public const string MENUITEMID = "HomeBalance";

		/// <summary>
		/// These fields hold the references passed in by ContextMenuHome. Payments performs the
		/// action, and together they feed the banking-in-progress check.
		/// </summary>
		private Payments m_aPayments;
		private OnlineBanking m_aOnlineBanking;

		public ContextMenuItemHomeBalance(Payments aPayments, OnlineBanking aOnlineBanking) : base(MENUITEMID)
		{
			Name = Txt.Get("ContextMenuItemHomeBalance_Title");
			OpensDialog = true;

			m_aPayments = aPayments;
			m_aOnlineBanking = aOnlineBanking;
		}

		public override void EndEnabledIteration(ModelObjectList vSelectedItems)
		{
			base.EndEnabledIteration(vSelectedItems);

			bool bEnabled = false;

			// Exactly one selected Acct enables the item. A group, no selection or several
			// selected items disable it.
			if (vSelectedItems.Count == 1)
			{
				bEnabled = vSelectedItems[0] is Acct;
			}

			Enabled = bEnabled;
		}

		public override void OnActivated(ModelObjectList vSelectedItems)
		{
			if (vSelectedItems.Count == 1)
			{
				Acct aAcct = vSelectedItems[0] as Acct;

				if (aAcct != null)
				{
					// The enabled state never considers banking progress, so the item can look
					// enabled during a banking run, yet a click then does nothing.
					if (!m_aPayments.BankingInProgress(m_aOnlineBanking))
					{
						// The balance form opens in read mode.
						m_aPayments.ShowAcctBalance(aAcct, FormMode.Read);
					}
				}
			}

			base.OnActivated(vSelectedItems);
		}
	}

	public class ContextMenuItemHomeCopyBIC : ModelContextMenuItem
	{
		public const string MENUITEMID = "CopyBIC";

		private Payments m_aPayments;

		public ContextMenuItemHomeCopyBIC(Payments aPayments) : base(MENUITEMID)
		{
			Name = Txt.Get("ContextMenuItemHomeCopyBIC_Title");

			m_aPayments = aPayments;
		}

		public override void EndEnabledIteration(ModelObjectList vSelectedItems)
		{
			base.EndEnabledIteration(vSelectedItems);

			bool bEnabled = false;

			if (vSelectedItems.Count == 1)
			{
				Acct aAcct = vSelectedItems[0] as Acct;

				// The item needs a single account with a non-null, non-empty BIC; an account
				// without a BIC disables it.
				bEnabled = aAcct != null && !String.IsNullOrEmpty(aAcct.BIC);
			}

			Enabled = bEnabled;
		}

		public override void OnActivated(ModelObjectList vSelectedItems)
		{
			if (vSelectedItems.Count == 1)
			{
				Acct aAcct = vSelectedItems[0] as Acct;

				// Activation checks only that the item is an account, not the BIC value, and
				// copying does not wait for banking to finish.
				if (aAcct != null)
				{
					m_aPayments.CopyBicToClipboard(aAcct);
				}
			}

			base.OnActivated(vSelectedItems);
		}
	}

	public class ContextMenuItemHomeCopyIBAN : ModelContextMenuItem
	{
		public const string MENUITEMID = "HomeCopyIBAN";

		private Payments m_aPayments;

		public ContextMenuItemHomeCopyIBAN(Payments aPayments) : base(MENUITEMID)
		{
			Name = Txt.Get("ContextMenuItemHomeCopyIBAN_Title");

			m_aPayments = aPayments;
		}

		public override void EndEnabledIteration(ModelObjectList vSelectedItems)
		{
			base.EndEnabledIteration(vSelectedItems);

			bool bEnabled = false;

			if (vSelectedItems.Count == 1)
			{
				Acct aAcct = vSelectedItems[0] as Acct;

				// The IBAN item follows the same rule as the BIC item: one account whose IBAN is
				// neither null nor empty.
				bEnabled = aAcct != null && !String.IsNullOrEmpty(aAcct.IBAN);
			}

			Enabled = bEnabled;
		}

		public override void OnActivated(ModelObjectList vSelectedItems)
		{
			if (vSelectedItems.Count == 1)
			{
				Acct aAcct = vSelectedItems[0] as Acct;

				if (aAcct != null)
				{
					m_aPayments.CopyIbanToClipboard(aAcct);
				}
			}

			base.OnActivated(vSelectedItems);
		}
	}

	public class ContextMenuItemHomeDelete : ModelContextMenuItem
	{
		public const string MENUITEMID = "HomeDelete";

		private Payments m_aPayments;
		private OnlineBanking m_aOnlineBanking;

		public ContextMenuItemHomeDelete(Payments aPayments, OnlineBanking aOnlineBanking) : base(MENUITEMID)
		{
			Name = Txt.Get("ContextMenuItemHomeDelete_Title");

			m_aPayments = aPayments;
			m_aOnlineBanking = aOnlineBanking;
		}

		public override void EndEnabledIteration(ModelObjectList vSelectedItems)
		{
			base.EndEnabledIteration(vSelectedItems);

			bool bEnabled = false;

			if (vSelectedItems.Count == 1)
			{
				bEnabled = vSelectedItems[0] is Acct;
			}

			Enabled = bEnabled;
		}

		public override void OnActivated(ModelObjectList vSelectedItems)
		{
			if (vSelectedItems.Count == 1)
			{
				Acct aAcct = vSelectedItems[0] as Acct;

				if (aAcct != null)
				{
					// The account is deleted only when no banking run is active. The second
					// argument is passed as null.
					if (!m_aPayments.BankingInProgress(m_aOnlineBanking))
					{
						m_aPayments.DeleteAcct(aAcct, null);
					}
				}
			}

			base.OnActivated(vSelectedItems);
		}
	}

	public class ContextMenuItemHomeDetails : ModelContextMenuItem
	{
		public const string MENUITEMID = "HomeDetails";

		private Payments m_aPayments;
		private OnlineBanking m_aOnlineBanking;

		public ContextMenuItemHomeDetails(Payments aPayments, OnlineBanking aOnlineBanking) : base(MENUITEMID)
		{
			Name = Txt.Get("ContextMenuItemHomeDetails_Title");
			OpensDialog = true;

			m_aOnlineBanking = aOnlineBanking;
			m_aPayments = aPayments;
		}

		public override void EndEnabledIteration(ModelObjectList vSelectedItems)
		{
			base.EndEnabledIteration(vSelectedItems);

			bool bEnabled = false;

			if (vSelectedItems.Count == 1)
			{
				bEnabled = vSelectedItems[0] is Acct;
			}

			Enabled = bEnabled;
		}

		public override void OnActivated(ModelObjectList vSelectedItems)
		{
			if (vSelectedItems.Count == 1)
			{
				Acct aAcct = vSelectedItems[0] as Acct;

				if (aAcct != null)
				{
					if (!m_aPayments.BankingInProgress(m_aOnlineBanking))
					{
						// The details form opens read-only.
						m_aPayments.ShowAcctDetails(aAcct, FormMode.Read);
					}
				}
			}

			base.OnActivated(vSelectedItems);
		}
	}

	public class ContextMenuItemHomeGroupBreak : ModelContextMenuItem
	{
		public const string MENUITEMID = "HomeGroupBreak";

		private Payments m_aPayments;
		private OnlineBanking m_aOnlineBanking;

		public ContextMenuItemHomeGroupBreak(Payments aPayments, OnlineBanking aOnlineBanking) : base(MENUITEMID)
		{
			Name = Txt.Get("ContextMenuItemHomeGroupBreak_Title");

			m_aPayments = aPayments;
			m_aOnlineBanking = aOnlineBanking;
		}

		public override void EndEnabledIteration(ModelObjectList vSelectedItems)
		{
			base.EndEnabledIteration(vSelectedItems);

			bool bEnabled = false;

			if (vSelectedItems.Count == 1)
			{
				// The item applies to a single group, not an account. Breaking the group calls
				// DeleteAcctGroup on it.
				bEnabled = vSelectedItems[0] is AcctGroup;
			}

			Enabled = bEnabled;
		}

		public override void OnActivated(ModelObjectList vSelectedItems)
		{
			if (vSelectedItems.Count == 1)
			{
				AcctGroup aAcctGroup = vSelectedItems[0] as AcctGroup;

				if (aAcctGroup != null)
				{
					if (!m_aPayments.BankingInProgress(m_aOnlineBanking))
					{
						m_aPayments.DeleteAcctGroup(aAcctGroup, null);
					}
				}
			}

			base.OnActivated(vSelectedItems);
		}
	}

	public class ContextMenuItemHomeGroupCollapse : ModelContextMenuItem
	{
		public const string MENUITEMID = "HomeGroupCollapse";

		public ContextMenuItemHomeGroupCollapse() : base(MENUITEMID)
		{
			Name = Txt.Get("ContextMenuItemHomeGroupCollapse_Title");
			// The Minus key is the shortcut for collapsing, and Plus is the shortcut for
			// expanding.
			ShortCutKeys = ObjectContextMenuItemKey.Minus;
		}

		public override void EndEnabledIteration(ModelObjectList vSelectedItems)
		{
			base.EndEnabledIteration(vSelectedItems);

			bool bEnabled = false;

			if (vSelectedItems.Count == 1)
			{
				AcctGroup aAcctGroup = vSelectedItems[0] as AcctGroup;

				// Collapse needs an expanded group, and expand needs a collapsed one. For any one
				// group, only one of the two items is enabled at a time.
				bEnabled = aAcctGroup != null && !aAcctGroup.IsCollapsed;
			}

			Enabled = bEnabled;
		}

		public override void OnActivated(ModelObjectList vSelectedItems)
		{
			// The base handler runs before the group is collapsed. No banking-in-progress check is
			// made.
			base.OnActivated(vSelectedItems);

			if (vSelectedItems.Count == 1)
			{
				AcctGroup aAcctGroup = vSelectedItems[0] as AcctGroup;

				if (aAcctGroup != null)
				{
					aAcctGroup.Collapse();
				}
			}
		}
	}

	public class ContextMenuItemHomeGroupEdit : ModelContextMenuItem
	{
		public const string MENUITEMID = "HomeGroupEdit";

		private Payments m_aPayments;
		private OnlineBanking m_aOnlineBanking;

		public ContextMenuItemHomeGroupEdit(Payments aPayments, OnlineBanking aOnlineBanking) : base(MENUITEMID)
		{
			Name = Txt.Get("ContextMenuItemHomeGroupEdit_Title");
			OpensDialog = true;

			m_aPayments = aPayments;
			m_aOnlineBanking = aOnlineBanking;
		}

		public override void EndEnabledIteration(ModelObjectList vSelectedItems)
		{
			base.EndEnabledIteration(vSelectedItems);

			bool bEnabled = false;

			if (vSelectedItems.Count == 1)
			{
				bEnabled = vSelectedItems[0] is AcctGroup;
			}

			Enabled = bEnabled;
		}

		public override void OnActivated(ModelObjectList vSelectedItems)
		{
			if (vSelectedItems.Count == 1)
			{
				AcctGroup aAcctGroup = vSelectedItems[0] as AcctGroup;

				if (aAcctGroup != null)
				{
					if (!m_aPayments.BankingInProgress(m_aOnlineBanking))
					{
						// The group form opens in Input mode, unlike the account forms in this
						// menu, which open read-only.
						m_aPayments.ShowGroup(aAcctGroup, FormMode.Input);
					}
				}
			}

			base.OnActivated(vSelectedItems);
		}
	}

	public class ContextMenuItemHomeGroupExpand : ModelContextMenuItem
	{
		public const string MENUITEMID = "HomeGroupExpand";

		public ContextMenuItemHomeGroupExpand() : base(MENUITEMID)
		{
			Name = Txt.Get("ContextMenuItemHomeGroupExpand_Title");
			ShortCutKeys = ObjectContextMenuItemKey.Plus;
		}

		public override void EndEnabledIteration(ModelObjectList vSelectedItems)
		{
			base.EndEnabledIteration(vSelectedItems);

			bool bEnabled = false;

			if (vSelectedItems.Count == 1)
			{
				AcctGroup aAcctGroup = vSelectedItems[0] as AcctGroup;

				// A single group that is currently collapsed enables expand; accounts never do.
				bEnabled = aAcctGroup != null && aAcctGroup.IsCollapsed;
			}

			Enabled = bEnabled;
		}

		public override void OnActivated(ModelObjectList vSelectedItems)
		{
			base.OnActivated(vSelectedItems);

			if (vSelectedItems.Count == 1)
			{
				AcctGroup aAcctGroup = vSelectedItems[0] as AcctGroup;

				if (aAcctGroup != null)
				{
					aAcctGroup.Expand();
				}
			}
		}
	}

	public class ContextMenuItemHomeHide : ModelContextMenuItem
	{
		public const string MENUITEMID = "HomeHide";

		private Payments m_aPayments;
		private OnlineBanking m_aOnlineBanking;

		public ContextMenuItemHomeHide(Payments aPayments, OnlineBanking aOnlineBanking) : base(MENUITEMID)
		{
			Name = Txt.Get("ContextMenuItemHomeHide_Title");

			m_aPayments = aPayments;
			m_aOnlineBanking = aOnlineBanking;
		}

		public override void EndEnabledIteration(ModelObjectList vSelectedItems)
		{
			base.EndEnabledIteration(vSelectedItems);

			bool bEnabled = false;

			if (vSelectedItems.Count == 1)
			{
				bEnabled = vSelectedItems[0] is Acct;
			}

			Enabled = bEnabled;
		}

		public override void OnActivated(ModelObjectList vSelectedItems)
		{
			if (vSelectedItems.Count == 1)
			{
				Acct aAcct = vSelectedItems[0] as Acct;

				if (aAcct != null)
				{
					if (!m_aPayments.BankingInProgress(m_aOnlineBanking))
					{
						// The account is hidden only when no banking run is active. The second
						// argument is passed as null.
						m_aPayments.HideAcct(aAcct, null);
					}
				}
			}

			base.OnActivated(vSelectedItems);
		}
	}

	public class ContextMenuItemHomeInfo : ModelContextMenuItem
	{
		public const string MENUITEMID = "HomeInfo";

		private Payments m_aPayments;

		public ContextMenuItemHomeInfo(Payments aPayments) : base(MENUITEMID)
		{
			Name = Txt.Get("ContextMenuItemHomeInfo_Title");
			OpensDialog = true;

			m_aPayments = aPayments;
		}

		public override void EndEnabledIteration(ModelObjectList vSelectedItems)
		{
			base.EndEnabledIteration(vSelectedItems);

			bool bEnabled = false;

			if (vSelectedItems.Count == 1)
			{
				bEnabled = vSelectedItems[0] is Acct;
			}

			Enabled = bEnabled;
		}

		public override void OnActivated(ModelObjectList vSelectedItems)
		{
			if (vSelectedItems.Count == 1)
			{
				Acct aAcct = vSelectedItems[0] as Acct;

				if (aAcct != null)
				{
					// Info opens without the banking-in-progress check that the other account
					// dialogs use.
					m_aPayments.ShowAcctInfo(aAcct);
				}
			}

			base.OnActivated(vSelectedItems);
		}
	}

	public class ContextMenuItemHomeRefresh : ModelContextMenuItem
	{
		public const string MENUITEMID = "HomeRefresh";

		private Payments m_aPayments;
		private OnlineBanking m_aOnlineBanking;

		public ContextMenuItemHomeRefresh(Payments aPayments, OnlineBanking aOnlineBanking) : base(MENUITEMID)
		{
			Name = Txt.Get("ContextMenuItemHomeRefresh_Title");

			m_aPayments = aPayments;
			m_aOnlineBanking = aOnlineBanking;
		}

		public override void EndEnabledIteration(ModelObjectList vSelectedItems)
		{
			base.EndEnabledIteration(vSelectedItems);

			bool bEnabled = false;

			if (vSelectedItems.Count == 1)
			{
				// The selected item can be any AcctChoice, such as a single account or a group. It
				// enables the item when at least one of its accounts is online.
				bEnabled = _HaveOnlineAccts(vSelectedItems[0] as AcctChoice);
			}

			Enabled = bEnabled;
		}

		public override void OnActivated(ModelObjectList vSelectedItems)
		{
			if (vSelectedItems.Count == 1)
			{
				AcctChoice aChoice = vSelectedItems[0] as AcctChoice;

				if (aChoice != null)
				{
					// Every account from GetAccts is passed on, not only the online ones that
					// enabled the item.
					Acct[] vAccts = aChoice.GetAccts();

					_SendReceiveAccts(vAccts);
				}
			}

			base.OnActivated(vSelectedItems);
		}

		private void _SendReceiveAccts(Acct[] vAccts = null)
		{
			// If banking is already running, the method returns without starting another
			// send/receive.
			if (m_aPayments.BankingInProgress(m_aOnlineBanking))
			{
				return;
			}

			// The request uses OnlineSendReceiveFlags.None.
			m_aOnlineBanking.SendReceive(vAccts, OnlineSendReceiveFlags.None);
		}

		/// <summary>
		/// The check stops at the first online account. A null choice, or a choice with no
		/// accounts, returns false.
		/// </summary>
		private static bool _HaveOnlineAccts(AcctChoice aChoice)
		{
			if (aChoice == null)
			{
				return false;
			}

			foreach (Acct aAcct in aChoice.GetAccts())
			{
				if (aAcct.IsOnlineAccount)
				{
					return true;
				}
			}

			return false;
		}
	}

	public class ContextMenuItemHomeReplenish : ModelContextMenuItem
	{
		public const string MENUITEMID = "HomeReplenish";

		private Payments m_aPayments;
		private OnlineBanking m_aOnlineBanking;

		public ContextMenuItemHomeReplenish(Payments aPayments, OnlineBanking aOnlineBanking) : base(MENUITEMID)
		{
			Name = Txt.Get("ContextMenuItemHomeReplenish_Title");
			OpensDialog = true;

			m_aPayments = aPayments;
			m_aOnlineBanking = aOnlineBanking;
		}

		public override void EndEnabledIteration(ModelObjectList vSelectedItems)
		{
			base.EndEnabledIteration(vSelectedItems);

			bool bEnabled = false;

			if (vSelectedItems.Count == 1)
			{
				Acct aAcct = vSelectedItems[0] as Acct;

				// The account type must share at least one bit with credit card, debit, credit or
				// cash, and the account must be online. For example, an offline cash account
				// passes the type mask but fails the IsOnlineAccount test, so the item stays
				// disabled.
				bEnabled = aAcct != null && (aAcct.AcctType & (AcctTypes.CreditCard | AcctTypes.Debit | AcctTypes.Credit | AcctTypes.Cash)) != 0 && aAcct.IsOnlineAccount;
			}

			Enabled = bEnabled;
		}

		public override void OnActivated(ModelObjectList vSelectedItems)
		{
			if (vSelectedItems.Count == 1)
			{
				Acct aAcct = vSelectedItems[0] as Acct;

				// Activation repeats the same type and online test, so an unsuitable account is
				// ignored even if the item is triggered.
				if (aAcct != null && (aAcct.AcctType & (AcctTypes.CreditCard | AcctTypes.Debit | AcctTypes.Credit | AcctTypes.Cash)) != 0 && aAcct.IsOnlineAccount)
				{
					if (!m_aPayments.BankingInProgress(m_aOnlineBanking))
					{
						m_aPayments.ShowAcctReplenish(aAcct);
					}
				}
			}

			base.OnActivated(vSelectedItems);
		}
	}

	public class ContextMenuItemHomeSettings : ModelContextMenuItem
	{
		public const string MENUITEMID = "HomeSettings";

		private Payments m_aPayments;
		private OnlineBanking m_aOnlineBanking;

		public ContextMenuItemHomeSettings(Payments aPayments, OnlineBanking aOnlineBanking) : base(MENUITEMID)
		{
			Name = Txt.Get("ContextMenuItemHomeSettings_Title");
			OpensDialog = true;

			m_aPayments = aPayments;
			m_aOnlineBanking = aOnlineBanking;
		}

		public override void EndEnabledIteration(ModelObjectList vSelectedItems)
		{
			base.EndEnabledIteration(vSelectedItems);

			bool bEnabled = false;

			if (vSelectedItems.Count == 1)
			{
				bEnabled = vSelectedItems[0] is Acct;
			}

			Enabled = bEnabled;
		}

		public override void OnActivated(ModelObjectList vSelectedItems)
		{
			// The base handler runs first. The settings form then opens for a single account, but
			// only when no banking run is active.
			base.OnActivated(vSelectedItems);

			if (vSelectedItems.Count == 1)
			{
				Acct aAcct = vSelectedItems[0] as Acct;

				if (aAcct != null)
				{
					if (!m_aPayments.BankingInProgress(m_aOnlineBanking))
					{
						m_aPayments.ShowAcctSettings(aAcct);
					}
				}
			}
		}
	}
}
