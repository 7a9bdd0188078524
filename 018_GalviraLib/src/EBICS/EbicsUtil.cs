using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Galvira.EBICS
{
	/// <summary>
	/// Checks of the identifiers and addresses the user enters.
	/// </summary>
	public static class EbicsUtil
	{
		/// <summary>
		/// A host ID: 1 to 35 letters or digits, beginning with a letter.
		/// </summary>
		public static bool IsValidHostID(string sHostID)
		{
			return sHostID != null && Regex.IsMatch(sHostID, "^[A-Za-z][A-Za-z0-9]{0,34}$");
		}

		/// <summary>
		/// A partner or user ID: 1 to 35 letters, digits or ",=".
		/// </summary>
		public static bool IsValidID(string sID)
		{
			return sID != null && Regex.IsMatch(sID, "^[A-Za-z0-9,=]{1,35}$");
		}

		/// <summary>
		/// An absolute http or https address.
		/// </summary>
		public static bool IsValidHostURL(string sHostURL)
		{
			Uri aUri;
			return Uri.TryCreate(sHostURL, UriKind.Absolute, out aUri) && (aUri.Scheme == Uri.UriSchemeHttps || aUri.Scheme == Uri.UriSchemeHttp);
		}

		/// <summary>
		/// The address of a host known by its ID; the program ships no list of hosts, so the address
		/// comes from the bank directory or from the user.
		/// </summary>
		public static string GetKnownHostURL(string sHostID)
		{
			return null;
		}
	}

	/// <summary>
	/// Settings of EBICS on this device.
	/// </summary>
	public static class EbicsConfig
	{
		/// <summary>
		/// The folder of the EBICS spooler, where a spooler folder contact is first looked for:
		/// "EBICS" in the user's documents.
		/// </summary>
		public static string SpoolerFolderPath
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "EBICS"); }
		}
	}
}
