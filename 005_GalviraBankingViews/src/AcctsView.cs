/*
 * Lists every account of the model, online and offline, with a status showing the total balance
 * converted to the region's default currency. It refreshes whenever the account collection reports
 * a change. Dispose unsubscribes and clears the collection field, which Accts_Changed checks so
 * that an event arriving after disposal does nothing.
 */
using System;
using System.Collections.Generic;
using Galvira.FinModel;

namespace Galvira.BankingViews
{
	public class AcctsView : ModelObjectView<Acct>
	{
		public AcctsView(Model aModel) : base(aModel, ViewID.Accts)
		{
			m_vAccts = aModel.Accts;
			m_vAccts.Changed += Accts_Changed;

			Refresh(null);
		}

		public override void Dispose()
		{
			if (m_vAccts != null)
			{
				m_vAccts.Changed -= Accts_Changed;
				m_vAccts = null;
			}

			base.Dispose();
		}

		public override string EmptyText
		{
			get
			{
				return Txt.Get("AcctsView_Empty");
			}
		}

		public override bool HasNewButton
		{
			get
			{
				return true;
			}
		}

		public override bool EnableNewButton
		{
			get
			{
				return true;
			}
		}

		public ICommand GetSendReceiveCommand(OnlineBanking aOnlineBanking)
		{
			// The command gets the model, an action that simply invokes the delegate handed to it,
			// and the online banking object.
			return new CommandRundruf(this.Model, fnAction => fnAction(), aOnlineBanking);
		}

		// ModelObjectView implementation:

		protected override void OnProvideObjects(List<Acct> vObjects)
		{
			// Every account type is listed, online and offline accounts alike.
			vObjects.AddRange(m_vAccts.GetAccts(ModelSession.AllAcctTypes, true, true));
		}

		protected override void OnProvideStatus(ICollection<Acct> vObjects, out string sStatusLabel, out decimal nStatusValue, out string sStatusCurrency)
		{
			sStatusLabel = Txt.Get("AcctsView_StatusLabel");
			sStatusCurrency = ModelRegionInfo.DefaultCurrencyCode;	// Value will be converted to this currency.
			nStatusValue = m_vAccts.TotalBalance(sStatusCurrency);	// Balance in this currency.
		}

		#region EventHandlers:

		private void Accts_Changed(object sender, EventArgs e)
		{
			if (m_vAccts != null)
				Refresh(e);
		}

		#endregion

		#region Fields:

		private Accts m_vAccts;

		#endregion
	}
}
