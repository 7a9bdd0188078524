// Stand-in for the Android platform: Build (a current Android phone) and the shared storage folders.
using System;
using System.IO;
using Android.StandIn;

namespace Android.OS
{
	public enum BuildVersionCodes
	{
		Base = 1, Base11 = 2, Cupcake = 3, Donut = 4, Eclair = 5, Eclair01 = 6, EclairMr1 = 7, Froyo = 8, Gingerbread = 9,
		GingerbreadMr1 = 10, Honeycomb = 11, HoneycombMr1 = 12, HoneycombMr2 = 13, IceCreamSandwich = 14, IceCreamSandwichMr1 = 15,
		JellyBean = 16, JellyBeanMr1 = 17, JellyBeanMr2 = 18, Kitkat = 19, KitkatWatch = 20, Lollipop = 21, LollipopMr1 = 22,
		M = 23, N = 24, NMr1 = 25, O = 26, OMr1 = 27, P = 28, Q = 29, R = 30, S = 31, SV2 = 32, Tiramisu = 33, UpsideDownCake = 34,
		CurDevelopment = 10000
	}

	public sealed class Build : Java.Lang.Object
	{
		public static string Manufacturer => "Generic";
		public static string Model => "Stand-in";
		public static string Brand => "generic";
		public static string Device => "standin";
		public static string Product => "standin";
		public static string Hardware => "standin";
		public static string Serial => "unknown";

		public sealed class VERSION : Java.Lang.Object
		{
			public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
			public static string Release => "14";
			public static string Sdk => "34";
			public static string Incremental => "1";
		}
	}

	public class Environment : Java.Lang.Object
	{
		public const string MediaMounted = "mounted";
		public static string DirectoryDocuments => "Documents";
		public static string DirectoryDownloads => "Download";
		public static string DirectoryPictures => "Pictures";
		public static string DirectoryDcim => "DCIM";

		/// <summary>The shared storage: the folder "sdcard" in the app's data folder.</summary>
		public static Java.IO.File ExternalStorageDirectory => Folder(Path.Combine(StandIn.Device.DataDir, "sdcard"));
		public static string ExternalStorageState => MediaMounted;
		public static Java.IO.File DataDirectory => Folder(StandIn.Device.DataDir);
		public static Java.IO.File GetExternalStoragePublicDirectory(string sType) => Folder(Path.Combine(ExternalStorageDirectory.Path, sType));

		internal static Java.IO.File Folder(string sPath)
		{
			Directory.CreateDirectory(sPath);
			return new Java.IO.File(sPath);
		}
	}
}
