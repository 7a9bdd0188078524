// Stand-in for the Android platform: Intent, IntentFilter, ComponentName and BroadcastReceiver.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
	[Flags]
	public enum ActivityFlags
	{
		GrantReadUriPermission = 0x1, GrantWriteUriPermission = 0x2, FromBackground = 0x4, NoHistory = 0x40000000,
		SingleTop = 0x20000000, NewTask = 0x10000000, ClearTop = 0x4000000,
		ExcludeFromRecents = 0x800000, ClearTask = 0x8000
	}

	public class Intent : Java.Lang.Object, IParcelable
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionPick = "android.intent.action.PICK";
		public const string ActionDial = "android.intent.action.DIAL";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionSendto = "android.intent.action.SENDTO";
		public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
		public const string ActionCreateDocument = "android.intent.action.CREATE_DOCUMENT";
		public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
		public const string CategoryLauncher = "android.intent.category.LAUNCHER";
		public const string CategoryOpenable = "android.intent.category.OPENABLE";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraTitle = "android.intent.extra.TITLE";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";
		public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";

		Bundle m_aExtras;
		readonly List<string> m_vCategories = new List<string>();

		public Intent() { }
		public Intent(string sAction) { Action = sAction; }
		public Intent(string sAction, Android.Net.Uri aUri) { Action = sAction; Data = aUri; }
		public Intent(Context aContext, Type tComponent) { ComponentType = tComponent; }
		public Intent(Intent aOther)
		{
			Action = aOther.Action;
			Data = aOther.Data;
			Type = aOther.Type;
			Flags = aOther.Flags;
			ComponentType = aOther.ComponentType;
			ClipData = aOther.ClipData;
			m_vCategories.AddRange(aOther.m_vCategories);
			if (aOther.m_aExtras != null) m_aExtras = new Bundle(aOther.m_aExtras);
		}

		/// <summary>The class an explicit intent names.</summary>
		public Type ComponentType { get; set; }
		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public string Type { get; set; }
		public ActivityFlags Flags { get; set; }
		public ClipData ClipData { get; set; }
		public ComponentName Component
		{
			get => ComponentType == null ? null : new ComponentName(Android.StandIn.Device.PackageName, ComponentType.FullName) { Type = ComponentType };
			set => ComponentType = value?.Type;
		}

		Bundle ExtrasForWrite => m_aExtras ?? (m_aExtras = new Bundle());

		public Intent SetAction(string sAction) { Action = sAction; return this; }
		public Intent SetData(Android.Net.Uri aUri) { Data = aUri; return this; }
		public Intent SetType(string sType) { Type = sType; return this; }
		public Intent SetDataAndType(Android.Net.Uri aUri, string sType) { Data = aUri; Type = sType; return this; }
		public Intent SetFlags(ActivityFlags nFlags) { Flags = nFlags; return this; }
		public Intent AddFlags(ActivityFlags nFlags) { Flags |= nFlags; return this; }
		public Intent AddCategory(string sCategory) { m_vCategories.Add(sCategory); return this; }

		Intent Put(string sName, object o) { ExtrasForWrite.PutRaw(sName, o); return this; }
		public Intent PutExtra(string sName, string s) => Put(sName, s);
		public Intent PutExtra(string sName, int n) => Put(sName, n);
		public Intent PutExtra(string sName, bool f) => Put(sName, f);
		public Intent PutExtra(string sName, string[] vs) => Put(sName, vs);
		public Intent PutExtra(string sName, int[] vn) => Put(sName, vn);
		public Intent PutExtra(string sName, IParcelable a) => Put(sName, a);
		public Intent PutParcelableArrayListExtra(string sName, IList<IParcelable> v) => Put(sName, v);

		T Get<T>(string sName, T tDefault) => m_aExtras?.GetRaw(sName) is T t ? t : tDefault;
		public string GetStringExtra(string sName) => Get<string>(sName, null);
		public int GetIntExtra(string sName, int nDefault) => Get(sName, nDefault);
		public int[] GetIntArrayExtra(string sName) => Get<int[]>(sName, null);
		public Java.Lang.Object GetParcelableExtra(string sName) => Get<Java.Lang.Object>(sName, null);

		// The device has viewers, a share sheet, a document picker and a camera; other apps are not installed.
		public ComponentName ResolveActivity(PM.PackageManager aManager)
		{
			if (ComponentType != null)
				return Component;
			return Array.IndexOf(DeviceActions, Action) >= 0 ? new ComponentName("android", Action) : null;
		}

		internal static readonly string[] DeviceActions = { ActionView, ActionSend, ActionSendMultiple, ActionSendto, ActionChooser, ActionDial, ActionGetContent, ActionOpenDocument, ActionCreateDocument, ActionPick, Android.Provider.MediaStore.ActionImageCapture };

		public static Intent CreateChooser(Intent aTarget, string sTitle)
		{
			var aIntent = new Intent(ActionChooser);
			aIntent.PutExtra(ExtraIntent, aTarget);
			aIntent.PutExtra(ExtraTitle, sTitle);
			return aIntent;
		}

		public override string ToString() => "Intent { " + (Action != null ? "act=" + Action + " " : "") + (Data != null ? "dat=" + Data + " " : "") + (ComponentType != null ? "cmp=" + ComponentType.Name + " " : "") + "}";
	}

	public class IntentFilter : Java.Lang.Object
	{
		readonly List<string> m_vActions = new List<string>();
		public IntentFilter() { }
		public IntentFilter(string sAction) { m_vActions.Add(sAction); }
		internal bool Matches(Intent aIntent) => aIntent.Action != null && m_vActions.Contains(aIntent.Action);
	}

	public sealed class ComponentName : Java.Lang.Object
	{
		public ComponentName(string sPackage, string sClass) { PackageName = sPackage; ClassName = sClass; }
		public ComponentName(Context aContext, Java.Lang.Class aClass) : this(Android.StandIn.Device.PackageName, aClass.Name) { Type = aClass.Type; }
		public ComponentName(Context aContext, Type tClass) : this(Android.StandIn.Device.PackageName, tClass.FullName) { Type = tClass; }
		public string PackageName { get; }
		public string ClassName { get; }
		internal Type Type { get; set; }
		public override bool Equals(object o) => o is ComponentName c && c.PackageName == PackageName && c.ClassName == ClassName;
		public override int GetHashCode() => (ClassName ?? "").GetHashCode();
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		protected BroadcastReceiver() { }
		public abstract void OnReceive(Context aContext, Intent aIntent);
	}

	public class ActivityNotFoundException : Java.Lang.RuntimeException
	{
		public ActivityNotFoundException() { }
		public ActivityNotFoundException(string sMessage) : base(sMessage) { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
		public bool Enabled { get; set; }
		public bool Exported { get; set; }
		public string Name { get; set; }
	}
}
