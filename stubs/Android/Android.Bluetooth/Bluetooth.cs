// Stand-in for the Android platform: Bluetooth LE. There is no adapter until the host or a test adds a device
// (BluetoothAdapter.AddDevice); a device's characteristics answer what the app writes through the callback the
// test gives, as indications on the characteristic the app enabled them for.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;
using Java.Util;

namespace Android.Bluetooth
{
	public enum State { Off = 10, On = 12, TurningOff = 13 }
	public enum Bond { None = 10, Bonding = 11, Bonded = 12 }
	public enum GattStatus { Success = 0, InsufficientAuthentication = 5, InsufficientEncryption = 15 }
	public enum GattWriteType { Default = 2 }
	public enum ProfileState { Disconnected = 0, Connected = 2 }

	public class BluetoothManager : Java.Lang.Object
	{
		public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;
	}

	public sealed class BluetoothAdapter : Java.Lang.Object
	{
		public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
		public const string ExtraState = "android.bluetooth.adapter.extra.STATE";

		static BluetoothAdapter s_aAdapter;
		internal readonly List<BluetoothDevice> m_vDevices = new List<BluetoothDevice>();
		readonly List<ILeScanCallback> m_vScans = new List<ILeScanCallback>();

		BluetoothAdapter() { }

		public static BluetoothAdapter DefaultAdapter => s_aAdapter;
		internal static void ResetDevice() => s_aAdapter = null;

		/// <summary>The host or a test puts a Bluetooth LE device in range (this also gives the phone its adapter).</summary>
		public static void AddDevice(BluetoothDevice aDevice) => (s_aAdapter ?? (s_aAdapter = new BluetoothAdapter())).m_vDevices.Add(aDevice);

		public bool IsEnabled => true;

		public bool StartLeScan(ILeScanCallback aCallback)
		{
			m_vScans.Add(aCallback);
			foreach (var aDevice in m_vDevices.ToArray())
				Device.Post(() => { if (m_vScans.Contains(aCallback)) aCallback.OnLeScan(aDevice, -50, aDevice.ScanRecord); });
			return true;
		}

		public void StopLeScan(ILeScanCallback aCallback) => m_vScans.Remove(aCallback);

		public interface ILeScanCallback : Android.Runtime.IJavaObject
		{
			void OnLeScan(BluetoothDevice aDevice, int nRssi, byte[] vbScanRecord);
		}
	}

	public sealed class BluetoothDevice : Java.Lang.Object, Android.OS.IParcelable
	{
		public const string ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED";
		public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";
		public const string ExtraBondState = "android.bluetooth.device.extra.BOND_STATE";

		internal readonly Dictionary<UUID, BluetoothGattService> m_vServices = new Dictionary<UUID, BluetoothGattService>();

		/// <summary>A device in range: its name, the advertisement (scan record) it sends, and whether it is paired.</summary>
		public BluetoothDevice(string sName, string sAddress, byte[] vbScanRecord, bool fBonded)
		{
			Name = sName;
			Address = sAddress;
			ScanRecord = vbScanRecord ?? new byte[0];
			BondState = fBonded ? Bond.Bonded : Bond.None;
		}

		public string Name { get; }
		public string Address { get; }
		public Bond BondState { get; private set; }
		internal byte[] ScanRecord { get; }

		/// <summary>Give the device a characteristic; fnAnswer (may be null) answers each value the app writes to it.</summary>
		public BluetoothGattCharacteristic AddCharacteristic(UUID aService, UUID aCharacteristic, Func<byte[], byte[]> fnAnswer)
		{
			if (!m_vServices.TryGetValue(aService, out var aGattService))
				m_vServices[aService] = aGattService = new BluetoothGattService(aService);
			var aChar = new BluetoothGattCharacteristic(aCharacteristic, aGattService) { Answer = fnAnswer };
			aGattService.m_vCharacteristics[aCharacteristic] = aChar;
			return aChar;
		}

		// Pairing succeeds: the system broadcasts Bonding, then Bonded.
		public bool CreateBond()
		{
			if (BondState != Bond.None)
				return false;
			foreach (var nState in new[] { Bond.Bonding, Bond.Bonded })
			{
				var aIntent = new Intent(ActionBondStateChanged);
				aIntent.PutExtra(ExtraDevice, this);
				aIntent.PutExtra(ExtraBondState, (int)nState);
				Device.Post(() =>
				{
					BondState = (Bond)aIntent.GetIntExtra(ExtraBondState, 0);
					Device.Broadcast(null, aIntent);
				});
			}
			return true;
		}

		public BluetoothGatt ConnectGatt(Context aContext, bool fAutoConnect, BluetoothGattCallback aCallback)
		{
			var aGatt = new BluetoothGatt(this, aCallback);
			Device.Post(() => aCallback.OnConnectionStateChange(aGatt, GattStatus.Success, ProfileState.Connected));
			return aGatt;
		}
	}

	public sealed class BluetoothGatt : Java.Lang.Object
	{
		readonly BluetoothGattCallback m_aCallback;
		bool m_fConnected = true;

		internal BluetoothGatt(BluetoothDevice aDevice, BluetoothGattCallback aCallback) { Device = aDevice; m_aCallback = aCallback; }

