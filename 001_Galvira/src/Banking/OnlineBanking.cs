using Android.App;
using System;
using Galvira.FinModel;

namespace Galvira.Banking {

	/// <summary>
	/// Starts <see cref="OnlineBankingActivity"/> with specified functions.
	/// </summary>
	public static class OnlineBanking {

		/// <summary>
		/// Start <see cref="OnlineBankingActivity"/> to synchronise an <see cref="OnlineContact"/>.
		/// </summary>
		public static void SyncContact(Android.App.Activity aActivity, OnlineContact aContact) {
			Android.Content.Intent vIntent = _CreateSyncIntent(aActivity, Resource.String.obaAction_SyncContact);
			g_aContact = aContact;
			aActivity.StartActivityForResult(vIntent, 3);
		}

		/// <summary>
		/// Start <see cref="OnlineBankingActivity"/> to send an <see cref="OutboxOrder"/>.
		/// </summary>
		public static void SendOrder(Android.App.Activity aActivity, OutboxOrder aOrder) {
			Android.Content.Intent vIntent = _CreateSendOrderIntent(aActivity, aOrder, Resource.String.obaAction_SendOrder);
			aActivity.StartActivityForResult(vIntent, 3);
		}

		/// <summary>
		/// Start <see cref="OnlineBankingActivity"/> to send one or more <see cref="OutboxOrder"/>s.
		/// </summary>
		public static void SendOrders(Android.App.Activity aActivity, OutboxOrder[] vOrders) {
			Android.Content.Intent vIntent = _CreateSendOrdersIntent(aActivity, vOrders, Resource.String.obaAction_SendOrders);
			aActivity.StartActivityForResult(vIntent, 3);
		}

		/// <summary>
		/// Start <see cref="OnlineBankingActivity"/> to send an <see cref="Outbox"/>.
		/// </summary>
		public static void SendOutbox(Android.App.Activity aActivity, Outbox aOutbox) {
			OutboxOrder[] vOrders = aOutbox.GetActiveOrders();
			Android.Content.Intent vIntent = _CreateSendOrdersIntent(aActivity, vOrders, Resource.String.obaAction_SendOutbox);
			aActivity.StartActivityForResult(vIntent, 3);
		}

		/// <summary>
		/// Start <see cref="OnlineBankingActivity"/> to perform all account transactions.
		/// </summary>
		public static void SendReceiveAll(Android.App.Activity aActivity) {
			Android.Content.Intent vIntent = _CreateSendReceiveIntent(aActivity, OnlineSendReceiveFlags.None, Resource.String.obaAction_SendReceive);
			aActivity.StartActivityForResult(vIntent, 3);
		}

		/// <summary>
		/// Start <see cref="OnlineBankingActivity"/> to perform general transactions for an account.
		/// </summary>
		public static void SendReceiveAcct(Android.App.Activity aActivity, Acct aAcct) {
			Android.Content.Intent vIntent = _CreateSendReceiveIntent(aActivity, aAcct, OnlineSendReceiveFlags.None, Resource.String.obaAction_SendReceiveAcct);
			aActivity.StartActivityForResult(vIntent, 3);
		}

		/// <summary>
		/// Start <see cref="OnlineBankingActivity"/> to synchronise statements for an account.
		/// </summary>
		public static void SendReceiveStmt(Android.App.Activity aActivity, Acct aAcct) {
			Android.Content.Intent vIntent = _CreateSendReceiveIntent(aActivity, aAcct, OnlineSendReceiveFlags.Balances | OnlineSendReceiveFlags.Statements, Resource.String.obaAction_SendReceiveStmt);
			aActivity.StartActivityForResult(vIntent, 3);
		}

		/// <summary>
		/// Start <see cref="OnlineBankingActivity"/> to synchronise payments for an account.
		/// </summary>
		public static void SendReceivePaymts(Android.App.Activity aActivity, Acct aAcct) {
			Android.Content.Intent vIntent = _CreateSendReceiveIntent(aActivity, aAcct, OnlineSendReceiveFlags.Statements | OnlineSendReceiveFlags.PostdatedRemitts, Resource.String.obaAction_SendReceivePaymts);
			aActivity.StartActivityForResult(vIntent, 3);
		}

