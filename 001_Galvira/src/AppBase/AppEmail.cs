using System;
using System.Collections.Generic;
using System.Linq;

namespace Galvira.AppBase
{
	/// <summary>
	/// An e-mail that the user's mail app sends (App.LaunchEMail).
	/// </summary>
	public class AppEmail
	{
		public string To;
		public string Subject;
		public string Body;
		public List<AppEmailAttachment> Attachments = new List<AppEmailAttachment>();

		/// <summary>
		/// The app's manifest names a support address.
		/// </summary>
		public static bool HasSupportEmail
		{
			get { return !String.IsNullOrEmpty(App.Singleton.Manifest.AppSupportEMail); }
		}

		public bool HasEncryptedAttachments
		{
			get { return Attachments.Any(a => a.IsEncrypted); }
		}
	}

	/// <summary>
	/// A file attached to an e-mail or saved by the user.
	/// </summary>
	public class AppEmailAttachment
	{
		public string FileName;
		public string MimeType = "text/plain";
		public byte[] Data;
		public bool IsEncrypted;
	}
}
