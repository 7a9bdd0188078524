using System;

using Android.App;

namespace Galvira.Cloud
{
	/// <summary>
	/// A WebDAV service the wallets can be kept at: its address and how it names the login fields.
	/// The user-defined provider is the one listed: the user enters the address of the server.
	/// </summary>
	public sealed class WebDAVProvider
	{
		public const string PROVIDERID_USERDEFINED = "USERDEFINED";

		/// <summary>
		/// The providers the WebDAV form offers.
		/// </summary>
		public static readonly WebDAVProvider[] Provider = new WebDAVProvider[] {
			new WebDAVProvider(PROVIDERID_USERDEFINED, null)
		};

		private WebDAVProvider(string sID, string sURL)
		{
			ID = sID;
			URL = sURL;
		}

		public string ID { get; private set; }

		/// <summary>
		/// The address the provider's WebDAV service has; null where the user enters it.
		/// </summary>
		public string URL { get; private set; }

		/// <summary>
		/// The provider's names of the login fields; null for the general ones.
		/// </summary>
		public string UserNameLabel { get; private set; }
		public string PasswordLabel { get; private set; }
		public string DomainLabel { get; private set; }

		public bool IsDomainFixed { get; private set; }
		public bool IgnoreSslFixed { get; private set; }

		/// <summary>
		/// The provider with the given ID, or null.
		/// </summary>
		public static WebDAVProvider Find(string sID)
		{
			return Array.Find(Provider, (WebDAVProvider aProvider) => aProvider.ID == sID);
		}

		public override string ToString()
		{
			return Application.Context.GetString(Resource.String.webdavprovider_userdefined);
		}
	}
}
