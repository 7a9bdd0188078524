/*
 * Wraps a Bluetooth handheld device in one shared instance and forwards its events to a single
 * callback. A caller sets Callback, then calls TransmitHHDUC with an activity and a payload. The
 * host is created lazily, and once permissions are granted _TransmitHHDUC creates the device,
 * subscribes its four events and sends the stored bytes. If permissions must first be requested,
 * the activity has to pass OnRequestPermissionsResult on to this class, which then retries the
 * send or reports Unattachable.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Galvira.BluetoothHHD;
using IAuthHHD = Galvira.BankingForms.IOnlineDocketHHD;

#pragma warning disable 0168    // unused variable

namespace Galvira.AuthUI {

public class AuthHHD : IDisposable {

	/// <summary>
	/// Creates the shared instance on the first call only; TheHHD just reads it, so it is null
	/// before this call and after DiscardAuthHHD.
	/// </summary>
	public static AuthHHD ProduceAuthHHD() {
		if (g_aHHD == null) {
			g_aHHD = new AuthHHD();
			}
		return g_aHHD;
		}
	public static AuthHHD TheHHD {
		get {
			return g_aHHD;
			}
		}
	public static void DiscardAuthHHD() {
		if (g_aHHD != null) {
			g_aHHD.Dispose();
			g_aHHD = null;
			}
		}

	public bool Supported {
		get {
			return HHDHost.Supported;
			}
		}

	public IAuthHHD Callback {
		get {
			return m_aCallback;
			}
		set {
			m_aCallback = value;
			}
		}

	/// <summary>
	/// Reports Unattached until the first transmission creates the device, and the device's
	/// Bluetooth state after that.
	/// </summary>
	public HHDHostState State {
		get {
			if (m_aHHD == null) {
				return HHDHostState.Unattached;
				}
			return m_aHHD.BluetoothState;
			}
		}
	public string StateText {
		get {
			return m_aHHD?.BluetoothStateText;
			}
		}

	public void TransmitHHDUC(Activity aActivity, byte[] vbBluetoothHHDUC) {
		// The payload is stored first because the send may wait for the permission result.
		m_vbBluetoothHHDUC = vbBluetoothHHDUC;
		if (m_aHHDHost == null) {
			m_aHHDHost = new HHDHost();
			}
		if (m_aHHDHost.EnsurePermissions(aActivity)) {
			_TransmitHHDUC();
			}
		}
	public void AbortHHDUC() {
		if (m_aHHD != null) {
			m_aHHD.AbortHHDUC();
			m_vbBluetoothHHDUC = null;
			}
		}

	public void Dispose() {
		if (m_aHHD != null) {
			m_aHHD.Dispose();
			m_aHHD = null;
			}
		m_aCallback = null;
		m_vbBluetoothHHDUC = null;
		m_aHHDHost = null;
		}

	public void OnRequestPermissionsResult(Int32 nRequestCode, String[] vsPermissions, [GeneratedEnum] Permission[] vnGrantResults) {
		// Ignores results for other request codes and any result that arrives after Dispose has
		// cleared the host.
		if ((nRequestCode == HHDHost.REQUESTCODE_REQUESTPERMISSIONS) && (m_aHHDHost != null)) {
			if (m_aHHDHost.HavePermissions()) {
				_TransmitHHDUC();
				}
			else {
				if (m_aCallback != null) {
					Context aContext = Android.App.Application.Context;
					m_aCallback.BluetoothStateChanged(HHDHostState.Unattachable, aContext.GetString(Resource.String.authhhd_nobluetoothpermission));
					}
				}
			}
		}


	private void HHD_BluetoothStateChanged(Object sender, EventArgs e) {
		_BluetoothStateChanged();
		}
	private void HHD_ReceiveTAN(Object sender, HHDTanEventArgs e) {
		if (m_aCallback != null) {
			m_aCallback.ReceiveTAN(e.Tan);
			// Finalization is sent only when a callback took the TAN; with no callback the
			// exchange stays open.
			m_aHHD.FinalizeHHDUC(true);
			}
		}
	private void HHD_ReceiveFinalize(Object sender, EventArgs e) {
		if (m_aCallback != null) {
			m_aCallback.ReceiveFinalize();
			}
		}
	private void HHD_ReceiveError(Object sender, HHDErrorEventArgs e) {
		if (m_aCallback != null) {
			m_aCallback.ReceiveError(e.ErrorText);
			}
		}

	/// <summary>
	/// The device is built once per instance, so the handlers are subscribed only once. The
	/// immediate state report gives the callback the initial Bluetooth state before sending.
	/// </summary>
	private void _TransmitHHDUC() {
		if (m_aHHD == null) {
			m_aHHD = new HHD(m_aHHDHost);
			m_aHHD.BluetoothStateChanged			+= HHD_BluetoothStateChanged;
			m_aHHD.ReceiveTAN						+= HHD_ReceiveTAN;
			m_aHHD.ReceiveFinalize					+= HHD_ReceiveFinalize;
			m_aHHD.ReceiveError						+= HHD_ReceiveError;
			_BluetoothStateChanged();
			}
		m_aHHD.TransmitHHDUC(m_vbBluetoothHHDUC);
		}
	private void _BluetoothStateChanged() {
		if (m_aCallback != null) {
			m_aCallback.BluetoothStateChanged(State, StateText);
			}
		}


/*
Implementation
*/

private static AuthHHD g_aHHD;

private IAuthHHD m_aCallback;

private Byte[] m_vbBluetoothHHDUC;
private HHDHost m_aHHDHost;
private HHD m_aHHD;

}//end class

}//end namespace
