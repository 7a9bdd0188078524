/*
 * Shows the assets held by the selected accounts. It draws each account's Assets collection
 * through the base account view, and sums every shown asset, converted into the status currency,
 * for the status area. On top of the base view's own subscriptions it refreshes on every
 * exchange-rate change, because each converted amount depends on the rates. It detaches that
 * handler when disposed.
 */
using System;
using System.Collections.Generic;
using Galvira.Util;

namespace Galvira.FinModel
{
	public class AcctAssetsView : AcctView< AcctAsset >
	{
		// Constructor
		public AcctAssetsView( Model aModel, InvokeUI fnInvokeUI )
			: base( aModel, fnInvokeUI, ViewID.Assets, OnlineSendReceiveFlags.Assets, 
				Txt.Get( "AcctAssetsView_SendReceiveCaption" ) )
		{
			aModel.ExchangeRates.Changed += new EventHandler( ExchangeRates_Changed );
		}


		// ModelView overrides
		protected override void Dispose( bool fDisposing )
		{
			if ( fDisposing )
			{
				Model.ExchangeRates.Changed -= new EventHandler( ExchangeRates_Changed );
			}

			base.Dispose( fDisposing );
		}

		/// <summary>
		/// Returns a new asset bound to the first offline account in the selection. It returns null
		/// when none is offline, for example when only online accounts are selected.
		/// </summary>
		public AcctAsset NewAsset()
		{
			Acct[] vAccts = SelectedAccts;
			foreach ( Acct aAcct in vAccts )
			{
				if ( aAcct.IsOfflineAccount )
					return new AcctAsset( aAcct );
			}
			return null;
		}
		

		// AcctView overrides
		protected override ModelCollection OnGetCollection( Acct aAcct )
		{
			return aAcct.Assets;
		}

		protected override bool OnSupportsSendReceive( OnlineContact aContact, Acct aAcct )
		{
			return aContact.SupportsAssets( aAcct );
		}

		protected override void OnGetStatus( Acct aAcct, ICollection< AcctAsset > vObjects, string sCurrency, out string sStatusLabel, out decimal nStatusValue )
		{
			sStatusLabel = Txt.Get( "AcctAssetsView_StatusLabel" );
			nStatusValue = 0;
			foreach ( AcctAsset aAsset in vObjects )
				nStatusValue += aAsset.AmountInCurrency( sCurrency );
		}


		// Private methods
		private void ExchangeRates_Changed( object sender, EventArgs e )
		{
			Refresh();
		}
	}
}
