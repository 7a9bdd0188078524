// Stand-in for the Android platform: ClipData, ClipboardManager and ContentResolver (reads files behind file:// and
// content:// uris in the device's data folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.StandIn;

namespace Android.Content
{
	public class ClipData : Java.Lang.Object
	{
		readonly List<Item> m_vItems = new List<Item>();

		public ClipData(string sLabel, string[] vsMimeTypes, Item aItem) { Label = sLabel; m_vItems.Add(aItem); }

		public string Label { get; }
		public int ItemCount => m_vItems.Count;
		public Item GetItemAt(int nIndex) => m_vItems[nIndex];
		public void AddItem(Item aItem) => m_vItems.Add(aItem);

		public static ClipData NewPlainText(string sLabel, string sText) => new ClipData(sLabel, new[] { "text/plain" }, new Item(sText));
		public static ClipData NewUri(ContentResolver aResolver, string sLabel, Android.Net.Uri aUri) => new ClipData(sLabel, new[] { "text/uri-list" }, new Item(aUri));

		public class Item : Java.Lang.Object
		{
			public Item(string sText) { Text = sText; }
			public Item(Android.Net.Uri aUri) { Uri = aUri; }
			public string Text { get; }
			public Android.Net.Uri Uri { get; }
			public Intent Intent => null;
		}
	}

	public class ClipboardManager : Java.Lang.Object
	{
		public ClipData PrimaryClip { get => Device.Clipboard; set => Device.Clipboard = value; }
		public bool HasPrimaryClip => Device.Clipboard != null;
	}

	public abstract class ContentResolver : Java.Lang.Object
	{
		internal static readonly ContentResolver Device = new FileContentResolver();

		public Stream OpenInputStream(Android.Net.Uri aUri) => File.OpenRead(ContentStore.PathOf(aUri));
		public Stream OpenOutputStream(Android.Net.Uri aUri) => new FileStream(ContentStore.PathOf(aUri), FileMode.Create);
		public Stream OpenOutputStream(Android.Net.Uri aUri, string sMode) => new FileStream(ContentStore.PathOf(aUri), sMode.Contains("a") ? FileMode.Append : FileMode.Create);
		public string GetType(Android.Net.Uri aUri) => null;
		public void TakePersistableUriPermission(Android.Net.Uri aUri, ActivityFlags nFlags) { }

		// A document's display name and size, as the documents provider reports them.
		public Android.Database.ICursor Query(Android.Net.Uri aUri, string[] vsProjection, string sSelection, string[] vsSelectionArgs, string sSortOrder)
			=> Android.Database.FileCursor.Of(ContentStore.PathOf(aUri));
		public Android.Database.ICursor Query(Android.Net.Uri aUri, string[] vsProjection, string sSelection, string[] vsSelectionArgs, string sSortOrder, Android.OS.CancellationSignal aSignal)
			=> Query(aUri, vsProjection, sSelection, vsSelectionArgs, sSortOrder);

		sealed class FileContentResolver : ContentResolver { }
	}
}

namespace Android.StandIn
{
	/// <summary>Maps the device's uris (file://, content:// of the FileProvider) to files.</summary>
	public static class ContentStore
	{
		internal const string ProviderRoot = "/root";

		public static Android.Net.Uri UriOf(string sAuthority, string sPath) => Android.Net.Uri.Parse("content://" + sAuthority + ProviderRoot + string.Join("/", Path.GetFullPath(sPath).Split('/').Select(System.Uri.EscapeDataString)));

		public static string PathOf(Android.Net.Uri aUri)
		{
			string sPath = aUri.Path;
			if (aUri.Scheme == "content" && sPath.StartsWith(ProviderRoot + "/"))
				return sPath.Substring(ProviderRoot.Length);
			if (aUri.Scheme == "file" || aUri.Scheme == null)
				return sPath;
			throw new FileNotFoundException("No file behind " + aUri);
		}
	}
}

namespace Android.Database
{
	public interface ICursor : Android.Runtime.IJavaObject
	{
		int Count { get; }
		bool MoveToFirst();
		bool MoveToNext();
		int GetColumnIndex(string sColumn);
		string GetString(int nColumn);
		long GetLong(int nColumn);
		int GetInt(int nColumn);
		void Close();
	}

	internal sealed class FileCursor : Java.Lang.Object, ICursor
	{
		readonly string[] m_vsColumns = { "_display_name", "_size" };
		readonly string[] m_vsValues;
		int m_nRow = -1;

		FileCursor(string[] vsValues) { m_vsValues = vsValues; }
		internal static FileCursor Of(string sPath) => new FileCursor(new[] { Path.GetFileName(sPath), File.Exists(sPath) ? new FileInfo(sPath).Length.ToString() : "0" });

		public int Count => 1;
		public bool MoveToFirst() { m_nRow = 0; return true; }
		public bool MoveToNext() => ++m_nRow == 0;
		public int GetColumnIndex(string sColumn) => Array.IndexOf(m_vsColumns, sColumn);
		public string GetString(int nColumn) => m_vsValues[nColumn];
		public long GetLong(int nColumn) => long.Parse(m_vsValues[nColumn]);
		public int GetInt(int nColumn) => int.Parse(m_vsValues[nColumn]);
		public void Close() { }
	}

	public abstract class DataSetObserver : Java.Lang.Object
	{
		protected DataSetObserver() { }
		public virtual void OnChanged() { }
		public virtual void OnInvalidated() { }
	}
}
