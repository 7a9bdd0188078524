// Stand-in for the Google Play licence server (which can't be had here): every licence check answers NotLicensed.
using System;

namespace Galvira.FinModelClient
{
	/// <summary>
	///  Result of the Play Store licence check.
	/// </summary>
	public enum AppPlayStoreLicenseResult
	{
		Licensed,
		NotLicensed
	}

	/// <summary>
	///  The answer of the licence server for this app.
	/// </summary>
	public class AppPlayStoreLicense
	{
		public AppPlayStoreLicense(AppPlayStoreLicenseResult nLicenseResult)
		{
			LicenseResult = nLicenseResult;
		}

		public AppPlayStoreLicenseResult LicenseResult { get; private set; }
	}

	/// <summary>
	///  Stand-in for the Play Store licence check: the licence server can't be had here, so every
	///  check is answered NotLicensed. PlayStoreLicense is null until a check has run.
	/// </summary>
	public static class AppPlayStore
	{
		private static AppPlayStoreLicense g_aPlayStoreLicense;

		public static AppPlayStoreLicense PlayStoreLicense
		{
			get { return g_aPlayStoreLicense; }
		}

		/// <summary>
		///  Asks the licence server; fForce asks again even if an answer is known.
		/// </summary>
		public static void StartCheckPlayStoreLicense(bool fForce)
		{
			if (g_aPlayStoreLicense == null || fForce)
				g_aPlayStoreLicense = new AppPlayStoreLicense(AppPlayStoreLicenseResult.NotLicensed);
		}
	}
}
