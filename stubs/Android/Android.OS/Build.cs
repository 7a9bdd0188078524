// Stand-in for the Android platform: Build (a current Android phone) and the shared storage folders.
using System;
using System.IO;
using Android.StandIn;

namespace Android.OS
{
	public enum BuildVersionCodes
	{
		Honeycomb = 11,
		JellyBean = 16, JellyBeanMr1 = 17, JellyBeanMr2 = 18, Kitkat = 19, KitkatWatch = 20, Lollipop = 21, LollipopMr1 = 22,
		M = 23, N = 24, NMr1 = 25, O = 26, OMr1 = 27, P = 28, Q = 29, R = 30, S = 31, UpsideDownCake = 34
	}

	public sealed class Build : Java.Lang.Object
	{
		public sealed class VERSION : Java.Lang.Object
		{
			public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
			public static string Release => "14";
		}
	}

	public class Environment : Java.Lang.Object
	{
		public static string DirectoryDocuments => "Documents";
		public static string DirectoryDownloads => "Download";

		/// <summary>The shared storage: the folder "sdcard" in the app's data folder.</summary>
		public static Java.IO.File ExternalStorageDirectory => Folder(Path.Combine(StandIn.Device.DataDir, "sdcard"));
		public static Java.IO.File GetExternalStoragePublicDirectory(string sType) => Folder(Path.Combine(ExternalStorageDirectory.Path, sType));

		internal static Java.IO.File Folder(string sPath)
		{
			Directory.CreateDirectory(sPath);
			return new Java.IO.File(sPath);
		}
	}
}
