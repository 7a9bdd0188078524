namespace Galvira.BluetoothHHD {
//##################################################################################################

public enum HHDError
{
	/// <summary>
	/// Only Success, Cancelled, SwitchedOff, Failure, BondingNeeded, IncompatibleHHD and GattError
	/// are set by HHDHost.
	/// </summary>
	Success = 0,       // No error occurred
	Cancelled,         // The user cancelled the operation
	Canceled = Cancelled,
	SwitchedOff,       // The Adapter has been switched off
	Failure,           // The HHD reported a failure
	BondingNeeded,     // The device requires bonding with the terminal
	IncompatibleHHD,   // Incompatible HHD device found
	GattError,         // The HHD reported an unknown GATT error
	SecoderProtocolError,  // The secoder reported an error
	CardError,         // The secoder reported an error that indicates a card issue
}

//##################################################################################################

public enum HHDHostState
{
	/// <summary>
	/// The host starts here and returns here on DisposeHost.
	/// </summary>
	NotPresent = 0,    // Bluetooth is not supported on this device
	Off,               // The Bluetooth interface has been switched off on the terminal
	Connecting,        // Looking for the HHD device
	Connected,         // Connected to HHD device
	/// <summary>
	/// Set only when leaving Connected; OnConnectionStateChange then moves on to Disconnected.
	/// </summary>
	Disconnecting,     // Waiting for disconnection to complete
	Disconnected,      // Not connected to HHD device

	/// <summary>
	/// An HHD's state is its host's (HHD.BluetoothState); the objects that run an HHD and their
	/// callers name these states so, and add the two states before an HHD exists.
	/// </summary>
	BluetoothAbsent  = NotPresent,
	BluetoothOff     = Off,
	Scanning         = Connecting,
	IsTransmitting   = Connected,     // The HHD device has the challenge; its TAN is awaited
	Idle             = Disconnected,
	HHD_Disabled     = Off,
	Disabled         = Off,
	HHD_Scanning     = Connecting,
	HHD_Transmitting = Connected,
	HHD_Done         = Disconnected,
	Unattached,        // No HHD has been created yet
	Unattachable,      // No HHD can be used: the app may not use Bluetooth
	None             = Unattached,
	HHD_Failed       = Unattachable,
	Error            = Unattachable,
}

}