		/// <summary>
		/// Start <see cref="OnlineBankingActivity"/> to synchronise portfolio for an account.
		/// </summary>
		public static void SendReceivePortfolio(Android.App.Activity aActivity, Acct aAcct) {
			Android.Content.Intent vIntent = _CreateSendReceiveIntent(aActivity, aAcct, OnlineSendReceiveFlags.Portfolio, Resource.String.obaAction_SendReceivePortfolio);
			aActivity.StartActivityForResult(vIntent, 3);
		}

		/// <summary>
		/// Start <see cref="OnlineBankingActivity"/> to synchronise assets for an account.
		/// </summary>
		public static void SendReceiveAssets(Android.App.Activity aActivity, Acct aAcct) {
			Android.Content.Intent vIntent = _CreateSendReceiveIntent(aActivity, aAcct, OnlineSendReceiveFlags.Assets, Resource.String.obaAction_SendReceiveAssets);
			aActivity.StartActivityForResult(vIntent, 3);
		}

		/// <summary>
		/// Start <see cref="OnlineBankingActivity"/> to synchronise standing orders for an account.
		/// </summary>
		public static void SendReceiveStos(Android.App.Activity aActivity, Acct aAcct) {
			Android.Content.Intent vIntent = _CreateSendReceiveIntent(aActivity, aAcct, OnlineSendReceiveFlags.StandingOrders, Resource.String.obaAction_SendReceiveStos);
			aActivity.StartActivityForResult(vIntent, 3);
		}

		/// <summary>
		/// Start <see cref="OnlineBankingActivity"/> to synchronise files for an account.
		/// </summary>
		public static void SendReceiveFiles(Android.App.Activity aActivity, Acct aAcct) {
			Android.Content.Intent vIntent = _CreateSendReceiveIntent(aActivity, aAcct, OnlineSendReceiveFlags.Files, Resource.String.obaAction_SendReceiveFiles);
			aActivity.StartActivityForResult(vIntent, 3);
		}

		/// <summary>
		/// Start <see cref="OnlineBankingActivity"/> to initialise a Datafile and Keys File.
		/// </summary>
		public static void InitRDH(Android.App.Activity aActivity, OnlineContact aContact) {
			Android.Content.Intent vIntent = _CreateInitRDHIntent(aActivity, Resource.String.obaAction_InitRDH);
			g_aContact = aContact;
			aActivity.StartActivityForResult(vIntent, 17);
		}

		/// <summary>
		/// Start <see cref="OnlineBankingActivity"/> to perform test operations.
		/// </summary>
		public static void Test(Android.App.Activity aActivity) {
			Android.Content.Intent vIntent = new Android.Content.Intent(aActivity, typeof(OnlineBankingActivity));
			vIntent.PutExtra(INTENTTYPEKEY, (int) IntentType.TestIntent);
			vIntent.PutExtra(ACTIONKEY, "TEST");
			aActivity.StartActivityForResult(vIntent, 3);
		}

		/// <summary>
		/// Create the actual <see cref="OnlineScript"/> to run.
		/// </summary>
		internal static OnlineScript CreateScript(Android.Content.Intent aIntent, Model aModel) {

			OnlineScript vScript = null;
			IntentType nIntentType = (IntentType) aIntent.GetIntExtra(INTENTTYPEKEY, -1);
			OnlineSendReceiveFlags nFlags = (OnlineSendReceiveFlags) aIntent.GetIntExtra(FLAGSKEY, 0);

			switch(nIntentType) {
				case IntentType.SendOrderIntent:
					int nOrderOID = aIntent.GetIntExtra(ORDERKEY, -1);
					var vOutboxOrderToSend = aModel.Outbox.FindOrder(nOrderOID);
					if(vOutboxOrderToSend != null) {
						vScript = new OnlineSendOrdersScript(aModel, vOutboxOrderToSend);
					}
					break;
				case IntentType.SendOrdersIntent:
					OutboxOrder[] vOutboxOrdersToSend = _GetOrdersExtra(aIntent, aModel);
					vScript = new OnlineSendOrdersScript(aModel, vOutboxOrdersToSend);
					break;
				case IntentType.SendReceiveAcctIntent:
					int nAcctOID = aIntent.GetIntExtra(ACCTKEY, -1);
					var vAcct = aModel.Accts.GetAcct(nAcctOID);
					if(vAcct != null) {
						vScript = new OnlineSendReceiveScript(aModel, vAcct, nFlags);
					}
					break;
				case IntentType.SendReceiveAcctsIntent:
					Acct[] vAccts = _GetAcctsExtra(aIntent, aModel);
					vScript = new OnlineSendReceiveScript(aModel, vAccts, nFlags);
					break;
				case IntentType.SendReceiveAllAcctsIntent:
					vScript = new OnlineSendReceiveScript(aModel, nFlags);
					break;
				case IntentType.SyncContactIntent:
					vScript = new OnlineSynchroniseScript(aModel, g_aContact);
					break;
				case IntentType.InitRDHIntent:
					vScript = new OnlineInitializeScript(aModel, g_aContact);
					break;
				case IntentType.TestIntent:
					vScript = new OnlineTestScript(aModel);
					break;
			}

			return vScript;
		}

