/*
 * Shows bank or ATM locations from a BankMapView model, both as Google Map markers and as a list,
 * with a toolbar item from the host's IViewMenu to switch between the two. OnCreateView builds the
 * model, the list adapter, the filter radio group and a MapView created in code. The map arrives
 * asynchronously in OnMapReady, which places the camera, asks for fine-location permission on
 * Android M and later, and then calls _MapStart to turn on location tracking. Location fixes, list
 * taps and camera stops all pass coordinates to the model's UpdateSearch, whose LocationsFound
 * event adds markers and refreshes the list. The MapView needs the fragment's lifecycle calls
 * passed on to it, and OnDestroyView unhooks and releases everything.
 */
using System;
using System.Diagnostics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Locations;
using Android.Content.PM;
using Android.Content;
using Galvira.FinModel;
using Galvira.BotUtil;
using Galvira.BotBanking.Views;
using AndroidX.Fragment.App;

namespace Galvira.BotBanking.ViewMap
{
	public class ViewMapFragment : Fragment, IOnMapReadyCallback, ILocationListener, IMenuItemOnMenuItemClickListener
	{
		/// <summary>
		/// Same text as the tag ViewMapActivity passes to Replace.
		/// </summary>
		public const string TAG = "ViewMapFragment";
		
		/// <summary>
		/// Writes the filter flag under the key that OnCreateView reads, so a caller can put it in
		/// the Arguments bundle; OnSaveInstanceState uses it too.
		/// </summary>
		public static void SetFilterBanks(Bundle aBundle, bool fFilterBanks)
		{
			aBundle.PutBoolean(NAME_FILTERBANKMARKERS, fFilterBanks);
		}

		[Obsolete]
		public override void OnAttach(Android.App.Activity aActivity)
		{
			// The host must implement IViewMenu or this cast throws InvalidCastException, and it
			// has to happen before OnCreateView, which calls AddMenuItem on the host.
			m_aViewMenuHost = (IViewMenu)aActivity;
			base.OnAttach(aActivity);
		}

		public override void OnDetach()
		{
			base.OnDetach();

			m_aViewMenuHost = null;
		}

		public override View OnCreateView(LayoutInflater aLayoutInflater, ViewGroup aViewGroup, Bundle aSavedInstanceState)
		{
			// Initialize model
			m_aModelView = new BankMapView();
			m_aModelView.LoadAssetLocations("MapBanks.json", true);

			// Saved state wins over Arguments. A bundle without the key gives false, which selects
			// ATMs, and when both are null the model keeps its own default.
			Bundle aBundle = aSavedInstanceState ?? Arguments;
			if (aBundle != null)
			{
				m_aModelView.FilterBanks = aBundle.GetBoolean(NAME_FILTERBANKMARKERS);
			}

			// Load view and controls
			View aView = aLayoutInflater.Inflate(Resource.Layout.viewmap_fragment, aViewGroup, false);
			m_aListView = aView.FindViewById<ListView>(Android.Resource.Id.List);
			m_aAdapter = new ViewMapListAdapter();
			m_aAdapter.SetLocations(m_aModelView.BankMapLocations);
			m_aListView.Adapter = m_aAdapter;

			m_aFilterRadioGroup = aView.FindViewById<RadioGroup>(Resource.Id.viewmap_filtergroup);
			// The radio button is checked before the CheckedChange handler is attached, so this
			// initial Check does not run FilterRadioGroup_CheckedChange.
			m_aFilterRadioGroup.Check(m_aModelView.FilterBanks ? Resource.Id.viewmap_filter_banks : Resource.Id.viewmap_filter_atms);

			GoogleMapOptions aMapOptions = new GoogleMapOptions();
			aMapOptions.InvokeMapType((int)GoogleMap.MapTypeNormal);

			FrameLayout aMapContainer = aView.FindViewById<FrameLayout>(Resource.Id.viewmap_container);
			m_aMapView = new MapView(aView.Context, aMapOptions);
			// Index 0 makes the map the first child of the container, so the container's other
			// children draw on top of it.
			aMapContainer.AddView(m_aMapView, 0);
			// The MapView must receive OnCreate with the saved state before use, and GetMapAsync
			// later calls OnMapReady on this fragment.
			m_aMapView.OnCreate(aSavedInstanceState);
			m_aMapView.GetMapAsync(this);

			// The view starts in map mode, so the menu item offers the list.
			m_fMapView = true;
			m_aMapListMenuItem = m_aViewMenuHost.AddMenuItem(GetString(Resource.String.viewmap_listmenuitem), MENUID_LIST, Resource.Drawable.ic_menu_list, this);

			// Attach events
			m_aListView.ItemClick += ListView_ItemClick;
			m_aModelView.LocationsFound += ModelView_LocationsFound;
			m_aFilterRadioGroup.CheckedChange += FilterRadioGroup_CheckedChange;
			return aView;
		}

