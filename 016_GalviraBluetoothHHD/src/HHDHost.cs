using System;

using Android.App;
using Android.Bluetooth;
using Android.OS;
using Android.Content;
using Android.Content.PM;
using Android.Util;

using AndroidX.Core.Content;

namespace Galvira.BluetoothHHD
{
//##################################################################################################
// see: https://docs.microsoft.com/de-de/xamarin/android/platform/bluetooth/userpermissions?tabs=windows
// see: https://developer.android.com/reference/android/Manifest.permission#BLUETOOTH

public sealed class HHDHost : BluetoothGattCallback, IHHDHost, BluetoothAdapter.ILeScanCallback
{
	/// <summary>
	/// Request code handed to RequestPermissions; the hosting activity matches it in its
	/// permission-result callback to know the result belongs to this host.
	/// </summary>
	public const int REQUESTCODE_REQUESTPERMISSIONS = 7473;

	// generic GATT error, that is not covered by the GattStatus enumeration
	const GattStatus GATT_ERROR = (GattStatus)133;

	/// <summary>
	/// All four must be granted for HavePermissions to return true.
	/// </summary>
	static string[] g_vsPermissions = new string[]
	{
		Android.Manifest.Permission.Bluetooth,
		Android.Manifest.Permission.BluetoothAdmin,
		Android.Manifest.Permission.AccessFineLocation,
		Android.Manifest.Permission.AccessCoarseLocation,
	};

	/// <summary>
	/// Set to null by DisposeHost, so after that no method that touches the context may run.
	/// </summary>
	Context          m_aContext;
	Handler          m_aUIThreadHandler;

	BluetoothAdapter m_aBTAdapter;

	Java.Util.UUID   m_aChipTANUUID;
	Java.Util.UUID   m_aSecoderUUID;

	Java.Util.UUID   m_aWriteCharacteristicUUID;
	Java.Util.UUID   m_aIndicateCharacteristicUUID;

	/// <summary>
	/// Starts as NotPresent and stays there when there is no LE adapter, so ConnectService then
	/// always throws.
	/// </summary>
	HHDHostState     m_nState;
	/// <summary>
	/// Reset to Success on each ConnectService and when the adapter comes back on; set on every
	/// path through _Disconnect.
	/// </summary>
	HHDError         m_nDisconnectError;
	/// <summary>
	/// Set before StartLeScan and cleared before StopLeScan, so a late OnLeScan sees false and does
	/// nothing.
	/// </summary>
	bool             m_fScanning;

	BluetoothEnabledBroadcastReceiver    m_aBluetoothEnabledBroadcastReceiver;
	BluetoothBondStateBroadcastReceiver  m_aBluetoothBondStateBroadcastReceiver;

	/// <summary>
	/// Non-null only while this host waits for a bond it asked for; the bond receiver compares by
	/// device name, not by address.
	/// </summary>
	string m_sBondingDeviceName;

	/// <summary>
	/// Null until ConnectGatt runs and again after _CloseGatt; callbacks from any other
	/// BluetoothGatt are ignored.
	/// </summary>
	BluetoothGatt m_aGatt;
	BluetoothGattCharacteristic  m_aWriteCharacteristic;
	BluetoothGattCharacteristic  m_aIndicateCharacteristic;

	public event EventHandler                        StateChanged;
	public event EventHandler                        WroteCharacteristic;
	public event EventHandler<HHDIndicateCharacteristicEventArgs>  IndicateCharacteristic;

	//----------------------------------------------------------------------------------------------
	// Host:Supported
	// Tells if this device supports a Bluetooth LE host.

	public static bool Supported
	{
		get
		{
			// Null when there is no BluetoothManager or the LE system feature is missing.
			BluetoothAdapter aBTAdapter = _GetBluetoothAdapter();
			if ( aBTAdapter == null ) return false;

			return true;
		}
	}

	//----------------------------------------------------------------------------------------------
	// Host:constructor
	// Gets the Bluetooth adapter and registers the broadcast receivers for adapter and bond state
	// changes.

