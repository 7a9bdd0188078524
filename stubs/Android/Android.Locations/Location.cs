// Stand-in for the Android platform: locations. There is no fix unless the host sets Device.Location; then the
// providers report it.
using System;
using System.Collections.Generic;
using Android.OS;
using Android.StandIn;

namespace Android.Locations
{
	public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }

	public class Location : Java.Lang.Object
	{
		public Location(string sProvider) { Provider = sProvider; }
		public string Provider { get; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public float Accuracy { get; set; }
		public long Time { get; set; }
		public bool HasAccuracy => Accuracy > 0;
		public float DistanceTo(Location aOther)
		{
			double dLat = (aOther.Latitude - Latitude) * Math.PI / 180, dLon = (aOther.Longitude - Longitude) * Math.PI / 180;
			double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(Latitude * Math.PI / 180) * Math.Cos(aOther.Latitude * Math.PI / 180) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
			return (float)(6371000 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a)));
		}
	}

	public interface ILocationListener : Android.Runtime.IJavaObject
	{
		void OnLocationChanged(Location aLocation);
		void OnProviderDisabled(string sProvider);
		void OnProviderEnabled(string sProvider);
		void OnStatusChanged(string sProvider, [Android.Runtime.GeneratedEnum] Availability nStatus, Bundle aExtras);
	}

	public class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";
		public const string NetworkProvider = "network";
		public const string PassiveProvider = "passive";

		readonly List<ILocationListener> m_vListeners = new List<ILocationListener>();

		public IList<string> AllProviders => new List<string> { GpsProvider, NetworkProvider, PassiveProvider };
		public bool IsProviderEnabled(string sProvider) => true;
		public Location GetLastKnownLocation(string sProvider) => Device.Location;

		public void RequestLocationUpdates(string sProvider, long nMinTime, float fMinDistance, ILocationListener aListener) => RequestLocationUpdates(sProvider, nMinTime, fMinDistance, aListener, null);

		public void RequestLocationUpdates(string sProvider, long nMinTime, float fMinDistance, ILocationListener aListener, Looper aLooper)
		{
			m_vListeners.Add(aListener);
			var aFix = Device.Location;
			if (aFix != null)
				Device.Post(() => { if (m_vListeners.Contains(aListener)) aListener.OnLocationChanged(aFix); });
		}

		public void RemoveUpdates(ILocationListener aListener) => m_vListeners.Remove(aListener);
	}
}
