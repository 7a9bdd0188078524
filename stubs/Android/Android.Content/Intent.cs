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
		SingleTop = 0x20000000, NewTask = 0x10000000, MultipleTask = 0x8000000, ClearTop = 0x4000000, ForwardResult = 0x2000000,
		ExcludeFromRecents = 0x800000, BroughtToFront = 0x400000, ReorderToFront = 0x20000, NoAnimation = 0x10000, ClearTask = 0x8000
	}

	public class Intent : Java.Lang.Object, IParcelable
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionEdit = "android.intent.action.EDIT";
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
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string CategoryLauncher = "android.intent.category.LAUNCHER";
		public const string CategoryOpenable = "android.intent.category.OPENABLE";
		public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraTitle = "android.intent.extra.TITLE";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";
		public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
		public const string ExtraLocalOnly = "android.intent.extra.LOCAL_ONLY";

		Bundle m_aExtras;
		readonly List<string> m_vCategories = new List<string>();

		public Intent() { }
		public Intent(string sAction) { Action = sAction; }
		public Intent(string sAction, Android.Net.Uri aUri) { Action = sAction; Data = aUri; }
		public Intent(Context aContext, Type tComponent) { ComponentType = tComponent; }
		public Intent(Context aContext, Java.Lang.Class aClass) { ComponentType = aClass.Type; }
		public Intent(string sAction, Android.Net.Uri aUri, Context aContext, Type tComponent) { Action = sAction; Data = aUri; ComponentType = tComponent; }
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
		public string DataString => Data?.ToString();
		public string Type { get; set; }
		public ActivityFlags Flags { get; set; }
		public ClipData ClipData { get; set; }
		public ICollection<string> Categories => m_vCategories;
		public Bundle Extras => m_aExtras;
		public string Package { get; private set; }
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
		public Intent SetClass(Context aContext, Type tComponent) { ComponentType = tComponent; return this; }
		public Intent SetComponent(ComponentName aName) { Component = aName; return this; }
		public Intent SetPackage(string sPackage) { Package = sPackage; return this; }
		public Intent SetClipData(ClipData aClip) { ClipData = aClip; return this; }
		public bool HasExtra(string sName) => m_aExtras != null && m_aExtras.ContainsKey(sName);
		public void RemoveExtra(string sName) => m_aExtras?.Remove(sName);
		public Intent PutExtras(Bundle aExtras) { ExtrasForWrite.PutAll(aExtras); return this; }
		public Intent PutExtras(Intent aOther) { if (aOther.m_aExtras != null) ExtrasForWrite.PutAll(aOther.m_aExtras); return this; }

		Intent Put(string sName, object o) { ExtrasForWrite.PutRaw(sName, o); return this; }
		public Intent PutExtra(string sName, string s) => Put(sName, s);
		public Intent PutExtra(string sName, int n) => Put(sName, n);
		public Intent PutExtra(string sName, long n) => Put(sName, n);
		public Intent PutExtra(string sName, bool f) => Put(sName, f);
		public Intent PutExtra(string sName, double d) => Put(sName, d);
		public Intent PutExtra(string sName, float f) => Put(sName, f);
		public Intent PutExtra(string sName, string[] vs) => Put(sName, vs);
		public Intent PutExtra(string sName, int[] vn) => Put(sName, vn);
		public Intent PutExtra(string sName, long[] vn) => Put(sName, vn);
		public Intent PutExtra(string sName, byte[] vb) => Put(sName, vb);
		public Intent PutExtra(string sName, bool[] vf) => Put(sName, vf);
		public Intent PutExtra(string sName, Bundle a) => Put(sName, a);
		public Intent PutExtra(string sName, IParcelable a) => Put(sName, a);
		public Intent PutExtra(string sName, IParcelable[] v) => Put(sName, v);
		public Intent PutExtra(string sName, Java.Lang.ICharSequence s) => Put(sName, s?.ToString());
		public Intent PutParcelableArrayListExtra(string sName, IList<IParcelable> v) => Put(sName, v);
		public Intent PutStringArrayListExtra(string sName, IList<string> v) => Put(sName, v);

		T Get<T>(string sName, T tDefault) => m_aExtras?.GetRaw(sName) is T t ? t : tDefault;
		public string GetStringExtra(string sName) => Get<string>(sName, null);
		public int GetIntExtra(string sName, int nDefault) => Get(sName, nDefault);
		public long GetLongExtra(string sName, long nDefault) => Get(sName, nDefault);
		public bool GetBooleanExtra(string sName, bool fDefault) => Get(sName, fDefault);
		public double GetDoubleExtra(string sName, double dDefault) => Get(sName, dDefault);
		public float GetFloatExtra(string sName, float fDefault) => Get(sName, fDefault);
		public string[] GetStringArrayExtra(string sName) => Get<string[]>(sName, null);
		public int[] GetIntArrayExtra(string sName) => Get<int[]>(sName, null);
		public long[] GetLongArrayExtra(string sName) => Get<long[]>(sName, null);
		public byte[] GetByteArrayExtra(string sName) => Get<byte[]>(sName, null);
		public bool[] GetBooleanArrayExtra(string sName) => Get<bool[]>(sName, null);
		public Bundle GetBundleExtra(string sName) => Get<Bundle>(sName, null);
		public Java.Lang.Object GetParcelableExtra(string sName) => Get<Java.Lang.Object>(sName, null);
		public IList<IParcelable> GetParcelableArrayListExtra(string sName) => Get<IList<IParcelable>>(sName, null);
		public IList<string> GetStringArrayListExtra(string sName) => Get<IList<string>>(sName, null);
		public string GetCharSequenceExtra(string sName) => Get<string>(sName, null);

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

		public static Intent CreateChooser(Intent aTarget, Java.Lang.ICharSequence sTitle) => CreateChooser(aTarget, sTitle?.ToString());

		public override string ToString() => "Intent { " + (Action != null ? "act=" + Action + " " : "") + (Data != null ? "dat=" + Data + " " : "") + (ComponentType != null ? "cmp=" + ComponentType.Name + " " : "") + "}";
	}

	public class IntentFilter : Java.Lang.Object
	{
		readonly List<string> m_vActions = new List<string>();
		public IntentFilter() { }
		public IntentFilter(string sAction) { m_vActions.Add(sAction); }
		public void AddAction(string sAction) => m_vActions.Add(sAction);
		public bool HasAction(string sAction) => m_vActions.Contains(sAction);
		internal bool Matches(Intent aIntent) => aIntent.Action != null && m_vActions.Contains(aIntent.Action);
	}

	public sealed class ComponentName : Java.Lang.Object
	{
		public ComponentName(string sPackage, string sClass) { PackageName = sPackage; ClassName = sClass; }
		public ComponentName(Context aContext, Java.Lang.Class aClass) : this(Android.StandIn.Device.PackageName, aClass.Name) { Type = aClass.Type; }
		public ComponentName(Context aContext, Type tClass) : this(Android.StandIn.Device.PackageName, tClass.FullName) { Type = tClass; }
		public ComponentName(Context aContext, string sClass) : this(Android.StandIn.Device.PackageName, sClass) { }
		public string PackageName { get; }
		public string ClassName { get; }
		public string ShortClassName => ClassName;
		internal Type Type { get; set; }
		public string FlattenToString() => PackageName + "/" + ClassName;
		public override bool Equals(object o) => o is ComponentName c && c.PackageName == PackageName && c.ClassName == ClassName;
		public override int GetHashCode() => (ClassName ?? "").GetHashCode();
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		protected BroadcastReceiver() { }
		protected BroadcastReceiver(IntPtr pHandle, Android.Runtime.JniHandleOwnership nTransfer) { }
		public abstract void OnReceive(Context aContext, Intent aIntent);
		public bool IsOrderedBroadcast => false;
		public void AbortBroadcast() { }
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
		public string Label { get; set; }
		public string Name { get; set; }
		public string Permission { get; set; }
		public string Process { get; set; }
	}
}