	public HHDHost()
	{
		m_aContext = Application.Context;
		m_aUIThreadHandler = new Handler( Looper.MainLooper );

		// Stays NotPresent when the adapter is null, because the early return below skips the
		// receivers and the final state.
		m_nState = HHDHostState.NotPresent;
		m_nDisconnectError = HHDError.Success;

		m_aBTAdapter = _GetBluetoothAdapter();
		// Without an adapter no receivers are registered, and DisposeHost then skips unregistering
		// them.
		if ( m_aBTAdapter == null ) return;

		// https://www.bluetooth.com/specifications/gatt/services/

		m_aChipTANUUID = Java.Util.UUID.FromString( "00006001-0000-0041-4C50-574953450000" );
		// Scan records carry these same two service UUIDs byte-reversed, as listed in
		// _FindServiceUUID.
		m_aSecoderUUID = Java.Util.UUID.FromString( "B3E57FB6-9231-4F18-AFC7-4B53F133953C" );

		// register a new BroadcastReceiver to change the state when the Bluetooth interface is
		// switched on or off
		m_aBluetoothEnabledBroadcastReceiver = new BluetoothEnabledBroadcastReceiver(this);

		IntentFilter aIntentFilter = new IntentFilter(BluetoothAdapter.ActionStateChanged);
		// Adapter on/off broadcasts arrive through OnReceiveEnabledChanged.
		m_aContext.RegisterReceiver(m_aBluetoothEnabledBroadcastReceiver, aIntentFilter);

		// register a new BroadcastReceiver to be informed abaout bond changes
		m_aBluetoothBondStateBroadcastReceiver = new BluetoothBondStateBroadcastReceiver(this);

		aIntentFilter = new IntentFilter(BluetoothDevice.ActionBondStateChanged);
		// Bond broadcasts arrive through OnReceiveBondStateChanged, which continues a connect that
		// was waiting on pairing.
		m_aContext.RegisterReceiver(m_aBluetoothBondStateBroadcastReceiver, aIntentFilter);

		// Set last, after the receivers are registered.
		m_nState = m_aBTAdapter.IsEnabled ? HHDHostState.Disconnected : HHDHostState.Off;
	}

	//----------------------------------------------------------------------------------------------
	// Host:Dispose
	// Called by the Dispose method and the Finalize method. Dispose invokes the protected Dispose(Boolean)
	// method with the disposing parameter set to true. Finalize invokes Dispose with disposing set to false.

	protected override void Dispose( bool fDisposing )
	{
		// Unregisters the receivers and closes the GATT before the Java peer is released, on both
		// the dispose and finalizer paths.
		DisposeHost();
		base.Dispose( fDisposing );
	}

	//----------------------------------------------------------------------------------------------
	// Host:EnsurePermissions
	// Ensures that the app has all the permissions it needs
	// Returns true if all required permissions are granted, otherwise false

	public bool EnsurePermissions( Activity aActivity )
	{
		// Runtime permissions exist only from API 23 (M); below that the install-time grant is
		// enough and this returns true.
		if ( (int)Android.OS.Build.VERSION.SdkInt >= (int)BuildVersionCodes.M && !HavePermissions() )
		{
			// Asynchronous: the result comes to the activity under REQUESTCODE_REQUESTPERMISSIONS,
			// so the caller retries after that.
			aActivity.RequestPermissions( g_vsPermissions, REQUESTCODE_REQUESTPERMISSIONS );
			return false;
		}
		else
		{
			return true;
		}
	}

	//----------------------------------------------------------------------------------------------
	// Host:HavePermissions
	// Returns true, if all required permissions are granted, otherwise false

	public bool HavePermissions()
	{
		for ( int i=0; i<g_vsPermissions.Length; i++ )
		{
			if ( ContextCompat.CheckSelfPermission( m_aContext, g_vsPermissions[i] ) != Permission.Granted ) return false;
		}
		return true;
	}

	//----------------------------------------------------------------------------------------------
	// Host:State
	// Provides the current host state.

	public HHDHostState State
	{
		get { return m_nState; }
	}

