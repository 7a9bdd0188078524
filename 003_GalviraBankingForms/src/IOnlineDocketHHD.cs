/*
 * Callbacks receiving Bluetooth HHD state changes with text, a TAN, an error text or finalization.
 */
using System;
using Galvira.BluetoothHHD; 

namespace Galvira.BankingForms
{
	public interface IOnlineDocketHHD
	{
		void BluetoothStateChanged( HHDHostState nState, string sStateText );
		void ReceiveFinalize();
		void ReceiveTAN( String sTan );
		void ReceiveError( String sErrorText );
	}
}
