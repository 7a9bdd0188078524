// Stand-in for the Android platform: Context and ContextWrapper. Files live in the device's data folder, system
// services are the device's stand-ins, activities start through the device's activity stack.
using System;
using System.IO;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.StandIn;

namespace Android.Content
{
	public enum FileCreationMode { Private = 0, WorldReadable = 1, WorldWriteable = 2, Append = 32768, MultiProcess = 4 }

	public abstract class Context : Java.Lang.Object
	{
		public const string AlarmService = "alarm";
		public const string AudioService = "audio";
		public const string BluetoothService = "bluetooth";
		public const string ClipboardService = "clipboard";
		public const string ConnectivityService = "connectivity";
		public const string InputMethodService = "input_method";
		public const string LayoutInflaterService = "layout_inflater";
		public const string LocationService = "location";
		public const string NotificationService = "notification";
		public const string VibratorService = "vibrator";
		public const string WindowService = "window";
		public const string PowerService = "power";
		public const string KeyguardService = "keyguard";
		public const string FingerprintService = "fingerprint";

		protected Context() { }
		protected Context(IntPtr pHandle, Android.Runtime.JniHandleOwnership nTransfer) { }

		Resources.Theme m_aTheme;

		public virtual Resources Resources => Resources.Device;
		public virtual Resources.Theme Theme => m_aTheme ?? (m_aTheme = Resources.NewTheme(ThemeName));
		internal virtual string ThemeName => null;
		public virtual void SetTheme(int nResId) => m_aTheme = Resources.NewTheme("@style/" + ResourceTable.NameOf("style", nResId));
		public virtual AssetManager Assets => AssetManager.Device;
		public virtual Context ApplicationContext => (Context)StandIn.Device.Application ?? this;
		public virtual ApplicationInfo ApplicationInfo => new ApplicationInfo { PackageName = PackageName };
		public virtual string PackageName => StandIn.Device.PackageName;
		public virtual PackageManager PackageManager => PackageManager.Device;
		public virtual ContentResolver ContentResolver => ContentResolver.Device;
		public virtual Android.OS.Looper MainLooper => Android.OS.Looper.MainLooper;

		public string GetString(int nResId) => Resources.GetString(nResId);
		public string GetString(int nResId, params Java.Lang.Object[] vArgs) => Resources.GetString(nResId, vArgs);
		public string GetText(int nResId) => Resources.GetText(nResId);
		public Java.Lang.ICharSequence GetTextFormatted(int nResId) => Resources.GetTextFormatted(nResId);
		public Android.Graphics.Drawables.Drawable GetDrawable(int nResId) => Resources.GetDrawable(nResId);
		public Android.Graphics.Color GetColor(int nResId) => Resources.GetColor(nResId);
		public ColorStateList GetColorStateList(int nResId) => Resources.GetColorStateList(nResId);

