/*
 * Shows the assets of the selected accounts as a list. Each account supplies its Assets
 * collection, and the status line sums the asset amounts in the view currency. The New button is
 * always present, but it is enabled only while the session holds offline investment accounts.
 */
using System;
using System.Collections.Generic;
using Galvira.FinModel;

namespace Galvira.BankingViews
{
	public class AcctAssetsView : AcctView<AcctAsset>
	{
		public AcctAssetsView(Model aModel) : base(aModel, ViewID.Assets, OnlineSendReceiveFlags.GetAssets, Txt.Get("AcctAssetsView_SendReceiveCaption"))
		{
			Refresh(null);
		}

		public override String EmptyText
		{
			get
			{
				return Txt.Get("AcctAssetsView_Empty");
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
				return ModelSession.Singleton.HaveOfflineAcctTypes(AcctTypes.Investment);
			}
		}

		public AcctAsset NewAsset()
		{
			foreach (Acct aAcct in SelectedAccts)
			{
				if (aAcct.IsOfflineAccount)
				{
					// The asset belongs to the first selected account, in selection order, that is
					// offline. If no selected account is offline, NewAsset returns null.
					return new AcctAsset(aAcct);
				}
			}

			return null;
		}

		protected override ModelCollection OnGetCollection(Acct aAcct)
		{
			return aAcct.Assets;
		}

		protected override void OnGetStatus(ICollection<AcctAsset> vObjects, string sCurrency, out string sStatusLabel, out decimal nStatusValue)
		{
			sStatusLabel = Txt.Get("AcctAssetsView_StatusLabel");
			nStatusValue = 0;

			foreach (AcctAsset aAsset in vObjects)
			{
				// Each amount is converted to sCurrency before it is added, so mixed-currency
				// assets give one total; an empty collection leaves the value at 0.
				nStatusValue += aAsset.AmountInCurrency(sCurrency);
			}
		}
	}
}
