/*
 * Edits an account statement entry, using the schema chosen from its account's type and online
 * flag. The form offers an account list only for entries without a parent.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Graphics;
using Android.Util;

using Galvira.Util;
using Galvira.Swift;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.BotUtil;


namespace Galvira.Banking
{
	internal class StmtEntryPanel : PaymtSchemaPanelImpl
	{
		public StmtEntryPanel(AcctStmtEntry aEntry)
			: base(aEntry.Model, aEntry.Model.PaymtSchemas.GetStmtEntrySchema(aEntry.Acct.AcctType, aEntry.Acct.IsOnlineAccount), aEntry.Parent == null ? aEntry.Model.Accts.GetPaymtAccts(PaymtType.StatementEntry) : null, PaymtType.StatementEntry)
		{}
		
		//-------------------------------------------------------------------
		protected override void OnFormAddObject(object aObject)
		{
			AcctStmtEntry aEntry = (AcctStmtEntry)aObject;
			// Only top-level entries are added to the account's statement; entries with a parent
			// are not added here.
			if (aEntry.Parent == null)
			{
				aEntry.Acct.Stmt.Add(aEntry);
			}
		}
	}
}
