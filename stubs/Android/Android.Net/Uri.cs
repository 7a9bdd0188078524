// Stand-in for the Android platform: android.net.Uri (a parsed string) and the network state (always online).
using System.Linq;

namespace Android.Net
{
	public abstract class Uri : Java.Lang.Object, Android.OS.IParcelable
	{
		public static Uri Parse(string s) => new StringUri(s ?? "");
		public static Uri FromFile(Java.IO.File aFile) => new StringUri("file://" + aFile.AbsolutePath);
		public static string Decode(string s) => System.Uri.UnescapeDataString(s ?? "");

		public abstract string Scheme { get; }
		public abstract string Path { get; }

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
		}
	}

	public class NetworkInfo : Java.Lang.Object
	{
		public bool IsAvailable => true;
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		public NetworkInfo ActiveNetworkInfo => new NetworkInfo();
	}
}