		public BluetoothDevice Device { get; }
		public BluetoothGattService GetService(UUID aUuid) => Device.m_vServices.TryGetValue(aUuid, out var s) ? s : null;

		public bool DiscoverServices()
		{
			StandIn.Device.Post(() => m_aCallback.OnServicesDiscovered(this, GattStatus.Success));
			return m_fConnected;
		}

		public bool SetCharacteristicNotification(BluetoothGattCharacteristic aChar, bool fEnable)
		{
			aChar.Notifying = fEnable;
			return true;
		}

		public bool WriteDescriptor(BluetoothGattDescriptor aDescriptor)
		{
			StandIn.Device.Post(() => m_aCallback.OnDescriptorWrite(this, aDescriptor, GattStatus.Success));
			return m_fConnected;
		}

		// The write completes; the device's answer comes as an indication on the service's enabled characteristic.
		public bool WriteCharacteristic(BluetoothGattCharacteristic aChar)
		{
			if (!m_fConnected)
				return false;
			byte[] vbWritten = aChar.GetValue();
			StandIn.Device.Post(() =>
			{
				m_aCallback.OnCharacteristicWrite(this, aChar, GattStatus.Success);
				byte[] vbAnswer = aChar.Answer?.Invoke(vbWritten);
				var aIndicate = aChar.Service.m_vCharacteristics.Values.FirstOrDefault(c => c.Notifying && c.IndicationsEnabled);
				if (vbAnswer != null && aIndicate != null)
				{
					aIndicate.SetValue(vbAnswer);
					m_aCallback.OnCharacteristicChanged(this, aIndicate);
				}
			});
			return true;
		}

		public void Disconnect()
		{
			if (!m_fConnected) return;
			m_fConnected = false;
			StandIn.Device.Post(() => m_aCallback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected));
		}

		public void Close() => m_fConnected = false;
	}

	public abstract class BluetoothGattCallback : Java.Lang.Object
	{
		protected BluetoothGattCallback() { }
		public virtual void OnConnectionStateChange(BluetoothGatt aGatt, GattStatus nStatus, ProfileState nNewState) { }
		public virtual void OnServicesDiscovered(BluetoothGatt aGatt, GattStatus nStatus) { }
		public virtual void OnCharacteristicWrite(BluetoothGatt aGatt, BluetoothGattCharacteristic aChar, GattStatus nStatus) { }
		public virtual void OnCharacteristicChanged(BluetoothGatt aGatt, BluetoothGattCharacteristic aChar) { }
		public virtual void OnDescriptorWrite(BluetoothGatt aGatt, BluetoothGattDescriptor aDescriptor, GattStatus nStatus) { }
	}

	public sealed class BluetoothGattService : Java.Lang.Object
	{
		internal readonly Dictionary<UUID, BluetoothGattCharacteristic> m_vCharacteristics = new Dictionary<UUID, BluetoothGattCharacteristic>();
		internal BluetoothGattService(UUID aUuid) { Uuid = aUuid; }
		public UUID Uuid { get; }
		public BluetoothGattCharacteristic GetCharacteristic(UUID aUuid) => m_vCharacteristics.TryGetValue(aUuid, out var c) ? c : null;
	}

	public sealed class BluetoothGattCharacteristic : Java.Lang.Object
	{
		static readonly UUID s_aClientConfig = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");
		byte[] m_vbValue = new byte[0];
		readonly BluetoothGattDescriptor m_aClientConfig;

		internal BluetoothGattCharacteristic(UUID aUuid, BluetoothGattService aService)
		{
			Uuid = aUuid;
			Service = aService;
			m_aClientConfig = new BluetoothGattDescriptor(s_aClientConfig, this);
		}

		public UUID Uuid { get; }
		public BluetoothGattService Service { get; }
		public GattWriteType WriteType { get; set; } = GattWriteType.Default;
		internal Func<byte[], byte[]> Answer { get; set; }
		internal bool Notifying { get; set; }
		internal bool IndicationsEnabled => m_aClientConfig.GetValue().Length > 0 && m_aClientConfig.GetValue()[0] != 0;
		public byte[] GetValue() => (byte[])m_vbValue.Clone();
		public bool SetValue(byte[] vbValue) { m_vbValue = (byte[])(vbValue ?? new byte[0]).Clone(); return true; }
		public BluetoothGattDescriptor GetDescriptor(UUID aUuid) => aUuid.Equals(s_aClientConfig) ? m_aClientConfig : null;
	}

	public sealed class BluetoothGattDescriptor : Java.Lang.Object
	{
		byte[] m_vbValue = new byte[0];
		internal BluetoothGattDescriptor(UUID aUuid, BluetoothGattCharacteristic aChar) { Uuid = aUuid; Characteristic = aChar; }
		public UUID Uuid { get; }
		public BluetoothGattCharacteristic Characteristic { get; }
		public byte[] GetValue() => (byte[])m_vbValue.Clone();
		public bool SetValue(byte[] vbValue) { m_vbValue = (byte[])(vbValue ?? new byte[0]).Clone(); return true; }
	}
}
