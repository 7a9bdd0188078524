// Stand-in for the Android platform: locations. There is no fix unless the host sets Device.Location; then the
// providers report it.
using System.Collections.Generic;
using Android.OS;
using Android.StandIn;

namespace Android.Locations
{
	public enum Availability {  }

	public class Location : Java.Lang.Object
	{
		public Location(string sProvider) { Provider = sProvider; }
		public string Provider { get; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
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
		public const string PassiveProvider = "passive";

		readonly List<ILocationListener> m_vListeners = new List<ILocationListener>();

		public Location GetLastKnownLocation(string sProvider) => Device.Location;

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