		public override void OnSaveInstanceState(Bundle aBundle)
		{
			base.OnSaveInstanceState(aBundle);

			// These fields are null once OnDestroyView has run, which is why both calls are
			// guarded.
			m_aMapView?.OnSaveInstanceState(aBundle);

			if (m_aModelView != null)
			{
				SetFilterBanks(aBundle, m_aModelView.FilterBanks);
			}
		}

		/// <summary>
		/// Each field is set to null after release, so later calls such as the forwarded OnDestroy
		/// or _UpdateLocation skip them.
		/// </summary>
		public override void OnDestroyView()
		{
			// Clean up
			if (m_aLocationManager != null)
			{
				m_aLocationManager.Dispose();
				m_aLocationManager = null;
			}

			if (m_aMapView != null)
			{
				// The MapView belongs to this view, so it is destroyed here, and the fragment's
				// own OnDestroy then finds it null.
				m_aMapView.OnDestroy();
				m_aMapView.Dispose();
				m_aMapView = null;
			}

			if (m_aModelView != null)
			{
				m_aModelView.LocationsFound -= ModelView_LocationsFound;
				m_aModelView.Dispose();
				m_aModelView = null;
			}

			if (m_aMap != null)
			{
				m_aMap.CameraIdle -= Map_CameraIdle;
				m_aMap.Dispose();
				m_aMap = null;
			}
	
			if (m_aFilterRadioGroup != null)
			{
				m_aFilterRadioGroup.CheckedChange -= FilterRadioGroup_CheckedChange;
				m_aFilterRadioGroup = null;
			}

			if (m_aListView != null)
			{
				m_aListView.ItemClick -= ListView_ItemClick;
				m_aListView = null;
			}
			m_aAdapter = null;

			base.OnDestroyView();
		}

		public bool OnMenuItemClick(IMenuItem aMenuItem)
		{
			int nItemID = aMenuItem.ItemId;

			// Other ids return false so the click can be handled elsewhere.
			if (nItemID == MENUID_LIST)
			{
				// Flip between list and map view
				_SwitchMapView(!m_fMapView);
				return true;
			}

			return false;
		}

		private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			int nPosition = e.Position;
			BankMapLocation aBankLocation = m_aAdapter.GetLocation(nPosition);
			// A null result means the position was out of range.
			if (aBankLocation != null)
			{
				double fLat = aBankLocation.Latitude;
				double fLng = aBankLocation.Longitude;

				// Search new bank locations
				m_aModelView.UpdateSearch(fLat, fLng);

				// Move map
				LatLng aLocation = new LatLng(fLat, fLng);
				CameraUpdate aCameraUpdate = CameraUpdateFactory.NewLatLngZoom(aLocation, ZOOM_MYLOCATION);
				// Before OnMapReady there is no map to move yet.
				m_aMap?.AnimateCamera(aCameraUpdate);

				// Switch to map view
				_SwitchMapView(true);
			}
		}

