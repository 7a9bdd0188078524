// Stand-in for the Android platform: Google Play services (tasks, maps that keep their camera and markers,
// a wearable data layer with no watch connected).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.StandIn;

namespace Android.Gms.Common
{
	public class ConnectionResult : Java.Lang.Object
	{
		public const int Success = 0;
	}

	public class GoogleApiAvailability : Java.Lang.Object
	{
		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
		public int IsGooglePlayServicesAvailable(Context aContext) => ConnectionResult.Success;
	}
}

namespace Android.Gms.Tasks
{
	public interface IOnSuccessListener : Android.Runtime.IJavaObject { void OnSuccess(Java.Lang.Object oResult); }
	public interface IOnFailureListener : Android.Runtime.IJavaObject { void OnFailure(Java.Lang.Exception aException); }

	/// <summary>Work done at once on the device; its listeners hear of it on the main thread.</summary>
	public abstract class Task : Java.Lang.Object
	{
		public abstract bool IsSuccessful { get; }
		public abstract Java.Lang.Object Result { get; }
		public abstract Java.Lang.Exception Exception { get; }
		public abstract Task AddOnSuccessListener(IOnSuccessListener aListener);
		public abstract Task AddOnFailureListener(IOnFailureListener aListener);

		internal static Task FromResult(Java.Lang.Object oResult) => new DoneTask(oResult, null);

		sealed class DoneTask : Task
		{
			readonly Java.Lang.Object m_oResult;
			readonly Java.Lang.Exception m_aException;
			public DoneTask(Java.Lang.Object oResult, Java.Lang.Exception aException) { m_oResult = oResult; m_aException = aException; }
			public override bool IsSuccessful => m_aException == null;
			public override Java.Lang.Object Result => m_aException == null ? m_oResult : throw m_aException;
			public override Java.Lang.Exception Exception => m_aException;
			public override Task AddOnSuccessListener(IOnSuccessListener aListener) { if (IsSuccessful) Device.Post(() => aListener.OnSuccess(m_oResult)); return this; }
			public override Task AddOnFailureListener(IOnFailureListener aListener) { if (!IsSuccessful) Device.Post(() => aListener.OnFailure(m_aException)); return this; }
		}
	}
}

namespace Android.Gms.Extensions
{
	public static class TasksExtensions
	{
		public static System.Threading.Tasks.Task<Java.Lang.Object> AsAsync(this Android.Gms.Tasks.Task aTask)
			=> aTask.IsSuccessful ? System.Threading.Tasks.Task.FromResult(aTask.Result) : System.Threading.Tasks.Task.FromException<Java.Lang.Object>(aTask.Exception);
	}
}

namespace Android.Gms.Maps.Model
{
	public class LatLng : Java.Lang.Object
	{
		public LatLng(double dLatitude, double dLongitude) { Latitude = dLatitude; Longitude = dLongitude; }
		public double Latitude { get; }
		public double Longitude { get; }
		public override string ToString() => "lat/lng: (" + Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")";
	}

	public class CameraPosition : Java.Lang.Object
	{
		public CameraPosition(LatLng aTarget, float fZoom, float fTilt, float fBearing) { Target = aTarget; Zoom = fZoom; }
		public LatLng Target { get; }
		public float Zoom { get; }
	}

	public class BitmapDescriptor : Java.Lang.Object { }

	public static class BitmapDescriptorFactory
	{
		public static BitmapDescriptor FromResource(int nResId) => new BitmapDescriptor();
	}

	public class MarkerOptions : Java.Lang.Object
	{
		public LatLng Position { get; private set; }
		public string Title { get; private set; }
		public string Snippet { get; private set; }
		public MarkerOptions SetPosition(LatLng aPosition) { Position = aPosition; return this; }
		public MarkerOptions SetTitle(string sTitle) { Title = sTitle; return this; }
		public MarkerOptions SetSnippet(string sSnippet) { Snippet = sSnippet; return this; }
		public MarkerOptions SetIcon(BitmapDescriptor aIcon) => this;
	}

	public class Marker : Java.Lang.Object
	{
		internal Marker(MarkerOptions aOptions) { Position = aOptions.Position; Title = aOptions.Title; Snippet = aOptions.Snippet; }
		public LatLng Position { get; set; }
		public string Title { get; set; }
		public string Snippet { get; set; }
	}
}

namespace Android.Gms.Maps
{
	public interface IOnMapReadyCallback : Android.Runtime.IJavaObject { void OnMapReady(GoogleMap aMap); }

	public class CameraUpdate : Java.Lang.Object
	{
		internal CameraUpdate(LatLng aTarget, float fZoom) { Target = aTarget; Zoom = fZoom; }
		internal LatLng Target { get; }
		internal float Zoom { get; }
	}