	//----------------------------------------------------------------------------------------------
	// Host:DeviceName
	// Provides the name of the connected device or null, if there is no connected device.

	public string DeviceName
	{
		get
		{
			if ( m_nState != HHDHostState.Connected ) return null;
			// Connected is only set once m_aGatt exists, so it is non-null here.
			return m_aGatt.Device.Name;
		}
	}

	//----------------------------------------------------------------------------------------------
	// Host:DisconnectError
	// Provides the last error that occurred in the state HHDHostState.Disconnected or
	// HHDError.Success, if there is no error to report.

	public HHDError DisconnectError
	{
		get { return m_nDisconnectError; }
	}

	//----------------------------------------------------------------------------------------------
	// Host:ConnectService
	// Looks for a ChipTAN reader in scan range and connects to it, when found.
	// When the connection changes, the StateChanged events are raised:
	// CONNECTING    when the connection is about to established
	// CONNECTED     after the connection is established

	public void ConnectService()
	{
		// Only valid from Disconnected; Off, NotPresent, Connecting, Connected and Disconnecting
		// all throw.
		if ( m_nState != HHDHostState.Disconnected ) throw new InvalidOperationException();

		m_sBondingDeviceName = null;
		m_nDisconnectError = HHDError.Success;
		// State changes to Connecting before the scan starts, because OnLeScan only acts while in
		// Connecting.
		_SetState( HHDHostState.Connecting );
		_StartScan();
	}

	//----------------------------------------------------------------------------------------------
	// Host:WriteCharacteristic
	// Instructs the ChipTAN terminal to write specific data to the ChipTAN reader.
	// The WroteCharacteristic event is raised when the write has completed.

	public void WriteCharacteristic( byte[] vbCharacteristicData )
	{
		// The characteristics are only resolved by the time Connected is set in OnDescriptorWrite.
		if ( m_nState != HHDHostState.Connected ) throw new InvalidOperationException();

		// A write with response, so OnCharacteristicWrite reports the outcome and raises
		// WroteCharacteristic.
		m_aWriteCharacteristic.WriteType = GattWriteType.Default;
		m_aWriteCharacteristic.SetValue( vbCharacteristicData );
		m_aGatt.WriteCharacteristic( m_aWriteCharacteristic );
	}

	//----------------------------------------------------------------------------------------------
	// Host:DisconnectService
	// Disconnects from the ChipTAN reader.
	// When the connection changes, the StateChanged events are raised:
	// DISCONNECTING  when the connection is about to get closed
	// DISCONNECTED   after the connection was closed

	public void DisconnectService()
	{
		// Cancelled is stored as DisconnectError; in Disconnected or Off this only records the
		// error.
		_Disconnect( HHDError.Cancelled );
	}

	//----------------------------------------------------------------------------------------------
	// Host:DisposeHost
	// Unregisters the broadcast receivers, stops scanning and closes the connection.

	public void DisposeHost()
	{
		if ( m_aBluetoothEnabledBroadcastReceiver != null )
		{
			m_aContext.UnregisterReceiver( m_aBluetoothEnabledBroadcastReceiver );
			m_aBluetoothEnabledBroadcastReceiver.Dispose();
			m_aBluetoothEnabledBroadcastReceiver = null;
		}
		if ( m_aBluetoothBondStateBroadcastReceiver != null )
		{
			m_aContext.UnregisterReceiver( m_aBluetoothBondStateBroadcastReceiver );
			m_aBluetoothBondStateBroadcastReceiver.Dispose();
			m_aBluetoothBondStateBroadcastReceiver = null;
		}

		// Stop a scan still running so the adapter does not call back into a disposed host.
		if ( m_fScanning )
		{
			m_fScanning = false;
			m_aBTAdapter.StopLeScan( this );
		}

		_CloseGatt();

		// After this the host is NotPresent and every public operation throws or does nothing, so
		// it cannot be reused.
		m_aContext                           = null;
		m_nState                             = HHDHostState.NotPresent;
		m_nDisconnectError                   = HHDError.Success;
		m_aBTAdapter                         = null;
		m_sBondingDeviceName                 = null;
	}

