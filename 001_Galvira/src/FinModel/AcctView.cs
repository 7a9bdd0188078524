/*
 * Base for views that list objects gathered from the collections of one or more selected accounts.
 * Selecting accounts first detaches from the collections held before, then keeps each account
 * whose subclass collection is non-null, subscribes to that collection and refreshes. Changes to a
 * collection, to the account list or to exchange rates lead to Refresh. The base type then pulls
 * objects through OnProvideObjects and status through OnProvideStatus, which gives the subclass
 * one account's currency, or EUR when several accounts are selected. A nested command sends and
 * receives online data for the selected accounts whose contact supports it.
 */
using System;
using System.Collections.Generic;
using Galvira.Util;

namespace Galvira.FinModel
{
	/// <summary>
	/// Common base class for account-related model views that visualize 
	/// the contents of account-related model object collections.
	/// </summary>
	public abstract class AcctView< TModelObject > : ModelObjectView< TModelObject > where TModelObject : ModelObject
	{
		// Instance variables
		private List< Acct >					m_vAccts;
		/// <summary>
		/// The flags and caption are passed to the online banking send/receive call, and the
		/// caption also serves as the command description.
		/// </summary>
		private OnlineSendReceiveFlags			m_nSendRecvFlags;
		private string							m_sSendRecvCaption;


		// Protected constructors
		protected AcctView( Model aModel, InvokeUI fnInvokeUI, ViewID nViewID, OnlineSendReceiveFlags nSendRecvFlags, string sSendRecvCaption )
			: base( aModel, fnInvokeUI, nViewID )
		{
			m_nSendRecvFlags = nSendRecvFlags;
			m_sSendRecvCaption = sSendRecvCaption;

			m_vAccts = new List< Acct >();

			aModel.Accts.Changed += new EventHandler( Accts_Changed );
			aModel.ExchangeRates.Changed += new EventHandler( ExchangeRates_Changed );
		}


		// Abstract methods
		protected abstract ModelCollection OnGetCollection( Acct aAcct );
		protected abstract bool OnSupportsSendReceive( OnlineContact aContact, Acct aAcct );
		protected abstract void OnGetStatus( Acct aAcct, ICollection< TModelObject > vObjects, string sCurrency, out string sStatusLabel, out decimal nStatusValue );


		// ModelView overrides
		protected override void Dispose( bool fDisposing )
		{
			if ( fDisposing )
			{
				Model.Accts.Changed -= new EventHandler( Accts_Changed );
				Model.ExchangeRates.Changed -= new EventHandler( ExchangeRates_Changed );

				_ReleaseAccts();
			}

			base.Dispose( fDisposing );
		}


		// Public methods
		public void SelectAcct( Acct aAcct )
		{
			// A null account clears the selection. Unlike SelectAllAccts, this accepts an account
			// flagged Hide.
			if ( aAcct != null )
				_SelectAccts( new Acct[]{ aAcct }, false );
			else
				_SelectAccts( new Acct[]{}, false );
		}

		public void SelectAllAccts()
		{
			// Passes true so that accounts flagged Hide are skipped.
			_SelectAccts( Model.Accts, true );
		}

		public Acct[] SelectedAccts
		{
			// Returns a new array, so callers cannot change the held list.
			get { return m_vAccts.ToArray(); }
		}

		public Acct SelectedAcct
		{
			get
			{
				// Null whenever zero or several accounts are selected.
				if ( m_vAccts.Count == 1 )
					return m_vAccts[ 0 ];
				else
					return null;
			}
		}			

		public bool HaveOfflineAccts
		{
			get
			{
				foreach ( Acct aAcct in m_vAccts )
				{
					if ( aAcct.IsOfflineAccount )
						return true;
				}
				return false;
			}
		}

		public bool HaveOnlineAccts
		{
			get
			{
				foreach ( Acct aAcct in m_vAccts )
				{
					if ( aAcct.IsOnlineAccount )
						return true;
				}
				return false;
			}
		}
		
		public AcctTypes AcctTypes
		{
			get
			{
				// ORs together the types of all selected accounts, and an empty selection gives
				// None. OnLoadTableLayout uses the result to pick the table layout.
				AcctTypes nTypes = AcctTypes.None;
				foreach ( Acct aAcct in m_vAccts )
					nTypes |= aAcct.AcctType;

				return nTypes;
			}
		}
		
		public Acct[] GetSendReceiveAccts()
		{
			List< Acct > vOnlineAccts = new List< Acct >( m_vAccts.Count );
			foreach ( Acct aAcct in m_vAccts )
			{
				// Accounts without a contact are skipped before the subclass is asked whether the
				// contact supports this view's data.
				OnlineContact aContact = aAcct.Contact;
				if ( aContact != null && OnSupportsSendReceive( aContact, aAcct ) )
					vOnlineAccts.Add( aAcct );
			}

			return vOnlineAccts.ToArray();
		}

		public ICommand GetSendReceiveCommand( IOnlineBanking aOnlineBanking )
		{
			return new SendReceiveCommand( this, aOnlineBanking );
		}

		private void Accts_Changed( object sender, EventArgs e )
		{
			Refresh();
		}

		private void ExchangeRates_Changed( object sender, EventArgs e )
		{
			// Only selections of several accounts show a total in EUR, so rate changes alter the
			// status only there, and only if some account is not in EUR. For example, two EUR
			// accounts trigger no refresh.
			if ( m_vAccts.Count > 1 )
			{	// Determine whether we have to refresh the status area
				foreach ( Acct aAcct in m_vAccts )
				{
					if ( aAcct.Currency != "EUR" )
					{
						Refresh();
						break;
					}
				}
			}
		}

