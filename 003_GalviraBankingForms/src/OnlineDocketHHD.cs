/*
 * Sends a caller-supplied byte payload to a Bluetooth HHD device and reports progress back through
 * an IOnlineDocketHHD callback. TransmitHHDUC stores the payload and creates the host lazily. If
 * permissions are still missing, the send waits until OnRequestPermissionsResult finds them
 * granted. The HHD object is created on the first send, and its four events are wired to private
 * handlers that forward state, TAN, finalize and error notifications to the callback. Dispose
 * releases the device and clears the callback, payload and host, so a later TransmitHHDUC starts
 * over.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Galvira.BluetoothHHD;

namespace Galvira.BankingForms
{
	public class OnlineDocketHHD
	{
		public bool Supported
		{
			get { return HHDHost.Supported; }
		}

		public IOnlineDocketHHD Callback
		{
			get { return m_aCallback; }
			set { m_aCallback = value; }
		}

		public HHDHostState State
		{
			// Reports None until the first transmission creates the device, even if the host
			// already exists.
			get { return m_aHHD == null ? HHDHostState.None : m_aHHD.BluetoothState; }
		}

		public String StateText
		{
			get { return m_aHHD != null ? m_aHHD.BluetoothStateText : null; }
		}

		public void TransmitHHDUC(Activity aActivity, byte[] vbBluetoothHHDUC)
		{
			m_vbBluetoothHHDUC = vbBluetoothHHDUC;

			if (m_aHHDHost == null)
				m_aHHDHost = new HHDHost();

			// When EnsurePermissions returns false, nothing is sent here;
			// OnRequestPermissionsResult later sends the stored payload.
			if (m_aHHDHost.EnsurePermissions(aActivity))
				_TransmitHHDUC();
		}

		public void AbortHHDUC()
		{
			if (m_aHHD != null)
			{
				m_aHHD.AbortHHDUC();
				m_vbBluetoothHHDUC = null;
			}
		}

		public void Dispose()
		{
			if (m_aHHD != null)
			{
				m_aHHD.Dispose();
				m_aHHD = null;
			}

			m_aCallback = null;
			m_vbBluetoothHHDUC = null;
			m_aHHDHost = null;
		}

		public void OnRequestPermissionsResult(int nRequestCode, String[] vsPermissions, Permission[] vnGrantResults)
		{
			// Does nothing if TransmitHHDUC was never called, because only that method creates the
			// host.
			if (m_aHHDHost != null)
			{
				if (m_aHHDHost.HavePermissions())
				{
					_TransmitHHDUC();
				}
				else if (m_aCallback != null)
				{
					Context aContext = Application.Context;
					m_aCallback.BluetoothStateChanged(HHDHostState.Error, aContext.GetString(Resource.String.onlinedocket_nobluetoothpermission));
				}
			}
		}

		private void HHD_BluetoothStateChanged(Object sender, EventArgs e)
		{
			_BluetoothStateChanged();
		}

		private void HHD_ReceiveTAN(Object sender, HHDTanEventArgs e)
		{
			if (m_aCallback != null)
			{
				m_aCallback.ReceiveTAN(e.Tan);
				// FinalizeHHDUC is called only when a callback has taken the TAN.
				m_aHHD.FinalizeHHDUC(true);
			}
		}

		private void HHD_ReceiveFinalize(Object sender, EventArgs e)
		{
			if (m_aCallback != null)
				m_aCallback.ReceiveFinalize();
		}

		private void HHD_ReceiveError(Object sender, HHDErrorEventArgs e)
		{
			if (m_aCallback != null)
				m_aCallback.ReceiveError(e.ErrorText);
		}

		private void _TransmitHHDUC()
		{
			if (m_aHHD == null)
			{
				m_aHHD = new HHD(m_aHHDHost);
				m_aHHD.BluetoothStateChanged += HHD_BluetoothStateChanged;
				m_aHHD.ReceiveTAN += HHD_ReceiveTAN;
				m_aHHD.ReceiveFinalize += HHD_ReceiveFinalize;
				m_aHHD.ReceiveError += HHD_ReceiveError;
				// Reports the initial state right after wiring, before the first payload is sent.
				_BluetoothStateChanged();
			}

			m_aHHD.TransmitHHDUC(m_vbBluetoothHHDUC);
		}

		private void _BluetoothStateChanged()
		{
			if (m_aCallback != null)
				m_aCallback.BluetoothStateChanged(State, StateText);
		}

		private IOnlineDocketHHD m_aCallback;
		private byte[] m_vbBluetoothHHDUC;
		private HHDHost m_aHHDHost;
		private HHD m_aHHD;
	}
}