	//----------------------------------------------------------------------------------------------
	// Host:OnReceiveEnabledChanged
	// This BroadcastReceiver is installed, when the BluetoothAdapter is created and gets activated
	// when the Bluetooth interface is switched on or off.

	void OnReceiveEnabledChanged( Context aContext, Intent aIntent )
	{
		// A missing extra gives 0, which matches no case below and is ignored.
		var nState = (Android.Bluetooth.State)aIntent.GetIntExtra( BluetoothAdapter.ExtraState, 0 );
		switch ( nState )
		{
			case Android.Bluetooth.State.On:
			{
				// Only leave Off; a switch-on seen in any other state changes nothing.
				if ( m_nState == HHDHostState.Off )
				{
					m_nDisconnectError = HHDError.Success;
					_SetState( HHDHostState.Disconnected );
				}
				break;
			}

			case Android.Bluetooth.State.Off:
			// TurningOff is handled too, so the link is torn down before the adapter is fully off.
			case Android.Bluetooth.State.TurningOff:
			{
				if ( m_nState != HHDHostState.Off )
				{
					// Runs first so SwitchedOff is recorded; from Connected this briefly sets
					// Disconnecting, then Off replaces it.
					_Disconnect( HHDError.SwitchedOff );
					_SetState( HHDHostState.Off );
				}
				break;
			}
		}
	}

	//----------------------------------------------------------------------------------------------
	// Host:OnReceiveBondStateChanged
	// This BroadcastReceiver is installed, when the BluetoothAdapter is created and gets activated
	// when the bond state of a device changes.

	void OnReceiveBondStateChanged( Context aContext, Intent aIntent )
	{
		var aDevice = (BluetoothDevice)aIntent.GetParcelableExtra( BluetoothDevice.ExtraDevice );
		if ( aDevice == null ) return;

		string sName = aDevice.Name;
		var nBondState = (Bond)aIntent.GetIntExtra( BluetoothDevice.ExtraBondState, 0 );

		// Only reacts to a bond this host started, during Connecting with no GATT yet, for the
		// device of that name.
		if ( m_nState == HHDHostState.Connecting && m_aGatt == null && m_sBondingDeviceName != null && sName == m_sBondingDeviceName )
		{
			switch ( nBondState )
			{
				// The name is cleared before connecting so a repeated Bonded broadcast cannot open
				// a second GATT.
				case Bond.Bonded:   m_sBondingDeviceName = null; m_aGatt = aDevice.ConnectGatt( m_aContext, false, this ); break;
				case Bond.Bonding:  break;
				// Bond.None here means pairing failed or was refused; the connect ends with
				// BondingNeeded.
				case Bond.None:     _Disconnect( HHDError.BondingNeeded ); break;
			}
		}
	}

	//----------------------------------------------------------------------------------------------
	// Host:OnLeScan
	// Called when a device has been found while scanning

	void BluetoothAdapter.ILeScanCallback.OnLeScan( BluetoothDevice aDevice, int nRSSI, byte[] vbScanRecord )
	{
		// The name is read on the scan callback thread and captured for the posted delegate.
		string sName = aDevice.Name;

		if ( m_fScanning && m_nState == HHDHostState.Connecting )
		{
			if ( _FindServiceUUID( vbScanRecord ) )
			{
				// Cleared at once on this thread so later scan results are dropped before the
				// posted stop runs.
				m_fScanning = false;

				// Run the rest of this code on the UI Thread
				m_aUIThreadHandler.Post( delegate
				{
					// The stop and connect run on the UI thread.
					m_aBTAdapter.StopLeScan( this );

					switch ( aDevice.BondState )
					{
						// Not yet paired: start pairing; OnReceiveBondStateChanged connects once
						// Bonded arrives.
						case Bond.None:   m_sBondingDeviceName = sName; aDevice.CreateBond(); break;
						case Bond.Bonded: m_aGatt = aDevice.ConnectGatt( m_aContext, false, this ); break;
						// Already pairing: record the name so OnReceiveBondStateChanged connects
						// once Bonded arrives.
						case Bond.Bonding: m_sBondingDeviceName = sName; break;
					}
				} );
			}
		}
	}