		/// <summary>
		/// Create a <see cref="OnlineBankingActivity"/> Intent to Sync the current <see cref="OnlineContact"/>.
		/// </summary>
		private static Android.Content.Intent _CreateSyncIntent(Android.App.Activity aActivity, int nActionStringResID) {
			Android.Content.Intent vIntent = _CreateIntent(aActivity, IntentType.SyncContactIntent, nActionStringResID, OnlineSendReceiveFlags.None);
			return vIntent;
		}

		/// <summary>
		/// Create a <see cref="OnlineBankingActivity"/> Intent to send the specified <see cref="OutboxOrder"/>.
		/// </summary>
		private static Android.Content.Intent _CreateSendOrderIntent(Android.App.Activity aActivity, OutboxOrder aOrder, int nActionStringResID) {
			Android.Content.Intent vIntent = _CreateIntent(aActivity, IntentType.SendOrderIntent, nActionStringResID, OnlineSendReceiveFlags.None);
			vIntent.PutExtra(ORDERKEY, aOrder.OID);
			return vIntent;
		}

		/// <summary>
		/// Create a <see cref="OnlineBankingActivity"/> Intent to send the specified <see cref="OutboxOrder"/>s.
		/// </summary>
		private static Android.Content.Intent _CreateSendOrdersIntent(Android.App.Activity aActivity, OutboxOrder[] vOrders, int nActionStringResID) {
			Android.Content.Intent vIntent = _CreateIntent(aActivity, IntentType.SendOrdersIntent, nActionStringResID, OnlineSendReceiveFlags.None);
			_PutModelObjectsExtra(vIntent, ORDERSKEY, vOrders);
			return vIntent;
		}

		/// <summary>
		/// Create a <see cref="OnlineBankingActivity"/> Intent to send/receive general transactions for the specified <see cref="Acct"/>.
		/// </summary>
		private static Android.Content.Intent _CreateSendReceiveIntent(Android.App.Activity aActivity, Acct aAcct, OnlineSendReceiveFlags nFlags, int nActionStringResID) {
			Android.Content.Intent vIntent = _CreateIntent(aActivity, IntentType.SendReceiveAcctIntent, nActionStringResID, nFlags);
			vIntent.PutExtra(ACCTKEY, aAcct.OID);
			return vIntent;
		}

		/// <summary>
		/// Create a <see cref="OnlineBankingActivity"/> Intent to send/receive for the specified <see cref="Acct"/>s.
		/// </summary>
		private static Android.Content.Intent _CreateSendReceiveIntent(Android.App.Activity aActivity, Acct[] vaAccts, OnlineSendReceiveFlags nFlags, int nActionStringResID) {
			Android.Content.Intent vIntent = _CreateIntent(aActivity, IntentType.SendReceiveAcctsIntent, nActionStringResID, nFlags);
			_PutModelObjectsExtra(vIntent, ACCTSKEY, vaAccts);
			return vIntent;
		}