		private void Collection_Changed( object sender, EventArgs e )
		{
			Refresh();
		}


		// ModelObjectView overrides
		protected override void OnProvideObjects( List< TModelObject > vObjects )
		{
			foreach ( Acct aAcct in m_vAccts )
			{
				ModelCollection aCollection = OnGetCollection( aAcct );
				foreach ( TModelObject aObject in aCollection )
				{
					if ( OnFilterObject( aObject ) )
						vObjects.Add( aObject );
				}
			}
		}

		protected override void OnProvideStatus( ICollection< TModelObject > vObjects, out string sStatusLabel, out decimal nStatusValue, out string sStatusCurrency )
		{
			// One account reports in its own currency and is passed to OnGetStatus. Two or more
			// accounts report in EUR with a null account, so OnGetStatus must accept null.
			switch ( m_vAccts.Count )
			{
			case 0:
				sStatusLabel = null;
				nStatusValue = 0;
				sStatusCurrency = "EUR";
				break;
			case 1:
				{
					Acct aAcct = m_vAccts[ 0 ];
					sStatusCurrency = aAcct.Currency;
					OnGetStatus( aAcct, vObjects, sStatusCurrency, out sStatusLabel, out nStatusValue );
				}
				break;
			default:
				sStatusCurrency = "EUR";
				OnGetStatus( null, vObjects, sStatusCurrency, out sStatusLabel, out nStatusValue );
				break;
			}
		}

		protected override TableLayout OnLoadTableLayout( ViewID nViewID )
		{
			return TableLayout.Load( nViewID, AcctTypes );
		}

		protected override ModelDocument OnCreateReportDocument()
		{
			return Model.CreateReportDocument( ViewID, SelectedAcct );
		}

		
		// Protected methods: new public/protected overridables
		protected virtual bool OnFilterObject( TModelObject aObject )
		{
			return true;
		}


		// Private methods
		private void _SelectAccts( System.Collections.IEnumerable vAccts, bool fVisibleOnly )
		{
			// Releasing first removes the handlers from the old collections before the list is
			// rebuilt, so no old collection keeps refreshing this view.
			_ReleaseAccts();

			foreach ( Acct aAcct in vAccts )
			{
				if ( !fVisibleOnly || (aAcct.Flags & AcctFlags.Hide) == 0 )
				{
					ModelCollection aCollection = OnGetCollection( aAcct );
					// Accounts whose collection is null are left out, so every held account has a
					// collection to unsubscribe from later.
					if ( aCollection != null )
					{
						m_vAccts.Add( aAcct );
						aCollection.Changed += new EventHandler( Collection_Changed );
					}
				}
			}

			Refresh();
		}

		private void _ReleaseAccts()
		{
			foreach ( Acct aAcct in m_vAccts )
			{
				ModelCollection aCollection = OnGetCollection( aAcct );
				// Unsubscribing with a new delegate works because delegates with the same target
				// and method compare equal.
				aCollection.Changed -= new EventHandler( Collection_Changed );
			}

			m_vAccts.Clear();
		}

		// SendReceiveCommand
		private class SendReceiveCommand : ICommand, IDisposable
		{	// Instance variables
			/// <summary>
			/// Caches the enabled state and recomputes it on each view change, raising
			/// EnabledChanged only when the state flips. Dispose detaches it from the view.
			/// </summary>
			private AcctView< TModelObject >	m_aThis;
			private IOnlineBanking				m_aOnlineBanking;
			private bool						m_fEnabled;


			// Constructors
			public SendReceiveCommand( AcctView< TModelObject > aThis, IOnlineBanking aOnlineBanking )
			{
				m_aThis = aThis;
				m_aOnlineBanking = aOnlineBanking;

				// Computed before subscribing, so Enabled is valid at once.
				m_fEnabled = _DetermineEnabled();

				m_aThis.Changed += new EventHandler( This_Changed );
			}

			public void Dispose()
			{
				m_aThis.Changed -= new EventHandler( This_Changed );
			}


			// ICommand API
			public string	Name
			{
				get { return Txt.Get( "AcctView_SendReceiveName" ); }
			}

			public string	Description
			{ 
				get { return m_aThis.m_sSendRecvCaption; }
			}

			public string	IconName
			{
				get { return null; }
			}
	
			public bool		Enabled
			{ 
				get { return m_fEnabled; }
			}

			public event EventHandler	EnabledChanged;

			public bool Execute()
			{
				// Does nothing and returns false when no selected account supports send/receive.
				Acct[] vAccts = m_aThis.GetSendReceiveAccts();
				if ( vAccts != null && vAccts.Length > 0 )
				{
					m_aOnlineBanking.SendReceive( vAccts, m_aThis.m_nSendRecvFlags, m_aThis.m_sSendRecvCaption );
					return true;
				}
				return false;
			}


			// Private methods
			private void This_Changed( object sender, EventArgs e )
			{	// Our view has changed
				bool fEnabled = _DetermineEnabled();
				if ( fEnabled != m_fEnabled )
				{
					m_fEnabled = fEnabled;

					// Notify our subscribers of the change
					if ( EnabledChanged != null )
						EnabledChanged( this, EventArgs.Empty );
				}
			}

			private bool _DetermineEnabled()
			{
				return m_aThis.GetSendReceiveAccts().Length > 0;
			}
		}
	}
}