	//----------------------------------------------------------------------------------------------
	// Host:OnConnectionStateChange
	// Callback indicating when GATT client has connected/disconnected to/from a remote GATT server.

	public override void OnConnectionStateChange( BluetoothGatt aGatt, GattStatus nGattStatus, Android.Bluetooth.ProfileState nProfileState )
	{
		// A callback from another GATT is ignored; when m_aGatt is still null the first connected
		// callback adopts aGatt below.
		if ( m_aGatt != null && aGatt != m_aGatt ) return;

		if ( nProfileState == Android.Bluetooth.ProfileState.Disconnected )
		{
			// A disconnect with no open GATT, after _Disconnect has already closed it, causes no
			// second state change.
			if ( m_aGatt != null )
			{
				_CloseGatt();
				_SetState( HHDHostState.Disconnected );
			}
		}
		else if ( nProfileState == Android.Bluetooth.ProfileState.Connected )
		{
			// Connected callbacks outside Connecting are ignored.
			if ( m_nState == HHDHostState.Connecting )
			{
				if ( m_aGatt == null ) m_aGatt = aGatt;

				if ( nGattStatus == GattStatus.Success )
				{
					bool fResult = aGatt.DiscoverServices();
					if ( !fResult )
					{
						_Disconnect( HHDError.Failure );
					}
				}
				else
				{
					// Status 133 and the authentication or encryption statuses trigger bonding
					// inside _Disconnect.
					_Disconnect( nGattStatus );
				}
			}
		}
	}

	//----------------------------------------------------------------------------------------------
	// Host:OnServicesDiscovered
	// Callback invoked when the remote device has been explored for services.

	public override void OnServicesDiscovered( BluetoothGatt aGatt, GattStatus nGattStatus )
	{
		if ( aGatt != m_aGatt ) return;

		if ( nGattStatus != GattStatus.Success )
		{
			_Disconnect( nGattStatus );
			return;
		}

		// The Secoder service is looked up first; the ChipTAN service only when Secoder is absent.
		var aService = aGatt.GetService( m_aSecoderUUID );
		if ( aService != null )
		{
			m_aWriteCharacteristicUUID = Java.Util.UUID.FromString( "2B7ABDF4-F711-40B2-8B91-9382DCC09824" );
			m_aIndicateCharacteristicUUID = Java.Util.UUID.FromString( "9843BDF8-2D5C-4D2F-816B-47041AC4AB85" );
		}
		else
		{
			aService = aGatt.GetService( m_aChipTANUUID );
			if ( aService != null )
			{
				// 00006002-0000-0041-4c50-574953450000   write: writeToChip
				m_aWriteCharacteristicUUID = Java.Util.UUID.FromString( "00006002-0000-0041-4C50-574953450000" );
				// 00006003-0000-0041-4c50-574953450000   notify: readFromChip [write] writeConfig
				m_aIndicateCharacteristicUUID = Java.Util.UUID.FromString( "00006003-0000-0041-4C50-574953450000" );
			}
			else
			{
				_Disconnect( HHDError.IncompatibleHHD );
				return;
			}
		}

		// Gets the write characteristic from our service
		m_aWriteCharacteristic = aService.GetCharacteristic( m_aWriteCharacteristicUUID );
		if ( m_aWriteCharacteristic == null )
		{
			_Disconnect( HHDError.IncompatibleHHD );
			return;
		}

		// Gets the indicate characteristic from our service
		m_aIndicateCharacteristic = aService.GetCharacteristic( m_aIndicateCharacteristicUUID );
		if ( m_aIndicateCharacteristic == null )
		{
			_Disconnect( HHDError.IncompatibleHHD );
			return;
		}

		// Enables local delivery of the callbacks; the device side is turned on by the descriptor
		// write below.
		aGatt.SetCharacteristicNotification( m_aIndicateCharacteristic, true );

		// Gets the notified value BluetoothGattDescriptor from our service, so we can enable notifications
		Java.Util.UUID aDescriptorUUID = Java.Util.UUID.FromString( "00002902-0000-1000-8000-00805F9B34FB" );
		BluetoothGattDescriptor aDescriptor = m_aIndicateCharacteristic.GetDescriptor( aDescriptorUUID );
		if ( aDescriptor == null )
		{
			_Disconnect( HHDError.IncompatibleHHD );
			return;
		}

		// Write the value to enable notifications
		const int INDICATION_ENABLE = 0x0002;
		// Little-endian 16-bit value: 0x0002 gives bytes { 0x02, 0x00 }, which turns on
		// indications rather than notifications.
		aDescriptor.SetValue( new byte[] { (byte)( INDICATION_ENABLE & 0xff ), (byte)( INDICATION_ENABLE >> 8 ) } );
		aGatt.WriteDescriptor( aDescriptor );

		// now wait for OnDescriptorWrite to be called
	}

