/*
 * Holds the process-wide App object, which reads the package info, loads the hash-checked
 * Manifest.xml asset and lazily creates settings, logging, clipboard and storage paths on Android.
 * CreateAppSingleton or SetAppSingleton must run before Singleton is read, and both load the
 * manifest, whose AppFullName replaces the package label as caption. Logging takes its file name
 * from the loaded manifest and writes under MyDocumentsPath, so anything that logs depends on
 * both. The Launch methods build Android intents and share one start path that reports false when
 * no app handles the intent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Content.PM;
using Java.Security;

namespace Galvira.AppBase
{
	internal class App
	{
		/// <summary>
		/// Set by one of the two factory methods; null until then.
		/// </summary>
		private static App g_aSingleton;

		private string m_sVersionName;
		private Int32 m_nBuildNumber;

		private string m_sCaption;
		private string m_sAppDataPath;
		private string m_sMyDocumentsPath;

		private AppManifest m_aManifest;
		private AppSettingsAndroid m_aSettings;
		private AppLogging m_aLogging;
		private AppClipboard m_aClipboard;
		private ResourceManager m_aAppResource;

		public static App CreateAppSingleton()
		{
			// Later calls return the existing object without reloading the manifest.
			if (g_aSingleton == null)
			{
				g_aSingleton = new App();
				g_aSingleton._LoadManifest();
			}

			return g_aSingleton;
		}

		/// <summary>
		/// Sets the application's own App object (AppImpl) as the singleton and loads the manifest;
		/// the texts of aAssembly's "Text" resource, where it has one, take precedence over the
		/// parts' texts (AppResource).
		/// </summary>
		public static void SetAppSingleton(App aApp, Assembly aAssembly)
		{
			// Replaces any existing singleton, and the manifest is loaded again for the new
			// object.
			g_aSingleton = aApp;

			string sBaseName = aAssembly.GetName().Name + ".Text";
			// The base name is the assembly name plus ".Text", and the check looks for that name
			// plus ".resources", so a ResourceManager is only created when that embedded table
			// exists; otherwise AppResource stays null.
			if (aAssembly.GetManifestResourceInfo(sBaseName + ".resources") != null)
				aApp.m_aAppResource = new ResourceManager(sBaseName, aAssembly);

			aApp._LoadManifest();
		}

		protected App()
		{
			Context aContext = Android.App.Application.Context;
			// Flag 0 asks for the basic package info only, which is enough for the version name,
			// version code and application label.
			PackageInfo aPackageInfo = aContext.PackageManager.GetPackageInfo(aContext.PackageName, 0);

			m_sVersionName = aPackageInfo.VersionName;
			m_nBuildNumber = aPackageInfo.VersionCode;

			ApplicationInfo aApplicationInfo = aPackageInfo.ApplicationInfo;
			// Provisional caption; _LoadManifest overwrites it with the manifest's full name.
			m_sCaption = aApplicationInfo.NonLocalizedLabel.ToString();
		}

		public static App Singleton
		{
			get
			{
				return g_aSingleton;
			}
		}

		public string Caption
		{
			get
			{
				return m_sCaption;
			}
		}

		public string AppBuild
		{
			get
			{
				return m_sVersionName;
			}
		}

		public Int32 AppBuildNumber
		{
			get
			{
				return m_nBuildNumber;
			}
		}

		public string AppDataPath
		{
			get
			{
				// The path is resolved and its folder created on the first read, then cached for
				// later reads.
				if (m_sAppDataPath == null)
				{
					m_sAppDataPath = _GetAppDataPath();

					// The message goes to the log file under MyDocumentsPath, not to this folder.
					if (m_sAppDataPath == null || m_sAppDataPath == "")
					{
						Logging.Message("No AppDataPath!");
						return null;
					}

					if (!Directory.Exists(m_sAppDataPath))
						Directory.CreateDirectory(m_sAppDataPath);
				}

				return m_sAppDataPath;
			}
		}

		public string MyDocumentsPath
		{
			get
			{
				if (m_sMyDocumentsPath == null)
				{
					// Same lazy pattern as AppDataPath: resolved once, folder created when
					// missing, then cached.
					m_sMyDocumentsPath = _GetMyDocumentsPath();

					if (m_sMyDocumentsPath == null || m_sMyDocumentsPath == "")
					{
						Logging.Message("No MyDocumentsPath!");
						return null;
					}
					
					if (!Directory.Exists(m_sMyDocumentsPath))
						Directory.CreateDirectory(m_sMyDocumentsPath);
				}

				return m_sMyDocumentsPath;
			}
		}

		public Stream OpenAsset(string sAssetName)
		{
			try
			{
				Context aContext = Android.App.Application.Context;
				Android.Content.Res.AssetManager aAssetManager = aContext.Assets;
				// Any failure, including a missing asset, yields null instead of an exception; the
				// manifest loader checks for that null.
				Stream aStream = aAssetManager.Open(sAssetName);
				return aStream;
			}
			catch
			{
				return null;
			}
		}

		public AppPlatform Platform
		{
			get
			{
				return AppPlatform.Android;
			}
		}

		public AppDeviceType DeviceType
		{
			get
			{
				Context aContext = Android.App.Application.Context;
				int nSmallestWidthDP = aContext.Resources.Configuration.SmallestScreenWidthDp;
				// Uses the smallest screen width in dp, so rotating the device does not change the
				// result: 411 dp gives Mobile, 600 or 800 dp give Tablet.
				return (nSmallestWidthDP >= 600) ? AppDeviceType.Tablet : AppDeviceType.Mobile;
			}
		}

		/// <summary>
		/// Android apps see only their own files and what the user picks for them.
		/// </summary>
		public bool AppSandboxed
		{
			get
			{
				return true;
			}
		}

		public AppClipboard Clipboard
		{
			get
			{
				if (m_aClipboard == null)
					m_aClipboard = new AppClipboard();

				return m_aClipboard;
			}
		}

		/// <summary>
		/// The app's own texts, or null when it has none.
		/// </summary>
		public ResourceManager AppResource
		{
			get
			{
				return m_aAppResource;
			}
		}

		public bool LaunchWebPage(string sUrl)
		{
			return _StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(sUrl)));
		}

		/// <summary>
		/// The folder the app runs from.
		/// </summary>
		public string AppPath
		{
			get { return AppContext.BaseDirectory; }
		}

		/// <summary>
		/// Hands the e-mail to the user's mail app; the attachments are shared from the app's
		/// "mail" folder. False when no mail app is there.
		/// </summary>
		public bool LaunchEMail(AppEmail aEmail)
		{
			Context aContext = Android.App.Application.Context;
			var vUris = new List<IParcelable>();
			foreach (AppEmailAttachment aAttachment in aEmail.Attachments)
			{
				// Each attachment's bytes are written to the file path returned for the "mail"
				// folder, and the URI returned with it is what the mail app receives.
				Android.Net.Uri aUri = Galvira.BotUtil.Bot.PrepareProvideFile(aContext, "mail", aAttachment.FileName, out string sFilePath);
				File.WriteAllBytes(sFilePath, aAttachment.Data);
				vUris.Add(aUri);
			}
			// Zero or one attachment uses the single send action; two or more need the
			// multiple-send action with a URI list.
			Intent aIntent = new Intent(vUris.Count > 1 ? Intent.ActionSendMultiple : Intent.ActionSend);
			// With attachments the type is the first attachment's MIME type, so a PDF followed by
			// an image still sends the PDF type; without attachments the plain mail type is used.
			aIntent.SetType(vUris.Count > 0 ? aEmail.Attachments[0].MimeType : "message/rfc822");
			aIntent.PutExtra(Intent.ExtraEmail, new string[] { aEmail.To });
			aIntent.PutExtra(Intent.ExtraSubject, aEmail.Subject);
			aIntent.PutExtra(Intent.ExtraText, aEmail.Body);
			if (vUris.Count == 1)
				aIntent.PutExtra(Intent.ExtraStream, vUris[0]);
			else if (vUris.Count > 1)
				aIntent.PutParcelableArrayListExtra(Intent.ExtraStream, vUris);
			// Lets the receiving app read the shared URIs.
			aIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
			return _StartActivity(aIntent);
		}

		public bool LaunchPhoneDialer(string sPhoneNumber)
		{
			return _StartActivity(new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + sPhoneNumber)));
		}

		private bool _StartActivity(Intent aIntent)
		{
			// Only a missing handler is turned into false; other exceptions reach the caller.
			try
			{
				// An activity started from the application context rather than from an Activity
				// needs the new-task flag.
				aIntent.AddFlags(ActivityFlags.NewTask);
				Android.App.Application.Context.StartActivity(aIntent);
				return true;
			}
			catch (ActivityNotFoundException)
			{
				return false;
			}
		}

		public AppManifest Manifest
		{
			get
			{
				return m_aManifest;
			}
		}

		public AppSettings Settings
		{
			get
			{
				// Created on first use, on the "App" preferences file.
				if (m_aSettings == null)
				{
					Context aContext = Android.App.Application.Context;
					m_aSettings = new AppSettingsAndroid(aContext);
				}

				return m_aSettings;
			}
		}

		public void FlushSettings()
		{
			// Nothing to flush before Settings has been read.
			if (m_aSettings != null)
				m_aSettings.Flush();
		}

		public AppLogging Logging
		{
			get
			{
				// Needs the loaded manifest, since the file name comes from AppBaseName; reading
				// Logging before _LoadManifest fails on the null manifest.
				if (m_aLogging == null)
					m_aLogging = new AppLogging(MyDocumentsPath, m_aManifest.AppBaseName);

				return m_aLogging;
			}
		}

		private void _LoadManifest()
		{
			m_aManifest = new AppManifest();

			// A missing asset, malformed XML, a missing mandatory element or a hash mismatch all
			// end up as this one exception, which stops singleton creation.
			if (!m_aManifest.LoadManifestXml(this))
				throw new ApplicationException("Failed to load Manifest.xml!");

			m_sCaption = m_aManifest.AppFullName;
		}

		private string _GetAppDataPath()
		{
			Context aContext = Android.App.Application.Context;
			Java.IO.File vFilesDir = aContext.FilesDir;
			return vFilesDir.AbsolutePath;
		}

		private string _GetMyDocumentsPath()
		{
			string sMyDocumentsPath;

			// The public Documents directory constant exists from KitKat on; older versions use a
			// Documents folder under the external storage root.
			if (Build.VERSION.SdkInt < BuildVersionCodes.Kitkat)
			{
				Java.IO.File vExternalStorageDir = Android.OS.Environment.ExternalStorageDirectory;
                sMyDocumentsPath = Path.Combine(vExternalStorageDir.Path, "Documents");
            }
			else
			{
                Java.IO.File vPublicDirectory = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments);
				sMyDocumentsPath = vPublicDirectory.Path;
            }

            return sMyDocumentsPath;
        }
	}
}
