// Stand-in for the Android platform: the device's system services, one of each per device.
using System;
using Android.Content;

namespace Android.StandIn
{
	internal static class SystemServices
	{
		internal static Java.Lang.Object Get(Context aContext, string sName)
		{
			if (sName == Context.LayoutInflaterService)
				return Android.Views.LayoutInflater.From(aContext);
			lock (Device.s_vServices)
			{
				if (!Device.s_vServices.TryGetValue(sName, out var aService))
					Device.s_vServices[sName] = aService = Create(sName);
				return aService;
			}
		}

		static Java.Lang.Object Create(string sName)
		{
			switch (sName)
			{
				case Context.AlarmService: return new Android.App.AlarmManager();
				case Context.AudioService: return new Android.Media.AudioManager();
				case Context.BluetoothService: return new Android.Bluetooth.BluetoothManager();
				case Context.ClipboardService: return new ClipboardManager();
				case Context.ConnectivityService: return new Android.Net.ConnectivityManager();
				case Context.InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
				case Context.LocationService: return new Android.Locations.LocationManager();
				case Context.NotificationService: return new Android.App.NotificationManager();
				case Context.WindowService: return new Android.Views.WindowManagerImpl();
				default: return null;
			}
		}
	}
}
