using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Galvira.AppBase;
using Galvira.Json;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.BankMapLocation

	/// <summary>
	/// A bank branch or cash machine on the map: where it is, whose it is and how far away.
	/// </summary>
	public class BankMapLocation
	{
		public long ID { get; set; }
		public string BankCode { get; set; }
		public string Name { get; set; }
		public string Address { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public bool IsATM { get; set; }

		/// <summary>
		/// Distance from the user in km; negative while the user's position is unknown.
		/// </summary>
		public double Distance { get; set; } = -1;

		public string ListPrimaryText
		{
			get { return Name; }
		}

		public string ListSecondaryText
		{
			get { return Address; }
		}

		public string DistanceDisplayString
		{
			get { return Distance < 0 ? "" : Distance.ToString("0.0", CultureInfo.CurrentCulture) + " km"; }
		}
	}

	/////////////////////////////////////////////////////////////////////////
	// FinModel.BaseBankMapView

	/// <summary>
	/// The locations the map shows: those found near the places searched, banks or cash machines
	/// as the filter says, nearest to the user first.
	/// </summary>
	public class BaseBankMapView : IDisposable
	{
		/// <summary>
		/// How far from a searched place locations are found.
		/// </summary>
		public const double SEARCHRADIUSKM = 10;

		public class BankMapLocationEventArgs : EventArgs
		{
			public BankMapLocationEventArgs(BankMapLocation[] vLocations)
			{
				Locations = vLocations;
			}

			public BankMapLocation[] Locations { get; private set; }
		}

		protected List<BankMapLocation> m_vKnownLocations = new List<BankMapLocation>();
		protected List<BankMapLocation> m_vFoundLocations = new List<BankMapLocation>();
		private bool m_fHaveUserPosition;
		private double m_fUserLat;
		private double m_fUserLng;

		public event EventHandler<BankMapLocationEventArgs> LocationsFound;

		/// <summary>
		/// True shows bank branches, false cash machines.
		/// </summary>
		public bool FilterBanks { get; set; }

		/// <summary>
		/// The found locations that pass the filter, nearest first.
		/// </summary>
		public BankMapLocation[] BankMapLocations
		{
			get
			{
				List<BankMapLocation> vLocations = m_vFoundLocations.FindAll(l => l.IsATM != FilterBanks);
				if (m_fHaveUserPosition)
					vLocations.Sort((a, b) => a.Distance.CompareTo(b.Distance));
				return vLocations.ToArray();
			}
		}

		/// <summary>
		/// The user's position: the distances are measured from it.
		/// </summary>
		public void SetUserPosition(double fLat, double fLng)
		{
			m_fHaveUserPosition = true;
			m_fUserLat = fLat;
			m_fUserLng = fLng;
			foreach (BankMapLocation aLocation in m_vKnownLocations)
				aLocation.Distance = GetDistance(fLat, fLng, aLocation.Latitude, aLocation.Longitude);
		}

		/// <summary>
		/// Finds the locations near the place not found before; LocationsFound tells of them.
		/// </summary>
		public void UpdateSearch(double fLat, double fLng)
		{
			List<BankMapLocation> vNew = new List<BankMapLocation>();
			foreach (BankMapLocation aLocation in m_vKnownLocations)
			{
				if (!m_vFoundLocations.Contains(aLocation)
					&& GetDistance(fLat, fLng, aLocation.Latitude, aLocation.Longitude) <= SEARCHRADIUSKM)
				{
					vNew.Add(aLocation);
				}
			}
			if (vNew.Count > 0)
			{
				m_vFoundLocations.AddRange(vNew);
				LocationsFound?.Invoke(this, new BankMapLocationEventArgs(vNew.ToArray()));
			}
		}

		/// <summary>
		/// Great circle distance in km.
		/// </summary>
		public static double GetDistance(double fLat1, double fLng1, double fLat2, double fLng2)
		{
			double fToRad = Math.PI / 180;
			double fDLat = (fLat2 - fLat1) * fToRad;
			double fDLng = (fLng2 - fLng1) * fToRad;
			double a = Math.Sin(fDLat / 2) * Math.Sin(fDLat / 2)
				+ Math.Cos(fLat1 * fToRad) * Math.Cos(fLat2 * fToRad) * Math.Sin(fDLng / 2) * Math.Sin(fDLng / 2);
			return 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
		}

		public virtual void Dispose()
		{
			LocationsFound = null;
			m_vKnownLocations.Clear();
			m_vFoundLocations.Clear();
		}
	}

	/////////////////////////////////////////////////////////////////////////
	// FinModel.BankMapView

	/// <summary>
	/// The map's locations, read from a JSON asset (an array of objects with ID, BankCode, Name,
	/// Address, Latitude, Longitude and IsATM).
	/// </summary>
	public class BankMapView : BaseBankMapView
	{
		/// <summary>
		/// Reads the locations of the asset; with fFound they are all found at once, else each
		/// when a search near it is made.
		/// </summary>
		public void LoadAssetLocations(string sAssetName, bool fFound)
		{
			using (Stream aStream = App.Singleton.OpenAsset(sAssetName))
			{
				if (aStream == null)
					return;
				JsonValue aJson = JsonValue.Parse(new StreamReader(aStream).ReadToEnd());
				foreach (JsonValue aItem in aJson.ValueAsArray)
				{
					BankMapLocation aLocation = new BankMapLocation();
					aLocation.ID = (long)aItem["ID"];
					aLocation.BankCode = aItem["BankCode"];
					aLocation.Name = aItem["Name"];
					aLocation.Address = aItem["Address"];
					aLocation.Latitude = (double)aItem["Latitude"];
					aLocation.Longitude = (double)aItem["Longitude"];
					aLocation.IsATM = aItem["IsATM"];
					m_vKnownLocations.Add(aLocation);
					if (fFound)
						m_vFoundLocations.Add(aLocation);
				}
			}
		}
	}
}
