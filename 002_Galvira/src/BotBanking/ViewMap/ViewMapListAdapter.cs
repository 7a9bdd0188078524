/*
 * Supplies list rows from an array of BankMapLocation replaced through SetLocations, each row
 * showing a marker icon, two lines of text and a distance. The static marker lookup is also used
 * by the fragment for map markers, so the map and the list use the same icons. Every index access
 * is bounds-checked, and a null array counts as empty.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Galvira.FinModel;
using Galvira.BotUtil;

namespace Galvira.BotBanking.ViewMap
{
	public class ViewMapListAdapter : BaseAdapter
	{
		/*--------------------------------------------------------
		 *  ViewMapListAdapter static methods
		 *------------------------------------------------------*/

		public static int GetLocationMarkerDrawableResID(string sBankCode)
		{
			// Two bank codes have their own marker drawables, and any other code, null included,
			// gets the default marker.
			switch (sBankCode)
			{
				case "30060601":
					{
						return Resource.Drawable.marker_tellalix;
					}

				case "43060967":
					{
						return Resource.Drawable.marker_brirodor;
					}
			}
			return Resource.Drawable.marker_vr;
		}

		/*--------------------------------------------------------
		 * ListView.Adapter members
		 *------------------------------------------------------*/

		public override int Count
		{
			get
			{
				if (m_vLocations == null) return 0;
				return m_vLocations.Length;
			}
		}

		/// <summary>
		/// Always returns null; callers use GetLocation for the typed object.
		/// </summary>
		public override Java.Lang.Object GetItem(int nPosition)
		{
			// Not used, use GetLocation() instead
			return null;
		}

		public override long GetItemId(int nPosition)
		{
			if (m_vLocations != null && nPosition >= 0 && nPosition < m_vLocations.Length)
			{
				// The location's ID is the row id, and 0 is returned for out-of-range positions.
				return m_vLocations[nPosition].ID;
			}
			return 0;
		}

		public override bool HasStableIds
		{
			// This tells the ListView that the id from GetItemId stays with the same location
			// across data changes.
			get { return true; }
		}

		public override View GetView(int nPosition, View aView, ViewGroup aParentView)
		{
			if (aView == null)
			{
				// A recycled row is reused and a new row is inflated only when none is given;
				// out-of-range positions return it unfilled.
				aView = Bot.Inflate(aParentView, Resource.Layout.viewmap_listitem);
			}

			// Check Adapter ready and location at position
			if (m_vLocations != null && nPosition >= 0 && nPosition < m_vLocations.Length)
			{
				BankMapLocation aLocation = m_vLocations[nPosition];

				// Get views
				ImageView aMarkerView = aView.FindViewById<ImageView>(Android.Resource.Id.Icon);
				TextView aTextView1 = aView.FindViewById<TextView>(Android.Resource.Id.Text1);
				TextView aTextView2 = aView.FindViewById<TextView>(Android.Resource.Id.Text2);
				TextView aDistanceView = aView.FindViewById<TextView>(Resource.Id.viewmap_distance);

				// Populate controls
				aMarkerView.SetImageResource(GetLocationMarkerDrawableResID(aLocation.BankCode));
				aTextView1.Text = aLocation.ListPrimaryText;
				aTextView2.Text = aLocation.ListSecondaryText;
				aDistanceView.Text = aLocation.DistanceDisplayString;
			}

			return aView;
		}

		public void SetLocations(BankMapLocation[] vLocations)
		{
			// The array reference is kept as given, and NotifyDataSetChanged makes the ListView
			// rebuild its rows.
			m_vLocations = vLocations;
			NotifyDataSetChanged();
		}

		public BankMapLocation GetLocation(int nPosition)
		{
			// The same bounds check as GetItemId, returning null instead of 0.
			if (m_vLocations != null && nPosition >= 0 && nPosition < m_vLocations.Length)
			{
				return m_vLocations[nPosition];
			}
			return null;
		}

		// Private members
		private BankMapLocation[] m_vLocations;
	}
}