	public static class CameraUpdateFactory
	{
		public static CameraUpdate NewLatLngZoom(LatLng aTarget, float fZoom) => new CameraUpdate(aTarget, fZoom);
	}

	public class GoogleMapOptions : Java.Lang.Object
	{
		public int MapType { get; private set; } = GoogleMap.MapTypeNormal;
		public GoogleMapOptions InvokeMapType(int nType) { MapType = nType; return this; }
	}

	/// <summary>A map: it keeps its camera and markers; moving the camera ends with CameraIdle.</summary>
	public class GoogleMap : Java.Lang.Object
	{
		public const int MapTypeNormal = 1;

		readonly List<Marker> m_vMarkers = new List<Marker>();
		CameraPosition m_aCamera = new CameraPosition(new LatLng(0, 0), 2, 0, 0);

		public CameraPosition CameraPosition => m_aCamera;
		public bool MyLocationEnabled { get; set; }
		public event EventHandler CameraIdle;

		public Marker AddMarker(MarkerOptions aOptions)
		{
			var aMarker = new Marker(aOptions);
			m_vMarkers.Add(aMarker);
			return aMarker;
		}

		public void Clear() => m_vMarkers.Clear();
		public void SetIndoorEnabled(bool f) { }
		public void SetPadding(int l, int t, int r, int b) { }
		public void MoveCamera(CameraUpdate aUpdate) => Move(aUpdate);
		public void AnimateCamera(CameraUpdate aUpdate) => Move(aUpdate);

		void Move(CameraUpdate aUpdate)
		{
			m_aCamera = new CameraPosition(aUpdate.Target, aUpdate.Zoom < 0 ? m_aCamera.Zoom : aUpdate.Zoom, 0, 0);
			Device.Post(() => CameraIdle?.Invoke(this, EventArgs.Empty));
		}

		public class MarkerClickEventArgs : EventArgs
		{
			public MarkerClickEventArgs(Marker aMarker) { Marker = aMarker; }
			public Marker Marker { get; }
		}

		public class InfoWindowClickEventArgs : EventArgs
		{
			public InfoWindowClickEventArgs(Marker aMarker) { Marker = aMarker; }
			public Marker Marker { get; }
		}
	}

	public class MapView : Android.Widget.FrameLayout
	{
		GoogleMap m_aMap;
		public MapView(Context aContext) : base(aContext) { }
		public MapView(Context aContext, GoogleMapOptions aOptions) : base(aContext) { }
		public void GetMapAsync(IOnMapReadyCallback aCallback) => Device.Post(() => aCallback.OnMapReady(m_aMap ?? (m_aMap = new GoogleMap())));
		public void OnCreate(Bundle aState) { }
		public void OnStart() { }
		public void OnResume() { }
		public void OnPause() { }
		public void OnStop() { }
		public void OnDestroy() { }
		public void OnLowMemory() { }
		public void OnSaveInstanceState(Bundle aState) { }
	}
}

namespace Android.Gms.Wearable
{
	public class Asset : Java.Lang.Object
	{
		Asset(byte[] vbData) { Data = vbData; }
		public byte[] Data { get; }
		public static Asset CreateFromBytes(byte[] vbData) => new Asset(vbData);
	}

	public class PutDataRequest : Java.Lang.Object
	{
		readonly Dictionary<string, Asset> m_vAssets = new Dictionary<string, Asset>();
		PutDataRequest(string sPath) { Uri = Android.Net.Uri.Parse("wear://*" + sPath); }
		public Android.Net.Uri Uri { get; }
		public bool IsUrgent { get; private set; }
		public static PutDataRequest Create(string sPath) => new PutDataRequest(sPath);
		public PutDataRequest PutAsset(string sKey, Asset aAsset) { m_vAssets[sKey] = aAsset; return this; }
		public PutDataRequest SetUrgent() { IsUrgent = true; return this; }
	}

	/// <summary>The data layer to a watch; no watch is connected, so items stay on the phone.</summary>
	public class DataClient : Java.Lang.Object
	{
		internal readonly Dictionary<string, PutDataRequest> m_vItems = new Dictionary<string, PutDataRequest>();
		public Android.Gms.Tasks.Task PutDataItem(PutDataRequest aRequest) { m_vItems[aRequest.Uri.ToString()] = aRequest; return Android.Gms.Tasks.Task.FromResult(null); }
		public Android.Gms.Tasks.Task DeleteDataItems(Android.Net.Uri aUri) => Android.Gms.Tasks.Task.FromResult(new Java.Lang.Integer(m_vItems.Remove(aUri.ToString()) ? 1 : 0));
	}

	public static class WearableClass
	{
		static readonly DataClient s_aClient = new DataClient();
		public static DataClient GetDataClient(Android.App.Activity aActivity) => s_aClient;
	}
}
