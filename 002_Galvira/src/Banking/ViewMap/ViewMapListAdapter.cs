/*
 * Backs the location list with an array of BankMapLocation, which the fragment replaces through
 * SetLocations whenever the model changes. Each replacement tells the list to rebind. Each row is
 * recycled where possible and shows a marker icon, two text lines and a distance. Lookups with a
 * null array or an out-of-range position give null, 0 or an unchanged row instead of throwing. The
 * static icon lookup is shared with the map, so a bank's marker and list icon match.
 */
using System;

using Android.App;
using Android.Runtime;
using Android.Widget;
using Android.Views;

using Galvira.FinModel;
using Galvira.BotUtil;

namespace Galvira.Banking.ViewMap
{
	//===========================================================
	// class ViewMapListAdapter
	//===========================================================

	public class ViewMapListAdapter : BaseAdapter
	{
		/// <summary>
		/// The array reference is stored as given; it is null until the first SetLocations call.
		/// </summary>
		BankMapLocation[] m_vLocations;
		
		//-----------------------------------------------------------

		public static int GetLocationMarkerDrawableResID (String sBankCode)
		{
			// A null or unmatched bank code falls back to marker_vr; only the two listed codes get
			// their own drawables.
			if (sBankCode != null) {
				switch (sBankCode) {
					case "30060601":
						return Resource.Drawable.marker_tellalix;
							
					case "43060967":
						return Resource.Drawable.marker_brirodor;
				}
			}
		
			return Resource.Drawable.marker_vr;
		}
		
		//----------------------------------------------------------
		
		public void SetLocations (BankMapLocation[] vLocations)
		{
			m_vLocations = vLocations;
			// Makes the list call Count and GetView again for the new array.
			NotifyDataSetChanged ();
		}
		
		//-----------------------------------------------------------
		
		public BankMapLocation GetLocation (int nPosition)
		{
			if ((m_vLocations != null) && (nPosition >= 0) && (nPosition < m_vLocations.Length)) {
				return m_vLocations[nPosition];
			}
			return null;
		}

		//-----------------------------------------------------------

		public override int Count
		{
			get {
				if (m_vLocations == null) {
					return 0;
				}

				return m_vLocations.Length;
			}
		}

		//-----------------------------------------------------------

		public override Java.Lang.Object GetItem(int nPosition)
		{
			// Always null; the fragment uses GetLocation to reach the entry behind a row.
			return null;
		}

		//-----------------------------------------------------------

		public override long GetItemId(int nPosition)
		{
			if ((m_vLocations != null) && (nPosition >= 0) && (nPosition < m_vLocations.Length)) {
				// The location's ID serves as the row id, which HasStableIds promises stays with
				// the same entry across updates.
				return m_vLocations[nPosition].ID;
			}
			return 0;
		}
		
		//-----------------------------------------------------------

		public override bool HasStableIds
		{
			get {
				return true;
			}
		}

		//-----------------------------------------------------------

		public override View GetView (int nPosition, View aView, ViewGroup aParentView)
		{
			// A recycled row is reused, and a new one is inflated only when none is supplied.
			if (aView == null) {
				aView = Bot.Inflate (aParentView, Resource.Layout.viewmap_listitem);
			}
			
			// For an out-of-range position, the row is returned as is, so a recycled row keeps its
			// old contents.
			if ((m_vLocations != null) && (nPosition >= 0) && (nPosition < m_vLocations.Length)) {
				BankMapLocation aLocation = m_vLocations[nPosition];
				
				ImageView aIconView = aView.FindViewById<ImageView> (Android.Resource.Id.Icon);
				TextView aPrimaryTextView = aView.FindViewById<TextView> (Android.Resource.Id.Text1);
				TextView aSecondaryTextView = aView.FindViewById<TextView> (Android.Resource.Id.Text2);
				TextView aDistanceView = aView.FindViewById<TextView> (Resource.Id.viewmap_distance);

				int nIconResID = ViewMapListAdapter.GetLocationMarkerDrawableResID (aLocation.BankCode);
				aIconView.SetImageResource (nIconResID);

				aPrimaryTextView.Text = aLocation.ListPrimaryText;
				aSecondaryTextView.Text = aLocation.ListSecondaryText;
				aDistanceView.Text = aLocation.DistanceDisplayString;
			}
			
			return aView;
		}
	}
}
