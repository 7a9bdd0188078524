using System;
using System.Text;

namespace Galvira.BluetoothHHD
{
//##################################################################################################
// The chipTAN exchange with a TAN generator over an HHD host: the transmission block of an HHD UC
// challenge is written to the generator, which shows the order, lets the user confirm it and
// indicates the TAN back (its digits as ASCII text). Finalizing ends the connection.

public sealed class HHD : IDisposable
{
	IHHDHost  m_aHost;

	/// <summary>
	/// The transmission block still to be written; it is written once the host is connected.
	/// </summary>
	byte[]    m_vbHHDUC;
	/// <summary>
	/// Set by FinalizeHHDUC( true ): ReceiveFinalize follows once the connection is closed.
	/// </summary>
	bool      m_fFinalize;

	public event EventHandler                     BluetoothStateChanged;
	public event EventHandler<HHDTanEventArgs>    ReceiveTAN;
	public event EventHandler                     ReceiveFinalize;
	public event EventHandler<HHDErrorEventArgs>  ReceiveError;

	//----------------------------------------------------------------------------------------------
	// HHD:constructor
	// Takes over the host: its events drive the exchange and Dispose disposes it.

	public HHD( IHHDHost aHost )
	{
		m_aHost = aHost;
		m_aHost.StateChanged           += Host_StateChanged;
		m_aHost.IndicateCharacteristic += Host_IndicateCharacteristic;
	}

	//----------------------------------------------------------------------------------------------
	// HHD:BluetoothState
	// The state of the exchange is the host's state (see HHDHostState for the names callers use).

	public HHDHostState BluetoothState
	{
		get { return m_aHost.State; }
	}

	//----------------------------------------------------------------------------------------------
	// HHD:BluetoothPresent
	// Whether the terminal has Bluetooth LE at all.

	public bool BluetoothPresent
	{
		get { return m_aHost.State != HHDHostState.NotPresent; }
	}

	//----------------------------------------------------------------------------------------------
	// HHD:BluetoothStateText
	// Tells the user what the exchange is doing.

	public string BluetoothStateText
	{
		get
		{
			switch ( m_aHost.State )
			{
				case HHDHostState.NotPresent:     return Txt.Get( "HHD_NotPresent" );
				case HHDHostState.Off:            return Txt.Get( "HHD_Off" );
				case HHDHostState.Connecting:     return Txt.Get( "HHD_Connecting" );
				case HHDHostState.Connected:      return Txt.Format( "HHD_Connected", m_aHost.DeviceName );
				case HHDHostState.Disconnecting:  return Txt.Get( "HHD_Disconnecting" );
				default:                          return Txt.Get( "HHD_Disconnected" );
			}
		}
	}

	//----------------------------------------------------------------------------------------------
	// HHD:TransmitHHDUC
	// Sends a transmission block to the generator, connecting to it first if need be.

	public void TransmitHHDUC( byte[] vbHHDUC )
	{
		m_vbHHDUC = vbHHDUC;
		m_fFinalize = false;
		if ( m_aHost.State == HHDHostState.Disconnected ) m_aHost.ConnectService();
		else if ( m_aHost.State == HHDHostState.Connected ) _WriteHHDUC();
	}

	//----------------------------------------------------------------------------------------------
	// HHD:FinalizeHHDUC
	// Ends the exchange once the TAN has arrived; with fSuccess, ReceiveFinalize follows.

	public void FinalizeHHDUC( bool fSuccess )
	{
		m_vbHHDUC = null;
		m_fFinalize = fSuccess;
		if ( m_aHost.State == HHDHostState.Connected || m_aHost.State == HHDHostState.Connecting ) m_aHost.DisconnectService();
		else if ( m_aHost.State != HHDHostState.Disconnecting ) _Finalize();
	}

	//----------------------------------------------------------------------------------------------
	// HHD:AbortHHDUC
	// Drops the exchange: nothing more is written and the connection is closed.

	public void AbortHHDUC()
	{
		m_vbHHDUC = null;
		m_fFinalize = false;
		m_aHost.DisconnectService();
	}

	//----------------------------------------------------------------------------------------------
	// HHD:Dispose

	public void Dispose()
	{
		if ( m_aHost == null ) return;

		m_aHost.StateChanged           -= Host_StateChanged;
		m_aHost.IndicateCharacteristic -= Host_IndicateCharacteristic;
		m_aHost.DisposeHost();
		m_aHost = null;
	}

	//----------------------------------------------------------------------------------------------
	// HHD:Host_StateChanged
	// Writes the waiting block once connected; a closed connection finalizes the exchange or
	// reports why it was lost.

	void Host_StateChanged( object sender, EventArgs e )
	{
		if ( m_aHost == null ) return;

		if ( m_aHost.State == HHDHostState.Connected && m_vbHHDUC != null )
		{
			_WriteHHDUC();
		}
		else if ( m_aHost.State == HHDHostState.Disconnected )
		{
			if ( m_fFinalize ) _Finalize();
			else if ( m_aHost.DisconnectError != HHDError.Success && m_aHost.DisconnectError != HHDError.Cancelled ) _ReceiveError( m_aHost.DisconnectError );
		}

		BluetoothStateChanged?.Invoke( this, EventArgs.Empty );
	}

	//----------------------------------------------------------------------------------------------
	// HHD:Host_IndicateCharacteristic
	// The generator's answer: the TAN, or nothing when the user declined the order on it.

	void Host_IndicateCharacteristic( object sender, HHDIndicateCharacteristicEventArgs e )
	{
		string sTan = Encoding.ASCII.GetString( e.CharacteristicData ).Trim( '\0', ' ' );
		if ( sTan.Length > 0 ) ReceiveTAN?.Invoke( this, new HHDTanEventArgs( sTan ) );
		else _ReceiveError( HHDError.Cancelled );
	}

	void _WriteHHDUC()
	{
		byte[] vbHHDUC = m_vbHHDUC;
		m_vbHHDUC = null;
		m_aHost.WriteCharacteristic( vbHHDUC );
	}

	void _Finalize()
	{
		m_fFinalize = false;
		ReceiveFinalize?.Invoke( this, EventArgs.Empty );
	}

	void _ReceiveError( HHDError nError )
	{
		ReceiveError?.Invoke( this, new HHDErrorEventArgs( nError, Txt.Get( "HHDError_" + nError ) ) );
	}
}

//##################################################################################################

public class HHDTanEventArgs : EventArgs
{
	public HHDTanEventArgs( string sTan )
	{
		Tan = sTan;
	}

	public string Tan { get; }
}

//##################################################################################################

public class HHDErrorEventArgs : EventArgs
{
	public HHDErrorEventArgs( HHDError nError, string sErrorText )
	{
		Error = nError;
		ErrorText = sErrorText;
	}

	public HHDError Error { get; }
	public string ErrorText { get; }
}

}
