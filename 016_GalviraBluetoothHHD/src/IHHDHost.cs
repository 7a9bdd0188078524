/*
 * Declares what an HHD host offers callers: connect, write and disconnect calls, state and error
 * queries, and events for state changes, finished writes and indications.
 */
using System;

namespace Galvira.BluetoothHHD
{

//##################################################################################################

public interface IHHDHost
{
	event EventHandler StateChanged;
	event EventHandler WroteCharacteristic;
	event EventHandler<HHDIndicateCharacteristicEventArgs> IndicateCharacteristic;

	HHDHostState State { get; }
	string DeviceName { get; }
	HHDError DisconnectError { get; }

	void ConnectService();
	void WriteCharacteristic( byte[] vbCharacteristicData );
	void DisconnectService();
	void DisposeHost();
}

}
