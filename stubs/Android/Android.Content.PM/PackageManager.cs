// Stand-in for the Android platform: the package manager of a phone with a camera, Bluetooth LE and a fingerprint
// sensor, where only this app is installed.
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.Content;

namespace Android.Content.PM
{
	public enum Permission { Granted = 0 }
	public enum SignatureResult { Match = 0, UnknownPackage = -4 }
	[Flags] public enum PackageInfoFlags { MatchDefaultOnly = 65536 }
	public enum ComponentEnabledState { Enabled = 1, Disabled = 2 }
	[Flags] public enum ComponentEnableOption { DontKillApp = 1 }
	public enum ScreenOrientation { Portrait = 1 }

	[Flags]
	public enum ConfigChanges
	{
		Mcc = 0x1, Mnc = 0x2, Locale = 0x4, Touchscreen = 0x8, Keyboard = 0x10, KeyboardHidden = 0x20, Navigation = 0x40,
		Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800,
		Density = 0x1000, LayoutDirection = 0x2000, FontScale = 0x40000000
	}

	public class PackageItemInfo : Java.Lang.Object
	{
		public string Name { get; set; }
		public string PackageName { get; set; }
		public Java.Lang.ICharSequence NonLocalizedLabel { get; set; }
	}

	public class ApplicationInfo : PackageItemInfo
	{
	}

	public class ActivityInfo : PackageItemInfo
	{
	}

	public class ResolveInfo : Java.Lang.Object
	{
		public ActivityInfo ActivityInfo { get; set; }
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }
		public string VersionName { get; set; }
		public int VersionCode { get; set; }
		public ApplicationInfo ApplicationInfo { get; set; }
	}

	public abstract class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager Device = new DevicePackageManager();

		public const string FeatureCamera = "android.hardware.camera";
		public const string FeatureCameraAny = "android.hardware.camera.any";
		public const string FeatureCameraAutofocus = "android.hardware.camera.autofocus";
		public const string FeatureBluetooth = "android.hardware.bluetooth";
		public const string FeatureBluetoothLe = "android.hardware.bluetooth_le";
		public const string FeatureFingerprint = "android.hardware.fingerprint";
		public const string FeatureFace = "android.hardware.biometrics.face";
		public const string FeatureIris = "android.hardware.biometrics.iris";
		public const string FeatureLocation = "android.hardware.location";

		static readonly string[] s_vsFeatures = { FeatureCamera, FeatureCameraAny, FeatureCameraAutofocus, FeatureBluetooth, FeatureBluetoothLe, FeatureFingerprint, FeatureLocation };
		readonly Dictionary<string, ComponentEnabledState> m_vComponentStates = new Dictionary<string, ComponentEnabledState>();

		public bool HasSystemFeature(string sFeature) => Array.IndexOf(s_vsFeatures, sFeature) >= 0;

		public PackageInfo GetPackageInfo(string sPackage, PackageInfoFlags nFlags)
		{
			if (sPackage != StandIn.Device.PackageName)
				throw new NameNotFoundException(sPackage);
			var aAssembly = StandIn.Device.Application?.GetType().Assembly ?? StandIn.ResourceTable.AppAssembly ?? Assembly.GetEntryAssembly();
			var aVersion = aAssembly?.GetName().Version ?? new Version(1, 0);
			return new PackageInfo
			{
				PackageName = sPackage,
				VersionName = aVersion.ToString(3),
				VersionCode = aVersion.Major * 10000 + aVersion.Minor * 100 + aVersion.Build,
				// The label as the app's manifest gives it in plain text: the [Application] Label, else the app's name.
				ApplicationInfo = new ApplicationInfo { PackageName = sPackage, NonLocalizedLabel = new Java.Lang.String(
					StandIn.Device.Application?.GetType().GetCustomAttribute<Android.App.ApplicationAttribute>()?.Label ?? aAssembly?.GetName().Name ?? sPackage) }
			};
		}

		public PackageInfo GetPackageInfo(string sPackage, int nFlags) => GetPackageInfo(sPackage, (PackageInfoFlags)nFlags);

		public SignatureResult CheckSignatures(string sPackage1, string sPackage2) => sPackage1 == sPackage2 ? SignatureResult.Match : SignatureResult.UnknownPackage;

		// The camera app answers ACTION_IMAGE_CAPTURE; other intents find the device's own handlers.
		public IList<ResolveInfo> QueryIntentActivities(Intent aIntent, PackageInfoFlags nFlags)
		{
			var vResult = new List<ResolveInfo>();
			var aName = aIntent.ResolveActivity(this);
			if (aName != null)
				vResult.Add(new ResolveInfo { ActivityInfo = new ActivityInfo { Name = aName.ClassName, PackageName = aName.PackageName } });
			return vResult;
		}

		public Intent GetLaunchIntentForPackage(string sPackage)
		{
			if (sPackage != StandIn.Device.PackageName)
				return null;
			var tLauncher = Android.App.ActivityStack.FindLauncher(StandIn.ResourceTable.AppAssembly ?? StandIn.Device.Application?.GetType().Assembly);
			return tLauncher == null ? null : new Intent(Intent.ActionMain) { ComponentType = tLauncher }.AddCategory(Intent.CategoryLauncher);
		}

		public void SetComponentEnabledSetting(ComponentName aName, ComponentEnabledState nState, ComponentEnableOption nFlags) => m_vComponentStates[aName.ClassName] = nState;

		public class NameNotFoundException : Java.Lang.Exception
		{
			public NameNotFoundException(string sName) : base(sName) { }
		}

		sealed class DevicePackageManager : PackageManager { }
	}
}
