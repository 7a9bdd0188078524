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

		public static ClipData NewPlainText(string sLabel, string sText) => new ClipData(sLabel, new[] { "text/plain" }, new Item(sText));

		public class Item : Java.Lang.Object
		{
			public Item(string sText) { Text = sText; }
			public string Text { get; }
			public Android.Net.Uri Uri { get; }
		}
	}

	public class ClipboardManager : Java.Lang.Object
	{
		public ClipData PrimaryClip { get => Device.Clipboard; set => Device.Clipboard = value; }
	}

	public abstract class ContentResolver : Java.Lang.Object
	{
		internal static readonly ContentResolver Device = new FileContentResolver();

		public Stream OpenInputStream(Android.Net.Uri aUri) => File.OpenRead(ContentStore.PathOf(aUri));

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
		bool MoveToFirst();
		int GetColumnIndex(string sColumn);
		string GetString(int nColumn);
	}

	internal sealed class FileCursor : Java.Lang.Object, ICursor
	{
		readonly string[] m_vsColumns = { "_display_name", "_size" };
		readonly string[] m_vsValues;

		FileCursor(string[] vsValues) { m_vsValues = vsValues; }
		internal static FileCursor Of(string sPath) => new FileCursor(new[] { Path.GetFileName(sPath), File.Exists(sPath) ? new FileInfo(sPath).Length.ToString() : "0" });

		public bool MoveToFirst() => true;
		public int GetColumnIndex(string sColumn) => Array.IndexOf(m_vsColumns, sColumn);
		public string GetString(int nColumn) => m_vsValues[nColumn];
	}

	public abstract class DataSetObserver : Java.Lang.Object
	{
		protected DataSetObserver() { }
		public virtual void OnChanged() { }
		public virtual void OnInvalidated() { }
	}
}
