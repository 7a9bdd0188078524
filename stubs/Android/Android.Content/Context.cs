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
	public enum FileCreationMode { Private = 0 }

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
		public const string WindowService = "window";

		protected Context() { }
		protected Context(IntPtr pHandle, Android.Runtime.JniHandleOwnership nTransfer) { }

		Resources.Theme m_aTheme;

		public virtual Resources Resources => Resources.Device;
		public virtual Resources.Theme Theme => m_aTheme ?? (m_aTheme = Resources.NewTheme(ThemeName));
		internal virtual string ThemeName => null;
		public virtual AssetManager Assets => AssetManager.Device;
		public virtual Context ApplicationContext => (Context)StandIn.Device.Application ?? this;
		public virtual string PackageName => StandIn.Device.PackageName;
		public virtual PackageManager PackageManager => PackageManager.Device;
		public virtual ContentResolver ContentResolver => ContentResolver.Device;

		public string GetString(int nResId) => Resources.GetString(nResId);
		public Android.Graphics.Drawables.Drawable GetDrawable(int nResId) => Resources.GetDrawable(nResId);

		public TypedArray ObtainStyledAttributes(int[] vAttrs) => Theme.ObtainStyledAttributes(vAttrs);
		public TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet aSet, int[] vAttrs) => Theme.ObtainStyledAttributes(aSet, vAttrs, 0, 0);

		//---------------------------------------------------------------------
		// Files

		static Java.IO.File Folder(params string[] vsParts) => Android.OS.Environment.Folder(Path.Combine(StandIn.Device.DataDir, Path.Combine(vsParts)));

		public virtual Java.IO.File FilesDir => Folder("files");
		public virtual Java.IO.File CacheDir => Folder("cache");

		public virtual ISharedPreferences GetSharedPreferences(string sName, FileCreationMode nMode) => PreferenceStore.Get(sName);

		//---------------------------------------------------------------------
		// Services, activities, broadcasts, permissions

		public virtual Java.Lang.Object GetSystemService(string sName) => SystemServices.Get(this, sName);

		public virtual void StartActivity(Intent aIntent) => ActivityStack.Start(this, aIntent, -1, null);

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

		// The user grants what the app asks for.
		public virtual Permission CheckSelfPermission(string sPermission) => Permission.Granted;
		public virtual void GrantUriPermission(string sPackage, Android.Net.Uri aUri, ActivityFlags nFlags) { }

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
	}
}