		public void OnMapReady(GoogleMap aGoogleMap)
		{
			m_aMap = aGoogleMap;
			m_aMap.SetIndoorEnabled(true);
			m_aMap.CameraIdle += Map_CameraIdle;

			// Keep the top 56dp of the map clear
			m_aMap.SetPadding(0, Bot.ScaleDP(m_aMapView.Context, 56), 0, 0);

			// Show whole Germany
			LatLng aGermany = new LatLng(LAT_GERMANY, LNG_GERMANY);
			CameraUpdate aCameraUpdate = CameraUpdateFactory.NewLatLngZoom(aGermany, ZOOM_GERMANY);
			// MoveCamera jumps without animation, and at zoom 5.6 the camera-idle search is
			// skipped because that is not above 10.
			m_aMap.MoveCamera(aCameraUpdate);

			// Below M the permission is granted at install time, so _MapStart runs straight away.
			if (Bot.AndroidMinVersion(BuildVersionCodes.M))
			{
				// Check if an implicit permission request is required
				if (!_GetLocationPermission())
				{
					// _MapStart then runs from OnRequestPermissionsResult once the user grants
					// access.
					return;
				}
			}

			_MapStart();
		}

		[Obsolete]
		public override void OnRequestPermissionsResult(int nRequestCode, string[] vsPermissions, Permission[] vnGrantResults)
		{
			// Only one permission is requested, so exactly one granted result is expected. On
			// denial _MapStart never runs, which means no location layer, no location manager and
			// none of the markers it adds.
			if (nRequestCode == REQUESTCODE_REQUESTPERMISSIONS
				&& vnGrantResults != null
				&& vnGrantResults.Length == 1
				&& vnGrantResults[0] == Permission.Granted)
			{
				_MapStart();
			}

			base.OnRequestPermissionsResult(nRequestCode, vsPermissions, vnGrantResults);
		}

		public void OnLocationChanged(Location aLocation)
		{
			// Live fixes animate the camera, though only the first fix moves it at all.
			_UpdateLocation(aLocation, true);
		}

		private void FilterRadioGroup_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
		{
			// BankMapLocations is read after the flag is set, so the map and the list both get
			// whatever set the model returns for the new filter. Clear removes every marker before
			// they are redrawn.
			m_aModelView.FilterBanks = e.CheckedId == Resource.Id.viewmap_filter_banks;

			// Update map and list
			BankMapLocation[] vLocations = m_aModelView.BankMapLocations;
			if (m_aMap != null)
			{
				m_aMap.Clear();
				_AddMarkers(vLocations);
			}
			m_aAdapter.SetLocations(vLocations);
		}

		private void Map_CameraIdle(object sender, EventArgs e)
		{
			// Search new bank locations
			CameraPosition aCameraPosition = m_aMap.CameraPosition;
			// The zoom must be strictly above 10: a stop at zoom 13 searches around the centre,
			// while one at 10 or below does nothing.
			if (aCameraPosition.Zoom > MINZOOM_ADDBANKLOCATIONS)
			{
				m_aModelView.UpdateSearch(aCameraPosition.Target.Latitude, aCameraPosition.Target.Longitude);
			}
		}

		/// <summary>
		/// Markers are added only for the newly reported locations and the old ones stay on the
		/// map, while the list is reloaded with the model's full set. A null list is ignored.
		/// </summary>
		private void ModelView_LocationsFound(object sender, BaseBankMapView.BankMapLocationEventArgs e)
		{
			if (e.Locations != null)
			{
				// Add marker for each location
				if (m_aMap != null)
				{
					_AddMarkers(e.Locations);
				}

				// Update list view
				m_aAdapter.SetLocations(m_aModelView.BankMapLocations);
			}
		}