		public TypedArray ObtainStyledAttributes(int[] vAttrs) => Theme.ObtainStyledAttributes(vAttrs);
		public TypedArray ObtainStyledAttributes(int nStyle, int[] vAttrs) => Theme.ObtainStyledAttributes(nStyle, vAttrs);
		public TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet aSet, int[] vAttrs) => Theme.ObtainStyledAttributes(aSet, vAttrs, 0, 0);
		public TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet aSet, int[] vAttrs, int nDefStyleAttr, int nDefStyleRes) => Theme.ObtainStyledAttributes(aSet, vAttrs, nDefStyleAttr, nDefStyleRes);

		//---------------------------------------------------------------------
		// Files

		static Java.IO.File Folder(params string[] vsParts) => Android.OS.Environment.Folder(Path.Combine(StandIn.Device.DataDir, Path.Combine(vsParts)));

		public virtual Java.IO.File FilesDir => Folder("files");
		public virtual Java.IO.File CacheDir => Folder("cache");
		public virtual Java.IO.File NoBackupFilesDir => Folder("no_backup");
		public virtual Java.IO.File DataDir => Folder(".");
		public virtual Java.IO.File ExternalCacheDir => Folder("sdcard", "Android", "data", PackageName, "cache");
		public virtual Java.IO.File GetExternalFilesDir(string sType) => Folder("sdcard", "Android", "data", PackageName, "files", sType ?? "");
		public virtual Java.IO.File[] GetExternalFilesDirs(string sType) => new[] { GetExternalFilesDir(sType) };
		public virtual Java.IO.File GetDir(string sName, FileCreationMode nMode) => Folder("app_" + sName);
		public virtual Java.IO.File GetDatabasePath(string sName) => new Java.IO.File(Folder("databases"), sName);
		public virtual Stream OpenFileInput(string sName) => File.OpenRead(Path.Combine(FilesDir.Path, sName));
		public virtual Stream OpenFileOutput(string sName, FileCreationMode nMode) => new FileStream(Path.Combine(FilesDir.Path, sName), nMode == FileCreationMode.Append ? FileMode.Append : FileMode.Create);
		public virtual bool DeleteFile(string sName) => new Java.IO.File(FilesDir, sName).Delete();
		public virtual string[] FileList() => Array.ConvertAll(Directory.GetFiles(FilesDir.Path), Path.GetFileName);

		public virtual ISharedPreferences GetSharedPreferences(string sName, FileCreationMode nMode) => PreferenceStore.Get(sName);

		//---------------------------------------------------------------------
		// Services, activities, broadcasts, permissions

		public virtual Java.Lang.Object GetSystemService(string sName) => SystemServices.Get(this, sName);

		public virtual void StartActivity(Intent aIntent) => ActivityStack.Start(this, aIntent, -1, null);
		public virtual void StartActivity(Intent aIntent, Android.OS.Bundle aOptions) => ActivityStack.Start(this, aIntent, -1, null);
		public void StartActivity(Type tActivity) => StartActivity(new Intent(this, tActivity));

		public virtual void SendBroadcast(Intent aIntent) => StandIn.Device.Post(() => StandIn.Device.Broadcast(this, aIntent));

		public virtual Intent RegisterReceiver(BroadcastReceiver aReceiver, IntentFilter aFilter)
		{
			if (aReceiver != null)
				StandIn.Device.s_vReceivers.Add((aReceiver, aFilter, this));
			return null;
		}

		public virtual void UnregisterReceiver(BroadcastReceiver aReceiver)
		{
			if (StandIn.Device.s_vReceivers.RemoveAll(r => r.Item1 == aReceiver) == 0)
				throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + aReceiver);
		}

		public virtual ComponentName StartService(Intent aIntent) => Android.App.Service.Start(this, aIntent);
		public virtual ComponentName StartForegroundService(Intent aIntent) => Android.App.Service.Start(this, aIntent);
		public virtual bool StopService(Intent aIntent) => Android.App.Service.Stop(aIntent);

		// The user grants what the app asks for.
		public virtual Permission CheckSelfPermission(string sPermission) => Permission.Granted;
		public virtual Permission CheckCallingOrSelfPermission(string sPermission) => Permission.Granted;
		public virtual void GrantUriPermission(string sPackage, Android.Net.Uri aUri, ActivityFlags nFlags) { }
		public virtual void RevokeUriPermission(Android.Net.Uri aUri, ActivityFlags nFlags) { }

		public virtual Context CreateConfigurationContext(Configuration aConfig) => this;
	}

	public class ContextWrapper : Context
	{
		Context m_aBase;

		public ContextWrapper(Context aBase) { m_aBase = aBase; }
		protected ContextWrapper(IntPtr pHandle, Android.Runtime.JniHandleOwnership nTransfer) : base(pHandle, nTransfer) { }

		public Context BaseContext => m_aBase;
		protected virtual void AttachBaseContext(Context aBase) => m_aBase = aBase;
		internal void Attach(Context aBase) => AttachBaseContext(aBase);
	}
}

namespace Android.Views
{
	public class ContextThemeWrapper : Android.Content.ContextWrapper
	{
		public ContextThemeWrapper() : base(null) { }
		public ContextThemeWrapper(Android.Content.Context aBase, int nThemeResId) : base(aBase) { if (nThemeResId != 0) SetTheme(nThemeResId); }
		protected ContextThemeWrapper(IntPtr pHandle, Android.Runtime.JniHandleOwnership nTransfer) : base(pHandle, nTransfer) { }
	}
}
