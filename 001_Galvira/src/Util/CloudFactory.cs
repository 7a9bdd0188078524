/*
 * Maps a service name to a configured ICloudService and formats a one-line status for any service.
 * Dropbox credentials come from an encrypted app-manifest parameter whose key also serves as the
 * decryption password. The decrypted text must split on '&' into exactly a client identifier and a
 * client secret, otherwise no Dropbox service is created.
 */
using System;
using Galvira.AppBase;
using Galvira.Crypto;

namespace Galvira.Util
{
	/// <summary>
	/// Creates the cloud services (Dropbox, WebDAV) and provides their status texts
	/// </summary>
	public static class CloudFactory
	{
		public const string SERVICENAME_NONE = "NONE";

		#region Public

		/// <summary>
		/// Prefixes the service name, e.g. "Dropbox: " followed by the localized text. For
		/// FindAllFilesFailed the service's own error text is used, or the generic failure text
		/// when that is null. Unlisted states, including Null and Disposed, also get the failure
		/// text.
		/// </summary>
		public static string GetCloudStatusText(ICloudService aCloud)
		{
			string sText = aCloud.Name + ": ";

			switch (aCloud.State)
			{
				case CloudState.Authorized:
					sText += Txt.Get("CloudFactory_CloudStateAuthorized");
					break;

				case CloudState.Authorizing:
					sText += Txt.Get("CloudFactory_CloudStateAuthorizing");
					break;

				case CloudState.FindingAllFiles:
					sText += Txt.Get("CloudFactory_CloudStateFindingAllFiles");
					break;

				case CloudState.PushingFile:
					sText += Txt.Get("CloudFactory_CloudStatePushingFile");
					break;

				case CloudState.PullingFile:
					sText += Txt.Get("CloudFactory_CloudStatePullingFile");
					break;

				case CloudState.DeletingFile:
					sText += Txt.Get("CloudFactory_CloudStateDeletingFile");
					break;

				case CloudState.FindAllFilesFailed:
					sText += aCloud.ErrorText ?? Txt.Get("CloudFactory_CloudStateFailed");
					break;

				default:
					sText += Txt.Get("CloudFactory_CloudStateFailed");
					break;
			}

			return sText;
		}

		/// <summary>
		/// Check if the BotBanking App is configured with Dropbox support
		/// </summary>
		public static bool AppSupportsDropbox()
		{
			AppManifest aManifest = App.Singleton.Manifest;
			string sKey = "WalletManager_Dropbox";
			bool bHasDropbox = aManifest.AppParameters.ContainsKey(sKey);
			return bHasDropbox;
		}

		/// <summary>
		/// Returns null for any name other than the two handled, and also when Dropbox is not
		/// configured.
		/// </summary>
		public static ICloudService Create(string sCloudServiceName)
		{
			ICloudService aCloudService = null;

			switch (sCloudServiceName)
			{
				case CloudDropbox.SERVICENAME:
					aCloudService = CreateDropbox();
					break;

				case "WebDAV":
					aCloudService = CreateWebDAV();
					break;
			}

			return aCloudService;
		}

		public static CloudDropbox CreateDropbox()
		{
			CloudDropbox aDropbox = null;

			// get App Parameters
			AppManifest aManifest = App.Singleton.Manifest;
			string sKey = "WalletManager_Dropbox";
			if (aManifest.AppParameters.ContainsKey(sKey))
			{
				// get app secrets
				string sParameter = aManifest.AppParameters[sKey];

				// decrypt
				var aCrypt = new CrySimpleCrypt();
				aCrypt.SetPassword(sKey);
				sParameter = aCrypt.Decrypt(sParameter);

				// get secrets
				string[] aParameters = sParameter.Split('&');

				// A secret that itself contains '&' splits into more than two parts and is
				// rejected, so null is returned.
				if (aParameters != null && aParameters.Length == 2)
				{
					string sClientIdentifier = aParameters[0];
					string sClientSecret = aParameters[1];

					aDropbox = new CloudDropbox(sClientIdentifier, sClientSecret);
				}
			}

			return aDropbox;
		}

		public static CloudWebDAV CreateWebDAV()
		{
			CloudWebDAV aWebDAV = new CloudWebDAV("***CloudFactory***");
			return aWebDAV;
		}

		#endregion
	}
}