	//----------------------------------------------------------------------------------------------
	// Host:OnDescriptorWrite
	// Callback triggered as a result of invoking writeDescriptor

	public override void OnDescriptorWrite( BluetoothGatt aGatt, BluetoothGattDescriptor aDescriptor, GattStatus nGattStatus )
	{
		if ( aGatt != m_aGatt ) return;

		if ( nGattStatus != GattStatus.Success )
		{
			_Disconnect( nGattStatus );
			return;
		}

		// Connected is set only here, after indications are confirmed, so WriteCharacteristic and
		// DeviceName need it.
		_SetState( HHDHostState.Connected );
	}

	//----------------------------------------------------------------------------------------------
	// Host:OnCharacteristicWrite
	// Callback triggered as a result of invoking writeCharacteristic.

	public override void OnCharacteristicWrite( BluetoothGatt aGatt, BluetoothGattCharacteristic aCharacteristic, GattStatus nGattStatus )
	{
		if ( aGatt != m_aGatt ) return;

		if ( nGattStatus != GattStatus.Success )
		{
			_Disconnect( nGattStatus );
			return;
		}

		OnWroteCharacteristic( EventArgs.Empty );
	}

	//----------------------------------------------------------------------------------------------
	// Host:OnCharacteristicChanged
	// Callback triggered as a result of a remote characteristic notification.

	public override void OnCharacteristicChanged( BluetoothGatt aGatt, BluetoothGattCharacteristic aCharacteristic )
	{
		// Data that arrives before the descriptor write completes is dropped.
		if ( m_nState != HHDHostState.Connected ) return;
		if ( m_aGatt != aGatt ) return;
		if ( m_aIndicateCharacteristic != aCharacteristic ) return;

		// The byte array is passed to the handler as it is.
		OnIndicateCharacteristic( new HHDIndicateCharacteristicEventArgs( aCharacteristic.GetValue() ) );
	}

	//----------------------------------------------------------------------------------------------
	// Host:Event_*
	// This function raises the specified events and causes all attached event handlers to run.

	internal void OnStateChanged( EventArgs aEventArgs )
	{
		// Always raise events on the UI Thread
		if ( StateChanged != null ) m_aUIThreadHandler.Post( delegate { StateChanged( this, aEventArgs ); } );
	}

	/// <summary>
	/// Posted to the main looper, so handlers run later on the UI thread, never on the Bluetooth
	/// binder thread.
	/// </summary>
	internal void OnWroteCharacteristic( EventArgs aEventArgs )
	{
		// Always raise events on the UI Thread
		if ( WroteCharacteristic != null ) m_aUIThreadHandler.Post( delegate { WroteCharacteristic( this, aEventArgs ); } );
	}

	/// <summary>
	/// The null check is made when posting, so a handler removed in between still runs for this
	/// post.
	/// </summary>
	internal void OnIndicateCharacteristic( HHDIndicateCharacteristicEventArgs aEventArgs )
	{
		// Always raise events on the UI Thread
		if ( IndicateCharacteristic != null ) m_aUIThreadHandler.Post( delegate { IndicateCharacteristic( this, aEventArgs ); } );
	}

