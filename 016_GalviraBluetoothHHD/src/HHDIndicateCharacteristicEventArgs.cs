/*
 * Carries one indication's bytes from the host to IndicateCharacteristic handlers.
 */
using System;

using Android.Bluetooth;

namespace Galvira.BluetoothHHD {

public class HHDIndicateCharacteristicEventArgs : EventArgs
{
	private byte[] m_vbCharacteristicData;

	public HHDIndicateCharacteristicEventArgs( byte[] vbCharacteristicData )
	{
		// The array reference is kept, not copied.
		m_vbCharacteristicData = vbCharacteristicData;
	}

	public byte[] CharacteristicData
	{
		get { return m_vbCharacteristicData; }
	}
}

}
