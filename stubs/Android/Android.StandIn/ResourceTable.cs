// Stand-in for the Android platform: the resource table. It maps ids to names by reflection over the app's
// registered Resource class (and over Android.Resource for the framework's own ids) and reads the values
// (strings, colours, dimensions, arrays, plurals, styles) from Resources/values/*.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace Android.StandIn
{
	public static class ResourceTable
	{
		// kind ("id", "layout", "string", ...) -> name -> id, and (kind, id) -> name
		static readonly Dictionary<string, Dictionary<string, int>> s_vIds = new Dictionary<string, Dictionary<string, int>>();
		static readonly Dictionary<(string, int), string> s_vNames = new Dictionary<(string, int), string>();
		// framework: kind -> normalised name -> id
		static readonly Dictionary<string, Dictionary<string, int>> s_vFramework = new Dictionary<string, Dictionary<string, int>>();
		static readonly Dictionary<int, string> s_vFrameworkNames = new Dictionary<int, string>();
		static int s_nNextId = 0x7f0f0000;

		internal static readonly Dictionary<string, string> s_vValues = new Dictionary<string, string>();          // "string/x", "color/x", "dimen/x", "integer/x", "bool/x"
		static readonly Dictionary<string, string> s_vAliases = new Dictionary<string, string>();                   // "layout/x" -> the name it stands for
		internal static readonly Dictionary<string, string[]> s_vArrays = new Dictionary<string, string[]>();
		internal static readonly Dictionary<string, Dictionary<string, string>> s_vPlurals = new Dictionary<string, Dictionary<string, string>>();
		internal static readonly Dictionary<string, Style> s_vStyles = new Dictionary<string, Style>();

		internal sealed class Style
		{
			public string sParent;
			public readonly Dictionary<string, string> vItems = new Dictionary<string, string>();
		}

		/// <summary>The app's Resources folder (layout, values, menu, drawable, raw, ...).</summary>
		public static string ResourcesDir { get; private set; }
		/// <summary>The app's Assets folder.</summary>
		public static string AssetsDir { get; private set; }
		/// <summary>The assembly holding the app's Resource class (custom views are looked up there).</summary>
		public static Assembly AppAssembly { get; private set; }

		static ResourceTable()
		{
			AddFramework(typeof(global::Android.Resource));
		}

		static void AddFramework(Type tResource)
		{
			foreach (var tKind in tResource.GetNestedTypes())
			{
				string sKind = KindOf(tKind.Name);
				if (!s_vFramework.TryGetValue(sKind, out var vMap))
					s_vFramework[sKind] = vMap = new Dictionary<string, int>();
				foreach (var aField in tKind.GetFields(BindingFlags.Public | BindingFlags.Static))
					if (aField.FieldType == typeof(int))
					{
						int nId = (int)aField.GetValue(null);
						vMap[Normalise(aField.Name)] = nId;
						s_vFrameworkNames[nId] = "android:" + sKind + "/" + aField.Name;
					}
			}
		}

		internal static string Normalise(string sName) => sName.Replace("_", "").Replace(".", "").ToLowerInvariant();

		static string KindOf(string sClassName)
		{
			switch (sClassName)
			{
				case "Attribute": return "attr";
				case "Dimension": return "dimen";
				case "Boolean": return "bool";
				case "Animation": return "anim";
				default: return sClassName.ToLowerInvariant();
			}
		}

		public static void Register(Type tResource, string sResourcesDir, string sAssetsDir)
		{
			AppAssembly = tResource.Assembly;
			ResourcesDir = sResourcesDir;
			AssetsDir = sAssetsDir;
			s_vIds.Clear();
			s_vNames.Clear();
			s_vValues.Clear();
			s_vAliases.Clear();
			s_vArrays.Clear();
			s_vPlurals.Clear();
			s_vStyles.Clear();
			for (var t = tResource; t != null && t != typeof(object); t = t.BaseType)
				foreach (var tKind in t.GetNestedTypes())
				{
					string sKind = KindOf(tKind.Name);
					if (!s_vIds.TryGetValue(sKind, out var vMap))
						s_vIds[sKind] = vMap = new Dictionary<string, int>();
					foreach (var aField in tKind.GetFields(BindingFlags.Public | BindingFlags.Static))
						if (aField.FieldType == typeof(int) && !vMap.ContainsKey(aField.Name))
						{
							int nId = (int)aField.GetValue(null);
							vMap[aField.Name] = nId;
							s_vNames.TryAdd((sKind, nId), aField.Name);
						}
				}
			ReadValues();
			ViewTypes.Reset();
		}

		//---------------------------------------------------------------------
		// Ids and names

		/// <summary>Name of a resource id ("text1" for framework ids), or null.</summary>
		public static string NameOf(string sKind, int nId)
		{
			if (s_vNames.TryGetValue((sKind, nId), out string sName))
				return sName;
			if (s_vFrameworkNames.TryGetValue(nId, out sName) && sName.StartsWith("android:" + sKind + "/"))
				return sName.Substring(sName.IndexOf('/') + 1);
			return null;
		}

		/// <summary>Id of a named resource of the app (or of the framework for "android:" names); 0 if unknown.</summary>
		public static int IdOf(string sKind, string sName)
		{
			if (sName.StartsWith("android:"))
				return s_vFramework.TryGetValue(sKind, out var vFw) && vFw.TryGetValue(Normalise(sName.Substring(8)), out int nFw) ? nFw : 0;
			if (!s_vIds.TryGetValue(sKind, out var vMap))
				return 0;
			// the build writes dotted names (styles) with underscores
			return vMap.TryGetValue(sName, out int nId) || vMap.TryGetValue(sName.Replace('.', '_'), out nId) ? nId : 0;
		}

		/// <summary>Id for "@+id/name" in a layout: the app's Resource.Id value, or a new one if the app has none.</summary>
		internal static int IdForNewName(string sName)
		{
			int nId = IdOf("id", sName);
			if (nId != 0)
				return nId;
			if (!s_vIds.TryGetValue("id", out var vMap))
				s_vIds["id"] = vMap = new Dictionary<string, int>();
			nId = s_nNextId++;
			vMap[sName] = nId;
			s_vNames[("id", nId)] = sName;
			return nId;
		}

		/// <summary>Resolve "@kind/name", "@android:kind/name", "@+id/name" to an id; 0 if it is not a reference.</summary>
		internal static int IdOfReference(string sRef)
		{
			if (string.IsNullOrEmpty(sRef) || sRef[0] != '@')
				return 0;
			bool fNew = sRef.StartsWith("@+");
			string s = sRef.Substring(fNew ? 2 : 1);
			bool fFramework = s.StartsWith("android:");
			if (fFramework)
				s = s.Substring(8);
			int nSlash = s.IndexOf('/');
			if (nSlash < 0)
				return 0;
			string sKind = s.Substring(0, nSlash), sName = s.Substring(nSlash + 1);
			if (fFramework)
				return IdOf(sKind, "android:" + sName);
			return fNew && sKind == "id" ? IdForNewName(sName) : IdOf(sKind, sName);
		}

		/// <summary>File of a resource (layout/x.xml, menu/x.xml, drawable/x.png, raw/x.bin, ...), or null.</summary>
		internal static string FileOf(string sKind, int nId)
		{
			string sName = NameOf(sKind, nId);
			if (sName == null || ResourcesDir == null)
				return null;
			foreach (string sDir in Directory.Exists(ResourcesDir) ? Directory.GetDirectories(ResourcesDir, sKind + "*").OrderBy(s => s.Length) : Enumerable.Empty<string>())
				foreach (string sFile in Directory.GetFiles(sDir, sName + ".*"))
					return sFile;
			return s_vAliases.TryGetValue(sKind + "/" + sName, out string sAlias) ? FileOf(sKind, IdOf(sKind, sAlias)) : null;
		}

		//---------------------------------------------------------------------
		// Values

		static void ReadValues()
		{
			string sDir = ResourcesDir == null ? null : Path.Combine(ResourcesDir, "values");
			if (sDir == null || !Directory.Exists(sDir))
				return;
			foreach (string sFile in Directory.GetFiles(sDir, "*.xml").OrderBy(s => s))
			{
				var aRoot = XDocument.Load(sFile).Root;
				foreach (var aElement in aRoot.Elements())
				{
					string sName = (string)aElement.Attribute("name");
					if (sName == null)
						continue;
					string sTag = aElement.Name.LocalName;
					if (sTag == "item")
						sTag = (string)aElement.Attribute("type") ?? "item";
					// An alias such as <item type="layout" name="a">@layout/b</item> names another resource's file.
					if (aElement.Name.LocalName == "item" && aElement.Value.Trim().StartsWith("@" + sTag + "/"))
						s_vAliases[sTag + "/" + sName] = aElement.Value.Trim().Substring(sTag.Length + 2);
					switch (sTag)
					{
						case "string":
							s_vValues["string/" + sName] = UnescapeString(aElement);
							break;
						case "color":
						case "dimen":
						case "integer":
						case "bool":
						case "fraction":
							s_vValues[sTag + "/" + sName] = aElement.Value.Trim();
							break;
						case "string-array":
						case "integer-array":
						case "array":
							s_vArrays[sName] = aElement.Elements("item").Select(UnescapeString).ToArray();
							break;
						case "plurals":
							s_vPlurals[sName] = aElement.Elements("item").ToDictionary(e => (string)e.Attribute("quantity"), UnescapeString);
							break;
						case "style":
							var aStyle = new Style { sParent = (string)aElement.Attribute("parent") };
							if (aStyle.sParent == null && sName.Contains('.'))
								aStyle.sParent = sName.Substring(0, sName.LastIndexOf('.'));
							foreach (var aItem in aElement.Elements("item"))
								aStyle.vItems[((string)aItem.Attribute("name")).Replace("android:", "")] = aItem.Value.Trim();
							s_vStyles[sName] = aStyle;
							break;
					}
				}
			}
		}

		// Android string rules: outer quotes keep spaces, \n \t \' \" \@ \? \uXXXX escapes, whitespace collapses.
		static string UnescapeString(XElement aElement)
		{
			string s = string.Concat(aElement.Nodes().Select(n => n is XText t ? t.Value : n is XElement e ? e.Value : ""));
			var aResult = new StringBuilder();
			bool fQuoted = false;
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					char cNext = s[++i];
					switch (cNext)
					{
						case 'n': aResult.Append('\n'); break;
						case 't': aResult.Append('\t'); break;
						case 'u':
							if (i + 4 < s.Length)
							{
								aResult.Append((char)Convert.ToInt32(s.Substring(i + 1, 4), 16));
								i += 4;
							}
							break;
						default: aResult.Append(cNext); break;
					}
				}
				else if (c == '"')
					fQuoted = !fQuoted;
				else if (!fQuoted && char.IsWhiteSpace(c))
				{
					if (aResult.Length > 0 && aResult[aResult.Length - 1] != ' ')
						aResult.Append(' ');
				}
				else
					aResult.Append(c);
			}
			return fQuoted ? aResult.ToString() : aResult.ToString().Trim();
		}

		internal static string Value(string sKind, int nId)
		{
			if (s_vNames.TryGetValue((sKind, nId), out string sName))
				return Value(sKind, sName);
			return s_vFrameworkValues.TryGetValue(nId, out string sFw) ? sFw : null;
		}

		internal static string Value(string sKind, string sName)
		{
			if (!s_vValues.TryGetValue(sKind + "/" + sName, out string sValue))
				return null;
			// a value may refer to another resource of the same kind
			for (int n = 0; n < 10 && sValue != null && sValue.StartsWith("@") && !sValue.StartsWith("@android:"); n++)
			{
				string sRef = sValue.Substring(sValue.IndexOf('/') + 1);
				string sRefKind = sValue.Substring(1, sValue.IndexOf('/') - 1);
				s_vValues.TryGetValue(sRefKind + "/" + sRef, out sValue);
			}
			return sValue;
		}

		// The framework's own values (android.R.string.ok, android.R.color.white, ...)
		static readonly Dictionary<int, string> s_vFrameworkValues = new Dictionary<int, string>
		{
			{ global::Android.Resource.String.Ok, "OK" },
			{ global::Android.Resource.String.Cancel, "Cancel" },
			{ global::Android.Resource.String.Yes, "Yes" },
			{ global::Android.Resource.String.No, "No" },
			{ global::Android.Resource.String.DialogAlertTitle, "Attention" },
			{ global::Android.Resource.String.Copy, "Copy" },
			{ global::Android.Resource.String.Unknownname, "Unknown" },
			{ global::Android.Resource.Color.White, "#ffffffff" },
			{ global::Android.Resource.Color.Black, "#ff000000" },
			{ global::Android.Resource.Color.Transparent, "#00000000" },
			{ global::Android.Resource.Color.DarkerGray, "#ffaaaaaa" },
		};

		internal static string ArrayName(int nId) => NameOf("array", nId);

		/// <summary>Resolve a style's item (following parents); null if not set.</summary>
		internal static string StyleItem(string sStyle, string sItem)
		{
			for (int n = 0; n < 20 && sStyle != null; n++)
			{
				if (sStyle.StartsWith("@style/"))
					sStyle = sStyle.Substring(7);
				if (!s_vStyles.TryGetValue(sStyle, out var aStyle) && !s_vStyles.TryGetValue(sStyle.Replace('_', '.'), out aStyle))
					return null;
				if (aStyle.vItems.TryGetValue(sItem, out string sValue))
					return sValue;
				sStyle = aStyle.sParent;
			}
			return null;
		}
	}
}
