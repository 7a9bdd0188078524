// Stand-in for the Android platform: android.net.Uri (a parsed string) and the network state (always online).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Net
{
	public abstract class Uri : Java.Lang.Object, Android.OS.IParcelable
	{
		public static readonly Uri Empty = new StringUri("");

		public static Uri Parse(string s) => new StringUri(s ?? "");
		public static Uri FromFile(Java.IO.File aFile) => new StringUri("file://" + aFile.AbsolutePath);
		public static Uri FromParts(string sScheme, string sPart, string sFragment) => new StringUri(sScheme + ":" + sPart + (sFragment == null ? "" : "#" + sFragment));
		public static string Encode(string s) => System.Uri.EscapeDataString(s ?? "");
		public static string Decode(string s) => System.Uri.UnescapeDataString(s ?? "");

		public abstract string Scheme { get; }
		public abstract string Host { get; }
		public abstract string Path { get; }
		public abstract string Query { get; }
		public abstract string Fragment { get; }
		public abstract string SchemeSpecificPart { get; }
		public abstract string Authority { get; }
		public abstract int Port { get; }
		public string EncodedPath => Path;
		public IList<string> PathSegments => (Path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries).ToList();
		public string LastPathSegment => PathSegments.LastOrDefault();
		public bool IsAbsolute => Scheme != null;
		public bool IsRelative => Scheme == null;

		public string GetQueryParameter(string sKey)
		{
			foreach (string sPair in (Query ?? "").Split('&'))
			{
				int n = sPair.IndexOf('=');
				if (n > 0 && Decode(sPair.Substring(0, n)) == sKey)
					return Decode(sPair.Substring(n + 1));
			}
			return null;
		}

		public override bool Equals(object o) => o is Uri u && u.ToString() == ToString();
		public override int GetHashCode() => ToString().GetHashCode();

		sealed class StringUri : Uri
		{
			readonly string m_s;
			public StringUri(string s) { m_s = s; }

			public override string ToString() => m_s;
			string Rest => Scheme == null ? m_s : m_s.Substring(Scheme.Length + 1);
			string Hier => Rest.Split('#')[0];

			public override string Scheme
			{
				get
				{
					int n = m_s.IndexOf(':');
					return n > 0 && m_s.Substring(0, n).All(c => char.IsLetterOrDigit(c) || c == '+' || c == '-' || c == '.') ? m_s.Substring(0, n) : null;
				}
			}

			public override string SchemeSpecificPart => Decode(Hier);
			public override string Fragment => Rest.Contains('#') ? Decode(Rest.Substring(Rest.IndexOf('#') + 1)) : null;

			public override string Authority
			{
				get
				{
					string s = Hier;
					if (!s.StartsWith("//"))
						return null;
					s = s.Substring(2);
					int n = s.IndexOfAny(new[] { '/', '?' });
					return n < 0 ? s : s.Substring(0, n);
				}
			}

			public override string Host
			{
				get
				{
					string s = Authority;
					if (s == null)
						return null;
					if (s.Contains('@')) s = s.Substring(s.IndexOf('@') + 1);
					return s.Contains(':') ? s.Substring(0, s.IndexOf(':')) : s;
				}
			}

			public override int Port
			{
				get
				{
					string s = Authority;
					return s != null && s.Contains(':') && int.TryParse(s.Substring(s.LastIndexOf(':') + 1), out int n) ? n : -1;
				}
			}

			public override string Path
			{
				get
				{
					string s = Hier.Split('?')[0];
					if (s.StartsWith("//"))
					{
						int n = s.IndexOf('/', 2);
						s = n < 0 ? "" : s.Substring(n);
					}
					else if (Scheme != null && !s.StartsWith("/"))
						return null;
					return Decode(s);
				}
			}

			public override string Query => Hier.Contains('?') ? Hier.Substring(Hier.IndexOf('?') + 1) : null;
		}
	}

	public class NetworkInfo : Java.Lang.Object
	{
		public bool IsAvailable => true;
		public bool IsConnected => true;
		public bool IsConnectedOrConnecting => true;
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		public NetworkInfo ActiveNetworkInfo => new NetworkInfo();
	}
}