		/// <summary>
		/// Create a <see cref="OnlineBankingActivity"/> Intent to send/receive transactions for all <see cref="Acct"/>s.
		/// </summary>
		private static Android.Content.Intent _CreateSendReceiveIntent(Android.App.Activity aActivity, OnlineSendReceiveFlags nFlags, int nActionStringResID) {
			Android.Content.Intent vIntent = _CreateIntent(aActivity, IntentType.SendReceiveAllAcctsIntent, nActionStringResID, nFlags);
			return vIntent;
		}

		/// <summary>
		/// Create a <see cref="OnlineBankingActivity"/> Intent to initialise Datafile and Keys File for the current <see cref="OnlineContact"/>.
		/// </summary>
		private static Android.Content.Intent _CreateInitRDHIntent(Android.App.Activity aActivity, int nActionStringResID) {
			Android.Content.Intent vIntent = _CreateIntent(aActivity, IntentType.InitRDHIntent, nActionStringResID, OnlineSendReceiveFlags.None);
			return vIntent;
		}

		/// <summary>
		/// Create an Intent for <see cref="OnlineBankingActivity"/>.
		/// </summary>
		private static Android.Content.Intent _CreateIntent(Activity aActivity, IntentType nIntentType, int nActionStringResID, OnlineSendReceiveFlags nFlags) {
			Android.Content.Intent vIntent = new Android.Content.Intent(aActivity, typeof(OnlineBankingActivity));
			vIntent.PutExtra(INTENTTYPEKEY, (int) nIntentType);
			vIntent.PutExtra(ACTIONKEY, aActivity.GetString(nActionStringResID));
			vIntent.PutExtra(FLAGSKEY, (int) nFlags);
			return vIntent;
		}

		/// <summary>
		/// Put <see cref="ModelObject"/>s array to the specified extra.
		/// </summary>
		private static void _PutModelObjectsExtra(Android.Content.Intent aIntent, string sKey, ModelObject[] vMobs) {
			int[] vOIDs = new int[vMobs.Length];
			for(int i = 0; i < vMobs.Length; i++) {
				vOIDs[i] = vMobs[i].OID;
			}
			aIntent.PutExtra(sKey, (int[]) vOIDs);
		}

		/// <summary>
		/// Get an array of <see cref="OutboxOrder"/>s from specified extra.
		/// </summary>
		private static OutboxOrder[] _GetOrdersExtra(Android.Content.Intent aIntent, Model aModel) {
			var vOrders = new System.Collections.Generic.List<OutboxOrder>();

			int[] vOIDs = aIntent.GetIntArrayExtra(ORDERSKEY);
			if(vOIDs != null) {
				for(int i = 0; i < vOIDs.Length; i++) {
					int nOID = vOIDs[i];
					OutboxOrder aOrder = aModel.Outbox.FindOrder(nOID);
					if(aOrder != null) {
						vOrders.Add(aOrder);
					}
				}
			}

			return vOrders.ToArray();
		}

		/// <summary>
		/// Get an array of <see cref="Acct"/> from specified extra.
		/// </summary>
		private static Acct[] _GetAcctsExtra(Android.Content.Intent aIntent, Model aModel) {
			var vAccts = new System.Collections.Generic.List<Acct>();

			int[] vOIDs = aIntent.GetIntArrayExtra(ACCTSKEY);
			if(vOIDs != null) {
				for(int i = 0; i < vOIDs.Length; i++) {
					int nOID = vOIDs[i];
					Acct aAcct = aModel.Accts.GetAcct(nOID);
					if(aAcct != null) {
						vAccts.Add(aAcct);
					}
				}
			}

			return vAccts.ToArray();
		}

		private enum IntentType {
			SyncContactIntent = 0,
			SendOrderIntent = 1,
			SendOrdersIntent = 2,
			SendReceiveAcctIntent = 3,
			SendReceiveAcctsIntent = 4,
			SendReceiveAllAcctsIntent = 5,
			InitRDHIntent = 6,
			TestIntent = 7
		}

		internal const string INTENTTYPEKEY = "IntentType";

		internal const string ACTIONKEY = "Action";
		internal const string FLAGSKEY = "Flags";
		internal const string ACCTKEY = "Acct";
		internal const string ACCTSKEY = "Accts";
		internal const string ORDERKEY = "Order";
		internal const string ORDERSKEY = "Orders";

		private static OnlineContact g_aContact;

	}
}