		/// <summary>
		/// The menu item always offers the other mode, so in map mode it shows the list label and
		/// icon, and the reverse in list mode.
		/// </summary>
		private void _SwitchMapView(bool fMapView)
		{
			m_fMapView = fMapView;

			if (fMapView)
			{
				m_aListView.Visibility = ViewStates.Gone;
				m_aMapView.Visibility = ViewStates.Visible;
				m_aViewMenuHost.UpdateMenuItem(m_aMapListMenuItem, GetString(Resource.String.viewmap_listmenuitem), Resource.Drawable.ic_menu_list);
			}
			else
			{
				m_aListView.Visibility = ViewStates.Visible;
				m_aMapView.Visibility = ViewStates.Gone;
				m_aViewMenuHost.UpdateMenuItem(m_aMapListMenuItem, GetString(Resource.String.viewmap_mapmenuitem), Resource.Drawable.ic_menu_map);
			}
		}

		/// <summary>
		/// This needs m_aMap to be set and the permission granted. The last known location comes
		/// from the passive provider, which asks for no new fix, and GPS updates start only after
		/// that.
		/// </summary>
		private void _MapStart()
		{
			// Now that we have runtime location permissions we can show the location blob
			m_aMap.MyLocationEnabled = true;

			// Add markers to map
			_AddMarkers(m_aModelView.BankMapLocations);

			// Access Location_Service
			m_aLocationManager = Context.GetSystemService(Context.LocationService) as LocationManager;

			// Stat with last known location
			Location aLocation = m_aLocationManager.GetLastKnownLocation(LocationManager.PassiveProvider);
			// This is null when no provider has a cached fix.
			if (aLocation != null)
			{
				_UpdateLocation(aLocation, false);
			}

			_StartLocationUpdates();
		}

		/// <summary>
		/// The guard covers calls that arrive after OnDestroyView has cleared the fields or before
		/// the map is ready. Every fix updates the model and the list, but only the first one
		/// starts a search and moves the camera to zoom 13.
		/// </summary>
		private void _UpdateLocation(Location aLocation, bool fAnimate)
		{
			if (aLocation == null
				|| m_aModelView == null
				|| m_aAdapter == null
				|| m_aMap == null)
			{
				return;
			}

			double fLat = aLocation.Latitude;
			double fLng = aLocation.Longitude;

			// Update model and adapter with user's location
			m_aModelView.SetUserPosition(fLat, fLng);
			m_aAdapter.SetLocations(m_aModelView.BankMapLocations);

			if (!m_fGotInitialLocation)
			{
				m_fGotInitialLocation = true;

				// Search for bank locations
				m_aModelView.UpdateSearch(fLat, fLng);

				// No need to relocate map on every update
				CameraUpdate aCameraUpdate = CameraUpdateFactory.NewLatLngZoom(new LatLng(fLat, fLng), ZOOM_MYLOCATION);
				if (fAnimate)
				{
					m_aMap.AnimateCamera(aCameraUpdate);
				}
				else
				{
					m_aMap.MoveCamera(aCameraUpdate);
				}
			}
		}

		/// <summary>
		/// This adds one marker per location and removes none, so callers must check that m_aMap is
		/// set; the icon comes from the same helper the list rows use.
		/// </summary>
		private void _AddMarkers(BankMapLocation[] vLocations)
		{
			foreach (BankMapLocation aBankLocation in vLocations)
			{
				MarkerOptions aMarkOptions = new MarkerOptions();

				aMarkOptions.SetPosition(new LatLng(aBankLocation.Latitude, aBankLocation.Longitude));
				aMarkOptions.SetTitle(aBankLocation.ListPrimaryText);
				aMarkOptions.SetSnippet(aBankLocation.ListSecondaryText);

				int nResourceID = ViewMapListAdapter.GetLocationMarkerDrawableResID(aBankLocation.BankCode);
				aMarkOptions.SetIcon(BitmapDescriptorFactory.FromResource(nResourceID));

				m_aMap.AddMarker(aMarkOptions);
			}
		}