	//================================================================================================
	// Host:private
	//================================================================================================

	//----------------------------------------------------------------------------------------------
	// Host:_StartScan
	// Starts looking for a ChipTAN reader.

	void _StartScan()
	{
		m_fScanning = true;
		m_aBTAdapter.StartLeScan( this );
	}

	//----------------------------------------------------------------------------------------------
	// Host:_SetState
	// Sets the current state.

	void _SetState( HHDHostState nNewState )
	{
		// Setting the same state again raises no StateChanged event.
		if ( nNewState != m_nState )
		{
			m_nState = nNewState;
			OnStateChanged( EventArgs.Empty );
		}
	}

	//----------------------------------------------------------------------------------------------
	// Host:_Disconnect
	// Maps the GATT status to an HHDError and calls _Disconnect( HHDError ). If the device requires
	// authentication or encryption, bonding is started.

	void _Disconnect( GattStatus nStatus )
	{
		// Any status not matched below gives GattError.
		HHDError nError = HHDError.Failure;

		switch ( nStatus )
		{
			case GattStatus.Success:
			{
				nError = HHDError.Success;
				break;
			}

			case GattStatus.InsufficientAuthentication:
			case GattStatus.InsufficientEncryption:
			// Status 133 is treated as needing a bond, like the authentication and encryption
			// statuses.
			case GATT_ERROR:
			{
				nError = HHDError.BondingNeeded;
				// Needs m_aGatt to be open; the name lets the bond receiver follow the pairing.
				m_sBondingDeviceName = m_aGatt.Device.Name;
				m_aGatt.Device.CreateBond();
				break;
			}

			default:
			{
				nError = HHDError.GattError;
				break;
			}
		}

		// That overload sets m_sBondingDeviceName to null, so the bond receiver ignores this
		// pairing's later outcome.
		_Disconnect( nError );
	}

	//----------------------------------------------------------------------------------------------
	// Host:_Disconnect
	// Stops the scan and aborts the current connection in state HHDHostState.Connecting and closes
	// the connection in state HHDHostState.Connected.

	void _Disconnect( HHDError nError )
	{
		// The error is stored before any state change so StateChanged handlers can read
		// DisconnectError.
		m_nDisconnectError = nError;
		m_sBondingDeviceName = null;

		if ( m_fScanning )
		{
			m_fScanning = false;
			m_aBTAdapter.StopLeScan( this );
		}

		switch ( m_nState )
		{
			// If we're connering, just abort and go to disconnected
			case HHDHostState.Connecting:
			{
				// During Connecting the GATT may be null or half set up; closing ends it without
				// waiting for a callback.
				_CloseGatt();
				_SetState( HHDHostState.Disconnected );
				break;
			}

			// If we're connected, disconnect and wait for the Disconnected callback to go to disconnected state
			case HHDHostState.Connected:
			{
				// Disconnecting stays until OnConnectionStateChange reports Disconnected and
				// closes the GATT.
				_SetState( HHDHostState.Disconnecting );
				m_aGatt.Disconnect();
				break;
			}

			// In every other state, we're done
			default:
			{
				break;
			}
		}
	}

	//----------------------------------------------------------------------------------------------
	// Host:_CloseGatt
	// Closes the GATT

	void _CloseGatt()
	{
		if ( m_aGatt != null )
		{
			var aGatt = m_aGatt;
			// Cleared before Close so a callback raised while closing fails the aGatt == m_aGatt
			// check.
			m_aGatt = null;

			aGatt.Close();
			aGatt.Dispose();
		}

		m_aWriteCharacteristic    = null;
		m_aIndicateCharacteristic = null;
	}

	//----------------------------------------------------------------------------------------------
	// Host:_GetBluetoothAdapter
	// Gets the Bluetooth subsystem (Bluetooth driver).

