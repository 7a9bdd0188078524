using System;
using System.IO;
using Android.App;
using Android.OS;
using Android.Widget;
using Xunit;

namespace Galvira.Tests.Host
{
	// The path every job test takes: the host starts the launcher, which inflates its layout; tap and type act on it.
	public class HostTests : IDisposable
	{
		// The app's generated resource class, as the build makes it (const ints by kind).
		public sealed class Resource
		{
			public sealed class Id { public const int txtName = 0x7f080001; public const int btnGreet = 0x7f080002; public const int lblGreeting = 0x7f080003; }
			public sealed class Layout { public const int greet_activity = 0x7f0b0001; public const int greet_header = 0x7f0b0002; }
			public sealed class String { public const int greet_button = 0x7f0f0001; public const int greet_format = 0x7f0f0002; }
		}

		[Activity(MainLauncher = true)]
		public class GreetActivity : Activity
		{
			protected override void OnCreate(Bundle aSavedInstanceState)
			{
				base.OnCreate(aSavedInstanceState);
				SetContentView(Resource.Layout.greet_activity);
				var aName = FindViewById<EditText>(Resource.Id.txtName);
				FindViewById<Button>(Resource.Id.btnGreet).Click += (s, e) =>
					FindViewById<TextView>(Resource.Id.lblGreeting).Text = GetString(Resource.String.greet_format, aName.Text);
			}
		}

		readonly string m_sDir = Path.Combine(Path.GetTempPath(), "galvira-host-" + Guid.NewGuid().ToString("N"));

		public HostTests()
		{
			Directory.CreateDirectory(Path.Combine(m_sDir, "res", "layout"));
			Directory.CreateDirectory(Path.Combine(m_sDir, "res", "values"));
			const string sAndroid = "xmlns:android=\"http://schemas.android.com/apk/res/android\"";
			File.WriteAllText(Path.Combine(m_sDir, "res", "layout", "greet_activity.xml"),
				"<LinearLayout " + sAndroid + " android:orientation=\"vertical\"><include layout=\"@layout/greet_header\" />" +
				"<Button android:id=\"@+id/btnGreet\" android:text=\"@string/greet_button\" /><TextView android:id=\"@+id/lblGreeting\" /></LinearLayout>");
			File.WriteAllText(Path.Combine(m_sDir, "res", "layout", "greet_header.xml"),
				"<merge " + sAndroid + "><EditText android:id=\"@+id/txtName\" android:inputType=\"text\" /></merge>");
			File.WriteAllText(Path.Combine(m_sDir, "res", "values", "strings.xml"),
				"<resources><string name=\"greet_button\">Greet</string><string name=\"greet_format\">Hello, %1$s!</string></resources>");
		}

		public void Dispose() => Directory.Delete(m_sDir, true);

		[Fact]
		public void HostStartsTheLauncherAndTapAndTypeActOnItsInflatedLayout()
		{
			var aHost = new AndroidHost.Host(typeof(HostTests).Assembly, Path.Combine(m_sDir, "data"), Path.Combine(m_sDir, "res"), Path.Combine(m_sDir, "assets"), typeof(Resource));
			Assert.True(aHost.Start());
			Assert.Contains("btnGreet Button \"Greet\"", aHost.Screen);

			aHost.Execute("type txtName Ada");
			string sScreen = aHost.Execute("tap btnGreet");

			Assert.Contains("lblGreeting TextView \"Hello, Ada!\"", sScreen);
			Assert.Contains("No view 'btnMissing'", aHost.Execute("tap btnMissing"));
		}
	}
}