		/// <summary>
		/// Returns true when permission is already held. Otherwise it starts the asynchronous
		/// request and returns false, and the answer arrives in OnRequestPermissionsResult with
		/// request code 3.
		/// </summary>
		private bool _GetLocationPermission()
		{
			if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessFineLocation) != Permission.Granted)
			{
				string[] vsPermissions = new string[] { Android.Manifest.Permission.AccessFineLocation };
				RequestPermissions(vsPermissions, REQUESTCODE_REQUESTPERMISSIONS);
				return false;
			}

			return true;
		}

		private void _StartLocationUpdates()
		{
			if (m_aLocationManager != null)
			{
				// Uses the GPS provider with updates at most every 1000 ms and at least 5 m apart,
				// delivered on the main looper so OnLocationChanged can touch the UI.
				m_aLocationManager.RequestLocationUpdates(LocationManager.GpsProvider, 1000, 5f, this, Looper.MainLooper);
			}
		}

		private void _StopLocationUpdates()
		{
			if (m_aLocationManager != null)
			{
				m_aLocationManager.RemoveUpdates(this);
			}
		}

		/*--------------------------------------------------------
		 * Fragment events passed on to MapView
		 *------------------------------------------------------*/

		public override void OnCreate(Bundle aSavedInstanceState)
		{
			base.OnCreate(aSavedInstanceState);
			m_aMapView?.OnCreate(aSavedInstanceState);
		}

		public override void OnStart()
		{
			base.OnStart();
			m_aMapView?.OnStart();
		}

		// Callbacks here are (mostly) supposed only to pause the map rendering
		public override void OnResume()
		{
			base.OnResume();
			// m_aLocationManager stays null until _MapStart has run, so a resume before that
			// starts nothing.
			_StartLocationUpdates();
			m_aMapView?.OnResume();
		}

		public override void OnPause()
		{
			base.OnPause();
			// Stopping here keeps GPS off while the fragment is paused.
			_StopLocationUpdates();
			m_aMapView?.OnPause();
		}

		public override void OnStop()
		{
			base.OnStop();
			m_aMapView?.OnStop();
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			m_aMapView?.OnDestroy();
		}

		public override void OnLowMemory()
		{
			base.OnLowMemory();
			m_aMapView?.OnLowMemory();
		}

		/*--------------------------------------------------------
		 * ILocationListener members
		 *------------------------------------------------------*/

		public void OnProviderDisabled(string provider)
		{
			// Nothing to do here
		}

		public void OnProviderEnabled(string provider)
		{
			// Nothing to do here
		}

		public void OnStatusChanged(string provider, [Android.Runtime.GeneratedEnum] Availability status, Bundle extras)
		{
			// Nothing to do here
		}

		/*--------------------------------------------------------
		 * Private members
		 *------------------------------------------------------*/

		private BankMapView m_aModelView;
		private IViewMenu m_aViewMenuHost;

		private ListView m_aListView;
		private ViewMapListAdapter m_aAdapter;

		private RadioGroup m_aFilterRadioGroup;

		private MapView m_aMapView;
		private GoogleMap m_aMap;
		private LocationManager m_aLocationManager;

		private IMenuItem m_aMapListMenuItem;
		private bool m_fMapView;            // true: map, false: list
		/// <summary>
		/// Set by the first fix that reaches _UpdateLocation.
		/// </summary>
		private bool m_fGotInitialLocation;

		private const string NAME_FILTERBANKMARKERS = "m_aModelView.FilterBanks";

		/// <summary>
		/// Matched in OnRequestPermissionsResult.
		/// </summary>
		private const int REQUESTCODE_REQUESTPERMISSIONS = 3;

		// Toolbar menu
		private const int MENUID_LIST = 1;

		/// <summary>
		/// Zoom used when centring on the user or on a tapped list entry.
		/// </summary>
		private const float ZOOM_MYLOCATION = 13f;
		/// <summary>
		/// Camera stops at or below this zoom trigger no search.
		/// </summary>
		private const float MINZOOM_ADDBANKLOCATIONS = 10f;

		// Whole Germany
		private const double LAT_GERMANY = 51.16;
		private const double LNG_GERMANY = 10.45;

		private const float ZOOM_GERMANY = 5.6f;
	}
}
