/*
 * Adds a statement-entry toolbar to the statement-entry form; it is built once after the base
 * fields and refreshed from the entry on every fill-in.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Util;

using Galvira.Util;
using Galvira.Swift;
using Galvira.Sepa;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.BotUtil;

namespace Galvira.Banking
{
	internal class StmtEntryPanelImpl : StmtEntryPanel
	{
		private MainActivity m_aMainActivity;
		private StmtEntryToolbar m_aToolbar;

		//-------------------------------------------------------------------
		public StmtEntryPanelImpl(MainActivity aMainActivity, AcctStmtEntry aEntry)
			:base(aEntry)
		{
			m_aMainActivity = aMainActivity;
		}

		//-------------------------------------------------------------------
		protected override void OnFormCreate()
		{
			base.OnFormCreate();

			// Built after base.OnFormCreate, so the toolbar is created once the base form exists;
			// it receives both the main activity and this panel.
			m_aToolbar = new StmtEntryToolbar(m_aMainActivity, this);
		}

		//-------------------------------------------------------------------
		protected override void OnFormFillIn(object aObject)
		{
			base.OnFormFillIn(aObject);
			
			AcctStmtEntry aEntry = (AcctStmtEntry)aObject;

			// Refreshing after the base fill-in lets the toolbar reflect the entry now bound to
			// the form.
			m_aToolbar.UpdateToolbar(aEntry);
		}
	}
}
