using System;
using System.Net.Http;
using System.Text;

namespace Galvira.FinModelClient
{
	/// <summary>
	///  What the telemetry service uploads.
	/// </summary>
	[Flags]
	public enum FimTelemetryServiceUploads
	{
		None = 0,
		Logs = 0x0001
	}

	/// <summary>
	///  Where telemetry goes. No telemetry host is set in this build, so nothing is uploaded and
	///  the privacy settings are not offered.
	/// </summary>
	public static class FimTelemetryServiceConfig
	{
		public static string HostName { get; set; }

		public static FimTelemetryServiceUploads Uploads
		{
			get { return String.IsNullOrEmpty(HostName) ? FimTelemetryServiceUploads.None : FimTelemetryServiceUploads.Logs; }
		}
	}

	/// <summary>
	///  Uploads the report of a crash to the telemetry host; sends nothing unless a host name is
	///  set and the user has not turned telemetry off (privacy settings).
	/// </summary>
	public static class FimTelemetryService
	{
		private static bool g_fInstalled;

		public static void Install()
		{
			if (g_fInstalled || (FimTelemetryServiceConfig.Uploads & FimTelemetryServiceUploads.Logs) == 0)
				return;
			g_fInstalled = true;
			AppDomain.CurrentDomain.UnhandledException += _UnhandledException;
		}

		private static void _UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			try
			{
				if (FinModel.LocalSettings.TelemetryDisabled)
					return;
				using (HttpClient aClient = new HttpClient())
				{
					aClient.Timeout = TimeSpan.FromSeconds(10);
					StringContent aContent = new StringContent(e.ExceptionObject.ToString(), Encoding.UTF8, "text/plain");
					aClient.PostAsync("https://" + FimTelemetryServiceConfig.HostName + "/telemetry", aContent).Wait();
				}
			}
			catch (Exception)
			{
				// a report that can't be sent is dropped
			}
		}
	}
}
