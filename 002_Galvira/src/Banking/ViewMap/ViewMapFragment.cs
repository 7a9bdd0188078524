/*
 * Shows bank locations either as a map with markers or as a list, switched by a toolbar item that
 * the host activity adds through IViewMenu. OnCreateView loads the locations from the asset
 * MapBanks.json into a BankMapView model, fills the list adapter, builds a MapView in code and
 * requests the map asynchronously. OnMapReady sets a default camera, and once the location
 * permission is present or granted, _MapStart turns on the my-location layer and location updates.
 * Position fixes, list taps and camera stops above zoom 10 all call UpdateSearch on the model, and
 * its LocationsFound event adds markers and refreshes the list. The fragment forwards its
 * lifecycle calls to the MapView.
 */
using LocationManager = Android.Locations.LocationManager;

using System;
using System.Collections.Generic;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Views;

using Android.Gms.Maps;

using Android.Locations;
using Android.Gms.Maps.Model;

using Galvira.FinModel;

using Galvira.BotUtil;
using Galvira.Banking.Views;

namespace Galvira.Banking.ViewMap
{
	//===========================================================
	// class ViewMapFragment
	//===========================================================

	public class ViewMapFragment : Android.Support.V4.App.Fragment,
		IOnMapReadyCallback, Android.Locations.ILocationListener,
		IMenuItemOnMenuItemClickListener
	{
		public const String TAG = "ViewMapFragment";

		/// <summary>
		/// Matched in OnRequestPermissionsResult so that only the answer to this fragment's own
		/// request starts the map.
		/// </summary>
		const int REQUESTCODE_REQUESTPERMISSIONS = 3;
		/// <summary>
		/// Passed to the host as both item id and order.
		/// </summary>
		const int MENUID_LIST = 1;

		/// <summary>
		/// Zoom used when centering on the user's first position fix or on a tapped list entry.
		/// </summary>
		const float ZOOM_MYLOCATION = 13f;

		/// <summary>
		/// Default camera target, shown until the first position fix arrives.
		/// </summary>
		const double LAT_GERMANY = 51.16;
		const double LNG_GERMANY = 10.45;
		const float ZOOM_GERMANY = 5.6f;
		
		/// <summary>
		/// Holds the locations and search state; created in OnCreateView and disposed in
		/// OnDestroyView.
		/// </summary>
		BankMapView m_aModelView;
		/// <summary>
		/// Set in OnAttach by casting the activity, so a host that does not implement IViewMenu
		/// throws InvalidCastException there.
		/// </summary>
		IViewMenu m_aViewMenuHost;

		ListView m_aListView;
		ViewMapListAdapter m_aAdapter;

		RadioGroup m_aFilterRadioGroup;
		
		MapView m_aMapView;
		/// <summary>
		/// Null until OnMapReady, so callers that can run earlier check it before use.
		/// </summary>
		GoogleMap m_aMap;
		LocationManager m_aLocationManager;
		IMenuItem m_aMapListMenuItem;

		/// <summary>
		/// True while the map is visible; it starts true because OnCreateView shows the map first.
		/// </summary>
		bool m_fMapView;
		/// <summary>
		/// Latch that lets only the first position fix start a search and move the camera.
		/// </summary>
		bool m_fGotInitialLocation;

		//-----------------------------------------------------------
		// Fragment lifecycle methods

		[Obsolete]
		public override void OnAttach (Activity aActivity)
		{
			m_aViewMenuHost = ((IViewMenu)aActivity);
			base.OnAttach (aActivity);
		}

		//----------------------------------------------------------

		public override void OnDetach ()
		{
			base.OnDetach ();
			m_aViewMenuHost = null;
		}

		//-----------------------------------------------------------
		// Fragment UI methods

		public override Android.Views.View OnCreateView (LayoutInflater aLayoutInflater,
		                                                 ViewGroup aViewGroup,
		                                                 Bundle aSavedInstanceState)
		{
			m_aModelView = new BankMapView ();
			m_aModelView.LoadAssetLocations ("MapBanks.json", true);

			View aView = aLayoutInflater.Inflate (Resource.Layout.viewmap_fragment, aViewGroup, false);
			
			m_aListView = aView.FindViewById<ListView> (Android.Resource.Id.List);
			m_aAdapter = new ViewMapListAdapter ();
			// The list shows the locations loaded from the asset right away, before any map or
			// position exists.
			m_aAdapter.SetLocations (m_aModelView.BankMapLocations);
			m_aListView.Adapter = m_aAdapter;
			
			m_aFilterRadioGroup = aView.FindViewById<RadioGroup> (Resource.Id.viewmap_filtergroup);
			
			GoogleMapOptions aOptions = new GoogleMapOptions ();
			aOptions.InvokeMapType ((int)Android.Gms.Maps.GoogleMap.MapTypeNormal);

			FrameLayout aMapContainer = aView.FindViewById<FrameLayout> (Resource.Id.viewmap_container);
			// The map view is created in code and inserted at index 0, so it is drawn beneath any
			// views already in the container.
			m_aMapView = new MapView (aView.Context, aOptions);
			aMapContainer.AddView(m_aMapView, 0);
			// MapView needs OnCreate forwarded before use; the saved state is passed on to it.
			m_aMapView.OnCreate (aSavedInstanceState);
			// The map arrives later through OnMapReady.
			m_aMapView.GetMapAsync (this);
			m_fMapView = true;

			// The item starts with the list label and icon because the map is visible first.
			m_aMapListMenuItem = m_aViewMenuHost.AddMenuItem (GetString (Resource.String.viewmap_listmenuitem), MENUID_LIST, Resource.Drawable.ic_menu_list, this);
			
			// These handlers are removed again in OnDestroyView.
			m_aListView.ItemClick += ListView_ItemClick;
			m_aModelView.LocationsFound += ModelView_LocationsFound;
			m_aFilterRadioGroup.CheckedChange += FilterRadioGroup_CheckedChange;

			return aView;
		}

		//----------------------------------------------------------

		public override void OnDestroyView ()
		{
			if (m_aLocationManager != null) {
				m_aLocationManager.Dispose ();
				m_aLocationManager = null;
			}
			
			if (m_aMapView != null) {
				m_aMapView.OnDestroy ();
				m_aMapView.Dispose ();
				m_aMapView = null;
			}

			if (m_aModelView != null) {
				m_aModelView.LocationsFound -= ModelView_LocationsFound;
				m_aModelView.Dispose ();
				m_aModelView = null;
			}

			// CameraIdle is detached before disposing so the handler cannot run on a disposed map.
			if (m_aMap != null) {
				m_aMap.CameraIdle -= Map_CameraIdle;
				m_aMap.Dispose ();
				m_aMap = null;
			}

			if (m_aFilterRadioGroup != null) {
				m_aFilterRadioGroup.CheckedChange -= FilterRadioGroup_CheckedChange;
				m_aFilterRadioGroup = null;
			}

			if (m_aListView != null) {
				m_aListView.ItemClick -= ListView_ItemClick;
				m_aListView = null;
			}

			m_aAdapter = null;

			base.OnDestroyView ();
		}

		//-----------------------------------------------------------
		// IMenuItemOnMenuItemClickListener implementation

		public bool OnMenuItemClick (IMenuItem aMenuItem)
		{
			// Toggles between map and list; returning true marks the click as handled, and other
			// ids return false.
			if (aMenuItem.ItemId == MENUID_LIST) {
				_SwitchMapView (!m_fMapView);
				return true;
			}

			return false;
		}

		//----------------------------------------------------------

		private void ListView_ItemClick (object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
		{
			int nPosition = e.Position;
			// GetLocation returns null for a position outside the array, and such a tap does
			// nothing.
			BankMapLocation aLocation = m_aAdapter.GetLocation (nPosition);
			if (aLocation != null) {
				double lat = aLocation.Latitude;
				double lng = aLocation.Longitude;
				// Searches around the tapped entry, zooms to it at level 13, and then shows the
				// map in place of the list.
				m_aModelView.UpdateSearch (lat, lng);
				
				CameraUpdate aCameraUpdate = CameraUpdateFactory.NewLatLngZoom (new LatLng (lat, lng), ZOOM_MYLOCATION);
				// Before OnMapReady there is no map to move yet.
				if (m_aMap != null) m_aMap.AnimateCamera (aCameraUpdate);
				_SwitchMapView (true);
			}
		}
		
		//-----------------------------------------------------------
		// IOnMapReadyCallback implementation
		
		public void OnMapReady (GoogleMap aGoogleMap)
		{
			m_aMap = aGoogleMap;
			m_aMap.SetIndoorEnabled (true);
			m_aMap.CameraIdle += Map_CameraIdle;
			// Offsets the map's controls by 56 dp from the top, converted to pixels by Bot.ScaleDP
			// for this screen.
			m_aMap.SetPadding (0, Bot.ScaleDP (((View)m_aMapView).Context, 56), 0, 0);

			// The default view stays until _UpdateLocation moves the camera on the first fix.
			CameraUpdate aCameraUpdate = CameraUpdateFactory.NewLatLngZoom (new LatLng (LAT_GERMANY, LNG_GERMANY), ZOOM_GERMANY);
			m_aMap.MoveCamera (aCameraUpdate);
			
			// Runtime permissions exist only from Android M on; older versions go straight to
			// _MapStart. On M or later without the grant, a request is issued and the start waits
			// for OnRequestPermissionsResult.
			if (Bot.AndroidMinVersion (Android.OS.BuildVersionCodes.M)) {
				if (! _GetLocationPermission ()) {
					return;
				}
			}

			_MapStart ();
		}

		//-----------------------------------------------------------

		public override void OnRequestPermissionsResult (int nRequestCode,
		                                                 string[] vsPermissions,
		                                                 Permission[] vnGrantResults)
		{
			// The start needs exactly one result and it must be granted; a denial leaves the map
			// at the default view without position tracking.
			if (nRequestCode == REQUESTCODE_REQUESTPERMISSIONS &&
			    vnGrantResults != null &&
			    vnGrantResults.Length == 1 &&
			    vnGrantResults[0] == Permission.Granted) {
				_MapStart ();
			}
		}

		//-----------------------------------------------------------
		// ILocationListener implementation

		public void OnLocationChanged (Android.Locations.Location aLocation)
		{
			// Live fixes animate the camera, while the last known fix in _MapStart jumps without
			// animation.
			_UpdateLocation(aLocation, true);
		}

		//-----------------------------------------------------------

		private void ModelView_LocationsFound (Object sender, BankMapView.BankMapLocationEventArgs e)
		{
			// A null list is ignored. Markers are added only once the map exists, and they are not
			// cleared here. The list is refreshed from the model's current BankMapLocations, not
			// from e.Locations.
			if (e.Locations != null) {
				if (m_aMap != null) _AddMarkers (e.Locations);
				m_aAdapter.SetLocations (m_aModelView.BankMapLocations);
			}
		}

		//----------------------------------------------------------

		private void FilterRadioGroup_CheckedChange (object sender, RadioGroup.CheckedChangeEventArgs e)
		{
			// FilterBanks is true only while the viewmap_filter_banks button is checked.
			m_aModelView.FilterBanks = e.CheckedId == Resource.Id.viewmap_filter_banks;

			BankMapLocation[] vLocations = m_aModelView.BankMapLocations;
			if (m_aMap != null) {
				// Clear removes every marker on the map before the filtered set is drawn again.
				m_aMap.Clear ();
				_AddMarkers (vLocations);
			}
			m_aAdapter.SetLocations (vLocations);
		}

		//----------------------------------------------------------

		private void Map_CameraIdle (object sender, EventArgs e)
		{
			CameraPosition aCameraPosition = m_aMap.CameraPosition;
			// Searches only when zoomed in past 10. For example, the default zoom of 5.6 triggers
			// no search, but an idle camera at zoom 13 searches around its center.
			if (aCameraPosition.Zoom > 10f) {
				m_aModelView.UpdateSearch (aCameraPosition.Target.Latitude, aCameraPosition.Target.Longitude);
			}
		}

		//-----------------------------------------------------------

		private void _SwitchMapView (bool fMapView)
		{
			m_fMapView = fMapView;

			// The menu item always names the other view: while the map shows, it offers the list,
			// and the reverse.
			if (fMapView) {
				m_aListView.Visibility = ViewStates.Gone;
				m_aMapView.Visibility = ViewStates.Visible;
				m_aViewMenuHost.UpdateMenuItem (m_aMapListMenuItem, GetString (Resource.String.viewmap_listmenuitem),
				                                Resource.Drawable.ic_menu_list);
			}
			else {
				m_aListView.Visibility = ViewStates.Visible;
				m_aMapView.Visibility = ViewStates.Gone;
				m_aViewMenuHost.UpdateMenuItem (m_aMapListMenuItem, GetString (Resource.String.viewmap_mapmenuitem),
				                                Resource.Drawable.ic_menu_map);
			}
		}

		//----------------------------------------------------------

		private void _MapStart ()
		{
			// Reached only after the permission check or grant in OnMapReady or
			// OnRequestPermissionsResult, which both come after the map is set.
			m_aMap.MyLocationEnabled = true;
			
			// "location" is the name of the system location service.
			m_aLocationManager = Context.GetSystemService ("location") as LocationManager;
			// The passive provider's last fix, if there is one, places the user at once, before
			// GPS reports.
			Android.Locations.Location aCurrentLocation = m_aLocationManager.GetLastKnownLocation ("passive");
			if (aCurrentLocation != null) {
				_UpdateLocation (aCurrentLocation, false);
			}
			
			// Asks GPS for fixes at most every 1000 ms and 5 m, delivered on the main looper.
			_StartLocationUpdates ();
		}
		
		//----------------------------------------------------------

		private void _UpdateLocation (Android.Locations.Location aLocation,
		                              bool fAnimate)
		{
			// We can get more than one location update, but we just need the first one

			if (aLocation == null || m_aModelView == null || m_aAdapter == null || m_aMap == null) {
				return;
			}
			
			// The guard above returns if the location is null or the model, adapter or map is not
			// there, for example after OnDestroyView.
			double lat = aLocation.Latitude;
			double lng = aLocation.Longitude;
			
			// The user's position is updated on every fix so the list's distances refresh; only
			// the first fix searches and moves the camera.
			m_aModelView.SetUserPosition (lat, lng);
			m_aAdapter.SetLocations (m_aModelView.BankMapLocations);
			
			if (! m_fGotInitialLocation) {
				m_fGotInitialLocation = true;
				m_aModelView.UpdateSearch (lat, lng);
				
				CameraUpdate aCameraUpdate = CameraUpdateFactory.NewLatLngZoom (new LatLng (lat, lng), ZOOM_MYLOCATION);
				if (fAnimate) {
					m_aMap.AnimateCamera (aCameraUpdate);
				}
				else {
					m_aMap.MoveCamera (aCameraUpdate);
				}
			}
		}

		//----------------------------------------------------------

		void _AddMarkers (BankMapLocation[] vLocations)
		{
			// vLocations must not be null; each marker takes the same icon the list row uses for
			// its bank code.
			foreach (BankMapLocation aLocation in vLocations) {
				MarkerOptions aOptions = new MarkerOptions ();
				aOptions.SetPosition (new LatLng(aLocation.Latitude, aLocation.Longitude));
				aOptions.SetTitle (aLocation.ListPrimaryText);
				aOptions.SetSnippet (aLocation.ListSecondaryText);

				int nIconResID = ViewMapListAdapter.GetLocationMarkerDrawableResID (aLocation.BankCode);
				aOptions.SetIcon (BitmapDescriptorFactory.FromResource (nIconResID));

				m_aMap.AddMarker (aOptions);
			}
		}
		
		//-----------------------------------------------------------
		// Private utility methods.

		bool _GetLocationPermission ()
		{
			// CheckSelfPermission is an API 23 call; it is reached only after the Android M check
			// in OnMapReady.
			if (((Android.Content.Context)Activity).CheckSelfPermission (Android.Manifest.Permission.AccessFineLocation) != Permission.Granted) {
				string[] vsPermissions = new string[] { Android.Manifest.Permission.AccessFineLocation };
				// Requesting through the fragment sends the answer to this fragment's
				// OnRequestPermissionsResult.
				RequestPermissions (vsPermissions, REQUESTCODE_REQUESTPERMISSIONS);
				return false;
			}
			
			return true;
		}

		//----------------------------------------------------------

		private void _StartLocationUpdates ()
		{
			// The manager is set only in _MapStart, so before that, starting or stopping updates
			// does nothing.
			if (m_aLocationManager != null) {
				m_aLocationManager.RequestLocationUpdates ("gps", 1000, 5, this, Android.OS.Looper.MainLooper);
			}
		}

		//----------------------------------------------------------

		private void _StopLocationUpdates ()
		{
			if (m_aLocationManager != null) {
				m_aLocationManager.RemoveUpdates (this);
			}
		}
		
		//-----------------------------------------------------------
		// MapView lifecycle methods
		
		public override void OnCreate (Bundle aSavedInstanceState)
		{
			base.OnCreate (aSavedInstanceState);
			if (m_aMapView != null) m_aMapView.OnCreate (aSavedInstanceState);
		}
		
		//----------------------------------------------------------
		
		public override void OnStart ()
		{
			base.OnStart ();
			if (m_aMapView != null) m_aMapView.OnStart ();
		}
		
		//----------------------------------------------------------

		public override void OnResume ()
		{
			base.OnResume ();

			// Restarts GPS updates that OnPause stopped.
			_StartLocationUpdates ();
			if (m_aMapView != null) m_aMapView.OnResume ();
		}
		
		//----------------------------------------------------------
		
		public override void OnPause ()
		{
			base.OnPause ();

			// Stops GPS updates while the fragment is paused.
			_StopLocationUpdates ();
			if (m_aMapView != null) m_aMapView.OnPause ();
		}
		
		//----------------------------------------------------------
		
		public override void OnStop ()
		{
			base.OnStop ();
			if (m_aMapView != null) m_aMapView.OnStop ();
		}
		
		//----------------------------------------------------------
		
		public override void OnDestroy ()
		{
			base.OnDestroy ();
			if (m_aMapView != null) m_aMapView.OnDestroy ();
		}
		
		//----------------------------------------------------------
		
		public override void OnSaveInstanceState (Bundle aSavedInstanceState)
		{
			base.OnSaveInstanceState (aSavedInstanceState);
			if (m_aMapView != null) m_aMapView.OnSaveInstanceState (aSavedInstanceState);
		}
		
		//----------------------------------------------------------

		public override void OnLowMemory ()
		{
			base.OnLowMemory ();
			if (m_aMapView != null) m_aMapView.OnLowMemory ();
		}

		//-----------------------------------------------------------
		// ILocationListener implementation

		public void OnProviderDisabled(String provider)
		{
		}

		//----------------------------------------------------------
		
		public void OnProviderEnabled(String provider)
		{
		}
		
		//----------------------------------------------------------
		
		public void OnStatusChanged(String provider,
		                            [GeneratedEnum] Availability status,
		                            Bundle extras)
		{
		}
	}
}
