using System;
using System.Linq;
using Android.Bluetooth;
using Android.StandIn;
using Galvira.BluetoothHHD;
using Java.Util;
using Xunit;

namespace Galvira.Tests.BluetoothHHD
{
	[Collection("Device")]
	public class HHDHostTests
	{
		[Fact]
		public void WithoutAdapterBluetoothIsNotSupported()
		{
			Device.Reset();
			Assert.False(HHDHost.Supported);
			Assert.Equal(HHDHostState.NotPresent, new HHDHost().State);
		}

		[Fact]
		public void TanGeneratorIsPairedConnectedAndAnswersWhatIsWritten()
		{
			Device.Reset();
			// Advertisement: the complete list of 128-bit services (type 7) with the chipTAN service, little-endian.
			byte[] vbScanRecord = new byte[] { 17, 0x07 }.Concat(Convert.FromHexString("000045534957504C4100000001600000")).Concat(new byte[4]).ToArray();
			var aDevice = new BluetoothDevice("TAN generator", "00:11:22:33:44:55", vbScanRecord, false);
			UUID aService = UUID.FromString("00006001-0000-0041-4C50-574953450000");
			aDevice.AddCharacteristic(aService, UUID.FromString("00006002-0000-0041-4C50-574953450000"), vb => vb.Reverse().ToArray());
			aDevice.AddCharacteristic(aService, UUID.FromString("00006003-0000-0041-4C50-574953450000"), null);
			BluetoothAdapter.AddDevice(aDevice);

			var aHost = new HHDHost();
			Assert.True(HHDHost.Supported);
			aHost.ConnectService();
			Assert.True(Device.PumpUntil(() => aHost.State == HHDHostState.Connected));
			Assert.Equal("TAN generator", aHost.DeviceName);

			bool fWrote = false;
			byte[] vbIndicated = null;
			aHost.WroteCharacteristic += (s, e) => fWrote = true;
			aHost.IndicateCharacteristic += (s, e) => vbIndicated = e.CharacteristicData;
			aHost.WriteCharacteristic(new byte[] { 1, 2, 3 });
			Assert.True(Device.PumpUntil(() => vbIndicated != null));
			Assert.True(fWrote);
			Assert.Equal(new byte[] { 3, 2, 1 }, vbIndicated);

			aHost.DisconnectService();
			Assert.True(Device.PumpUntil(() => aHost.State == HHDHostState.Disconnected));
			Assert.Equal(HHDError.Cancelled, aHost.DisconnectError);
			aHost.DisposeHost();
		}
	}
}