	static BluetoothAdapter _GetBluetoothAdapter()
	{
		// see: https://developer.android.com/reference/android/bluetooth/le

		// get BluetoothAdapter
		BluetoothManager aBTManager = (BluetoothManager)Application.Context.GetSystemService( "bluetooth" );
		// Both checks must pass; a manager without the LE feature counts as unsupported.
		if ( aBTManager != null && Application.Context.PackageManager.HasSystemFeature( PackageManager.FeatureBluetoothLe ) )
		{
			return aBTManager.Adapter;
		}
		else
		{
			return null;   // not supported by HW
		}
	}

	//----------------------------------------------------------------------------------------------
	// Host:_FindServiceUUID
	// Extracts the length bytes of the advertisement record to see if the service UUID is included

	static bool _FindServiceUUID( byte[] vbScanRecord )
	{
		if ( vbScanRecord == null ) return false;

		// The same service UUIDs as the fields, in the little-endian byte order used inside
		// advertising records.
		byte[] vbChipTANUUID = new byte[] { 0x00, 0x00, 0x45, 0x53, 0x49, 0x57, 0x50, 0x4C, 0x41, 0x00, 0x00, 0x00, 0x01, 0x60, 0x00, 0x00 };
		byte[] vbSecoderUUID = new byte[] { 0x3C, 0x95, 0x33, 0xF1, 0x53, 0x4B, 0xC7, 0xAF, 0x18, 0x4F, 0x31, 0x92, 0xB6, 0x7F, 0xE5, 0xB3 };

		int i = 0;
		while ( i < vbScanRecord.Length )
		{
			// Each AD structure is length, type, then length - 1 data bytes; a zero length ends
			// the significant part.
			var nLength = vbScanRecord[i++];

			// A length under 2 or one that runs past the end ends the parse with false, including
			// the zero-padding tail.
			if ( nLength < 2 || i + nLength > vbScanRecord.Length ) return false;

			// nLength includes the type byte, so compensate for this
			nLength--;

			// get the type.
			var nType = vbScanRecord[i++];

			if ( nType == 0x06 || nType == 0x07 )
			{
				// incomplete or complete list of 128-bit service UUIDs (16 bytes each)
				for ( int j=0; j+16 <= nLength; j +=16 )
				{
					if ( _SameBytes( vbChipTANUUID, 0, vbScanRecord, i+j, 16 ) ) return true;
					if ( _SameBytes( vbSecoderUUID, 0, vbScanRecord, i+j, 16 ) ) return true;
				}
			}

			// i already points past the type byte, so this jumps to the next structure.
			i += nLength;
		}

		return false;
	}

	//----------------------------------------------------------------------------------------------
	// Host:_SameBytes
	// Decides if the each of the n bytes starting at index i1 in vb1 is identical to the compared
	// byte in vb2.

	static bool _SameBytes( byte[] vb1, int i1, byte[] vb2, int i2, int n )
	{
		// The caller keeps both ranges inside their arrays.
		for ( int i=0; i<n; i++ )
		{
			if ( vb1[i1+i] != vb2[i2+i] ) return false;
		}

		return true;
	}

	//==============================================================================================
	// Host.BluetoothEnabledBroadcastReceiver

	class BluetoothEnabledBroadcastReceiver : BroadcastReceiver
	{
		HHDHost m_aHHDHost;

		public BluetoothEnabledBroadcastReceiver( HHDHost aHHDHost )
		{
			m_aHHDHost = aHHDHost;
		}

		public override void OnReceive( Context aContext, Intent aIntent )
		{
			m_aHHDHost.OnReceiveEnabledChanged( aContext, aIntent );
		}
	}

	//==============================================================================================
	// Host.BluetoothBondStateBroadcastReceiver

	class BluetoothBondStateBroadcastReceiver : BroadcastReceiver
	{
		HHDHost m_aHHDHost;

		public BluetoothBondStateBroadcastReceiver( HHDHost aHHDHost )
		{
			m_aHHDHost = aHHDHost;
		}

		public override void OnReceive( Context aContext, Intent aIntent )
		{
			m_aHHDHost.OnReceiveBondStateChanged( aContext, aIntent );
		}
	}
}

}
